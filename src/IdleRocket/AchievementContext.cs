/*
 * Builds the bindable display state of one achievement: title, unlocked flag, level suffix, icon,
 * the goal for the next level and the reward that level grants. The constructor matches one of six
 * effect-definition subtypes, looks up the matching definition by title, sets that kind's flag and
 * fills goal and reward. Update re-reads the level on every call and rebuilds goal and reward only
 * when the level differs from the last one seen, saving the previous values in the Old properties
 * first. Arrays are indexed by the level for the next goal and reward, and by level minus one for
 * the icon.
 */
using Melnovia;
using Lean;
using Slash.Unity.DataBind.Core.Data;
using System;
using UnityEngine;

namespace IdleRocket
{
    /// <summary>
    /// The level is held as a double and cast to int for every array index, so each per-kind array
    /// is read at the same position for a given level.
    /// </summary>
    public class AchievementContext : UpdatedContext
    {

        /// <summary>
        /// Reads the current level once, then takes the first subtype that matches. An unrecognized
        /// subtype only logs an error and leaves every kind flag false, so Update never rebuilds
        /// goal or reward for it.
        /// </summary>
        public AchievementContext(IdleRocketGameContext gameContext, AchievementEffectDefinition achievement, BonusCategories bonusCategory)
        {
            this.gameContext = gameContext;
            this.achievement = achievement;
            // Level 0 means nothing is reached yet. For example, with ResourceAmounts of length 3,
            // levels 0, 1 and 2 show ResourceAmounts[level] as the next goal, and level 3 shows
            // none.
            this.AchievementLevel = achievement.GetCurrentAchievementValue();

            //Set Properties of the Context
              //Ressource Achievement
            if(achievement is ResourceAchievementEffectDefinition)
            {
                resourceAchievement = Definitions.Instance.GetResourceAchievement(achievement.Title);
                // This length check is what marks the final level: at a level equal to the length,
                // the index would run past the array, so goal and reward are cleared instead.
                if (resourceAchievement.ResourceAmounts.Length > AchievementLevel)
                {
                    // Formats the required amount with the exponent system taken from the remote
                    // constant ExponentSystem, cast to the LocaHelper enum.
                    NextLevel = LocaHelper.AsExponentialString(resourceAchievement.ResourceAmounts[(int)AchievementLevel], false, (Melnovia.LocaHelper.ExponentSystem)(int)Constants.Instance.GetRemoteLong("ExponentSystem"), false, 2, 1).ToString();
                    // Effect values are multipliers: 1.25 gives (1.25 - 1) * 100 = 25, shown as
                    // +25% after the resource sprite.
                    Result = "+<sprite name=\"UI-Resource" + resourceAchievement.Resource + "\">"
                            + ((resourceAchievement.EffectValues[(int)AchievementLevel] - 1) * 100) + "%";
                }
                else
                {
                    NextLevel = string.Empty;
                    Result = string.Empty;
                }
                // The flag tells Update which definition field to rebuild from on later level
                // changes.
                isResourceAchievement = true;
                // The next-level text is blanked further down when no next goal remains.
                Description = resourceAchievement.NextLevelText;
                // Icon arrays hold one entry per reached level, so level 2 uses Icon[1]. At level
                // 0 no icon is set here, and Update shows the locked icon instead.
                if (AchievementLevel >= 1)
                    Icon = resourceAchievement.Icon[(int)AchievementLevel-1];
            }
              //ComponentTier Acchievement
            else if(achievement is ComponentTierEffectDefinition)
            {
                tierAchievement = Definitions.Instance.GetComponentTierAchievement(achievement.Title);
                // A missing structure is treated like the final level, since the reward sprites
                // are taken from the structure's resources.
                if (tierAchievement.AverageTiers.Length > AchievementLevel && ((ComponentTierEffectDefinition)achievement).GetStructure() != null)
                {
                    NextLevel = tierAchievement.AverageTiers[(int)AchievementLevel].ToString();
                    Result = "+" + ((tierAchievement.EffectValues[(int)AchievementLevel] - 1) * 100) + "% <size=+4>";
                    // Appends one stat-icon sprite per key of the structure's resources after the
                    // percentage.
                    foreach (var res in ((ComponentTierEffectDefinition)achievement).GetStructure().StructureResources)
                    {
                        Result += "<sprite name=\"UI-StatIcon";
                        Result += res.Key + "\">";
                    }
                }
                else
                {
                    NextLevel = string.Empty;
                    Result = string.Empty;
                }
                isTierAchievement = true;
                Description = tierAchievement.NextLevelText;
                if (AchievementLevel >= 1)
                    Icon = tierAchievement.Icon[(int)AchievementLevel-1];
            }
              //Destination Reached Achievement
            else if (achievement is DestinationAchievementEffectDefinition)
            {
                destinationAchievement = Definitions.Instance.GetDestinationAchievement(achievement.Title);

                if(destinationAchievement.TransactionIds.Length > AchievementLevel)
                {
                    // The destination at the current level is the next goal: its Tier followed by
                    // ": " becomes the prefix, and its Title becomes the goal text.
                    DestinationDefinition dd = Definitions.GetDestinationDefinition(destinationAchievement.TransactionIds[(int)AchievementLevel]);
                    DestinationTier = dd.Tier + ": ";
                    NextLevel = dd.Title;

                    // Removes "Global" from EffectIndex to form the sprite name, so GlobalScience
                    // becomes UI-ResourceScience.
                    Result = "+" + ((destinationAchievement.EffectValues[(int)AchievementLevel] - 1) * 100) + "%<size=+4><sprite name=\"UI-Resource" + destinationAchievement.EffectIndex.Replace("Global", string.Empty) + "\">";
                }
                else
                {
                    NextLevel = string.Empty;
                    Result = string.Empty;
                }
                isDestinationAchievement = true;
                Description = destinationAchievement.NextLevelText;
                if (AchievementLevel >= 1)
                    Icon = destinationAchievement.Icon[(int)AchievementLevel-1];
            }
              //Mission Completed Achievement
            else if (achievement is MissionsCompletedAchievementEffectDefinition)
            {
                missionsCompletedAchievement = Definitions.Instance.GetMissionCompletedAchievement(achievement.Title);
                if (missionsCompletedAchievement.MissionsCompleted.Length > AchievementLevel)
                {
                    NextLevel = missionsCompletedAchievement.MissionsCompleted[(int)AchievementLevel].ToString();
                    // Only the exact EffectIndex GlobalScience selects the Science sprite; any
                    // other value shows Money.
                    string resource = "Money";
                    if (missionsCompletedAchievement.EffectIndex == "GlobalScience") resource = "Science";
                    Result = "+" + ((missionsCompletedAchievement.EffectValues[(int)AchievementLevel] - 1) * 100) + "%<size=+4><sprite name=\"UI-Resource" + resource + "\">";
                }
                else
                {
                    NextLevel = string.Empty;
                    Result = string.Empty;
                }
                isMissionCompletedAchievement = true;
                Description = missionsCompletedAchievement.NextLevelText;
                if (AchievementLevel >= 1)
                    Icon = missionsCompletedAchievement.Icon[(int)AchievementLevel-1];
            }
              //Crew Amount Achievement
            else if (achievement is CrewAmountAchievementEffectDefinition)
            {
                crewAmountAchievement = Definitions.Instance.GetCrewAmountAchievement(achievement.Title);
                if (crewAmountAchievement.CharacterAmounts.Length > AchievementLevel)
                {
                    NextLevel = crewAmountAchievement.CharacterAmounts[(int)AchievementLevel].ToString();
                    // Crew rewards are transactions: the reward text is the translated Type of the
                    // transaction's result, shown without an amount.
                    Result = LeanLocalization.GetTranslationText(MelnoviaMain.Instance.DataManager.GetTransactionDefinition(crewAmountAchievement.EffectTransactions[(int)AchievementLevel]).Result.Type);
                }
                else
                {
                    NextLevel = string.Empty;
                    Result = string.Empty;
                }
                isCrewAmountAchievement = true;
                Description = crewAmountAchievement.NextLevelText;
                if (AchievementLevel >= 1)
                    Icon = crewAmountAchievement.Icon[(int)AchievementLevel-1];
            }
              //Character Reach Max Level
            else if (achievement is MaxCharacterLevelAchievementEffectDefinition)
            {
                maxCharacterLevelAchievement = Definitions.Instance.GetMaxCharacterLevelAchievement(achievement.Title);
                if (maxCharacterLevelAchievement.MaxLevels.Length > AchievementLevel)
                {
                    NextLevel = maxCharacterLevelAchievement.MaxLevels[(int)AchievementLevel].ToString();
                    // Unlike the crew branch, this reward shows the result Amount before the
                    // translated Type.
                    TransactionDefinition transDef = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(maxCharacterLevelAchievement.EffectTransactions[(int)AchievementLevel]);
                    Result = transDef.Result.Amount + " " + LeanLocalization.GetTranslationText(transDef.Result.Type);
                }
                else
                {
                    NextLevel = string.Empty;
                    Result = string.Empty;
                }
                isMaxCharacterLeveldAchievement = true;
                Description = maxCharacterLevelAchievement.NextLevelText;
                if (AchievementLevel >= 1)
                    Icon = maxCharacterLevelAchievement.Icon[(int)AchievementLevel-1];
            }

            //Error Occurred
            else
            {
                // NextLevel, Result and Icon stay unset for this entry, and Description is blanked
                // below because NextLevel is null.
                Debug.LogError("AchievementContext: " + achievement.Title + " Achievement not valid.");
            }
            // Asks the HUD to refresh its achievements influence info once the values are built.
            gameContext.RocketHUD.UpdateAchievementsInfluenceInfo();
            // At the final level there is no goal, so the next-level text is hidden as well.
            if (NextLevel == null || NextLevel == string.Empty)
                Description = string.Empty;

            // Runs Update once to set Name, IsUnlocked, Icon and the level suffix. Since lastLevel
            // is still 0, a level above 0 rebuilds goal and reward with the same values, and the
            // Old properties end up equal to them; at level 0 the Old properties stay null.
            Update(0);
        }

