global using BonusCategories = IdleRocket.BonusEffectCategory;

namespace IdleRocket
{
	/// <summary>
	/// Bonuses of one category add up; the categories multiply.
	/// </summary>
	public enum BonusEffectCategory
	{
		Boost,
		Achievement,
		PrestigeAchievement,
		PremiumMultiplierAchievement
	}
}
