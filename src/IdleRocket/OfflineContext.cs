/*
 * Backs the offline earnings popup. Each Update copies the game's current offline progress, when
 * there is one, into bound money, science, event currency and a formatted elapsed time. OnSimple
 * hands the progress back through RemoveOfflineProgress and asks the parent context to close the
 * popup. Because Update writes only for non-null progress, the popup keeps the last values it
 * showed once the progress is removed.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// The offline progress popup: what the structures earned while the game was away.
    /// </summary>
    public class OfflineContext : UpdatedContext
    {
        private readonly DoubleProperty earnedMoneyProperty = new DoubleProperty();
        private readonly DoubleProperty earnedScienceProperty = new DoubleProperty();
        private readonly DoubleProperty earnedEventCurrencyProperty = new DoubleProperty();
        private readonly Property<string> offlineTimeProperty = new Property<string>();

        private IdleRocketGame game;
        private IdleRocketGameContext parentContext;

        public OfflineContext(IdleRocketGame game, IdleRocketGameContext parentContext)
        {
            this.game = game;
            this.parentContext = parentContext;
        }

        public double EarnedMoney
        {
            get { return this.earnedMoneyProperty.Value; }
            set { this.earnedMoneyProperty.Value = value; }
        }

        public double EarnedScience
        {
            get { return this.earnedScienceProperty.Value; }
            set { this.earnedScienceProperty.Value = value; }
        }

        public double EarnedEventCurrency
        {
            get { return this.earnedEventCurrencyProperty.Value; }
            set { this.earnedEventCurrencyProperty.Value = value; }
        }

        public string OfflineTime
        {
            get { return this.offlineTimeProperty.Value; }
            set { this.offlineTimeProperty.Value = value; }
        }

        public override void Update(float elapsed)
        {
            // Read every frame rather than once, so the shown values follow the progress object
            // while the popup is open.
            var progress = game.CurrentOfflineProgress;
            if (progress != null)
            {
                EarnedMoney = progress.EarnedMoney;
                EarnedScience = progress.EarnedScience;
                EarnedEventCurrency = progress.EarnedEventCurrency;
                OfflineTime = LocaHelper.AsTimeString(progress.ElapsedSeconds, true);
            }
        }

        /// <summary>
        /// Claims the earnings once and closes the popup.
        /// </summary>
        public void OnSimple()
        {
            // Progress is removed before the popup closes, so later Updates find null and change
            // nothing.
            game.RemoveOfflineProgress(false);
            parentContext.CloseOfflinePopup();
        }
    }
}
