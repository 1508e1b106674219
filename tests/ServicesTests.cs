/*
 * Checks the game's outside services end to end through PlayerRun, reading the printed output and
 * the files left in the save directory. The services covered are analytics events, score and
 * achievement submission with sign-in, the country-based ad groups, share and link buttons, audio
 * hooks, diagnostics and the debug tools. Some runs seed saveData.json or PlayerPrefs.json first,
 * and RunWith adds named settings such as a failing sign-in. The last two classes run the ad
 * manager and the audio hooks in this process instead. They use in-memory fakes and the engine's
 * static clock, volume buses and message bus, so they share the Game collection.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class ServicesTests
	{
		/// <summary>
		/// Builds a save entry for one level with best and last both at score 100, 3 stars and time
		/// 100, marked submitted. The keys carry no world prefix.
		/// </summary>
		static string Done(string level) { return "\"" + level + "\":{\"best\":{\"score\":100,\"stars\":3,\"time\":100,\"isSubmitted\":true},\"last\":{\"score\":100,\"stars\":3,\"time\":100,\"isSubmitted\":true}}"; }

		[Fact]
		public void WinSubmitsTheScoreToTheLevelsBoardAndReportsAchievementsThatTheMenuShows()
		{
			var dir = PlayerRun.NewSaveDir();
			// Nine stars from three levels already won: the tenth opens the first group.
			File.WriteAllText(Path.Combine(dir, "saveData.json"), "{" + Done("windy_hill") + "," + Done("river_town") + "," + Done("storm") + "}");
			var output = PlayerRun.Run(dir, "wait 6", "click Level", "wait 2", "click Start", "wait 1", "click BtnCheat", "wait 3",
				"click Highscore", "click Menu", "wait 2", "click Settings/Open", "wait 1", "click Achievements");
			// The win is reported to analytics with its score of 100 and sent to the level's own
			// board, and the first group's achievement reaches 100%.
			Assert.Contains("[GoogleAnalytics] event Level/Start/First light", output);
			Assert.Contains("[GoogleAnalytics] event Level/Complete/First light value 100", output);
			Assert.Contains("[Social] score 100 to first_light", output);
			Assert.Contains("[PlayGames] leaderboard first_light: 100", output);
			Assert.Contains("[Social] achievement g1 100%", output);
			// The achievement list is printed right after the click's echo.
			Assert.Contains("> click Achievements\n[Social] achievements: g1 100%", output);
			// The game writes a space after each colon, as the failed sign-in test finds, so no
			// flag was left unsubmitted.
			Assert.DoesNotContain("\"isSubmitted\": false", File.ReadAllText(Path.Combine(dir, "saveData.json")));
		}

		[Fact]
		public void AFailedSignInKeepsTheScoreUnsubmitted()
		{
			var dir = PlayerRun.NewSaveDir();
			// RunWith passes named settings, and this one makes sign-in fail.
			var output = PlayerRun.RunWith(new System.Collections.Generic.Dictionary<string, string> { { "SOCIAL_SIGN_IN_FAILS", "1" } }, dir,
				"wait 6", "click Level", "wait 2", "click Start", "wait 1", "click BtnCheat", "wait 3");
			// The error is shown and no score is sent, so the new result stays unsubmitted in the
			// save.
			Assert.Contains("Could not connect to game service", output);
			Assert.DoesNotContain("[Social] score", output);
			Assert.Contains("\"isSubmitted\": false", File.ReadAllText(Path.Combine(dir, "saveData.json")));
		}

		[Fact]
		public void AScoreKeptWhileSignedOutGoesToItsOwnBoardOnTheNextSignInOnce()
		{
			var dir = PlayerRun.NewSaveDir();
			// Replace turns both isSubmitted flags false, since they are the only true values in
			// the entry.
			File.WriteAllText(Path.Combine(dir, "saveData.json"), "{" + Done("first_light").Replace("true", "false") + "}");
			// The first start signs in from the menu; the second signs in again from the menu's highscore button.
			Assert.Contains("[Social] score 100 to first_light", PlayerRun.Run(dir, "wait 6"));
			Assert.DoesNotContain("\"isSubmitted\": false", File.ReadAllText(Path.Combine(dir, "saveData.json")));
			// The second run signs in again but sends nothing, so the kept score was sent once.
			var again = PlayerRun.Run(dir, "wait 6", "click Highscores", "wait 2");
			Assert.Contains("[Social] sign-in of LocalPlayer succeeded", again);
			Assert.DoesNotContain("[Social] score", again);
		}

		[Fact]
		public void AdsStayOffWhenGeolocationFailsAndMenuSharesAndLinks()
		{
			var dir = PlayerRun.NewSaveDir();
			// With the country lookup failing, the prefs get NO and no ad group event is sent,
			// while the share and more-games buttons still act.
			var output = PlayerRun.Run(dir, "wait 6", "click Facebook", "click MoreGames");
			Assert.Contains("\"SB_COUNTRY\": \"NO\"", File.ReadAllText(Path.Combine(dir, "PlayerPrefs.json")));
			Assert.DoesNotContain("Adverting Group", output);
			Assert.Contains("[FB] ShareLink https://game-link.example/share", output);
			Assert.Contains("[GoogleAnalytics] event Share/Facebook/Game link", output);
			Assert.Contains("Application.OpenURL http://moregames.example/", output);
		}

		[Fact]
		public void AKnownCountryOutsideNorwayJoinsAnAdGroup()
		{
			var dir = PlayerRun.NewSaveDir();
			// SE is stored as the country. The group is drawn at random, so any of groups 1 to 3
			// matches.
			File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), "{\"strings\":{\"SB_COUNTRY\":\"SE\"}}");
			var output = PlayerRun.Run(dir, "wait 2");
			Assert.Matches("\\[GoogleAnalytics\\] event Adverting Group/Group/group[123]", output);
		}

		[Fact]
		public void NextPassesTheAdManagerPastItsFreeLevelsToTheNextLevel()
		{
			var dir = PlayerRun.NewSaveDir();
			// Outside Norway two levels go free; the third Next asks for an ad, none is ready, and the level loads.
			File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), "{\"strings\":{\"SB_COUNTRY\":\"SE\"}}");
			// One round is start, cheat win, Next. From first light, the three rounds pass windy
			// hill and river town, so the last Next starts storm.
			var next = new[] { "click Start", "wait 1", "click BtnCheat", "wait 1", "click Next", "wait 1" };
			var output = PlayerRun.Run(dir, new[] { "wait 6", "click Node_01_01_first_light", "wait 1" }.Concat(next).Concat(next).Concat(next).ToArray());
			// Only the output after the last Next's echo is searched.
			Assert.Contains("event Level/Start/Storm", output.Substring(output.LastIndexOf("> click Next")));
		}

		[Fact]
		public void AudioHooksPlaySoundsAndSetParameters()
		{
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 6", "click Level", "wait 2", "click Start", "wait 2");
			// Entering a level starts the general ambience and sets its temperature parameter.
			Assert.Contains("Sound play: Amb/General", output);
			Assert.Contains("[Fabric] Amb/General Temperature = ", output);
		}

		[Fact]
		public void DiagnosticsCountFramesLogTheSystemAndDrawTheReporter()
		{
			var dir = PlayerRun.NewSaveDir();
			var output = PlayerRun.Run(dir, "wait 2", "show");
			// The on-screen line carries the frame rate, the circuit run and analyze counts and
			// the reporter's latest log level, and syslog.csv starts with its header.
			Assert.Matches("\\[GUI\\] FPS \\d+ \\| Circuit run \\d+ \\| Circuit analyze \\d+ \\| Reporter (Log|Warning|Error): \\S", output);
			Assert.StartsWith("Time;Mem total;Mem allocated", File.ReadAllText(Path.Combine(dir, "syslog.csv")));
		}

		[Fact]
		public void TheTextboxTesterShowsItsSampleTextBoxOnClick()
		{
			var output = PlayerRun.RunWith(new System.Collections.Generic.Dictionary<string, string> { { "DEBUG_TOOLS", "1" } }, PlayerRun.NewSaveDir(),
				"wait 6", "click Level", "wait 2", "click Start", "wait 1", "click TextboxTester", "wait 1", "show");
			// The box it showed at start went with the level load; this one is the click's.
			var screen = output.Substring(output.LastIndexOf("[TutorialPanel]"));
			Assert.Contains("text: Hallo hallo!", screen);
			Assert.Contains("(TextboxButton: Hadet på badet)", screen);
		}

		[Fact]
		public void TheNodeMapDebuggerCompletesALevelAndItsStarsGoToTheGate()
		{
			var output = PlayerRun.RunWith(new System.Collections.Generic.Dictionary<string, string> { { "DEBUG_TOOLS", "1" } }, PlayerRun.NewSaveDir(),
				"wait 10", "click Complete_01_01_first_light", "wait 3", "show");
			// The debug Complete button awards 3 stars, leaving 10 - 3 = 7 for the gate.
			Assert.Contains("node 01_01_first_light: 1 Complete stars 3", output);
			Assert.Contains("Gate_1: 7 stars to go, locked", output);
		}
	}

	// The ad manager in this process with an ad that plays: the clock and the random group are the engine's statics.
	[Collection("Game")]
	public class AdsManagerTests
	{
		/// <summary>
		/// These in-memory prefs start with SE as the country.
		/// </summary>
		class Prefs : IPrefs
		{
			readonly System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object> { { "SB_COUNTRY", "SE" } };
			public bool HasKey(string key) { return values.ContainsKey(key); }
			public int GetInt(string key) { return (int)values[key]; }
			public void SetInt(string key, int value) { values[key] = value; }
			public string GetString(string key) { return (string)values[key]; }
			public void SetString(string key, string value) { values[key] = value; }
		}

		class ReadyAds : IAds
		{
			/// <summary>
			/// Play always returns true, for every placement.
			/// </summary>
			public bool Play(string placementID) { return true; }
		}

		[Fact]
		public void AnAdSkippedAfterFiveSecondsReportsFiveSecondsShown()
		{
			var ads = new Zalvivo.AdsManager();
			int shown = -1;
			// The skip callback records the seconds it is given.
			ads.OnAdSkipped((group, seconds) => shown = seconds);
			ads.Create(new Prefs(), null, new ReadyAds());
			// Two free levels, then the ad plays.
			for (int i = 0; i < 3; i++) ads.OnShowAd(new Zalvivo.CShowAd());
			// 5.5 seconds later the skip reports 5, so only whole seconds count and the fraction
			// is dropped.
			UnityEngine.Time.Advance(5.5f);
			ads.OnAdSkipped();
			Assert.Equal(5, shown);
		}
	}

	// The audio hooks' fades in this process: the volume buses and the message bus are statics.
	[Collection("Game")]
	public class AudioFadeTests
	{
		[Fact]
		public void PauseAndUnloadFadesGiveEachBusBackItsOwnVolume()
		{
			var buses = Zalvivo.Managers.AudioManager.ObjectReferences;
			var pause = new Zalvivo.NEnterPanel { type = Zalvivo.UI.UIPanelType.MENU_PAUSE };
			var resume = new Zalvivo.NExitPanel { type = Zalvivo.UI.UIPanelType.MENU_PAUSE };
			// Amb starts at 0.5, so a restore to its own volume can be told apart from a reset to
			// 1.
			buses.AmbController.SetVolume(0.5f);
			// Created only for its hookup to the bus, which the messages below reach.
			new Zalvivo.Managers.AudioHooks();
			try
			{
				// Paused, then left to the menu (unloaded) and the pause panel closed: both volumes come back.
				SollaVik.Messenger.Dispatch(pause);
				UnityEngine.EngineLoop.Step();
				SollaVik.Messenger.Dispatch(new Zalvivo.NLevelBeforeUnloading());
				SollaVik.Messenger.Dispatch(resume);
				UnityEngine.EngineLoop.Run(2f);
				Assert.Equal(1f, buses.SFXController.Volume);
				Assert.Equal(0.5f, buses.AmbController.Volume);
				// Paused during the unload's fade-out: silent while paused, the volumes from before it when resumed.
				SollaVik.Messenger.Dispatch(new Zalvivo.NLevelBeforeUnloading());
				UnityEngine.EngineLoop.Run(0.5f);
				SollaVik.Messenger.Dispatch(pause);
				UnityEngine.EngineLoop.Run(0.5f);
				Assert.Equal(0f, buses.SFXController.Volume);
				SollaVik.Messenger.Dispatch(resume);
				UnityEngine.EngineLoop.Step();
				Assert.Equal(1f, buses.SFXController.Volume);
				Assert.Equal(0.5f, buses.AmbController.Volume);
			}
			finally
			{
				// Both buses go back to 1, so later tests in the collection start from the same
				// volumes.
				buses.SFXController.SetVolume(1f);
				buses.AmbController.SetVolume(1f);
			}
		}
	}
}
