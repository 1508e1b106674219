/*
 * Keeps one static level reference and overwrites its name and description. SetLevel must be
 * called before either setter.
 */
using Zalvivo.Data;
using Zalvivo.Managers;

namespace Zalvivo.Hacks {
	public static class LocalizationHacks {
		private static Level level;

		public static void SetLevel(Level l) {
			level = l;
		}

		public static void LevelName(string name) {
			level.levelData.levelName = name;
		}

		public static void LevelDescription(string desc) {
			level.levelData.levelDescription = desc;
		}
	}
}
