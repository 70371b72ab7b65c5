/*
 * Plays the chosen audio clip every time the bound value changes, whatever the new value is.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace Melnovia {
	public class SoundOnChangePlayer : ComponentSingleSetter<RectTransform, object> {
		public AudioClip AudioClip;
		
		public new void Start() {
			base.Start();
		}

		protected override void OnValueChanged(object newValue) {
		    SoundManager.PlaySound(AudioClip);
		}
	}
}
