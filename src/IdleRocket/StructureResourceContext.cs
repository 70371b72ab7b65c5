/*
 * A ResourceContext that mirrors one entry of a Structure's StructureResources, looked up by Name,
 * and adds a bindable maximum.
 */
using Melnovia;
using UnityEngine;

using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class StructureResourceContext : ResourceContext
	{

		private Structure structure;

		private readonly DoubleProperty maxProperty = new DoubleProperty();
		private readonly BoolProperty maxIsDisplayedProperty = new BoolProperty();

		/// <summary>
		/// The base call passes the hidden sentinels, then icon, percent and max are forced
		/// visible; AmountIsDisplayed stays false because this Update does not rerun the base
		/// derivation.
		/// </summary>
		public StructureResourceContext(Structure structure, string icon, string resourceName, double max) : base(icon, resourceName, Mathf.NegativeInfinity, -1, null)
		{
			this.structure = structure;

			Icon = icon;
			Max = max;

			IconIsDisplayed = true;
			PercentIsDisplayed = true;
			MaxIsDisplayed = true;
		}

		public double Max
		{
			get { return this.maxProperty.Value; }
			set { this.maxProperty.Value = value; }
		}

		public bool MaxIsDisplayed
		{
			get { return this.maxIsDisplayedProperty.Value; }
			set { this.maxIsDisplayedProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
			// Name must be a key in StructureResources or the lookup fails on every update.
			Percent = structure.StructureResources[Name].Percent;
			Amount = structure.StructureResources[Name].Current;
		}
	}
}
