/*
 * Levels come from the saved count of completed missions, compared against the integer counts
 * converted to thresholds. With no transactions passed, a new level only changes the multiplier
 * from effectValues.
 */
using System;

namespace IdleRocket
{
	/// <summary>
	/// Level n: counts[n - 1] missions are completed.
	/// </summary>
	public class MissionsCompletedAchievementEffectDefinition : LevelAchievementEffectDefinition
	{
		private IdleRocketGame game;

		public MissionsCompletedAchievementEffectDefinition(IdleRocketGame game, string title, int effectIndex, int[] counts,
			double[] effectValues, string[] socialAchievementIds, string socialLeaderboardId)
			: base(title, effectIndex, Array.ConvertAll(counts, x => (double)x), effectValues, null, socialAchievementIds, socialLeaderboardId)
		{
			this.game = game;
		}

		protected override double getValue()
		{
			return game.SaveData.MissionsCompleted;
		}
	}
}