        IdleRocketGameContext gameContext;
        AchievementEffectDefinition achievement;
        /// <summary>
        /// Only the definition for the kind found in the constructor is set; the others stay null.
        /// </summary>
        ResourceAchievementDefinition resourceAchievement;
        ComponentTierAchievementDefinition tierAchievement;
        DestinationAchievementDefinition destinationAchievement;
        MissionsCompletedAchievementDefinition missionsCompletedAchievement;
        CrewAmountAchievementDefinition crewAmountAchievement;
        MaxCharacterLevelAchievementDefinition maxCharacterLevelAchievement;
        /// <summary>
        /// The constructor sets at most one of these flags, and Update checks them in the same
        /// order.
        /// </summary>
        bool isResourceAchievement = false;
        bool isTierAchievement = false;
        bool isDestinationAchievement = false;
        bool isMissionCompletedAchievement = false;
        bool isCrewAmountAchievement = false;
        bool isMaxCharacterLeveldAchievement = false;
        BonusCategories bonusCategory;
        /// <summary>
        /// Level seen at the last rebuild. It starts at 0, so a level-0 achievement is not rebuilt
        /// until it reaches its first level.
        /// </summary>
        double lastLevel;

        /// <summary>
        /// Each public property below wraps a DataBind property, so bound views read and observe
        /// its value through it.
        /// </summary>
        readonly Property<string> nameProperty = new Property<string>();
        public string Name
        {
            get { return nameProperty.Value; }
            set { nameProperty.Value = value; }
        }
        readonly Property<string> descriptionProperty = new Property<string>();
        public string Description
        {
            get { return descriptionProperty.Value; }
            set { descriptionProperty.Value = value; }
        }

