namespace IdleRocket
{
	/// <summary>
	/// What a bonus multiplies; IdleRocketBonusManager holds one multiplier per value.
	/// </summary>
	public enum BonusEffect
	{
		GlobalMoney,
		GlobalScience,
		RocketAttribute,
		SpaceStationAttribute,
		SpaceBaseAttribute,
		Other,
		EventCurrency
	}
}
