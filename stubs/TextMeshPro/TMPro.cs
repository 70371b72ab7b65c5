// Stand-in for TextMeshPro (Unity package, namespace TMPro). Not the package: text components and the
// dropdown only hold their values; nothing is laid out or drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
	public enum FontStyles {
		Normal
	}

	public class TMP_FontAsset : Object {
	}

	public class TMP_Text : MaskableGraphic {
		public string text { get; set; }
		public TMP_FontAsset font { get; set; }
		public Material fontMaterial { get; set; }
		public float fontSize { get; set; }
		public float fontSizeMin { get; set; }
		public float fontSizeMax { get; set; }
		public FontStyles fontStyle { get; set; }
		public bool autoSizeTextContainer { get; set; }
		public float lineSpacing { get; set; }
		public float lineSpacingAdjustment { get; set; }

		public float alpha {
			get { return this.color.a; }
			set {
				Color c = this.color;
				c.a = value;
				this.color = c;
			}
		}
	}

	public class TextMeshProUGUI : TMP_Text {
	}

	public class TMP_Dropdown : Selectable {
		public List<OptionData> options { get; set; } = new List<OptionData>();
		public int value { get; set; }

		public void RefreshShownValue() {
		}

		public class OptionData {
			public OptionData(string text) {
				this.text = text;
			}

			public string text { get; set; }
		}
	}
}
