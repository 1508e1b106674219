using System;
using System.Collections.Generic;

namespace SollaVik {
	/// <summary>
	/// Static typed message bus, keyed on the exact runtime type of the message, so listeners for a
	/// base type get nothing.
	/// </summary>
	public class Messenger {
		private delegate void MessageDelegate(Message msg, object filter);
		public delegate void MessageDelegate<T>(T msg) where T : Message;

		private static Dictionary<Type, List<MessageDelegate>> delegatesNonPersistent = new Dictionary<Type, List<MessageDelegate>>();
		private static Dictionary<Type, List<MessageDelegate>> delegatesPersistent = new Dictionary<Type, List<MessageDelegate>>();
		/// <summary>
		/// Maps each caller delegate to its wrapper so it can be removed and so duplicates are
		/// spotted.
		/// </summary>
		private static Dictionary<Delegate, MessageDelegate> delegateNonPersistentLookup = new Dictionary<Delegate, MessageDelegate>();
		private static Dictionary<Delegate, MessageDelegate> delegatePersistentLookup = new Dictionary<Delegate, MessageDelegate>();

		#region [ Delegate cache ]
		/// <summary>
		/// Snapshot lists reused by depth, so a nested Dispatch from inside a handler does not
		/// overwrite the outer snapshot.
		/// </summary>
		private static List<List<MessageDelegate>> tempLists = new List<List<MessageDelegate>>();
		private static int listindex = 0;
		#endregion

		public Messenger() {
		}

		/// <summary>
		/// Adds the listener for a specific <see cref="Message"/> type, non persistent.
		/// 
		/// please take care here, filtering is not as safe as if
		/// it was set in the <see cref="Message"/>, so use specific filters
		/// or to non "common" type, such as <see cref="string"/> or "common" object types.
		/// 
		/// sendMessage function -> UnityEngine -> void <see cref="SendMessage(string, object)"/>
		/// is considered "common" since multiple objects could send the SendMessage(string, object)
		/// function.
		/// </summary>
		/// <param name="del">Delegate.</param>
		/// <param name="filter">Filter.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static void AddListener<T>(MessageDelegate<T> del, object filter = null) where T : Message {
			// Duplicates are matched by delegate equality, so a second filter for the same
			// delegate is ignored.
			if (delegateNonPersistentLookup.ContainsKey(del)) {
				// prevent duplicates.

				return;
			}

			// filtering
			MessageDelegate internalDel;
			if(filter == null) {
				internalDel = (Message msg, object fltr) => {
					del((T)msg);
				};
			} else {
				internalDel = (Message msg, object fltr) => {
					// The filter is compared by reference, so an equal but separate object will
					// not match.
					if(fltr == filter) {
						del((T)msg);
					}
				};
			}

			delegateNonPersistentLookup[del] = internalDel;

			List<MessageDelegate> delegateList;

			if (delegatesNonPersistent.TryGetValue(typeof(T), out delegateList)) {
				delegateList.Add(internalDel);
			} else {
				delegatesNonPersistent[typeof(T)] = new List<MessageDelegate>() { internalDel };
			}
		}

		/// <summary>
		/// Adds the persistent listener. Persistent listeners are not removed when new scene is loaded.
		/// 
		/// pleace take care here, filtering is not as safe as if
		/// it was set in the <see cref="Message"/>, so use specific filters
		/// or to non "common" type, such as string or "common" object types.
		/// </summary>
		/// <param name="del">Delegate.</param>
		/// <param name="filter">Filter.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static void AddPersistentListener<T>(MessageDelegate<T> del, object filter = null) where T : Message {
			if (delegatePersistentLookup.ContainsKey(del)) {
				// prevent duplicates.

				return;
			}

			// filtering
			MessageDelegate internalDel;
			if(filter == null) {
				internalDel = (Message msg, object fltr) => {
					del((T)msg);
				};
			} else {
				internalDel = (Message msg, object fltr) => {
					if(fltr == filter) {
						del((T)msg);
					}
				};
			}

