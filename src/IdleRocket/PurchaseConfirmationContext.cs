/*
 * Builds the text for a purchase confirmation popup from a transaction definition. When the popup
 * is dismissed, it emits a feedback item with the premium icon and asks the parent to toggle the
 * popup.
 */
namespace IdleRocket
{
    using Melnovia;
    using Lean;
    using Slash.Unity.DataBind.Core.Data;
    public class PurchaseConfirmationContext : UpdatedContext
    {
        private IdleRocketGameContext parentContext;
        private readonly Property<string> purchaseProperty = new Property<string>();
        private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();

        public PurchaseConfirmationContext(TransactionDefinition def, IdleRocketGameContext parentContext, double bonusValue = 0)
        {
            this.parentContext = parentContext;
            if (def.Result != null)
            {
                // A transaction with a result shows a sprite rich-text tag with the resource's
                // icon, followed by the amount plus the bonus. For example, 100 with a bonus of 20
                // gives 120 after the tag.
                Purchase = string.Format("<sprite name=\"{0}\">{1}", Definitions.GetResourceDefinition(def.Result.Type).Icon, (def.Result.Amount + bonusValue));
            }
            else
            {
                // Without a result, the text is the translation of the LocaKey property when one
                // is present, otherwise of the transaction id.
                Purchase = LeanLocalization.GetTranslationText(def.Properties != null && def.Properties.ContainsKey("LocaKey") ? def.Properties["LocaKey"] : def.TransactionId, true);
            }
        }

        public string Purchase
        {
            get
            {
                return purchaseProperty.Value;
            }
            set
            {
                purchaseProperty.Value = value;
            }
        }

        public ItemShopItemFeedbackContext Feedback
        {
            get
            {
                return feedbackProperty.Value;
            }
            set
            {
                feedbackProperty.Value = value;
            }
        }

        public void ToggleDisplay()
        {
            // Assigning a fresh feedback context and then null changes the bound value twice,
            // leaving Feedback empty once the method returns.
            Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition("Premium").Icon, Purchase, ItemFeedbackTarget.Premium, false, 0);
            Feedback = null;
            parentContext.TogglePurchaseConfirmation();
        }

        /// <summary>
        /// Nothing changes per frame; all the text is fixed at construction.
        /// </summary>
        public override void Update(float elapsed)
        {

        }
    }
}
