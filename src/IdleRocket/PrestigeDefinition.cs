/*
 * Plain data record of, for each of rocket, space station and space base, a tier and a money and a
 * science destination id.
 */
namespace IdleRocket
{
    public class PrestigeDefinition
    {
        public int RocketTier;
        public string RocketMoneyDestination;
        public string RocketScienceDestination;

        public int SpaceStationTier;
        public string SpaceStationMoneyDestination;
        public string SpaceStationScienceDestination;

        public int SpaceBaseTier;
        public string SpaceBaseMoneyDestination;
        public string SpaceBaseScienceDestination;
    }
}
