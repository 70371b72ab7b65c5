namespace IdleRocket
{
	/// <summary>
	/// Achievement on the most of a resource ever held.
	/// </summary>
	public class ResourceAchievementDefinition : AchievementDefinition
	{
		public string Resource;
		public double[] ResourceAmounts;
		public string[] SocialAchievementIds;
	}
}
