namespace IdleRocket
{
	/// <summary>
	/// Achievement on the number of characters owned; each level runs a transaction.
	/// </summary>
	public class CrewAmountAchievementDefinition : AchievementDefinition
	{
		public string EffectIndex;
		public int[] CharacterAmounts;
		public string[] EffectTransactions;
		public string[] SocialAchievementIds;
	}
}
