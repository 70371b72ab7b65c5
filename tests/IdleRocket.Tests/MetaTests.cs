/*
 * Checks the game's meta systems through TestGame: prestige, the timed event, tutorial steps and
 * unlock flags, the rating and cross-promo popups, options and cloud save, hard reset, popup
 * closing, the back key, and local notifications. The tests drive the game as a player would, by
 * tapping bound commands by path, running game seconds, and executing destination or goal
 * transactions directly. StartWithRunningEvent, ReachDestinations and PlayPrestigeEffect hold the
 * setup steps several tests share. PlayPrestigeEffect builds the effect object that carries out
 * the prestige reset.
 */
using System;
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Assets.SimpleAndroidNotifications;

namespace IdleRocket.Tests
{
    public class MetaTests
    {
        [Fact]
        public void PrestigeRestartsAtAFifthAndBanksTheScore()
        {
            TestGame.Start();
            var save = TestGame.Game.SaveData;
            // Money, Science, the farthest destination RocketMoney05, and tier 3 level 7 on every
            // component give a positive score and allow prestige.
            save.Resources["Money"] = 500;
            save.Resources["Science"] = 70;
            save.MaxRocketMoneyDestination = "RocketMoney05";
            foreach (var component in TestGame.Game.Structures.SelectMany(x => x.Components))
            {
                component.Tier = 3;
                component.Level = 7;
            }
            // One second lets PrestigeContext recompute CanPrestige and the multipliers.
            TestGame.Run(1);
            // The score is read before the reset, because it is later banked as MaxPrestigeScore.
            var score = TestGame.Game.PrestigeScore;
            Assert.True((bool)TestGame.Show("PrestigeContext.CanPrestige"));
            var newMultiplier = (double)TestGame.Show("PrestigeContext.NewMultiplier");
            Assert.True(newMultiplier > (double)TestGame.Show("PrestigeContext.CurrentMultiplier"));

            TestGame.Tap("TogglePrestigeDisplayed");
            TestGame.Tap("PrestigeContext.Prestige");
            // Tapping Prestige only starts the effect. The reset runs inside the effect's
            // animation, so the helper builds it here and three seconds are run to reach the
            // reset.
            PlayPrestigeEffect();
            TestGame.Run(3);

            Assert.Equal(0, save.Resources["Money"]);
            Assert.Equal(0, save.Resources["Science"]);
            Assert.Equal(score, save.MaxPrestigeScore);
            // Starting from RocketMoney05, the slot restarts with only the 02 money and science
            // destinations unlocked.
            Assert.Equal(new[] { "RocketMoney02", "RocketScience02" }, save.Slots[0].UnlockedDestinations);
            Assert.All(save.Slots.SelectMany(x => x.Components), x => Assert.Equal(0, x.Tier));
            Assert.All(save.Slots.SelectMany(x => x.Components), x => Assert.Equal(1, x.Level));
            // After the reset, the current multiplier equals the new multiplier offered before it.
            Assert.Equal(newMultiplier, (double)TestGame.Show("PrestigeContext.CurrentMultiplier"));
            Assert.False((bool)TestGame.Show("PrestigeContext.CanPrestige"));
            Assert.False(TestGame.Root.PrestigeDisplayed);
        }

        [Fact]
        public void PrestigeUnlocksPastItsGoalAndRestartsFarFromTheFarthestDestination()
        {
            TestGame.Start();
            var save = TestGame.Game.SaveData;
            save.Slots[0].UnlockedDestinations.Add("RocketMoney10");
            TestGame.Run(1);
            // RocketMoney10 alone does not unlock prestige.
            Assert.False((bool)TestGame.Show("PrestigeContext.IsUnlocked"));

            save.Slots[0].UnlockedDestinations.Add("RocketMoney11");
            save.MaxRocketMoneyDestination = "RocketMoney11";
            TestGame.Run(1);
            // RocketMoney11, unlocked and set as the farthest destination, unlocks it.
            Assert.True((bool)TestGame.Show("PrestigeContext.IsUnlocked"));
            // Calling Prestige directly resets at once, without the effect, and RocketMoney11
            // leads to a restart at the 03 destinations.
            TestGame.Game.Prestige();

            Assert.Equal(new[] { "RocketMoney03", "RocketScience03" }, save.Slots[0].UnlockedDestinations);
        }

