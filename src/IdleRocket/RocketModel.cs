/*
 * Rocket structure model; all behaviour comes from FlightStructureModel.
 */
namespace IdleRocket
{
	public class RocketModel : FlightStructureModel
	{
		public RocketModel(IdleRocketGame game, int slotIdx) : base(game, slotIdx)
		{
		}
	}
}
