/*
 * Checks the upgrade, evolve, destination, mission, slot-purchase and structure-selection flows
 * through the test game. Tests set resources and component levels directly in the save data and
 * tap bound paths built from the Rocket and Destinations prefixes. They then run short stretches
 * of game time so the HUD contexts refresh before their shown values are read. Money and Science
 * are read back from SaveData.Resources and compared with the prices the game's definitions
 * produce, such as 42 for the first level and 50 Science for an evolve.
 */
using System.Linq;
using Melnovia;
using Xunit;

namespace IdleRocket.Tests
{
    public class StructureTests
    {
        /// <summary>
        /// Prefix of the current HUD's component list; an index and a member follow, as in Rocket +
        /// "0.OnUpgrade".
        /// </summary>
        private const string Rocket = "RocketHUD.UpgradeableComponents.";
        /// <summary>
        /// Prefix of the destination list; index 0 is the newest unlocked destination, as the
        /// picker test shows.
        /// </summary>
        private const string Destinations = "RocketHUD.Map.DestinationSelection.DestinationContexts.";

        private static void SetResource(string name, double amount)
        {
            // Writes the save directly, then runs 0.1 s so that contexts showing the resource pick
            // up the new amount.
            TestGame.Game.SaveData.Resources[name] = amount;
            TestGame.Run(0.1f);
        }

        private static IdleRocketSave.StructureComponent Component(int slot, int index)
        {
            // Slot 0 is the starting rocket, slot 1 the station with the SolarPanel1 component,
            // and slot 2 the structure bought in the slot tests.
            return TestGame.Game.SaveData.Slots[slot].Components[index];
        }

        /// <summary>
        /// Collects the reward of destination 0 of the list and selects the one it unlocked.
        /// </summary>
        private static void CollectAndSelectNext()
        {
            TestGame.Tap(Destinations + "0.OnClickReward");
            // Half a second between the taps lets the list rebuild, so that index 0 is the newly
            // unlocked destination.
            TestGame.Run(0.5f);
            TestGame.Tap(Destinations + "0.OnClickSelect");
            TestGame.Run(0.5f);
        }

        // Job 6
        [Fact]
        public void UpgradeSpendsThePriceAndRaisesTheLevel()
        {
            TestGame.Start();
            SetResource("Money", 1000);
            TestGame.Tap(Rocket + "0.OnUpgrade");
            Assert.Equal(2, Component(0, 0).Level);
            // Raising the first component from level 1 to 2 costs 42.
            Assert.Equal(1000 - 42, TestGame.Game.SaveData.Resources["Money"]);
        }

        /// <summary>
        /// Ten mode buys up to level 11 for 560, and Max mode buys up to the cap of 50 for 11574,
        /// both out of 100000.
        /// </summary>
        [Theory]
        [InlineData("OnSelectTen", 11, 560)]
        [InlineData("OnSelectMax", 50, 11574)]
        public void BuyModeSetsTheLevelsOneTapBuys(string mode, int level, double price)
        {
            TestGame.Start();
            SetResource("Money", 100000);
            TestGame.Tap("BuyModeContext." + mode);
            TestGame.Run(0.1f);
            TestGame.Tap(Rocket + "0.OnUpgrade");
            Assert.Equal(level, Component(0, 0).Level);
            Assert.Equal(100000 - price, TestGame.Game.SaveData.Resources["Money"]);
        }

        [Fact]
        public void UpgradeWithTooLittleMoneyIsRefused()
        {
            TestGame.Start();
            // 41 is one below the 42 price of the first level.
            SetResource("Money", 41);
            TestGame.Tap(Rocket + "0.OnUpgrade");
            Assert.Equal(1, Component(0, 0).Level);
            Assert.Equal(41, TestGame.Game.SaveData.Resources["Money"]);
        }

        [Theory]
        [InlineData("OnSelectTen")]
        [InlineData("OnSelectMax")]
        public void BulkBuyNearTheCapBuysOnlyTheLevelsLeft(string mode)
        {
            TestGame.Start();
            // At level 45 both modes can buy only the 5 levels left before 50. Reaching the cap
            // does not queue an evolve: the tier stays 1 and no lock is added.
            Component(0, 0).Level = 45;
            SetResource("Money", 1e9);
            TestGame.Tap("BuyModeContext." + mode);
            TestGame.Run(0.1f);
            Assert.Equal(5, TestGame.Show(Rocket + "0.LevelsToUpgrade"));
            TestGame.Tap(Rocket + "0.OnUpgrade");
            Assert.Equal(50, Component(0, 0).Level);
            Assert.Equal(1, Component(0, 0).Tier);
            Assert.Empty(TestGame.Game.SaveData.Slots[0].TierUpgradeLockedComponents);
        }