        [Fact]
        public void JoinedEventEarnsEventCurrencyAndClaimPaysReachedRewards()
        {
            StartWithRunningEvent();
            var save = TestGame.Game.SaveData;
            var data = TestGame.Data;
            TestGame.Tap("ToggleEventInformationDisplay", "false");
            TestGame.Tap("EventInformation.JoinEvent");
            // Sixty seconds after joining, the event adds a fourth slot and earns event currency.
            TestGame.Run(60, 0.5f);
            Assert.Equal(4, save.Slots.Count);
            Assert.True(save.Resources["EventCurrency"] > 0);
            Assert.True(TestGame.Root.JoinedEvent);

            // The goal transaction is executed as reaching it would, with the consume flag and
            // amount 1.
            data.ExecuteTransaction("Event1Goal02", false, true, 1);
            TestGame.Run(1);
            var premium = data.GetItemAmount("Premium");
            TestGame.Tap("EventInformation.ClaimReward");
            // Claiming pays only the reached rewards: 20 premium and one LootTokenEvent1, but no
            // InstantEvolve. It also brings the slots back to three, with the last one marked as a
            // generic event slot.
            TestGame.Run(2);

            Assert.Equal(premium + 20, data.GetItemAmount("Premium"));
            Assert.Equal(1, data.GetItemAmount("LootTokenEvent1"));
            Assert.Equal(0, data.GetItemAmount("InstantEvolve"));
            Assert.Equal(3, save.Slots.Count);
            Assert.True(TestGame.Root.AllSlots.Last().GenericEventSlot);
        }

        [Fact]
        public void AfterTheEventEndsJoinAddsNothingAndClaimTimeShows()
        {
            StartWithRunningEvent();
            // Consuming the Event1 promo ends the event, so joining afterwards must not add a
            // slot, and the time text switches to the claim deadline.
            TestGame.Data.ConsumePromo("Event1");
            TestGame.Run(2);
            TestGame.Tap("ToggleEventInformationDisplay", "false");
            TestGame.Tap("EventInformation.JoinEvent");
            TestGame.Run(1);

            Assert.Equal(3, TestGame.Game.SaveData.Slots.Count);
            Assert.StartsWith("Claim until", TestGame.Root.EventInformation.TimeLeft);
        }

        /// <summary>
        /// Starts a game owning the three core structures and runs it past the start of the
        /// announced event (promo times are minutes of game clock).
        /// </summary>
        private static void StartWithRunningEvent()
        {
            TestGame.Start();
            TestGame.Game.SaveData.Resources["Money"] = 5000;
            // Buying SpaceBaseMoon with the 5000 money just set gives the three core structures.
            TestGame.Game.UnlockNewStructure("SpaceBaseMoon", new CurrencyDefinition("Money", 5000));
            // 3660 s in 60 s frames is 61 minutes of game clock, past the event's start.
            TestGame.Run(3660, 60f);
            Assert.True(TestGame.Game.EventRunning);
        }

        [Fact]
        public void TutorialStepsAdvanceAndFlagsUnlockWithTheGoals()
        {
            TestGame.Start();
            var tutorial = TestGame.Root.TutorialContext;
            Assert.Equal("FTUE_StartRocket", tutorial.CurrentStep);
            // Tapping the selected rocket and flying 12 s completes the first step.
            TestGame.Tap("SelectedStructureContext.OnClicked");
            TestGame.Run(12);
            Assert.Equal("FTUE_UpgradeAcceleration", tutorial.CurrentStep);
            // Upgrading component 1 completes the second step, so the tutorial reaches step 3 with
            // every feature still locked.
            TestGame.Tap("RocketHUD.UpgradeableComponents.1.OnUpgrade");
            TestGame.Run(1);
            Assert.Equal("FTUE_ReachStratosphere", tutorial.CurrentStep);
            Assert.Equal(3, tutorial.CurrentStepNumber);
            Assert.False(tutorial.CharactersUnlocked || tutorial.NavigationUnlocked || tutorial.PremiumUnlocked || tutorial.OffersUnlocked);

            // Reaching 01 and 02 moves the tutorial to the crew step and unlocks characters only.
            ReachDestinations("RocketMoney01", "RocketMoney02");
            Assert.Equal("FTUE_AssignCrew", tutorial.CurrentStep);
            Assert.True(tutorial.CharactersUnlocked);
            Assert.False(tutorial.NavigationUnlocked || tutorial.OffersUnlocked);

            // RocketMoney03 ends the tutorial, so the step becomes null. Navigation, premium and
            // offers unlock, but promos stay locked.
            ReachDestinations("RocketMoney03");
            Assert.Null(tutorial.CurrentStep);
            Assert.True(tutorial.NavigationUnlocked && tutorial.PremiumUnlocked && tutorial.OffersUnlocked);
            Assert.False(tutorial.PromosUnlocked);
        }

