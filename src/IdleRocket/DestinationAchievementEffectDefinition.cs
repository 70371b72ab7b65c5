/*
 * The level thresholds are 1 up to the number of destinations. The value counts collected rewards
 * in list order and stops at the first uncollected one. For example, with ids A, B and C where A
 * and C are collected, the value is 1, not 2.
 */
using System.Linq;

namespace IdleRocket
{
	/// <summary>
	/// Level n: the rewards of the first n destinations of the list are collected.
	/// </summary>
	public class DestinationAchievementEffectDefinition : LevelAchievementEffectDefinition
	{
		private IdleRocketGame game;
		private string[] destinationIds;

		public DestinationAchievementEffectDefinition(IdleRocketGame game, int effectIndex, string title, string[] destinationIds,
			double[] effectValues, string[] socialAchievementIds, string socialLeaderboardId)
			: base(title, effectIndex, Enumerable.Range(1, destinationIds.Length).Select(x => (double)x).ToArray(), effectValues, null, socialAchievementIds, socialLeaderboardId)
		{
			this.game = game;
			this.destinationIds = destinationIds;
		}

		protected override double getValue()
		{
			int collected = 0;
			while (collected < destinationIds.Length && game.UsedReward(destinationIds[collected]))
			{
				collected++;
			}
			return collected;
		}
	}
}
