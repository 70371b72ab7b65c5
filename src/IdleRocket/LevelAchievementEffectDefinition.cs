using System.Linq;
using Melnovia;

namespace IdleRocket
{
	/// <summary>
	/// Shared part of the six achievement kinds: the level is the number of thresholds the current
	/// value reaches, level n multiplies by effectValues[n - 1] (1 at level 0 or without effect values),
	/// and reaching level n runs effectTransactions[n - 1] when there are some.
	/// </summary>
	public abstract class LevelAchievementEffectDefinition : AchievementEffectDefinition
	{
		private double[] thresholds;
		private double[] effectValues;
		private string[] effectTransactions;
		/// <summary>
		/// -1 until the first UpdateAchievementValue, which runs no transactions for levels already held.
		/// </summary>
		private int level = -1;

		protected LevelAchievementEffectDefinition(string title, int effectIndex, double[] thresholds, double[] effectValues,
			string[] effectTransactions, string[] socialAchievementIds, string socialLeaderboardId)
			: base(title, effectIndex, (int)BonusEffectCategory.Achievement, socialAchievementIds, socialLeaderboardId)
		{
			this.thresholds = thresholds;
			this.effectValues = effectValues;
			this.effectTransactions = effectTransactions;
			EffectAmount = 1;
		}

		protected abstract double getValue();

		public void UpdateAchievementValue()
		{
			double value = getValue();
			int newLevel = thresholds.Count(x => value >= x);
			if (level >= 0 && effectTransactions != null)
			{
				for (int i = level; i < newLevel; i++)
				{
					MelnoviaMain.Instance.DataManager.ExecuteTransaction(effectTransactions[i], false, true, 1);
				}
			}
			level = newLevel;
		}

		public override int GetCurrentAchievementValue()
		{
			return level < 0 ? 0 : level;
		}

		public override double GetAchievementEffectForValue(int newValue)
		{
			return newValue == 0 || effectValues == null ? 1 : effectValues[newValue - 1];
		}
	}
}
