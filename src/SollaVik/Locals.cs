/*
 * One language's strings keyed by integer ID, together with its definition, serialized opt-in.
 */
using System.Collections.Generic;

using FullSerializer;
using UnityEngine;

namespace SollaVik {
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class Locals {
		[SerializeField]
		private Dictionary<int, string> strings = new Dictionary<int, string> ();
		public Locals() {
		}

		public Locals(LanguageDefinition def) {
			definition = def;
		}

		[SerializeField]
		public LanguageDefinition definition { get; private set; }

		public int Count {
			get { return strings.Count; }
		}

		/// <summary>
		/// Keeps the first text given for a key; a later Add with the same key is ignored.
		/// </summary>
		public Locals Add(int key, string local) {
			if (strings.ContainsKey (key)) {
				return this;
			}

			strings.Add (key, local);

			return this;
		}

		/// <summary>
		/// The live dictionary, so changes made through it go straight into this object.
		/// </summary>
		public Dictionary<int, string> localized {
			get { return strings; }
		}
	}
}
