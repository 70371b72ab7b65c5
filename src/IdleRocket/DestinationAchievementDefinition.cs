namespace IdleRocket
{
	/// <summary>
	/// Achievement on collecting the rewards of the listed destinations in turn.
	/// </summary>
	public class DestinationAchievementDefinition : AchievementDefinition
	{
		public string EffectIndex;
		public string[] TransactionIds;
		public string[] SocialAchievementId;
	}
}
