/*
 * Moves a scrollbar to a bound position. Negative values are ignored and keep the current
 * position.
 */
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Foundation.Setters;

namespace Melnovia {
	public class ScrollBarPositionSetter : ComponentSingleSetter<Scrollbar, float> {

		protected override void OnValueChanged(float newValue) {
			if (newValue >= 0) {
				Target.value = newValue;
			}
		}
	}
}
