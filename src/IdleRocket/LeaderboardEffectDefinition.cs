/*
 * Turns one leaderboard definition into a score object that computes its current value from game
 * state and submits it only when it changes. Both constructors parse the type name into a
 * LeaderboardType and register the object with the bonus manager as a score with no effect
 * attached. UpdateLeaderboardvalue picks a metric by type: an order of magnitude for money and
 * science, a lowest component tier, a count or highest level of characters, a mission count, or
 * the highest unlocked destination tier of one income type. Structure-based types read the
 * structure passed at construction, so it must be given for those types.
 */
using System;
using Melnovia;

namespace IdleRocket
{
    public class LeaderboardEffectDefinition : AchievementEffectDefinition
    {
        public string LeaderboardTitle;
        public string TypeName;

        private IdleRocketGame game;
        private StructureModel structure;

        /// <summary>
        /// The base gets -1 for effect index and category and no achievement ids, since only the
        /// leaderboard id is used.
        /// </summary>
        public LeaderboardEffectDefinition(string title, string socialLeaderboardId,
            string type, IdleRocketGame game, StructureModel structure = null)
            : base(title, -1, -1, null, socialLeaderboardId)
        {
            LeaderboardTitle = title;
            TypeName = type;
            // Enum.Parse throws when the name is not a LeaderboardType member.
            Type = (LeaderboardType) Enum.Parse(typeof(LeaderboardType), TypeName);

            this.game = game;
            this.structure = structure;

            //we do not want to add an AchievementEffect, because we don't need a number attached
            game.BonusManager.AddScoreWithoutEffect(this);
        }

        /// <summary>
        /// Same as the other constructor but takes its title, type and leaderboard id from a loaded
        /// definition.
        /// </summary>
        public LeaderboardEffectDefinition(LeaderboardDefinition leaderboard, IdleRocketGame game, StructureModel structure = null)
            : base(leaderboard.LeaderboardTitle, -1, -1, null, leaderboard.SocialLeaderboardId)
        {
            LeaderboardTitle = leaderboard.LeaderboardTitle;
            TypeName = leaderboard.TypeName;
            Type = (LeaderboardType)Enum.Parse(typeof(LeaderboardType), TypeName);

            this.game = game;
            this.structure = structure;

            //we do not want to add an AchievementEffect, because we don't need a number attached
            game.BonusManager.AddScoreWithoutEffect(this);
        }

        public LeaderboardType Type { get; private set; }

        /// <summary>
        /// Starts at 0, so the first update submits only when the computed value is not 0.
        /// </summary>
        private long leaderboardValue { get; set; }
        public void UpdateLeaderboardvalue()
        {
            long oldValue = leaderboardValue;

            switch (Type)
            {
                case LeaderboardType.Money:
                    // Submits the order of magnitude, not the raw amount: a MaxMoney of 12,500,000
                    // gives 7. A maximum below 1 counts as 1, so it gives 0 and nothing is
                    // submitted.
                    this.leaderboardValue = (long) Math.Log10(Math.Max(game.SaveData.MaxMoney, 1));
                    break;
                case LeaderboardType.Science:
                    this.leaderboardValue = (long)Math.Log10(Math.Max(game.SaveData.MaxScience, 1));
                    break;
                // The three tier types share one rule: the lowest tier among the structure's
                // components; with no components the value stays int.MaxValue.
                case LeaderboardType.MinTierRocket:
                case LeaderboardType.MinTierSpaceStation:
                case LeaderboardType.MinTierSpaceBase:
                    int min = int.MaxValue;
                    foreach (IdleRocketSave.StructureComponent component in structure.Components)
                    {
                        if (component.Tier < min)
                        {
                            min = component.Tier;
                        }
                    }
                    this.leaderboardValue = min;
                    break;
                case LeaderboardType.CharactersOwned:
                    // Counts unlocked characters only, the same Level >= 1 rule CharacterManager
                    // uses.
                    int numCharacters = 0;
                    foreach (CharacterManager.Character c in game.Characters.AllCharacters)
                    {
                        if (c.Unlocked)
                        {
                            numCharacters++;
                        }
                    }
                    this.leaderboardValue = numCharacters;
                    break;
                case LeaderboardType.MaxCharacterLevel:
                    int maxLevel = 0;
                    foreach (CharacterManager.Character c in game.Characters.AllCharacters)
                    {
                        if (c.Level > maxLevel)
                        {
                            maxLevel = c.Level;
                        }
                    }
                    this.leaderboardValue = maxLevel;
                    break;
                case LeaderboardType.MissionsCompleted:
                    this.leaderboardValue = game.SaveData.MissionsCompleted;
                    break;
                // Highest tier among unlocked non-mission destinations with money income; with
                // none above tier 0 the value is 0.
                case LeaderboardType.RocketMoneyDestinationsUnlocked:
                case LeaderboardType.SpaceStationMoneyDestinationsUnlocked:
                case LeaderboardType.SpaceBaseMoneyDestinationsUnlocked:
                    int maxMoneyTier = 0;
                    foreach (string id in structure.Slot.UnlockedDestinations)
                    {
                        DestinationDefinition dest = Definitions.GetDestinationDefinition(id);
                        if (maxMoneyTier < dest.Tier && dest.IncomeType.Equals("Money") && !dest.IsMission)
                        {
                            maxMoneyTier = dest.Tier;
                        }
                    }
                    this.leaderboardValue = maxMoneyTier;
                    break;
                case LeaderboardType.RocketScienceDestinationsUnlocked:
                case LeaderboardType.SpaceStationScienceDestinationsUnlocked:
                case LeaderboardType.SpaceBaseScienceDestinationsUnlocked:
                    int maxScienceTier = 0;
                    foreach (string id in structure.Slot.UnlockedDestinations)
                    {
                        DestinationDefinition dest = Definitions.GetDestinationDefinition(id);
                        if (maxScienceTier < dest.Tier && dest.IncomeType.Equals("Science") && !dest.IsMission)
                        {
                            maxScienceTier = dest.Tier;
                        }
                    }
                    this.leaderboardValue = maxScienceTier;
                    break;
                default:
                    break;
            }

            // Submits only on change, cast to int, so repeated calls with no progress send
            // nothing.
            if (leaderboardValue != oldValue)
            {
                this.submitAchievement((int)leaderboardValue);
            }
        }

        public long LeaderboardValue { get { return leaderboardValue; } }
    }

    public class LeaderboardDefinition
    {
        public string LeaderboardTitle;
        public string TypeName;
        public string SocialLeaderboardId;
    }
}