			delegatePersistentLookup[del] = internalDel;

			List<MessageDelegate> delegateList;

			if (delegatesPersistent.TryGetValue(typeof(T), out delegateList)) {
				delegateList.Add(internalDel);
			} else {
				delegatesPersistent[typeof(T)] = new List<MessageDelegate>() { internalDel };
			}
		}

		/// <summary>
		/// Resets all listeners.
		/// </summary>
		public static void ResetAllListeners() {
			// Persistent listeners are kept on purpose.
			delegatesNonPersistent.Clear();
			delegateNonPersistentLookup.Clear();
		}

		/// <summary>
		/// Removes the delegate from both the persistent and the non-persistent sets.
		/// </summary>
		public static void RemoveListener<T>(MessageDelegate<T> del) where T : Message {
			MessageDelegate internalDel;

			if (delegateNonPersistentLookup.TryGetValue(del, out internalDel)) {
				List<MessageDelegate> delegateList;
				if (delegatesNonPersistent.TryGetValue(typeof(T), out delegateList)) {
					delegateList.Remove(internalDel);
				}

				delegateNonPersistentLookup.Remove(del);
			}


			if (delegatePersistentLookup.TryGetValue(del, out internalDel)) {
				List<MessageDelegate> delegateList;
				if (delegatesPersistent.TryGetValue(typeof(T), out delegateList)) {
					delegateList.Remove(internalDel);
				}

				delegatePersistentLookup.Remove(del);
			}
		}

		/// <summary>
		/// Dispatch the specified message, for listeners to receive it.
		/// </summary>
		/// <param name="msg">Message.</param>
		public static void Dispatch(Message msg) {
			Dispatch(msg, null);
		}

		public static void Dispatch<T>(T msg) where T : Message {
			Dispatch(msg, null);
		}

		/// <summary>
		/// Dispatch the specified msg and filter.
		/// 
		/// filter is that object that must been set as filter
		/// to within the <see cref="AddListener(MessageDelegate, object)"/>
		/// and <see cref="AddPersistentListener(MessageDelegate, object)"/>
		/// </summary>
		/// <param name="msg">Message.</param>
		/// <param name="filter">Filter.</param>
		public static void Dispatch(Message msg, object filter) {
			List<MessageDelegate> del;

			if(delegatesNonPersistent.TryGetValue(msg.GetType(), out del)) {
				if (tempLists.Count <= listindex) {
					tempLists.Add(new List<MessageDelegate>());
				}

				// The snapshot lets handlers add or remove listeners while the loop runs without
				// breaking it.
				var currentDelList = tempLists[listindex++];
				currentDelList.Clear();
				for(int i = 0; i < del.Count; i++) {
					var d = del[i];
					currentDelList.Add(d);
				}

				try {
					for(int i = 0; i < currentDelList.Count; i++) {
						var d = currentDelList[i];
						// Skips a listener that an earlier handler removed during this same dispatch;
						// a listener added during the dispatch waits for the next one.
						if (del.Contains(d)) {
							d(msg, filter);
						}
					}
				} finally {
					// Also when a handler throws, so the reuse depth stays right.
					listindex--;
				}
			}

			if (delegatesPersistent.TryGetValue(msg.GetType(), out del)) {
				if (tempLists.Count <= listindex) {
					tempLists.Add(new List<MessageDelegate>());
				}

				var currentDelList = tempLists[listindex++];
				currentDelList.Clear();

				for(int i = 0; i < del.Count; i++) {
					var d = del[i];
					currentDelList.Add(d);
				}

				try {
					for(int i = 0; i < currentDelList.Count; i++) {
						var d = currentDelList[i];
						if (del.Contains(d)) {
							d(msg, filter);
						}
					}
				} finally {
					listindex--;
				}
			}
		}
	}
}
