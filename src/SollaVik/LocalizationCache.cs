/*
 * Maps integer IDs to LocalEntry objects so subscribers survive reloads: Set updates an existing
 * entry in place, which notifies its callbacks, instead of replacing it.
 */
using System;
using System.Collections.Generic;

namespace SollaVik {
	public class LocalizationCache {
		private Dictionary<int, LocalEntry> localEntries;
		public LocalizationCache(int size) {
			localEntries = new Dictionary<int, LocalEntry>(size);
		}

		public void Set(int id, string content) {
			if (localEntries.ContainsKey (id)) {
				localEntries [id].SetContent (content);
			} else {
				localEntries.Add (id, new LocalEntry (content));
			}
		}

		/// <summary>
		/// An unknown ID is ignored: the callback is neither called nor registered, so it will not
		/// fire if that ID is loaded later.
		/// </summary>
		public void Get(int id, Action<string> callback) {
			LocalEntry locale;
			if (localEntries.TryGetValue (id, out locale)) {
				locale.OnChange (callback);
			}
		}

		public void RemoveCallback(int id, Action<string> callback) {
			LocalEntry locale;
			if (localEntries.TryGetValue (id, out locale)) {
				locale.RemoveDelegate (callback);
			}
		}

		public Dictionary<int, LocalEntry> entries {
			get { return localEntries; }
		}
	}
}
