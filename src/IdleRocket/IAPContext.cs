/*
 * One shop offer bound to a transaction. The constructor reads the transaction to fill the icon,
 * the title, the granted resource and amount, and a price text. Premium offers are bought with
 * real money through the platform manager, which also prices them. Other offers spend an in-game
 * resource directly through the data manager. OnClick runs the purchase and opens the
 * confirmation, and UpdatePrice refreshes price and sale values, reading the premium sale flag
 * from the parent box.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class IAPContext : Melnovia.UpdatedContext
	{
		private readonly Property<string> iconProperty = new Property<string>();
		private readonly Property<string> TitleProperty = new Property<string>();
		private readonly Property<string> TextProperty = new Property<string>();
		private readonly Property<string> rlmPriceTextProperty = new Property<string>();
		private readonly BoolProperty isBestDealProperty = new BoolProperty();
		private readonly BoolProperty isPopularProperty = new BoolProperty();
		private readonly Property<string> resourceIconProperty = new Property<string>();
		private readonly DoubleProperty resourceValueProperty = new DoubleProperty();
		private readonly BoolProperty premiumSaleAvailableProperty = new BoolProperty();
		private readonly DoubleProperty saleValueProperty = new DoubleProperty();

		/// <summary>
		/// Transaction id including any suffix; used for the purchase, the pricing and the
		/// confirmation.
		/// </summary>
		private string transactionId;
		private TransactionDefinition transaction;
		private bool isPremium;
		private IAPBoxContext parentContext;

		/// <summary>
		/// isItem titles the offer with the granted resource type; otherwise the title is the id
		/// plus Title. deal and popular set the two badges.
		/// </summary>
		public IAPContext(string transactionId, IAPBoxContext parentContext, bool isItem, string testValue = "",
			bool deal = false, bool popular = false)
		{
			this.parentContext = parentContext;
			// The suffix only changes which transaction is bought and priced. The icon and title
			// below use the unsuffixed id.
			this.transactionId = transactionId + testValue;
			IsBestDeal = deal;
			IsPopular = popular;
			transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId + testValue);
			Icon = Definitions.GetResourceDefinition(transactionId).Icon;
			if (isItem)
				Title = transaction.Result.Type;
			else
				Title = transactionId + "Title";

			// Wraps the granted resource's icon in a sprite tag for rich text; the amount goes
			// separately into ResourceValue.
			ResourceIcon = "<sprite name=\"" + Definitions.GetResourceDefinition(transaction.Result.Type).Icon + "\">";
			ResourceValue = transaction.Result.Amount;
			// Whether an offer is premium is decided by the unsuffixed id containing Premium.
			isPremium = transactionId.Contains("Premium");
			if (isPremium)
			{
				RlmPriceText = MelnoviaMain.Instance.PlatformManager.GetAsRealMoneyString(this.transactionId);
			}
			else
			{
				// Non-premium price text is the cost resource's icon as a sprite tag followed by
				// the cost amount; for example, a cost of 50 shows the icon then 50.
				RlmPriceText = "<sprite name=\"" + Definitions.GetResourceDefinition(transaction.Cost.Type).Icon +
				               "\">" + transaction.Cost.Amount;
			}
		}

		public string Icon
		{
			get { return iconProperty.Value; }
			set { iconProperty.Value = value; }
		}

		public string Title
		{
			get { return TitleProperty.Value; }
			set { TitleProperty.Value = value; }
		}

		public string Text
		{
			get { return TextProperty.Value; }
			set { TextProperty.Value = value; }
		}

		public string RlmPriceText
		{
			get { return rlmPriceTextProperty.Value; }
			set { rlmPriceTextProperty.Value = value; }
		}

		public bool IsBestDeal
		{
			get { return isBestDealProperty.Value; }
			set { isBestDealProperty.Value = value; }
		}

		public bool IsPopular
		{
			get { return isPopularProperty.Value; }
			set { isPopularProperty.Value = value; }
		}

		public string ResourceIcon
		{
			get { return resourceIconProperty.Value; }
			set { resourceIconProperty.Value = value; }
		}

		public double ResourceValue
		{
			get { return resourceValueProperty.Value; }
			set { resourceValueProperty.Value = value; }
		}

		public bool PremiumSaleAvailable
		{
			get { return premiumSaleAvailableProperty.Value; }
			set { premiumSaleAvailableProperty.Value = value; }
		}

		public double SaleValue
		{
			get { return saleValueProperty.Value; }
			set { saleValueProperty.Value = value; }
		}

		public void OnClick()
		{
			// Outside the editor, if the purchase provider is not initialized, only the
			// no-internet popup is shown and nothing is bought.
			if (!MelnoviaMain.Instance.PlatformManager.GetPurchaseProviderInitialized() && !Application.isEditor)
			{
				parentContext.GetGameContext()
					.ShowGenericPopup("No Internet", "NoInternetPopupText", string.Empty);
			}
			else
			{
				parentContext.GetGameContext().IsLoading = true;

				if (isPremium)
				{
					// IsLoading stays on until this callback runs. Either client or server
					// acceptance counts as success and opens the confirmation with the current
					// sale value, while a refusal only clears the loading flag.
					MelnoviaMain.Instance.PlatformManager.Purchase(transactionId,
						(clientAccepted, serverAccepted, message) =>
						{
							parentContext.GetGameContext().IsLoading = false;
							if (clientAccepted || serverAccepted)
							{
								parentContext.GetGameContext().FillPurchaseConfirmation(
									MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId),
									SaleValue);

								parentContext.GetGameContext().TogglePurchaseConfirmation();
							}
						});
				}
				else
				{
					parentContext.GetGameContext().IsLoading = false;
					// Affordable offers run their transaction immediately and confirm with a sale
					// value of 0.
					if (MelnoviaMain.Instance.DataManager.GetItemAmount(transaction.Cost.Type) >=
					    transaction.Cost.Amount)
					{
						MelnoviaMain.Instance.DataManager.ExecuteTransaction(transactionId, true, true, 1);
						parentContext.GetGameContext().FillPurchaseConfirmation(transaction, 0);

						parentContext.GetGameContext().TogglePurchaseConfirmation();
					}
					else
					{
						Debug.Log("Open IAP: "+transaction.Cost.Amount);
						// With too little currency, the parent box switches to Premium offers,
						// passing the full cost rather than the shortfall as the needed amount.
						parentContext.Rebuild("Premium", transaction.Cost.Amount);
					}
				}
			}
		}

		public void UpdatePrice()
		{
			if (isPremium)
			{
				PremiumSaleAvailable = parentContext.PremiumSaleAvailable;
				// AdditionalPremium is read as a percentage: 20 gives 0.2, so an offer of 500
				// shows a sale value of 100.
				double additionalPremium = MelnoviaMain.Instance.DataManager.GetItemAmount("AdditionalPremium") / 100.0;
				SaleValue = ResourceValue * additionalPremium;
				RlmPriceText = MelnoviaMain.Instance.PlatformManager.GetAsRealMoneyString(transactionId);
			}
			else
			{
				RlmPriceText = "<sprite name=\"" + Definitions.GetResourceDefinition(transaction.Cost.Type).Icon +
				               "\">" + transaction.Cost.Amount;
			}
		}

		public override void Update(float elapsed)
		{
		}
	}
}
