// Level play (jobs 13-17, 26) through the start: weather, timeline events, repairs by workers, a tornado, the
// tutorial's markers, power pulses, progress to a win with stars, and the auto-player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Game.Tests.PlayerRun;

namespace Game.Tests
{
	public class PlayTests
	{
		// Wins the earlier levels with the cheat button so that the level's node is open, then starts the level.
		static string Run(string level, int won, params string[] commands)
		{
			var levels = new[] { "01_01_first_light", "01_02_windy_hill", "01_03_river_town", "01_04_storm", "02_01_border", "02_02_two_towns" };
			var win = levels.Take(won).SelectMany(Win);
			return PlayerRun.Run(PlayerRun.NewSaveDir(), new[] { "wait 6" }.Concat(win).Concat(new[] { "click Node_" + level, "wait 1", "click Start" }).Concat(commands).ToArray());
		}

		static string Progress(string screen)
		{
			return Regex.Match(screen, @"\[DefaultPanel\]\n  progressBar: (\d+)%").Groups[1].Value;
		}

		[Fact]
		public void WeatherIsRedrawnEveryFewSecondsAndChangesOutputAndLook()
		{
			var output = Run("01_04_storm", 3, "wait 1", "show", "wait 12", "show");
			var s = Screens(output);
			var play = output.Substring(output.IndexOf("> click Node_01_04_storm"));
			// Drawn when the level loads, then again every 5 s of play: the storm level's ranges give new values each time.
			var temperatures = Regex.Matches(play, @"Amb/General Temperature = (\S+)").Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(3, temperatures.Length);
			Assert.Equal(3, temperatures.Distinct().Count());
			// Wind and sun output follow the drawn wind speed and sunshine.
			Assert.True(Regex.Matches(play, @"Wind Production = (\S+)").Select(m => m.Groups[1].Value).Distinct().Count() > 1);
			Assert.True(Regex.Matches(play, @"Solar Production = (\S+)").Select(m => m.Groups[1].Value).Distinct().Count() > 1);
			// The look follows: sun light and the effects that emit.
			Assert.Contains("[Weather] light 0.11 heavySnowEffect", s[0]);
			Assert.Matches(@"\[Weather\] light 0\.\d\d", s[1]);
			Assert.NotEqual(Regex.Match(s[0], @"\[Weather\].*").Value, Regex.Match(s[1], @"\[Weather\].*").Value);
		}

		[Fact]
		public void BreakdownSendsTheWorkerWhoRepairsAndReturnsForTheNextBreakdown()
		{
			// River town has one worker: the breakdown at 30 % takes him, the one at 60 % needs him back.
			var output = Run("01_03_river_town", 2, "wait 10", "show", "wait 2", "click CloseCard", "wait 3", "show", "wait 5", "show", "wait 20", "show");
			var s = Screens(output);
			Assert.Contains("BREAKDOWN at 23,17", s[0]);
			Assert.Contains("Repair-In-Progress on Cable_Large", output);
			// Under construction: the repair's bar fills, the house behind it is cut off.
			Assert.Contains("BREAKDOWN at 23,17", s[1]);
			Assert.Contains("A house is not connected", s[1]);
			// Back on: the house is powered again.
			Assert.DoesNotContain("BREAKDOWN at 23,17", s[2]);
			Assert.DoesNotContain("not connected", s[2]);
			Assert.Contains("Sound stop: SFX/UI/Notification/Repair-In-Progress", output);
			// The returned worker repairs the second breakdown.
			Assert.Contains("Repair-In-Progress on Cable_Medium", output);
			Assert.DoesNotContain("SFX/UI/Error", output);
		}

		[Fact]
		public void TornadoCrossesItsColumnAndBreaksTheLinesItPasses()
		{
			// Storm: the map panned up so the lines run above the plant's dial and the cable size buttons, the wind line to
			// the houses (medium towers), the houses linked, the map panned further, the sun line; the tornado at 50 %
			// crosses column 20 from row 13 to 22.
			var build = new[] { "drag 540 800 540 1150" }.Concat(Cells("16 20")).Append("click BtnMedium")
				.Concat(Cells("17 20", "18 20", "19 20", "20 20", "21 20", "22 20", "23 20", "24 20",
				"10 10", "24 20")).Append("click BtnSmall").Concat(Cells("24 19", "24 18", "24 17", "10 10", "24 17", "24 16", "24 15", "10 10"))
				.Append("drag 540 800 540 1200").Concat(Cells("16 15", "17 15", "18 15", "19 15", "20 15", "21 15", "22 15", "23 15", "24 15", "10 10"));
			var output = Run("01_04_storm", 3, build.Concat(new[] { "wait 14", "show", "click CloseCard", "wait 3", "show", "wait 3", "show", "wait 3", "show" }).ToArray());
			var s = Screens(output);
			Assert.Contains("title: Storm warning", s[0]);
			Assert.Contains("tornado 20,14", s[1]);
			Assert.Contains("BREAKDOWN at 20,15", s[2]);
			Assert.DoesNotContain("BREAKDOWN at 20,20", s[2]);
			Assert.Contains("BREAKDOWN at 20,20", s[3]);
			Assert.Contains("LineBroken on Cable_Medium", output);
		}