        [Fact]
        public void FiveStarRatingPaysTheRewardOnce()
        {
            TestGame.Start();
            Assert.False(TestGame.Root.Rating.RatingAvailable);
            // The rating only becomes available once RocketMoney04 is reached.
            ReachDestinations("RocketMoney04");
            Assert.True(TestGame.Root.Rating.RatingAvailable);
            var premium = TestGame.Data.GetItemAmount("Premium");

            TestGame.Tap("Rating.OnOpenRatingPopup");
            Assert.True(TestGame.Root.BlockForPopup);
            // Five stars lead to the store-rating path. Confirming it pays 20 premium, and the
            // rating is then neither shown nor available again.
            TestGame.Tap("Rating.OnStars", "5");
            TestGame.Tap("Rating.OnConfirmStars");
            Assert.True(TestGame.Root.Rating.ShowStoreRating);
            TestGame.Tap("Rating.OnStoreRating");
            TestGame.Run(2);

            Assert.Equal(premium + 20, TestGame.Data.GetItemAmount("Premium"));
            Assert.False(TestGame.Root.Rating.ShowRatingPopup);
            Assert.False(TestGame.Root.Rating.RatingAvailable);
        }

        [Fact]
        public void FeedbackRatingPaysAndShowsTheBlockingThanksPopup()
        {
            TestGame.Start();
            ReachDestinations("RocketMoney04");
            var premium = TestGame.Data.GetItemAmount("Premium");
            TestGame.Tap("Rating.OnOpenRatingPopup");
            // Three stars lead to the feedback path instead. Sending feedback also pays 20 and
            // opens a generic thanks popup that blocks input.
            TestGame.Tap("Rating.OnStars", "3");
            TestGame.Tap("Rating.OnConfirmStars");
            Assert.True(TestGame.Root.Rating.ShowFeedback);
            TestGame.Tap("Rating.OnFeedback", "2");
            TestGame.Tap("Rating.OnSendFeedback");

            Assert.Equal(premium + 20, TestGame.Data.GetItemAmount("Premium"));
            Assert.True(TestGame.Root.GenericPopupDisplayed);
            Assert.True(TestGame.Root.BlockForPopup);
        }

        [Theory]
        [InlineData(2, true)]
        [InlineData(3, false)]
        public void DeclinedRatingReturnsUntilDeclinedTooOften(int declines, bool availableAgain)
        {
            TestGame.Start();
            ReachDestinations("RocketMoney04");
            // Each decline closes the popup, and after one second the rating may come back. Two
            // declines still allow it, while a third hides it for good.
            for (int i = 0; i < declines; i++)
            {
                TestGame.Tap("Rating.OnOpenRatingPopup");
                TestGame.Tap("Rating.OnDecline");
                TestGame.Run(1);
            }
            Assert.Equal(availableAgain, TestGame.Root.Rating.RatingAvailable);
            Assert.Equal(availableAgain, TestGame.Root.Rating.ShowStars);
        }

        [Fact]
        public void CrossPromoShowsAfterItsGoalAndStaysAwayOnceCancelled()
        {
            TestGame.Start();
            Assert.False(TestGame.Root.CrossPromo.CrossPromoAvailable);
            // The cross promo becomes available at RocketMoney06. Cancelling it hides the popup
            // and keeps it away from then on.
            ReachDestinations("RocketMoney06");
            Assert.True(TestGame.Root.CrossPromo.CrossPromoAvailable);
            TestGame.Tap("CrossPromo.OnOpenPopup");
            Assert.True(TestGame.Root.BlockForPopup);
            TestGame.Tap("CrossPromo.OnCancelPromo");
            TestGame.Run(1);
            Assert.False(TestGame.Root.CrossPromo.ShowCrossPromoPopup);
            Assert.False(TestGame.Root.CrossPromo.CrossPromoAvailable);
        }

