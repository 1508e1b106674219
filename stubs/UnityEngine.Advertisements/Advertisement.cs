// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad is ever ready; Show only logs.
using System;

namespace UnityEngine.Advertisements {
	public enum ShowResult {
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions {
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement {
		public static bool isSupported { get { return false; } }
		public static bool isInitialized { get { return false; } }

		public static bool IsReady(string placementId) {
			return false;
		}

		public static void Show(string placementId, ShowOptions showOptions) {
			Console.WriteLine("[Advertisement] Show " + placementId + ": no ad");
		}
	}
}
