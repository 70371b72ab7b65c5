using System;
using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// Pulses the active state's parts: their scale swells by up to PulseScale and back.
	/// </summary>
	public class RocketNavigationEffectHandler : RocketFloatEffectHandler
	{
		public float PulseScale = 0.1f;

		protected override void move(RectTransform part, float wave)
		{
			part.localScale = Vector3.one * (1 + Math.Abs(wave) * PulseScale);
		}
	}
}
