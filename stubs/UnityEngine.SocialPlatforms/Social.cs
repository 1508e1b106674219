// Stand-in for the Unity engine (UnityEngine.Social): hands each call to the active platform, by default a local one.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine {
	public static class Social {
		/// <summary>GooglePlayGames.PlayGamesPlatform.Activate() replaces it.</summary>
		public static ISocialPlatform Active = new Local();

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportScore(long score, string board, Action<bool> callback) {
			Active.ReportScore(score, board, callback);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ShowAchievementsUI() {
			Active.ShowAchievementsUI();
		}

		public static void ShowLeaderboardUI() {
			Active.ShowLeaderboardUI();
		}
	}
}
