/*
 * Space base structure model; all behaviour comes from FlightStructureModel.
 */
namespace IdleRocket
{
	public class SpaceBaseModel : FlightStructureModel
	{
		public SpaceBaseModel(IdleRocketGame game, int slotIdx) : base(game, slotIdx)
		{
		}
	}
}
