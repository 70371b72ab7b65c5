using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// Bobs the active state's parts up and down by Amplitude world units, Frequency times a
	/// second. The parts of other states rest where they are laid out.
	/// </summary>
	public class RocketFloatEffectHandler : RocketPartEffectHandler
	{
		public float Amplitude = 4f;
		public float Frequency = 0.5f;
		private string activeState;

		public override void StateBecomesActive(string state)
		{
			activeState = state;
		}

		public override void PositionUpdated(RectTransform part)
		{
			foreach(var pair in parts)
			{
				if(pair.Value.Contains(part))
				{
					move(part, pair.Key.Equals(activeState) ? Mathf.Sin(Time.unscaledTime * Frequency * 2 * Mathf.PI) : 0f);
				}
			}
		}

		/// <summary>
		/// Applies the wave, between -1 and 1 (0 for a resting part), to a part of this handler.
		/// </summary>
		protected virtual void move(RectTransform part, float wave)
		{
			part.position += new Vector3(0, wave * Amplitude);
		}
	}
}
