// Stand-in for the Unity engine (UnityEngine.Application, Screen, SleepTimeout, SystemInfo, Handheld, Debug, LogType): the host's facts, settable by the start.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Application
	{
		static string _persistentDataPath;

		// Set by the start, else the env var UNITY_PERSISTENT_DATA_PATH, else ./PersistentData; created on first use.
		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null) {
					string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
					_persistentDataPath = Path.GetFullPath(string.IsNullOrEmpty(env) ? "PersistentData" : env);
				}
				Directory.CreateDirectory(_persistentDataPath);
				return _persistentDataPath;
			}
			set { _persistentDataPath = Path.GetFullPath(value); }
		}

		// The folder of the binaries (Unity's Assets folder; Resources lies beside them).
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		public static bool isEditor { get { return false; } }

		public static RuntimePlatform platform
		{
			get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				while (!c.IsNeutralCulture && c.Parent != c && !c.Equals(CultureInfo.InvariantCulture)) c = c.Parent;
				SystemLanguage lang;
				return Enum.TryParse(c.EnglishName, out lang) ? lang : SystemLanguage.Unknown;
			}
		}

		// Raised by Quit after PlayerPrefs are saved; the start stops its frame loop on it.
		public static event Action quitting;

		public static void Quit()
		{
			Console.WriteLine("Application.Quit");
			PlayerPrefs.Save();
			if (quitting != null) quitting();
		}

		public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL " + url); }

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		// Raised for each line logged through Debug.Log* (the log viewer keeps them).
		public static event LogCallback logMessageReceived;

		internal static void Logged(string condition, LogType type)
		{
			if (logMessageReceived != null) logMessageReceived(condition, "", type);
		}
	}

	public enum LogType { Error = 0, Warning = 2, Log = 3 }

	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		// Also the start's way to choose the screen size.
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
		}

		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "PC"; } }

		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}

	public static class Handheld
	{
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StartActivityIndicator() { Console.WriteLine("Handheld.StartActivityIndicator"); }
		public static void StopActivityIndicator() { Console.WriteLine("Handheld.StopActivityIndicator"); }
	}

	public static class Debug
	{
#if DEBUG
		public static bool isDebugBuild = true;
#else
		public static bool isDebugBuild = false;
#endif

		public static void Log(object message) { Write("", message, LogType.Log); }
		public static void LogWarning(object message) { Write("Warning: ", message, LogType.Warning); }
		public static void LogError(object message) { Write("Error: ", message, LogType.Error); }

		// One line each on standard output, and to the log hook.
		static void Write(string prefix, object message, LogType type)
		{
			string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", " | ");
			Console.WriteLine(prefix + text);
			Application.Logged(text, type);
		}
	}
}
