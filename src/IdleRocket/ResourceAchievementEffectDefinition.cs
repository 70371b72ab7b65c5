namespace IdleRocket
{
	/// <summary>
	/// Level n: the most money or science ever held (other resources: the amount held) reaches amounts[n - 1].
	/// </summary>
	public class ResourceAchievementEffectDefinition : LevelAchievementEffectDefinition
	{
		private IdleRocketGame game;
		private string resource;

		public ResourceAchievementEffectDefinition(IdleRocketGame game, string title, string resource, int effectIndex, double[] amounts,
			double[] effectValues, string[] socialAchievementIds, string socialLeaderboardId)
			: base(title, effectIndex, amounts, effectValues, null, socialAchievementIds, socialLeaderboardId)
		{
			this.game = game;
			this.resource = resource;
		}

		protected override double getValue()
		{
			if (resource.Equals("Money"))
			{
				return game.SaveData.MaxMoney;
			}
			if (resource.Equals("Science"))
			{
				return game.SaveData.MaxScience;
			}
			double amount;
			game.SaveData.Resources.TryGetValue(resource, out amount);
			return amount;
		}
	}
}
