/*
 * Tracks one flight segment, from a start height to an end height, for the display. The
 * constructor caps the segment at the current destination's distance and scales its length into
 * display units. It also picks the resource with the largest multiplier in that segment. Each
 * Update compares the model's current height with the segment and sets the progress percent and
 * the state flags.
 */
namespace IdleRocket {
	using System.Linq;
	using Slash.Unity.DataBind.Core.Data;
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	using Slash.Unity.DataBind.Core.Utils;
	using Slash.Unity.DataBind.Core.Presentation;
	using System.Collections.Generic;
	using Melnovia;

	public class AreaContext : UpdatedContext {

		private readonly Property<ResourceContext> resourceContextProperty = new Property<ResourceContext>();
		public ResourceContext ResourceContext { get { return this.resourceContextProperty.Value; } set { this.resourceContextProperty.Value = value; } }
		private KeyValuePair<string, double> resource;
		private readonly DoubleProperty localHeightProperty = new DoubleProperty();
		public double LocalHeight { get { return this.localHeightProperty.Value; } set { this.localHeightProperty.Value = value; } }
		private readonly DoubleProperty startProperty = new DoubleProperty();
		public double Start { get { return this.startProperty.Value; } set { this.startProperty.Value = value; } }
		private readonly DoubleProperty endProperty = new DoubleProperty();
		public double End { get { return this.endProperty.Value; } set { this.endProperty.Value = value; } }
		private readonly BoolProperty doneProperty = new BoolProperty();
		public bool Done { get { return this.doneProperty.Value; } set { this.doneProperty.Value = value; } }
		private readonly BoolProperty isActiveProperty = new BoolProperty();
		public bool IsActive { get { return this.isActiveProperty.Value; } set { this.isActiveProperty.Value = value; } }
		private readonly BoolProperty resourceEmptyProperty = new BoolProperty();
		public bool ResourceEmpty { get { return this.resourceEmptyProperty.Value; } set { this.resourceEmptyProperty.Value = value; } }

		public double CurrentHeight;
		private Structure model;

		public AreaContext(FlightStateDefinition flightState, double totalHeight, Structure model) {
			this.Done = false;
			this.model = model;
			this.Start = flightState.StartHeight;
			this.End = flightState.EndHeight;
			// End is capped at the destination distance, so a segment that runs past the
			// destination does not take more than its share of totalHeight.
			if (this.End > this.model.CurrentDestinationDefinition.Distance)
				this.End = this.model.CurrentDestinationDefinition.Distance;
			// This is the segment's fraction of the destination distance, times totalHeight. For
			// example, start 0, end 250, distance 1000 and totalHeight 800 give 200.
			this.LocalHeight = (this.End - this.Start) / this.model.CurrentDestinationDefinition.Distance * totalHeight;
			// Takes the first pair whose value equals the largest multiplier. An empty collection
			// yields the default pair with value 0, so ResourceEmpty gets set.
			this.resource = flightState.ResourceMultipliers.Where(x => x.Value == flightState.ResourceMultipliers.Max(v => v.Value)).FirstOrDefault();
			// Only a multiplier above 1 creates a ResourceContext. Otherwise it stays null, and
			// Update leaves Done and IsActive untouched.
			if (this.resource.Value > 1) {
				var rd = Definitions.GetResourceDefinition(this.resource.Key);
				Color c;
				ColorUtility.TryParseHtmlString(rd.Color, out c);
				this.ResourceContext = new ResourceContext(rd.Icon, this.resource.Key, this.resource.Value, 1, c);
			} else
				this.ResourceEmpty = true;
			// Runs once at construction, so the percent and the flags match the height at that
			// moment.
			this.Update(0);
		}

		public override void Update(float elapsed) {
			this.CurrentHeight = this.model.CurrentHeight;
			if (this.ResourceContext != null) {
				// Both flags are cleared before the checks, so at most one of IsActive and Done
				// ends up true.
				this.Done = this.IsActive = false;
				if (this.CurrentHeight >= this.Start && this.CurrentHeight < this.End) {
					// For example, start 100, end 300 and height 150 give (150 - 100) / 200 =
					// 0.25.
					this.ResourceContext.Percent = (this.CurrentHeight - this.Start) / (this.End - this.Start);
					this.IsActive = true;
				} else if (this.CurrentHeight >= this.End) {
					this.ResourceContext.Percent = 1;
					this.Done = true;
				} else if (this.CurrentHeight < this.Start) {
					this.ResourceContext.Percent = 0;
				}
			}
		}
	}

}
