/*
 * Plain data holder describing a component: names, type, icon, resource usage, tier price offset
 * and its list of tier definitions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IdleRocket
{
	public class ComponentDefinition
	{
		public string ResourceName;

		public string ComponentType;
		public string Icon;
		public string ComponentName;
		public double ResourceUsage;

		public int TierPriceOffset;

		public List<ComponentTierDefinition> Tiers;
	}
}
