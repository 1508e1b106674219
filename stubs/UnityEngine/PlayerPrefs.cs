// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): typed key/value store kept in PlayerPrefs.json in Application.persistentDataPath, written on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static Store store;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		// Loaded on first use, and again when the start points persistentDataPath elsewhere.
		static Store Prefs
		{
			get
			{
				string path = FilePath;
				if (store == null || loadedFrom != path) {
					store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
					loadedFrom = path;
				}
				return store;
			}
		}

		static void Remove(string key)
		{
			Prefs.ints.Remove(key);
			Prefs.floats.Remove(key);
			Prefs.strings.Remove(key);
		}

		public static void SetInt(string key, int value) { Remove(key); Prefs.ints[key] = value; }
		public static void SetFloat(string key, float value) { Remove(key); Prefs.floats[key] = value; }
		public static void SetString(string key, string value) { Remove(key); Prefs.strings[key] = value; }

		public static int GetInt(string key, int defaultValue) { int v; return Prefs.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { float v; return Prefs.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue) { string v; return Prefs.strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }

		public static bool HasKey(string key) { return Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Remove(key); }
		public static void DeleteAll() { store = new Store(); loadedFrom = FilePath; }

		public static void Save()
		{
			Store s = Prefs;
			File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(s, Formatting.Indented));
		}
	}
}
