// Stand-in for the Facebook SDK (Facebook.Unity): initializes at once and logs what it is asked; a shared link answers as shared.
using System;

namespace Facebook.Unity {
	public delegate void FacebookDelegate<T>(T result);

	public interface IShareResult {
		bool Cancelled { get; }
		string Error { get; }
		string PostId { get; }
	}

	public static class FB {
		public static bool IsInitialized { get; private set; }

		public static void Init(Action onInitComplete, Action<bool> onHideUnity) {
			IsInitialized = true;
			Console.WriteLine("[FB] Init");
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp() {
			Console.WriteLine("[FB] ActivateApp");
		}

		/// <summary>Answers with a share that has no post id, as a share dialog does.</summary>
		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback) {
			Console.WriteLine("[FB] ShareLink " + contentURL + " \"" + contentTitle + "\"");
			if (callback != null) callback(new ShareResult());
		}

		private class ShareResult : IShareResult {
			public bool Cancelled { get { return false; } }
			public string Error { get { return null; } }
			public string PostId { get { return string.Empty; } }
		}
	}
}
