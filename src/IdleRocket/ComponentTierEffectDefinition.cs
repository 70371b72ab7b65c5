/*
 * The achievement's value is the mean Tier over one structure's components, and a null structure
 * counts as 0. The integer tier thresholds are widened to doubles for the base class, and no
 * transactions are passed. For example, tiers 1, 2 and 4 average about 2.33.
 */
using System;
using System.Linq;

namespace IdleRocket
{
	/// <summary>
	/// Level n: the average component tier of the structure reaches averageTiers[n - 1].
	/// </summary>
	public class ComponentTierEffectDefinition : LevelAchievementEffectDefinition
	{
		private StructureModel structure;

		public ComponentTierEffectDefinition(StructureModel structure, string title, int effectIndex, int[] averageTiers,
			double[] effectValues, string[] socialAchievementIds, string socialLeaderboardId)
			: base(title, effectIndex, Array.ConvertAll(averageTiers, x => (double)x), effectValues, null, socialAchievementIds, socialLeaderboardId)
		{
			this.structure = structure;
		}

		public StructureModel GetStructure()
		{
			return structure;
		}

		protected override double getValue()
		{
			return structure == null ? 0 : structure.Components.Average(x => x.Tier);
		}
	}
}
