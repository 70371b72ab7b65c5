// Stand-in for Lean Localization (Asset Store, the old `Lean` namespace), with the
// GetTranslationText(string, bool) overload this project's copy of the plugin has. Not the plugin: the
// phrases come from the text asset Resources/Translations ({"language": {"key": "text"}}) when one ships;
// with none there is one language, "English", and every phrase is missing.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Lean {
	public class LeanLocalization {
		private static LeanLocalization instance;
		private readonly Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>();

		public static LeanLocalization Instance {
			get {
				if (instance == null) instance = new LeanLocalization();
				return instance;
			}
		}

		public string CurrentLanguage { get; private set; }
		public List<string> Languages { get; private set; }

		private LeanLocalization() {
			TextAsset data = Resources.Load<TextAsset>("Translations");
			if (data != null) {
				this.translations = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(data.text);
			}
			this.Languages = this.translations.Count > 0 ? this.translations.Keys.ToList() : new List<string> { "English" };
			this.CurrentLanguage = this.Languages[0];
		}

		public static LeanLocalization GetInstance() {
			return Instance;
		}

		/// <summary>The phrase in the current language, or null when it is missing.</summary>
		public static string GetTranslationText(string phraseName) {
			Dictionary<string, string> phrases;
			string text;
			if (phraseName != null && Instance.translations.TryGetValue(Instance.CurrentLanguage, out phrases) && phrases.TryGetValue(phraseName, out text)) {
				return text;
			}
			return null;
		}

		/// <summary>As GetTranslationText(phraseName); with keyIfMissing a missing phrase gives the name itself,
		/// so the text shown is never null.</summary>
		public static string GetTranslationText(string phraseName, bool keyIfMissing) {
			return GetTranslationText(phraseName) ?? (keyIfMissing ? phraseName : null);
		}
	}
}