        readonly DoubleProperty achievementLevelProperty = new DoubleProperty();
        public double AchievementLevel
        {
            get { return achievementLevelProperty.Value; }
            set { achievementLevelProperty.Value = value; }
        }

        readonly Property<string> achievementLevelTextProperty = new Property<string>();
        public string AchievementLevelText
        {
            get { return achievementLevelTextProperty.Value; }
            set { achievementLevelTextProperty.Value = value; }
        }
        readonly Property<string> nextLevelProperty = new Property<string>();
        public string NextLevel
        {
            get { return nextLevelProperty.Value; }
            set { nextLevelProperty.Value = value; }
        }
        /// <summary>
        /// The Old values keep the goal, reward and tier prefix from before the latest level
        /// change.
        /// </summary>
        readonly Property<string> oldNextLevelProperty = new Property<string>();
        public string OldNextLevel
        {
            get { return oldNextLevelProperty.Value; }
            set { oldNextLevelProperty.Value = value; }
        }
        readonly BoolProperty isUnlockedProperty = new BoolProperty();
        public bool IsUnlocked
        {
            get { return isUnlockedProperty.Value; }
            set { isUnlockedProperty.Value = value; }
        }

        readonly Property<string> iconProperty = new Property<string>();
        public string Icon
        {
            get { return iconProperty.Value; }
            set { iconProperty.Value = value; }
        }

