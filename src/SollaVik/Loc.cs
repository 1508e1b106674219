/*
 * Static front for one shared Localization object, set through SetInstance (Localization.Create
 * does this). Every member forwards to that object, so calling any of them before an instance is
 * set throws a NullReferenceException.
 */
using System;
using UnityEngine;

namespace SollaVik {
	public static class Loc {
		public static Localization instance { get; private set; }

		public static void SetInstance(Localization inst) {
			instance = inst;
		}

		public static void Get(int key, Action<string> callback) {
			instance.Get (key, callback);
		}

		/// <summary>
		/// Returns synchronously because the cache calls back at once, and forgets the callback again;
		/// an unknown key gives an empty string.
		/// </summary>
		public static string Get(int key) {
			var res = string.Empty;
			Action<string> callback = (string s) => {
				res = s;
			};
			instance.Get (key, callback);
			instance.Forget (key, callback);
			return res;
		}

		public static void Forget(int key, Action<string> callback) {
			instance.Forget (key, callback);
		}

		/// <summary>
		/// Stores the language's enum name under the "localization" PlayerPrefs key and saves it
		/// before loading, so the choice is kept even when no definition exists for it.
		/// </summary>
		public static void Load(SystemLanguage lang) {
			PlayerPrefs.SetString ("localization", lang.ToString());
			PlayerPrefs.Save();
			instance.Load (lang);
		}

		public static LanguageDefinition[] GetLanguages() {
			return instance.GetLanguages ();
		}

		public static LanguageDefinition currentLanguage {
			get { return instance.currentLanguage; }
		}

		public static void OnSwitch(Action<LanguageDefinition> callback) {
			instance.OnSwitch (callback);
		}
	}
}
