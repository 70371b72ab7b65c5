/*
 * Drives two stacked map bands. clearArea shows the best height reached as a share of the current
 * destination's distance. flashingArea shows the gap between that height and the range predicted
 * for upgraded resources. UpgradeFlash recomputes the range from a private copy of the structure's
 * resources and flashes the band up or down. Update resizes both bands and re-arms UpgradeFlash,
 * which recalculates at most once between two Update calls.
 */
using System.Collections.Generic;

using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class FlashUpgradeMapContext : Melnovia.UpdatedContext
	{
		/// <summary>
		/// Pixel height of the whole map, never set in this class. Both bands scale by it, so at 0
		/// both are 0 high.
		/// </summary>
		public double MapUiHeight;
		public Structure Model;
		private FlashUpgradeAreaContext flashingArea;
		private FlashUpgradeAreaContext clearArea;
		private readonly Property<Collection<FlashUpgradeAreaContext>> areasProperty = new Property<Collection<FlashUpgradeAreaContext>>();
		private MapContext parentContext;
		/// <summary>
		/// Largest range seen so far, taken from UpgradeFlash or from the reached height; starts at
		/// 0.
		/// </summary>
		private double range;
		private Dictionary<string, StructureResource> resources;
		private bool recentlyFlashed;

		public FlashUpgradeMapContext(MapContext parentContext, Structure model)
		{
			this.parentContext = parentContext;
			Model = model;
			Areas = new Collection<FlashUpgradeAreaContext>();

			flashingArea = new FlashUpgradeAreaContext("UI-GradientToClear");
			Areas.Add(flashingArea);
			clearArea = new FlashUpgradeAreaContext(string.Empty);
			Areas.Add(clearArea);
			// Copy of the model's resources, so the upgraded values UpgradeFlash writes go into
			// this dictionary and not the model's.
			resources = new Dictionary<string, StructureResource>(model.StructureResources);
		}

		public Collection<FlashUpgradeAreaContext> Areas
		{
			get { return areasProperty.Value; }
			set { areasProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
			double currentMaxHeight = Model.Slot.MaxHeightReached;
			// For example, a reached height of 200, a distance of 1000 and a MapUiHeight of 500
			// give clearArea a height of 100.
			clearArea.Height = (currentMaxHeight / Model.CurrentDestinationDefinition.Distance) * MapUiHeight;
			if (range < currentMaxHeight)
			{
				range = currentMaxHeight;
			}

			// Update lifts range to the reached height first, so this gap is not negative for a
			// positive distance. A range of 300 in the example gives 50, and a tiny gap such as 1
			// pixel is raised to 10 so it stays visible.
			flashingArea.Height = ((range - currentMaxHeight) / Model.CurrentDestinationDefinition.Distance) * MapUiHeight;
			if (flashingArea.Height < 10 && flashingArea.Height > 0)
			{
				flashingArea.Height = 10;
			}

			if (flashingArea.Height < 0)
			{
				flashingArea.Height = -1 * flashingArea.Height;
				clearArea.Height -= flashingArea.Height;
			}

			if (flashingArea.Height > MapUiHeight)
			{
				flashingArea.Height = MapUiHeight;
			}

			// Trims the flash band so both bands fit: clear 450 and flash 100 on a 500 map leave
			// flash at 50.
			if (flashingArea.Height + clearArea.Height > MapUiHeight)
			{
				flashingArea.Height -= ((flashingArea.Height + clearArea.Height) - MapUiHeight);
			}

			if (recentlyFlashed)
			{
				recentlyFlashed = false;
			}
		}

		public void UpgradeFlash()
		{
			string description = string.Empty;
			// Each key must already be in the copy made at construction, because the old entry
			// supplies usage and capped percent. Both value slots get the upgraded attribute times
			// the crew influence.
			foreach (string resourceId in Model.StructureResources.Keys)
			{
				var attributeMod = (Model.GetUpgradedAttribute(resourceId) * Model.GetCrewInfluenceForResource(resourceId));
				resources[resourceId] = new StructureResource(attributeMod, attributeMod, resources[resourceId].Usage,
					resources[resourceId].CappedPercent);
			}

			double oldRange = range;
			// While recentlyFlashed is set, range is left alone and no flash fires. An unchanged
			// range fires neither flash.
			if (!recentlyFlashed)
			{
				range = Model.CalculateRange(ref description, null, Model.GetCurrentStateDefinitions(), resources);
				if (oldRange < range)
				{
					flashingArea.OnUpgrade();
				}
				else if (oldRange > range)
				{
					flashingArea.OnDowngrade();
				}
			}

			recentlyFlashed = true;
		}
	}
}
