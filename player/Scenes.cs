// The start's part of the engine: it supplies the scenes that the game loads (none are written), with the project's
// components where the code finds them and blank placeholder objects for art and widgets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalvivo.UI;

namespace Player
{
	/// <summary>
	/// Builds each scene in code when the engine loads it. Register hands the engine one builder
	/// per scene name, and Build runs that builder. Build then lets Wire fill the empty serialized
	/// references of the project's components, either with objects already present or with blank
	/// new children. Builders share the roots list and the screen transform, so the order of calls
	/// within a build matters.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// The project's assembly. Only components and types from it are wired, and only its types,
		/// besides Camera, are looked up among existing objects.
		/// </summary>
		static readonly Assembly Game = typeof(Zalvivo.Behaviours.GameBehaviour).Assembly;
		/// <summary>
		/// The roots created by the builder that is running now. Go adds every parentless object
		/// here, and Find searches these before the scenes' own roots.
		/// </summary>
		static List<GameObject> roots;

		public static void Register()
		{
			// A scene is built only when loaded; "Audio" gets no objects.
			EngineLoop.RegisterScene("Game", () => Build(BuildGame));
			EngineLoop.RegisterScene("UI", () => Build(BuildUI));
			EngineLoop.RegisterScene("NodeMap", () => Build(BuildNodeMap));
			EngineLoop.RegisterScene("Audio", () => Build(() => { }));
		}

		static void Build(Action build)
		{
			// Wiring waits until the whole scene is built. Fields the builder set are left alone,
			// and a search can reach objects built after the component that needs them.
			roots = new List<GameObject>();
			build();
			foreach (var r in roots) Wire(r, 0);
		}

		// A new object with the given components under parent (or a scene root).
		public static GameObject Go(string name, Transform parent, params Type[] components)
		{
			var go = new GameObject(name);
			// Parented without keeping its world position, so the child starts at its parent's
			// origin.
			if (parent != null) go.transform.SetParent(parent, false);
			else roots.Add(go);
			foreach (var t in components) go.AddComponent(t);
			// Tested after the components are added, since a RectTransform in the list turns the
			// object's transform into one; such objects go to the UI layer.
			if (go.transform is RectTransform) go.layer = LayerMask.NameToLayer("UI");
			return go;
		}

		static T Add<T>(GameObject go, Action<T> set = null) where T : Component
		{
			// Reuses a component already on the object instead of adding a second one.
			var c = go.GetComponent<T>() ?? go.AddComponent<T>();
			set?.Invoke(c);
			return c;
		}

		/// <summary>
		/// Builds the game scene's roots: the game components, the diagnostics, the light with
		/// weather effects, and the camera rig CameraBounds, then CameraAnchor, then MainCamera.
		/// </summary>
		static void BuildGame()
		{
			var root = Go("Game", null, typeof(Zalvivo.Behaviours.GameBehaviour), typeof(Zalvivo.Helpers.SceneLoader),
				typeof(Geolocation), typeof(SollaVik.HyperTimeBehaviour), typeof(LevelServer), typeof(CoroutineHelper), typeof(ColorManager), typeof(FirebaseLinks));
			Go("Diagnostics", null, typeof(TestFPSCounter), typeof(SystemLogger), typeof(Reporter), typeof(ReporterGUI));
			var light = Go("Light", null, typeof(Light), typeof(WeatherEffectsController));
			var bounds = Go("CameraBounds", null, typeof(Zalvivo.Helpers.CameraBounds));
			var anchor = Go("CameraAnchor", bounds.transform);
			var cam = Go("MainCamera", anchor.transform, typeof(Camera), typeof(SyvoTra.TouchInputController), typeof(SyvoTra.MobileTouchCamera),
				typeof(PhysicsRaycaster), typeof(UnityStandardAssets.ImageEffects.Antialiasing),
				typeof(UnityStandardAssets.ImageEffects.ColorCorrectionCurves), typeof(UnityStandardAssets.ImageEffects.BloomOptimized));
			// The tag makes this camera Camera.main, which the grid-to-screen mapping uses.
			cam.tag = "MainCamera";
			// Placed 60 up and 60 back and pitched down 45 degrees, so the camera's line of sight
			// passes through the anchor's origin.
			cam.transform.localPosition = new Vector3(0, 60, -60);
			cam.transform.localRotation = Quaternion.Euler(45, 0, 0);
			// The zoom slides the listener's holder between camera and anchor.
			var touchCam = cam.GetComponent<SyvoTra.MobileTouchCamera>();
			touchCam.audioListener = Go("AudioListener", Go("AudioListenerHolder", anchor.transform).transform, typeof(AudioListener)).GetComponent<AudioListener>();
			Go("CaptureCamera", cam.transform, typeof(Camera), typeof(CaptureImage));
			// The focus point is a root of its own, so it does not move with the camera rig.
			touchCam.focusPoint = Go("FocusPoint", null).transform;
			bounds.GetComponent<Zalvivo.Helpers.CameraBounds>().mobileTouchCamera = cam.GetComponent<SyvoTra.MobileTouchCamera>();
			var look = light.GetComponent<WeatherEffectsController>().weatherVisualData = ScriptableObject.CreateInstance<WeatherVisualData>();
			// The sun curve gets two keys: 0 at time 0 and 1 at time 1.
			look.sunIntensity.keys = new[] { new Keyframe(0, 0), new Keyframe(1, 1) };
		}

