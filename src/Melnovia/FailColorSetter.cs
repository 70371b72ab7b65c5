/*
 * Colors a TextMeshPro text from a bound bool: the fail color when the value is true and the ok
 * color when it is false. When a separate Flash binding turns true, the text blinks for
 * FlashDuration, then its color is set again from the main bound value. The blink is a DOTween
 * sequence kept in one field, so a new flash, a value change or destruction kills the previous
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
namespace Melnovia {
	public class FailColorSetter : ComponentSingleSetter<TextMeshProUGUI, bool> {
		public Color OkColor = Color.white;
		public Color FailColor = Color.red;
		public float FlashDuration = 0.3f;
		public bool FlashAlpha = true;
		public DataBinding Flash;
		private Sequence sequence;
		protected override void Awake() {
			base.Awake();

			this.AddBinding(this.Flash);
			this.Flash.ValueChanged += OnFlash;
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			this.Flash.ValueChanged -= OnFlash;
			this.RemoveBinding(this.Flash);
			if (sequence != null) sequence.Kill();
		}

		void doFlash(bool fail) { 
			// With FlashAlpha set, the blink only toggles alpha between 0 and 1 and leaves the
			// color alone.
			if (FlashAlpha) {
				Target.alpha = fail ? 0 : 1;
			} else {
				Target.color = fail ? FailColor : OkColor;
			}
		}

		/// <summary>
		/// Non-bool values and a false flash do nothing. With FlashDuration 0.3 the interval is
		/// 0.06: the text fails at 0, then is ok at 0.06, fails at 0.12, is ok at 0.18, fails at
		/// 0.24, and at 0.3 its color is restored.
		/// </summary>
		protected void OnFlash(object o) {	
			if (o == null || !(o is bool)) {
				return;
			}

			bool val = (bool)o;
			float interval = FlashDuration / 5;

			if (val) {
				if (sequence != null) sequence.Kill();
				doFlash(true);
				
				sequence = DOTween.Sequence();
				sequence.InsertCallback(1 * interval, () => { doFlash(false); });
				sequence.InsertCallback(2 * interval, () => { doFlash(true); });
				sequence.InsertCallback(3 * interval, () => { doFlash(false); });
				sequence.InsertCallback(4 * interval, () => { doFlash(true); });
				// A main value that is not a bool is treated as false, which gives the ok color.
				sequence.InsertCallback(5 * interval, () => { OnValueChanged(Data.Value is bool ? (bool)Data.Value : false); });
				
				SoundManager.PlaySound("Fail");
			}
		}

		protected override void OnValueChanged(bool newValue) {
			if (sequence != null) {
				sequence.Kill();
				sequence = null;
			}

			if (newValue) {
				Target.color = FailColor;
			} else {
				Target.color = OkColor;
			}
		}
	}
}
