/*
 * Runs the in-game rating prompt. It decides when the prompt is offered, leads the player from
 * stars to either a store rating or written feedback, and pays a stardust reward. State lives in
 * data-manager counters for the reward, due and declined transactions, and setupFromTransactions
 * re-reads them after construction, each decline and each reward. Update either counts down the
 * delay after a store rating before paying out or, while the reward is unclaimed, checks whether
 * the prompt may be offered.
 */
namespace IdleRocket {
    using Melnovia;
    using Lean;
    using Slash.Unity.DataBind.Core.Data;
    using System.Collections.Generic;
    using UnityEngine;

    public class RatingContext : UpdatedContext {
        private const string ratingRewardTransaction = "RatingReward";
        private const string ratingDueTransaction = "RatingDue";
        private const string ratingDeclinedTransaction = "RatingDeclined";
        /// <summary>
        /// With a decline count of 0 or 1 the prompt stays, at 2 the never option also shows, and
        /// at 3 or more rewardNotConsumed is cleared so the prompt stops.
        /// </summary>
        private const int maxDeclines = 2;
        /// <summary>
        /// Seconds between opening the store page and paying the reward, counted down in Update.
        /// </summary>
        private const float timeToReward = 1f;

        private IdleRocketGame game;
        private IdleRocketGameContext parentContext;
        /// <summary>
        /// True while the reward counter is positive and the decline limit has not been passed.
        /// Update only looks for a chance to offer the rating while it holds.
        /// </summary>
        private bool rewardNotConsumed;
        private float ratingDoneTimer;

        private readonly BoolProperty ratingAvailableProperty = new BoolProperty();
        private readonly BoolProperty showRatingPopupProperty = new BoolProperty();
        private readonly DoubleProperty stardustRewardProperty = new DoubleProperty();
        private readonly BoolProperty showStarsProperty = new BoolProperty();
        private readonly BoolProperty showStoreRatingProperty = new BoolProperty();
        private readonly BoolProperty showFeedbackProperty = new BoolProperty();
        private readonly BoolProperty showNeverOptionProperty = new BoolProperty();
        private readonly IntProperty starsProperty = new IntProperty(0);
        private readonly IntProperty feedbackProperty = new IntProperty(0);

        public RatingContext(IdleRocketGame game, IdleRocketGameContext parentContext) {
            this.game = game;
            this.parentContext = parentContext;

            TransactionDefinition t = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(ratingRewardTransaction);
            // Reward size shown to the player, taken from the reward transaction's result.
            StardustReward = t.Result.Amount;
            setupFromTransactions();
        }

        public bool RatingAvailable {
            get {
                return ratingAvailableProperty.Value;
            }

            set {
                ratingAvailableProperty.Value = value;
            }
        }

        public bool ShowRatingPopup {
            get {
                return showRatingPopupProperty.Value;
            }

            set {
                showRatingPopupProperty.Value = value;
            }
        }

        public double StardustReward {
            get {
                return stardustRewardProperty.Value;
            }

            set {
                stardustRewardProperty.Value = value;
            }
        }

        public bool ShowStars {
            get {
                return showStarsProperty.Value;
            }

            set {
                showStarsProperty.Value = value;
            }
        }

        public bool ShowStoreRating {
            get {
                return showStoreRatingProperty.Value;
            }

            set {
                showStoreRatingProperty.Value = value;
            }
        }

        public bool ShowFeedback {
            get {
                return showFeedbackProperty.Value;
            }

            set {
                showFeedbackProperty.Value = value;
            }
        }

        public bool ShowNeverOption {
            get {
                return showNeverOptionProperty.Value;
            }

            set {
                showNeverOptionProperty.Value = value;
            }
        }

        public int Stars {
            get {
                return starsProperty.Value;
            }

            set {
                starsProperty.Value = value;
            }
        }

        public int Feedback {
            get {
                return feedbackProperty.Value;
            }

            set {
                feedbackProperty.Value = value;
            }
        }

