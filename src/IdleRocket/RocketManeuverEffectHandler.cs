namespace IdleRocket
{
	/// <summary>
	/// Streams tiling maneuver lines vertically while the state is active.
	/// </summary>
	public class RocketManeuverEffectHandler : RocketScrollEffectHandler
	{
		public override string SpriteName
		{
			get
			{
				return "TilingBGs/ManeuverLines";
			}
		}
	}
}
