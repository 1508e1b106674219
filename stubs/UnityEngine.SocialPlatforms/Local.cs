// Stand-in for the Unity engine (UnityEngine.SocialPlatforms: ISocialPlatform, ILocalUser, Local): signs a local player in and keeps the scores and achievements reported to it (one store for the player) and answers reports on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SocialPlatforms {
	public interface ILocalUser {
		string userName { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform {
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	public class LocalUser : ILocalUser {
		public string userName { get { return "LocalPlayer"; } }
		public bool authenticated { get; private set; }

		/// <summary>Answers at once: fails while Local.signInFails is set, else signs in.</summary>
		public void Authenticate(Action<bool> callback) {
			authenticated = authenticated || !Local.signInFails;
			Console.WriteLine("[Social] sign-in of " + userName + (authenticated ? " succeeded" : " failed"));
			if (callback != null) callback(authenticated);
		}
	}

	public class Local : ISocialPlatform {
		/// <summary>A test's own setting: every sign-in fails while it is set (in the start: environment variable SOCIAL_SIGN_IN_FAILS=1).</summary>
		public static bool signInFails = Environment.GetEnvironmentVariable("SOCIAL_SIGN_IN_FAILS") == "1";

		/// <summary>Best score per leaderboard: one store for the player, whichever platform reports or shows it.</summary>
		public static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
		/// <summary>Highest progress (0..100) per achievement.</summary>
		public static readonly Dictionary<string, double> achievements = new Dictionary<string, double>();

		protected LocalUser user = new LocalUser();

		public ILocalUser localUser { get { return user; } }

		public void ReportScore(long score, string board, Action<bool> callback) {
			bool ok = user.authenticated;
			long best;
			if (ok && (!scores.TryGetValue(board, out best) || score > best)) scores[board] = score;
			Console.WriteLine("[Social] score " + score + " to " + board + (ok ? "" : " refused: not signed in"));
			Answers.Later(callback, ok);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			bool ok = user.authenticated;
			double had;
			if (ok && (!achievements.TryGetValue(achievementID, out had) || progress > had)) achievements[achievementID] = progress;
			Console.WriteLine("[Social] achievement " + achievementID + " " + progress + "%" + (ok ? "" : " refused: not signed in"));
			Answers.Later(callback, ok);
		}

		public void ShowAchievementsUI() {
			Console.WriteLine("[Social] achievements: " + string.Join(", ", achievements.Select(a => a.Key + " " + a.Value + "%")));
		}

		public void ShowLeaderboardUI() {
			Console.WriteLine("[Social] leaderboards: " + string.Join(", ", scores.Select(s => s.Key + " " + s.Value)));
		}
	}

	/// <summary>The service answers a report on the next frame, as a real one answers later, not inside the call.</summary>
	class Answers : MonoBehaviour {
		static Answers driver;
		readonly List<Action> due = new List<Action>();

		public static void Later(Action<bool> callback, bool ok) {
			if (callback == null) return;
			if (driver == null) {
				GameObject go = new GameObject("[Social]");
				go.hideFlags = HideFlags.HideInHierarchy;
				DontDestroyOnLoad(go);
				driver = go.AddComponent<Answers>();
			}
			driver.due.Add(() => callback(ok));
		}

		void Update() {
			Action[] now = due.ToArray();
			due.Clear();
			foreach (Action a in now) a();
		}
	}
}
