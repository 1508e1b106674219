/*
 * Serializable entry for one language in the manifest: its SystemLanguage, a name and the file
 * holding its strings. FullSerializer's opt-in mode keeps only the [SerializeField] members, and
 * the chained setters are the only outside way to change them.
 */
using FullSerializer;
using UnityEngine;

namespace SollaVik {
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class LanguageDefinition {
		[SerializeField]
		public SystemLanguage language { get; private set; }

		[SerializeField]
		public string name { get; private set; }

		[SerializeField]
		public string file { get; private set; }

		public LanguageDefinition SetLanguage(SystemLanguage lang) {
			language = lang;
			return this;
		}

		public LanguageDefinition SetName(string name) {
			this.name = name;
			return this;
		}

		public LanguageDefinition SetFile(string file) {
			this.file = file;
			return this;
		}
	}
}
