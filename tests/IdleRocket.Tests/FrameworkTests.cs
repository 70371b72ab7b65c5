/*
 * Checks the framework under the game: DataManager transactions (pay, consume, random results,
 * refunds), constants and remote values, cloud sync rules, sign-in, UnbiasedTime against a stub
 * time server, number and clock formatting, a data-bound money formatter, the music manager, and
 * deflate stored blocks. Most tests start a game through TestGame. The engine-level tests clear
 * EngineLoop and build their GameObjects by hand. The time tests run frames inside
 * TestGame.WithTimeServer, and the restart test reuses one save folder so the second start reads
 * what the first one wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using TimeServerStub;
using UnbiasedTimeManager;
using Unity.IO.Compression;
using UnityEngine;
using Xunit;

namespace IdleRocket.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// A minimal data-bind context with one untyped Number property. The formatter test binds
        /// to it by the path "Number", and setting a value goes through the Property so bound
        /// listeners are told.
        /// </summary>
        private class NumberContext : Context
        {
            private readonly Property<object> numberProperty = new Property<object>();

            public object Number
            {
                get { return this.numberProperty.Value; }
                set { this.numberProperty.Value = value; }
            }
        }

        /// <summary>
        /// Reads the current amount of an item from the game's DataManager.
        /// </summary>
        private static int amount(string item)
        {
            return TestGame.Data.GetItemAmount(item);
        }

        [Fact]
        public void TransactionBuysWithPremiumAndConsumeGrantsAnEffectThatRunsDown()
        {
            TestGame.Start();
            var premium = amount("Premium");

            // With the flags (true, false) the cost is paid and the item is added. Here that takes
            // 20 premium and gives one MoneyBoost.
            Assert.NotNull(TestGame.Data.ExecuteTransaction("MoneyBoost", true, false));
            Assert.Equal(premium - 20, amount("Premium"));
            Assert.Equal(1, amount("MoneyBoost"));

            // With the flags (false, true) the owned item is consumed and its effect is added,
            // 3600 units of MoneyBoostEffect.
            Assert.NotNull(TestGame.Data.ExecuteTransaction("MoneyBoost", false, true));
            Assert.Equal(0, amount("MoneyBoost"));
            Assert.Equal(3600, amount("MoneyBoostEffect"));

            // change over time: one less a second
            TestGame.Run(10, 0.5f);
            // 10 s in 0.5 s frames should take off about 10. The range allows one unit either way
            // for frame timing.
            Assert.InRange(amount("MoneyBoostEffect"), 3589, 3591);
        }

        [Fact]
        public void ChangeOverTimeStopsAtItsMax()
        {
            TestGame.Start();
            // Asks for Prestige five periods of 14400 s after the save's last update. The answer
            // stays 1, so the change over time has stopped at its max.
            var now = ((SerializedSaveType)TestGame.Data.CurrentData.Savedata).LastUpdateTime;
            Assert.Equal(1, TestGame.Data.GetItemAmount("Prestige", 0, now + 5 * 14400));
        }

        [Fact]
        public void TransactionIsRefusedWithTooLittleToPayOrNothingToConsume()
        {
            TestGame.Start();
            var premium = amount("Premium");

            // A refused transaction returns null and leaves both the premium and the bought item
            // unchanged.
            Assert.Null(TestGame.Data.ExecuteTransaction("LootToken1Tier2", true, false));
            Assert.Equal(premium, amount("Premium"));
            Assert.Equal(0, amount("LootToken1"));

            // Consuming ScienceBoost while none is owned is refused, and no effect appears.
            Assert.Null(TestGame.Data.ExecuteTransaction("ScienceBoost", false, true));
            Assert.Equal(0, amount("ScienceBoostEffect"));
        }

        [Fact]
        public void RandomResultsAreRolledIntoTheInventory()
        {
            TestGame.Start();
            var xp = amount("XP");
            TransactionDefinition.TransactionResult[] results = null;

            // The results are read on the next line, so the callback has already run by the time
            // the call returns.
            TestGame.Data.ExecuteTransactionAsync("LootTokenTutorial", true, true, r => results = r);

            Assert.Equal(new[] { "Human02", "XP" }, results.Select(r => r.Type));
            Assert.Equal(xp + 30, amount("XP"));
            // The log records each rolled result as Type:Amount, joined with '|'.
            Assert.Equal("Human02:10|XP:30", TestGame.Data.CurrentData.LoggedTransactions.Last().Info);
            // chances 2, 1, 4, 1 are normalized to shares of 1
            var chances = TestGame.Data.GetTransactionDefinition("LootToken1").RandomResults[0].Chances;
            // The chances add up to 8, so 2/8 = 0.25, 1/8 = 0.125 and 4/8 = 0.5.
            Assert.Equal(new[] { 0.25f, 0.125f, 0.5f, 0.125f }, chances.Select(c => c.NormalizedChance));
        }

        [Fact]
        public void ConstantsComeFromTheFileAndStoredRemoteValuesWin()
        {
            TestGame.Start();
            var constants = Constants.Instance;
            Assert.Equal(1, constants.GetInt(Constants.Type.TransactionsVersion));
            Assert.Equal("2.0.0", constants.GetFullVersion());
            Assert.False(constants.IsOutdated);

            // A remote value is stored in PlayerPrefs. The plain call returns the stored 45, while
            // the arguments (true, false) return 30 and bypass it.
            PlayerPrefs.SetString("SupernovaTimeReduced", "45");
            Assert.Equal(45, constants.GetRemoteDouble("SupernovaTimeReduced"));
            Assert.Equal(30, constants.GetRemoteDouble("SupernovaTimeReduced", true, false));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FailedRewardOrTagStepRefundsTheCostAndUndoesTheBuy(bool tag)
        {
            TestGame.Start();
            var premium = amount("Premium");
            // A transaction built in memory that costs 20 premium. The branch gives it a reward
            // step that cannot be carried out.
            var swap = new TransactionDefinition { TransactionId = "Swap", Cost = new TransactionDefinition.TransactionCost { Type = "Premium", Amount = 20 } };
            if (tag)
            {
                // Tag variant: the result is applied through the properties as -1 PromoEffect.
                swap.Properties["ResultTag"] = "PromoEffect";
                swap.Properties["ResultValue"] = "-1";
            }
            else
            {
                // Result variant: -1 of an item held at zero, so the reward step fails.
                swap.Result = new TransactionDefinition.TransactionResult { Type = "LootToken1", Amount = -1 };
            }
            // The transaction is registered under its id, so ExecuteTransaction can look it up.
            TestGame.Data.CurrentData.AvailableTransactions["Swap"] = swap;

            // Both variants must end with null, the 20 premium given back and no Swap in the
            // inventory.
            Assert.Null(TestGame.Data.ExecuteTransaction("Swap", true, true));
            Assert.Equal(premium, amount("Premium"));
            Assert.Equal(0, amount("Swap"));
        }

        [Fact]
        public void CloudSaveUserMustSyncAfterTwoDaysWithoutOne()
        {
            TestGame.Start();
            // UseCloudSave is turned on through reflection, and the last sync time is set to the
            // current unbiased time.
            typeof(DataManager).GetProperty("UseCloudSave").SetValue(TestGame.Data, true);
            TestGame.Data.LastSyncTime = UnbiasedTime.Instance.timeInSeconds;
            Assert.False(TestGame.Data.SyncRequired);

            // 49 hours is past two days (48 h), so a sync is now required.
            TestGame.Data.LastSyncTime = UnbiasedTime.Instance.timeInSeconds - 49 * 3600;
            Assert.True(TestGame.Data.SyncRequired);
        }

        [Fact]
        public void SignInEndingWithAnEmptyMethodLeavesNobodySignedIn()
        {
            TestGame.Start();
            var auth = TestGame.Main.PlatformManager.GetComponent<MobileAuthProvider>();
            // An empty method name ends the sign-in without a social login or a username.
            auth.OnSignedInDone("");
            Assert.False(auth.IsSignedInSocial);
            Assert.Null(auth.Username);
        }

        /// <summary>
        /// Moves the time server 1000 s ahead and runs frames until the clock has fetched it.
        /// </summary>
        private static void jumpNetworkTime(TimeServer server, double start)
        {
            server.Offset = TimeSpan.FromSeconds(1000);
            // The offset only shows once the clock has fetched the time, and that happens over
            // frames. Frames run with short sleeps until the clock has moved 900 s, capped at 5 s
            // of real time so the loop always ends.
            UnbiasedTime.Instance.GetTime();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (UnbiasedTime.Instance.timeInSeconds - start < 900 && clock.Elapsed.TotalSeconds < 5)
            {
                EngineLoop.Frame(0.01f);
                System.Threading.Thread.Sleep(5);
            }
        }

        [Fact]
        public void UnbiasedTimeRunsFromItsFileAfterARestartWithoutTheServer()
        {
            // One folder serves both starts, so the second start finds the time file the first one
            // left.
            var folder = TestGame.NewFolder();
            double before = 0;
            TestGame.WithTimeServer(server =>
            {
                TestGame.Start(folder);
                jumpNetworkTime(server, 0);
                before = UnbiasedTime.Instance.timeInSeconds;
                // Over 900 s means the 1000 s server offset was taken up.
                Assert.True(before > 900);
            });

            // This start runs outside WithTimeServer, so no server answers and the clock has to
            // rely on its file.
            TestGame.Start(folder);
            Assert.True(UnbiasedTime.Instance.failed);
            // The time continues from the saved value. The range allows 3 s back and 30 s forward
            // for the file's save interval and the time between the two starts.
            Assert.InRange(UnbiasedTime.Instance.timeInSeconds, before - 3, before + 30);
        }

        [Fact]
        public void CloudSaveWithTheRemoteFlagOnReachesTheBackend()
        {
            TestGame.WithTimeServer(server =>
            {
                TestGame.Start();
                TestGame.Run(1);
                typeof(DataManager).GetProperty("UseCloudSave").SetValue(TestGame.Data, true);
                bool? local = null, remote = null;
                // The callback reports the local and the remote result separately, and the frames
                // that follow let the upload finish.
                TestGame.Data.SaveToCloud((l, r) => { local = l; remote = r; });
                TestGame.Run(1);

                Assert.True(local);
                Assert.True(remote);
                // The stub backend stores the upload as cloud/<UserId>.dat under
                // persistentDataPath, and its text must equal the local save.dat.
                var upload = Path.Combine(Application.persistentDataPath, "cloud", TestGame.Main.PlatformManager.UserId + ".dat");
                Assert.Equal(File.ReadAllText(Path.Combine(Application.persistentDataPath, "save.dat")), File.ReadAllText(upload));
            });
        }

        [Fact]
        public void UnbiasedTimeFollowsFramesAndTheNetworkTime()
        {
            TestGame.WithTimeServer(server =>
            {
                TestGame.Start();
                var time = UnbiasedTime.Instance;
                Assert.False(time.failed);
                var start = time.timeInSeconds;
                TestGame.Run(5, 0.5f);
                // Five seconds in 0.5 s frames should move the clock by about 5 s, with slack for
                // frame steps.
                Assert.InRange(time.timeInSeconds - start, 4.9, 5.6);

                jumpNetworkTime(server, start);
                // After the 1000 s server jump, the clock is about 1000 s past the start.
                Assert.InRange(time.timeInSeconds - start, 995, 1010);
            });
        }

        [Theory]
        [InlineData(123456.0, true, LocaHelper.ExponentSystem.preferred, "123,456")]
        [InlineData(1234.56, false, LocaHelper.ExponentSystem.preferred, "1,234.6")]
        [InlineData(1500000.0, true, LocaHelper.ExponentSystem.preferred, "1.5M")]
        [InlineData(999960000.0, true, LocaHelper.ExponentSystem.preferred, "1B")]
        [InlineData(2e15, true, LocaHelper.ExponentSystem.preferred, "2aa")]
        [InlineData(2.5e9, true, LocaHelper.ExponentSystem.scientific, "2.5e9")]
        [InlineData(-1500000.0, true, LocaHelper.ExponentSystem.preferred, "-1.5M")]
        public void MoneyIsWrittenOutOrShortened(double value, bool isMoney, LocaHelper.ExponentSystem system, string expected)
        {
            Assert.Equal(expected, value.AsExponentialString(isMoney, system));
        }

        [Theory]
        [InlineData(65f, false, false, "1:05")]
        [InlineData(3725f, false, false, "1:02:05")]
        [InlineData(90061f, true, true, "1d 1:01:01")]
        [InlineData(-65f, false, false, "-1:05")]
        public void TimesAreWrittenAsClockText(float seconds, bool hour, bool days, string expected)
        {
            Assert.Equal(expected, LocaHelper.AsTimeString(seconds, hour, days));
        }

        [Fact]
        public void MoneyStringFormatterShowsTheBoundNumberShortened()
        {
            // Clears objects left by earlier tests, so only this GameObject takes part.
            EngineLoop.Clear();
            var context = new NumberContext();
            var gameObject = new GameObject("Money");
            gameObject.AddComponent<ContextHolder>().Context = context;
            // The object is inactive while the formatter is added and its binding is set, so on
            // activation the formatter starts with the binding in place.
            gameObject.SetActive(false);
            var formatter = gameObject.AddComponent<MoneyStringFormatter>();
            formatter.Number = new DataBinding { Type = DataBindingType.Context, Path = "Number" };
            gameObject.SetActive(true);
            var shown = new List<object>();
            // The listener is added after activation, so it records only the changes that follow.
            formatter.ValueChanged += v => shown.Add(v);

            context.Number = 1234567.8;

            Assert.Equal("1.2M", shown.Last());
            Assert.Equal("1.2M", formatter.Value);

            // a null in between empties the text, and the same number brings it back
            context.Number = null;
            // A null number gives an empty text. Setting the same number again must show it again,
            // so the formatter cannot skip the value as unchanged.
            Assert.Equal(string.Empty, formatter.Value);
            context.Number = 1234567.8;
            Assert.Equal("1.2M", formatter.Value);
        }

        [Fact]
        public void PlayMusicPutsTheClipOnTheAudioSource()
        {
            EngineLoop.Clear();
            var gameObject = new GameObject("Music");
            var source = gameObject.AddComponent<AudioSource>();
            gameObject.AddComponent<MusicManager>();
            // One frame lets the MusicManager start and take the AudioSource on its object.
            EngineLoop.Frame(TestGame.FrameTime);

            // The clip is loaded by its resource path, and its name is the path's last part.
            MusicManager.PlayMusic("Music/Theme");

            Assert.Equal("Theme", source.clip.name);

            // a copy Unity constructs later, which never starts, does not take over
            new MusicManager();
            MusicManager.PlayMusic("Music/Other");
            Assert.Equal("Other", source.clip.name);
        }

        [Theory]
        [InlineData(300, 64)]
        [InlineData(70000, 100000)]
        public void CopyEncoderStoredBlocksInflateToTheInput(int size, int bufferSize)
        {
            // A byte pattern of i*7 that wraps at 256. With 300 bytes and 64-byte buffers, each
            // buffer holds only part of the data.
            var data = Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray();
            var input = new DeflateInput { Buffer = data, StartIndex = 0, Count = data.Length };
            var encoder = new CopyEncoder();
            var output = new OutputBuffer();
            var deflated = new MemoryStream();
            var blocks = 0;
            // Every pass hands the encoder a fresh buffer, and the encoder lowers input.Count by
            // what it stored. Deflate caps a stored block at 65535 bytes, so 70000 bytes need two
            // blocks even in 100000-byte buffers.
            while (input.Count > 0)
            {
                var buffer = new byte[bufferSize];
                output.UpdateBuffer(buffer);
                encoder.GetBlock(input, output, false);
                deflated.Write(buffer, 0, output.BytesWritten);
                blocks++;
            }
            var last = new byte[8];
            output.UpdateBuffer(last);
            // A last call with no input writes the block marked final, so the inflater finds the
            // end of the stream.
            encoder.GetBlock(null, output, true);
            deflated.Write(last, 0, output.BytesWritten);
            Assert.True(blocks > 1);

            deflated.Position = 0;
            var inflated = new MemoryStream();
            using (var inflater = new DeflateStream(deflated, CompressionMode.Decompress))
            {
                inflater.CopyTo(inflated);
            }
            // Inflating the stored blocks with DeflateStream must give back the input byte for
            // byte.
            Assert.Equal(data, inflated.ToArray());
        }
    }
}
