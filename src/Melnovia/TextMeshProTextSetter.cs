/*
 * Sets a TextMeshPro text from a bound string, optionally treating the string as a localization
 * key. It can also reveal the text one unit at a time with a DOTween sequence. A unit is a single
 * character, a whitespace run together with the character after it, or a whole rich-text tag. Each
 * unit first appears half transparent and then in full, with the text after it hidden by an alpha
 * tag. Update re-runs OnValueChanged with the stored raw string when the language changes.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Slash.Unity.DataBind.Foundation.Setters;
using DG.Tweening;
using System;

namespace Melnovia {
	[ExecuteInEditMode]
	public class TextMeshProTextSetter : ComponentSingleSetter<TextMeshProUGUI, string> {
		public float SecondsPerCharacter;
		public TextTemplates.TextTypes TextType = TextTemplates.TextTypes.Regular;
		public bool IsLocaKey;

		private string currentLanguage;
		private string currentValue;
		private List<string> character = new List<string>();
		private Sequence sequence;
		private int currentSequenceStep;
		private string[] characterArray;
		
		protected override void Awake() {
			currentLanguage = Lean.LeanLocalization.GetInstance().CurrentLanguage;
			// A constant binding with an empty constant takes the component's current text as its
			// constant.
			if (Data.Type == Slash.Unity.DataBind.Core.Presentation.DataBindingType.Constant && string.IsNullOrEmpty(Data.Constant)) {
				Data.Constant = Target.text;
			}
			base.Awake();
		}
		private void killSequence() {
			if (sequence != null) {
				sequence.Kill();
				sequence = null;
			}
		}

		protected override void OnDisable() {
			base.OnDisable();
			killSequence();
		}

		/// <summary>
		/// Even steps show the units before index and hide the rest. Odd steps also show the unit
		/// at index at half alpha. So unit k is shown at half alpha on step 2k+1 and in full on
		/// step 2k+2.
		/// </summary>
		void nextStringSequenceStep() {
			int index = currentSequenceStep / 2;
			if (currentSequenceStep % 2 == 1) {
				Target.text = string.Join(string.Empty, characterArray, 0, index) + "<alpha=#80>" + characterArray[index] + "<alpha=#00>" + string.Join(string.Empty, characterArray, index + 1, characterArray.Length - index - 1);
			} else {
				Target.text = string.Join(string.Empty, characterArray, 0, index) + "<alpha=#00>" + string.Join(string.Empty, characterArray, index, characterArray.Length - index);
			}
			currentSequenceStep++;
		}

		protected override void OnValueChanged(string newString) {
			currentValue = newString;
			string targetText = string.Empty;
			if (IsLocaKey) {
				if (!string.IsNullOrEmpty(newString)) {
					targetText = (Lean.LeanLocalization.GetTranslationText(newString) ?? newString);
				}
			} else {
				targetText = newString;
			}

			// A SecondsPerCharacter of zero or less sets the text at once, without a reveal.
			if (SecondsPerCharacter <= 0) {
				Target.text = targetText;
				return;
			}


			killSequence();
			if (!string.IsNullOrEmpty(targetText)) {
				sequence = DOTween.Sequence();
				Target.text = string.Empty;

				character.Clear();
				int i = 0;
				// For example, 0.1 seconds per character gives an interval of 0.05. For the text
				// "ab", everything is hidden at 0.05, "a" is half visible at 0.1 and fully visible
				// at 0.15, "b" is half visible at 0.2, and the full text is also set at 0.2.
				float interval = SecondsPerCharacter * 0.5f;
				while (i < targetText.Length) {
					var c = targetText[i];
					int length = 1;
					bool startedHTMLTag = c == '<';
					// Whitespace keeps extending the unit until a non-whitespace character is
					// included. A unit that opens with '<' grows until it includes '>', or until
					// the text ends.
					while (i + length < targetText.Length && (char.IsWhiteSpace(c) || (startedHTMLTag && c != '>'))) {
						c = targetText[i + length];
						length++;
					}
					string _char = targetText.Substring(i, length);
					character.Add(_char);
					sequence.InsertCallback((character.Count * 2 - 1) * interval, nextStringSequenceStep);
					sequence.InsertCallback(character.Count * 2 * interval, nextStringSequenceStep);
					i += length;
				}
				
				currentSequenceStep = 0;
				characterArray = character.ToArray();
				sequence.InsertCallback(characterArray.Length * 2 * interval, 
				                        () => {
					                        Target.text = targetText; 
					                        killSequence();
				                        });
			} else {
				Target.text = string.Empty;
			}
		}

		public void SetFromTemplate(TextMeshProUGUI other) {
			Target.font = other.font;
			Target.color = other.color;
			Target.material = other.material;
			Target.fontSize = other.fontSize;
			Target.fontMaterial = other.fontMaterial;
			Target.fontSizeMax = other.fontSizeMax;
			Target.fontSizeMin = other.fontSizeMin;
			Target.fontStyle = other.fontStyle;
			Target.autoSizeTextContainer = other.autoSizeTextContainer;
			Target.lineSpacing = other.lineSpacing;
			Target.lineSpacingAdjustment = other.lineSpacingAdjustment;
		}

		void copyPropertiesFromTemplate() {
			if (TextType == TextTemplates.TextTypes.None) return;
			var template = TextTemplates.IsTemplate(Target) ? null : TextTemplates.GetTemplateByType(TextType); 
			if (template != null) SetFromTemplate(template);
		}

		public void Update() {
			if (!currentLanguage.Equals(Lean.LeanLocalization.GetInstance().CurrentLanguage)) {
				currentLanguage = Lean.LeanLocalization.GetInstance().CurrentLanguage;
				OnValueChanged(currentValue);
			}
		}

		public void ForceUpdate() {
			Data.Init(gameObject);
		}
	}
}