		[Fact]
		public void TimelineAndMessageEventsToggleAButtonPauseShowACardAndSetConsumption()
		{
			// Windy hill: loading hides the small cable button (a level-loaded message trigger); the timeline shows it
			// at 20 %, pauses at 30 %, shows a card at 40 % and at 60 % moves 10 of demand from the wind plant's house
			// to the sun plant's; joining the two houses balances the grid again.
			var s = Screens(Run("01_02_windy_hill", 1, new[] { "show", "wait 1", "cell 18 20", "click BtnMedium", "cell 19 20", "cell 20 20", "cell 21 20",
				"cell 22 20", "cell 23 20", "cell 18 17", "cell 19 17", "cell 20 17", "cell 21 17", "cell 22 17", "cell 23 17", "cell 10 10",
				"wait 5", "show", "wait 5", "show", "wait 3", "show", "click PauseButton", "click Continue", "wait 5", "show",
				"click CloseCard", "wait 7", "show", "wait 5", "show", "cell 23 20", "wait 0.5", "click BtnSmall" }
				.Concat(Cells("23 19", "23 18", "23 17")).Concat(new[] { "wait 10", "show" }).ToArray()));
			Assert.DoesNotContain("BtnSmall", s[0]);
			Assert.Contains("(BtnSmall: 12)", s[1]);
			Assert.Equal("30", Progress(s[2]));
			Assert.Equal("30", Progress(s[3]));
			Assert.Contains("title: Windy day", s[4]);
			Assert.Equal("60", Progress(s[5]));
			Assert.Contains("hintText: Some grids have too little power, others too much", s[5]);
			// One island 10 over, the other 10 short (0.5 Hz each way) is inside the dead zone: progress holds.
			Assert.Equal("60", Progress(s[6]));
			Assert.Contains("[GameOverPanel]", s[7]);
		}

		[Fact]
		public void AHiddenCableSizeIsNotBuiltTheFirstShownSizeIs()
		{
			// Windy hill hides the small size at load: a tap beside the plant builds a medium tower.
			var s = Screens(Run("01_02_windy_hill", 1, "wait 1", "cell 18 20", "cell 19 20", "wait 1", "show"));
			Assert.DoesNotContain("BtnSmall", s[0]);
			Assert.Contains("[Selected] CABLE, MEDIUM at 19,20", s[0]);
		}

		[Fact]
		public void TutorialShowsTheTapMarkerThenTheSwipeMarkerAsThePlayerFollows()
		{
			var s = Screens(Run("01_01_first_light", 0, "wait 2", "show", "cell 20 17", "wait 1", "show", "drag 100 960 100 1120", "wait 1", "show",
				"cell 10 10", "wait 1", "show"));
			Assert.Contains("TapMarker at", s[0]);
			Assert.DoesNotContain("SwipeMarker", s[0]);
			// Tapped the plant: the swipe marker points at the output dial.
			Assert.DoesNotContain("TapMarker", s[1]);
			Assert.Contains("SwipeMarker at 100,860", s[1]);
			// Swiped: the marker goes; deselected with the output in its band, no marker comes back.
			Assert.DoesNotContain("Marker", s[2]);
			Assert.DoesNotContain("Marker", s[3]);
		}

		[Fact]
		public void BuildingTutorialPointsFromTheHouseAlongTheLineToThePlant()
		{
			// First line (Tutorial03): the marker points at the house, then at the cell above it; while the line is built with
			// towers left it points nowhere (not at the delete button), beside the plant at the plant, and the joined line ends it.
			var output = Run("02_03_first_line", 6, "wait 1", "show", "cell 20 17", "wait 0.5", "show", "cell 20 18", "wait 0.5", "show",
				"cell 20 19", "wait 0.5", "cell 20 20", "wait 0.5", "show", "cell 20 21", "wait 0.5", "show", "click PauseButton", "click Menu", "wait 2");
			var s = Screens(output);
			Assert.Contains("TapMarker at 540,690", s[0]);
			Assert.Contains("TapMarker at 540,781", s[1]);
			Assert.DoesNotContain("Marker", s[2]);
			Assert.Contains("TapMarker at 540,1047", s[3]);
			Assert.DoesNotContain("Marker", s[4]);
			// Leaving the level ends the tutorial before the grid is torn down.
			Assert.DoesNotContain("Exception", output);
		}

