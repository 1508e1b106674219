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
	public static class Scenes
	{
		static readonly Assembly Game = typeof(Zalvivo.Behaviours.GameBehaviour).Assembly;
		static List<GameObject> roots;

		public static void Register()
		{
			EngineLoop.RegisterScene("Game", () => Build(BuildGame));
			EngineLoop.RegisterScene("UI", () => Build(BuildUI));
			EngineLoop.RegisterScene("NodeMap", () => Build(BuildNodeMap));
			EngineLoop.RegisterScene("Audio", () => Build(() => { }));
		}

		static void Build(Action build)
		{
			roots = new List<GameObject>();
			build();
			foreach (var r in roots) Wire(r, 0);
		}

		// A new object with the given components under parent (or a scene root).
		public static GameObject Go(string name, Transform parent, params Type[] components)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent, false);
			else roots.Add(go);
			foreach (var t in components) go.AddComponent(t);
			return go;
		}

		static T Add<T>(GameObject go, Action<T> set = null) where T : Component
		{
			var c = go.GetComponent<T>() ?? go.AddComponent<T>();
			set?.Invoke(c);
			return c;
		}

		static void BuildGame()
		{
			var root = Go("Game", null, typeof(Zalvivo.Behaviours.GameBehaviour), typeof(Zalvivo.Helpers.SceneLoader),
				typeof(Geolocation), typeof(SollaVik.HyperTimeBehaviour), typeof(LevelServer), typeof(CoroutineHelper), typeof(ColorManager));
			var light = Go("Light", null, typeof(Light), typeof(WeatherEffectsController));
			var bounds = Go("CameraBounds", null, typeof(Zalvivo.Helpers.CameraBounds));
			var anchor = Go("CameraAnchor", bounds.transform);
			var cam = Go("MainCamera", anchor.transform, typeof(Camera), typeof(SyvoTra.TouchInputController), typeof(SyvoTra.MobileTouchCamera),
				typeof(PhysicsRaycaster), typeof(UnityStandardAssets.ImageEffects.Antialiasing),
				typeof(UnityStandardAssets.ImageEffects.ColorCorrectionCurves), typeof(UnityStandardAssets.ImageEffects.BloomOptimized));
			cam.tag = "MainCamera";
			cam.transform.localPosition = new Vector3(0, 20, -20);
			cam.transform.localRotation = Quaternion.Euler(45, 0, 0);
			Go("AudioListener", cam.transform, typeof(AudioListener));
			Go("FocusPoint", anchor.transform);
			bounds.GetComponent<Zalvivo.Helpers.CameraBounds>().mobileTouchCamera = cam.GetComponent<SyvoTra.MobileTouchCamera>();
		}

		static Transform screen;

		static GameObject Panel<T>(string name, UIPanelType type = UIPanelType.UNDEFINED) where T : UIPanel
		{
			var go = Go(name, screen, typeof(Canvas), typeof(RectTransform), typeof(T));
			if (type != UIPanelType.UNDEFINED) go.GetComponent<T>().type = type;
			return go;
		}

		static Button Btn(string name, Transform parent, params Type[] scripts)
		{
			var go = Go(name, parent, new[] { typeof(RectTransform), typeof(Image), typeof(Button) }.Concat(scripts).ToArray());
			Go("Text", go.transform, typeof(RectTransform), typeof(Text));
			return go.GetComponent<Button>();
		}

		static void BuildUI()
		{
			var ui = Go("UI", null, typeof(RectTransform));
			screen = Go("ScreenSpace", ui.transform, typeof(RectTransform)).transform;

			var hud = Panel<DefaultPanel>("DefaultPanel", UIPanelType.DEFAULT);
			Go("ProgressBar", hud.transform, typeof(RectTransform), typeof(LevelProgressBar));
			Go("HzMeter", hud.transform, typeof(RectTransform), typeof(HzMeter));
			var sizes = Go("CableSizeButtons", hud.transform, typeof(RectTransform), typeof(CableSizeButtons));
			foreach (var s in new[] { "Small", "Medium", "Large" })
				Btn("CableSize" + s, sizes.transform, typeof(SetCableSizeButton)).GetComponent<SetCableSizeButton>().size =
					(Zalvivo.Data.EntityType)Enum.Parse(typeof(Zalvivo.Data.EntityType), s.ToUpperInvariant());
			Go("EventCardWindow", hud.transform, typeof(RectTransform), typeof(EventCardWindow));
			Go("ScoreDisplay", hud.transform, typeof(RectTransform), typeof(Text), typeof(ScoreDisplay));
			Btn("PauseButton", hud.transform, typeof(PauseGame));

			var pause = Panel<PausePanel>("PausePanel");
			MenuButtons(pause.transform);
			Panel<NodeMapPanel>("NodeMapPanel");
			Go("SplashPanel", screen, typeof(Canvas), typeof(CanvasScaler), typeof(SplashPanel));
			Panel<MenuPanel>("MenuPanel", UIPanelType.MENU);
			var gameOver = Panel<GameOverPanel>("GameOverPanel", UIPanelType.GAME_OVER);
			MenuButtons(gameOver.transform);
			gameOver.GetComponent<GameOverPanel>().uploadButton = Btn("UploadButton", gameOver.transform, typeof(UploadLevelButton)).GetComponent<UploadLevelButton>();
			Panel<ModalWindow>("ModalWindow");
			Panel<NotificationPanel>("NotificationPanel", UIPanelType.ENTITY_NOTIFICATION);
			Panel<HouseInfoPanel>("HouseInfoPanel", UIPanelType.INFO_HOUSE);
			Panel<CableInfoPanel>("CableInfoPanel", UIPanelType.INFO_CABLE);
			Panel<PowerPlantInfoPanel>("PowerPlantInfoPanel", UIPanelType.INFO_POWERPLANT);
			Panel<TutorialPanel>("TutorialPanel", UIPanelType.TUTORIAL);
			Panel<VotePanel>("VotePanel", UIPanelType.VOTE);
			var editor = Panel<UIPanelEditor>("LevelEditor", UIPanelType.EDITOR);
			Go("ToolbarContainer", Go("Toolbar", editor.transform, typeof(RectTransform)).transform, typeof(RectTransform));
		}

		static void MenuButtons(Transform panel)
		{
			var mb = Go("MenuButtons", panel, typeof(RectTransform), typeof(MenuButtons)).GetComponent<MenuButtons>();
			mb.Menu = Btn("Menu", mb.transform, typeof(GotoMenuBtn));
			mb.Restart = Btn("Restart", mb.transform, typeof(ReloadLevelBtn));
			mb.Retry = Btn("Retry", mb.transform, typeof(ReloadLevelBtn));
			mb.Continue = Btn("Continue", mb.transform, typeof(BtnDefaultPanel));
			mb.Highscore = Btn("Highscore", mb.transform, typeof(HighscoreBtn));
			mb.Editor = Btn("Editor", mb.transform, typeof(EditorBtn));
			mb.Start = Btn("Start", mb.transform, typeof(PlayLevelBtn));
			mb.Next = Btn("Next", mb.transform);
			mb.Sound = Btn("Sound", mb.transform);
		}

		static void BuildNodeMap()
		{
			var cam = Go("NodeMapCamera", null, typeof(Camera), typeof(PhysicsRaycaster), typeof(Zalvivo.Utils.FocusBounds));
			cam.GetComponent<Camera>().orthographic = true;
			var map = Go("NodeMap", null, typeof(Zalvivo.NodeMenu.NodeMapPools), typeof(Zalvivo.NodeMenu.NodeMapGates),
				typeof(Zalvivo.NodeMenu.NodeStarAnim), typeof(Zalvivo.NodeMenu.NodeMap), typeof(Zalvivo.NodeMenu.NodeMapCameraFollow));
			SetField(map.GetComponent<Zalvivo.NodeMenu.NodeMap>(), "cam", cam.GetComponent<Camera>());
			var names = Resources.LoadAll<TextAsset>("Levels").Select(x => x.name).OrderBy(x => x).ToArray();
			for (int i = 0; i < names.Length; i++)
			{
				var node = Go("Node_" + names[i], map.transform, typeof(BoxCollider), typeof(Zalvivo.NodeMenu.NodeButtonBehaviour));
				node.transform.localPosition = new Vector3(i * 3, 0, 0);
				SetField(node.GetComponent<Zalvivo.NodeMenu.NodeButtonBehaviour>(), "level", names[i]);
				SetField(node.GetComponent<Zalvivo.NodeMenu.NodeButtonBehaviour>(), "defaultToOpen", i == 0);
			}
		}

		static void SetField(object target, string name, object value)
		{
			target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		}

		// Fills the project's components' unassigned serialized Component/GameObject fields: with an object of that
		// type already in the scene for the project's own types and cameras, else with a blank child of that type.
		static void Wire(GameObject go, int depth)
		{
			foreach (var c in go.GetComponents<Component>())
				if (c.GetType().Assembly == Game) WireFields(c, go, depth);
			foreach (Transform t in go.transform.Cast<Transform>().ToArray()) Wire(t.gameObject, depth);
		}

		static void WireFields(object target, GameObject owner, int depth)
		{
			for (var type = target.GetType(); type != null && type.Assembly == Game; type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsNotSerialized) continue;
					var ft = f.FieldType;
					var value = f.GetValue(target);
					if (value != null && !(value is UnityEngine.Object))
					{
						if (ft.Assembly == Game && !ft.IsValueType && !ft.IsArray && !ft.IsGenericType) WireFields(value, owner, depth);
						continue;
					}
					if (value as UnityEngine.Object != null || depth > 2) continue;
					string prefab;
					if (Prefabs.TryGetValue(type.Name + "." + f.Name, out prefab))
					{
						var asset = Resources.Load<GameObject>(prefab);
						f.SetValue(target, ft == typeof(GameObject) ? (object)asset : asset.GetComponent(ft));
					}
					else if (ft == typeof(GameObject)) f.SetValue(target, Go(f.Name, owner.transform, Ui(owner)));
					else if (typeof(Component).IsAssignableFrom(ft)) f.SetValue(target, Find(ft, owner, depth));
				}
		}

		static Component Find(Type ft, GameObject owner, int depth)
		{
			if (ft.Assembly == Game || ft == typeof(Camera))
				foreach (var r in roots.Concat(Program.Objects().Where(g => g.transform.parent == null)))
				{
					var found = r.GetComponentsInChildren<Component>(true).FirstOrDefault(ft.IsInstanceOfType);
					if (found != null) return found;
				}
			var t = ft.IsAbstract ? Concrete(ft) : ft;
			if (t == null) return null;
			var go = Go(ft.Name, owner.transform, Ui(owner));
			var c = go.GetComponent(t) ?? go.AddComponent(t);
			if (c is Renderer rend) rend.sharedMaterial = Resources.Load<Material>("Materials/" + ft.Name);
			if (t.Assembly == Game) Wire(go, depth + 1);
			return c;
		}

		// Blank children of UI objects are UI objects.
		static Type[] Ui(GameObject owner)
		{
			return owner.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
		}

		// Prefab fields that the scene would point at a prefab asset: "Class.field" -> Resources path.
		static readonly Dictionary<string, string> Prefabs = new Dictionary<string, string>
		{
			{ "UIPanelEditor.toolbarButtonPrefab", "Prefabs/UI/ToolbarButton" },
			{ "ContextMenuController.btnPrefab", "Prefabs/UI/ContextButton" },
		};

		static Type Concrete(Type t)
		{
			if (t.IsAssignableFrom(typeof(Image))) return typeof(Image);
			if (t.IsAssignableFrom(typeof(BoxCollider))) return typeof(BoxCollider);
			if (t.IsAssignableFrom(typeof(MeshRenderer))) return typeof(MeshRenderer);
			return null;
		}
	}
}
