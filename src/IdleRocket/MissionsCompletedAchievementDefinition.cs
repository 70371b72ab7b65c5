namespace IdleRocket
{
	/// <summary>
	/// Achievement on the number of missions completed.
	/// </summary>
	public class MissionsCompletedAchievementDefinition : AchievementDefinition
	{
		public string EffectIndex;
		public int[] MissionsCompleted;
		public string[] SocialAchievementIds;
	}
}