		[Fact]
		public void PulsesRunAlongThePoweredLineToTheHouse()
		{
			// First light's line: plant 20,17, towers 21,17 and 22,17, house 23,17; one pulse a second while power flows.
			var s = Screens(Run("01_01_first_light", 0, Enumerable.Range(0, 22).SelectMany(i => new[] { "wait 0.2", "show" }).ToArray()));
			var cells = s.Select(x => Regex.Match(x, @"\[Map\] pulse (\S+)").Groups[1].Value).Select(c => c == "" ? "-" : c).ToArray();
			var path = cells.Where((c, i) => i == 0 || c != cells[i - 1]);
			Assert.Contains("20,17 21,17 22,17 23,17 - 20,17", string.Join(" ", path));
		}

		[Fact]
		public void BalancedGridFillsProgressToAWinWithStarsScoreAndTimeAndTheBestIsKept()
		{
			var dir = PlayerRun.NewSaveDir();
			var s = Screens(PlayerRun.Run(dir, "wait 6", "click Node_01_01_first_light", "wait 1", "click Start", "wait 2", "show",
				"cell 20 17", "drag 100 960 100 1120", "cell 10 10", "wait 5", "show", "wait 20", "show", "click Menu", "wait 3", "show"));
			Assert.Equal("0", Progress(s[0]));
			Assert.Contains("hintText: Too little power: raise production", s[0]);
			Assert.DoesNotContain("hintText", s[1].Split("[NotificationPanel]")[0]);
			Assert.InRange(int.Parse(Progress(s[1])), 20, 40);
			Assert.Contains("[GameOverPanel]", s[2]);
			Assert.Contains("labelTime: 00:17", s[2]);
			Assert.Contains("threeStarEnabled", s[2]);
			Assert.Contains("labelScore: 856 725", s[2]);
			Assert.Contains("labelBestScore: Best: 856 725", s[2]);
			Assert.Contains("node 01_01_first_light: 1 Complete stars 3", s[3]);
			Assert.Contains("node 01_02_windy_hill: 2 Open", s[3]);
			Assert.Contains("Gate_1: 7 stars to go", s[3]);
			// Kept: on a new start with the same save a worse win leaves the best and the stars as they were.
			var again = Screens(PlayerRun.Run(dir, "wait 6", "show", "click Node_01_01_first_light", "wait 1", "click Start", "wait 1", "click BtnCheat", "wait 1", "show"));
			Assert.Contains("node 01_01_first_light: 1 Complete stars 3", again[0]);
			Assert.Contains("labelScore:  100", again[1]);
			Assert.Contains("labelBestScore: Best: 856 725", again[1]);
		}

		[Fact]
		public void StarsFollowTheTimeTakenToWin()
		{
			// First light: three stars within 30 s, two within 60 s. Balanced only after 35 s, it is won at 53 s.
			var s = Screens(Run("01_01_first_light", 0, "wait 35", "cell 20 17", "drag 100 960 100 1120", "cell 10 10", "wait 20", "show"));
			Assert.Contains("labelTime: 00:5", s[0]);
			Assert.Contains("twoStarEnabled", s[0]);
			Assert.Contains("threeStarDisabled", s[0]);
		}

		[Fact]
		public void AutoPlayerBuildsItsLinesWinsAndPlaysAgain()
		{
			var output = PlayerRun.RunWith(new Dictionary<string, string> { { "AUTO_PLAYER", "1" } }, PlayerRun.NewSaveDir(), "wait 10", "show", "wait 90");
			// The first round shows the level alone, as when a player picks it.
			Assert.Contains("[DefaultPanel]", Screens(output)[0]);
			Assert.DoesNotContain("[MenuPanel]", Screens(output)[0]);
			Assert.Equal(16, Regex.Matches(output.Split("Level/Complete/Puzzle")[0], "(?m)^Sound play: SFX/Tiles/DropTile on Cable_Small").Count);
			Assert.Contains("ConnectLine on Consumer_Large", output);
			Assert.Equal(2, Regex.Matches(output, "event Level/Complete/Puzzle").Count);
			Assert.True(Regex.Matches(output, "event Level/Start/Puzzle").Count >= 3);
			Assert.DoesNotContain("Exception", output);
		}
	}

