using System.IO;
using FullSerializer;
using UnityEngine;

namespace Zalvivo.Data
{
	/// <summary>
	/// Reads and writes the game's JSON through FullSerializer. Failed reads give null (default),
	/// saves go to persistentDataPath as NAME.json.
	/// </summary>
	public static class SerializationUtil
	{
		public delegate void LoadedJSON<T>(T data);

		private static fsSerializer serializer = new fsSerializer();

		public static T ParseJSONAsset<T>(TextAsset asset)
		{
			return Deserialize<T>(asset.text);
		}

		public static T Deserialize<T>(string json)
		{
			T result = default(T);
			string error;
			try
			{
				fsResult r = serializer.TryDeserialize<T>(fsJsonParser.Parse(json), ref result);
				if (r.Succeeded)
					return result;
				error = r.FormattedMessages;
			}
			catch (System.Exception e)
			{
				error = e.Message;
			}
			D.Warn("Could not read JSON: " + error);
			return default(T);
		}

		public static string Serialize<T>(T value)
		{
			fsData data;
			serializer.TrySerialize<T>(value, out data).AssertSuccessWithoutWarnings();
			return fsJsonPrinter.PrettyJson(data);
		}

		/// <summary>
		/// Calls back at once with the file's data; a missing or unreadable file gives no callback.
		/// </summary>
		public static void LoadJSON<T>(string dir, string name, LoadedJSON<T> callback)
		{
			string path = dir + name + ".json";
			if (!File.Exists(path))
				return;

			T data = Deserialize<T>(File.ReadAllText(path));
			if (data != null)
				callback(data);
		}

		public static void SaveJSON<T>(string name, T data)
		{
			File.WriteAllText(Application.persistentDataPath + "/" + name + ".json", Serialize<T>(data));
		}
	}
}