        readonly Property<string> resultProperty = new Property<string>();
        public string Result
        {
            get { return resultProperty.Value; }
            set { resultProperty.Value = value; }
        }
        readonly Property<string> oldResultProperty = new Property<string>();
        public string OldResult
        {
            get { return oldResultProperty.Value; }
            set { oldResultProperty.Value = value; }
        }
        readonly Property<string> destinationTierProperty = new Property<string>();
        public string DestinationTier
        {
            get { return destinationTierProperty.Value; }
            set { destinationTierProperty.Value = value; }
        }
        readonly Property<string> oldDestinationTierProperty = new Property<string>();
        public string OldDestinationTier
        {
            get { return oldDestinationTierProperty.Value; }
            set { oldDestinationTierProperty.Value = value; }
        }

        /// <summary>
        /// Rebuilds goal, reward and icon only on a level change, while name, lock state and level
        /// suffix are set on every call.
        /// </summary>
        public override void Update(float elapsed)
        {
            AchievementLevel = achievement.GetCurrentAchievementValue();
            if(lastLevel != AchievementLevel)
            {
                // The previous goal, reward and tier prefix are saved before they are rebuilt, so the
                // feedback view shows the step just reached, the final one too.
                OldNextLevel = NextLevel;
                OldResult = Result;
                OldDestinationTier = DestinationTier;
                //Set Properties of the Context
                //Ressource Achievement
                if (isResourceAchievement && resourceAchievement != null)
                {
                    if (resourceAchievement.ResourceAmounts.Length > AchievementLevel)
                    {
                        NextLevel = LocaHelper.AsExponentialString(resourceAchievement.ResourceAmounts[(int)AchievementLevel], false,(Melnovia.LocaHelper.ExponentSystem)(int)Constants.Instance.GetRemoteLong("ExponentSystem"), false, 2, 1).ToString();
                        Result = "+" + ((resourceAchievement.EffectValues[(int)AchievementLevel] - 1) * 100) + "%<size=+4><sprite name=\"UI-Resource" + resourceAchievement.Resource + "\">";
                    }
                    else
                    {
                        NextLevel = string.Empty;
                        Result = string.Empty;
                    }
                    if (AchievementLevel >= 1)
                                Icon = resourceAchievement.Icon[(int)AchievementLevel-1];
                }
                //ComponentTier Acchievement
                else if (isTierAchievement && tierAchievement != null)
                {
                    // Same rule as in the constructor: a missing structure clears goal and reward
                    // like the final level does.
                    if (tierAchievement.AverageTiers.Length > AchievementLevel && ((ComponentTierEffectDefinition)achievement).GetStructure() != null)
                    {
                        NextLevel = tierAchievement.AverageTiers[(int)AchievementLevel].ToString();
                        Result = "+" + ((tierAchievement.EffectValues[(int)AchievementLevel] - 1) * 100) + "% <size=+4>";
                        foreach (var res in ((ComponentTierEffectDefinition)achievement).GetStructure().StructureResources)
                        {
                            Result += "<sprite name=\"UI-StatIcon";
                            Result += res.Key + "\">";
                        }
                    }
                    else
                    {
                        NextLevel = string.Empty;
                        Result = string.Empty;
                    }
                    if (AchievementLevel >= 1)
                                Icon = tierAchievement.Icon[(int)AchievementLevel-1];
                }
                //Destination Reached Achievement
                else if (isDestinationAchievement && destinationAchievement != null)
                {
                    if (destinationAchievement.TransactionIds.Length > AchievementLevel)
                    {
                        DestinationDefinition dd = Definitions.GetDestinationDefinition(destinationAchievement.TransactionIds[(int)AchievementLevel]);
                        DestinationTier = dd.Tier + ": ";
                        NextLevel = dd.Title;

                        Result = "+" + ((destinationAchievement.EffectValues[(int)AchievementLevel] - 1) * 100) + "%<size=+4><sprite name=\"UI-Resource" + destinationAchievement.EffectIndex.Replace("Global", string.Empty) + "\">";
                    }
                    else
                    {
                        // Once the last destination is reached, the tier prefix is cleared along
                        // with goal and reward.
                        DestinationTier = string.Empty;
                        NextLevel = string.Empty;
                        Result = string.Empty;
                    }
                    if (AchievementLevel >= 1)
                                Icon = destinationAchievement.Icon[(int)AchievementLevel-1];
                }
                //Mission Completed Achievement
                else if (isMissionCompletedAchievement && missionsCompletedAchievement != null)
                {
                    if (missionsCompletedAchievement.MissionsCompleted.Length > AchievementLevel)
                    {
                        NextLevel = missionsCompletedAchievement.MissionsCompleted[(int)AchievementLevel].ToString();
                        string resource = "Money";
                        if (missionsCompletedAchievement.EffectIndex == "GlobalScience") resource = "Science";
                        Result = "+" + ((missionsCompletedAchievement.EffectValues[(int)AchievementLevel] - 1) * 100) + "%<size=+4><sprite name=\"UI-Resource" + resource + "\">";
                    }
                    else
                    {
                        NextLevel = string.Empty;
                        Result = string.Empty;
                    }
                    if (AchievementLevel >= 1)
                                Icon = missionsCompletedAchievement.Icon[(int)AchievementLevel-1];
                }
                //Crew Amount Achievement
                else if (isCrewAmountAchievement && crewAmountAchievement != null)
                {
                    if (crewAmountAchievement.CharacterAmounts.Length > AchievementLevel)
                    {
                        NextLevel = crewAmountAchievement.CharacterAmounts[(int)AchievementLevel].ToString();
                        Result = LeanLocalization.GetTranslationText(MelnoviaMain.Instance.DataManager.GetTransactionDefinition(crewAmountAchievement.EffectTransactions[(int)AchievementLevel]).Result.Type);
                    }
                    else
                    {
                        NextLevel = string.Empty;
                        Result = string.Empty;
                    }
                    if (AchievementLevel >= 1)
                                Icon = crewAmountAchievement.Icon[(int)AchievementLevel-1];
                }
                //Character Reach Max Level
                else if (isMaxCharacterLeveldAchievement && maxCharacterLevelAchievement != null)
                {
                    if (maxCharacterLevelAchievement.MaxLevels.Length > AchievementLevel)
                    {
                        NextLevel = maxCharacterLevelAchievement.MaxLevels[(int)AchievementLevel].ToString();
                        TransactionDefinition transDef = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(maxCharacterLevelAchievement.EffectTransactions[(int)AchievementLevel]);
                        Result = transDef.Result.Amount + " " + LeanLocalization.GetTranslationText(transDef.Result.Type);
                    }
                    else
                    {
                        NextLevel = string.Empty;
                        Result = string.Empty;
                    }
                    if (AchievementLevel >= 1)
                                Icon = maxCharacterLevelAchievement.Icon[(int)AchievementLevel-1];
                }
                gameContext.RocketHUD.UpdateAchievementsInfluenceInfo();
                if (NextLevel == null || NextLevel == string.Empty)
                    Description = string.Empty;

                // Stored last, so the next call rebuilds only after the level moves again.
                lastLevel = AchievementLevel;
            }

            // Set on every call, even when the level did not change.
            Name = achievement.Title;
            IsUnlocked = AchievementLevel > 0;
            // The locked icon overrides any icon at level 0.
            if (!IsUnlocked)
                Icon = "Achievements-LockedAchievement";

            // A nonzero level gives " - " followed by the level as formatted by ToRomanFormat;
            // level 0 shows no suffix.
            if (AchievementLevel != 0)
                AchievementLevelText = " - " + AchievementLevel.ToRomanFormat();
            else
                AchievementLevelText = string.Empty;
        }

    }

}
