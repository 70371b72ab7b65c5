/*
 * Backs the video boost popup. The constructor registers one BoostReward under the "VideoBoost"
 * placement. The open and close handlers toggle the popup flag, paired with the parent's OpenPopup
 * and ClosePopup. Each Update refreshes VideoAvailable from the platform. Watching closes the
 * popup first, then starts the rewarded video, and shows a generic message if the video cannot
 * start.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// The video boost offer: a rewarded video that runs the "VideoBoost" transaction, which grants
    /// a boost effect. Without an ad the offer says no video is available.
    /// </summary>
    public class VideoBoostContext : UpdatedContext
    {
        private const string PLACEMENT = "VideoBoost";

        private readonly BoolProperty showVideoBoostPopupProperty = new BoolProperty();
        private readonly BoolProperty videoAvailableProperty = new BoolProperty();

        private IdleRocketGameContext parentContext;
        /// <summary>
        /// One reward instance is created with the context, registered once, and reused for every
        /// video start.
        /// </summary>
        private BoostReward reward = new BoostReward { RewardId = PLACEMENT, TransactionId = PLACEMENT, Placement = PLACEMENT };

        public VideoBoostContext(IdleRocketGame game, IdleRocketGameContext parentContext)
        {
            this.parentContext = parentContext;
            MelnoviaMain.Instance.DataManager.RegisterVideoReward(reward);
        }

        public bool ShowVideoBoostPopup
        {
            get { return this.showVideoBoostPopupProperty.Value; }
            set { this.showVideoBoostPopupProperty.Value = value; }
        }

        public bool VideoAvailable
        {
            get { return this.videoAvailableProperty.Value; }
            set { this.videoAvailableProperty.Value = value; }
        }

        public void OnOpenPopup()
        {
            ShowVideoBoostPopup = true;
            parentContext.OpenPopup();
        }

        public void OnClosePopup()
        {
            ShowVideoBoostPopup = false;
            parentContext.ClosePopup();
        }

        public void OnWatchVideo()
        {
            // The popup is closed before the video starts, so ClosePopup runs whether or not a
            // video is actually shown.
            OnClosePopup();
            if (!MelnoviaMain.Instance.DataManager.StartRewardedVideo(reward))
            {
                parentContext.ShowGenericPopup("NoVideoTitle", "NoVideoText");
            }
        }

        public override void Update(float elapsed)
        {
            VideoAvailable = MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement(PLACEMENT);
        }

        private class BoostReward : VideoReward
        {
        }
    }
}
