/*
 * Holds one resource's display values as data-bind properties so UI bindings see each change. The
 * constructor and Update derive the four IsDisplayed flags from sentinel defaults: an empty icon
 * or name, negative infinity for the amount and -1 for the percent all mean not shown. Change and
 * Enough are set only from outside, and ChangeIsDisplayed is never derived here.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class ResourceContext : UpdatedContext
	{
		private readonly Property<string> iconProperty = new Property<string>();
		private readonly Property<string> nameProperty = new Property<string>();
		private readonly Property<double> amountProperty = new Property<double>();
		private readonly DoubleProperty percentProperty = new DoubleProperty();
		private readonly DoubleProperty changeProperty = new DoubleProperty();
		private readonly Property<Color> ColorProperty = new Property<Color>();
		/// <summary>
		/// Starts false and changes only when a caller sets Enough.
		/// </summary>
		private readonly BoolProperty enoughProperty = new BoolProperty(false);
		private readonly Property<bool> iconIsDisplayedProperty = new Property<bool>();
		private readonly Property<bool> nameIsDisplayedProperty = new Property<bool>();
		private readonly Property<bool> amountIsDisplayedProperty = new Property<bool>();
		private readonly BoolProperty percentIsDisplayedProperty = new BoolProperty();
		private readonly BoolProperty changeIsDisplayedProperty = new BoolProperty();

		/// <summary>
		/// Defaults are the sentinels, so new ResourceContext("x", amount: 5) shows icon and amount
		/// but hides name and percent; a null icon or name is not equal to string.Empty and so
		/// counts as displayed.
		/// </summary>
		public ResourceContext(string icon = "", string name = "", double amount = Mathf.NegativeInfinity, double percent = -1, Color? color = null)
		{
			Icon = icon;
			Amount = amount;
			Name = name;
			Percent = percent;
			// A missing color becomes Color.clear, which is fully transparent.
			Color = color == null ? Color.clear : color.Value;

			IconIsDisplayed = Icon != string.Empty;
			// Mathf.NegativeInfinity is a float widened to double negative infinity, so this
			// matches the double.NegativeInfinity check in Update.
			AmountIsDisplayed = Amount != Mathf.NegativeInfinity;
			NameIsDisplayed = Name != string.Empty;
			PercentIsDisplayed = Percent != -1;
		}

		/// <summary>
		/// Reports readiness unconditionally; nothing in this class tracks setup.
		/// </summary>
		public override bool Initialized
		{
			get { return true; }
		}

		// Here props

		public string Icon
		{
			get { return this.iconProperty.Value; }
			set { this.iconProperty.Value = value; }
		}

		public string Name
		{
			get { return this.nameProperty.Value; }
			set { this.nameProperty.Value = value; }
		}

		public double Amount
		{
			get { return this.amountProperty.Value; }
			set { this.amountProperty.Value = value; }
		}

		public double Percent
		{
			get { return this.percentProperty.Value; }
			set { this.percentProperty.Value = value; }
		}

		public double Change
		{
			get { return this.changeProperty.Value; }
			set { this.changeProperty.Value = value; }
		}

		public Color Color
		{
			get { return this.ColorProperty.Value; }
			set { this.ColorProperty.Value = value; }
		}

		public bool Enough
		{
			get { return this.enoughProperty.Value; }
			set { this.enoughProperty.Value = value; }
		}

		// Derived

		public bool IconIsDisplayed
		{
			get { return this.iconIsDisplayedProperty.Value; }
			set { this.iconIsDisplayedProperty.Value = value; }
		}

		public bool NameIsDisplayed
		{
			get { return this.nameIsDisplayedProperty.Value; }
			set { this.nameIsDisplayedProperty.Value = value; }
		}

		public bool AmountIsDisplayed
		{
			get { return this.amountIsDisplayedProperty.Value; }
			set { this.amountIsDisplayedProperty.Value = value; }
		}

		public bool PercentIsDisplayed
		{
			get { return this.percentIsDisplayedProperty.Value; }
			set { this.percentIsDisplayedProperty.Value = value; }
		}

		public bool ChangeIsDisplayed
		{
			get { return this.changeIsDisplayedProperty.Value; }
			set { this.changeIsDisplayedProperty.Value = value; }
		}

		// Update
		public override void Update(float elapsed)
		{
			// Here the derived props
			IconIsDisplayed = Icon != string.Empty;
			// Recomputed on every call so a later change to Amount, Icon, Name or Percent flips
			// its flag; Percent is compared exactly, so only -1 hides it.
			AmountIsDisplayed = Amount != double.NegativeInfinity;
			NameIsDisplayed = Name != string.Empty;
			PercentIsDisplayed = Percent != -1;
		}
	}
}