        // Job 7
        [Fact]
        public void EvolveQueuesATimedTierLockThatEndsByTime()
        {
            TestGame.Start();
            // Component 2 starts at its evolve point. The tap evolves it for 50 Science (1000 to
            // 950) and queues a timed lock while the tier stays 0.
            SetResource("Science", 1000);
            TestGame.Tap(Rocket + "2.OnUpgrade");
            TestGame.Run(0.1f);
            Assert.True((bool)TestGame.Show(Rocket + "2.IsLocked"));
            Assert.Equal(950, TestGame.Game.SaveData.Resources["Science"]);
            Assert.Equal(0, Component(0, 2).Tier);
            var lockTime = TestGame.Game.SaveData.Slots[0].TierUpgradeLockedComponents[0].TotalTimeLockInSeconds;
            // Running past the lock's total time ends the lock: the tier becomes 1 and the level
            // is 1.
            TestGame.Run((float)lockTime + 1, 0.5f);
            Assert.False((bool)TestGame.Show(Rocket + "2.IsLocked"));
            Assert.Equal(1, Component(0, 2).Tier);
            Assert.Equal(1, Component(0, 2).Level);
        }

        [Fact]
        public void InstantEvolveItemEndsTheLockAndVideoDoesNot()
        {
            TestGame.Start();
            SetResource("Science", 1000);
            TestGame.Tap(Rocket + "2.OnUpgrade");
            TestGame.Run(0.1f);
            // Without an item the shop opens and the lock stays.
            TestGame.Tap(Rocket + "2.OnUpgrade");
            TestGame.Run(0.1f);
            TestGame.Tap("RocketHUD.TierUpgrade.OnClickIAP");
            Assert.True(TestGame.Root.ItemShopDisplayed);
            Assert.Equal(0, Component(0, 2).Tier);
            // Closed by a direct call rather than by a tap.
            TestGame.Root.ToggleItemShop();
            // No ad is available: the video only shows the no-video popup.
            TestGame.Tap(Rocket + "2.OnUpgrade");
            TestGame.Run(0.1f);
            TestGame.Tap("RocketHUD.TierUpgrade.OnClickVideo");
            Assert.True(TestGame.Root.GenericPopupDisplayed);
            Assert.Equal(0, Component(0, 2).Tier);

            // Grants one InstantEvolve. With it, the tier upgrade's IAP button ends the lock and
            // spends the item.
            TestGame.Data.ExecuteTransaction("InstantEvolveTier1", true, true);
            Assert.Equal(1, TestGame.Data.GetItemAmount("InstantEvolve"));
            TestGame.Tap(Rocket + "2.OnUpgrade");
            TestGame.Run(0.1f);
            TestGame.Tap("RocketHUD.TierUpgrade.OnClickIAP");
            TestGame.Run(0.1f);
            Assert.Equal(1, Component(0, 2).Tier);
            Assert.Equal(0, TestGame.Data.GetItemAmount("InstantEvolve"));
            Assert.Empty(TestGame.Game.SaveData.Slots[0].TierUpgradeLockedComponents);
            Assert.False((bool)TestGame.Show(Rocket + "2.IsLocked"));
        }

        [Fact]
        public void EvolveWithTooLittleScienceIsRefused()
        {
            TestGame.Start();
            // 49 is one below the 50 Science an evolve costs, so no lock is queued.
            SetResource("Science", 49);
            TestGame.Tap(Rocket + "2.OnUpgrade");
            TestGame.Run(0.1f);
            Assert.Empty(TestGame.Game.SaveData.Slots[0].TierUpgradeLockedComponents);
            Assert.Equal(49, TestGame.Game.SaveData.Resources["Science"]);
        }

        // Job 8
        [Fact]
        public void ReachedDestinationPaysItsRewardAndUnlocksTheNext()
        {
            TestGame.Start();
            SetResource("Money", 1e9);
            // Max mode with plenty of money raises the first two components to the cap, so the
            // rocket reaches its first destination within 12 s.
            TestGame.Tap("BuyModeContext.OnSelectMax");
            TestGame.Run(0.1f);
            TestGame.Tap(Rocket + "0.OnUpgrade");
            TestGame.Tap(Rocket + "1.OnUpgrade");
            TestGame.Tap("SelectedStructureContext.OnClicked");
            TestGame.Run(12, 0.25f);
            Assert.True(TestGame.Root.SelectedStructureContext.Model.ReachedDestination);
            Assert.True((bool)TestGame.Show(Destinations + "0.CanCollect"));
            var science = TestGame.Game.SaveData.Resources["Science"];

            TestGame.Tap(Destinations + "0.OnClickReward");
            TestGame.Run(0.5f);
            Assert.True(TestGame.Game.SaveData.Resources["Science"] > science);
            // Collecting unlocks RocketMoney02, which then heads the list at index 0.
            Assert.Contains("RocketMoney02", TestGame.Game.SaveData.Slots[0].UnlockedDestinations);
            Assert.Equal("RocketMoney02", TestGame.Show(Destinations + "0.DestinationId"));

            TestGame.Tap(Destinations + "0.OnClickSelect");
            TestGame.Run(0.5f);
            Assert.Equal("RocketMoney02", TestGame.Game.SaveData.Slots[0].Destination);
            Assert.True((bool)TestGame.Show(Destinations + "0.IsSelected"));
        }

