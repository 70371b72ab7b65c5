namespace IdleRocket
{
	/// <summary>
	/// Achievement on the highest character level; each level runs a transaction.
	/// </summary>
	public class MaxCharacterLevelAchievementDefinition : AchievementDefinition
	{
		public string EffectIndex;
		public int[] MaxLevels;
		public string[] EffectTransactions;
		public string[] SocialAchievementIds;
	}
}
