/*
 * Drives the game through PlayerRun scripts of clicks, cell taps, drags and waits, then checks the
 * text screens that the show commands print, indexed in the order of those shows. Each end-to-end
 * run starts from a new save directory, so any progress comes only from its own Win sequences and
 * cheat wins. The second class builds single panels and node-map parts in this process instead. It
 * wires their fields by hand or by reflection while the root is inactive, then drives them through
 * the static Messenger and Unity button events. Those tests share the Game collection, so they run
 * one at a time with the others in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Game.Tests.PlayerRun;

namespace Game.Tests
{
	// The UI panels through the start: node map and level list, pause panel, HUD, info panels and the output dial,
	// event cards, notifications, game over, modal window and menu expander.
	public class PanelTests
	{
		/// <summary>
		/// Each run gets a fresh save directory and starts with wait 6 before the parts' commands.
		/// The parts are flattened in order, so literal command arrays and Win sequences can be
		/// mixed in one call.
		/// </summary>
		static string Run(params IEnumerable<string>[] parts)
		{
			return PlayerRun.Run(PlayerRun.NewSaveDir(), new[] { "wait 6" }.Concat(parts.SelectMany(p => p)).ToArray());
		}

		[Fact]
		public void StarsFlyToTheGateWhichOpensTheNextWorldAndTheLevelListLocksByStarGroups()
		{
			// There are five shows: the fresh map, the map after clicking the closed second node,
			// the map after the first win, the map after the whole first world, and the next
			// world's first level.
			var s = Screens(Run(new[] { "show", "click Node_01_02_windy_hill", "wait 1", "show" }, Win("01_01_first_light"), new[] { "show" },
				Win("01_02_windy_hill"), Win("01_03_river_town"), Win("01_04_storm"), new[] { "show", "click Node_02_01_border", "wait 1", "show" }));
			// Before any win the gate has 0 of its 10 stars, and the level list is locked.
			Assert.Contains("node 01_02_windy_hill: 2 Closed stars 0", s[0]);
			Assert.Contains("Gate_1: 10 stars to go, locked", s[0]);
			Assert.Contains("(Level: 4)", s[0]);
			Assert.Contains("(Locked)", s[0]);
			Assert.Contains("lockedInfoText: 0 of 10 stars", s[0]);
			// A closed node refuses: still the menu.
			Assert.DoesNotContain("[PausePanel]", s[1]);
			// The first win's 3 stars leave 10 - 3 = 7 to go and open the second node.
			Assert.Contains("node 01_01_first_light: 1 Complete stars 3", s[2]);
			Assert.Contains("node 01_02_windy_hill: 2 Open stars 0", s[2]);
			Assert.Contains("Gate_1: 7 stars to go, locked", s[2]);
			Assert.Contains("Star3", s[2]);
			Assert.Contains("totalStarsText: 3", s[2]);
			// After the world's four wins the gate is open, and the next world's first node
			// becomes Open.
			Assert.Contains("Gate_1: 0 stars to go, open", s[3]);
			Assert.Contains("node 02_01_border: 1 Open stars 0", s[3]);
			Assert.DoesNotContain("(Locked)", s[3]);
			// Clicking that node loads level 2 - 1 with a zero score.
			Assert.Contains("levelNumber: 2 - 1", s[4]);
			Assert.Contains("scoreLabel: 0", s[4]);
		}

		[Fact]
		public void PausePanelShowsHighscoreForBundledLevelsAndTheEditorButtonWhenPlayTesting()
		{
			// s[0] is a bundled level before Start. s[1] is the pause panel of the level
			// play-tested from the editor, reached after Menu, OK and EditorPlay.
			var s = Screens(Run(new[] { "click Node_01_01_first_light", "wait 1", "show", "click Menu", "wait 1",
				"click EditorBtn", "wait 1", "click OK", "wait 1", "click EditorPlay", "wait 2", "show" }));
			Assert.Contains("(Highscore)", s[0]);
			Assert.Contains("(Menu)", s[0]);
			// Play-testing swaps Highscore and Menu for the Editor button and gives the level the
			// editor's own name.
			Assert.Contains("[PausePanel]", s[1]);
			Assert.Contains("(Editor)", s[1]);
			Assert.DoesNotContain("(Highscore)", s[1]);
			Assert.DoesNotContain("(Menu)", s[1]);
			Assert.Contains("levelName: Your level", s[1]);
		}

		[Fact]
		public void HudShowsProgressScoreAnArrowPerPlantAndHouseTheCableCountsAndPause()
		{
			var hud = Screens(Run(new[] { "click Node_01_01_first_light", "wait 1", "click Start", "wait 2", "show" }))[0];
			// The screen is cut at the notification panel, so the checks see only the HUD.
			hud = hud.Substring(0, hud.IndexOf("[NotificationPanel]"));
			Assert.Contains("progressBar: 0%", hud);
			Assert.Contains("hintText: Too little power: raise production", hud);
			// Splitting on the text and subtracting one counts its occurrences: exactly two
			// arrows, both at 0.00.
			Assert.Equal(2, hud.Split("HzArrow(Clone) at 0.00").Length - 1);
			// The small cable button carries its count of 4, and no medium cable is offered here.
			Assert.Contains("(BtnSmall: 4)", hud);
			Assert.DoesNotContain("BtnMedium", hud);
			Assert.Matches("scoreLabel: \\d+", hud);
			Assert.Contains("(PauseButton)", hud);
		}

		[Fact]
		public void OutputDialOpensAtThePlantsOutputAndANudgeMovesItALittle()
		{
			// First light's plant gives 20 of 100: the dial opens at 2,0; a 40-pixel nudge up takes both to 2,4.
			var s = Screens(Run(new[] { "click Node_01_01_first_light", "wait 1", "click Start", "wait 1", "cell 20 17", "wait 1", "show",
				"drag 100 960 100 1000", "wait 1", "show" }));
			// The plant's own icon and the dial read the same.
			Assert.Contains("mainValueText: 2\n  decimalValueText: ,0", s[0].Substring(s[0].IndexOf("PRODUCER at 20,17")).Split("(selectButton)")[0]);
			Assert.Contains("mainValueText: 2\n  decimalValueText: ,0", s[0].Substring(s[0].IndexOf("[PowerPlantInfoPanel]")));
			// The icon block is cut from the plant's entry to its select button, and the dial from
			// the panel's header onward, so each value is read from its own place.
			Assert.Contains("mainValueText: 2\n  decimalValueText: ,4", s[1].Substring(s[1].IndexOf("PRODUCER at 20,17")).Split("(selectButton)")[0]);
			Assert.Contains("mainValueText: 2\n  decimalValueText: ,4", s[1].Substring(s[1].IndexOf("[PowerPlantInfoPanel]")));
		}

		[Fact]
		public void OutputDialSetsAnEditablePlantAndSwitchesAWindPlantOff()
		{
			// s[0] and s[1] are first light before and after a 160-pixel drag up. A cheat win,
			// Next and Start then load the next level, where s[2] and s[3] show its wind plant at
			// 18,20 before and after an 800-pixel drag down.
			var s = Screens(Run(new[] { "click Node_01_01_first_light", "wait 1", "click Start", "wait 1", "cell 20 17", "wait 1", "show",
				"drag 100 960 100 1120", "wait 4", "show", "click BtnCheat", "wait 1", "click Next", "wait 1", "click Start", "wait 1",
				"cell 18 20", "wait 1", "show", "drag 100 1100 100 300", "wait 2", "show" }));
			Assert.Contains("[PowerPlantInfoPanel]", s[0]);
			Assert.Contains("mainValueText: 2", s[0]);
			// Unbalanced: the lamp flashes red between Hz colours, never green.
			Assert.Contains("hzDisplayLamp: ", s[0]);
			Assert.DoesNotContain("hzDisplayLamp: green", s[0]);
			// After the drag the panel reads 4 and the lamp turns green.
			Assert.Contains("mainValueText: 4", s[1].Substring(s[1].IndexOf("[PowerPlantInfoPanel]")));
			Assert.Contains("hzDisplayLamp: green", s[1]);
			// The dial's drag is the dial's: the map does not pan under it.
			Assert.Contains("[Camera] at 0.0,0.0", s[1]);
			// Balanced: both arrows in the middle of the Hz meter and the progress bar fills.
			Assert.Equal(2, s[1].Split("HzArrow(Clone) at 0.50").Length - 1);
			Assert.DoesNotContain("progressBar: 0%", s[1].Split("[NotificationPanel]")[0]);
			// In the next level the wind plant reads On until it is dragged down, then Off with a
			// black lamp.
			Assert.Contains("entityTitle: Wind power plant", s[2]);
			Assert.Contains("onOffText: On", s[2]);
			Assert.Contains("onOffText: Off", s[3]);
			Assert.Contains("hzDisplayLamp: black", s[3]);
		}

		[Fact]
		public void TransformerSizeButtonShowsTheCountAndBuildsOne()
		{
			// s[0] is river town at start, with one transformer to build. s[1] comes after
			// selecting 25,17, pressing the button and tapping 25,16.
			var s = Screens(Run(Win("01_01_first_light"), Win("01_02_windy_hill"), new[] { "click Node_01_03_river_town", "wait 1", "click Start", "wait 1",
				"show", "cell 25 17", "wait 1", "click BtnTransformer", "cell 25 16", "wait 1", "show" }));
			Assert.Contains("(BtnTransformer: 1)", s[0]);
			// The new transformer stands on the tapped cell and is selected, and the count drops
			// from 1 to 0.
			Assert.Contains("[Selected] TRANSFORMER at 25,16", s[1]);
			Assert.Contains("(BtnTransformer: 0)", s[1]);
		}

		[Fact]
		public void TimelineEventCardPausesTheGameUntilClosed()
		{
			// The breakdown card is up after wait 10 (s[0]). Five more waits pass (s[1]), then the
			// card is closed and three waits pass (s[2]).
			var s = Screens(Run(Win("01_01_first_light"), Win("01_02_windy_hill"),
				new[] { "click Node_01_03_river_town", "wait 1", "click Start", "wait 10", "show", "wait 5", "show", "click CloseCard", "wait 3", "show" }));
			Assert.Contains("title: Breakdown!", s[0]);
			Assert.Contains("(CloseCard)", s[0]);
			Assert.Contains("BREAKDOWN at 23,17", s[0]);
			// Paused: nothing moves while the card is open, the repair neither.
			Assert.Equal(s[0].Split("[GUI]")[0], s[1].Split("[GUI]")[0]);
			Assert.DoesNotContain("title: Breakdown!", s[2]);
			// The text after BREAKDOWN up to its select button differs once the card is closed, so
			// the repair has moved on.
			Assert.NotEqual(s[1].Split("BREAKDOWN")[1].Split("(selectButton)")[0], s[2].Split("BREAKDOWN")[1].Split("(selectButton)")[0]);
		}

		[Fact]
		public void NotificationsShowShortageNotConnectedAndAResidentOpinion()
		{
			// s[0] comes after four waits. Then whatever stands at 22,17 is deleted, and a tap on
			// 10,10 comes before s[1].
			var output = Run(new[] { "click Node_01_01_first_light", "wait 1", "click Start", "wait 4", "show", "cell 22 17", "wait 1",
				"click BtnDelete", "wait 1", "cell 10 10", "wait 2", "show" });
			var s = Screens(output);
			// The house at 23,17 reports too little power with the electricity icon while the
			// plant stands at 20,17, and the popup sound plays on the large consumer.
			Assert.Contains("POWER_SHORTAGE at 23,17", s[0]);
			Assert.Contains("icon IconElectricity", s[0]);
			Assert.Contains("PRODUCER at 20,17", s[0]);
			Assert.Contains("Sound play: SFX/UI/Notification/Popup/Open on Consumer_Large", output);
			// With the line cut, the notice at 21,17 becomes not connected, with the connect icon.
			Assert.Contains("NOT_CONNECTED at 21,17", s[1]);
			Assert.Contains("icon IconConnect", s[1]);
		}

		[Fact]
		public void AShortHouseGetsItsShortageIconBackAndSpeaksAgain()
		{
			// The resident speaks, the plant is tapped (the line closes), raised to power the house, then cut to nothing.
			var output = Run(new[] { "click Node_01_01_first_light", "wait 1", "click Start", "wait 3", "cell 20 17", "drag 100 960 100 1200",
				"wait 3", "drag 100 960 100 300", "cell 10 10", "wait 1", "show", "wait 10" });
			Assert.Contains("POWER_SHORTAGE at 23,17", Screens(output)[0]);
			// Only the output after the last tap is searched, so this popup is a second one and
			// not the first shortage's.
			Assert.Contains("Popup/Open on Consumer_Large", output.Substring(output.IndexOf("> cell 10 10")));
		}

		[Fact]
		public void GameOverShowsTheResultAndNextRetryAndMenuWork()
		{
			// s[0] is game over after a cheat win, and s[1] the next level after Next. s[2] is
			// that level after another cheat win and Retry, and s[3] the map after a third cheat
			// win and Menu.
			var s = Screens(Run(new[] { "click Node_01_01_first_light", "wait 1", "click Start", "wait 1", "click BtnCheat", "wait 1", "show",
				"click Next", "wait 1", "show", "click Start", "wait 1", "click BtnCheat", "wait 1", "click Retry", "wait 2", "show",
				"click BtnCheat", "wait 1", "click Menu", "wait 3", "show" }));
			// Game over names the level and shows the score of 100, also as best, plus the time
			// and three stars.
			Assert.Contains("labelLevel: 1 - 1 : First light", s[0]);
			Assert.Contains("labelScore:  100", s[0]);
			Assert.Contains("labelBestScore: Best:  100", s[0]);
			Assert.Contains("labelTime: 13:37", s[0]);
			Assert.Contains("threeStarEnabled", s[0]);
			Assert.Contains("levelNumber: 1 - 2", s[1]);
			// Retry returns to play with neither the game-over panel nor the pause panel left
			// open.
			Assert.Contains("[DefaultPanel]", s[2]);
			Assert.DoesNotContain("[GameOverPanel]", s[2]);
			Assert.DoesNotContain("[PausePanel]", s[2]);
			// After the retried win, windy hill counts as complete with 3 stars.
			Assert.Contains("node 01_02_windy_hill: 2 Complete stars 3", s[3]);
		}

		[Fact]
		public void ModalWindowOkAndCancelAndTheMenuExpanderOpensAndCloses()
		{
			// s[0] and s[1] show the settings expander opened and closed, and s[2] the editor's
			// notice. s[3] is the reset confirmation after OK and EditorReset, and s[4] follows
			// Cancel.
			var s = Screens(Run(new[] { "click Settings/Open", "wait 1", "show", "click Settings/Close", "wait 1", "show",
				"click EditorBtn", "wait 1", "show", "click OK", "wait 1", "click EditorReset", "wait 1", "show", "click Cancel", "wait 1", "show" }));
			Assert.Contains("(Close)", s[0]);
			Assert.DoesNotContain("(Open)", s[0]);
			Assert.Contains("(Open)", s[1]);
			Assert.Contains("[ModalWindow]", s[2]);
			// A notice has only OK, while the confirmation relabels OK as Reset and adds Cancel.
			Assert.Contains("(OK: OK)", s[2]);
			Assert.DoesNotContain("(Cancel", s[2]);
			Assert.Contains("(OK: Reset)", s[3]);
			Assert.Contains("(Cancel: Cancel)", s[3]);
			Assert.DoesNotContain("[ModalWindow]", s[4]);
		}
	}

	// Panels and node-map parts built in this process, for what the start's scenes never lay out (a chained dialog,
	// a button with an icon, a gate opened before its stars, a destroyed node map).
	[Collection("Game")]
	public class PanelPartsTests
	{
		/// <summary>
		/// Makes a child holding a RectTransform, keeping local placement since worldPositionStays
		/// is false, and returns its T. When T is RectTransform, the component just added is
		/// returned instead of adding a second one.
		/// </summary>
		static T Add<T>(string name, UnityEngine.Transform parent) where T : UnityEngine.Component
		{
			var go = new UnityEngine.GameObject(name);
			go.AddComponent<UnityEngine.RectTransform>().SetParent(parent, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>
		/// Writes a non-public instance field by name. If the name is not found, GetField returns
		/// null and the call throws a NullReferenceException.
		/// </summary>
		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
		}

		[Fact]
		public void ADialogOpenedFromAnotherDialogsOkOrCancelKeepsItsOwnCallback()
		{
			var root = new UnityEngine.GameObject("ModalRoot");
			// The root stays inactive while the fields are wired, so the window's Awake and
			// OnEnable run with them already set.
			root.SetActive(false);
			var modal = Add<Zalvivo.UI.ModalWindow>("ModalWindow", root.transform);
			modal.message = Add<TMPro.TextMeshProUGUI>("message", modal.transform);
			modal.btnOK = Add<UnityEngine.UI.Button>("OK", modal.transform);
			modal.labelBtnOK = Add<UnityEngine.UI.Text>("Text", modal.btnOK.transform);
			modal.btnCancel = Add<UnityEngine.UI.Button>("Cancel", modal.transform);
			modal.labelBtnCancel = Add<UnityEngine.UI.Text>("Text", modal.btnCancel.transform);
			modal.background = Add<UnityEngine.UI.Image>("background", modal.transform);
			root.SetActive(true);

			var pressed = new List<string>();
			// The first OK opens a second window from inside its own callback. The second click
			// must run the second window's callback, not the first one again.
			SollaVik.Messenger.Dispatch(new Zalvivo.COpenModalWindow { OnOK = () => SollaVik.Messenger.Dispatch(new Zalvivo.COpenModalWindow { OnOK = () => pressed.Add("second OK") }) });
			modal.btnOK.onClick.Invoke();
			modal.btnOK.onClick.Invoke();
			// The same chain runs through Cancel, with the Cancel button shown.
			SollaVik.Messenger.Dispatch(new Zalvivo.COpenModalWindow { showCancel = true, OnCancel = () => SollaVik.Messenger.Dispatch(new Zalvivo.COpenModalWindow { showCancel = true, OnCancel = () => pressed.Add("second Cancel") }) });
			modal.btnCancel.onClick.Invoke();
			modal.btnCancel.onClick.Invoke();
			// Exactly these two entries, in order, means each first callback ran once and each
			// second one was kept.
			Assert.Equal(new[] { "second OK", "second Cancel" }, pressed);
			UnityEngine.Object.DestroyImmediate(root);
		}

		[Fact]
		public void ATextBoxWhoseButtonHasAnIconAfterItsLabelShowsTheLabel()
		{
			var root = new UnityEngine.GameObject("TextboxRoot");
			root.SetActive(false);
			root.AddComponent<UnityEngine.Canvas>();
			var box = Add<Zalvivo.UI.Textbox>("Textbox", root.transform);
			box.scaler = root.AddComponent<UnityEngine.UI.CanvasScaler>();
			box.square = Add<UnityEngine.RectTransform>("square", box.transform);
			box.arrow = Add<UnityEngine.RectTransform>("arrow", box.transform);
			box.text = Add<UnityEngine.UI.Text>("text", box.transform);
			box.button = Add<UnityEngine.UI.Button>("button", box.transform);
			// The label is the button's first text child and an icon follows it, and the shown
			// label must land on this label.
			var label = Add<UnityEngine.UI.Text>("label", box.button.transform);
			Add<UnityEngine.UI.Image>("icon", box.button.transform);
			root.SetActive(true);

			// The box points at square and asks for a button labelled Next.
			SollaVik.Messenger.Dispatch(new Zalvivo.CShowTextBox { uiElement = box.square, text = "Build a cable", buttonLabel = "Next", showButton = true });
			Assert.Equal("Next", label.text);
			UnityEngine.Object.DestroyImmediate(root);
		}

		[Fact]
		public void AGateOpenedBeforeItsStarsStaysClosedUntilTheyAreComplete()
		{
			var root = new UnityEngine.GameObject("GateRoot");
			root.SetActive(false);
			var gate = Add<Zalvivo.NodeMenu.NodeGateBehaviour>("Gate", root.transform);
			// The gate needs 10 stars, and its animator, label and diamond are private fields set
			// by reflection.
			Set(gate, "requiredStars", 10);
			Set(gate, "animator", Add<UnityEngine.Animator>("Padlock", gate.transform));
			Set(gate, "label", Add<TMPro.TextMeshPro>("label", gate.transform));
			Set(gate, "diamond", Add<UnityEngine.SpriteRenderer>("diamond", gate.transform));
			var lines = gate.GetType().GetField("powerLines", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(gate);
			Set(lines, "linesParent", gate.transform);
			// opened counts each firing of the gate's private onOpenGate event, which is reached
			// by reflection.
			int opened = 0;
			((UnityEngine.Events.UnityEvent)gate.GetType().GetField("onOpenGate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(gate)).AddListener(() => opened++);
			root.SetActive(true);

			// Opening the node first, and then 3 stars, must not fire the event. Stars reaching
			// the 10 required must fire it exactly once.
			gate.OpenNode();
			gate.AddStars(3);
			Assert.Equal(0, opened);
			gate.AddStars(10);
			Assert.Equal(1, opened);
			UnityEngine.Object.DestroyImmediate(root);
		}

		[Fact]
		public void ADestroyedNodeMapLeavesNoListenersBehind()
		{
			// The camera is disabled and given a physics raycaster, then placed in the map's
			// private cam field.
			var cam = new UnityEngine.GameObject("NodeMapCamera").AddComponent<UnityEngine.Camera>();
			cam.gameObject.AddComponent<UnityEngine.EventSystems.PhysicsRaycaster>();
			cam.enabled = false;
			var map = new UnityEngine.GameObject("NodeMap");
			// The map stays inactive until the gates and the camera follow are added, so all three
			// components are enabled together.
			map.SetActive(false);
			Set(map.AddComponent<Zalvivo.NodeMenu.NodeMap>(), "cam", cam);
			var gates = map.AddComponent<Zalvivo.NodeMenu.NodeMapGates>();
			var follow = map.AddComponent<Zalvivo.NodeMenu.NodeMapCameraFollow>();
			map.SetActive(true);

			UnityEngine.Object.DestroyImmediate(map);
			// Reads the Messenger's private static lookup and checks that no key delegate targets
			// the destroyed gates or camera-follow component.
			var lookup = (System.Collections.IDictionary)typeof(SollaVik.Messenger).GetField("delegateNonPersistentLookup", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
			Assert.DoesNotContain(lookup.Keys.Cast<Delegate>(), d => d.Target == (object)gates || d.Target == (object)follow);
			UnityEngine.Object.DestroyImmediate(cam.gameObject);
		}
	}
}
