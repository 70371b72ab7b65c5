/*
 * Names the BonusEffect positions as multiplier indexes: GlobalMoney is 0, GlobalScience 1,
 * RocketAttribute 2, SpaceStationAttribute 3 and SpaceBaseAttribute 4.
 */
namespace IdleRocket
{
	/// <summary>
	/// Multiplier indexes of IdleRocketBonusManager (the BonusEffect values).
	/// </summary>
	public static class BonusManager
	{
		public const int EarnMoneyMultiplier = (int)BonusEffect.GlobalMoney;
		public const int EarnScienceMultiplier = (int)BonusEffect.GlobalScience;
		public const int CommandRocketMultiplier = (int)BonusEffect.RocketAttribute;
		public const int CommandSpaceStationMultiplier = (int)BonusEffect.SpaceStationAttribute;
		public const int CommandSpaceBaseMultiplier = (int)BonusEffect.SpaceBaseAttribute;
	}
}
