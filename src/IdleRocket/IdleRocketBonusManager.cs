/*
 * Builds and refreshes every bonus source that feeds the base bonus manager's effect slots. The
 * constructor registers boost effects, then turns each group of achievement definitions into
 * effect objects, adds each under its effect index and computes its starting value with
 * UpdateAchievementValue. Money and science prestige and premium-multiplier effects are added
 * last, once for each of the two income effects. Effect names from data are turned into indexes by
 * two lookup methods that log an error and return -1 for unknown names. The public change methods
 * are hooks for other code: each refreshes only the group of effects tied to that kind of game
 * change.
 */
using System;
using System.Collections.Generic;
using Melnovia;
using UnityEngine;

namespace IdleRocket
{
    public class IdleRocketBonusManager : BonusManagerBase
    {
        /// <summary>
        /// Every group list is kept so the matching change method can refresh just that group
        /// without walking the base manager's effects.
        /// </summary>
        public List<DestinationAchievementEffectDefinition> DestinationAchievements =
            new List<DestinationAchievementEffectDefinition>();
        public List<ResourceAchievementEffectDefinition> ResourceAchievements =
            new List<ResourceAchievementEffectDefinition>();
        public List<ComponentTierEffectDefinition> ComponentTierAchievements =
            new List<ComponentTierEffectDefinition>();
        public List<MissionsCompletedAchievementEffectDefinition> MissionsCompletedAchievements =
            new List<MissionsCompletedAchievementEffectDefinition>();
        public List<CrewAmountAchievementEffectDefinition> CrewAmountAchievements =
            new List<CrewAmountAchievementEffectDefinition>();
        public List<MaxCharacterLevelAchievementEffectDefinition> CharacterMaxLevelAchievements =
            new List<MaxCharacterLevelAchievementEffectDefinition>();
        /// <summary>
        /// Prestige and premium effects are held directly since each exists once per income type.
        /// </summary>
        public PrestigeEffectDefinition MoneyPrestigeEffect;
        public PrestigeEffectDefinition SciencePrestigeEffect;
        public PremiumMultiplierDefinition MoneyPremiumMultiplierEffect;
        public PremiumMultiplierDefinition SciencePremiumMultiplierEffect;

        private IdleRocketGame game;

