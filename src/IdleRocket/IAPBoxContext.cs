/*
 * Backs the in-app shop box for one currency type. It shows the player's amount of that type, an
 * optional needed amount and a list of IAPContext offers. Only Premium and LootToken1 get offers;
 * any other type leaves the list empty. Rebuild switches the box to another type in place and
 * remembers the previous type so BackToPrior can return to it. Child offers reach the game context
 * through GetGameContext.
 */
using Slash.Unity.DataBind.Core.Data;

using Melnovia;

using UnityEngine;

namespace IdleRocket
{
	public class IAPBoxContext : Melnovia.UpdatedContext {
		private readonly Property<string> resourceIconProperty = new Property<string>();
		private readonly DoubleProperty currentAmountProperty = new DoubleProperty();
		private readonly DoubleProperty neededAmountProperty = new DoubleProperty();
		private readonly BoolProperty isContextProperty = new BoolProperty();
		private readonly Property<string> textProperty = new Property<string>();
		private readonly Property<string> titleProperty = new Property<string>();
		private readonly Property<Collection<IAPContext>> iapsProperty = new Property<Collection<IAPContext>>();
		private readonly BoolProperty backAvailableProperty = new BoolProperty();
		private readonly BoolProperty premiumSaleAvailableProperty = new BoolProperty(false);
		private readonly Property<string> premiumSaleAmountProperty = new Property<string>();
		private readonly Property<string> premiumSaleNameProperty = new Property<string>();
		private readonly Property<string> premiumSaleTimeLeftProperty = new Property<string>();

		/// <summary>
		/// Type currently shown. backType holds the type shown before the last Rebuild and is null
		/// until then.
		/// </summary>
		private string currentType;
		private string backType;
		private IdleRocketGameContext parentContext;

		public IAPBoxContext(string type, double neededCurrency, IdleRocketGameContext parentContext)
		{
			this.parentContext = parentContext;
			currentType = type;
			// Title holds a key built from the type; for example, Premium gives
			// PremiumIapShopTitle.
			Title = type + "IapShopTitle";
			NeededAmount = neededCurrency;
			// A nonzero need marks the box as opened for missing currency, which also sets the
			// context text.
			IsContext = neededCurrency!=0;
			ResourceIcon = Definitions.GetResourceDefinition(type).Icon;
			CurrentAmount = MelnoviaMain.Instance.DataManager.GetItemAmount(type);
			if (IsContext)
				Text = "IapContextText";
			Iaps = new Collection<IAPContext>();
			if (type.Equals("Premium"))
			{
				fillPremium();
			}
			else if (type.Equals("LootToken1"))
			{
				fillLootToken1();
			}
		}

		public string ResourceIcon
		{
			get { return resourceIconProperty.Value; }
			set { resourceIconProperty.Value = value; }
		}

		public double CurrentAmount
		{
			get { return currentAmountProperty.Value; }
			set { currentAmountProperty.Value = value; }
		}

		public double NeededAmount
		{
			get { return neededAmountProperty.Value; }
			set { neededAmountProperty.Value = value; }
		}

		public bool IsContext
		{
			get { return isContextProperty.Value; }
			set { isContextProperty.Value = value; }
		}

		public string Text
		{
			get { return textProperty.Value; }
			set { textProperty.Value = value; }
		}

		public string Title
		{
			get { return titleProperty.Value; }
			set { titleProperty.Value = value; }
		}

		public Collection<IAPContext> Iaps
		{
			get { return iapsProperty.Value; }
			set { iapsProperty.Value = value; }
		}

		public bool BackAvailable
		{
			get { return backAvailableProperty.Value; }
			set { backAvailableProperty.Value = value; }
		}

		public bool PremiumSaleAvailable
		{
			get { return premiumSaleAvailableProperty.Value; }
			set { premiumSaleAvailableProperty.Value = value; }
		}

		public string PremiumSaleAmount
		{
			get { return premiumSaleAmountProperty.Value; }
			set { premiumSaleAmountProperty.Value = value; }
		}

		public string PremiumSaleName
		{
			get { return premiumSaleNameProperty.Value; }
			set { premiumSaleNameProperty.Value = value; }
		}

		public string PremiumSaleTimeLeft
		{
			get { return premiumSaleTimeLeftProperty.Value; }
			set { premiumSaleTimeLeftProperty.Value = value; }
		}

		/// <summary>
		/// Asks every offer to recompute its price text and, for premium offers, the sale value.
		/// </summary>
		public void UpdatePrices()
		{
			foreach (IAPContext iap in Iaps)
			{
				iap.UpdatePrice();
			}
		}

		/// <summary>
		/// Offers use this to show popups and confirmations and to set the loading flag.
		/// </summary>
		public IdleRocketGameContext GetGameContext()
		{
			return parentContext;
		}

		private void fillLootToken1()
		{
			Iaps.Add(new IAPContext("LootToken1Tier1", this, true, string.Empty));
			Iaps.Add(new IAPContext("LootToken1Tier2", this, true, string.Empty));
		}

		private void fillPremium()
		{
			// A non-empty remote value becomes an underscore suffix on each transaction id; for
			// example, B gives PremiumTier1_B. An empty value leaves the ids unchanged.
			string versionSuffix = Constants.Instance.GetRemoteString("StardustVersion", false, true);
			if (!string.IsNullOrEmpty(versionSuffix))
			{
				versionSuffix = "_" + versionSuffix;
			}

			Iaps.Add(new IAPContext("PremiumTier1", this, false, versionSuffix));
			Iaps.Add(new IAPContext("PremiumTier2", this, false, versionSuffix));
			// Tier 3 is flagged popular and tier 6 best deal, through the last two IAPContext
			// arguments.
			Iaps.Add(new IAPContext("PremiumTier3", this, false, versionSuffix, false, true));
			Iaps.Add(new IAPContext("PremiumTier4", this, false, versionSuffix));
			Iaps.Add(new IAPContext("PremiumTier5", this, false, versionSuffix));
			Iaps.Add(new IAPContext("PremiumTier6", this, false, versionSuffix, true, false));
		}

		public void Rebuild(string type, double neededCurrency)
		{
			backType = currentType;
			currentType = type;
			// BackAvailable is true only when the new type differs from the one it replaces.
			BackAvailable = (backType != currentType);
			NeededAmount = neededCurrency;
			Title = type + "IapShopTitle";
			IsContext = neededCurrency != 0;
			ResourceIcon = Definitions.GetResourceDefinition(type).Icon;
			CurrentAmount = MelnoviaMain.Instance.DataManager.GetItemAmount(type);
			// Text is written only when there is a need, so without one it keeps whatever it held
			// before.
			if (IsContext)
				Text = "IapContextText";
			Debug.Log(Text);
			// Clears the existing collection in place rather than assigning a new one, then
			// refills it for the new type.
			Iaps.Clear();
			if (type.Equals("Premium"))
			{
				fillPremium();
			}
			else if (type.Equals("LootToken1"))
			{
				fillLootToken1();
			}
		}

		public void BackToPrior()
		{
			// Rebuilds with no need, so IsContext turns off. Rebuild records the current type as
			// the new back type, so calling this repeatedly swaps between two types, for example
			// Premium and LootToken1.
			Rebuild(backType, 0);
		}

		public override void Update(float elapsed)
		{
		}
	}
}
