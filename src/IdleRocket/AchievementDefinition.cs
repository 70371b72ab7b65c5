namespace IdleRocket
{
	/// <summary>
	/// Fields every achievement row has; per level one icon and one multiplier.
	/// </summary>
	public class AchievementDefinition
	{
		public string AchievementTitle;
		public string[] Icon;
		public string NextLevelText;
		public double[] EffectValues;
		public string SocialLeaderboardId;
	}
}