        /// <summary>
        /// getEffectIndexByEffectName maps seven effect names, matching the first base argument.
        /// </summary>
        public IdleRocketBonusManager(IdleRocketGame game) : base(7, 4)
        { // Change if new BonusEffect or BonusEffectCategory
            this.game = game;

            addBoostEffect((int)BonusEffect.GlobalMoney, "MoneyBoostEffect");
            addBoostEffect((int)BonusEffect.GlobalScience, "ScienceBoostEffect");
            addBoostEffect((int)BonusEffect.EventCurrency, "EventCurrencyBoostEffect");

            // Goes through populateDestAchievements, which registers only money and science
            // destination achievements; others get their modifier values prepared but no effect.
            foreach (DestinationAchievementDefinition destAchiev in Definitions.GetDestinationAchievementDefinitions())
            {
                int effectIndex = getEffectIndexByEffectName(destAchiev.EffectIndex);
                populateDestAchievements(destAchiev.AchievementTitle, effectIndex,
                                         destAchiev.TransactionIds, destAchiev.EffectValues,
                                         destAchiev.SocialAchievementId, destAchiev.SocialLeaderboardId);
            }

            foreach (ResourceAchievementDefinition resAchiev in Definitions.GetResourceAchievementDefinitions())
            {
                // Resource achievements look up their index by resource name, not by an effect
                // name like the other groups.
                int effectIndex = getEffectIndexByResourceName(resAchiev.Resource);

                ResourceAchievementEffectDefinition def = new ResourceAchievementEffectDefinition(game,
                    resAchiev.AchievementTitle, resAchiev.Resource, effectIndex, resAchiev.ResourceAmounts, 
                    resAchiev.EffectValues, resAchiev.SocialAchievementIds, resAchiev.SocialLeaderboardId);
                ResourceAchievements.Add(def);
                base.AddEffect(effectIndex, def);
                def.UpdateAchievementValue();
            }

            foreach (ComponentTierAchievementDefinition componentTierAchiev in Definitions.GetComponentTierAchievementDefinitions())
            {
                // Keeps the last structure whose definition id matches; if none matches, or it is
                // not a StructureModel, null is passed on.
                StructureModel structure = null;
                for (int i = 0; i < game.Structures.Count; i++)
                {
                    StructureDefinition structureDef = game.Structures[i].GetStructureDefinition();
                    if (structureDef.StructureId.Equals(componentTierAchiev.StructureId))
                    {
                        structure = game.Structures[i] as StructureModel;
                    }
                }

                int effectIndex = getEffectIndexByEffectName(componentTierAchiev.EffectIndex);
                ComponentTierEffectDefinition def = new ComponentTierEffectDefinition(structure,
                    componentTierAchiev.AchievementTitle, effectIndex, componentTierAchiev.AverageTiers, 
                    componentTierAchiev.EffectValues, componentTierAchiev.SocialAchievementIds, componentTierAchiev.SocialLeaderboardId);
                ComponentTierAchievements.Add(def);
                base.AddEffect(effectIndex, def);
                def.UpdateAchievementValue();
            }

            foreach (MissionsCompletedAchievementDefinition missionsCompletedAchiev in Definitions.GetMissionsCompletedDefinitions())
            {
                int effectIndex = getEffectIndexByEffectName(missionsCompletedAchiev.EffectIndex);

                MissionsCompletedAchievementEffectDefinition def = new MissionsCompletedAchievementEffectDefinition(game,
                    missionsCompletedAchiev.AchievementTitle, effectIndex, missionsCompletedAchiev.MissionsCompleted,
                    missionsCompletedAchiev.EffectValues, missionsCompletedAchiev.SocialAchievementIds, missionsCompletedAchiev.SocialLeaderboardId);
                MissionsCompletedAchievements.Add(def);
                base.AddEffect(effectIndex, def);
                def.UpdateAchievementValue();
            }

            foreach (CrewAmountAchievementDefinition crewAmountAchiev in Definitions.GetCrewAmountAchievementDefinitions())
            {
                int effectIndex = getEffectIndexByEffectName(crewAmountAchiev.EffectIndex);

                CrewAmountAchievementEffectDefinition def = new CrewAmountAchievementEffectDefinition(game,
                    crewAmountAchiev.AchievementTitle, effectIndex, crewAmountAchiev.CharacterAmounts,
                    crewAmountAchiev.EffectTransactions, crewAmountAchiev.SocialAchievementIds, crewAmountAchiev.SocialLeaderboardId);
                CrewAmountAchievements.Add(def);
                base.AddEffect(effectIndex, def);
                def.UpdateAchievementValue();
            }

            foreach (MaxCharacterLevelAchievementDefinition maxLevelAchiev in Definitions.GetMaxCharacterLevelAchievementDefinitions())
            {
                int effectIndex = getEffectIndexByEffectName(maxLevelAchiev.EffectIndex);

                MaxCharacterLevelAchievementEffectDefinition def = new MaxCharacterLevelAchievementEffectDefinition(game,
                    maxLevelAchiev.AchievementTitle, effectIndex, maxLevelAchiev.MaxLevels,
                    maxLevelAchiev.EffectTransactions, maxLevelAchiev.SocialAchievementIds, maxLevelAchiev.SocialLeaderboardId);
                CharacterMaxLevelAchievements.Add(def);
                base.AddEffect(effectIndex, def);
                def.UpdateAchievementValue();
            }

            // Each prestige effect is added under its own income index with an empty title, so
            // money and science each get one.
            MoneyPrestigeEffect = new PrestigeEffectDefinition(string.Empty, 
                (int) BonusEffect.GlobalMoney, (int)BonusEffectCategory.PrestigeAchievement, game);
            SciencePrestigeEffect = new PrestigeEffectDefinition(string.Empty,
                (int) BonusEffect.GlobalScience, (int)BonusEffectCategory.PrestigeAchievement, game);
            AddEffect((int)BonusEffect.GlobalMoney, MoneyPrestigeEffect);
            AddEffect((int)BonusEffect.GlobalScience, SciencePrestigeEffect);
            MoneyPrestigeEffect.UpdateAchievementValue();
            SciencePrestigeEffect.UpdateAchievementValue();

            MoneyPremiumMultiplierEffect = new PremiumMultiplierDefinition(string.Empty,
                (int)BonusEffect.GlobalMoney, (int)BonusEffectCategory.PremiumMultiplierAchievement, game);
            SciencePremiumMultiplierEffect = new PremiumMultiplierDefinition(string.Empty,
                (int)BonusEffect.GlobalScience, (int)BonusEffectCategory.PremiumMultiplierAchievement, game);
            AddEffect((int)BonusEffect.GlobalMoney, MoneyPremiumMultiplierEffect);
            AddEffect((int)BonusEffect.GlobalScience, SciencePremiumMultiplierEffect);
            MoneyPremiumMultiplierEffect.UpdateAchievementValue();
            SciencePremiumMultiplierEffect.UpdateAchievementValue();
        }

        /// <summary>
        /// Returns -1 and logs an error for an unknown name; callers pass -1 on without checking.
        /// </summary>
        private int getEffectIndexByEffectName(string name)
        {
            int effectIndex = -1;
            switch (name)
            {
                case "GlobalMoney":
                    effectIndex = (int)BonusEffect.GlobalMoney;
                    break;
                case "GlobalScience":
                    effectIndex = (int)BonusEffect.GlobalScience;
                    break;
                case "RocketAttribute":
                    effectIndex = (int)BonusEffect.RocketAttribute;
                    break;
                case "SpaceStationAttribute":
                    effectIndex = (int)BonusEffect.SpaceStationAttribute;
                    break;
                case "SpaceBaseAttribute":
                    effectIndex = (int)BonusEffect.SpaceBaseAttribute;
                    break;
                case "Other":
                    effectIndex = (int)BonusEffect.Other;
                    break;
                case "EventCurrency":
                    effectIndex = (int)BonusEffect.EventCurrency;
                    break;
                default:
                    Debug.LogError(name + " not found in BonusEffects");
                    break;
            }

            return effectIndex;
        }

