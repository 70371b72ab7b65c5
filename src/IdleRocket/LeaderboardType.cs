/*
 * Lists the stats a leaderboard can rank: resources, minimum structure tiers, characters, missions
 * and destinations unlocked per structure kind and income type.
 */
namespace IdleRocket
{
	/// <summary>
	/// What a leaderboard ranks; named by LeaderboardDefinition.TypeName.
	/// </summary>
	public enum LeaderboardType
	{
		Money,
		Science,
		MinTierRocket,
		MinTierSpaceStation,
		MinTierSpaceBase,
		CharactersOwned,
		MaxCharacterLevel,
		MissionsCompleted,
		RocketMoneyDestinationsUnlocked,
		SpaceStationMoneyDestinationsUnlocked,
		SpaceBaseMoneyDestinationsUnlocked,
		RocketScienceDestinationsUnlocked,
		SpaceStationScienceDestinationsUnlocked,
		SpaceBaseScienceDestinationsUnlocked
	}
}
