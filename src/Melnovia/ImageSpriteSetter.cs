/*
 * Sets an Image's sprite from a bound value. A null sprite hides the image by zeroing its alpha,
 * and the alpha remembered before that is restored when a sprite arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Foundation.Setters;

namespace Melnovia {
	public class ImageSpriteSetter : ComponentSingleSetter<Image, Sprite> {
		float alpha = 1;
		protected override void OnValueChanged(Sprite newValue) {
			Target.sprite = newValue;
			var col = Target.color;

			if (newValue == null && col.a != 0) {
				alpha = col.a;
				Target.color = new Color(col.r, col.g, col.b, 0);
			} else if (newValue != null) {
				if (Target.color.a != alpha) {
					Target.color = new Color(col.r, col.g, col.b, alpha);
				}
			}
		}
	}
}
