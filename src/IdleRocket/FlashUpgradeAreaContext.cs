/*
 * Bindable state for one coloured band of the flash-upgrade map: an image, a height set by
 * FlashUpgradeMapContext, and two flash flags. OnUpgrade and OnDowngrade set the colour state and
 * then pulse their flag, so a bound view sees a change to true and back.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class FlashUpgradeAreaContext : Melnovia.UpdatedContext
	{
		private readonly Property<string> imageStringProperty = new Property<string>();
		private readonly DoubleProperty heightProperty = new DoubleProperty();
		private readonly BoolProperty flashUpgradedProperty = new BoolProperty(false);
		private readonly BoolProperty flashDowngradedProperty = new BoolProperty();
		private readonly BoolProperty colorStateProperty = new BoolProperty(false);

		 
		public FlashUpgradeAreaContext(string image)
		{
			ImageString = image;
		}

		public string ImageString
		{
			get { return imageStringProperty.Value; }
			set { imageStringProperty.Value = value; }
		}

		public double Height
		{
			get { return heightProperty.Value; }
			set { heightProperty.Value = value; }
		}

		public bool FlashUpgraded
		{
			get { return flashUpgradedProperty.Value; }
			set { flashUpgradedProperty.Value = value; }
		}

		public bool FlashDowngraded
		{
			get { return flashDowngradedProperty.Value; }
			set { flashDowngradedProperty.Value = value; }
		}

		public bool ColorState
		{
			get { return colorStateProperty.Value; }
			set { colorStateProperty.Value = value; }
		}

		public void OnUpgrade()
		{
			// ColorState false selects the upgrade colour, the opposite of OnDowngrade. The
			// true-then-false pair lets two upgrades in a row each raise a change.
			ColorState = false;
			FlashUpgraded = true;
			FlashUpgraded = false;
		}

		/// <summary>
		/// The downgrade pulses FlashDowngraded and picks the downgrade colour.
		/// </summary>
		public void OnDowngrade()
		{
			ColorState = true;
			FlashDowngraded = true;
			FlashDowngraded = false;
		}


		public override void Update(float elapsed)
		{ }
	}
}
