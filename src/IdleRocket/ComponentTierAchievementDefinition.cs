namespace IdleRocket
{
	/// <summary>
	/// Achievement on the average component tier of one structure.
	/// </summary>
	public class ComponentTierAchievementDefinition : AchievementDefinition
	{
		public string StructureId;
		public string EffectIndex;
		public int[] AverageTiers;
		public string[] SocialAchievementIds;
	}
}
