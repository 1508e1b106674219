/*
 * JSON conversion through FullSerializer, plus System.IO reads and writes of the manifest and
 * per-language files under Assets/Resources/Localization relative to the working directory. It
 * also includes a check that every language file holds the same set of IDs. Runtime loading in
 * Localization goes through Resources instead.
 */
using System;
using System.IO; 
using System.IO.Compression;
using System.Collections.Generic;

using FullSerializer;
using UnityEngine;

namespace SollaVik {
	public static class LocalizationHelper {
		public static readonly string localizationDir = Directory.GetCurrentDirectory() + "/Assets/Resources/Localization";
		public static readonly string manifestFile = "manifest.json";

		private static fsSerializer serializer = new fsSerializer();

		public static string Serialize<T>(T value) {
			fsData ser;
			// AssertSuccessWithoutWarnings throws on a failed conversion and also when it only
			// produced warnings.
			serializer.TrySerialize<T> (value, out ser).AssertSuccessWithoutWarnings ();
			return fsJsonPrinter.PrettyJson (ser);
		}

		public static T Deserialize<T>(string serializedState) {
			fsData data = fsJsonParser.Parse(serializedState);

			T deserialized = default(T);
			serializer.TryDeserialize<T>(data, ref deserialized).AssertSuccessWithoutWarnings();

			return deserialized;
		}

		public static bool Validate() {
			var manifest = ReadManifest ();
			// Only existing, non-empty files are compared, so a missing file lowers the count an
			// ID must reach.
			var locals = GetLocals (manifest.GetDefinitions ());
			var orphans = GetOrphanIDs (locals);

			return orphans.Count == 0;
		}

		public static LocalizationManifest ReadManifest() {
			string fileUrl = localizationDir + "/" + manifestFile;
			string text = System.IO.File.ReadAllText(fileUrl);

			return Deserialize<LocalizationManifest> (text);
		}

		public static void WriteManifest(LocalizationManifest manifest) {
			var fileUrl = localizationDir + "/" + manifestFile;
			var text = Serialize(manifest);
			File.WriteAllText(fileUrl, text);
		}

		public static void WriteLocals(Locals local, string file) {
			var fileUrl = localizationDir + "/" + file;
			var text = Serialize(local);
			File.WriteAllText(fileUrl, text);
		}

		public static Locals[] GetLocals(LanguageDefinition[] defs) {
			var locals = new List<Locals> (defs.Length);

			for (int i = 0; i < defs.Length; i++) {
				var fileUrl = localizationDir + "/" + defs[i].file;

				if(!File.Exists(fileUrl)) {
					continue;
				}

				var text = File.ReadAllText (fileUrl);
				if (string.IsNullOrEmpty (text)) {
					continue;
				}

				var locale = Deserialize<Locals> (text);
				locals.Add (locale);
			}

			return locals.ToArray ();
		}

		/// <summary>
		/// Returns null when the file is missing or empty, where the array overload skips it.
		/// </summary>
		public static Locals GetLocals(LanguageDefinition def) {
			var fileUrl = localizationDir + "/" + def.file;

			if(!File.Exists(fileUrl)) {
				return null;
			}

			var text = File.ReadAllText (fileUrl);
			if (string.IsNullOrEmpty (text)) {
				return null;
			}

			return Deserialize<Locals> (text);
		}

		// For future, funny little algorithm for
		// removing orphans from all the language files
		public static List<int> GetOrphanIDs(Locals[] locals) {
			// Starting capacity assumes about 100 IDs per language; the list grows beyond that.
			var allIds = new List<int> (locals.Length * 100);

			for (int i = 0; i < locals.Length; i++) {
				var locale = locals [i];

				foreach (var item in locale.localized) {
					var id = item.Key;
					allIds.Add (id);
				}
			}

			if (allIds.Count == 0) {
				return allIds;
			}

			// After sorting, equal IDs sit together; the backward walk counts each run and removes
			// it once it spans every file. Example with files {1,2} and {1,3}: sorted [1,1,2,3],
			// the run of 1s reaches 2 and is cut, leaving [2,3]. An ID missing from some files
			// stays once for each file that has it. Dictionary keys guarantee an ID appears at
			// most once per file.
			allIds.Sort();

			var prev = -1;
			var currentOccurrences = 0;
			for (int i = allIds.Count - 1; i >= 0; i--) {
				var current = allIds[i];

				if (current != prev) {
					prev = current;
					currentOccurrences = 1;
				} else {
					currentOccurrences++;
				}

				if (currentOccurrences == locals.Length) {
					// The run occupies indices i through i+count-1, and removing it shifts only
					// later items, so the walk continues correctly at i-1.
					allIds.RemoveRange(i, locals.Length);
					prev = -1;
				}
			}

			return allIds;
		}
	}
}