	// Parts of play on scene objects, in this process with the engine stand-in (so with the other tests that use it).
	[Collection("Game")]
	public class PlayPartTests
	{
		// Runs a frame so that the parts' Start subscribes them, destroys the root, then runs a frame to let the destroy happen.
		static void StartThenDestroy(UnityEngine.GameObject root)
		{
			UnityEngine.EngineLoop.Step();
			UnityEngine.Object.Destroy(root);
			UnityEngine.EngineLoop.Step();
		}

		[Fact]
		public void ASwipeMarkerWhoseUiTargetIsMissingIsSkipped()
		{
			new Assets.Scripts.EventSystem.Events.ShowSwipeMarker { uiHierarchyPath = "UI/NoSuchPanel", Anchor = Assets.Scripts.EventSystem.Events.ShowSwipeMarker.type.GUI }.Activate();
		}

		[Fact]
		public void DestroyedScoreDisplayProducerParticlesAndFarPlaneHearNoMore()
		{
			var root = new UnityEngine.GameObject("Parts");
			var hud = new UnityEngine.GameObject("Score");
			var emitter = new UnityEngine.GameObject("EmitterHolder");
			var plane = new UnityEngine.GameObject("FarPlane");
			foreach (var go in new[] { hud, emitter, plane }) go.transform.SetParent(root.transform);
			var label = hud.AddComponent<UnityEngine.UI.Text>();
			hud.AddComponent<ScoreDisplay>().scoreLabel = label;
			var smoke = emitter.AddComponent<UnityEngine.ParticleSystem>();
			emitter.AddComponent<ProducerParticles>().particles = smoke;
			plane.AddComponent<PositionAtFarFrustum>();
			StartThenDestroy(root);

			SollaVik.Messenger.Dispatch(new Zalvivo.NScoreUpdated { score = 7 });
			SollaVik.Messenger.Dispatch(new Zalvivo.NLevelBeforeUnloading());
			SollaVik.Messenger.Dispatch(new Zalvivo.NCameraPositionChange());
			Assert.NotEqual("7", label.text);
			Assert.True(smoke.enableEmission);
			Assert.Equal(UnityEngine.Vector3.zero, plane.transform.position);
		}

		[Fact]
		public void ARemovedBrokenMastLosesItsSparksAndADestroyedMastMakesNoMore()
		{
			var mast = new UnityEngine.GameObject("Mast");
			new UnityEngine.GameObject("Powerlines").transform.SetParent(mast.transform);
			var cable = mast.AddComponent<Zalvivo.Behaviours.Entities.CableBehaviour>();
			mast.AddComponent<UnityEngine.Animator>().states = new[] { new UnityEngine.Animator.State { tag = "AnimationComplete" } };
			mast.GetComponent<UnityEngine.Animator>().Rebind();
			var sparks = new UnityEngine.GameObject("Sparks");
			sparks.AddComponent<UnityEngine.ParticleSystem>();
			var anim = mast.AddComponent<MastAnimationBehaviour>();
			anim.overloadParticlePrefab = sparks;
			anim.overloadPoint = mast.transform;
			UnityEngine.EngineLoop.Step();

			SollaVik.Messenger.Dispatch(new Zalvivo.NBreakDownEntity { entity = cable });
			Assert.NotNull(UnityEngine.GameObject.Find("Sparks(Clone)"));
			SollaVik.Messenger.Dispatch(new Zalvivo.NRemovedEntity { entity = cable });
			UnityEngine.EngineLoop.Run(6);
			Assert.Null(UnityEngine.GameObject.Find("Sparks(Clone)"));

			StartThenDestroy(mast);
			SollaVik.Messenger.Dispatch(new Zalvivo.NOverloadedEntity { entity = cable });
			Assert.Null(UnityEngine.GameObject.Find("Sparks(Clone)"));
			UnityEngine.Object.Destroy(sparks);
		}

		[Fact]
		public void ADisposedRepairerTakesNoMoreRepairRequests()
		{
			int asked = 0;
			SollaVik.Messenger.MessageDelegate<Zalvivo.QCurrencyAvailable> onAsk = m => asked++;
			SollaVik.Messenger.AddListener(onAsk);
			new Zalvivo.Managers.EntityRepairer().Dispose();
			SollaVik.Messenger.Dispatch(new Zalvivo.QRepairRequest());
			SollaVik.Messenger.RemoveListener(onAsk);
			Assert.Equal(0, asked);
		}
	}
}
