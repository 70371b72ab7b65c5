namespace IdleRocket
{
	/// <summary>
	/// Scrolls the conveyor foreground texture horizontally, as the background does.
	/// </summary>
	public class RocketConveyorFrontEffectHandler : RocketConveyorBackEffectHandler
	{
		public override string SpriteName
		{
			get
			{
				return "TilingBGs/ConveyorFront";
			}
		}
	}
}
