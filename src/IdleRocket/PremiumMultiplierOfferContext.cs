/*
 * Drives a shop page that sells one-step raises of the PremiumMultiplier item, capped at
 * MAX_MULTIPLIER. refreshInformation reads the held amount and picks the matching transaction and
 * price; it runs at construction and after each successful Buy. Buy either spends premium currency
 * through that transaction or opens the IAP shop for the shortfall. Update refreshes the promo
 * countdown each frame.
 */
namespace IdleRocket {
    using Melnovia;
    using Lean;
    using Slash.Unity.DataBind.Core.Data;

    public class PremiumMultiplierOfferContext : ItemShopOneColumnPageContext {
        /// <summary>
        /// Transaction chosen by refreshInformation for the next step; it keeps its last value once
        /// the cap is reached.
        /// </summary>
        private string transactionId;

        /// <summary>
        /// Once the held amount reaches 10, the offer shows ToMultiplier 0.
        /// </summary>
        private const int MAX_MULTIPLIER = 10;

        private readonly Property<double> fromMultiplierProperty = new Property<double>();
        private readonly Property<double> toMultiplierProperty = new Property<double>();
        private readonly Property<string> timeLeftProperty = new Property<string>();
        private readonly Property<double> priceProperty = new Property<double>();

        public PremiumMultiplierOfferContext(string type, IdleRocketGame game, ItemShopContext parentContext) : base(type, game, parentContext) {
            refreshInformation();
        }

        public double FromMultiplier
        {
            get
            {
                return fromMultiplierProperty.Value;
            }

            set
            {
                fromMultiplierProperty.Value = value;
            }
        }

        public double ToMultiplier
        {
            get
            {
                return toMultiplierProperty.Value;
            }

            set
            {
                toMultiplierProperty.Value = value;
            }
        }

        public string TimeLeft
        {
            get
            {
                return timeLeftProperty.Value;
            }

            set
            {
                timeLeftProperty.Value = value;
            }
        }

        public double Price
        {
            get
            {
                return priceProperty.Value;
            }

            set
            {
                priceProperty.Value = value;
            }
        }

        public string TransactionId { get { return transactionId; }  }

        public override void Update(float elapsed) {
            // Remaining time of the current income promo, formatted by LocaHelper.
            TimeLeft = LocaHelper.AsTimeString(MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsIncomePromo")), true, false);
        }

        public void Buy() {
            // transactionId is only set while below the cap, so at the cap the offer is refused.
            if (MelnoviaMain.Instance.DataManager.GetItemAmount("PremiumMultiplier", 0) >= MAX_MULTIPLIER) {
                return;
            }
            // The cost is read from the same definition that supplied Price.
            if (MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0) >= MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId).Cost.Amount) {
                MelnoviaMain.Instance.DataManager.ExecuteTransaction(transactionId, true, true, 1);
                // Refreshing after a purchase moves the offer on, for example from 4→5 to 5→6 with
                // the next step's price.
                refreshInformation();
            } else
            {
                // Shortfall in premium currency: a cost of 50 with 30 held gives 20.
                int missingPremium = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId).Cost.Amount 
                    - MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0);
                
                DisplayIapShop("Premium", missingPremium);
            }
        }
        
        private void refreshInformation()
        {
            FromMultiplier = MelnoviaMain.Instance.DataManager.GetItemAmount("PremiumMultiplier", 0);

            if (FromMultiplier < MAX_MULTIPLIER) {

                ToMultiplier = FromMultiplier + 1;

                // The id is built from the held amount. Holdings 0 through 9 give
                // MultiplierIncrease00 through MultiplierIncrease09, since a whole double prints
                // without decimals.
                TransactionDefinition def = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("MultiplierIncrease0" + FromMultiplier);
                transactionId = "MultiplierIncrease0" + FromMultiplier;
                Price = def.Cost.Amount;
            } else {
                // At the cap, Price and transactionId keep their previous values.
                ToMultiplier = 0;
            }
        }
    }
}
