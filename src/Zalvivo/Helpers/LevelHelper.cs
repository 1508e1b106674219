/*
 * Splits a level id string by fixed positions: the world from characters 0–1, the number from 3–4,
 * and the name from 6 onward. For example, "01-02-Intro" gives world 1, number 2 and name Intro.
 */
using System;

namespace Zalvivo.Helpers {
	public static class LevelHelper {
		public static string GetName(string level) {
			// Strings too short to contain the part are returned unchanged.
			if (string.IsNullOrEmpty(level) || level.Length < 7) return level;
			return level.Substring(6);
		}

		public static int GetWorld(string level) {
			int result = -1;
			// A non-numeric part throws and leaves -1, while a null id converts to 0.
			try {
				result = Convert.ToInt32(GetWorldString(level));
			} catch {}

			return result;
		}

		public static string GetWorldString(string level) {
			if (string.IsNullOrEmpty(level) || level.Length < 3) return level;
			return level.Substring(0, 2);
		}

		public static int GetNumber(string level) {
			int result = -1;
			try {
				result = Convert.ToInt32(GetNumberString(level));
			} catch {}

			return result;
		}

		public static string GetNumberString(string level) {
			if (string.IsNullOrEmpty(level) || level.Length < 6) return level;
			return level.Substring(3, 2);
		}
	}
}
