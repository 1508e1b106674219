// Stand-in for Google Play Games (GooglePlayGames): the local sign-in platform under Play Games' names; the signed-in player has an ID token.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
	public class PlayGamesPlatform : Local {
		public static bool DebugLogEnabled;

		private static PlayGamesPlatform instance;

		public static PlayGamesPlatform Instance {
			get {
				if (instance == null) instance = new PlayGamesPlatform();
				return instance;
			}
		}

		public PlayGamesPlatform() {
			user = new PlayGamesLocalUser();
		}

		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) {
			instance = new PlayGamesPlatform();
		}

		/// <summary>Makes Play Games the platform behind UnityEngine.Social.</summary>
		public static PlayGamesPlatform Activate() {
			Social.Active = Instance;
			Console.WriteLine("[PlayGames] activated");
			return Instance;
		}

		public void ShowLeaderboardUI(string leaderboardId) {
			long best;
			Console.WriteLine("[PlayGames] leaderboard " + leaderboardId + ": " + (scores.TryGetValue(leaderboardId, out best) ? best.ToString() : "no score"));
		}
	}

	public class PlayGamesLocalUser : LocalUser {
		/// <summary>Empty until the player is signed in.</summary>
		public string GetIdToken() {
			return authenticated ? "local-id-token-" + userName : string.Empty;
		}
	}
}

namespace GooglePlayGames.BasicApi {
	public class PlayGamesClientConfiguration {
		public class Builder {
			public PlayGamesClientConfiguration Build() {
				return new PlayGamesClientConfiguration();
			}
		}
	}
}
