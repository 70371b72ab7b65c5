/*
 * Builds the data-bound view model for one shop item entry. The constructor loads the item's
 * transaction definition and either a resource or a character definition, then fills title, icon,
 * price, owned amount, promo text, wheel text and the reward line. Each public property wraps a
 * Property field, so setting it updates bound views. Update re-reads the owned amount unless a
 * fixed amount was given, and rebuilds the reward line from the game's current production rates,
 * so the text tracks progress. OnClick and OnTooltip pass the player's actions to the parent
 * page's shop context.
 */
using Melnovia;
using Lean;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket {
	public class ItemShopItemContext : UpdatedContext {
		/// <summary>
		/// Selects the branch used for promo text, reward text and click handling; BuildWheelText
		/// ignores this and derives its own type from transaction tags.
		/// </summary>
		public enum ItemType {
			Boost,
			ResourcePack,
			TimeWarp,
			Pod,
			InstantEvolve,
			SpecialOffer
		};
		
		private readonly Property<string> titleProperty = new Property<string>();

		private readonly DoubleProperty priceProperty = new DoubleProperty();

		private readonly Property<string> IconProperty = new Property<string>();

		private readonly Property<string> characterBackgroundProperty = new Property<string>();

		private readonly DoubleProperty amountProperty = new DoubleProperty();

		private readonly Property<string> resultProperty = new Property<string>();

		private readonly BoolProperty isBuyProperty = new BoolProperty();

		private readonly Property<Vector3> positionProperty = new Property<Vector3>();

		private readonly Property<string> promoTitleProperty = new Property<string>();
		
		private readonly Property<string> wheelTitleProperty = new Property<string>();

		private readonly BoolProperty tooltipDisplayedProperty = new BoolProperty();

		private readonly Property<string> transactionIdProperty = new Property<string>();

		private readonly BoolProperty isActiveProperty = new BoolProperty();

		/// <summary>
		/// Set once in the constructor and read by BuildPromoText, OnClick and Update.
		/// </summary>
		public ItemType Type;

		public string transactionId;

		/// <summary>
		/// Reached on click and tooltip actions to get the shop context; for Pod items it must also
		/// be a BoxContext.
		/// </summary>
		private ItemShopOneColumnPageContext parentContext;

		/// <summary>
		/// Cached for fillResult and BuildPromoText, which read its Result, Results and Cost.
		/// </summary>
		private TransactionDefinition transaction;

		/// <summary>
		/// True only when the caller passed a nonzero amount; Update then keeps that fixed Amount
		/// instead of re-reading the inventory count.
		/// </summary>
		private bool amountSet;

		private IdleRocketGame game;

		/// <summary>
		/// An amount of 0 means show the live inventory count from DataManager rather than a fixed
		/// number.
		/// </summary>
		public ItemShopItemContext(string transactionId, ItemType type, IdleRocketGame game, bool isBuy,
			ItemShopOneColumnPageContext parentContext, int amount = 0) {
			this.Type = type;
			this.game = game;

			this.transactionId = transactionId;
			this.parentContext = parentContext;
			this.IsBuy = isBuy;

			transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId);

			this.TransactionId = transactionId;
			ResourceDefinition resource = Definitions.GetResourceDefinition(transactionId);

			// TimeWarp titles show the warp duration formatted from the first result's amount;
			// resource items use the resource title; any other id is treated as a character, whose
			// raw id becomes the title.
			if (type == ItemType.TimeWarp) {
				this.Title = LocaHelper.AsTimeString((float) transaction.Results[0].Amount);
			} else if (resource != null) {
				this.Title = resource.Title;
			} else {
				CharacterDefinition character = Definitions.GetCharacterDefinition(transactionId);
				this.Title = transactionId;
				this.Icon = character.Icon;
				this.CharacterBackground = character.Background;
				// Forcing 0 makes amountSet false, so character entries always show the live
				// inventory count.
				amount = 0;
			}

			if (type.Equals(ItemType.InstantEvolve)) {
				this.Result = Definitions.GetResourceDefinition(transactionId).Description;
			} else if (type.Equals(ItemType.InstantEvolve)) {
				if (transaction.Result.Amount == 1) {
					this.Result = "InstantEvolveTier1GetText";
				} else {
					this.Result = "InstantEvolveTier2GetText";
				}
			}

			this.Price = transaction.Cost.Amount;
			amountSet = amount != 0;
			// Example: amount 5 gives Amount 5 permanently; amount 0 gives the current
			// GetItemAmount value, refreshed on every Update.
			this.Amount = amountSet ? amount : MelnoviaMain.Instance.DataManager.GetItemAmount(transactionId);

			// Keeps an icon already taken from a character; otherwise uses the resource icon, so
			// this path needs resource to be non-null.
			this.Icon = this.Icon ?? resource.Icon;

			// Both texts read Title, and the wheel text also reads Amount and Icon, so they must
			// run after those are assigned.
			this.BuildPromoText();
			this.BuildWheelText();

			fillResult(type);
		}

        public string Title {
            get {
                return this.titleProperty.Value;
            }
            set {
                this.titleProperty.Value = value;
            }
        }

        public double Price {
            get {
                return this.priceProperty.Value;
            }
            set {
                this.priceProperty.Value = value;
            }
        }

        public string Icon {
            get {
                return this.IconProperty.Value;
            }
            set {
                this.IconProperty.Value = value;
            }
        }

        public string CharacterBackground {
            get {
                return this.characterBackgroundProperty.Value;
            }
            set {
                this.characterBackgroundProperty.Value = value;
            }
        }

		public double Amount {
			get {
				return this.amountProperty.Value;
			}
			set {
				this.amountProperty.Value = value;
			}
		}
		
		public string Result {
			get {
				return this.resultProperty.Value;
			}
			set {
				this.resultProperty.Value = value;
			}
		}
		
		public bool IsBuy {
			get {
				return this.isBuyProperty.Value;
			}
			set {
				this.isBuyProperty.Value = value;
			}
		}
		
		public Vector3 Position {
			get {
				return this.positionProperty.Value;
			}
			set {
				this.positionProperty.Value = value;
			}
		}

		public string PromoTitle {
			get {
				return this.promoTitleProperty.Value;
			}
			set {
				this.promoTitleProperty.Value = value;
			}
		}
		
		public string WheelTitle {
			get {
				return this.wheelTitleProperty.Value;
			}
			set {
				this.wheelTitleProperty.Value = value;
			}
		}

		public bool TooltipDisplayed {
			get {
				return this.tooltipDisplayedProperty.Value;
			}
			set {
				this.tooltipDisplayedProperty.Value = value;
			}
		}

        public string TransactionId {
            get {
                return this.transactionIdProperty.Value;
            }
            set {
                this.transactionIdProperty.Value = value;
            }
        }

        public bool IsActive {
            get {
                return this.isActiveProperty.Value;
            }
            set {
                this.isActiveProperty.Value = value;
            }
        }

		/// <summary>
		/// Outside TimeWarp and Boost, Title is used directly as a localization key. TimeWarp
		/// inserts its time-string Title into the translated TIMEWARP_TITLE format. Boost prepends
		/// the duration from the single result amount to the translated title.
		/// </summary>
		public void BuildPromoText() {
			switch (this.Type) {
				case ItemType.ResourcePack:
				case ItemType.Pod:
				case ItemType.InstantEvolve:
				case ItemType.SpecialOffer:
					this.PromoTitle = LeanLocalization.GetTranslationText(this.Title);
					break;
				case ItemType.TimeWarp:
					this.PromoTitle = string.Format(LeanLocalization.GetTranslationText("TIMEWARP_TITLE"), this.Title); 
					break;
				case ItemType.Boost:
					this.PromoTitle = LocaHelper.AsTimeString((float) transaction.Result.Amount) + " " +
					                  LeanLocalization.GetTranslationText(Title);
					break;
				default:
					Debug.LogError("Item not found " + this.Type);
					break;
			}
		}
		
		/// <summary>
		/// Reloads the transaction and chooses the layout from its first tag rather than from Type;
		/// with no tags it falls to the default, which shows the icon sprite, the amount and the
		/// translated title. A Pod tag uses the InstantEvolve layout. Example: Amount 3 with a
		/// Boost tag gives "3x " + duration + " " + translated title.
		/// </summary>
		public void BuildWheelText() {
			TransactionDefinition transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.transactionId);

			ItemType type = ItemType.SpecialOffer;
			if (transaction.Tags != null) {
				switch (transaction.Tags[0]) {
					case "InstantEvolve":
						type = ItemType.InstantEvolve;
						break;
					case "Boost":
						type = ItemType.Boost;
						break;
					case "ResourcePack":
						type = ItemType.ResourcePack;
						break;
					case "TimeWarp":
						type = ItemType.TimeWarp;
						// Replaces Title with the duration string so the TIMEWARP_TITLE format
						// below receives a time instead of the id.
						Title = LocaHelper.AsTimeString((float) transaction.Results[0].Amount);
						break;
					case "Pod":
						type = ItemType.InstantEvolve;
						break;
					default:
						break;
				}
			}

			switch (type) {
				case ItemType.ResourcePack:
				case ItemType.Pod:
				case ItemType.InstantEvolve:
					this.WheelTitle = Amount + "x " + LeanLocalization.GetTranslationText(this.Title);
					break;
				case ItemType.TimeWarp:
					this.WheelTitle = Amount + "x " + string.Format(LeanLocalization.GetTranslationText("TIMEWARP_TITLE"), this.Title); 
					break;
				case ItemType.Boost:
					this.WheelTitle = Amount + "x " + LocaHelper.AsTimeString((float) transaction.Result.Amount) + " " +
					                  LeanLocalization.GetTranslationText(Title);
					break;
				default:
					this.WheelTitle = "<sprite name=\"" + Icon + "\">" + Amount + " " +
					                  LeanLocalization.GetTranslationText(Title);
					break;
			}
		}

		/// <summary>
		/// Pod items open their container and refresh the inventory boxes at once. Every other type
		/// builds an ItemShopConfirmation from a freshly loaded transaction and shows it, so the
		/// purchase waits for confirmation.
		/// </summary>
		public void OnClick() {
			if (this.Type == ItemType.Pod) {
				((BoxContext) this.parentContext).OpenContainer();
				this.parentContext.GetShopContext().FillInventoryBoxes();
			} else {
				parentContext.GetShopContext().Confirmation = new ItemShopConfirmation(
					MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.transactionId),
					parentContext.GetShopContext(), this, this.parentContext, game, false, this.IsBuy, string.Empty);
				parentContext.GetShopContext().ShowConfirmation();
			}
		}
		
		/// <summary>
		/// Flips the local flag and asks the game context to toggle its tooltip for this item; both
		/// flip together on each call.
		/// </summary>
		public void OnTooltip() {
			TooltipDisplayed = !TooltipDisplayed;

			this.parentContext.GetShopContext().GetGameContext().ToggleItemTooltip(this);
		}

		/// <summary>
		/// elapsed is not used; each call reloads state from DataManager and the game's rates.
		/// </summary>
		public override void Update(float elapsed) {
			if (!amountSet) {
				this.Amount = MelnoviaMain.Instance.DataManager.GetItemAmount(transactionId);
			}

			if (this.Type.Equals(ItemType.TimeWarp)) {
				// Reassigns the duration title on every update, in the same form the constructor
				// used.
				this.Title = LocaHelper.AsTimeString((float) transaction.Results[0].Amount);
			}

			fillResult(this.Type);
		}

		/// <summary>
		/// Clears Result and rebuilds it. TimeWarp multiplies each result amount by the matching
		/// total per-second rate: MoneyTimewarp 3600 with TotalMoneyPerSecond 5 gives 18000 money.
		/// ResourcePack multiplies its single result amount by the max rate instead. Boost shows
		/// only the duration, and InstantEvolve picks the tier-one text when the amount is 1 and
		/// tier two otherwise.
		/// </summary>
		private void fillResult(ItemType type) {
			double money = 0;
			double sciene = 0;
			double eventCurrency = 0;
			this.Result = string.Empty;
			if (type == ItemType.TimeWarp) {
				foreach (TransactionDefinition.TransactionResult result in this.transaction.Results) {
					if (result.Type.Equals("MoneyTimewarp")) {
						money = result.Amount * game.TotalMoneyPerSecond;
					} else if (result.Type.Equals("ScienceTimewarp")) {
						sciene = result.Amount * game.TotalSciencePerSecond;
					} else if (result.Type.Equals("EventCurrencyTimewarp")) {
						eventCurrency = result.Amount * game.TotalEventCurrencyPerSecond;
					}
				}
			} else if (type == ItemType.ResourcePack) {
				if (transaction.Result.Type.Equals("MoneyConversionEffect")) {
					money = transaction.Result.Amount * game.MaxMoneyPerSecond;
				} else if (transaction.Result.Type.Equals("ScienceConversionEffect")) {
					sciene = transaction.Result.Amount * game.MaxSciencePerSecond;
				} else if (transaction.Result.Type.Equals("EventCurrencyConversionEffect")) {
					// Event-currency packs show a warning and return early when no event runs, so
					// no value lines are appended.
					if (game.EventRunning) {
						eventCurrency = transaction.Result.Amount * game.MaxEventCurrencyPerSecond;	
					}
					else {
						Result = LeanLocalization.GetTranslationText("NoEventWarning");
						return;
					}
				}
			} else if (type == ItemType.Boost) {
				// Event boosts without a running event get the same early warning; every other
				// boost shows its duration as the whole result.
				if (transaction.Result.Type.Equals("EventCurrencyBoostEffect") && game.EventRunning == false) {
					Result = LeanLocalization.GetTranslationText("NoEventWarning");
					return;
				} else {
					Result = LocaHelper.AsTimeString((float) transaction.Result.Amount);
				}
			} else if (type == ItemType.InstantEvolve && transaction.Result != null) {
				if (transaction.Result.Amount == 1) {
					this.Result = LeanLocalization.GetTranslationText("InstantEvolveTier1GetText");
				} else {
					this.Result = LeanLocalization.GetTranslationText("InstantEvolveTier2GetText");
				}
			}

			// Each positive value appends its resource sprite and an exponential number formatted
			// using the remote ExponentSystem setting; values of zero or below are left out.
			if (money > 0) {
				this.Result += "<sprite name=\"" + Definitions.GetResourceDefinition("Money").Icon + "\">" +
				               LocaHelper.AsExponentialString(money, false,
					               (LocaHelper.ExponentSystem) Constants.Instance.GetRemoteLong(
						               "ExponentSystem", false, true), false, 2, 1, true, false);
			}
			// A line break is added only when both money and science lines are present, so there
			// is never a leading or trailing break.
			if (money > 0 && sciene > 0) {
				this.Result += "<br>";
			}
			if (sciene > 0) {
				this.Result += "<sprite name=\"" + Definitions.GetResourceDefinition("Science").Icon + "\">" +
				               LocaHelper.AsExponentialString(sciene, false,
					               (LocaHelper.ExponentSystem) Constants.Instance.GetRemoteLong(
						               "ExponentSystem", false, true), false, 2, 1, true, false);
			}
			// Event currency gets a break before it only if a money or science line was already
			// written.
			if (money > 0 || sciene > 0) {
				if (eventCurrency > 0) {
					this.Result += "<br>";
				}
			}

			if (eventCurrency > 0) {
				this.Result += "<sprite name=\"" + Definitions.GetResourceDefinition("EventCurrency").Icon + "\">" +
				               LocaHelper.AsExponentialString(eventCurrency, false,
					               (LocaHelper.ExponentSystem) Constants.Instance.GetRemoteLong(
						               "ExponentSystem", false, true), false, 2, 1, true, false);
			}
		}
	}
}
