// Input and camera (jobs 9-12): taps, the "+" and connect buttons, delete, drag, pinch and double tap on the first level, through the start.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	public class InputTests
	{
		static readonly string[] Level = { "wait 6", "click Node_01_01_first_light", "wait 1", "click Start", "wait 1" };

		// What each `show` printed, in order; the log after a command is before the next "> ".
		static string[] Play(out string output, params string[] commands)
		{
			output = PlayerRun.Run(PlayerRun.NewSaveDir(), Level.Concat(commands).ToArray());
			return output.Split(new[] { "> show\n" }, StringSplitOptions.None).Skip(1).Select(s => s.Split(new[] { "\n> " }, StringSplitOptions.None)[0]).ToArray();
		}

		// The camera line of a screen: anchor x, z, zoom and zoom level.
		static (float x, float z, float zoom, string level) Camera(string screen)
		{
			var m = Regex.Match(screen, @"\[Camera\] at (\S+),(\S+) zoom (\S+) (\w+)");
			Func<int, float> f = i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
			return (f(1), f(2), f(3), m.Groups[4].Value);
		}

		[Fact]
		public void TapSelectsHousePlantAndCableWithTheirPanelsAndGroundDeselects()
		{
			var s = Play(out _, "cell 23 17", "wait 1", "show", "cell 20 17", "wait 1", "show", "cell 21 17", "wait 1", "show", "cell 10 10", "wait 1", "show");
			Assert.Contains("[HouseInfoPanel]", s[0]);
			Assert.Contains("[Selected] CONSUMER, LARGE at 23,17", s[0]);
			Assert.Contains("[PowerPlantInfoPanel]", s[1]);
			Assert.Contains("[Selected] PRODUCER, WATER at 20,17", s[1]);
			Assert.Contains("[CableInfoPanel]", s[2]);
			Assert.Contains("[Selected] CABLE, LARGE at 21,17", s[2]);
			Assert.DoesNotContain("[Selected]", s[3]);
			Assert.DoesNotContain("InfoPanel]", s[3]);
		}

		[Fact]
		public void DeselectButtonOnTheInfoPanelClearsTheSelection()
		{
			var s = Play(out _, "cell 23 17", "wait 1", "show", "click DeselectBtn", "wait 1", "show");
			Assert.Contains("(DeselectBtn)", s[0].Substring(s[0].IndexOf("[HouseInfoPanel]")));
			Assert.DoesNotContain("[Selected]", s[1]);
			Assert.DoesNotContain("InfoPanel]", s[1]);
		}

		[Fact]
		public void PlusBesideTheSelectionBuildsATowerOfTheChosenSizeAndSpendsItUntilRefused()
		{
			string output;
			var s = Play(out output, "cell 23 17", "wait 1", "click BtnSmall", "cell 24 17", "wait 1", "show",
				"cell 25 17", "wait 1", "cell 26 17", "wait 1", "cell 27 17", "wait 1", "show", "cell 28 17", "wait 1", "show",
				"cell 27 17", "wait 1", "click BtnDelete", "wait 1", "show");
			Assert.Contains("[Selected] CABLE, SMALL at 24,17", s[0]);
			Assert.Contains("(BtnSmall: 3)", s[0]);
			Assert.Contains("[Selected] CABLE, SMALL at 27,17", s[1]);
			Assert.Contains("(BtnSmall: 0)", s[1]);
			// With no small towers left the "+" is refused (NNotEnoughCurrency sounds the error).
			Assert.Contains("> cell 28 17\nSound play: SFX/UI/Error", output);
			Assert.Contains("[Selected] CABLE, SMALL at 27,17", s[2]);
			// Tapped again while selected, then one Delete: that tower alone goes back.
			Assert.Contains("(BtnSmall: 1)", s[3]);
		}

		[Fact]
		public void DeleteRefundsAndCutsTheHouseOffThenARebuiltTowerConnectsIt()
		{
			string output;
			var s = Play(out output, "cell 22 17", "wait 1", "click BtnDelete", "wait 1", "show",
				"cell 22 17", "wait 1", "show", "cell 23 17", "wait 2", "show");
			Assert.Contains("> click BtnDelete\nSound play: SFX/UI/Click\nSound play: SFX/Tiles/DeleteTile on Cable_Large", output);
			// The selection moves to the cable it was linked to; the house has lost its line.
			Assert.Contains("[Selected] CABLE, LARGE at 21,17", s[0]);
			Assert.Contains("A house is not connected", s[0]);
			// The refunded large tower (the level has none) pays for the new one beside the cable.
			Assert.Contains("[Selected] CABLE, LARGE at 22,17", s[1]);
			Assert.Contains("A house is not connected", s[1]);
			// Its connect button on the house links them and power reaches the house again.
			Assert.Contains("> cell 23 17\nSound play: SFX/Tiles/ConnectLine on Consumer_Large", output);
			Assert.DoesNotContain("not connected", s[2]);
		}

		[Fact]
		public void DoubleTapZoomsToTheHouseAndFocusesItPinchAndDragStayInTheirLimits()
		{
			var drag = Enumerable.Repeat("drag 200 900 1000 900", 5);
			// Panned first: the focus point stays where the double tap put it.
			var s = Play(out _, new[] { "drag 400 900 700 900", "wait 2", "dcell 23 17", "wait 4", "show", "dcell 23 17", "wait 4", "show",
				"pinch 540 960 100 400", "wait 3", "show", "pinch 540 960 400 40", "wait 3", "show" }.Concat(drag).Concat(new[] { "wait 3", "show" }).ToArray());
			Assert.Contains("DETAIL focus 23,17", s[0]);
			Assert.Equal("OVERVIEW", Camera(s[1]).level);
			Assert.Equal("DETAIL", Camera(s[2]).level);
			Assert.InRange(Camera(s[2]).zoom, 3.8f, 4.5f);
			Assert.Equal("OVERVIEW", Camera(s[3]).level);
			Assert.InRange(Camera(s[3]).zoom, 11.5f, 12.2f);
			var c = Camera(s[4]);
			Assert.True(c.x < -4f, "dragged left");
			// Held within the level's bounds radius (8, times 0.7 zoomed out).
			Assert.InRange(Math.Sqrt(c.x * c.x + c.z * c.z), 4, 5.7);
		}

		[Fact]
		public void TheGroundAndEntitiesMasksSelectTheirOwnLayers()
		{
			Assert.True(Zalvivo.Utils.LayerMaskUtils.Contains(Zalvivo.Utils.LayerMaskUtils.groundMask, UnityEngine.LayerMask.NameToLayer("Ground")));
			Assert.True(Zalvivo.Utils.LayerMaskUtils.Contains(Zalvivo.Utils.LayerMaskUtils.entitiesMask, UnityEngine.LayerMask.NameToLayer("Entities")));
		}
	}

	// The camera rig built in this process (the bus is static): run with the other tests that use the engine.
	[Collection("Game")]
	public class CameraZoomTests
	{
		[Fact]
		public void ZoomOfAnOrthographicCameraIsAnnouncedToo()
		{
			var rig = new UnityEngine.GameObject("OrthographicRig");
			var cam = new UnityEngine.GameObject("Camera");
			cam.transform.SetParent(rig.transform);
			cam.AddComponent<UnityEngine.Camera>().orthographic = true;
			cam.AddComponent<SyvoTra.TouchInputController>();
			var touchCamera = cam.AddComponent<SyvoTra.MobileTouchCamera>();
			float announced = -1;
			SollaVik.Messenger.MessageDelegate<Zalvivo.NCameraZoomChange> onZoom = m => announced = m.cameraZoom;
			SollaVik.Messenger.AddListener(onZoom);

			touchCamera.CamZoom = 6;
			SollaVik.Messenger.RemoveListener(onZoom);
			UnityEngine.Object.DestroyImmediate(rig);
			Assert.Equal(0.75f, announced);
		}
	}
}
