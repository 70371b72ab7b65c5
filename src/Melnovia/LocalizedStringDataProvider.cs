/*
 * Provides the translation of a bound phrase key as its value, and the key itself when no
 * translation is found.
 */
using UnityEngine;
using Slash.Unity.DataBind.Core.Presentation;

namespace Melnovia {
	public class LocalizedStringDataProvider : DataProvider {
		public override object Value {
			get {
				var text = Lean.LeanLocalization.GetTranslationText(Phrase.Value as string) ?? (Phrase.Value as string);
				return text;
			}
		}

		public DataBinding Phrase;

		private string currentLanguage;

		protected void Awake() {
			currentLanguage = Lean.LeanLocalization.Instance.CurrentLanguage;
			AddBinding(Phrase);
			UpdateValue();
		}

		protected override void UpdateValue() {
			this.OnValueChanged(this.Value);
		}

		/// <summary>
		/// Checks the language each frame and pushes the value again after a change, so listeners
		/// receive the new translation.
		/// </summary>
		public void Update() {
			if (!currentLanguage.Equals(Lean.LeanLocalization.Instance.CurrentLanguage)) {
				currentLanguage = Lean.LeanLocalization.Instance.CurrentLanguage;
				UpdateValue();
			}
		}
	}
}
