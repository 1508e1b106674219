/*
 * Loads one language's strings from Resources into a LocalizationCache and notifies listeners of
 * language changes. The manifest is read lazily on the first GetLanguages or Load. Load hands the
 * old cached text to the registered unloaders, then runs each new string through the first loader
 * whose ID test matches, stores it, and fires the switch callbacks. Get and Forget subscribe to,
 * and drop, updates for one ID through the cache, so subscribers receive new text when a later
 * Load overwrites that ID.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

namespace SollaVik {
	public class Localization {
		private LocalizationManifest manifest;
		private LanguageDefinition curLanguage;

		private string localizationDir;

		private LocalizationCache cache;
		private List<LocalsLoader> loaders;
		private List<LocalsUnloader> unloaders;

		private Action<LanguageDefinition> switches;
		public Localization() {
			localizationDir = "Localization";
			// 100 is only the dictionary's starting capacity; it grows as needed.
			cache = new LocalizationCache (100);
			loaders = new List<LocalsLoader> (10);
			unloaders = new List<LocalsUnloader> (10);

			// Starts as a no-op so switches can be invoked with no null check.
			switches = def => {};
		}

		public static Localization Create() {
			var inst = new Localization ();
			Loc.SetInstance (inst);
			return inst;
		}

		private T LoadFile<T>(string fileName) {
			// Resources.Load takes a path without an extension, so "manifest.json" becomes
			// "Localization/manifest".
			fileName = Path.GetFileNameWithoutExtension (fileName);
			var file = Resources.Load<TextAsset> (localizationDir + "/" + fileName);

			return LocalizationHelper.Deserialize<T> (file.text);
		}

		private Localization LoadManifest() {
			manifest = LoadFile<LocalizationManifest> (LocalizationHelper.manifestFile);
			return this;
		}

		public LanguageDefinition[] GetLanguages() {
			if (manifest == null) {
				LoadManifest ();
			}

			return manifest.GetDefinitions ();
		}

		public Localization Load(SystemLanguage lang) {
			if (manifest == null) {
				LoadManifest ();
			}

			// Reloading the current language is a no-op: no unloaders, loaders or switch callbacks
			// run.
			if (curLanguage != null && lang == curLanguage.language) {
				return this;
			}

			// UnloadCache only passes the old text to the unloaders; entries stay in the cache and
			// are overwritten key by key below, so an ID absent from the new file keeps its old
			// text. This also runs when the definition turns out to be missing.
			UnloadCache ();

			var def = manifest.GetDefinition (lang);
			if (def == null) {
				D.Warn ("Missing language file for", lang);
				return this;
			}

			var locals = LoadFile<Locals> (def.file);

			foreach (var item in locals.localized) {
				var key = item.Key;
				// Turns each two-character backslash-n sequence from the file into a real newline.
				var value = item.Value.Replace ("\\n", "\n");

				var loaderCount = loaders.Count;
				LocalsLoader loader;
				bool handled = false;
				// Only the first matching loader transforms a value; if none matches, the raw text
				// is stored.
				for (int i = 0; i < loaderCount; i++) {
					loader = loaders [i];
					if (loader.validateID (key)) {
						cache.Set (key, loader.load (value));
						handled = true;
						break;
					}
				}

				if (!handled) {
					cache.Set (key, value);
				}
			}

			// Set only after every value is cached, so switch callbacks see the new language
			// complete.
			curLanguage = def;
			switches (curLanguage);

			return this;
		}

		private void UnloadCache() {
			LocalsUnloader unloader;
			int key;
			LocalEntry entry;

			foreach (var item in cache.entries) {
				key = item.Key;
				entry = item.Value;

				// Unlike loading, every matching unloader runs for a key, not only the first.
				for (int i = 0; i < unloaders.Count; i++) {
					unloader = unloaders [i];
					if (unloader.validateID (key)) {
						unloader.unload (entry.content);
					}
				}
			}
		}

		public Localization Get(int id, Action<string> callback) {
			cache.Get (id, callback);
			return this;
		}

		public Localization Forget(int id, Action<string> callback) {
			cache.RemoveCallback (id, callback);
			return this;
		}

		/// <summary>
		/// Loaders apply only to Loads that happen after they are registered.
		/// </summary>
		public Localization OnLoad(Predicate<int> validator, Func<string, string> loader) {
			loaders.Add (new LocalsLoader () {
				validateID = validator,
				load = loader
			});

			return this;
		}

		public Localization OnUnload(Predicate<int> validator, Action<string> unloader) {
			unloaders.Add (new LocalsUnloader () {
				validateID = validator,
				unload = unloader
			});

			return this;
		}

		public Localization OnSwitch(Action<LanguageDefinition> callback) {
			switches += callback;

			return this;
		}

		public LanguageDefinition currentLanguage {
			get { return curLanguage; }
		}
	}
}