        public override void Update(float elapsed) {
            // While the store-rating delay runs, the availability check is skipped. With 1 second
            // and 0.4-second frames the timer goes 0.6, 0.2, then -0.2, which is clamped to 0 and
            // pays the reward.
            if (ratingDoneTimer > 0) {
                ratingDoneTimer -= elapsed;

                if (ratingDoneTimer <= 0) {
                    ratingDoneTimer = 0;
                    giveReward();
                }
            } else if (rewardNotConsumed) {
                // Once the rating is offered, availability is not re-checked here; a decline
                // clears it, as does rewardNotConsumed turning false.
                if (!RatingAvailable) {
                    // A missing remote value becomes an empty string, so the lookup always gets a
                    // non-null key.
                    string unlockTransaction = Constants.Instance.GetRemoteString("RatingUnlockTransaction", true, false) ?? string.Empty;
                    bool transactionNotUnlocked = false;
                    // Only a transaction listed in AvailableTransactions can pass; if it is
                    // absent, the flag stays false and the rating is not offered.
                    if (MelnoviaMain.Instance.DataManager.CurrentData.AvailableTransactions.ContainsKey(unlockTransaction)) {
                        transactionNotUnlocked = MelnoviaMain.Instance.DataManager.GetItemAmount(unlockTransaction, 0) <= 0;
                    }

                    // Offered only when that transaction's count is zero or less and the RatingDue
                    // counter is positive.
                    RatingAvailable = transactionNotUnlocked && MelnoviaMain.Instance.DataManager.GetItemAmount(ratingDueTransaction, 0) > 0;
                    if (RatingAvailable) {
                        // Tracked each time availability turns from hidden to visible.
                        Tracking.TrackEvent("RatingVisible");
                    }
                }
            } else {
                RatingAvailable = false;
            }
        }

        private void setupFromTransactions() {
            ShowStoreRating = ShowFeedback = false;
            // A positive reward counter means the reward can still be claimed.
            rewardNotConsumed = MelnoviaMain.Instance.DataManager.GetItemAmount(ratingRewardTransaction, 0) > 0;
            if (rewardNotConsumed) {
                int declineNum = MelnoviaMain.Instance.DataManager.GetItemAmount(ratingDeclinedTransaction, 0);
                if (declineNum > maxDeclines) {
                    rewardNotConsumed = false;
                } else {
                    ShowNeverOption = declineNum == maxDeclines;
                }
            }

            // The star picker shows only while the reward is claimable. Update(0) then refreshes
            // availability at once without moving the timer.
            ShowStars = rewardNotConsumed;
            Update(0);
        }

        private void trackRating(string rating) {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["Rating"] = rating;
            Tracking.TrackEvent("Rating", parameters);
            // Hides the star picker once a rating has been sent.
            ShowStars = false;
        }

        #region ScreenMethods

        public void OnOpenRatingPopup() {
            ShowRatingPopup = true;
            parentContext.OpenPopup();
            Tracking.TrackEvent("RatingOpened");
        }

        public void OnStars(string stars) {
            // int.Parse throws on text that is not a whole number, so the bound argument must be
            // digits such as "4".
            Stars = int.Parse(stars);
        }

        public void OnConfirmStars() {
            trackRating(Stars + " Stars");

            // Five stars lead to the store rating step; any other count leads to the feedback
            // form.
            ShowFeedback = Stars != 5;
            ShowStoreRating = Stars == 5;
        }

        public void OnDecline() {
            Tracking.TrackEvent(ratingDeclinedTransaction);
            // Recorded as a transaction so that setupFromTransactions compares the new count with
            // maxDeclines.
            MelnoviaMain.Instance.DataManager.ExecuteTransaction(ratingDeclinedTransaction, true, false, 1);
            closePopup();
            RatingAvailable = false;
            setupFromTransactions();
        }

        #endregion

        private void closePopup() {
            ShowRatingPopup = false;
            parentContext.ClosePopup();
        }

        private void giveReward() {
            // Executes the reward transaction, then re-reads the counters so the prompt reflects
            // the new state.
            MelnoviaMain.Instance.DataManager.ExecuteTransaction(ratingRewardTransaction, false, true, 1);
            closePopup();
            setupFromTransactions();
        }

        #region FeedbackMethods

        public void OnSendFeedback() {
            Tracking.TrackEvent("RatingFeedback");
            Tracking.TrackEvent("RatingFeedback" + Feedback);
            // Written feedback pays at once, while the store route waits timeToReward.
            giveReward();
            parentContext.ShowGenericPopup("SuccessfulPurchase", "FeedbackDetailed", string.Empty);
        }

        public void OnFeedback(string feedback) {
            Feedback = int.Parse(feedback);
        }

        public void OnStoreRating() {
            Tracking.TrackEvent("RatingFiveStars");
            PrivacyHelper.OpenStorePage();
            // The reward then follows after the delay, through Update.
            ratingDoneTimer = timeToReward;
        }

        #endregion
    }
}
