/*
 * Start tests run the whole game loop through TestGame. They boot a fresh or saved game, tap paths
 * in the UI, run time in steps, pause through EngineLoop and restart on the same folder. This
 * checks the first structures and income, that saves and their .hash and .bak files are written
 * and reloaded, and that offline earnings come from a time server's offset. It also checks tap
 * speed-ups and the station's supernova payout. A test that restarts on a folder first gets that
 * folder from TestGame.NewFolder, so the test reads back only the files it wrote itself.
 */
using System;
using System.IO;
using Melnovia;
using TimeServerStub;
using UnityEngine;
using Xunit;

namespace IdleRocket.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Money as held in the save data, not as the UI shows it; Money is compared with the shown
        /// value in one test.
        /// </summary>
        private static double money
        {
            get { return TestGame.Game.SaveData.Resources["Money"]; }
        }

        private static double science
        {
            get { return TestGame.Game.SaveData.Resources["Science"]; }
        }

        private static StructureModel station
        {
            // Index 1 is the station, matching the slot order checked in the first test.
            get { return (StructureModel)TestGame.Root.AllStructures[1].Model; }
        }

        /// <summary>
        /// Pause after more than a second of play, which writes the local save.
        /// </summary>
        private static void pauseSave()
        {
            // The 1.5 s of play pass the one-second minimum named above before the pause triggers
            // the save.
            TestGame.Run(1.5f, 0.5f);
            EngineLoop.SendPause(true);
        }

        [Fact]
        public void NewPlayerBootsToRunningWithFirstRocketAndStation()
        {
            TestGame.Start();
            var slots = TestGame.Game.SaveData.Slots;
            Assert.Equal("Rocket1", slots[0].StructureId);
            Assert.Equal("SpaceStationEarth", slots[1].StructureId);
            // The rocket's first component starts already built, with a tier above zero.
            Assert.True(slots[0].Components[0].Tier > 0);
            Assert.Equal(2, TestGame.Root.AllStructures.Count);
            Assert.NotNull(TestGame.Root.RocketHUD);
        }

        [Fact]
        public void LaunchedRocketAndStationEarnMoneyAndScience()
        {
            TestGame.Start();
            // Until the rocket is tapped and the station clicked, three seconds of play earn no
            // money.
            TestGame.Run(3, 0.5f);
            Assert.Equal(0, money);

            // Tapping the selected structure launches the rocket; the second tap selects the
            // station at index 1.
            TestGame.Tap("SelectedStructureContext.OnClicked");
            TestGame.Tap("AllStructures.1.OnClicked");
            TestGame.Run(1, 0.5f);
            // Show returns the displayed value as an object, hence the cast.
            Assert.True((double)TestGame.Show("MoneyIncome") > 0);
            TestGame.Run(12, 0.5f);

            Assert.True(money > 0);
            Assert.True(science > 0);
            Assert.Equal(money, (double)TestGame.Show("Money"));
        }

        [Fact]
        public void AutosaveAndPauseWriteTheSaveThatTheNextStartLoads()
        {
            var folder = TestGame.NewFolder();
            TestGame.Start(folder);
            TestGame.Tap("SelectedStructureContext.OnClicked");
            // After 61 s the autosave has written both save.dat and its hash file.
            TestGame.Run(61, 0.5f);
            Assert.True(File.Exists(Path.Combine(folder, "save.dat")));
            Assert.True(File.Exists(Path.Combine(folder, "save.dat.hash")));

            // The upgrade raises component 0 to level 2, and the pause then saves again, leaving a
            // .bak beside save.dat.
            TestGame.Tap("RocketHUD.UpgradeableComponents.0.OnUpgrade");
            pauseSave();
            Assert.True(File.Exists(Path.Combine(folder, "save.dat.bak")));
            var savedMoney = money;
            var savedLevel = TestGame.Game.SaveData.Slots[0].Components[0].Level;
            Assert.Equal(2, savedLevel);

            // A second Start on the same folder is a new session that loads what the pause wrote.
            TestGame.Start(folder);
            Assert.Equal(savedMoney, money);
            Assert.Equal(savedLevel, TestGame.Game.SaveData.Slots[0].Components[0].Level);
            Assert.Equal(new[] { "Rocket1", "SpaceStationEarth" }, TestGame.Game.SaveData.Slots.ConvertAll(s => s.StructureId));
        }

        [Fact]
        public void SaveWithWrongHashFallsBackToTheBackup()
        {
            var folder = TestGame.NewFolder();
            TestGame.Start(folder);
            TestGame.Tap("SelectedStructureContext.OnClicked");
            TestGame.Run(12, 0.5f);
            pauseSave();
            var backupMoney = money;
            Assert.True(backupMoney > 0);
            TestGame.Tap("RocketHUD.UpgradeableComponents.0.OnUpgrade");
            // Resumes first, so that the next SendPause(true) follows a resume and saves the
            // upgraded state.
            EngineLoop.SendPause(false);
            pauseSave();
            // save.dat now holds a state different from the one in the backup.
            Assert.NotEqual(backupMoney, money);

            // A hash of "0" no longer matches save.dat, so loading falls back to save.dat.bak. Its
            // money and level 1 predate the upgrade.
            File.WriteAllText(Path.Combine(folder, "save.dat.hash"), "0");
            TestGame.Start(folder);
            Assert.Equal(backupMoney, money);
            Assert.Equal(1, TestGame.Game.SaveData.Slots[0].Components[0].Level);

            // with the backup broken as well, the player gets a new game
            File.WriteAllText(Path.Combine(folder, "save.dat.bak.hash"), "0");
            TestGame.Start(folder);
            Assert.Equal(0, money);
        }

        [Fact]
        public void StartAfterAnHourAwayShowsTheOfflineEarningsAndPaysThemOnce()
        {
            // Offset on the server shifts the time the game gets from it; the game's time is not
            // read from the device clock.
            TestGame.WithTimeServer(server =>
            {
                var folder = TestGame.NewFolder();
                TestGame.Start(folder);
                TestGame.Tap("SelectedStructureContext.OnClicked");
                pauseSave();
                Assert.Equal(0, money);

                // One hour later the game holds the offline earnings back until the player claims
                // them, so money stays 0 while the popup shows them.
                server.Offset = TimeSpan.FromHours(1);
                TestGame.Start(folder);
                Assert.True(TestGame.Root.ShowOfflineProgress);
                var earned = TestGame.Root.OfflineContext.EarnedMoney;
                Assert.True(earned > 0);
                Assert.Equal(0, money);

                TestGame.Tap("OfflineContext.OnSimple");
                Assert.Equal(earned, money);
                Assert.False(TestGame.Root.ShowOfflineProgress);
                // A second claim adds nothing, so the earnings are paid only once.
                TestGame.Tap("OfflineContext.OnSimple");
                Assert.Equal(earned, money);
            });
        }

        [Fact]
        public void ShortTimeAwayPaysDirectlyWithoutThePopup()
        {
            TestGame.WithTimeServer(server =>
            {
                var folder = TestGame.NewFolder();
                TestGame.Start(folder);
                TestGame.Tap("SelectedStructureContext.OnClicked");
                pauseSave();

                // After 100 s the earnings go straight into money with no popup; the limit lies
                // somewhere between 100 s and one hour.
                server.Offset = TimeSpan.FromSeconds(100);
                TestGame.Start(folder);
                Assert.False(TestGame.Root.ShowOfflineProgress);
                Assert.True(money > 0);
            });
        }

        [Fact]
        public void DeviceTimeZoneChangeIsNoTimeAway()
        {
            // TZ is process-wide, so its old value is kept and restored in finally; otherwise
            // other tests would run in the changed zone.
            var zone = Environment.GetEnvironmentVariable("TZ");
            TestGame.WithTimeServer(server =>
            {
                try
                {
                    var folder = TestGame.NewFolder();
                    Environment.SetEnvironmentVariable("TZ", "UTC");
                    // TimeZoneInfo caches the local zone; clearing it makes .NET read TZ again.
                    TimeZoneInfo.ClearCachedData();
                    TestGame.Start(folder);
                    TestGame.Tap("SelectedStructureContext.OnClicked");
                    pauseSave();

                    Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
                    TimeZoneInfo.ClearCachedData();
                    TestGame.Start(folder);
                    // Tokyo's local clock is nine hours ahead of UTC, yet with no server offset no
                    // time away is seen.
                    Assert.False(TestGame.Root.ShowOfflineProgress);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TZ", zone);
                    TimeZoneInfo.ClearCachedData();
                }
            });
        }

        [Fact]
        public void TapsSpeedUpTheFlightUpToTheCap()
        {
            TestGame.Start();
            for (var i = 0; i < 50; i++)
            {
                TestGame.Tap("SelectedStructureContext.OnClicked");
            }
            // Fifty taps stop at the 5x cap; the check allows 3 decimal places.
            Assert.Equal(5f, TestGame.Root.SelectedStructureContext.Model.CurrentSpeedMultiplier, 3);

            // an untapped flight pays at half its 8 s, after 4 s
            TestGame.Run(2, 0.1f);
            Assert.True(money > 0);
            // Two seconds without taps let the multiplier drop below the cap again.
            Assert.True(TestGame.Root.SelectedStructureContext.Model.CurrentSpeedMultiplier < 5f);
        }

        [Fact]
        public void SupernovaClickPaysItsSecondsOfIncomeOnce()
        {
            TestGame.Start();
            TestGame.Tap("AllStructures.1.OnClicked");
            TestGame.Run(4, 0.5f);
            // Activates the supernova directly on the model instead of waiting for it in play.
            station.ActivateSupernova();
            Assert.True(station.ActiveSupernova);

            var before = science;
            // Expected payout = science per second × SupernovaIncomeSeconds × the science bonus
            // multiplier; for instance, 2/s × 30 s × 1 gives 60.
            var expected = TestGame.Game.TotalSciencePerSecond * station.SupernovaIncomeSeconds * TestGame.Game.BonusManager.GetMultiplier(BonusManager.EarnScienceMultiplier);
            Assert.True(expected > 0);
            TestGame.Tap("AllStructures.1.Supernova.OnClick");
            Assert.Equal(before + expected, science, 6);
            Assert.False(station.ActiveSupernova);

            // The first click ended the supernova, so this click adds nothing.
            TestGame.Tap("AllStructures.1.Supernova.OnClick");
            Assert.Equal(before + expected, science, 6);
        }

        [Fact]
        public void SupernovaPaysNothingWhenTheRemoteFlagIsOff()
        {
            var folder = TestGame.NewFolder();
            TestGame.Start(folder);
            // The flag is set to "False" and saved by the pause; the restart below then runs with
            // it switched off.
            PlayerPrefs.SetString("AllowSupernova", "False");
            pauseSave();

            TestGame.Start(folder);
            TestGame.Tap("AllStructures.1.OnClicked");
            TestGame.Run(4, 0.5f);
            station.ActivateSupernova();
            var before = science;
            TestGame.Tap("AllStructures.1.Supernova.OnClick");
            // With the flag off the click pays nothing, and the supernova stays active.
            Assert.Equal(before, science);
            Assert.True(station.ActiveSupernova);
        }

        [Fact]
        public void IdleStructureGetsNoSupernovaAndItsClickPaysNothing()
        {
            TestGame.Start();
            // The station was never clicked, so it is idle and activation is refused.
            station.ActivateSupernova();
            Assert.False(station.ActiveSupernova);
            TestGame.Tap("AllStructures.1.Supernova.OnClick");
            Assert.Equal(0, science);
        }
    }
}
