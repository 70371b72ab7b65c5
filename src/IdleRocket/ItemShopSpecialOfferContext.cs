/*
 * Presents one promo offer identified by a transaction id. The constructor lists each non-Premium
 * result as an item and adds Premium results to AdditionalStardust. It also computes a value
 * multiplier against either the stardust price or the cheapest real-money pack. Buy pays through
 * the platform store or in stardust, then consumes the promo, rebuilds the shop inventory and
 * assigns a run of Feedback values that ends with null. This class declares its own Items and
 * Title, which hide the base ones that the base constructor's Refill fills.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
	public class ItemShopSpecialOfferContext : ItemShopOneColumnPageContext {
		private readonly Property<Collection<ItemShopItemContext>> itemsProperty =
			new Property<Collection<ItemShopItemContext>>();

		private readonly Property<double> valueMultiplierProperty = new Property<double>();

		private readonly BoolProperty isRLMProperty = new BoolProperty();

		private readonly Property<string> rlmPriceProperty = new Property<string>();

		private readonly DoubleProperty stardustPriceProperty = new DoubleProperty();

		private readonly Property<string> timeLeftProperty = new Property<string>();

		private readonly DoubleProperty additionalStardustProperty = new DoubleProperty();

		private readonly Property<string> titleProperty = new Property<string>();

		// FEEDBACK
		private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();

		private TransactionDefinition transaction;

		private string transactionId;

		private double stardustValue;

		/// <summary>
		/// Stardust granted by the baseline PremiumTier1 pack.
		/// </summary>
		private double cheapestRLMPackageValue;

		/// <summary>
		/// Cost amount of the baseline PremiumTier1 pack.
		/// </summary>
		private double cheapestRLMPackage;

		public ItemShopSpecialOfferContext(string type, IdleRocketGame game, ItemShopContext parentContext,
			string transactionId) : base(type, game, parentContext) {
			this.transactionId = transactionId;

			// PremiumTier1 is the baseline for valuing real-money offers; it is fetched before the
			// offer itself.
			TransactionDefinition cheapestTransaction =
				MelnoviaMain.Instance.DataManager.GetTransactionDefinition("PremiumTier1");
			cheapestRLMPackageValue = cheapestTransaction.Result.Amount;
			cheapestRLMPackage = cheapestTransaction.Cost.Amount;

			transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId);
			// Offers whose cost type is RLM go through the platform store; any other cost type is
			// paid in stardust by Buy.
			IsRLM = transaction.Cost.Type == "RLM";
			// Must follow the IsRLM assignment, since UpdatePrices does nothing unless IsRLM is
			// true.
			UpdatePrices();
			// Reset before the loop, which adds every Premium result to it.
			this.AdditionalStardust = 0;

			if (transaction.Properties.ContainsKey("LocaKey")) {
				this.Title = transaction.Properties["LocaKey"];
			}

			// Set for every offer; the stardust path of Buy compares the player's Premium amount
			// against it.
			this.StardustPrice = transaction.Cost.Amount;
			this.Items = new Collection<ItemShopItemContext>();
			// Premium results count at face value. Other results are valued at their own
			// transaction's cost times the quantity, so 3 of an item costing 50 adds 150.
			foreach (var result in transaction.Results) {
				if (result.Type.Equals("Premium")) {
					this.stardustValue += result.Amount;
					this.AdditionalStardust += result.Amount;
				} else {
					TransactionDefinition itemTransaction =
						MelnoviaMain.Instance.DataManager.GetTransactionDefinition(result.Type);

					this.stardustValue += itemTransaction.Cost.Amount * result.Amount;
					ItemShopItemContext.ItemType itemType = ItemShopItemContext.ItemType.SpecialOffer;
					if (itemTransaction.Tags != null) {
						// Only the first tag decides the type, and unmatched tags keep
						// SpecialOffer; a Pod tag maps to InstantEvolve here.
						switch (itemTransaction.Tags[0]) {
							case "InstantEvolve":
								itemType = ItemShopItemContext.ItemType.InstantEvolve;
								break;
							case "Boost":
								itemType = ItemShopItemContext.ItemType.Boost;
								break;
							case "ResourcePack":
								itemType = ItemShopItemContext.ItemType.ResourcePack;
								break;
							case "TimeWarp":
								itemType = ItemShopItemContext.ItemType.TimeWarp;
								break;
							case "Pod":
								itemType = ItemShopItemContext.ItemType.InstantEvolve;
								break;
							default:
								break;
						}
					}

					// The offer's quantity is passed as the last argument, and the buy flag is
					// true.
					ItemShopItemContext itemContext = new ItemShopItemContext(result.Type, itemType, parentContext.GetGame(),
						true, this, result.Amount);
					this.Items.Add(itemContext);
				}
			}

			if (IsRLM) {
				// Both divisors are negated, so the negations cancel in the ratio. For example, a
				// baseline of 100 stardust for a cost of 2 and an offer worth 1000 for a cost of 4
				// give unit values -50 and -250 and a multiplier of 5.
				double cheapestUnitValue =
					this.cheapestRLMPackageValue / (-1d * this.cheapestRLMPackage);
				double unitValue = this.stardustValue / (-1 * transaction.Cost.Amount);
				this.ValueMultiplier = Math.Round(unitValue / cheapestUnitValue);
			} else {
				// An offer worth 1000 priced at 200 gives 5. Math.Round rounds halves to even, so
				// 2.5 becomes 2. A StardustPrice of 0 gives Infinity, or NaN when stardustValue is
				// also 0, because double division does not throw.
				this.ValueMultiplier = Math.Round(this.stardustValue / this.StardustPrice);
			}

			// Uses the parent's CurrentPromo for the countdown, not this offer's transaction id.
			TimeLeft = LocaHelper.AsTimeString(
				(float) MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(parentContext.CurrentPromo));
		}

		public Collection<ItemShopItemContext> Items {
			get {
				return this.itemsProperty.Value;
			}
			set {
				this.itemsProperty.Value = value;
			}
		}

		public double ValueMultiplier {
			get {
				return this.valueMultiplierProperty.Value;
			}
			set {
				this.valueMultiplierProperty.Value = value;
			}
		}

		public bool IsRLM {
			get {
				return this.isRLMProperty.Value;
			}
			set {
				this.isRLMProperty.Value = value;
			}
		}

		public string RlmPrice {
			get {
				return this.rlmPriceProperty.Value;
			}
			set {
				this.rlmPriceProperty.Value = value;
			}
		}

		public double StardustPrice {
			get {
				return this.stardustPriceProperty.Value;
			}
			set {
				this.stardustPriceProperty.Value = value;
			}
		}

		public string TimeLeft {
			get {
				return this.timeLeftProperty.Value;
			}
			set {
				this.timeLeftProperty.Value = value;
			}
		}

		public double AdditionalStardust {
			get {
				return this.additionalStardustProperty.Value;
			}
			set {
				this.additionalStardustProperty.Value = value;
			}
		}

		public string Title {
			get {
				return this.titleProperty.Value;
			}
			set {
				this.titleProperty.Value = value;
			}
		}
		
		// FEEDBACK
		public ItemShopItemFeedbackContext Feedback {
			get {
				return this.feedbackProperty.Value;
			}
			set {
				this.feedbackProperty.Value = value;
			}
		}

		public string TransactionId {
			get {
				return transactionId;
			}
		}

		/// <summary>
		/// Does not call base.Update, so items are neither ticked nor pruned here; only the
		/// countdown is refreshed.
		/// </summary>
		public override void Update(float elapsed) {
			TimeLeft = LocaHelper.AsTimeString(
				(float) MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(this.shopContext.CurrentPromo));
		}

		/// <summary>
		/// Fetches the platform's price string only for RLM offers; otherwise RlmPrice keeps its
		/// previous value.
		/// </summary>
		public void UpdatePrices() {
			if (this.IsRLM) {
				this.RlmPrice = MelnoviaMain.Instance.PlatformManager
					.GetAsRealMoneyString(this.transactionId);
			}
		}

		public void Buy() {
			if (IsRLM) {
				MelnoviaMain.Instance.PlatformManager.Purchase(
					transactionId,
					(clientAccepted, serverAccepted, message) => {
						// Clears the loading flag for every callback outcome, including failures.
						this.shopContext.GetGameContext().IsLoading = false;
						// Acceptance by either the client or the server counts as success.
						if (clientAccepted || serverAccepted) {
							this.shopContext.GetGameContext().FillPurchaseConfirmation(
								MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId), 0d);
							this.shopContext.GetGameContext().TogglePurchaseConfirmation();

							MelnoviaMain.Instance.DataManager.ConsumePromo(this.transactionId, false);

							this.shopContext.RebuildInventory();

							// Feedback is reassigned in order: first the stardust amount, then one
							// entry per item, and finally null, so the bound value ends cleared.
							Feedback = new ItemShopItemFeedbackContext(
								true,
								Definitions.GetResourceDefinition("Premium").Icon,
								AdditionalStardust.ToString(),
								ItemFeedbackTarget.Premium,
								true,
								AdditionalStardust);
							
							for (int i = 0; i < Items.Count; i++) {
								Feedback = new ItemShopItemFeedbackContext(
									false,
									Items[i].Icon,
									string.Empty,
									ItemFeedbackTarget.ShopInventory);
							}
							Feedback = null;
						}
					});
			} else {
				// The player's Premium amount must cover StardustPrice before the transaction
				// runs.
				if (MelnoviaMain.Instance.DataManager.GetItemAmount("Premium") >= StardustPrice) {
					MelnoviaMain.Instance.DataManager.ExecuteTransaction(transactionId, true, true);
					MelnoviaMain.Instance.DataManager.ConsumePromo(this.transactionId, false);
					this.shopContext.RebuildInventory();
					for (int i = 0; i < Items.Count; i++) {
						Feedback = new ItemShopItemFeedbackContext(
							false,
							Items[i].Icon,
							string.Empty,
							ItemFeedbackTarget.ShopInventory);
					}
					Feedback = null;
				} else {
					// Opens the IAP shop with the price truncated to int as the requested amount.
					this.shopContext.GetGameContext().ToggleIapShop("Premium", (int) StardustPrice);
				}
			}
		}
	}
}
