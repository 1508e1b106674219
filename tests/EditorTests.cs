/*
 * Drives the game through editor flows and checks the printed screens and the Draft folder written
 * into the save folder. Most tests go through the local Run, which prepends PlaceHouse so that
 * every run starts with a medium house at 5,5. Tests that need a different opening call
 * PlayerRun.Run directly. Each test uses its own save folder unless it reopens the same one to
 * check what was kept.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Game.Tests.PlayerRun;

namespace Game.Tests
{
	// The level editor's jobs, played through the start: open, place, lift, rotate/resize, delete, config, reset, play-test, back.
	public class EditorTests
	{
		// Opens the editor from the menu, closes the welcome modal and places a medium house on cell 5,5.
		static readonly string[] PlaceHouse = { "wait 6", "click EditorBtn", "wait 2", "click ModalWindow/OK",
			"dragto ThumbHouseMedium 5 5", "click IconDrop", "wait 1" };

		/// <summary>
		/// This Run hides PlayerRun.Run, even though PlayerRun is statically imported. That is why
		/// calls without PlaceHouse must spell out PlayerRun.Run.
		/// </summary>
		static string Run(string dir, params string[] more) { return PlayerRun.Run(dir, PlaceHouse.Concat(more).ToArray()); }

		[Fact]
		public void OpenFromMenuLoadsTheDefaultLevelAndWelcomes()
		{
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 6", "click EditorBtn", "wait 2", "show");
			Assert.Contains("[LevelEditor]", output);
			Assert.Contains("Label: Houses", output);
			Assert.Contains("message: Welcome to the level editor!", output);
		}

		[Fact]
		public void PressAndDragFromTheToolbarPlacesTheEntity()
		{
			var output = PlayerRun.Run(PlayerRun.NewSaveDir(), "wait 6", "click EditorBtn", "wait 2", "click ModalWindow/OK",
				"dragto ThumbHouseMedium 5 5", "show", "click IconDrop", "wait 1", "cell 5 5", "show");
			Assert.Contains("context menu: IconSmall IconMedium IconLarge IconRotate IconDrop", output);
			Assert.Contains("[Selected] CONSUMER, MEDIUM at 5,5", output);
		}

		[Fact]
		public void HoldingLiftsAndDropsElsewhereThenTheTutorialIsDone()
		{
			// Holding the cell for 1 s lifts the house, and dragcell moves it from 5,5 to 8,8.
			// After the editor is reopened, the test expects the tutorial hint in place of the
			// welcome.
			var output = Run(PlayerRun.NewSaveDir(), "cell 5 5", "holdcell 5 5 1", "dragcell 5 5 8 8", "click IconDrop", "wait 1", "show",
				"click ModalWindow/OK", "click EditorMenu", "wait 1", "click EditorBtn", "wait 2", "show");
			Assert.Contains("[Selected] CONSUMER, MEDIUM at 8,8", output);
			Assert.Contains("message: Press Play to test your level.", output);
			Assert.DoesNotContain("message: Welcome", output);
		}

		[Fact]
		public void ContextMenuResizesAndRotates()
		{
			var dir = PlayerRun.NewSaveDir();
			var output = Run(dir, "cell 5 5", "holdcell 5 5 1", "click IconLarge", "click IconRotate", "click IconDrop", "wait 1",
				"cell 5 5", "show", "click EditorPlay", "wait 2");
			Assert.Contains("[Selected] CONSUMER, LARGE at 5,5", output);
			var data = File.ReadAllText(Path.Combine(dir, "Draft", "data.json"));
			// Spaces are removed first so the check does not depend on how the draft's JSON is
			// indented.
			Assert.Contains("\"_rotation\":1", data.Replace(" ", ""));
		}

		[Fact]
		public void DeleteRemovesTheSelectedEntity()
		{
			var output = Run(PlayerRun.NewSaveDir(), "cell 5 5", "show", "click EditorDelete", "wait 1", "cell 5 5", "show");
			// Only the show before the delete may list a selection. The show after tapping the
			// same cell must have none.
			Assert.Single(output.Split('\n'), l => l.Contains("[Selected]"));
		}

		[Fact]
		public void ConfigPanelSetsEventsAndBudgetsCountsPlacedPiecesAndReadsBadTextAsZero()
		{
			var dir = PlayerRun.NewSaveDir();
			var output = Run(dir, "click EditorConfig", "click ModalWindow/OK", "set Events 3", "set smallInput 120", "show",
				"set transformerInput 1", "show", "set smallInput abc", "set mediumInput", "show", "click EditorMenu", "wait 1");
			// s[0], s[1] and s[2] are read as the screens printed by the three show commands, in
			// order.
			var s = Screens(output);
			Assert.Contains("Events: 3", s[0]);
			// Asking for 120 towers reads back as 99. With the placed house, that reaches the
			// limit of 100 without passing it.
			Assert.Contains("smallInput: 99", s[0]);
			// The placed house and 99 towers make the limit of 100; one transformer more is past it.
			Assert.DoesNotContain("(alert)", s[0]);
			Assert.Contains("transformerInput: 1", s[1]);
			Assert.Contains("(alert)", s[1]);
			Assert.Contains("smallInput: 0", s[2]);
			Assert.Contains("mediumInput: 0", s[2]);
			Assert.DoesNotContain("(alert)", s[2]);
			Assert.DoesNotContain("correct format", output);
			// Restarted, the draft's house counts from the opening: 1 + 99 towers + 1 transformer is past the limit.
			var reopened = PlayerRun.Run(dir, "wait 6", "click EditorBtn", "wait 2", "click ModalWindow/OK", "click EditorConfig",
				"set smallInput 99", "show");
			// Setting 99 towers again in a fresh run, with the transformer still saved in the
			// draft, gives 1 + 99 + 1 = 101, which raises the alert.
			Assert.Contains("(alert)", Screens(reopened)[0]);
		}

		[Fact]
		public void ResetAfterConfirmingClearsTheDraft()
		{
			var output = Run(PlayerRun.NewSaveDir(), "click EditorMenu", "wait 1", "click EditorBtn", "wait 2", "click ModalWindow/OK",
				"click EditorReset", "show", "click ModalWindow/OK", "wait 1", "cell 5 5", "show");
			Assert.Contains("message: Reset the level? Everything you placed is removed.", output);
			Assert.DoesNotContain("[Selected]", output);
		}

		[Fact]
		public void PlayTestSavesTheDraftWritesPreviewAndPlays()
		{
			var dir = PlayerRun.NewSaveDir();
			var output = Run(dir, "click EditorPlay", "wait 2", "show", "click Start", "wait 2", "show");
			Assert.Contains("levelName: Your level", output);
			Assert.Contains("CONSUMER, MEDIUM", File.ReadAllText(Path.Combine(dir, "Draft", "data.json")));
			// Play-testing also writes a non-empty preview image next to the draft's data.
			Assert.True(new FileInfo(Path.Combine(dir, "Draft", "preview.jpg")).Length > 0);
			Assert.Contains("hintText: A house is not connected", output);
		}

		[Fact]
		public void RetryOfAPlayTestWarnsAboutTheHouseAgain()
		{
			var output = Run(PlayerRun.NewSaveDir(), "click EditorPlay", "wait 3", "click Start", "wait 3", "show", "click PauseButton",
				"click Restart", "wait 3", "show", "click BtnCheat", "wait 3", "show", "click Retry", "wait 3", "show");
			var retried = output.Substring(output.IndexOf("> click Retry"));
			Assert.Contains("POWER_SHORTAGE at 5,5", retried);
			Assert.Contains("hintText: A house is not connected", retried);
			// The restarted level is unloaded first: its score runs down at the first play's pace, not twice as fast.
			var scores = System.Text.RegularExpressions.Regex.Matches(output, "scoreLabel: (\\d+)");
			// The first two score readings, one from each play, must be equal.
			Assert.Equal(scores[0].Groups[1].Value, scores[1].Groups[1].Value);
			// Still a play-test: game over offers the way back to the editor.
			Assert.Contains("(Editor)", output.Substring(output.IndexOf("> click BtnCheat")));
		}

		[Fact]
		public void BackToTheEditorFromPauseAndGameOverKeepsTheDraft()
		{
			var output = Run(PlayerRun.NewSaveDir(), "click EditorPlay", "wait 2", "click PausePanel/MenuButtons/Editor", "wait 2",
				"click EditorPlay", "wait 2", "click Start", "wait 1", "click BtnCheat", "wait 5", "show",
				"click GameOverPanel/MenuButtons/Editor", "wait 2", "click ModalWindow/OK", "cell 5 5", "show");
			Assert.Contains("[GameOverPanel]", output);
			Assert.Contains("[LevelEditor]", output);
			Assert.Contains("[Selected] CONSUMER, MEDIUM at 5,5", output);
		}

		[Fact]
		public void MenuButtonLeavesTheEditor()
		{
			var output = Run(PlayerRun.NewSaveDir(), "click EditorMenu", "wait 2", "show");
			Assert.Contains("[MenuPanel]", output);
			Assert.DoesNotContain("[LevelEditor]", output);
			// The level's HUD (cable buttons, score, pause) goes with the level.
			Assert.DoesNotContain("[DefaultPanel]", output);
		}
	}
}
