/*
 * Holds every achievement of the game grouped by kind, plus one entry per platform auth method for
 * opening that platform's achievement and leaderboard screens. The constructor makes sure the
 * model has a bonus manager, then wraps each achievement definition in an AchievementContext
 * inside the collection for its kind. Update forwards to each AchievementContext, compares its
 * level before and after, and publishes any entry that changed as ChangedAchievement wrapped in an
 * AchievementFeedbackContext. The auth entries are updated last.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class AchievementOverviewContext : UpdatedContext
    {
        /// <summary>
        /// Passed on to every AchievementContext and AchievementFeedbackContext created here.
        /// </summary>
        IdleRocketGameContext parentContext;

        public AchievementOverviewContext(IdleRocketGameContext parentContext)
        {
            // The collections are created first, since the loops below add straight into them.
            DestinationAchievements = new Collection<AchievementContext>();
            ResourceAchievements = new Collection<AchievementContext>();
            ComponentTierAchievements = new Collection<AchievementContext>();
            MissionsCompletedAchievements = new Collection<AchievementContext>();
            CrewAmountAchievements = new Collection<AchievementContext>();
            MaxLevelCharacterAchievements = new Collection<AchievementContext>();
            AuthProviderAchievements = new Collection<AuthProviderAchievementsContext>();

            // One entry per existing auth method, in PlatformManager order.
            for (int i = 0; i < MelnoviaMain.Instance.PlatformManager.ExistingAuthMethods.Count; i++)
            {
                AuthProviderAchievements.Add(new AuthProviderAchievementsContext(MelnoviaMain.Instance.PlatformManager.ExistingAuthMethods[i]));
            }

            this.parentContext = parentContext;

            // Created here when the model has none, since every achievement list below is read
            // from it.
            if (parentContext.Model.BonusManager == null)
                parentContext.Model.BonusManager = new IdleRocketBonusManager(parentContext.Model);

            //Collect DestinationAchievemnts
            foreach (DestinationAchievementEffectDefinition budEffDesDef in parentContext.Model.BonusManager.DestinationAchievements)
            {
                // The typed foreach casts each element, so an entry of another type in the list
                // throws an InvalidCastException. The effect category is cast to BonusCategories
                // for each context.
                DestinationAchievements.Add(new AchievementContext(parentContext, budEffDesDef, (BonusCategories)budEffDesDef.EffectCategory));
            }
            //Collect ResourceAchievmentes
            foreach (ResourceAchievementEffectDefinition budEffResDef in parentContext.Model.BonusManager.ResourceAchievements)
            {
                ResourceAchievements.Add(new AchievementContext(parentContext, budEffResDef, (BonusCategories)budEffResDef.EffectCategory));
            }
            //Collect ComponentTierAchievements
            foreach (ComponentTierEffectDefinition budEffTierDef in parentContext.Model.BonusManager.ComponentTierAchievements)
            {
                ComponentTierAchievements.Add(new AchievementContext(parentContext, budEffTierDef, (BonusCategories)budEffTierDef.EffectCategory));
            }
            //Collect MissionsCompletedAchievements
            foreach (MissionsCompletedAchievementEffectDefinition budEffTierDef in parentContext.Model.BonusManager.MissionsCompletedAchievements)
            {
                // Each new AchievementContext already computes its current values in its own
                // constructor.
                MissionsCompletedAchievements.Add(new AchievementContext(parentContext, budEffTierDef, (BonusCategories)budEffTierDef.EffectCategory));
            }
            //Collect CrewAmountAchievements
            foreach (CrewAmountAchievementEffectDefinition budEffTierDef in parentContext.Model.BonusManager.CrewAmountAchievements)
            {
                CrewAmountAchievements.Add(new AchievementContext(parentContext, budEffTierDef, (BonusCategories)budEffTierDef.EffectCategory));
            }
            //Collect Character Reach Max Level Achievements
            foreach (MaxCharacterLevelAchievementEffectDefinition budEffChDef in parentContext.Model.BonusManager.CharacterMaxLevelAchievements)
            {
                MaxLevelCharacterAchievements.Add(new AchievementContext(parentContext, budEffChDef, (BonusCategories)budEffChDef.EffectCategory));
            }

            // One more HUD refresh after all contexts exist; each context also refreshes it while
            // being built.
            parentContext.RocketHUD.UpdateAchievementsInfluenceInfo();
        }

        /// <summary>
        /// The collections sit behind DataBind properties so views can bind to the lists
        /// themselves.
        /// </summary>
        private readonly Property<Collection<AchievementContext>> destinationAchievementsProperty = new Property<Collection<AchievementContext>>();
        public Collection<AchievementContext> DestinationAchievements
        {
            get { return destinationAchievementsProperty.Value; }
            set { destinationAchievementsProperty.Value = value; }
        }

        private readonly Property<Collection<AchievementContext>> resourceAchievementsProperty = new Property<Collection<AchievementContext>>();
        public Collection<AchievementContext> ResourceAchievements
        {
            get { return resourceAchievementsProperty.Value; }
            set { resourceAchievementsProperty.Value = value; }
        }

        private readonly Property<Collection<AchievementContext>> componentTierAchievementsProperty = new Property<Collection<AchievementContext>>();
        public Collection<AchievementContext> ComponentTierAchievements
        {
            get { return componentTierAchievementsProperty.Value; }
            set { componentTierAchievementsProperty.Value = value; }
        }

        private readonly Property<Collection<AchievementContext>> missionsCompletedAchievementsProperty = new Property<Collection<AchievementContext>>();
        public Collection<AchievementContext> MissionsCompletedAchievements
        {
            get { return missionsCompletedAchievementsProperty.Value; }
            set { missionsCompletedAchievementsProperty.Value = value; }
        }

        private readonly Property<Collection<AchievementContext>> crewAmountAchievementsProperty = new Property<Collection<AchievementContext>>();
        public Collection<AchievementContext> CrewAmountAchievements
        {
            get { return crewAmountAchievementsProperty.Value; }
            set { crewAmountAchievementsProperty.Value = value; }
        }

        private readonly Property<Collection<AchievementContext>> maxLevelCharacterAchievementsProperty = new Property<Collection<AchievementContext>>();
        public Collection<AchievementContext> MaxLevelCharacterAchievements
        {
            get { return maxLevelCharacterAchievementsProperty.Value; }
            set { maxLevelCharacterAchievementsProperty.Value = value; }
        }

        private readonly Property<Collection<AuthProviderAchievementsContext>> authProviderAchievementsProperty = new Property<Collection<AuthProviderAchievementsContext>>();
        public Collection<AuthProviderAchievementsContext> AuthProviderAchievements
        {
            get { return authProviderAchievementsProperty.Value; }
            set { authProviderAchievementsProperty.Value = value; }
        }

        /// <summary>
        /// Holds the latest achievement whose level changed. It is not cleared on calls where
        /// nothing changes, so it keeps its value until a later change replaces it.
        /// </summary>
        readonly Property<AchievementFeedbackContext> changedAchievementProperty = new Property<AchievementFeedbackContext>();
        public AchievementFeedbackContext ChangedAchievement
        {
            get { return changedAchievementProperty.Value; }
            set { changedAchievementProperty.Value = value; }
        }

        /// <summary>
        /// Levels are compared per entry: the level before its Update against the level after it.
        /// </summary>
        public override void Update(float elapsed)
        {
            // Reads entry 0, so DestinationAchievements must not be empty; the value is
            // overwritten before each comparison.
            double changed = DestinationAchievements[0].AchievementLevel;
            //Collect DestinationAchievemnts
            foreach (AchievementContext budEff in DestinationAchievements)
            {
                changed = budEff.AchievementLevel;
                budEff.Update(elapsed);
                // A change in either direction counts. When several entries change in one call,
                // the last one in the order destination, resource, tier, missions, crew, max level
                // is the one kept.
                if (changed != budEff.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(budEff, parentContext);
                }
            }
            //Collect ResourceAchievmentes
            foreach (AchievementContext budEff in ResourceAchievements)
            {
                changed = budEff.AchievementLevel;
                budEff.Update(elapsed);
                if (changed != budEff.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(budEff, parentContext);
                }
            }
            //Collect ComponentTierAchievements
            foreach (AchievementContext budEff in ComponentTierAchievements)
            {
                changed = budEff.AchievementLevel;
                budEff.Update(elapsed);
                if (changed != budEff.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(budEff, parentContext);
                }
            }
            //Collect MissionCompletedAchievements
            foreach (AchievementContext budEff in MissionsCompletedAchievements)
            {
                changed = budEff.AchievementLevel;
                budEff.Update(elapsed);
                if (changed != budEff.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(budEff, parentContext);
                }
            }
            //Collect CrewAmountAchievements
            foreach (AchievementContext budEff in CrewAmountAchievements)
            {
                changed = budEff.AchievementLevel;
                budEff.Update(elapsed);
                if (changed != budEff.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(budEff, parentContext);
                }
            }

            // Max-level achievements are checked last, so a change here replaces any found earlier
            // in the same call.
            foreach (AchievementContext characterMax in MaxLevelCharacterAchievements)
            {
                changed = characterMax.AchievementLevel;
                characterMax.Update(elapsed);
                if (changed != characterMax.AchievementLevel)
                {
                    ChangedAchievement = new AchievementFeedbackContext(characterMax, parentContext);
                }
            }

            // Auth entries use the parameterless Update of their base AuthContext and have no
            // level to compare.
            foreach (AuthProviderAchievementsContext budEff in AuthProviderAchievements)
            {
                budEff.Update();
            }
        }


        /// <summary>
        /// One bindable entry per auth method; AuthMethod comes from the base AuthContext.
        /// </summary>
        public class AuthProviderAchievementsContext : AuthContext
        {
            readonly Property<string> achievementIconProperty = new Property<string>();
            readonly Property<string> leaderboardIconProperty = new Property<string>();

            public AuthProviderAchievementsContext(string authMethod) : base(authMethod)
            {
                // Icons are fetched once, when the entry is created.
                AchievementIcon = MelnoviaMain.Instance.PlatformManager.AchievementIcon(AuthMethod);
                LeaderboardIcon = MelnoviaMain.Instance.PlatformManager.LeaderboardIcon(AuthMethod);
            }

            public string AchievementIcon
            {
                get { return achievementIconProperty.Value; }
                set { achievementIconProperty.Value = value; }
            }

            public string LeaderboardIcon
            {
                get { return leaderboardIconProperty.Value; }
                set { leaderboardIconProperty.Value = value; }
            }

            /// <summary>
            /// Opens this entry's AuthMethod.
            /// </summary>
            public void OpenSocialAchievements()
            {
                // Passes this entry's AuthMethod to PlatformManager to show that platform's
                // achievements.
                MelnoviaMain.Instance.PlatformManager.OnAchievements(AuthMethod);
            }

            public void OpenSocialLeaderboards()
            {
                // Same as above, but for the leaderboards of this entry's AuthMethod.
                MelnoviaMain.Instance.PlatformManager.OnLeaderboards(AuthMethod);
            }
        }
    }
}