        /// <summary>
        /// Maps a resource name to the income effect it raises: "Money" gives GlobalMoney and
        /// "Science" gives GlobalScience.
        /// </summary>
        private int getEffectIndexByResourceName(string name)
        {
            int effectIndex = -1;
            switch (name)
            {
                case "Money":
                    effectIndex = (int)BonusEffect.GlobalMoney;
                    break;
                case "Science":
                    effectIndex = (int)BonusEffect.GlobalScience;
                    break;
                case "EventCurrency":
                    effectIndex = (int)BonusEffect.EventCurrency;
                    break;
                default:
                    Debug.LogError(name + " not found in BonusEffects");
                    break;
            }

            return effectIndex;
        }
        
        protected void populateDestAchievements(string title, int effectIndex, string[] transactions,
            double[] effects, string[] socialAchievementIds, string socialLeaderboardId)
        {
            // Runs for every destination achievement, even those the switch below ignores.
            base.populateModifierValues(effectIndex);

            switch ((BonusEffect)effectIndex)
            {
                case BonusEffect.GlobalMoney:
                    addTransactionAchievement(title, effectIndex,
                        transactions, effects,
                        socialAchievementIds, socialLeaderboardId);
                    break;
                case BonusEffect.GlobalScience:
                    addTransactionAchievement(title, effectIndex,
                        transactions, effects,
                        socialAchievementIds, socialLeaderboardId);
                    break;
            }
        }

        private void addBoostEffect(int effectIndex, string transactionId)
        {
            // Read from remote config on each call and cut to int, so each of the three boost
            // effects takes the value current at construction.
            int boostFactor = (int)Constants.Instance.GetRemoteLong("BoostFactor", false, true);
            BoostEffectDefinition effect = new BoostEffectDefinition(effectIndex, 0,
                transactionId, boostFactor);
            base.AddBoostEffect(effectIndex, effect);
        }

        /// <summary>
        /// Adds the effect, keeps it for DestinationUnlocked and computes its first value, in that
        /// order.
        /// </summary>
        private void addTransactionAchievement(string title, int effectIndex, 
            string[] transactionIds, double[] effectValues,
            string[] socialAchievementIds = null, string socialLeaderboardId = null)
        {
            DestinationAchievementEffectDefinition def =
                new DestinationAchievementEffectDefinition(game, effectIndex, title,
                    transactionIds, effectValues, socialAchievementIds, socialLeaderboardId);
            AddEffect(effectIndex, def);
            DestinationAchievements.Add(def);
            def.UpdateAchievementValue();
        }

        /// <summary>
        /// Called after a destination unlocks so every destination achievement recomputes its
        /// value.
        /// </summary>
        public void DestinationUnlocked()
        {
            for (int i = 0; i < DestinationAchievements.Count; i++)
            {
                DestinationAchievements[i].UpdateAchievementValue();
            }
        }

        public void ResourceMaxChange()
        {
            for (int i = 0; i < ResourceAchievements.Count; i++)
            {
                ResourceAchievements[i].UpdateAchievementValue();
            }
        }

        public void TierMinChange()
        {
            for (int i = 0; i < ComponentTierAchievements.Count; i++)
            {
                ComponentTierAchievements[i].UpdateAchievementValue();
            }
        }

        public void MissionsCompletedChange()
        {
            for (int i = 0; i < MissionsCompletedAchievements.Count; i++)
            {
                MissionsCompletedAchievements[i].UpdateAchievementValue();
            }
        }

        public void CharacterAmountsChange()
        {
            for (int i = 0; i < CrewAmountAchievements.Count; i++)
            {
                CrewAmountAchievements[i].UpdateAchievementValue();
            }
        }

        public void CharacterMaxLevelChange()
        {
            for (int i = 0; i < CharacterMaxLevelAchievements.Count; i++)
            {
                CharacterMaxLevelAchievements[i].UpdateAchievementValue();
            }
        }

        /// <summary>
        /// Only refreshes the current prestige score; the applied multiplier changes through each
        /// effect's UpdateTo.
        /// </summary>
        public void PrestigeChange()
        {
            MoneyPrestigeEffect.UpdateAchievementValue();
            SciencePrestigeEffect.UpdateAchievementValue();
        }

        /// <summary>
        /// Re-reads the premium item amount and promo state for both income effects.
        /// </summary>
        public void PromoChange()
        {
            MoneyPremiumMultiplierEffect.UpdateAchievementValue();
            SciencePremiumMultiplierEffect.UpdateAchievementValue();
        }
    }
}
