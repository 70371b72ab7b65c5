/*
 * Backs the item shop and inventory screens with bindable state: shop pages, inventory pages, pod
 * boxes, special offers and the flags that show or hide them. The constructor builds every page
 * and the fixed first pod box, then fills the inventory pods and runs CheckForSpecialOffer once.
 * CheckForSpecialOffer compares the live promo and event promo from DataManager with the cached
 * CurrentPromo, CurrentEventPromo and currentEventPod. It clears stale offers or event pods
 * through resetPromos, builds the new offer in setNewPromo, and appends the event pod after
 * AllPodsBuy's first box. Update passes elapsed time to whichever screen is shown and to the
 * active offers, and copies premium sale data into parentContext.IapBox.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using System;
using System.Linq;
using UnityEngine;

namespace IdleRocket
{
	public class ItemShopContext : UpdatedContext
	{
		/// <summary>
		/// Each private Property holds the value behind the public wrapper of the same name, and
		/// that Property object is what the data-bind views observe, so a change is seen only when
		/// it goes through the wrapper or the Property.
		/// </summary>
		private readonly BoolProperty shopDisplayedProperty = new BoolProperty();
		private readonly BoolProperty InventoryDisplayedProperty = new BoolProperty();
		private readonly Property<string> scrollToTargetProperty = new Property<string>();

		/// <summary>
		/// Within this class the two offer contexts are created lazily in setNewPromo and nulled in
		/// resetPromos together with their Available flags, so a true flag here means the matching
		/// offer is non-null when Update dereferences it.
		/// </summary>
		private readonly Property<ItemShopSpecialOfferContext> iapSpecialOfferProperty = new Property<ItemShopSpecialOfferContext>();
		private readonly Property<ItemShopSpecialOfferContext> stardustSpecialOfferProperty = new Property<ItemShopSpecialOfferContext>();
		private readonly Property<PremiumMultiplierOfferContext> multiplierOfferProperty = new Property<PremiumMultiplierOfferContext>();
		private readonly BoolProperty iapOfferAvailableProperty = new BoolProperty();
		private readonly BoolProperty stardustOfferAvailableProperty = new BoolProperty();

		private readonly Property<IAPBoxContext> iapShopProperty = new Property<IAPBoxContext>();

		private readonly Property<ItemShopOneColumnPageContext> instantEvolvePageProperty = new Property<ItemShopOneColumnPageContext>();
		private readonly Property<ItemShopOneColumnPageContext> boostsPageProperty = new Property<ItemShopOneColumnPageContext>();
		private readonly Property<ItemShopOneColumnPageContext> resourcePackPageProperty = new Property<ItemShopOneColumnPageContext>();
		private readonly Property<ItemShopOneColumnPageContext> timeWarpPageProperty = new Property<ItemShopOneColumnPageContext>();
		/// <summary>
		/// Index 0 is the LootToken1 box from the constructor, and at most the current event's pod
		/// follows it; resetPromos trims the list back to a count of 1.
		/// </summary>
		private readonly Property<Collection<BoxContext>> allPodsBuyProperty = new Property<Collection<BoxContext>>();

		private readonly Property<ItemShopOneColumnPageContext> instantEvolveInventoryProperty = new Property<ItemShopOneColumnPageContext>();
		private readonly Property<ItemShopOneColumnPageContext> boostsInventoryProperty = new Property<ItemShopOneColumnPageContext>();
		private readonly Property<ItemShopOneColumnPageContext> resourcePackInventoryProperty = new Property<ItemShopOneColumnPageContext>();
		private readonly Property<ItemShopOneColumnPageContext> timeWarpInventoryProperty = new Property<ItemShopOneColumnPageContext>();
		/// <summary>
		/// Rebuilt by FillInventoryBoxes, whose first entry is always the tutorial box or the
		/// LootToken1 box; Update reads index 0 to detect a newly granted tutorial token.
		/// </summary>
		private readonly Property<Collection<BoxContext>> allPodsOpenProperty = new Property<Collection<BoxContext>>();
		private readonly Property<ItemShopConfirmation> confirmationProperty = new Property<ItemShopConfirmation>();
		private readonly BoolProperty confirmationDisplayedProperty = new BoolProperty();

		private readonly BoolProperty triggerLayoutUpdateProperty = new BoolProperty();

		private readonly BoolProperty premiumSaleAvailableProperty = new BoolProperty();

		private readonly Property<bool> multiplierAvailableProperty = new Property<bool>();


		public ItemShopContext(IdleRocketGameContext parentContext)
		{
			TriggerLayoutUpdate = false;

			this.parentContext = parentContext;

			// Must exist before CheckForSpecialOffer runs, because setNewPromo and resetPromos
			// write its premium-sale fields.
			IapShop = new IAPBoxContext("Premium", 0, parentContext);

			InstantEvolvePage = new ItemShopOneColumnPageContext("instantEvolve", parentContext.Model, this);
			BoostsPage = new ItemShopOneColumnPageContext("boosts", parentContext.Model, this);
			ResourcePackPage = new ItemShopOneColumnPageContext("resourcePack", parentContext.Model, this);
			TimeWarpPage = new ItemShopOneColumnPageContext("timewarp", parentContext.Model, this);

			AllPodsBuy = new Collection<BoxContext>();
			// This entry has to stay first, because removing an event pod deletes everything after
			// index 0.
			AllPodsBuy.Add(new BoxContext("LootToken1", parentContext, this, parentContext.Model, true));

			InstantEvolveInventory = new ItemShopOneColumnPageContext("instantEvolveInventory", parentContext.Model, this);
			BoostsInventory = new ItemShopOneColumnPageContext("boostsInventory", parentContext.Model, this);
			ResourcePackInventory = new ItemShopOneColumnPageContext("resourcePackInventory", parentContext.Model, this);
			TimeWarpInventory = new ItemShopOneColumnPageContext("timewarpInventory", parentContext.Model, this);

			// CurrentEventPromo is still null here, so only event pods the player already holds
			// are added; the live event's pod appears once CheckForSpecialOffer assigns the event.
			FillInventoryBoxes();

			// Runs after the pages and AllPodsBuy are built, since a live promo or event fills them.
			CheckForSpecialOffer();
		}

		//necessary propeties for databider
		public bool ShopDisplayed
		{
			get { return this.shopDisplayedProperty.Value; }
			set { this.shopDisplayedProperty.Value = value; }
		}

		public bool InventoryDisplayed
		{
			get { return this.InventoryDisplayedProperty.Value; }
			set { this.InventoryDisplayedProperty.Value = value; }
		}

		public string ScrollToTarget
		{
			get { return this.scrollToTargetProperty.Value; }
			set { this.scrollToTargetProperty.Value = value; }
		}

		public ItemShopSpecialOfferContext IapSpecialOffer
		{
			get { return this.iapSpecialOfferProperty.Value; }
			set { this.iapSpecialOfferProperty.Value = value; }
		}

		public ItemShopSpecialOfferContext StardustSpecialOffer
		{
			get { return this.stardustSpecialOfferProperty.Value; }
			set { this.stardustSpecialOfferProperty.Value = value; }
		}

		public PremiumMultiplierOfferContext MultiplierOffer
		{
			get { return this.multiplierOfferProperty.Value; }
			set { this.multiplierOfferProperty.Value = value; }
		}

		public bool IapOfferAvailable
		{
			get { return this.iapOfferAvailableProperty.Value; }
			set { this.iapOfferAvailableProperty.Value = value; }
		}

		public bool StardustOfferAvailable
		{
			get { return this.stardustOfferAvailableProperty.Value; }
			set { this.stardustOfferAvailableProperty.Value = value; }
		}

		public IAPBoxContext IapShop
		{
			get { return this.iapShopProperty.Value; }
			set { this.iapShopProperty.Value = value; }
		}

		public ItemShopOneColumnPageContext InstantEvolvePage
		{
			get { return this.instantEvolvePageProperty.Value; }
			set { this.instantEvolvePageProperty.Value = value; }
		}

		public ItemShopOneColumnPageContext BoostsPage
		{
			get { return this.boostsPageProperty.Value; }
			set { this.boostsPageProperty.Value = value; }
		}

		public ItemShopOneColumnPageContext ResourcePackPage
		{
			get { return this.resourcePackPageProperty.Value; }
			set { this.resourcePackPageProperty.Value = value; }
		}

		public ItemShopOneColumnPageContext TimeWarpPage
		{
			get { return this.timeWarpPageProperty.Value; }
			set { this.timeWarpPageProperty.Value = value; }
		}

		public Collection<BoxContext> AllPodsBuy
		{
			get { return this.allPodsBuyProperty.Value; }
			set { this.allPodsBuyProperty.Value = value; }
		}

		public ItemShopOneColumnPageContext InstantEvolveInventory
		{
			get { return this.instantEvolveInventoryProperty.Value; }
			set { this.instantEvolveInventoryProperty.Value = value; }
		}

		public ItemShopOneColumnPageContext BoostsInventory
		{
			get { return this.boostsInventoryProperty.Value; }
			set { this.boostsInventoryProperty.Value = value; }
		}

		public ItemShopOneColumnPageContext ResourcePackInventory
		{
			get { return this.resourcePackInventoryProperty.Value; }
			set { this.resourcePackInventoryProperty.Value = value; }
		}

		public ItemShopOneColumnPageContext TimeWarpInventory
		{
			get { return this.timeWarpInventoryProperty.Value; }
			set { this.timeWarpInventoryProperty.Value = value; }
		}

		public Collection<BoxContext> AllPodsOpen
		{
			get { return this.allPodsOpenProperty.Value; }
			set { this.allPodsOpenProperty.Value = value; }
		}

		public ItemShopConfirmation Confirmation
		{
			get { return this.confirmationProperty.Value; }
			set { this.confirmationProperty.Value = value; }
		}

		public bool ConfirmationDisplayed
		{
			get { return this.confirmationDisplayedProperty.Value; }
			set { this.confirmationDisplayedProperty.Value = value; }
		}

		public bool TriggerLayoutUpdate
		{
			get { return this.triggerLayoutUpdateProperty.Value; }
			set { this.triggerLayoutUpdateProperty.Value = value; }
		}

		public bool PremiumSaleAvailable
		{
			get { return this.premiumSaleAvailableProperty.Value; }
			set { this.premiumSaleAvailableProperty.Value = value; }
		}

		public bool MultiplierAvailable
		{
			get { return this.multiplierAvailableProperty.Value; }
			set { this.multiplierAvailableProperty.Value = value; }
		}

		/// <summary>
		/// Chosen by CheckForSpecialOffer from the first non-null of the SKU, IsPromoEffect and
		/// IsIncomePromo lookups; it is not updated while promos are locked.
		/// </summary>
		public string CurrentPromo { get; private set; }
		public string CurrentEventPromo { get; private set; }

		/// <summary>
		/// Queried from DataManager on every access, with no caching.
		/// </summary>
		private string newEventPromo { get { return MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsEvent"); } }

		private IdleRocketGameContext parentContext;
		/// <summary>
		/// Pod id of the event whose box was appended to AllPodsBuy; comparing against it stops the
		/// same pod from being added on every check.
		/// </summary>
		private string currentEventPod;


		public IdleRocketGame GetGame()
		{
			return parentContext.Model;
		}

		public IdleRocketGameContext GetGameContext()
		{
			return parentContext;
		}

		/// <summary>
		/// The collection is created only once and is cleared afterwards, so bound views keep the
		/// same instance.
		/// </summary>
		public void FillInventoryBoxes()
		{
			if (AllPodsOpen == null)
			{
				AllPodsOpen = new Collection<BoxContext>();
			}
			else
			{
				AllPodsOpen.Clear();
			}

			// The tutorial token replaces LootToken1 instead of sitting beside it, so exactly one
			// of the two is ever the first box.
			if (MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial") > 0)
			{
				AllPodsOpen.Add(new BoxContext("LootTokenTutorial", parentContext, this, parentContext.Model, false));
			}
			else
			{
				AllPodsOpen.Add(new BoxContext("LootToken1", parentContext, this, parentContext.Model, false));
			}

			// For example, with event A (pod P, 0 owned, the live event) and event B (pod Q, 2
			// owned), both P and Q are added. The live event's pod shows even at zero, in the
			// order GetEvents enumerates.
			foreach (var item in Definitions.GetEvents())
			{
				// Events without a pod contribute no box.
				if (item.Value.PodId == null)
					continue;

				if (MelnoviaMain.Instance.DataManager.GetItemAmount(item.Value.PodId) > 0 || item.Key.Equals(CurrentEventPromo))
				{
					AllPodsOpen.Add(new BoxContext(item.Value.PodId, parentContext, this, parentContext.Model, false, true));
				}
			}
		}

		public void DisplayIapShop(string type = "Premium",int amount = 0)
		{
			parentContext.ToggleIapShop(type, amount);
		}

		/// <summary>
		/// Prices are refreshed before the shop becomes visible, and promo tracking fires only
		/// while an IAP offer exists.
		/// </summary>
		public void DisplayShop(string target = "Top")
		{
			IapShop.UpdatePrices();
			if (IapSpecialOffer != null)
			{
				IapSpecialOffer.UpdatePrices();
				Tracking.TrackEvent("PromoShown");
				Tracking.TrackEvent("ViewPromo" + IapSpecialOffer.TransactionId);
			}

			// The two display flags are set as a pair, and Update ticks the shop branch first, so
			// the screens stay exclusive.
			InventoryDisplayed = false;
			ShopDisplayed = true;
			// A null target still produces the "ItemShopOpenedTop" event name.
			target = target ?? "Top";
			Tracking.TrackEvent("ItemShopOpened" + target);
		}

		/// <summary>
		/// Unlike DisplayShop, this refreshes no prices and sends no tracking.
		/// </summary>
		public void DisplayInventory()
		{
			InventoryDisplayed = true;
			ShopDisplayed = false;
		}

		public void ShowConfirmation()
		{
			ConfirmationDisplayed = true;
		}

		public void HideConfirmation()
		{
			ConfirmationDisplayed = false;
		}

		public override void Update(float elapsed)
		{
			// Reading index 0 works because FillInventoryBoxes always adds one first box. Only the
			// switch to the tutorial box is detected here; the switch back happens when
			// FillInventoryBoxes is next called from RebuildInventory or rebuildAfterEventChange.
			if(MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial") > 0 && AllPodsOpen[0].BoxType != "LootTokenTutorial")
			{
				FillInventoryBoxes();
				UnityEngine.Debug.Log("FillToken");
			}

			// Only the visible screen's contexts are ticked; if both flags were true, the
			// inventory would not update.
			if (ShopDisplayed)
			{
				IapShop.Update(elapsed);
				InstantEvolvePage.Update(elapsed);
				BoostsPage.Update(elapsed);
				TimeWarpPage.Update(elapsed);
				ResourcePackPage.Update(elapsed);


				foreach (var item in AllPodsBuy)
				{
					item.Update(elapsed);
				}
			}
			else if (InventoryDisplayed)
			{
				InstantEvolveInventory.Update(elapsed);
				BoostsInventory.Update(elapsed);
				ResourcePackInventory.Update(elapsed);
				TimeWarpInventory.Update(elapsed);

				foreach (var item in AllPodsOpen)
				{
					item.Update(elapsed);
				}
			}

			// Offers are ticked whether or not a screen is shown, so their state keeps advancing
			// in the background.
			if (IapOfferAvailable)
			{
				IapSpecialOffer.Update(elapsed);
			}

			if (StardustOfferAvailable)
			{
				StardustSpecialOffer.Update(elapsed);
			}

			// The countdown string is recomputed on each tick and copied to the parent IapBox, so
			// both places show the same remaining time.
			if (IapShop.PremiumSaleAvailable)
			{
				IapShop.PremiumSaleTimeLeft = LocaHelper.AsTimeString(MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(CurrentPromo));
				parentContext.IapBox.PremiumSaleTimeLeft = IapShop.PremiumSaleTimeLeft;
			}

			if (MultiplierAvailable)
			{
				MultiplierOffer.Update(elapsed);
			}
		}

		/// <summary>
		/// Returns whether the IAP offer, stardust offer or premium sale is available;
		/// MultiplierAvailable is not part of the result.
		/// </summary>
		public bool CheckForSpecialOffer()
		{

			// Until promos are unlocked, nothing is cached or reset, so the first unlocked call
			// sees null for both cached promos.
			if (!parentContext.TutorialContext.PromosUnlocked)
			{
				return false;
			}

			string newPromo = MelnoviaMain.Instance.DataManager.GetCurrentPromo("SKU") ?? MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsPromoEffect") ?? MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsIncomePromo");
			bool promoChanged = false;
			// A reset happens only on a switch between two promos. For example, going from "A" to
			// "B" clears A's offers, so setNewPromo's null checks then build fresh contexts for B
			// instead of reusing A's. A promo ending (newPromo null) is handled further down.
			if (CurrentPromo != null && newPromo != null && CurrentPromo != newPromo)
			{
				promoChanged = true;
				resetPromos(true, false);
			}
			CurrentPromo = newPromo;

			string oldEventPromo = CurrentEventPromo;
			CurrentEventPromo = newEventPromo;
			// The first event seen after null causes no reset; a later change to another event or
			// to none removes the event pods.
			if (oldEventPromo != null && oldEventPromo != CurrentEventPromo)
			{
				resetPromos(false, true);
			}

			if (CurrentPromo != null)
			{
				// Called on every check while a promo is live; the null checks in setNewPromo keep
				// the existing offer contexts instead of rebuilding them.
				setNewPromo();
			}
			else if(!promoChanged)
			{
				// Reached when no promo is live; any offer still marked available belongs to an
				// ended promo and is cleared.
				if (PremiumSaleAvailable || IapOfferAvailable || StardustOfferAvailable || MultiplierAvailable)
				{
					resetPromos(true, false);
				}
			}

			if(CurrentEventPromo != null)
			{
				string newPod = Definitions.GetEvent(CurrentEventPromo).PodId;
				// If the new event has no pod, currentEventPod becomes null and nothing is
				// appended.
				if (currentEventPod != newPod)
				{
					currentEventPod = Definitions.GetEvent(CurrentEventPromo).PodId;
					if (currentEventPod != null)
					{
						AllPodsBuy.Add(new BoxContext(currentEventPod, parentContext, this, parentContext.Model, true));
						// Pages and inventory are refilled so they reflect the newly added event
						// pod.
						rebuildAfterEventChange();
					}
				}
			}

			return IapOfferAvailable || PremiumSaleAvailable || StardustOfferAvailable || IapShop.PremiumSaleAvailable;
		}

		private void setNewPromo()
		{
			// Exactly one offer kind is chosen, tested in order: IsPromoEffect, IsIncomePromo, a
			// cost type of "RLM", then any promo that is not an event or event announcement.
			var newPromoDefinition = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(CurrentPromo);

			if (newPromoDefinition.Properties != null && newPromoDefinition.Properties.ContainsKey("IsPromoEffect"))
			{
				// Without an AdditionalPremium result, an IsPromoEffect promo sets nothing.
				var results = newPromoDefinition.Results.FirstOrDefault(e => e.Type.Equals("AdditionalPremium"));
				if (results != null)
				{
					PremiumSaleAvailable = true;
					IapShop.PremiumSaleAmount = results.Amount.ToString();
					IapShop.PremiumSaleAvailable = true;
					// Falls back to the promo id when no LocaKey is given, then mirrors all three
					// values to the parent IapBox.
					IapShop.PremiumSaleName = newPromoDefinition.Properties.ContainsKey("LocaKey") ? newPromoDefinition.Properties["LocaKey"] : CurrentPromo;
					parentContext.IapBox.PremiumSaleAmount = IapShop.PremiumSaleAmount;
					parentContext.IapBox.PremiumSaleAvailable = IapShop.PremiumSaleAvailable;
					parentContext.IapBox.PremiumSaleName = IapShop.PremiumSaleName;
				}
			}
			else if (newPromoDefinition.Properties.ContainsKey("IsIncomePromo"))
			{
				// Offered only while fewer than 10 multipliers are owned; at 10 or more, the offer
				// is removed on this check.
				if (MelnoviaMain.Instance.DataManager.GetItemAmount("PremiumMultiplier") < 10)
				{
					if (MultiplierOffer == null)
					{
						MultiplierOffer = new PremiumMultiplierOfferContext(newPromoDefinition.Cost.Type, parentContext.Model, this);
					}
					MultiplierAvailable = true;
				}
				else
				{
					MultiplierOffer = null;
					MultiplierAvailable = false;
				}
			}
			else if (newPromoDefinition.Cost.Type.Equals("RLM"))
			{
				if (IapSpecialOffer == null)
					IapSpecialOffer = new ItemShopSpecialOfferContext(newPromoDefinition.Cost.Type, parentContext.Model, this, CurrentPromo);
				IapOfferAvailable = true;
			}
			else if(!newPromoDefinition.Properties.ContainsKey("IsEvent") && !newPromoDefinition.Properties.ContainsKey("IsEventAnnouncement"))
			{
				if (StardustSpecialOffer == null)
					StardustSpecialOffer = new ItemShopSpecialOfferContext(newPromoDefinition.Cost.Type, parentContext.Model, this, CurrentPromo);
				StardustOfferAvailable = true;
			}
		}

		/// <summary>
		/// The two flags act independently, so a promo switch leaves event pods alone and an event
		/// switch leaves offers alone; "PromoDestroyed" is tracked on every call either way.
		/// </summary>
		private void resetPromos(bool offers, bool eventPods)
		{
			if (offers)
			{
				// The offers of the old promo are cleared; an event change alone leaves them in
				// place.
				StardustOfferAvailable = IapOfferAvailable = PremiumSaleAvailable = MultiplierAvailable = parentContext.IapBox.PremiumSaleAvailable = IapShop.PremiumSaleAvailable = false;
				IapSpecialOffer = StardustSpecialOffer = null;
				MultiplierOffer = null;
				parentContext.IapBox.PremiumSaleAmount = IapShop.PremiumSaleAmount = string.Empty;
			}

			if (eventPods)
			{
				// Removes from the end until only the LootToken1 box remains.
				while (AllPodsBuy.Count > 1)
				{
					AllPodsBuy.RemoveAt(AllPodsBuy.Count - 1);
				}
				rebuildAfterEventChange();
				// Clearing this lets the following CheckForSpecialOffer code append the new
				// event's pod.
				currentEventPod = null;
			}

			Tracking.TrackEvent("PromoDestroyed");
		}

		/// <summary>
		/// Only the boosts and resource pack shop pages are refilled, followed by the pod boxes.
		/// </summary>
		private void rebuildAfterEventChange()
		{
			BoostsPage.Refill();
			ResourcePackPage.Refill();
			FillInventoryBoxes();
		}

		/// <summary>
		/// Refills all four inventory pages, then the pod boxes.
		/// </summary>
		public void RebuildInventory()
		{
			InstantEvolveInventory.Refill();
			BoostsInventory.Refill();
			ResourcePackInventory.Refill();
			TimeWarpInventory.Refill();
			FillInventoryBoxes();
		}
	}
}
