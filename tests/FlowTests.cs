using System;
using System.Linq;
using Xunit;
using static Game.Tests.PlayerRun;

namespace Game.Tests
{
	// The game's flow through the start: pick a level, play, pause, restart, menu, back key, focus, idle.
	public class FlowTests
	{
		const string Level = "click Node_01_01_first_light";

		[Fact]
		public void PickingANodeLoadsTheLevelAndShowsThePausePanel()
		{
			// A finger on the first node's screen point: the map camera starts at its left bound, the node left of the middle.
			var screen = Screens(PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 10", "tap 288 960", "wait 1", "show"))[0];
			Assert.Contains("[PausePanel]", screen);
			Assert.Contains("levelNumber: 1 - 1", screen);
			Assert.Contains("levelName: First light", screen);
			Assert.Contains("levelDescription: Set the hydro plant's output", screen);
			Assert.Contains("(Start", screen);
		}

		[Fact]
		public void StartPlaysPauseContinueRestartAndBackToTheMenu()
		{
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 10", Level, "wait 1", "click Start", "wait 2", "show",
				"click PauseButton", "show", "click Continue", "wait 1", "show", "click PauseButton", "click Restart", "wait 1", "show",
				"click PauseButton", "click Menu", "wait 1", "show");
			var s = Screens(output);
			Assert.Contains("[DefaultPanel]", s[0]);
			Assert.DoesNotContain("[PausePanel]", s[0]);
			// Continue and Restart, not Start: the level's clock has run.
			Assert.Contains("[PausePanel]", s[1]);
			Assert.Contains("(Continue)", s[1]);
			Assert.Contains("(Restart)", s[1]);
			Assert.DoesNotContain("[PausePanel]", s[2]);
			// Restart plays the level again at once.
			Assert.Contains("[DefaultPanel]", s[3]);
			Assert.DoesNotContain("[PausePanel]", s[3]);
			Assert.Contains("[NodeMapPanel]", s[4]);
			Assert.DoesNotContain("[DefaultPanel]", s[4]);
			Assert.DoesNotContain("Exception", output);
		}

		[Fact]
		public void BackKeyFollowsTheState()
		{
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 10", Level, "wait 1", "key Escape", "show",
				Level, "wait 1", "click Start", "wait 1", "key Escape", "show", "key Escape", "show", "key Escape");
			var s = Screens(output);
			// START: back to the menu; GAME: pause; PAUSE: back to the menu; MENU: quit.
			Assert.Contains("[NodeMapPanel]", s[0]);
			Assert.DoesNotContain("[PausePanel]", s[0]);
			Assert.Contains("(Continue)", s[1]);
			Assert.Contains("[NodeMapPanel]", s[2]);
			Assert.Contains("Application.Quit", output.Substring(output.LastIndexOf("> key Escape", StringComparison.Ordinal)));
		}

		[Fact]
		public void BackKeyOnTheLanguagePanelGoesBackToTheMenu()
		{
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 10", "click Settings/Open", "click Language", "wait 1", "key Escape", "wait 1", "show");
			Assert.Contains("[NodeMapPanel]", Screens(output)[0]);
			Assert.DoesNotContain("Application.Quit", output);
		}

		[Fact]
		public void LosingFocusDuringPlayOpensThePausePanel()
		{
			var s = Screens(PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 10", Level, "wait 1", "click Start", "wait 1", "focus off", "show"));
			Assert.Contains("[PausePanel]", s[0]);
			Assert.Contains("(Continue)", s[0]);
		}

		[Fact]
		public void IdleForReturnToMenuSecondsUnloadsTheLevel()
		{
			// returnToMenuSeconds is 60; the touch at 50 s starts the count again.
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 10", Level, "wait 1", "click Start", "wait 50", "tap 5 5",
				"wait 15", "show", "wait 50", "show");
			var s = Screens(output);
			Assert.Contains("[DefaultPanel]", s[0]);
			Assert.Contains("[NodeMapPanel]", s[1]);
			Assert.DoesNotContain("[DefaultPanel]", s[1]);
			Assert.DoesNotContain("Exception", output);
		}
	}

	// The clock's component run frame by frame in this process (the clock is static): with the other tests that use the engine.
	[Collection("Game")]
	public class GameClockTests
	{
		[Fact]
		public void PausedFlagOfTheClockComponentPausesAndResumesTheClock()
		{
			var go = new UnityEngine.GameObject("Clock");
			var clock = go.AddComponent<SollaVik.HyperTimeBehaviour>();
			UnityEngine.EngineLoop.Step();

			clock.paused = true;
			UnityEngine.EngineLoop.Step();
			bool pausedByFlag = SollaVik.HyperTime.paused;
			clock.paused = false;
			UnityEngine.EngineLoop.Step();
			UnityEngine.Object.DestroyImmediate(go);
			Assert.True(pausedByFlag);
			Assert.False(SollaVik.HyperTime.paused);
		}
	}
}
