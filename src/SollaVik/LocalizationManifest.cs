/*
 * Serializable list of language definitions that Localization and LocalizationHelper look
 * languages up in.
 */
using FullSerializer;
using UnityEngine;

namespace SollaVik {
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class LocalizationManifest {
		[SerializeField]
		private LanguageDefinition[] languages = new LanguageDefinition[0];

		public LocalizationManifest() {
		}

		public LocalizationManifest(LanguageDefinition[] newLangs) {
			languages = newLangs;
		}

		/// <summary>
		/// Linear scan: returns the first definition for the language, so the earlier of two
		/// duplicates wins, or null when there is none.
		/// </summary>
		public LanguageDefinition GetDefinition(SystemLanguage lang) {
			var index = -1;

			for (int i = 0; i < languages.Length; i++) {
				if (languages [i].language == lang) {
					index = i;
					break;
				}
			}

			return index >= 0 ? languages [index] : null;
		}

		/// <summary>
		/// Returns the internal array itself, not a copy.
		/// </summary>
		public LanguageDefinition[] GetDefinitions() {
			return languages;
		}
	}
}
