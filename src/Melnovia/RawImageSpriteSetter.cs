/*
 * Shows a bound sprite on a RawImage by assigning the sprite's whole texture, not just its rect. A
 * null sprite clears the texture.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovia {
	[AddComponentMenu("Data Bind/UnityUI/Setters/[DB] Raw Image Sprite Setter (Unity)")]
	public class RawImageSpriteSetter : ComponentSingleSetter<RawImage, Sprite> {
		protected override void OnValueChanged(Sprite newValue) {
			Target.texture = newValue != null ? newValue.texture : null;
		}
	}
}
