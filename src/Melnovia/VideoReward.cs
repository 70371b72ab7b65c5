namespace Melnovia
{
    /// <summary>
    /// A reward for a watched video, registered with DataManager.RegisterVideoReward. After a
    /// successful video DataManager also runs TransactionId (if set).
    /// </summary>
    public abstract class VideoReward
    {
        public string RewardId { get; set; }
        public string TransactionId { get; set; }
        public string Placement { get; set; }

        public virtual void OnAfterVideo(bool success)
        {
        }
    }
}
