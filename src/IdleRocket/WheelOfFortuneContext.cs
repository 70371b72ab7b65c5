using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// The wheel of fortune: a spin runs the current wheel's transaction and Roll names the won
    /// segment, the index of the rolled entry in the wheel's chances (-1 while none).
    /// </summary>
    public class WheelOfFortuneContext : UpdatedContext
    {
        private readonly IntProperty rollProperty = new IntProperty(-1);
        private readonly Property<TransactionDefinition> transactionProperty = new Property<TransactionDefinition>();
        private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();
        private readonly IntProperty freeSpinsProperty = new IntProperty();

        private IdleRocketGameContext parentContext;

        public WheelOfFortuneContext(IdleRocketGameContext parentContext)
        {
            this.parentContext = parentContext;
            Transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(parentContext.Model.SetCurrentWheel());
        }

        public int Roll
        {
            get { return this.rollProperty.Value; }
            set { this.rollProperty.Value = value; }
        }

        public TransactionDefinition Transaction
        {
            get { return this.transactionProperty.Value; }
            set { this.transactionProperty.Value = value; }
        }

        public ItemShopItemFeedbackContext Feedback
        {
            get { return this.feedbackProperty.Value; }
            set { this.feedbackProperty.Value = value; }
        }

        public int FreeSpins
        {
            get { return this.freeSpinsProperty.Value; }
            set { this.freeSpinsProperty.Value = value; }
        }

        /// <summary>
        /// The spin buys and opens the current wheel; a cost that cannot be paid opens the store of
        /// its currency with the shortfall, a failed roll the roll-fail popup.
        /// </summary>
        public void Spin()
        {
            var dataManager = MelnoviaMain.Instance.DataManager;
            Transaction = dataManager.GetTransactionDefinition(parentContext.Model.SetCurrentWheel());
            int missing = Transaction.Cost.Amount - dataManager.GetItemAmount(Transaction.Cost.Type);
            if (missing > 0)
            {
                parentContext.ToggleIapShop(Transaction.Cost.Type, missing);
                return;
            }

            Roll = -1;
            dataManager.ExecuteTransactionAsync(Transaction.TransactionId, true, true, results =>
            {
                if (results == null || results[0] == null)
                {
                    parentContext.OpenRollFailPopup();
                    return;
                }
                Roll = Transaction.RandomResults[0].Chances.IndexOf((TransactionDefinition.TransactionRandomResultEntry)results[0]);
            });
        }

        public override void Update(float elapsed)
        {
            FreeSpins = MelnoviaMain.Instance.DataManager.GetItemAmount("WheelFreeSpin");
        }
    }
}
