/*
 * Holds one localized string and the callbacks that follow it: a newly added callback is called at
 * once with the current text, and each SetContent pushes the new text to every callback.
 */
using System;

namespace SollaVik {
	public class LocalEntry {
		private string locContent;
		private Action<string> onChange;

		public LocalEntry(string content) {
			locContent = content;
			onChange = str => {};
		}

		public void SetContent(string newContent) {
			locContent = newContent;
			onChange (locContent);
		}

		public void OnChange(Action<string> changeDelegate) {
			onChange += changeDelegate;
			changeDelegate (locContent);
		}

		public void RemoveDelegate(Action<string> changeDelegate) {
			onChange -= changeDelegate;
			if (onChange == null) {
				// Removing the last delegate leaves null, so a no-op is put back and SetContent
				// can keep invoking without a null check.
				onChange = str => {};
			}
		}

		public string content {
			get { return locContent; }
		}
	}
}
