/*
 * Runs the game's live state on top of a save object: one Structure model per save slot, income
 * rates, prestige score, offline earnings and event flags. InitFromSave either starts a new game
 * or rebuilds models from saved slots and migrates old data, then creates the bonus manager and
 * leaderboard trackers; it must run before Update. Update advances time in chunks that end at
 * boost expiries or tier-upgrade completions, lets each structure earn, holds back long-gap
 * earnings as an offline summary, polls promotions to start or end events, and recomputes prestige
 * score and rates. Models are built with their slot's index, and slots past the first three hold
 * event structures.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using IdleRocket;
using UnbiasedTimeManager;

namespace IdleRocket
{
    /// <summary>
    /// Shared state is split: rates, flags and the offline summary live on this object, while
    /// balances, slots and best-reached destinations live in SaveData, which InitFromSave assigns.
    /// </summary>
    public class IdleRocketGame : Melnovia.GameInterface<IdleRocketSave>
    {
        /// Contains all game logic for Rocket Idle.
        /// Call Update(float elapsed) to update the game logic.
        public readonly List<Structure> Structures = new List<Structure>();

        /// <summary>
        /// Created in both InitFromSave branches before any structure is added, because
        /// addStructure registers each new slot through Characters.AddSlot.
        /// </summary>
        public CharacterManager Characters; // module for managing characters shown to the player
        /// <summary>
        /// Recreated by InitFromSave and again by every addStructure; Update reads boost
        /// multipliers and boost end times from it each chunk.
        /// </summary>
        public IdleRocketBonusManager BonusManager;

        /// <summary>
        /// Created once in InitFromSave and pushed an initial value there; Update pushes money and
        /// science on a new maximum, and the other three are pushed only through the Update*
        /// methods below.
        /// </summary>
        private LeaderboardEffectDefinition moneyLeaderboard;
        private LeaderboardEffectDefinition scienceLeaderboard;
        private LeaderboardEffectDefinition charactersOwnedLeaderboard;
        private LeaderboardEffectDefinition charactersMaxLevelLeaderboard;
        private LeaderboardEffectDefinition missionsCompletedLeaderboard;

        /// <summary>
        /// Best per-second income found across unlocked destinations. ApplyExistingPremiumEffects
        /// raises these and applies floors of 100 money, 10 science and 10 event currency; Prestige
        /// zeroes money and science; conversion items pay out at these rates.
        /// </summary>
        public double MaxMoneyPerSecond;
        public double MaxSciencePerSecond;
        public double MaxEventCurrencyPerSecond;

        /// <summary>
        /// Current per-second income summed over structures, recomputed from zero on each
        /// ApplyExistingPremiumEffects call; timewarp items pay out at these rates.
        /// </summary>
        public double TotalMoneyPerSecond;
        public double TotalSciencePerSecond;
        public double TotalEventCurrencyPerSecond;

        /// <summary>
        /// Rebuilt at the end of every Update from component tiers and levels plus
        /// SaveData.MaxPrestigeScore; Prestige reads it to pick restart destinations and stores it
        /// as the carried-over score.
        /// </summary>
        public double PrestigeScore;

        /// <summary>
        /// EventAnnounced, EventRunning and EventOver follow the phase of the announced promo as
        /// seen by the last event check; EventReset is set when a finished event's resources are
        /// removed and cleared by AddEventStructure; EventJoined mirrors whether the last slot is
        /// an event slot. ForceRebuildSlotDisplay is set by AddEventStructure and is not cleared in
        /// this class.
        /// </summary>
        public bool EventReset;
        public bool EventAnnounced;
        public bool EventRunning;
        public bool EventOver;
        public bool EventJoined;
        public bool ForceRebuildSlotDisplay;

        #region setup
        /// <summary>
        /// Countdown of eligible Update calls before the event check runs. The post-decrement
        /// compares 10, 9 ... 1 and skips, so the 11th eligible call compares 0 and runs; the value
        /// is then pinned at 0, so later calls run the check every time. It only counts down while
        /// the save is ready, three slots exist and no offline summary is pending, and is reset to
        /// 10 while offline progress is collected.
        /// </summary>
        private int TicksSkippedForEventCheck = 10;
        public IdleRocketGame()
        {
        }

        public bool Initialized
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Persistent state read and written throughout; InitFromSave guarantees the Resources
        /// dictionary holds Money and Science keys, which Update and the price methods index
        /// directly.
        /// </summary>
        public IdleRocketSave SaveData { get; set; }

        /// <summary>
        /// Non-null while earnings from a long gap are held back; Update adds to it and restores
        /// the balances, and RemoveOfflineProgress pays the held amounts out and clears it.
        /// </summary>
        public OfflineProgress CurrentOfflineProgress { get; private set; }

        /// <summary>
        /// Totals for one held-back stretch; Update keeps adding to the same instance across
        /// consecutive calls until RemoveOfflineProgress consumes it.
        /// </summary>
        public class OfflineProgress
        {
            public float ElapsedSeconds;
            public double EarnedMoney;
            public double EarnedScience;
            public double EarnedEventCurrency;
        }

        /// Call this when you have the save object. The save needs to be instantiated 
        /// even if no data was previously saved. Call ResetGame(true) right after calling this method.
        public void InitFromSave(IdleRocketSave saveData, string oldVersion)
        {
            // Assigned first because every step below, including addStructure and the slot loops,
            // reads and writes slots through SaveData.
            SaveData = saveData;

            var dispFactor = 0;

            // With dispFactor at zero, a save with no slots is the only case that takes the
            // new-game branch: balances, maxima, best destinations and mission count are reset and
            // two starting structures are added. Any other save keeps its slots, which are
            // migrated and given fresh models.
            if (SaveData.Slots.Count == 0 || dispFactor > 0)
            {
                //New Game. Can be a player with a completely new save or a player using this feature for the second time

                int boostFactor = (int)Melnovia.Constants.Instance.GetRemoteLong("BoostFactor", true);
                var unlockDurationFactor = Melnovia.Constants.Instance.GetRemoteDouble("UnlockDuration", true);
                var durationFactor = Melnovia.Constants.Instance.GetRemoteDouble("GlobalDurationFactor", true);
                var incomeFactor = Melnovia.Constants.Instance.GetRemoteString("GlobalIncomeFactorString", true);
                var noTierVideos = Melnovia.Constants.Instance.GetRemoteBool("NoTierVideos", true);
                var soundOnStart = Melnovia.Constants.Instance.GetRemoteBool("SoundOnStart", true);
                var speedUpTapping = Melnovia.Constants.Instance.GetRemoteBool("AllowSpeedUpTapping", true);
                var linearSpeedLoss = Melnovia.Constants.Instance.GetRemoteBool("LinearSpeedLoss", true);
                var supernova = Melnovia.Constants.Instance.GetRemoteBool("AllowSupernova", true);
                var supernovaTimeReduction = Melnovia.Constants.Instance.GetRemoteBool("SupernovaReduceTime", true);
                var supernovaTimeReducedFactor = Melnovia.Constants.Instance.GetRemoteDouble("SupernovaTimeReduced", true);
                var startChapter = Melnovia.Constants.Instance.GetRemoteString("StardustVersion", true);
                var exponentSystem = (Melnovia.LocaHelper.ExponentSystem)(int)Melnovia.Constants.Instance.GetRemoteLong("ExponentSystem", true);
                // On a new game music and sound both start at the remote SoundOnStart value.
                SaveData.MusicEnabled = SaveData.SoundEnabled = soundOnStart;

                SaveData.Money = 0;
                SaveData.Science = 0;
                // Slots are emptied before addStructure appends, so the two starting structures
                // take slot indexes 0 and 1.
                SaveData.Slots.Clear();

                SaveData.MaxMoney = 0;
                SaveData.MaxScience = 0;
                SaveData.MaxPrestigeScore = 0;
                SaveData.MaxTierRocket = 0;
                SaveData.MaxTierSpaceBase = 0;
                SaveData.MaxTierSpaceStation = 0;

                // Best-reached destinations start at each line's first destination; Prestige reads
                // their tiers to choose where structures restart.
                SaveData.MaxRocketMoneyDestination = "RocketMoney01";
                SaveData.MaxSpaceStationScienceDestination = "SpaceStationScience01";
                SaveData.MaxSpaceBaseMoneyDestination = "SpaceBaseMoney01";

                SaveData.MissionsCompleted = 0;
                // No event on a fresh game; the event check in Update sets this from the running
                // promo later.
                SaveData.CurrentEvent = null;

                // Only Money and Science exist at start; an event's own two resources are added by
                // AddEventStructure and removed when the event ends.
                SaveData.Resources = new Dictionary<string, double>();
                SaveData.Resources.Add("Money", 0);
                SaveData.Resources.Add("Science", 0);

                // Must exist before addStructure, which calls Characters.AddSlot for each new
                // slot.
                Characters = new CharacterManager(this);

                // The rocket is added first, so it becomes Structures[0], the index
                // checkCoreMissionAvailability uses for the tutorial mission.
                addStructure("Rocket1");
                addStructure("SpaceStationEarth");

            }
            else
            {
                // A save may hold its balances only in the Money and Science fields; they are
                // copied into the dictionary when a key is missing and the fields are zeroed
                // afterwards, so a later load that finds the keys present keeps the dictionary
                // values and nothing is counted twice.
                if (SaveData.Resources == null)
                {
                    SaveData.Resources = new Dictionary<string, double>();
                }
                if (!SaveData.Resources.ContainsKey("Money"))
                {
                    SaveData.Resources.Add("Money", SaveData.Money);
                }
                if (!SaveData.Resources.ContainsKey("Science"))
                {
                    SaveData.Resources.Add("Science", SaveData.Science);
                }
                SaveData.Money = 0;
                SaveData.Science = 0;

                int boostFactor = (int)Melnovia.Constants.Instance.GetRemoteLong("BoostFactor", false);

                // Pads each slot's crew list with unassigned markers up to the structure's MaxCrew
                // before CharacterManager is created. Example: MaxCrew 3 with 1 entry adds 2
                // markers; a list already at or above MaxCrew is left unchanged.
                for (int i = 0; i < SaveData.Slots.Count; i++)
                {
                    var slot = SaveData.Slots[i];

                    var structureDefinition = Definitions.GetStructureDefinition(slot.StructureId);

                    for (int j = structureDefinition.MaxCrew, k = slot.AssignedCrew.Count; k < j; k++)
                    {
                        slot.AssignedCrew.Add(CharacterManager.UNASSIGNED_CREW_SLOT);
                    }
                }


                // Created only after the crew lists have been padded.
                Characters = new CharacterManager(this);

                for (int i = 0; i < SaveData.Slots.Count; i++)
                {
                    var slot = SaveData.Slots[i];

                    for (int j = 0; j < slot.Components.Count; j++)
                    {
                        if (slot.Components[j].Level > 50)
                        {
                            //Old tiercap
                            slot.Components[j].Level = 50;
                        }
                    }

                    Structure structure;

                    // The model class follows the slot's own flags; a slot that is none of the
                    // three is treated as an event slot whose model class comes from its event
                    // type definition.
                    if (slot.IsSpaceStation)
                    {
                        structure = new SpaceStationModel(this, i);
                    }
                    else if (slot.IsRocket)
                    {
                        structure = new RocketModel(this, i);
                    }
                    else if (slot.IsSpaceBase)
                    {
                        structure = new SpaceBaseModel(this, i);
                    }
                    else
                    {
                        structure = createStructureForEvent(slot, i);
                    }

                    // Appended in slot order, so on a fresh instance the model built with index i
                    // sits at Structures[i].
                    Structures.Add(structure);
                }

            }

            // Only Newer versions require this reset
            string[] versionParts = oldVersion.Split('.');
            oldVersion = oldVersion.Replace(".", string.Empty);
            while (oldVersion.Length < 5)
            {
                oldVersion = oldVersion + "0";
            }
            int oldVersionCode = 0;
            // TryParse leaves 0 when parsing fails, and 0 is below the threshold, so an unparsable
            // version also gets the destination migration.
            int.TryParse(oldVersion, out oldVersionCode);

            // Changed the rules of the valid sync target in a patch for multiple Destinations
            if (oldVersionCode <= 09420)
            {
                foreach (Structure structure in Structures)
                {
                    structure.RemoveMission();
                    structure.SetNewDestination(structure.Slot.UnlockedDestinations.Last());
                }
            }

            // Prestige Score was calulated incorrect in the latest patch. 
            if (new System.Version(string.Join(".", versionParts)) <= new System.Version(1, 1, 2))
            {
                // Scales the carried score by 25000/7500, so 7500 becomes 25000. System.Version
                // throws unless the string has two to four numeric parts, so oldVersion must be in
                // that form to reach this point.
                SaveData.MaxPrestigeScore = SaveData.MaxPrestigeScore * 25000 / 7500;
            }

            // A save with no language takes the current localization language, and the stored
            // language is handed to the platform manager on every load.
            if (string.IsNullOrEmpty(SaveData.Language))
            {
                SaveData.Language = Lean.LeanLocalization.Instance.CurrentLanguage;
            }
            Melnovia.MelnoviaMain.Instance.PlatformManager.SetLanguage(SaveData.Language);

            // With force set, every structure's unlocked destinations are scanned for best rates,
            // not only those flagged ForcePremiumUpdate.
            ApplyExistingPremiumEffects(true); // Updates MaxMoneyPerSecond and MaxSciencePerSecond
            BonusManager = new IdleRocketBonusManager(this); // ApplyExistingPremiumEffects before this

            // Sets up achievements for models loaded or created above; addStructure does the same
            // for structures added later.
            foreach (Structure structure in Structures)
            {
                if (structure is StructureModel)
                {
                    ((StructureModel)structure).InitAchievements();
                }
            }

            // One tracker per leaderboard definition, each given its value right after creation,
            // so a loaded save reports current stats before the first Update.
            moneyLeaderboard = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("Money"), this);
            scienceLeaderboard = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("Science"), this);
            charactersOwnedLeaderboard = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("CharactersOwned"), this);
            charactersMaxLevelLeaderboard = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MaxCharacterLevel"), this);
            missionsCompletedLeaderboard = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MissionsCompleted"), this);

            moneyLeaderboard.UpdateLeaderboardvalue();
            scienceLeaderboard.UpdateLeaderboardvalue();
            charactersOwnedLeaderboard.UpdateLeaderboardvalue();
            charactersMaxLevelLeaderboard.UpdateLeaderboardvalue();
            missionsCompletedLeaderboard.UpdateLeaderboardvalue();

            // Runs after all loading; the returned wheel id is not needed here.
            SetCurrentWheel();
        }

        /// <summary>
        /// Returns the save's wheel id. With none stored it takes the remote StarterWheel. While a
        /// WheelWillChange item is held, it consumes every held WheelFreeSpin item and one
        /// WheelWillChange, then picks either a random Wheel-tagged transaction other than the
        /// current wheel, when the remote NextWheel value is "Random", or the id that NextWheel
        /// names. Otherwise the stored wheel stays.
        /// </summary>
        public string SetCurrentWheel()
        {
            if (SaveData.CurrentWheel == null)
            {
                SaveData.CurrentWheel = Melnovia.Constants.Instance.GetRemoteString("StarterWheel");
            }
            else if (Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("WheelWillChange") > 0)
            {
                var freeSpins = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("WheelFreeSpin");
                if (freeSpins > 0)
                {
                    Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("WheelFreeSpin", false, true, freeSpins);
                }
                Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("WheelWillChange", false, true, 1);

                if (Melnovia.Constants.Instance.GetRemoteString("NextWheel", false).Equals("Random"))
                {
                    var others = Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("Wheel").Where(x => x.TransactionId != SaveData.CurrentWheel).ToArray();
                    var count = others.Count();
                    // The integer overload of Random.Range excludes its upper bound, so each entry
                    // in others has an equal chance.
                    SaveData.CurrentWheel = others[UnityEngine.Random.Range(0, count)].TransactionId;
                }
                else
                {
                    SaveData.CurrentWheel = Melnovia.Constants.Instance.GetRemoteString("NextWheel", false);
                }
            }

            return SaveData.CurrentWheel;
        }

        /// <summary>
        /// Update only refreshes the money and science boards, so the character and mission boards
        /// change only through these three methods and InitFromSave.
        /// </summary>
        public void UpdateCharacterAmount()
        {
            charactersOwnedLeaderboard.UpdateLeaderboardvalue();
        }
        public void UpdateCharacterMaxLevel()
        {
            charactersMaxLevelLeaderboard.UpdateLeaderboardvalue();
        }

        public void UpdateMissionsCompleted()
        {
            missionsCompletedLeaderboard.UpdateLeaderboardvalue();
        }
        #endregion

        #region update
        /// <summary>
        /// Restarts every non-event structure at a lower tier chosen from the current progress.
        /// Each line's best-reached destination tier, divided by five and capped (6 for rockets, 2
        /// for stations and bases), indexes the Money and Science destination lists to give restart
        /// destinations. Components drop to a fifth of their average tier at level 1, missions and
        /// pending tier locks are removed, balances and rates are zeroed, and PrestigeScore becomes
        /// the carried MaxPrestigeScore.
        /// </summary>
        public void Prestige()
        {
            var value = BonusManager.MoneyPrestigeEffect.GetValueForScore(PrestigeScore);

            int prestigeTier = (int)((value - 1) * 5);

            // Tier times 0.2, truncated: a best destination of tier 12 gives index 2, tier 4 gives
            // index 0.
            int x1 = (int)(Definitions.GetDestinationDefinition(SaveData.MaxRocketMoneyDestination).Tier * 0.2);
            int x2 = (int)(Definitions.GetDestinationDefinition(SaveData.MaxSpaceStationScienceDestination).Tier * 0.2);
            int x3 = (int)(Definitions.GetDestinationDefinition(SaveData.MaxSpaceBaseMoneyDestination).Tier * 0.2);
            // Example: a rocket best tier of 40 gives 8, capped to 6; a station tier of 15 gives
            // 3, capped to 2.
            x1 = Math.Min(6, x1);
            x2 = Math.Min(2, x2);
            x3 = Math.Min(2, x3);

            // Lists are filtered by income type in definition order; the same index is then used
            // on a line's Money list and its Science list.
            var rocketMoneyDestinations = Definitions.GetRocketDestinationDefinitions().Where(x => x.IncomeType.Equals("Money")).ToArray();
            var spaceStationScienceDestinations = Definitions.GetSpaceStationDestinationDefinitions().Where(x => x.IncomeType.Equals("Science")).ToArray();
            var spaceBaseMoneyDestinations = Definitions.GetSpaceBaseDestinationDefinitions().Where(x => x.IncomeType.Equals("Money")).ToArray();

            //Only for people in degenerate test groups, should never occur
            if (x1 >= rocketMoneyDestinations.Count()) x1 = rocketMoneyDestinations.Count() - 1;
            if (x2 >= spaceStationScienceDestinations.Count()) x2 = spaceStationScienceDestinations.Count() - 1;
            if (x3 >= spaceBaseMoneyDestinations.Count()) x3 = spaceBaseMoneyDestinations.Count() - 1;

            // Restart destinations per structure type: the Money and Science entries at that
            // type's chosen index.
            PrestigeDefinition prestigeDestinations = new PrestigeDefinition()
            {
                RocketMoneyDestination = rocketMoneyDestinations[x1].DestinationId,
                RocketScienceDestination = Definitions.GetRocketDestinationDefinitions().Where(x => x.IncomeType.Equals("Science")).ToArray()[x1].DestinationId,
                SpaceStationMoneyDestination = Definitions.GetSpaceStationDestinationDefinitions().Where(x => x.IncomeType.Equals("Money")).ToArray()[x2].DestinationId,
                SpaceStationScienceDestination = spaceStationScienceDestinations[x2].DestinationId,
                SpaceBaseMoneyDestination = spaceBaseMoneyDestinations[x3].DestinationId,
                SpaceBaseScienceDestination = Definitions.GetSpaceBaseDestinationDefinitions().Where(x => x.IncomeType.Equals("Science")).ToArray()[x3].DestinationId,
            };

            // i indexes both Structures and SaveData.Slots, so the two lists are expected to line
            // up; event structures keep their state untouched.
            for (int i = 0; i < Structures.Count; i++)
            {
                if (Structures[i].GetStructureDefinition().IsEventStructure)
                {
                    continue;
                }

                // Pending tier upgrades and every unlocked destination are dropped before the two
                // restart destinations are added.
                SaveData.Slots[i].TierUpgradeLockedComponents.Clear();
                Structures[i].Slot.UnlockedDestinations.Clear();

                if (Structures[i].Slot.IsRocket)
                {
                    Structures[i].Slot.UnlockedDestinations.Add(prestigeDestinations.RocketMoneyDestination);
                    Structures[i].Slot.UnlockedDestinations.Add(prestigeDestinations.RocketScienceDestination);

                    // New tier is a fifth of the average of the first three component tiers,
                    // truncated. Example: tiers 10, 12 and 14 average 12, times 0.2 is 2.4, so
                    // every component becomes tier 2 at level 1; any average below 5 gives tier 0.
                    int prestigeValue = (int)((Structures[i].Components[0].Tier + Structures[i].Components[1].Tier + Structures[i].Components[2].Tier) / 3.0 * 0.2);

                    for (int j = 0; j < Structures[i].Components.Count; j++)
                    {
                        Structures[i].Components[j].Tier = prestigeValue;
                        Structures[i].Components[j].Level = 1;
                    }

                    // Rockets restart on their Money destination, as a new rocket does in
                    // addStructure.
                    Structures[i].SetNewDestination(prestigeDestinations.RocketMoneyDestination);
                }
                else if (Structures[i].Slot.IsSpaceStation)
                {
                    Structures[i].Slot.UnlockedDestinations.Add(prestigeDestinations.SpaceStationMoneyDestination);
                    Structures[i].Slot.UnlockedDestinations.Add(prestigeDestinations.SpaceStationScienceDestination);

                    int prestigeValue = (int)((Structures[i].Components[0].Tier + Structures[i].Components[1].Tier + Structures[i].Components[2].Tier) / 3.0 * 0.2);

                    for (int j = 0; j < Structures[i].Components.Count; j++)
                    {
                        Structures[i].Components[j].Tier = prestigeValue;
                        Structures[i].Components[j].Level = 1;
                    }

                    // Stations restart on their Science destination, matching the new-structure
                    // start in addStructure.
                    Structures[i].SetNewDestination(prestigeDestinations.SpaceStationScienceDestination);
                }
                else if (Structures[i].Slot.IsSpaceBase)
                {
                    Structures[i].Slot.UnlockedDestinations.Add(prestigeDestinations.SpaceBaseMoneyDestination);
                    Structures[i].Slot.UnlockedDestinations.Add(prestigeDestinations.SpaceBaseScienceDestination);

                    int prestigeValue = (int)((Structures[i].Components[0].Tier + Structures[i].Components[1].Tier + Structures[i].Components[2].Tier) / 3.0 * 0.2);

                    for (int j = 0; j < Structures[i].Components.Count; j++)
                    {
                        Structures[i].Components[j].Tier = prestigeValue;
                        Structures[i].Components[j].Level = 1;
                    }

                    // Bases restart on their Money destination.
                    Structures[i].SetNewDestination(prestigeDestinations.SpaceBaseMoneyDestination);
                }
                // Mission fields are cleared on every non-event slot; if an unlocked id containing
                // "Mission" is present, the last such id is removed and RemoveMission is called.
                string missionDestination = string.Empty;
                Structures[i].Slot.MissionDestination = null;
                Structures[i].Slot.MissionHeight = 0;
                Structures[i].Slot.MissionIncome = 0;

                for (int j = 0; j < Structures[i].Slot.UnlockedDestinations.Count; j++)
                {
                    if (Structures[i].Slot.UnlockedDestinations[j].Contains("Mission"))
                    {
                        missionDestination = Structures[i].Slot.UnlockedDestinations[j];
                    }
                }
                if (missionDestination != string.Empty)
                {
                    Structures[i].Slot.UnlockedDestinations.Remove(missionDestination);
                    Structures[i].RemoveMission();
                }
            }

            // Balances are zeroed while the MaxMoney and MaxScience records stay; the score just
            // reached becomes the base that each later PrestigeScore adds on top of.
            SaveData.Resources["Money"] = 0;
            SaveData.Resources["Science"] = 0;
            SaveData.MaxPrestigeScore = PrestigeScore;
            MaxMoneyPerSecond = 0;
            MaxSciencePerSecond = 0;
            TotalMoneyPerSecond = 0;
            TotalSciencePerSecond = 0;
            // Rates were zeroed first so the forced recalculation derives maxima from the reset
            // structures, with floors applied, instead of keeping the earlier highs; the bonus
            // manager is told last.
            ApplyExistingPremiumEffects(true);
            BonusManager.PrestigeChange();
        }

        static bool first = true;
        /// Call this when the timer is ticking. Passes elapsed seconds since last call.
        public void Update(float elapsed)
        {
            if (first)
            {
                first = !first;
            }

            elapsed = Math.Min(elapsed, 31536000); // something outside sane bounds, fix save

            // Balances before simulation; the difference after the loop is what this call earned,
            // used for offline progress.
            double previousMoney = SaveData.Resources["Money"];
            double previousScience = SaveData.Resources["Science"];
            double previousEventCurrency = SaveData.Resources.ContainsKey("EventCurrency") ? SaveData.Resources["EventCurrency"] : 0;

            // Simulates the elapsed time in chunks so multipliers stay fixed within each chunk.
            // doubleTime is the absolute time at the chunk's start, counted back from the unbiased
            // clock by the time still to simulate; the chunk ends at the bonus manager's next
            // boost end, or sooner at the next tier-upgrade completion. Example: if elapsed is 100
            // and TimeToNextBoostEnd returns 30, the first chunk is 30 s and the next starts at
            // now minus 70.
            float time = elapsed;
            while (time > 0)
            {
                double doubleTime = UnbiasedTime.Instance.timeInSeconds - time;
                BonusManager.UpdateTo(doubleTime);

                float changeTime = BonusManager.TimeToNextBoostEnd(doubleTime, time);

                // NextTierUpgradeCompleted returns double.MaxValue when nothing is pending, and
                // the > 0 test ignores a zero lock, so only a real pending unlock can shorten the
                // chunk.
                double nextTierUpgradeFinishTime = NextTierUpgradeCompleted();
                if (nextTierUpgradeFinishTime > 0 && nextTierUpgradeFinishTime < changeTime)
                {
                    changeTime = (float)nextTierUpgradeFinishTime;
                }

                // Missions are offered once per chunk, before the structures advance.
                checkMissionAvailability();

                // Read after UpdateTo so they match the boosts active at this chunk's start.
                float speedMultiplier = (float)BonusManager.GetMultiplier(Definitions.BoostType.Speed);
                float tierMultiplier = (float)BonusManager.GetMultiplier(Definitions.BoostType.Tier);
                float premiumMagnitudeMultiplier = (float)BonusManager.GetMultiplier(Definitions.BoostType.PremiumMagnitudeMultiplier);
                for (int i = 0; i < Structures.Count; i++)
                {
                    Structures[i].Update(changeTime, speedMultiplier, tierMultiplier, premiumMagnitudeMultiplier);
                }

                time -= changeTime;
            }

            // A new high updates the stored maximum, pushes the leaderboard and notifies the bonus
            // manager. This runs before the offline handling below, so earnings from a long gap
            // count toward the maximum even though they are then held back.
            if (SaveData.MaxMoney < SaveData.Resources["Money"])
            {
                SaveData.MaxMoney = SaveData.Resources["Money"];
                moneyLeaderboard.UpdateLeaderboardvalue();
                BonusManager.ResourceMaxChange();
            }

            if (SaveData.MaxScience < SaveData.Resources["Science"])
            {
                SaveData.MaxScience = SaveData.Resources["Science"];
                scienceLeaderboard.UpdateLeaderboardvalue();
                BonusManager.ResourceMaxChange();
            }

            // A call covering more than 150 s, or any call while a summary is already pending,
            // adds its earnings to CurrentOfflineProgress and rolls the balances back, so that
            // income arrives only through RemoveOfflineProgress. Example: money 1000 before and
            // 1500 after adds 500 to EarnedMoney and puts money back to 1000.
            if (elapsed > 150 || CurrentOfflineProgress != null) // accumulate offline progress
            {
                TicksSkippedForEventCheck = 10; // reset tick skipping while offline progress is shown

                if (CurrentOfflineProgress == null)
                {
                    CurrentOfflineProgress = new OfflineProgress();
                }
                CurrentOfflineProgress.EarnedMoney += SaveData.Resources["Money"] - previousMoney;
                CurrentOfflineProgress.EarnedScience += SaveData.Resources["Science"] - previousScience;
                if (SaveData.Resources.ContainsKey("EventCurrency"))
                {
                    CurrentOfflineProgress.EarnedEventCurrency += SaveData.Resources["EventCurrency"] - previousEventCurrency;
                }
                CurrentOfflineProgress.ElapsedSeconds += elapsed;

                // A summary whose three totals are all zero is dropped instead of shown; event
                // currency is only tracked when that resource key exists.
                if (CurrentOfflineProgress.EarnedMoney == 0 && CurrentOfflineProgress.EarnedScience == 0 && CurrentOfflineProgress.EarnedEventCurrency == 0)
                {
                    CurrentOfflineProgress = null;
                }
                else
                {
                    SaveData.Resources["Money"] = previousMoney;
                    SaveData.Resources["Science"] = previousScience;
                    if (SaveData.Resources.ContainsKey("EventCurrency"))
                    {
                        SaveData.Resources["EventCurrency"] = previousEventCurrency;
                    }
                }
            }

            //This has to be before the event end handling since thats the transaction used there to remove the slots
            //Also has to be after the income calculation to prevent race conditions
            if (Melnovia.MelnoviaMain.Instance.IsReadyForSave && SaveData.Slots.Count >= 3 && CurrentOfflineProgress == null)
            {
                // The event check needs a ready save, the three core slots and no pending offline
                // summary. CurrentEvent follows the promo tagged IsEvent; when it changes away
                // from a non-empty event, that event type's two resources are removed and
                // EventReset is set.
                if (TicksSkippedForEventCheck-- <= 0)
                {
                    TicksSkippedForEventCheck = 0;
                    var startString = SaveData.CurrentEvent;
                    var activePromoString = Melnovia.MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsEvent");
                    if (activePromoString != null)
                    {
                        SaveData.CurrentEvent = activePromoString;
                    }
                    else
                    {
                        SaveData.CurrentEvent = null;
                    }

                    // Only a change away from a non-empty event drops resources; a change from
                    // null to an event does nothing here.
                    if (startString != SaveData.CurrentEvent && startString != null && !startString.Equals(string.Empty))
                    {
                        var eventTypeId = Definitions.GetEvent(startString).EventTypeId;
                        SaveData.Resources.Remove(Definitions.GetStructureDefinition(eventTypeId).Resource1);
                        SaveData.Resources.Remove(Definitions.GetStructureDefinition(eventTypeId).Resource2);
                        EventReset = true;
                    }

                    // The announced id is the IsEventAnnouncement promo with "Announcement"
                    // removed, so it matches the event promo's id; "Announcement" is appended
                    // again below to query the announcement promo itself.
                    var announceStartString = SaveData.AnnouncedEvent;
                    var activePromoAnnouncementString = Melnovia.MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsEventAnnouncement");
                    if (!string.IsNullOrEmpty(activePromoAnnouncementString))
                    {
                        activePromoAnnouncementString = activePromoAnnouncementString.Replace("Announcement", string.Empty);
                        SaveData.AnnouncedEvent = activePromoAnnouncementString;
                    }
                    else
                    {
                        SaveData.AnnouncedEvent = null;
                    }

                    // When the announcement changes away from a non-empty one, the EventReset
                    // transaction runs and event structures and slots are removed; both
                    // deactivation and activation are logged through LogError.
                    if (announceStartString != SaveData.AnnouncedEvent)
                    {
                        if (!string.IsNullOrEmpty(announceStartString))
                        {
                            Debug.LogError("Deactivated Event Announcement: " + announceStartString);
                            Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("EventReset", false, true, 1);
                            RemoveEventStructures();
                        }

                        if (!string.IsNullOrEmpty(SaveData.AnnouncedEvent))
                        {
                            Debug.LogError("Activated Event Announcement: " + activePromoAnnouncementString);
                        }
                    }

                    // Phase of the announced event: before its start it is announced; while the
                    // event promo runs it is running; afterwards, while the announcement promo
                    // still runs, it is over and models past the first three are removed. Each
                    // phase is tracked once on entry, and if none holds the flags keep their
                    // values.
                    if (SaveData.AnnouncedEvent != null)
                    {
                        var timeToStart = Melnovia.MelnoviaMain.Instance.DataManager.GetTimeToPromoStart(SaveData.AnnouncedEvent);
                        var runningPromoTime = Melnovia.MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(SaveData.AnnouncedEvent);
                        var runningAnnouncementTime = Melnovia.MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(SaveData.AnnouncedEvent + "Announcement");

                        if (timeToStart > 0)
                        {
                            if (!EventAnnounced)
                            {
                                Melnovia.Tracking.TrackEvent("EventAnnounced");
                            }
                            EventAnnounced = true;
                        }
                        else if (runningPromoTime > 0)
                        {
                            if (!EventRunning)
                            {
                                Melnovia.Tracking.TrackEvent("EventRunning");
                            }
                            EventRunning = true; EventAnnounced = false;
                        }
                        else if (runningAnnouncementTime > 0)
                        {
                            if (!EventOver)
                            {
                                Melnovia.Tracking.TrackEvent("EventOver");
                            }
                            EventOver = true; EventAnnounced = EventRunning = false;
                            while (Structures.Count > 3)
                            {
                                // removeStructure unassigns crew and drops the model whose slot
                                // has the last slot's id; the save slot itself is left in
                                // SaveData.Slots.
                                removeStructure(SaveData.Slots[SaveData.Slots.Count - 1].StructureId);
                            }
                        }
                    }
                    else
                    {
                        // With no announcement at all, every event flag is cleared and event
                        // structures and slots are removed.
                        EventAnnounced = EventRunning = EventOver = false;
                        SaveData.AnnouncedEvent = null;
                        SaveData.CurrentEvent = null;
                        RemoveEventStructures();
                    }
                }
            }

            // Reads the last save slot, so at least one slot must exist by this point.
            EventJoined = SaveData.Slots[SaveData.Slots.Count - 1].IsEvent;

            // Rebuilt each call: for each component of each non-event structure at index i, (tier
            // + i)^1.5 * 50 + level, plus the carried MaxPrestigeScore. Example: a component of
            // structure 1 at tier 3, level 10 adds 4^1.5 * 50 + 10 = 410.
            PrestigeScore = 0;
            for (int i = 0; i < Structures.Count; ++i)
            {
                if (!Structures[i].GetStructureDefinition().IsEventStructure)
                {
                    for (int j = 0; j < Structures[i].Components.Count; j++)
                    {
                        PrestigeScore += Math.Pow(Structures[i].Components[j].Tier + i, 1.5) * 50 + Structures[i].Components[j].Level;
                    }
                }
            }
            PrestigeScore += SaveData.MaxPrestigeScore;

            // Unforced, so only structures flagged ForcePremiumUpdate rescan their destinations;
            // held conversion and timewarp items are paid out here each call.
            ApplyExistingPremiumEffects();
        }
        #endregion

        /// <summary>
        /// Joins the running event only while exactly the three core structures exist: adds the
        /// structure for the current event's type, creates its two resource keys at zero and marks
        /// the slot display for rebuild. SaveData.CurrentEvent must name a known event.
        /// </summary>
        public void AddEventStructure()
        {
            if (EventRunning && Structures.Count == 3)
            {
                var eventTypeId = Definitions.GetEvent(SaveData.CurrentEvent).EventTypeId;

                // add structure
                addStructure(eventTypeId);
                SaveData.Resources[Definitions.GetStructureDefinition(eventTypeId).Resource1] = 0;
                SaveData.Resources[Definitions.GetStructureDefinition(eventTypeId).Resource2] = 0;
                EventReset = false;
                EventJoined = true;
                ForceRebuildSlotDisplay = true;
            }
        }

        /// <summary>
        /// Event ids are cleared, then models are dropped before the slots are trimmed to three,
        /// because removeStructure looks up the slot by id and returns early once that slot is
        /// gone.
        /// </summary>
        public void RemoveEventStructures()
        {
            SaveData.AnnouncedEvent = null;
            SaveData.CurrentEvent = null;

            while (Structures.Count > 3)
            {
                removeStructure(SaveData.Slots[SaveData.Slots.Count - 1].StructureId);
            }

            while (SaveData.Slots.Count > 3)
            {
                SaveData.Slots.Remove(SaveData.Slots[SaveData.Slots.Count - 1]);
            }
        }

        /// <summary>
        /// Core missions are checked before the event mission.
        /// </summary>
        private void checkMissionAvailability()
        {
            checkCoreMissionAvailability();

            checkEventMissionAvailability();
        }

        /// <summary>
        /// Attaches a mission to the event structure when the event is running, the last model is
        /// an event slot with no mission yet, at least one of the event type's mission items is
        /// held, and every destination of the event has been unlocked.
        /// </summary>
        private void checkEventMissionAvailability()
        {
            if (EventRunning && Structures.Count > 0 && Structures[Structures.Count - 1].Slot.IsEvent)
            {
                var eventStructure = Structures[Structures.Count - 1];
                var eventTypeDefinition = Definitions.GetEventType(eventStructure.Slot.StructureId);
                var availableEventMissionCount = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount(eventTypeDefinition.EventMission);
                bool hasEventMission = availableEventMissionCount >= 1;
                bool missionAlreadyAvailable = eventStructure.Slot.MissionAvailable;

                if (missionAlreadyAvailable || !hasEventMission) return;

                var maxDestinations = Definitions.GetEventDestinationDefinitions(eventStructure.Slot.StructureId).Count;
                var unlockedDestinations = eventStructure.Slot.UnlockedDestinations.Count;
                if (unlockedDestinations >= maxDestinations)
                {
                    eventStructure.AttachMission(false);
                }
            }
        }

        /// <summary>
        /// Returns early while any non-event structure already has a mission available. Otherwise a
        /// mission is attached only when no RocketMoney04 item is held and a MissionTutorial or
        /// Mission1 item is held. The tutorial mission goes to Structures[0]; a normal one picks
        /// with the exclusive upper bound of Random.Range, so with Structures[1] and [2] both over
        /// five unlocked destinations rng is 3 and index 0, 1 or 2 is chosen.
        /// </summary>
        private void checkCoreMissionAvailability()
        {
            for (int i = 0; i < Structures.Count; ++i)
            {
                if (!Structures[i].Slot.IsEvent && Structures[i].Slot.MissionAvailable) return;
            }

            bool deorbit04Available = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney04") <= 0;
            bool hasTutorialMission = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("MissionTutorial") >= 1;
            bool hasMission1 = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("Mission1") >= 1;
            if (Structures.Count > 0 && deorbit04Available && (hasTutorialMission || hasMission1))
            {
                int rng = 1;
                if (!hasTutorialMission)
                {
                    if (Structures.Count > 1 && Structures[1].Slot.UnlockedDestinations.Count > 5)
                        ++rng;
                    if (Structures.Count > 2 && Structures[2].Slot.UnlockedDestinations.Count > 5)
                        ++rng;
                }

                int r = UnityEngine.Random.Range(0, rng);
                Structures[r].AttachMission(hasTutorialMission);
            }
        }

        //Returns the remaining time of the next finishing Upgrade. If there is no upgrade, double.MaxValue (or 0 if lastUpgradeComplete is true) is returned
        //Returns the time of the last finishing upgrade instead if lastUpgradeComplete is set to true
        public double NextTierUpgradeCompleted(bool lastUpgradeComplete = false)
        {
            // Scans every slot's locked components, keeping the smallest TimeLockInSeconds, or the
            // largest when lastUpgradeComplete is set. Example: locks of 40 and 90 s return 40, or
            // 90.
            var result = lastUpgradeComplete ? 0 : Double.MaxValue;
            for (int i = 0; i < SaveData.Slots.Count; i++)
            {
                var slot = SaveData.Slots[i];
                for (int j = 0; j < slot.TierUpgradeLockedComponents.Count; j++)
                {
                    result = lastUpgradeComplete ? Math.Max(result, slot.TierUpgradeLockedComponents[j].TimeLockInSeconds) : Math.Min(result, slot.TierUpgradeLockedComponents[j].TimeLockInSeconds);
                }
            }
            return result;
        }

        /// <summary>
        /// Buys the next level at the standard price from CalcUpgradePrice, paying levels in Money
        /// and tier steps in Science, with a timed tier unlock.
        /// </summary>
        public IdleRocketSave.StructureComponent UpgradeRocketPart(IdleRocketSave.StructureComponent component, int slotId)
        {
            var upgradePrice = CalcUpgradePrice(component);
            return UpgradeRocketPart(component, upgradePrice.Amount, component.Level + 1, slotId, "Money", "Science", false);
        }

        /// <summary>
        /// Does nothing while this component has a pending tier lock in the slot. At tier 0, or
        /// when newLevel passes the tier's MaxLevel, it is a tier step paid in resource2: normally
        /// an affordable step queues a lock using the next tier's UnlockDuration and charges the
        /// price; with instant, the tier rises at once and level returns to 1. Otherwise it is a
        /// level purchase paid in resource1 when affordable. Returns the same component object.
        /// </summary>
        public IdleRocketSave.StructureComponent UpgradeRocketPart(IdleRocketSave.StructureComponent component, double upgradePrice, int newLevel, int slotId, string resource1 = "Money", string resource2 = "Science", bool instant = false)
        {
            var tierUpgradeLockedComponents = SaveData.Slots[slotId].TierUpgradeLockedComponents;

            // A resource1 other than Money is also used for tier steps, so an event structure pays
            // both kinds of upgrade in its own resource.
            if (!resource1.Equals("Money"))
            {
                resource2 = resource1;
            }

            var lockedComponent = tierUpgradeLockedComponents.Where(x => x.ComponentId.Equals(component.ComponentId)).FirstOrDefault();
            if (lockedComponent == null)
            {
                if (component.Tier <= 0 || newLevel > Definitions.GetComponentDefinition(component.ComponentId).Tiers[component.Tier].MaxLevel)
                {
                    if (SaveData.Resources[resource2] >= upgradePrice && !instant)
                    {
                        // Only the lock is queued here; the component's tier itself is not raised
                        // on this path.
                        var timeLockInMs = Definitions.GetComponentDefinition(component.ComponentId).Tiers[component.Tier + 1].UnlockDuration;
                        SaveData.Slots[slotId].TierUpgradeLockedComponents.Add(new IdleRocketSave.TierUpgradeLockedComponent(component.ComponentId, timeLockInMs));
                        SaveData.Resources[resource2] -= upgradePrice;
                        // Tracking pads the new tier to two digits, so a move from tier 2 to 3
                        // logs Evolve_<id>_03.
                        Melnovia.Tracking.TrackEvent("Evolve_" + component.ComponentId + "_" + (component.Tier + 1).ToString("D2"));
                    }
                    else if (instant)
                    {
                        component.Tier++;
                        component.Level = 1;
                        SaveData.Resources[resource2] -= upgradePrice;
                        Melnovia.Tracking.TrackEvent("Evolve_" + component.ComponentId + "_" + component.Tier.ToString("D2"));
                    }
                }
                else if (SaveData.Resources[resource1] >= upgradePrice)
                {
                    component.Level = newLevel;
                    SaveData.Resources[resource1] -= upgradePrice;
                }
            }
            return component;
        }

        /// <summary>
        /// Price of the next step for a component, in the currency of the first structure whose
        /// definition lists the component's type. At the last tier and max level the price is zero;
        /// above tier 0 and below max level it is BasePrice * 1.06^Level rounded, in resource1;
        /// otherwise it is the next tier's UnlockCost. Zero and unlock prices use resource2 for
        /// core structures and resource1 for event structures. Example: BasePrice 100 at level 10
        /// gives round(179.08) = 179.
        /// </summary>
        public CurrencyDefinition CalcUpgradePrice(IdleRocketSave.StructureComponent component)
        {
            var definition = Definitions.GetComponentDefinition(component.ComponentId);
            Structure componentSlot = null;
            for (int j = 0; j < Structures.Count; j++)
            {
                if (Structures[j].GetStructureDefinition().ComponentTypes.Contains(definition.ComponentType))
                {
                    componentSlot = Structures[j];
                    break;
                }
            }

            if (component.Tier + 1 >= definition.Tiers.Count && component.Level == definition.Tiers[component.Tier].MaxLevel)
            {
                if (!((StructureModel)componentSlot).GetStructureDefinition().IsEventStructure)
                {
                    return new CurrencyDefinition(componentSlot.GetResource2(), 0);
                }
                else
                {
                    return new CurrencyDefinition(componentSlot.GetResource1(), 0);
                }
            }
            else if (component.Tier > 0 && (component.Level != definition.Tiers[component.Tier].MaxLevel))
            {
                return new CurrencyDefinition(componentSlot.GetResource1(), Math.Round(definition.Tiers[component.Tier].BasePrice.Amount * Math.Pow(1.06, component.Level)));
            }
            else
            {
                if (!((StructureModel)componentSlot).GetStructureDefinition().IsEventStructure)
                {
                    return new CurrencyDefinition(componentSlot.GetResource2(), Math.Round(definition.Tiers[component.Tier + 1].UnlockCost.Amount));
                }
                else
                {
                    return new CurrencyDefinition(componentSlot.GetResource1(), Math.Round(definition.Tiers[component.Tier + 1].UnlockCost.Amount));
                }
            }
        }

        /// <summary>
        /// Summed price of buying up to amount levels in the current tier, capped at the levels
        /// left. When the capped amount is 0 or the tier is 0 or below, the next tier's UnlockCost
        /// is returned as defined, if a next tier exists. Example: BasePrice 100, level 48,
        /// MaxLevel 50, amount 5 caps to 2 and sums round(100 * 1.06^48) + round(100 * 1.06^49) =
        /// 1639 + 1738 = 3377.
        /// </summary>
        public CurrencyDefinition CalcUpgradePrice(IdleRocketSave.StructureComponent component, int amount, Structure structure)
        {
            var definition = Definitions.GetComponentDefinition(component.ComponentId);
            var price = 0.0;

            if ((amount > definition.Tiers[component.Tier].MaxLevel - component.Level))
            {
                amount = definition.Tiers[component.Tier].MaxLevel - component.Level;
            }

            if (amount == 0 || (component.Tier <= 0))
            {
                if (definition.Tiers.Count > component.Tier + 1)
                {
                    return definition.Tiers[component.Tier + 1].UnlockCost;
                }
            }

            for (int i = 0; i < amount; i++)
            {
                price += Math.Round(definition.Tiers[component.Tier].BasePrice.Amount * Math.Pow(1.06, i + component.Level));
            }

            return new CurrencyDefinition(structure.GetResource1(), price);
        }

        /// <summary>
        /// Only currency.Amount is used, compared with and deducted from Money; the structure is
        /// added before the deduction.
        /// </summary>
        public bool UnlockNewStructure(string structureId, CurrencyDefinition currency)
        {
            // The money held must cover the price.
            if (currency.Amount <= SaveData.Resources["Money"])
            {
                addStructure(structureId);
                SaveData.Resources["Money"] -= currency.Amount;
                return true;
            }
            return false;
        }

        public void UpdateInit()
        {
        }

        /// <summary>
        /// Creates a save slot and model for a structure id. Stations start at their first Science
        /// destination, rockets and bases at their first Money destination, event structures at the
        /// event's first destination. Each component type gets the first component definition of
        /// that type, constructed with 1, and the crew list is filled with unassigned markers up to
        /// MaxCrew. The slot is appended, registered with Characters, given a model at the new
        /// index, and the bonus manager is rebuilt.
        /// </summary>
        private void addStructure(string structureId)
        {
            var structureDef = Definitions.GetStructureDefinition(structureId);
            DestinationDefinition firstDestination;

            bool isRocket = structureDef.Type.Equals("Rocket");
            bool isSpaceBase = structureDef.Type.Equals("SpaceBase");
            bool isSpaceStation = structureDef.Type.Equals("SpaceStation");
            if (isSpaceStation)
            {
                firstDestination = Definitions.GetSpaceStationDestinationDefinitions().FirstOrDefault(e => e.IncomeType.Equals("Science"));
            }
            else if (isRocket)
            {
                firstDestination = Definitions.GetRocketDestinationDefinitions().FirstOrDefault(e => e.IncomeType.Equals("Money"));
            }
            else if (isSpaceBase)
            {
                firstDestination = Definitions.GetSpaceBaseDestinationDefinitions().FirstOrDefault(e => e.IncomeType.Equals("Money"));
            }
            else
            {
                firstDestination = Definitions.GetEventDestinationDefinitions(structureId).FirstOrDefault();
            }
            IdleRocketSave.LaunchSlot newStructure = new IdleRocketSave.LaunchSlot()
            {
                StructureId = structureId,
                Destination = firstDestination.DestinationId,
                Elapsed = 0,
            };


            for (int i = 0; i < structureDef.ComponentTypes.Count; i++)
            {
                var type = structureDef.ComponentTypes[i];
                var component = Definitions.GetComponentsForType(type).ToArray();

                newStructure.Components.Add(new IdleRocketSave.StructureComponent(component[0], 1));
            }

            for (int j = structureDef.MaxCrew; j > 0; j--)
            {
                newStructure.AssignedCrew.Add(CharacterManager.UNASSIGNED_CREW_SLOT);
            }

            newStructure.UnlockedDestinations.Add(firstDestination.DestinationId);
            SaveData.Slots.Add(newStructure);
            // Characters must already exist; it receives the index of the slot just appended.
            Characters.AddSlot(SaveData.Slots.Count - 1);

            Structure structure;

            if (isSpaceStation)
            {
                structure = new SpaceStationModel(this, SaveData.Slots.Count - 1);
            }
            else if (isRocket)
            {
                structure = new RocketModel(this, SaveData.Slots.Count - 1);
            }
            else if (isSpaceBase)
            {
                structure = new SpaceBaseModel(this, SaveData.Slots.Count - 1);
            }
            else
            {
                structure = createStructureForEvent(newStructure, SaveData.Slots.Count - 1);
            }

            Structures.Add(structure);
            // Recreated after the new model is in Structures.
            BonusManager = new IdleRocketBonusManager(this);
            ((StructureModel)structure).InitAchievements();
        }

        /// <summary>
        /// Unassigns every crew member of the models whose definition has this id, then drops the
        /// model whose Slot is the matching save slot; the save slot stays in SaveData.Slots. An id
        /// with no slot does nothing.
        /// </summary>
        private void removeStructure(string structureId)
        {
            IdleRocketSave.LaunchSlot slot = SaveData.Slots.Where(x => x.StructureId == structureId).FirstOrDefault();

            if (slot == null) return;

            for (int i = 0; i < Structures.Count; i++)
            {
                if (Structures[i].GetStructureDefinition().StructureId.Equals(structureId))
                {
                    for (int j = 0; j < Structures[i].Slot.AssignedCrew.Count; j++)
                    {
                        var character = Characters.AllCharacters.Where(x => x.Id == Structures[i].Slot.AssignedCrew[j]).FirstOrDefault();
                        if (character != null)
                        {
                            Structures[i].UnassignCrew(j, character.Id);
                        }
                    }
                }
            }

            Structures.Remove(Structures.Where(x => x.Slot == slot).FirstOrDefault());
        }

        /// <summary>
        /// Recomputes the total per-second rates from zero, raises the best rates for structures
        /// flagged ForcePremiumUpdate (or all when force is set), applies floors, zeroes event
        /// rates when the last slot is not an event slot, then pays out held conversion and
        /// timewarp items.
        /// </summary>
        public void ApplyExistingPremiumEffects(bool force = false)
        {
            TotalMoneyPerSecond = 0;
            TotalSciencePerSecond = 0;
            TotalEventCurrencyPerSecond = 0;
            foreach (Structure structure in Structures)
            {
                double income = structure.CalcFullCycleIncome();
                double time = structure.CalculateTotalTime();

                // A structure counts toward the totals once it has reached a height, or while it
                // is idle with no autostart and no manual start. Its rate is cycle income over
                // cycle time times its speed multiplier, filed by income type, with anything not
                // Money or Science counted as event currency.
                if (structure.Slot.MaxHeightReached > 0 || !structure.IsAutostart && !structure.IsBusy && !structure.ManualStart)
                {
                    if (structure.CurrentDestinationDefinition.IncomeType == "Money")
                    {
                        TotalMoneyPerSecond += income / time * structure.CurrentSpeedMultiplier;
                    }
                    else if (structure.CurrentDestinationDefinition.IncomeType == "Science")
                    {
                        TotalSciencePerSecond += income / time * structure.CurrentSpeedMultiplier;
                    }
                    else
                    {
                        TotalEventCurrencyPerSecond += income / time * structure.CurrentSpeedMultiplier;
                    }
                }

                if (structure.ForcePremiumUpdate || force)
                {
                    // Each unlocked destination's full-cycle income over its total time; rates
                    // under 10 per second, or any rate before the structure has reached a height,
                    // count as 0. Example: 5000 over 100 s is 50 per second and can raise the best
                    // rate; 900 over 100 s is 9 and is ignored.
                    for (int i = structure.Slot.UnlockedDestinations.Count - 1; i >= 0; i--)
                    {
                        DestinationDefinition destination = Definitions.GetDestinationDefinition(structure.Slot.UnlockedDestinations[i]);
                        double fullCycleIncome = structure.CalcFullCycleIncomeForDestination(destination);

                        string minRangeInfo = null;
                        double range = structure.CalculateRange(ref minRangeInfo, destination);
                        double totalTime = structure.CalculateTotalTimeForDestination(destination, range);

                        double incomePerSecond = fullCycleIncome / totalTime;
                        if (incomePerSecond < 10 || structure.Slot.MaxHeightReached <= 0)
                        {
                            incomePerSecond = 0;
                        }

                        if (destination.IncomeType.Equals("Science"))
                        {
                            if (MaxSciencePerSecond < incomePerSecond)
                                MaxSciencePerSecond = incomePerSecond;
                        }
                        else if (destination.IncomeType.Equals("Money"))
                        {
                            if (MaxMoneyPerSecond < incomePerSecond)
                                MaxMoneyPerSecond = incomePerSecond;
                        }
                        else if (destination.IncomeType.Equals("EventCurrency"))
                        {
                            if (MaxEventCurrencyPerSecond < incomePerSecond)
                                MaxEventCurrencyPerSecond = incomePerSecond;
                        }
                    }
                    // Cleared so later unforced calls skip this structure's scan until the flag is
                    // set again.
                    structure.ForcePremiumUpdate = false;
                }
            }

            // Floors mean conversion items pay out even before any structure has a qualifying
            // rate.
            if (MaxSciencePerSecond < 10)
            {
                MaxSciencePerSecond = 10;
            }
            if (MaxMoneyPerSecond < 100)
            {
                MaxMoneyPerSecond = 100;
            }
            if (MaxEventCurrencyPerSecond < 10)
            {
                MaxEventCurrencyPerSecond = 10;
            }

            // Event rates count only while the last model is an event slot.
            var eventCurrencyGain = Structures.Count > 0 && Structures[Structures.Count - 1].Slot.IsEvent;
            if (!eventCurrencyGain)
            {
                MaxEventCurrencyPerSecond = TotalEventCurrencyPerSecond = 0;
            }

            // These items are ConsumeAll: one transaction uses up the whole held amount, which pays
            // the rate times that amount. Example: 3 items at MaxMoneyPerSecond 500 adds 1500 money.
            int itemAmount = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("MoneyConversionEffect");
            if (itemAmount > 0)
            {
                var transactionResult = Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("MoneyConversionEffect", false, true, 1);
                // A null transaction result pays nothing.
                if (transactionResult != null)
                {
                    SaveData.Resources["Money"] += MaxMoneyPerSecond * itemAmount;
                }
            }

            itemAmount = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("ScienceConversionEffect");
            if (itemAmount > 0)
            {
                var transactionResult = Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("ScienceConversionEffect", false, true, 1);
                if (transactionResult != null)
                {
                    SaveData.Resources["Science"] += MaxSciencePerSecond * itemAmount;
                }
            }

            // Event currency conversion also needs the EventCurrency key present.
            if (eventCurrencyGain && SaveData.Resources.ContainsKey("EventCurrency"))
            {
                itemAmount = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("EventCurrencyConversionEffect");
                if (itemAmount > 0)
                {
                    var transactionResult = Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("EventCurrencyConversionEffect", false, true, 1);
                    if (transactionResult != null)
                    {
                        SaveData.Resources["EventCurrency"] += MaxEventCurrencyPerSecond * itemAmount;
                    }
                }
            }

            // Timewarp items pay at the current total rate instead of the best rate: held amount
            // times TotalMoneyPerSecond, so 2 items at 300 per second add 600.
            itemAmount = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("MoneyTimewarp");
            if (itemAmount > 0)
            {
                var transactionResult = Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("MoneyTimewarp", false, true, 1);
                if (transactionResult != null)
                {
                    SaveData.Resources["Money"] += TotalMoneyPerSecond * itemAmount;
                }
            }

            itemAmount = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("ScienceTimewarp");
            if (itemAmount > 0)
            {
                var transactionResult = Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("ScienceTimewarp", false, true, 1);
                if (transactionResult != null)
                {
                    SaveData.Resources["Science"] += TotalSciencePerSecond * itemAmount;
                }
            }
            if (eventCurrencyGain && SaveData.Resources.ContainsKey("EventCurrency"))
            {
                itemAmount = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("EventCurrencyTimewarp");
                if (itemAmount > 0)
                {
                    var transactionResult = Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("EventCurrencyTimewarp", false, true, 1);
                    if (transactionResult != null)
                    {
                        SaveData.Resources["EventCurrency"] += TotalEventCurrencyPerSecond * itemAmount;
                    }
                }
            }
        }

        /// <summary>
        /// Pays the held offline earnings into the balances, doubled when doubleProgress is set,
        /// clears the summary and returns it, or null if none was held. The returned totals are the
        /// undoubled amounts. Example: 500 held money with doubling adds 1000. Event currency is
        /// paid only when positive and the key exists.
        /// </summary>
        public OfflineProgress RemoveOfflineProgress(bool doubleProgress)
        {
            var offlineProgress = CurrentOfflineProgress;
            if (CurrentOfflineProgress != null)
            {
                int factor = doubleProgress ? 2 : 1;
                SaveData.Resources["Money"] += CurrentOfflineProgress.EarnedMoney * factor;
                SaveData.Resources["Science"] += CurrentOfflineProgress.EarnedScience * factor;
                if (SaveData.Resources.ContainsKey("EventCurrency") && CurrentOfflineProgress.EarnedEventCurrency > 0)
                {
                    SaveData.Resources["EventCurrency"] += CurrentOfflineProgress.EarnedEventCurrency * factor;
                }
            }

            CurrentOfflineProgress = null;
            return offlineProgress;
        }

        public IdleRocketSave.LaunchSlot GetSlotForStructure(string structureId)
        {
            // First throws InvalidOperationException when no slot has this id; with duplicates,
            // the earliest slot wins.
            var slot = SaveData.Slots.First(e => e.StructureId.Equals(structureId));

            return slot;
        }

        /// <summary>
        /// Runs the reward transaction, then consumes all held DestinationXP items, updates the
        /// character for the type of the transaction's Result, or its first Results entry when
        /// Result is null, notifies the bonus manager and rechecks missions.
        /// </summary>
        public void ApplyReward(string transactionId)
        {
            Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction(transactionId, false, true, 1);

            int xlAmount = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("DestinationXP");
            if (xlAmount > 0)
            {
                Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("DestinationXP", false, true, xlAmount);
            }

            var transaction = Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId);
            Characters.UpdateCharacter((transaction.Result ?? transaction.Results[0]).Type);

            BonusManager.DestinationUnlocked();
            checkMissionAvailability();
        }

        public bool UsedReward(string transactionId)
        {
            // True once none of the item with this transaction id is held.
            return Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount(transactionId) == 0;
        }

        /// <summary>
        /// Event slots reuse a core model class named by the event type's StructureModel: Rocket,
        /// SpaceStation, or a space base for any other value.
        /// </summary>
        private StructureModel createStructureForEvent(IdleRocketSave.LaunchSlot slot, int index)
        {
            var eventTypeDef = Definitions.GetEventType(slot.StructureId);
            if (eventTypeDef.StructureModel.Equals("Rocket"))
            {
                return new RocketModel(this, index);
            }
            else if (eventTypeDef.StructureModel.Equals("SpaceStation"))
            {
                return new SpaceStationModel(this, index);
            }
            else
            {
                return new SpaceBaseModel(this, index);
            }
        }
    }
}