        [Fact]
        public void DestinationRewardIsPaidOnce()
        {
            TestGame.Start();
            TestGame.Tap(Destinations + "0.OnClickReward");
            // The first reward is taken at the start. A re-check and a second tap must pay nothing
            // more, and the RocketMoney01 item stays at 0.
            var science = TestGame.Game.SaveData.Resources["Science"];
            TestGame.Root.SelectedStructureContext.StructureHud.Map.DestinationSelection.CheckForDestinations();
            TestGame.Tap(Destinations + "0.OnClickReward");
            Assert.Equal(science, TestGame.Game.SaveData.Resources["Science"]);
            Assert.Equal(0, TestGame.Data.GetItemAmount("RocketMoney01"));
        }

        [Fact]
        public void IncomeFactorsReadDecimalPointsAndABadEntryKeepsNoZeros()
        {
            TestGame.Start();
            // GlobalIncomeFactors is a private static cache. Nulling it through reflection makes
            // the next read of Money parse the PlayerPrefs string again.
            var factors = typeof(DestinationDefinition).GetField("GlobalIncomeFactors", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            var destination = new DestinationDefinition { Tier = 1, Money = 100 };
            try
            {
                // A culture with a decimal comma shows that the factors still parse with a point.
                // Tier 1 takes the second entry, so 1.5 turns Money 100 into 150.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                UnityEngine.PlayerPrefs.SetString("GlobalIncomeFactorString", "1;1.5");
                factors.SetValue(null, null);
                Assert.Equal(150, destination.Money);

                UnityEngine.PlayerPrefs.SetString("GlobalIncomeFactorString", "1;;2");
                factors.SetValue(null, null);
                // The empty entry throws FormatException and leaves nothing cached, so the next
                // read parses 1;2 without a reset and gives 200.
                Assert.Throws<System.FormatException>(() => destination.Money);
                UnityEngine.PlayerPrefs.SetString("GlobalIncomeFactorString", "1;2");
                Assert.Equal(200, destination.Money);
            }
            finally
            {
                // Restores the culture and empties the cache so later tests read the factors
                // afresh.
                System.Globalization.CultureInfo.CurrentCulture = culture;
                factors.SetValue(null, null);
            }
        }

        [Fact]
        public void PickerOffersTheNewestOfNineAndTenNumberedDestinations()
        {
            TestGame.Start();
            var nine = Definitions.GetDestinationDefinition("RocketMoney09");
            // Renaming destination 9 to RocketMoney9 gives it a one-digit number. Ordered as text
            // it would follow RocketMoney10, so the expected RocketMoney10 shows the picker orders
            // by number.
            nine.DestinationId = "RocketMoney9";
            try
            {
                // Registers the renamed id as an available transaction, reusing the RocketMoney09
                // definition.
                TestGame.Data.CurrentData.AvailableTransactions["RocketMoney9"] = TestGame.Data.GetTransactionDefinition("RocketMoney09");
                TestGame.Game.SaveData.Slots[0].UnlockedDestinations.AddRange(new[] { "RocketMoney9", "RocketMoney10" });
                TestGame.Root.RocketHUD.Map.DestinationSelection.CheckForDestinations();
                Assert.Equal("RocketMoney10", TestGame.Show(Destinations + "0.DestinationId"));
            }
            finally
            {
                // Restores the shared definition for later tests.
                nine.DestinationId = "RocketMoney09";
            }
        }

        // Job 9
        [Fact]
        public void MissionIsAttachedFlownAndCompleted()
        {
            TestGame.Start();
            // Three collect-and-select rounds move through the first destinations; the next reward
            // then attaches the mission RocketMoney05.
            CollectAndSelectNext();
            CollectAndSelectNext();
            CollectAndSelectNext();
            Assert.Null(TestGame.Game.SaveData.Slots[0].MissionDestination);
            TestGame.Tap(Destinations + "0.OnClickReward");
            TestGame.Run(0.5f);
            Assert.Equal("RocketMoney05", TestGame.Game.SaveData.Slots[0].MissionDestination);
            var missionIndex = TestGame.Root.RocketHUD.Map.DestinationSelection.DestinationContexts.ToList().FindIndex(d => d.IsMission);
            Assert.True(missionIndex >= 0);

            // Every component goes to tier 3, level 50, so the rocket reaches the mission within
            // 40 s.
            foreach (var component in TestGame.Game.SaveData.Slots[0].Components)
            {
                component.Tier = 3;
                component.Level = 50;
            }
            TestGame.Tap(Destinations + missionIndex + ".OnClickSelect");
            TestGame.Run(0.5f);
            TestGame.Tap("SelectedStructureContext.OnClicked");
            TestGame.Run(40, 0.25f);
            Assert.True(TestGame.Root.SelectedStructureContext.Model.ReachedDestination);

            TestGame.Tap(Destinations + missionIndex + ".OnClickReward");
            TestGame.Run(0.5f);
            Assert.Equal(1, TestGame.Game.SaveData.MissionsCompleted);
            Assert.Null(TestGame.Game.SaveData.Slots[0].MissionDestination);
            // Completing the mission grants LootTokenTutorial and uses up MissionTutorial.
            Assert.Equal(1, TestGame.Data.GetItemAmount("LootTokenTutorial"));
            Assert.Equal(0, TestGame.Data.GetItemAmount("MissionTutorial"));
        }

        // Job 10
        [Theory]
        [InlineData(4999, false)]
        [InlineData(5000, true)]
        public void BuyingASlotSpendsThePriceOrIsRefused(double money, bool bought)
        {
            TestGame.Start();
            SetResource("Money", money);
            // Slot 2 opens the unlock dialog. Buying costs 5000 money, so 4999 is refused and the
            // dialog stays open.
            TestGame.Tap("AllSlots.2.OnClick");
            TestGame.Run(0.1f);
            TestGame.Tap("StructureUnlock.BuyStructure");
            TestGame.Run(0.1f);
            Assert.Equal(bought ? 3 : 2, TestGame.Root.AllStructures.Count);
            Assert.Equal(bought ? money - 5000 : money, TestGame.Game.SaveData.Resources["Money"]);
            Assert.Equal(bought, TestGame.Game.SaveData.Slots.Any(s => s.StructureId == "SpaceBaseMoon"));
            Assert.Equal(!bought, TestGame.Root.StructureUnlockDisplayed);
        }

        [Fact]
        public void BoughtStructureFliesAndEvolvesInstantly()
        {
            TestGame.Start();
            SetResource("Money", 5000);
            TestGame.Tap("AllSlots.2.OnClick");
            TestGame.Run(0.1f);
            TestGame.Tap("StructureUnlock.BuyStructure");
            TestGame.Run(0.1f);
            TestGame.Tap("AllSlots.2.OnSelectNewStructure");
            TestGame.Tap("SelectedStructureContext.OnClicked");
            // 45 s of flight in the new structure earns money.
            TestGame.Run(45, 0.5f);
            Assert.True(TestGame.Game.SaveData.Resources["Money"] > 0);

            // Puts component 0 of slot 2 at level 50, evolves it, and ends the lock with an
            // InstantEvolve, bringing its tier to 2.
            Component(2, 0).Level = 50;
            SetResource("Science", 1000);
            TestGame.Tap(Rocket + "0.OnUpgrade");
            TestGame.Run(0.1f);
            TestGame.Data.ExecuteTransaction("InstantEvolveTier1", true, true);
            TestGame.Tap(Rocket + "0.OnUpgrade");
            TestGame.Run(0.1f);
            TestGame.Tap("RocketHUD.TierUpgrade.OnClickIAP");
            TestGame.Run(0.1f);
            Assert.Equal(2, Component(2, 0).Tier);
        }

        // Job 11
        [Fact]
        public void SelectingAStructureSwitchesTheHud()
        {
            TestGame.Start();
            // Selecting slot 1 switches the Rocket and Destinations paths to the station's
            // components and destinations.
            TestGame.Tap("AllSlots.1.OnSelectNewStructure");
            TestGame.Run(0.1f);
            Assert.Same(TestGame.Root.AllSlots[1], TestGame.Root.SelectedStructureContext);
            Assert.Equal("SolarPanel1", TestGame.Show(Rocket + "0.ComponentName"));
            Assert.Equal("SpaceStationScience01", TestGame.Root.RocketHUD.Map.DestinationSelection.DestinationContexts[0].DestinationId);

            // An upgrade on the switched HUD raises the station's component, not the rocket's.
            SetResource("Money", 1000);
            TestGame.Tap(Rocket + "0.OnUpgrade");
            Assert.Equal(2, Component(1, 0).Level);
            Assert.Equal(1, Component(0, 0).Level);
        }
    }
}
