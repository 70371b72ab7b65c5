/*
 * The achievement's value is the number of unlocked characters in the game. The integer counts
 * become double thresholds, and effect values are passed as null, so each level carries only its
 * transaction. For example, 3 of 5 characters unlocked gives 3.
 */
using System;
using System.Linq;

namespace IdleRocket
{
	/// <summary>
	/// Level n: counts[n - 1] characters are owned; reaching it runs effectTransactions[n - 1].
	/// </summary>
	public class CrewAmountAchievementEffectDefinition : LevelAchievementEffectDefinition
	{
		private IdleRocketGame game;

		public CrewAmountAchievementEffectDefinition(IdleRocketGame game, string title, int effectIndex, int[] counts,
			string[] effectTransactions, string[] socialAchievementIds, string socialLeaderboardId)
			: base(title, effectIndex, Array.ConvertAll(counts, x => (double)x), null, effectTransactions, socialAchievementIds, socialLeaderboardId)
		{
			this.game = game;
		}

		protected override double getValue()
		{
			return game.Characters.AllCharacters.Count(x => x.Unlocked);
		}
	}
}
