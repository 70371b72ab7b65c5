/*
 * Space station structure model; all behaviour comes from FlightStructureModel.
 */
namespace IdleRocket
{
	public class SpaceStationModel : FlightStructureModel
	{
		public SpaceStationModel(IdleRocketGame game, int slotIdx) : base(game, slotIdx)
		{
		}
	}
}
