/*
 * Builds a one-column item list for a page chosen by a type string. Refill clears Items and picks
 * a fill method, which sets Title and fetches transaction definitions by tag. Shop variants add
 * every definition except event-only ones while no event promo runs. Inventory variants add only
 * definitions the player owns. Update first ticks each item, then removes items that have a zero
 * Amount and an IsBuy of false.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket {
	public class ItemShopOneColumnPageContext : ItemShopPageContext {
		/// <summary>
		/// Page key matched in Refill; an unrecognised key leaves Items empty and Title unset.
		/// </summary>
		private string type;

		private readonly Property<Collection<ItemShopItemContext>> itemsProperty = new Property<Collection<ItemShopItemContext>>();

		private readonly Property<string> titleProperty = new Property<string>();
		
		public ItemShopOneColumnPageContext(string type, IdleRocketGame game, ItemShopContext parentContext) : base(parentContext, game) {
			this.type = type;
			// Items must exist before Refill, which calls Clear and Add on it; a null collection
			// would throw.
			this.Items = new Collection<ItemShopItemContext>();
			Refill();
		}
		
		public Collection<ItemShopItemContext> Items {
			get {
				return this.itemsProperty.Value;
			}
			set {
				this.itemsProperty.Value = value;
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

		private void fillInstantEvolve() {
			this.Title = "Instant Evolves";
			fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("InstantEvolve"),
				ItemShopItemContext.ItemType.InstantEvolve);
		}

		private void fillInstantEvolveInventory() {
			this.Title = "Instant Evolves";
			// Queries the ItemInstantEvolve tag, unlike the shop variant's InstantEvolve tag,
			// while keeping the same item type.
			fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("ItemInstantEvolve"),
				ItemShopItemContext.ItemType.InstantEvolve);
		}

		private void fillTimewarps() {
			this.Title = "Time Warps";
			fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("TimeWarp"),
				ItemShopItemContext.ItemType.TimeWarp);
		}
		
		private void fillTimewarpsInventory() {
			this.Title = "Time Warps";
			fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("TimeWarp"),
				ItemShopItemContext.ItemType.TimeWarp);
		}

		private void fillPods() {
			this.Title = "Pods";
			this.fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("Pod"),
				ItemShopItemContext.ItemType.Pod);
		}

		private void fillPodsInventory() {
			this.Title = "Pods";
			this.fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("Pod"),
				ItemShopItemContext.ItemType.Pod);
		}

		private void fillBoosts() {
			this.Title = "Boosts";
			this.fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("Boost"),
				ItemShopItemContext.ItemType.Boost);
		}
		
		private void fillBoostsInventory() {
			this.Title = "Boosts";
			fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("Boost"),
				ItemShopItemContext.ItemType.Boost);
		}
		
		private void fillResoucePacks() {
			this.Title = "Resource Packs";
			fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("ResourcePack"),
				ItemShopItemContext.ItemType.ResourcePack);
		}
		
		private void fillResoucePacksInventory() {
			this.Title = "Resource Packs";
			
			fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("ResourcePack"),
				ItemShopItemContext.ItemType.ResourcePack);
		}

		/// <summary>
		/// Looks up the owned amount by transaction id and adds only definitions with a positive
		/// count. The fourth constructor argument is false here and true in fillShopList.
		/// </summary>
		private void fillInventoryList(TransactionDefinition[] transactionDefinitions,
			ItemShopItemContext.ItemType type) {
			for (int i = 0; i < transactionDefinitions.Length; i++) {
				int amount = MelnoviaMain.Instance.DataManager.GetItemAmount(transactionDefinitions[i].TransactionId);

				if (amount > 0) {
					Items.Add(new ItemShopItemContext(transactionDefinitions[i].TransactionId, type, game, false, this));
				}
			}
		}

		/// <summary>
		/// True only when Result exists and its Type is one of the two event currency effects; a
		/// null Result counts as not event-only.
		/// </summary>
		private bool isEventOnlyItem(TransactionDefinition def) {
			return def.Result != null && (def.Result.Type.Equals("EventCurrencyBoostEffect") || def.Result.Type.Equals("EventCurrencyConversionEffect"));
		}
		private void fillShopList(TransactionDefinition[] transactionDefinitions, ItemShopItemContext.ItemType type) {
			for (int i = 0; i < transactionDefinitions.Length; i++) {
				TransactionDefinition def = transactionDefinitions[i];
				bool isEventOnly = isEventOnlyItem(def);
				// The promo check does not depend on def, so every definition in one call gets the
				// same answer.
				bool isEventPromo = !String.IsNullOrEmpty(shopContext.CurrentEventPromo);
				// Event-only items are skipped unless an event promo is active; every other
				// definition is always listed.
				if (isEventOnly && !isEventPromo) continue; 
				Items.Add(new ItemShopItemContext(def.TransactionId, type, game, true, this));
			}
		}

		/// <summary>
		/// Switches the parent shop to its Top page.
		/// </summary>
		public void OpenShop() {
			shopContext.DisplayShop("Top");
		}
		
		/// <summary>
		/// Ticks all items before pruning, so the removal pass runs only after every item has been
		/// updated.
		/// </summary>
		public override void Update(float elapsed) {
			int count = Items.Count;
			for (int i = 0; i < count; i++) {
				Items[i].Update(elapsed);
			}
			// A removal shifts later items down one index, so i and count both drop to revisit the
			// same slot. For example, with three items where the first is removed, i returns to 0,
			// count becomes 2, and the former second item is checked next.
			for (int i = 0; i < count; i++) {
				if (Items[i].Amount == 0 && Items[i].IsBuy == false) {
					Items.Remove(Items[i]);
					i--;
					count--;
				}
			}
		}

		/// <summary>
		/// Each call clears first, so repeated calls rebuild the list rather than duplicate
		/// entries; keys are compared exactly with ==.
		/// </summary>
		public void Refill() {
			Items.Clear();
			if (type == "timewarp") {
				fillTimewarps();
			} else if (type == "instantEvolve") {
				fillInstantEvolve();
			} else if (type == "pods") {
				fillPods();
			} else if (type == "boosts") {
				fillBoosts();
			} else if (type == "resourcePack") {
				fillResoucePacks();
			} else if (type == "instantEvolveInventory") {
				fillInstantEvolveInventory();
			} else if (type == "timewarpInventory") {
				fillTimewarpsInventory();
			} else if (type == "podsInventory") {
				fillPodsInventory();
			} else if (type == "boostsInventory") {
				fillBoostsInventory();
			} else if (type == "resourcePackInventory") {
				fillResoucePacksInventory();
			}
		}
	}
}
