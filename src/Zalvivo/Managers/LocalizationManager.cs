using System;
using SollaVik;
using UnityEngine;

namespace Zalvivo.Managers
{
	/// <summary>
	/// Sets up localization and loads a language at once: the one saved under "localization",
	/// else the system language, else the first in the manifest.
	/// </summary>
	public static class LocalizationManager
	{
		public static void Create()
		{
			Localization loc = Localization.Create();
			LanguageDefinition[] languages = loc.GetLanguages();

			SystemLanguage lang;
			if (!Enum.TryParse(PlayerPrefs.GetString("localization", string.Empty), out lang) || !Has(languages, lang))
			{
				lang = Application.systemLanguage;
				if (!Has(languages, lang) && languages.Length > 0)
					lang = languages[0].language;
			}

			loc.Load(lang);
		}

		private static bool Has(LanguageDefinition[] languages, SystemLanguage lang)
		{
			return Array.Exists(languages, def => def.language == lang);
		}
	}
}