		/// <summary>
		/// The UI scene's ScreenSpace. BuildUI sets it first, and Panel and PanelWidgets read it,
		/// so panels can only be made after it exists.
		/// </summary>
		static Transform screen;

		/// <summary>
		/// Each panel gets its own Canvas and scaler, so it can be hidden by disabling that canvas.
		/// UNDEFINED leaves the panel's type as its component sets it.
		/// </summary>
		static GameObject Panel<T>(string name, UIPanelType type = UIPanelType.UNDEFINED) where T : UIPanel
		{
			var go = Go(name, screen, typeof(Canvas), typeof(CanvasScaler), typeof(RectTransform), typeof(T));
			if (type != UIPanelType.UNDEFINED) go.GetComponent<T>().type = type;
			return go;
		}

		/// <summary>
		/// Every button has an Image and a child named "Text" holding a Text, which is where its
		/// label is set and read.
		/// </summary>
		static Button Btn(string name, Transform parent, params Type[] scripts)
		{
			var go = Go(name, parent, new[] { typeof(RectTransform), typeof(Image), typeof(Button) }.Concat(scripts).ToArray());
			Go("Text", go.transform, typeof(RectTransform), typeof(Text));
			return go.GetComponent<Button>();
		}

		static void BuildUI()
		{
			var ui = Go("UI", null, typeof(RectTransform), typeof(AppFocusManager));
			screen = Go("ScreenSpace", ui.transform, typeof(RectTransform)).transform;

			var hud = Panel<DefaultPanel>("DefaultPanel", UIPanelType.DEFAULT);
			Go("ProgressBar", hud.transform, typeof(RectTransform), typeof(LevelProgressBar));
			Go("HzMeter", hud.transform, typeof(RectTransform), typeof(HzMeter));
			// The build buttons (cable sizes and the transformer) where the tutorials look for them.
			var sizes = Go("LayoutElement", Go("CableSize", hud.transform, typeof(RectTransform)).transform, typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(LayoutElement), typeof(CableSizeButtons));
			foreach (var s in new[] { "Small", "Medium", "Large", "Transformer" })
				Btn("Btn" + s, sizes.transform, typeof(SetCableSizeButton)).GetComponent<SetCableSizeButton>().size =
					(Zalvivo.Data.EntityType)Enum.Parse(typeof(Zalvivo.Data.EntityType), s.ToUpperInvariant());
			Go("EventCardWindow", hud.transform, typeof(RectTransform), typeof(EventCardWindow));
			Go("ScoreDisplay", hud.transform, typeof(RectTransform), typeof(Text), typeof(ScoreDisplay));
			// The pause button carries both the pausing script and a switch to the pause menu.
			Btn("PauseButton", hud.transform, typeof(PauseGame), typeof(ShowPanelBtn)).GetComponent<ShowPanelBtn>().switchToPanel = UIPanelType.MENU_PAUSE;

			var pause = Panel<PausePanel>("PausePanel");
			pause.GetComponent<PausePanel>().menuButtons = MenuButtons(pause.transform);
			// The map's touch area covers the panel and hands taps and drags on to the node map.
			var touch = Go("PointerHandler", Panel<NodeMapPanel>("NodeMapPanel").transform, typeof(RectTransform), typeof(Image), typeof(Acorns.Widgets.PointerHandler));
			// The touch area spans 1080 by 1920 canvas units around the panel's centre and is
			// stored in the panel's "pointerHandler" field.
			Place(touch.transform, 0.5f, 0.5f, 0, 0, 1080, 1920);
			SetField(touch.GetComponentInParent<NodeMapPanel>(), "pointerHandler", touch.GetComponent<Acorns.Widgets.PointerHandler>());
			var language = Panel<UIPanel>("LanguagePanel", UIPanelType.MENU_LANGUAGE);
			Go("LanguageList", language.transform, typeof(RectTransform), typeof(LanguageList));
			Add<SetBackState>(language, b => b.state = BackButtonManager.State.LANGUAGE);
			// The splash panel is built without Panel, so no panel type is set and no
			// RectTransform is in its list.
			Go("SplashPanel", screen, typeof(Canvas), typeof(CanvasScaler), typeof(SplashPanel));
			var menu = Panel<MenuPanel>("MenuPanel", UIPanelType.MENU);
			var menuPanel = menu.GetComponent<MenuPanel>();
			menuPanel.facebookButton = (RectTransform)Btn("Facebook", menu.transform, typeof(FacebookBtn)).transform;
			menuPanel.highscoreButton = (RectTransform)Btn("Highscores", menu.transform, typeof(HighscoreBtn)).transform;
			Btn("Community", menu.transform, typeof(CommunityBtn));
			var moreGames = Btn("MoreGames", menu.transform, typeof(TalroDor.OpenMoreGames));
			// The button's click is connected to OpenMoreGames.OnClicked here.
			moreGames.onClick.AddListener(moreGames.GetComponent<TalroDor.OpenMoreGames>().OnClicked);
			Go("EditorBtn", menu.transform, typeof(RectTransform), typeof(Image), typeof(EditorBtn));
			var gameOver = Panel<GameOverPanel>("GameOverPanel", UIPanelType.GAME_OVER);
			gameOver.GetComponent<GameOverPanel>().menuButtons = MenuButtons(gameOver.transform);
			var upload = Btn("UploadButton", gameOver.transform, typeof(UploadLevelButton)).GetComponent<UploadLevelButton>();
			upload.linkLabel = Go("LevelLink", gameOver.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			gameOver.GetComponent<GameOverPanel>().uploadButton = upload;
			Panel<ModalWindow>("ModalWindow");
			Panel<NotificationPanel>("NotificationPanel", UIPanelType.ENTITY_NOTIFICATION);
			Panel<HouseInfoPanel>("HouseInfoPanel", UIPanelType.INFO_HOUSE);
			Panel<CableInfoPanel>("CableInfoPanel", UIPanelType.INFO_CABLE);
			Panel<PowerPlantInfoPanel>("PowerPlantInfoPanel", UIPanelType.INFO_POWERPLANT);
			var tutorial = Panel<TutorialPanel>("TutorialPanel", UIPanelType.TUTORIAL);
			// The tutorials' markers and text box (hidden until a tutorial shows them).
			// Markers are placed in screen points (anchored at the bottom left) and let the touch through to what they point at.
			foreach (var marker in new[] { Go("TapMarker", tutorial.transform, typeof(RectTransform), typeof(Image), typeof(TappHinter)),
				Go("SwipeMarker", tutorial.transform, typeof(RectTransform), typeof(Image), typeof(SwipeHinter)) })
			{
				// Anchored at the bottom left, so a marker's anchoredPosition is its point on the
				// screen; each marker is 100 by 100.
				Place(marker.transform, 0, 0, 0, 0, 100, 100);
				// With raycasts off, a marker lying over its target does not catch the finger
				// meant for that target.
				marker.GetComponent<Image>().raycastTarget = false;
			}
			var textbox = Go("Textbox", tutorial.transform, typeof(RectTransform), typeof(Image), typeof(Zalvivo.UI.Textbox)).GetComponent<Zalvivo.UI.Textbox>();
			textbox.text = Go("text", textbox.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			textbox.button = Btn("TextboxButton", textbox.transform);
			var vote = Panel<VotePanel>("VotePanel", UIPanelType.VOTE).GetComponent<VotePanel>();
			vote.PositiveButton = Btn("VoteUp", vote.transform);
			vote.NegativeButton = Btn("VoteDown", vote.transform);
			var community = Panel<CommunityPanel>("CommunityPanel", UIPanelType.COMMUNITY).GetComponent<CommunityPanel>();
			community.content = Go("Cards", community.transform, typeof(RectTransform)).transform;
			community.randomButton = Btn("Random", community.transform);
			Btn("Menu", community.transform, typeof(GotoMenuBtn));
			var editor = Panel<UIPanelEditor>("LevelEditor", UIPanelType.EDITOR);
			var ed = editor.GetComponent<UIPanelEditor>();
			ed.containerToolbar = Go("ToolbarContainer", Go("Toolbar", editor.transform, typeof(RectTransform)).transform, typeof(RectTransform)).transform;
			// Fills btnReset, btnMenu, btnConfig, btnDelete and btnPlay with buttons named
			// EditorReset, EditorMenu and so on.
			foreach (var b in new[] { "Reset", "Menu", "Config", "Delete", "Play" }) SetField(ed, "btn" + b, Btn("Editor" + b, editor.transform));
			var config = Go("ConfigPanel", editor.transform, typeof(RectTransform), typeof(LevelEditorConfigPanel)).GetComponent<LevelEditorConfigPanel>();
			SetField(ed, "configPanel", config);
			SetField(ed, "btnReturn", Btn("ConfigReturn", config.transform));
			config.EventSlider = Go("Events", config.transform, typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
			// The events slider goes up to 10.
			config.EventSlider.maxValue = 10;
			foreach (var f in new[] { "transformer", "small", "medium", "large" })
			{
				var input = Go(f + "Input", config.transform, typeof(RectTransform), typeof(Assets.Scripts.UI.IntegerInputField)).GetComponent<Assets.Scripts.UI.IntegerInputField>();
				// Each count input accepts 0 to 99 and goes into the field named like its object,
				// e.g. "smallInput".
				input.range = new MinMaxRange { rangeStart = 0, rangeEnd = 99 };
				SetField(config, f + "Input", input);
			}
			// Runs last, because it finds the panels by name under screen.
			PanelWidgets();
		}

		// The panels' widgets where their code looks for them, placed clear of the map's middle.
		static void PanelWidgets()
		{
			var hud = screen.Find("DefaultPanel");
			// Positions follow Place: an anchor point in the parent, then an offset and a size.
			// The progress bar, for example, is 900 wide, 60 below the top centre.
			Place(hud.Find("ProgressBar"), 0.5f, 1, 0, -60, 900, 40);
			Place(hud.Find("ScoreDisplay"), 0, 1, 120, -130, 200, 50);
			Place(hud.Find("PauseButton"), 1, 1, -80, -130, 100, 100);
			Place(hud.Find("CableSize"), 1, 0.5f, -80, 0, 120, 400);
			Place(hud.Find("CableSize/LayoutElement"), 0.5f, 0.5f, 0, 0, 120, 400);
			var meter = hud.Find("HzMeter").GetComponent<HzMeter>();
			Place(meter.transform, 0.5f, 1, 0, -200, 900, 60);
			meter.arrowContainer = Go("Arrows", meter.transform, typeof(RectTransform)).transform;
			// The meter's arrow template is an object in the scene, not a loaded asset.
			meter.arrowPrefab = Go("HzArrow", meter.transform, typeof(RectTransform), typeof(Image));
			Place(Btn("BtnCheat", hud, typeof(BtnCheat)).transform, 0, 1, 45, -60, 80, 80);
			// A debug build (DEBUG_TOOLS=1) carries the textbox tester: it shows a sample text box at start and on each click.
			if (Environment.GetEnvironmentVariable("DEBUG_TOOLS") == "1")
			{
				var tester = Btn("TextboxTester", hud, typeof(TextboxTester)).GetComponent<TextboxTester>();
				Place(tester.transform, 0, 1, 45, -150, 80, 80);
				tester.btn = tester.GetComponent<Button>();
				tester.rectTransform = (RectTransform)tester.transform;
			}
			var cards = hud.Find("EventCardWindow").GetComponent<EventCardWindow>();
			Place(cards.transform, 0.5f, 1, 0, -280, 900, 60);
			cards.minicardPrefab = Go("MiniCard", cards.transform, typeof(RectTransform), typeof(Image));
			cards.closeButton = Btn("CloseCard", hud);
			// The close button covers 1080 by 1920 units around the screen centre, so a tap
			// anywhere reaches it; its click calls CloseEventTrigger.
			Place(cards.closeButton.transform, 0.5f, 0.5f, 0, 0, 1080, 1920);
			cards.closeButton.onClick.AddListener(cards.CloseEventTrigger);
			cards.bigCard = (RectTransform)Go("EventCard", cards.transform, typeof(RectTransform)).transform;
			cards.icon = Go("icon", cards.bigCard, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			cards.title = Go("title", cards.bigCard, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			cards.body = Go("body", cards.bigCard, typeof(RectTransform), typeof(Text)).GetComponent<Text>();

			var pause = screen.Find("PausePanel").GetComponent<PausePanel>();
			// Depends on the pause panel's MenuButtons made in BuildUI; the label is the Text
			// child of its Start button.
			pause.playButtonText = pause.menuButtons.Start.GetComponentInChildren<Text>();

			var menu = screen.Find("MenuPanel").GetComponent<MenuPanel>();
			menu.scrollView = Go("LevelList", menu.transform, typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
			// The level grid is the scroll view's content itself.
			menu.gridContainer = menu.scrollView.content = (RectTransform)Go("Levels", menu.scrollView.transform, typeof(RectTransform)).transform;
			menu.zalvivoAd = Btn("ZalvivoAd", menu.transform);
			menu.zalvivoAd.gameObject.SetActive(false);
			// The level button template lives inside the menu. Its Level and Locked buttons are
			// children, and Star1 to Star3 and NoStar1 to NoStar3 are the active and inactive
			// images of its three stars.
			menu.levelPrefab = Go("LevelButton", menu.transform, typeof(RectTransform), typeof(LoadLevelButton)).GetComponent<LoadLevelButton>();
			var level = menu.levelPrefab;
			level.button = Btn("Level", level.transform);
			level.activeButton = level.button.gameObject;
			level.levelNumber = level.button.GetComponentInChildren<Text>();
			level.lockedButton = Btn("Locked", level.transform).gameObject;
			level.scoreImages = Enumerable.Range(1, 3).Select(i => new LoadLevelButton.StarImage {
				active = Go("Star" + i, level.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>(),
				inactive = Go("NoStar" + i, level.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>() }).ToArray();
			menu.lockedInfoBox = (RectTransform)Go("LockedInfo", menu.transform, typeof(RectTransform)).transform;
			menu.lockedInfoText = Go("lockedInfoText", menu.lockedInfoBox, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			menu.starCounter = (RectTransform)Go("StarCounter", menu.transform, typeof(RectTransform)).transform;
			menu.totalStarsText = Go("totalStarsText", menu.starCounter, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			var expander = Go("Settings", menu.transform, typeof(RectTransform), typeof(Belrinor.GUI.MenuExpander)).GetComponent<Belrinor.GUI.MenuExpander>();
			// The settings expander opens vertically to 300 units in 0.3 seconds. Its Close button
			// starts hidden, so only Open is shown at first.
			expander.openTime = 0.3f;
			expander.ExitCloseDelay = 3f;
			expander.openedValue = 300;
			expander.direction = Belrinor.GUI.MenuExpander.MenuDirection.Verical;
			expander.OpenButton = Btn("Open", expander.transform);
			expander.CloseButton = Btn("Close", expander.transform);
			expander.CloseButton.gameObject.SetActive(false);
			var language = Btn("Language", expander.transform, typeof(ShowPanelBtn));
			// The language button switches to the MENU_LANGUAGE panel.
			language.GetComponent<ShowPanelBtn>().switchToPanel = UIPanelType.MENU_LANGUAGE;
			menu.languageButton = (RectTransform)language.transform;
			menu.achievementsButton = (RectTransform)Btn("Achievements", expander.transform, typeof(AchievementsBtn)).transform;
			// The menu's widgets sit along the screen's edges, clear of the node map in the middle.
			var bottomRow = new[] { "Facebook", "Highscores", "Community", "MoreGames", "EditorBtn" };
			// Five 120-unit buttons run along the bottom left at x 90, 230, 370, 510 and 650,
			// leaving 20 units between them, each 90 up.
			for (int i = 0; i < bottomRow.Length; i++) Place(menu.transform.Find(bottomRow[i]), 0, 0, 90 + 140 * i, 90, 120, 120);
			Place(menu.scrollView.transform, 0.5f, 0, 0, 300, 1080, 200);
			Place(menu.lockedInfoBox, 0.5f, 0, 0, 450, 900, 80);
			Place(menu.starCounter, 0, 1, 120, -80, 200, 80);
			Place(expander.transform, 1, 1, -80, -80, 120, 120);

			var over = screen.Find("GameOverPanel").GetComponent<GameOverPanel>();
			over.content = Go("Content", over.transform, typeof(RectTransform)).transform;
			over.editorContent = Go("EditorContent", over.transform, typeof(RectTransform)).transform;
			// The upload button and its link label move from the panel itself into EditorContent.
			foreach (var c in new Component[] { over.uploadButton, over.uploadButton.linkLabel }) c.transform.SetParent(over.editorContent, false);
			// The labels and the star images reach the panel's fields under their own names.
			foreach (var f in new[] { "labelLevel", "labelScore", "labelBestScore", "labelTime" })
				SetField(over, f, Go(f, over.content, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
			foreach (var f in new[] { "oneStarEnabled", "oneStarDisabled", "twoStarEnabled", "twoStarDisabled", "threeStarEnabled", "threeStarDisabled" })
				SetField(over, f, Go(f, over.content, typeof(RectTransform), typeof(Image)).GetComponent<Image>());

			var modal = screen.Find("ModalWindow").GetComponent<ModalWindow>();
			modal.message = Go("message", modal.transform, typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
			modal.btnOK = Btn("OK", modal.transform);
			modal.labelBtnOK = modal.btnOK.GetComponentInChildren<Text>();
			modal.btnCancel = Btn("Cancel", modal.transform);
			modal.labelBtnCancel = modal.btnCancel.GetComponentInChildren<Text>();

			// Each info panel gets a preview 150 up from its bottom centre, with a deselect button
			// in the preview's top right corner. The preview is stored in the panel's "preview"
			// field.
			foreach (var name in new[] { "HouseInfoPanel", "CableInfoPanel", "PowerPlantInfoPanel" })
			{
				var panel = screen.Find(name);
				var preview = Go("Preview", panel, typeof(RectTransform), typeof(EntityPreview)).GetComponent<EntityPreview>();
				Place(preview.transform, 0.5f, 0, 0, 150, 600, 200);
				preview.thumb = Go("thumb", preview.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
				preview.entityTitle = Go("entityTitle", preview.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
				Place(Btn("DeselectBtn", preview.transform, typeof(DeselectBtn)).transform, 1, 1, -40, -40, 80, 80);
				SetField(panel.GetComponent<UIPanel>(), "preview", preview);
			}
			var cable = screen.Find("CableInfoPanel").GetComponent<CableInfoPanel>();
			// Repair goes into the cable panel's preview, found as its first EntityPreview.
			cable.btnRepair = Btn("Repair", cable.GetComponentInChildren<EntityPreview>().transform);
			cable.btnDelete = Btn("BtnDelete", cable.transform);
			Place(cable.btnDelete.transform, 0.5f, 0, 0, 150, 100, 100);
			cable.imgLocked = Go("imgLocked", cable.GetComponentInChildren<EntityPreview>().transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			var plant = screen.Find("PowerPlantInfoPanel").GetComponent<PowerPlantInfoPanel>();
			plant.adjuster = Go("Adjuster", plant.transform, typeof(RectTransform), typeof(PowerAdjuster)).GetComponent<PowerAdjuster>();
			Place(plant.adjuster.transform, 0, 0.5f, 100, 0, 160, 400);
			// The power dial is a 160 by 400 scroll view whose Labels content is 1200 tall, three
			// views' worth to scroll through. The adjuster receives the dial's parts through
			// fields named as they stand, "scrolRect" included.
			var dial = Go("Scroll View", plant.adjuster.transform, typeof(RectTransform), typeof(Image), typeof(ScrollRect), typeof(ScrollRectSimpleSnap));
			Place(dial.transform, 0.5f, 0.5f, 0, 0, 160, 400);
			Place(Go("Viewport", dial.transform, typeof(RectTransform)).transform, 0.5f, 0.5f, 0, 0, 160, 400);
			var labels = Go("Labels", dial.transform, typeof(RectTransform));
			Place(labels.transform, 0.5f, 0.5f, 0, 0, 160, 1200);
			dial.GetComponent<ScrollRect>().content = (RectTransform)labels.transform;
			SetField(plant.adjuster, "scrolRect", dial.GetComponent<ScrollRect>());
			SetField(plant.adjuster, "snapper", dial.GetComponent<ScrollRectSimpleSnap>());
			SetField(plant.adjuster, "labelContainer", labels.transform);
			SetField(plant.adjuster, "labelPrefab", Go("Label", plant.adjuster.transform, typeof(RectTransform), typeof(Text), typeof(LayoutElement)).GetComponent<Text>());
			// The value and on/off displays sit 60 and 160 below the adjuster's bottom. The lamp
			// above its top holds the hint arrow, the Hz lamp and the glow.
			var value = Go("valueAdjuster", plant.adjuster.transform, typeof(RectTransform));
			Place(value.transform, 0.5f, 0, 0, -60, 160, 100);
			SetField(plant.adjuster, "valueAdjuster", value.transform);
			foreach (var f in new[] { "mainValueText", "decimalValueText", "noDecimalValueText" })
				SetField(plant.adjuster, f, Go(f, value.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
			var onOff = Go("onOffAdjuster", plant.adjuster.transform, typeof(RectTransform));
			Place(onOff.transform, 0.5f, 0, 0, -160, 160, 100);
			SetField(plant.adjuster, "onOffAdjuster", onOff.transform);
			SetField(plant.adjuster, "onOffText", Go("onOffText", onOff.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
			var lamp = Go("Lamp", plant.adjuster.transform, typeof(RectTransform));
			Place(lamp.transform, 0.5f, 1, 0, 60, 160, 100);
			SetField(plant.adjuster, "hintArrow", Go("hintArrow", lamp.transform, typeof(RectTransform), typeof(Image)).transform);
			SetField(plant.adjuster, "hzDisplay", Go("hzDisplayLamp", lamp.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
			SetField(plant.adjuster, "glow", Go("glow", lamp.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
		}

		// Anchors a UI object at a point of its parent (0..1), offset and sized in canvas units.
		static void Place(Transform t, float ax, float ay, float x, float y, float w, float h)
		{
			// With both anchors at one point, sizeDelta is the size itself. Place(t, 1, 1, -80,
			// -130, 100, 100) gives a 100 by 100 rectangle centred, with the default pivot, 80
			// left of and 130 below the parent's top right corner.
			var rt = (RectTransform)t;
			rt.anchorMin = rt.anchorMax = new Vector2(ax, ay);
			rt.anchoredPosition = new Vector2(x, y);
			rt.sizeDelta = new Vector2(w, h);
		}

		/// <summary>
		/// The pause and game over panels each get these same nine buttons; Next and Sound carry no
		/// extra script.
		/// </summary>
		static MenuButtons MenuButtons(Transform panel)
		{
			var mb = Go("MenuButtons", panel, typeof(RectTransform), typeof(MenuButtons)).GetComponent<MenuButtons>();
			mb.Menu = Btn("Menu", mb.transform, typeof(GotoMenuBtn));
			// Restart and Retry both reload the level and play it.
			mb.Restart = Btn("Restart", mb.transform, typeof(ReloadLevelBtn), typeof(PlayLevelBtn));
			mb.Retry = Btn("Retry", mb.transform, typeof(ReloadLevelBtn), typeof(PlayLevelBtn));
			mb.Continue = Btn("Continue", mb.transform, typeof(BtnDefaultPanel));
			mb.Highscore = Btn("Highscore", mb.transform, typeof(HighscoreBtn));
			mb.Editor = Btn("Editor", mb.transform, typeof(EditorBtn));
			mb.Start = Btn("Start", mb.transform, typeof(PlayLevelBtn));
			mb.Next = Btn("Next", mb.transform);
			mb.Sound = Btn("Sound", mb.transform);
			return mb;
		}

		static void BuildNodeMap()
		{
			// Builds the node map: one node per level, a gate wherever the world changes, the
			// camera and its bounds, and debug or demo objects when those are switched on.
			var map = Go("NodeMap", null, typeof(Zalvivo.NodeMenu.NodeMapPools), typeof(Zalvivo.NodeMenu.NodeMapGates),
				typeof(Zalvivo.NodeMenu.NodeStarAnim), typeof(Zalvivo.NodeMenu.NodeMap), typeof(Zalvivo.NodeMenu.NodeMapCameraFollow));
			// The map's camera moves with the map (NodeMapPanel lifts it) and looks at the nodes from in front.
			var cam = Go("NodeMapCamera", map.transform, typeof(Camera), typeof(PhysicsRaycaster), typeof(Zalvivo.Utils.FocusBounds));
			// The camera is orthographic and sits 10 units in front of the map along z.
			cam.GetComponent<Camera>().orthographic = true;
			cam.transform.localPosition = new Vector3(0, 0, -10);
			SetField(map.GetComponent<Zalvivo.NodeMenu.NodeMap>(), "cam", cam.GetComponent<Camera>());
			// Every level asset under Resources "Levels" whose number is 0 or more, sorted as
			// strings.
			var names = Resources.LoadAll<TextAsset>("Levels").Select(x => x.name).Where(x => Zalvivo.Helpers.LevelHelper.GetNumber(x) >= 0).OrderBy(x => x).ToArray();
			var gates = new List<Zalvivo.NodeMenu.NodeGateBehaviour>();
			Zalvivo.NodeMenu.NodeButtonBehaviour prev = null;
			for (int i = 0; i < names.Length; i++)
			{
				var node = Go("Node_" + names[i], map.transform, typeof(BoxCollider), typeof(Zalvivo.NodeMenu.NodeButtonBehaviour));
				// Nodes sit 3 units apart along x, so the fourth node is at 9.
				node.transform.localPosition = new Vector3(i * 3, 0, 0);
				var nb = node.GetComponent<Zalvivo.NodeMenu.NodeButtonBehaviour>();
				SetField(nb, "level", names[i]);
				// Only the first node starts open.
				SetField(nb, "defaultToOpen", i == 0);
				// A completed node opens the next one; a new world sits behind a gate that the stars open.
				if (prev != null && Zalvivo.Helpers.LevelHelper.GetWorld(names[i]) != Zalvivo.Helpers.LevelHelper.GetWorld(names[i - 1]))
				{
					var gate = Gate("Gate_" + (gates.Count + 1), map.transform, i * 3 - 1.5f, Zalvivo.Managers.SaveDataManager.levelGroupCosts[gates.Count], nb);
					Field<UnityEngine.Events.UnityEvent>(prev, "onCompleteNode").AddListener(gate.OpenNode);
					gates.Add(gate);
				}
				else if (prev != null) Field<UnityEngine.Events.UnityEvent>(prev, "onCompleteNode").AddListener(nb.OpenNode);
				prev = nb;
			}
			SetField(map.GetComponent<Zalvivo.NodeMenu.NodeMapGates>(), "gates", gates.ToArray());
			// Panning keeps the camera over the nodes, half a node spacing past the first and the last.
			var bounds = Go("CamBounds", map.transform, typeof(Zalvivo.InputSystem.TransformBounds));
			// The bounds are centred on the nodes and 3 units wide per node. With 5 nodes at 0 to
			// 12, centre 6 and width 15 reach from -1.5 to 13.5.
			bounds.transform.localPosition = new Vector3((names.Length - 1) * 1.5f, 0, 0);
			bounds.transform.localScale = new Vector3(names.Length * 3, 1, 1);
			SetField(bounds.GetComponent<Zalvivo.InputSystem.TransformBounds>(), "target", cam.transform);
			SetField(map.GetComponent<Zalvivo.NodeMenu.NodeMap>(), "camBounds", bounds.GetComponent<Zalvivo.InputSystem.TransformBounds>());
			// When the star animation opens a gate, the camera follow is told through
			// OnGateOpened.
			Field<Zalvivo.NodeMenu.AnimEvent>(map.GetComponent<Zalvivo.NodeMenu.NodeStarAnim>(), "onGateOpen").AddListener(map.GetComponent<Zalvivo.NodeMenu.NodeMapCameraFollow>().OnGateOpened);
			// Both curves get keys 0 at time 0 and 1 at time 1.
			Field<AnimationCurve>(map.GetComponent<Zalvivo.NodeMenu.NodeStarAnim>(), "animCurve").keys = new[] { new Keyframe(0, 0), new Keyframe(1, 1) };
			Field<AnimationCurve>(cam.GetComponent<Zalvivo.Utils.FocusBounds>(), "lerpSpeed").keys = new[] { new Keyframe(0, 0), new Keyframe(1, 1) };
			// A debug build (DEBUG_TOOLS=1) carries the node-map debugger: a button below each node completes its level with three stars.
			if (Environment.GetEnvironmentVariable("DEBUG_TOOLS") == "1")
			{
				var debugger = Go("NodeMapDebugger", map.transform, typeof(NodeMapDebugger)).GetComponent<NodeMapDebugger>();
				SetField(debugger, "cam", cam.GetComponent<Camera>());
				for (int i = 0; i < names.Length; i++)
				{
					// Copied in each pass, so every button's lambda completes its own level rather
					// than sharing one loop variable.
					var level = names[i];
					var complete = Go("Complete_" + level, debugger.transform, typeof(BoxCollider), typeof(Button));
					// Each complete button sits 1.5 below its node.
					complete.transform.localPosition = new Vector3(i * 3, -1.5f, 0);
					complete.GetComponent<Button>().onClick.AddListener(() => debugger.CompleteLevel(level, 3));
				}
			}
			// A demo build (AUTO_PLAYER=1) carries the auto-player: it loads its level once the menu is in and plays it by itself.
			if (Environment.GetEnvironmentVariable("AUTO_PLAYER") == "1") Go("AutoPlayer", null, typeof(Zalvivo.AutoPlayer));
		}

		// A star gate with its padlock: the padlock's "Unlock" animation ends in the state whose PadlockUnlocked ends the lock.
		static Zalvivo.NodeMenu.NodeGateBehaviour Gate(string name, Transform map, float x, int stars, Zalvivo.NodeMenu.NodeButtonBehaviour gated)
		{
			var go = Go(name, map, typeof(Zalvivo.NodeMenu.NodeGateBehaviour));
			go.transform.localPosition = new Vector3(x, 0, 0);
			var gate = go.GetComponent<Zalvivo.NodeMenu.NodeGateBehaviour>();
			var padlock = Go("Padlock", go.transform, typeof(Animator)).GetComponent<Animator>();
			// Trigger Impact plays for 0.3 seconds and returns to Locked. Trigger Unlock plays for
			// 1 second, still tagged Locked, then moves to Unlocked.
			padlock.states = new[] {
				new Animator.State { name = "Locked", tag = "Locked" },
				new Animator.State { name = "Impact", tag = "Locked", trigger = "Impact", length = 0.3f, next = "Locked" },
				new Animator.State { name = "Unlock", tag = "Locked", trigger = "Unlock", length = 1f, next = "Unlocked" },
				new Animator.State { name = "Unlocked", tag = "Unlocked", behaviours = new[] { "PadlockUnlocked" } } };
			SetField(gate, "animator", padlock);
			// The gate holds its star price and the single node it guards; opening the gate opens
			// that node.
			SetField(gate, "requiredStars", stars);
			SetField(gate, "gatedNodes", new[] { gated });
			Field<UnityEngine.Events.UnityEvent>(gate, "onOpenGate").AddListener(gated.OpenNode);
			return gate;
		}

		static T Field<T>(object target, string name)
		{
			// Reads an instance field of any visibility, by name, from the object's runtime type.
			// A name that does not exist there raises an exception.
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
		}

		static void SetField(object target, string name, object value)
		{
			// The same lookup for writing; the value must fit the field's type.
			target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		}

		// Fills the project's components' unassigned serialized Component/GameObject fields: with an object of that
		// type already in the scene for the project's own types and cameras, else with a blank child of that type
		// named after the field.
		static void Wire(GameObject go, int depth)
		{
			// Only project components are wired. The children are copied into an array first,
			// because wiring can add children to this object while they are being walked.
			foreach (var c in go.GetComponents<Component>())
				if (c.GetType().Assembly == Game) WireFields(c, go, depth);
			foreach (Transform t in go.transform.Cast<Transform>().ToArray()) Wire(t.gameObject, depth);
		}

		static void WireFields(object target, GameObject owner, int depth)
		{
			// Walks each class from the runtime type up, as long as it is in the project.
			// DeclaredOnly makes every field appear once, at the class that declares it.
			for (var type = target.GetType(); type != null && type.Assembly == Game; type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Only fields the engine would serialize: public or marked SerializeField, and
					// not NonSerialized.
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					var ft = f.FieldType;
					var value = f.GetValue(target);
					// A plain project object that is not an array, a generic or a struct is wired
					// field by field with the same owner; other non-engine values are left as they
					// are.
					if (value != null && !(value is UnityEngine.Object))
					{
						if (ft.Assembly == Game && !ft.IsValueType && !ft.IsArray && !ft.IsGenericType) WireFields(value, owner, depth);
						continue;
					}
					// An assigned object stays as it is. Beyond depth 2 nothing new is made, which
					// ends chains of blank objects whose own fields would ask for more.
					if (value as UnityEngine.Object != null || depth > 2) continue;
					string prefab;
					// The key is the declaring class's short name plus the field, e.g.
					// "LanguageList.languageBtnPrefab". The field gets the loaded asset, or that
					// asset's component of the field's type.
					if (Prefabs.TryGetValue(type.Name + "." + f.Name, out prefab))
					{
						var asset = Resources.Load<GameObject>(prefab);
						f.SetValue(target, ft == typeof(GameObject) ? (object)asset : asset.GetComponent(ft));
					}
					else if (ft == typeof(GameObject)) f.SetValue(target, Go(f.Name, owner.transform, Ui(owner)));
					else if (typeof(Component).IsAssignableFrom(ft)) f.SetValue(target, Find(ft, owner, depth, f.Name));
				}
		}

		static Component Find(Type ft, GameObject owner, int depth, string name)
		{
			// Project types and cameras reuse an object that already exists. The current build's
			// roots are searched first, then the root objects of the loaded scenes, inactive
			// objects included. The first instance in depth order wins, so in the game scene a
			// Camera field gets MainCamera ahead of CaptureCamera below it.
			if (ft.Assembly == Game || ft == typeof(Camera))
				foreach (var r in roots.Concat(Program.Objects().Where(g => g.transform.parent == null)))
				{
					var found = r.GetComponentsInChildren<Component>(true).FirstOrDefault(ft.IsInstanceOfType);
					if (found != null) return found;
				}
			// An abstract field type is swapped for a concrete one. If there is none, null is
			// returned and the field stays empty.
			var t = ft.IsAbstract ? Concrete(ft) : ft;
			if (t == null) return null;
			var go = Go(name, owner.transform, Ui(owner));
			var c = go.GetComponent(t) ?? go.AddComponent(t);
			// A renderer gets the material at Resources "Materials/" plus the field type's name.
			if (c is Renderer rend) rend.sharedMaterial = Resources.Load<Material>("Materials/" + ft.Name);
			// A newly made project component is wired in turn, one level deeper.
			if (t.Assembly == Game) Wire(go, depth + 1);
			return c;
		}

		// Blank children of UI objects are UI objects.
		static Type[] Ui(GameObject owner)
		{
			// A blank child of an owner with a RectTransform gets a RectTransform too.
			return owner.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
		}

		// Prefab fields that the scene would point at a prefab asset: "Class.field" -> Resources path.
		static readonly Dictionary<string, string> Prefabs = new Dictionary<string, string>
		{
			{ "UIPanelEditor.toolbarButtonPrefab", "Prefabs/UI/ToolbarButton" },
			{ "ContextMenuController.btnPrefab", "Prefabs/UI/ContextButton" },
			{ "CommunityPanel.cardPrefab", "Prefabs/UI/LevelPreviewBox" },
			{ "NotificationPanel.windowPrefab", "Prefabs/UI/NotificationWindow" },
			{ "NodeMapPools.starPrefab", "Prefabs/NodeMap/Star" },
			{ "NodeMapPools.starAnimPrefab", "Prefabs/NodeMap/StarAnim" },
			{ "NodeMapPools.puzzlePrefab", "Prefabs/NodeMap/Puzzle" },
			{ "LanguageList.languageBtnPrefab", "Prefabs/UI/LanguageButton" },
		};

		static Type Concrete(Type t)
		{
			// Tested in this order: an abstract base of Image, such as Graphic, gives Image. Bases
			// of BoxCollider and MeshRenderer give those types. Anything else gives null.
			if (t.IsAssignableFrom(typeof(Image))) return typeof(Image);
			if (t.IsAssignableFrom(typeof(BoxCollider))) return typeof(BoxCollider);
			if (t.IsAssignableFrom(typeof(MeshRenderer))) return typeof(MeshRenderer);
			return null;
		}
	}
}
