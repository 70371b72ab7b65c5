/*
 * Backs the shop confirmation popup. The constructor copies the transaction's cost, the buy or use
 * mode and the text into bound properties. Confirm then takes one of three paths: it buys with
 * premium, opens a box page's container, or runs the owned item's transaction. It then rebuilds
 * the shop inventory and hides the popup. Cancel only hides the popup, through the same shop
 * context.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// The shop's confirmation popup for buying an item with premium, or for using or opening an
    /// owned one.
    /// </summary>
    public class ItemShopConfirmation : UpdatedContext
    {
        private readonly Property<ItemShopItemContext> itemProperty = new Property<ItemShopItemContext>();
        private readonly DoubleProperty priceProperty = new DoubleProperty();
        private readonly Property<string> descriptionProperty = new Property<string>();
        private readonly BoolProperty isBuyProperty = new BoolProperty();

        /// <summary>
        /// Supplies the TransactionId that Confirm runs and the Cost that both the shown price and
        /// the premium check use.
        /// </summary>
        private TransactionDefinition definition;
        private ItemShopContext shopContext;
        private ItemShopOneColumnPageContext page;

        public ItemShopConfirmation(TransactionDefinition definition, ItemShopContext shopContext, ItemShopItemContext item, ItemShopOneColumnPageContext page,
                                    IdleRocketGame game, bool unused, bool isBuy, string description)
        {
            this.definition = definition;
            this.shopContext = shopContext;
            this.page = page;
            Item = item;
            // The cost amount is shown for the use and open paths too, not only when buying.
            Price = definition.Cost.Amount;
            IsBuy = isBuy;
            Description = description;
        }

        public ItemShopItemContext Item
        {
            get { return this.itemProperty.Value; }
            set { this.itemProperty.Value = value; }
        }

        public double Price
        {
            get { return this.priceProperty.Value; }
            set { this.priceProperty.Value = value; }
        }

        public string Description
        {
            get { return this.descriptionProperty.Value; }
            set { this.descriptionProperty.Value = value; }
        }

        public bool IsBuy
        {
            get { return this.isBuyProperty.Value; }
            set { this.isBuyProperty.Value = value; }
        }

        /// <summary>
        /// Too little premium opens the premium store with the shortfall instead of buying. An owned
        /// InstantEvolve stays owned: it is spent where a tier lock is ended.
        /// </summary>
        public void Confirm()
        {
            if (IsBuy)
            {
                // Worked case: a cost of 50 with 30 premium owned fails the check below, so the
                // premium store is asked for 50 - 30 = 20.
                int premium = MelnoviaMain.Instance.DataManager.GetItemAmount("Premium");
                if (premium >= definition.Cost.Amount)
                {
                    // The buy path passes true as the second flag; the use path below passes
                    // false.
                    MelnoviaMain.Instance.DataManager.ExecuteTransaction(definition.TransactionId, true, true);
                }
                else
                {
                    shopContext.DisplayIapShop("Premium", definition.Cost.Amount - premium);
                }
            }
            else if (page is BoxContext)
            {
                ((BoxContext)page).OpenContainer();
            }
            else if (Item.Type != ItemShopItemContext.ItemType.InstantEvolve)
            {
                MelnoviaMain.Instance.DataManager.ExecuteTransaction(definition.TransactionId, false, true);
            }
            // Runs after every branch, including the shortfall branch that bought nothing, so the
            // inventory is rebuilt and the popup closed whenever Confirm is called.
            shopContext.RebuildInventory();
            shopContext.HideConfirmation();
        }

        public void Cancel()
        {
            shopContext.HideConfirmation();
        }

        public override void Update(float elapsed)
        {
        }
    }
}
