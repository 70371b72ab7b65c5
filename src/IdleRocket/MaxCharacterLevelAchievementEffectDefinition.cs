/*
 * Tracks the highest level among all characters. The integer level thresholds become doubles for
 * the base class, and no effect values are passed, so its multiplier stays 1 and only the level-up
 * transactions act.
 */
using System;
using System.Linq;

namespace IdleRocket
{
	/// <summary>
	/// Level n: a character reaches level levels[n - 1]; reaching it runs effectTransactions[n - 1].
	/// </summary>
	public class MaxCharacterLevelAchievementEffectDefinition : LevelAchievementEffectDefinition
	{
		private IdleRocketGame game;

		public MaxCharacterLevelAchievementEffectDefinition(IdleRocketGame game, string title, int effectIndex, int[] levels,
			string[] effectTransactions, string[] socialAchievementIds, string socialLeaderboardId)
			: base(title, effectIndex, Array.ConvertAll(levels, x => (double)x), null, effectTransactions, socialAchievementIds, socialLeaderboardId)
		{
			this.game = game;
		}

		protected override double getValue()
		{
			// Needs at least one character, as LINQ Max throws on an empty sequence.
			return game.Characters.AllCharacters.Max(x => x.Level);
		}
	}
}
