// Stand-in for I2.Loc.LocalizationManager, the localization library's language switch and term
// lookup. The terms come from the TextAsset "I2Languages" (src/Resources/I2Languages.json, a JSON
// object term -> English text), loaded once through UnityEngine.Resources.Load; English is the
// one language it holds.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		const string English = "English";

		static Dictionary<string, string> terms;
		static string currentLanguage = English;

		static readonly Dictionary<string, string> languageCodes = new Dictionary<string, string> {
			{ English, "en" }
		};

		/// <summary>Setting a language that the terms file does not hold leaves it unchanged.</summary>
		public static string CurrentLanguage {
			get { return currentLanguage; }
			set {
				if (value != null && languageCodes.ContainsKey(value)) currentLanguage = value;
			}
		}

		public static string CurrentLanguageCode {
			get { return languageCodes[currentLanguage]; }
		}

		public static List<string> GetAllLanguages() {
			return new List<string>(languageCodes.Keys);
		}

		/// <summary>The text of term in the current language; the term itself when it has none.</summary>
		public static string GetTermTranslation(string term) {
			if (terms == null) {
				TextAsset asset = Resources.Load<TextAsset>("I2Languages");
				terms = asset != null
					? JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text)
					: new Dictionary<string, string>();
			}
			string text;
			if (terms.TryGetValue(term, out text)) return text;
			Debug.Log("Localization: no text for term " + term);
			return term;
		}
	}
}
