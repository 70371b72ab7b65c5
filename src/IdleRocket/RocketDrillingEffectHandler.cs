using System;
using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// Pushes the active state's parts out along Direction and back, like a working drill. The
	/// left and right variants drill sideways.
	/// </summary>
	public class RocketDrillingEffectHandler : RocketFloatEffectHandler
	{
		protected virtual Vector3 Direction
		{
			get
			{
				return new Vector3(0, -1);
			}
		}

		protected override void move(RectTransform part, float wave)
		{
			part.position += Direction * (Math.Abs(wave) * Amplitude);
		}
	}

	public class RocketDrillingLeftEffectHandler : RocketDrillingEffectHandler
	{
		protected override Vector3 Direction
		{
			get
			{
				return new Vector3(-1, 0);
			}
		}
	}

	public class RocketDrillingRightEffectHandler : RocketDrillingEffectHandler
	{
		protected override Vector3 Direction
		{
			get
			{
				return new Vector3(1, 0);
			}
		}
	}
}
