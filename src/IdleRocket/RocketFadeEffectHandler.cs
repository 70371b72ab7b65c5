using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	/// <summary>
	/// Fades the active state's parts in and the other states' parts out, by FadeFactor of the
	/// remaining alpha per FixedUpdate.
	/// </summary>
	public class RocketFadeEffectHandler : RocketPartEffectHandler
	{
		public float FadeFactor = 0.1f;
		private string activeState;

		public override void StateBecomesActive(string state)
		{
			activeState = state;
		}

		public void FixedUpdate()
		{
			foreach(var pair in parts)
			{
				float targetAlpha = pair.Key.Equals(activeState) ? 1f : 0f;
				for(int i = 0; i < pair.Value.Count; ++i)
				{
					Image img = pair.Value[i].GetComponent<Image>();
					Color color = img.color;
					color.a = Mathf.Lerp(color.a, targetAlpha, FadeFactor);
					img.color = color;
				}
			}
		}
	}
}