        [Fact]
        public void CrossPromoStaysHiddenWithoutItsTrigger()
        {
            TestGame.Start();
            // The private constants dictionary is read through reflection. ShowCrossPromo is
            // removed and, in the finally block, put back, because Constants.Instance is the same
            // object every later test reads.
            var constants = (System.Collections.Generic.Dictionary<string, object>)typeof(Constants)
                .GetField("constDic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Constants.Instance);
            object trigger = constants["ShowCrossPromo"];
            constants.Remove("ShowCrossPromo");
            try
            {
                // Update(0) re-evaluates availability without advancing time.
                TestGame.Root.CrossPromo.Update(0);
                Assert.False(TestGame.Root.CrossPromo.CrossPromoAvailable);
            }
            finally
            {
                constants["ShowCrossPromo"] = trigger;
            }
        }

        [Fact]
        public void OptionsToggleSoundAndMusicAndCloudSaveReportsItsResult()
        {
            TestGame.Start();
            // Sound and music are switched off in both SoundManager and the save, and then sound
            // alone is switched back on.
            TestGame.Tap("Options.ToggleSound");
            TestGame.Tap("Options.ToggleMusic");
            Assert.False(SoundManager.SoundEnabled);
            Assert.False(TestGame.Game.SaveData.SoundEnabled);
            Assert.False(TestGame.Game.SaveData.MusicEnabled);
            TestGame.Tap("Options.ToggleSound");
            Assert.True(SoundManager.SoundEnabled);

            // This cloud save reports a local save done and no cloud save, and once it is over the
            // loading flag is cleared.
            TestGame.Tap("Options.CloudSave");
            TestGame.Run(2);
            Assert.True(TestGame.Root.CloudSaveResultDisplayed);
            Assert.True(TestGame.Root.CloudSaveResult.LocalSaveDone);
            Assert.False(TestGame.Root.CloudSaveResult.CloudSaveDone);
            Assert.False(TestGame.Root.IsLoading);
            // Closing the result window also lifts the popup block.
            TestGame.Tap("CloudSaveResult.CloseWindow");
            Assert.False(TestGame.Root.CloudSaveResultDisplayed);
            Assert.False(TestGame.Root.BlockForPopup);
        }

        [Fact]
        public void HardResetStartsANewGame()
        {
            TestGame.Start();
            TestGame.Tap("SelectedStructureContext.OnClicked");
            TestGame.Run(12);
            Assert.True(TestGame.Game.SaveData.Resources["Money"] > 0);
            TestGame.Tap("OpenHardReset");
            Assert.True(TestGame.Root.HardResetDisplayed);
            TestGame.Tap("HardReset");
            // The hard reset reloads over many frames, so frames run until the loading state is
            // RUNNING again, capped at 20 s of real time.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (TestGame.Main.LoadingState != GameLoadingState.RUNNING && clock.Elapsed.TotalSeconds < 20)
            {
                TestGame.Run(TestGame.FrameTime);
                System.Threading.Thread.Sleep(1);
            }
            TestGame.Run(1);

            Assert.Equal(GameLoadingState.RUNNING, TestGame.Main.LoadingState);
            Assert.Equal(0, TestGame.Game.SaveData.Resources["Money"]);
            // The new game starts with no money and at the first tutorial step.
            Assert.Equal("FTUE_StartRocket", TestGame.Root.TutorialContext.CurrentStep);
            Assert.False(TestGame.Root.HardResetDisplayed);
        }

        [Fact]
        public void PopupsOpenAndCloseAllClosesThem()
        {
            TestGame.Start();
            TestGame.Main.ShowInfoPopup(InfoTypes.CLOUD_SYNC_FAILED, "text");
            Assert.True(TestGame.Root.InfoPopup.ShowInfoPopup);
            TestGame.Tap("InfoPopup.OnClose");
            Assert.False(TestGame.Root.InfoPopup.ShowInfoPopup);

            // The confirmation is filled with the RatingReward transaction, opened by the root's
            // toggle and closed by its own toggle.
            TestGame.Root.FillPurchaseConfirmation(TestGame.Data.GetTransactionDefinition("RatingReward"));
            TestGame.Tap("TogglePurchaseConfirmation");
            TestGame.Tap("PurchaseConfirmation.ToggleDisplay");
            Assert.False(TestGame.Root.PurchaseConfirmationDisplayed);

            TestGame.Root.ShowGenericPopup("Title", "Text");
            Assert.True(TestGame.Root.BlockForPopup);
            // Three popups are stacked, and CloseAllPopups with "false" must close every one and
            // lift the block.
            TestGame.Tap("OpenRollFailPopup");
            TestGame.Main.ShowInfoPopup(InfoTypes.CLOUD_SYNC_FAILED);
            TestGame.Tap("CloseAllPopups", "false");

            Assert.False(TestGame.Root.GenericPopupDisplayed || TestGame.Root.RollFailDisplayed || TestGame.Root.InfoPopup.ShowInfoPopup);
            Assert.False(TestGame.Root.BlockForPopup);
        }

        [Fact]
        public void BackKeyClosesTheTopPopupThenQuitsOnASecondPress()
        {
            TestGame.Start();
            TestGame.Root.ShowGenericPopup("Title", "Text");
            // The first Escape only closes the top popup.
            Input.PressKey(KeyCode.Escape);
            TestGame.Run(TestGame.FrameTime);
            Assert.False(TestGame.Root.BlockForPopup);
            Assert.False(Application.QuitRequested);

            // With no popup open, one Escape does not quit. A second one after a second has passed
            // does.
            Input.PressKey(KeyCode.Escape);
            TestGame.Run(1);
            Input.PressKey(KeyCode.Escape);
            TestGame.Run(TestGame.FrameTime);
            Assert.True(Application.QuitRequested);
        }

        [Fact]
        public void SuspendSchedulesTheLocalNotificationsEachWithATitleAndAText()
        {
            TestGame.Start();
            // Suspending schedules notifications 0 to 4, the first one an hour later, and resuming
            // clears them all.
            TestGame.Root.OnSuspend(true);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, NotificationManager.Scheduled.Select(x => x.Id));
            Assert.Equal(TimeSpan.FromHours(1), NotificationManager.Scheduled[0].Delay);
            Assert.All(NotificationManager.Scheduled, x => Assert.False(string.IsNullOrEmpty(x.Title) || string.IsNullOrEmpty(x.Message)));
            TestGame.Root.OnSuspend(false);
            Assert.Empty(NotificationManager.Scheduled);

            // Past RocketMoney03 the mission and wheel reminders go out instead.
            TestGame.Data.ExecuteTransaction("RocketMoney03", false, true, 1);
            TestGame.Root.OnSuspend(true);
            // After RocketMoney03 more than five notifications are scheduled, each still with a
            // title and a text.
            Assert.True(NotificationManager.Scheduled.Count > 5);
            Assert.All(NotificationManager.Scheduled, x => Assert.False(string.IsNullOrEmpty(x.Title) || string.IsNullOrEmpty(x.Message)));
        }

        /// <summary>
        /// Runs the destinations' transactions as reaching them does, then a frame.
        /// </summary>
        private static void ReachDestinations(params string[] destinations)
        {
            foreach (var destination in destinations)
            {
                // Each destination runs with the consume flag and amount 1, and a single second of
                // frames follows all of them.
                TestGame.Data.ExecuteTransaction(destination, false, true, 1);
            }
            TestGame.Run(1);
        }

        /// <summary>
        /// Plays the prestige effect as the screen does once EffectRunning is set: the effect's
        /// object is enabled, and partway through it resets the model.
        /// </summary>
        private static void PlayPrestigeEffect()
        {
            var effect = new GameObject("PrestigeEffect");
            // The object stays inactive until the Image with its material, the holder bound to the
            // root and the curve are in place. Activating it then starts PrestigeAnimation with
            // everything it reads already set.
            effect.SetActive(false);
            effect.AddComponent<Image>().material = new Material();
            var animation = effect.AddComponent<PrestigeAnimation>();
            animation.Holder = effect.AddComponent<ContextHolder>();
            animation.Holder.Context = TestGame.Root;
            animation.Curve = new AnimationCurve();
            effect.SetActive(true);
        }
    }
}
