// The start: plays the engine's part for the game's scripts. It opens the first scene, runs frames, turns typed
// commands (one per line on standard input) into input and prints the screen as text.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalvivo.UI;

namespace Player
{
	/// <summary>
	/// Runs the game's scripts without a screen. Main builds the scenes, lets one second pass, then
	/// reads one command per line. Each input helper first sets the pointer, touch or key state and
	/// only then steps frames, so scripts that read Input see it. Show turns the live objects back
	/// into text.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Set by the "quit" command or by the engine's quitting event. The loop tests it before
		/// reading each next line, so the command that set it is the last one run.
		/// </summary>
		static bool quit;

		public static int Main(string[] args)
		{
			// Both the default for new threads and the current thread use the invariant culture.
			// Numbers in commands and in printed output therefore always use a dot as the decimal
			// sign, whatever the machine's locale.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// An optional first argument moves where saved data goes, so separate runs can keep
			// separate saves.
			if (args.Length > 0) Application.persistentDataPath = args[0];
			Application.quitting += () => quit = true;
			// When SELVALIN_SERVER is set and not empty, both the production and the staging
			// server settings take its value. Otherwise both keep their own.
			var server = Environment.GetEnvironmentVariable("SELVALIN_SERVER");
			if (!string.IsNullOrEmpty(server)) SelvaLin.SelvaLinSettings.instance.productionServer = SelvaLin.SelvaLinSettings.instance.stagingServer = server;
			// Scenes must be registered before the first LoadScene, which builds "Game" through
			// its registered builder. The one second run afterwards lets start-up code settle
			// before the first command arrives.
			Scenes.Register();
			EngineLoop.LoadScene("Game");
			EngineLoop.Run(1f);
			string line;
			while (!quit && (line = Console.ReadLine()) != null)
			{
				// Blank lines and lines starting with # are skipped without an echo, so a script
				// file can carry comments.
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
				// Commands are echoed with "> " and failures with "! ", so the transcript pairs
				// each command with its result. An exception, such as a missing argument, prints
				// its message and the next line still runs.
				Console.WriteLine("> " + line.Trim());
				try { Execute(line.Trim()); }
				catch (Exception e) { Console.WriteLine("! " + e.Message); }
			}
			// Saved settings are written once, after the loop ends for either reason.
			PlayerPrefs.Save();
			return 0;
		}

		/// <summary>
		/// Parses with the invariant culture, so "0.5" is a half regardless of locale.
		/// </summary>
		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		/// <summary>
		/// Dispatches on the first word; coordinates are screen points and durations are seconds.
		/// Main calls it with a trimmed, non-empty line, so a[0] always exists there.
		/// </summary>
		public static void Execute(string line)
		{
			var a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			switch (a[0])
			{
				case "tap": Tap(new Vector2(F(a[1]), F(a[2]))); break;
				case "dtap": Tap(new Vector2(F(a[1]), F(a[2]))); Tap(new Vector2(F(a[1]), F(a[2]))); break;
				// "hold X Y S" keeps the finger down while S seconds of frames run, then lifts it
				// at the same point.
				case "hold": Press(new Vector2(F(a[1]), F(a[2]))); EngineLoop.Run(F(a[3])); Release(new Vector2(F(a[1]), F(a[2]))); break;
				case "drag": Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4]))); break;
				case "dragto": DragTo(a[1], int.Parse(a[2]), int.Parse(a[3])); break;
				case "dragcell": Drag(CellPoint(int.Parse(a[1]), int.Parse(a[2])), CellPoint(int.Parse(a[3]), int.Parse(a[4]))); break;
				case "holdcell": { var p = CellPoint(int.Parse(a[1]), int.Parse(a[2])); Press(p); EngineLoop.Run(F(a[3])); Release(p); } break;
				// Everything after the name and one space is the value, so it may contain spaces:
				// "set Title My level" gives name "Title" and value "My level". With no value, an
				// empty string is passed.
				case "set": Set(a[1], a.Length > 2 ? line.Substring(line.IndexOf(a[1]) + a[1].Length + 1) : ""); break;
				case "pinch": Pinch(new Vector2(F(a[1]), F(a[2])), F(a[3]), F(a[4])); break;
				// "click " is six characters long, so the rest of the line is the object's name,
				// spaces kept.
				case "click": Click(line.Substring(6).Trim()); break;
				case "cell": Tap(CellPoint(int.Parse(a[1]), int.Parse(a[2]))); break;
				case "dcell": Tap(CellPoint(int.Parse(a[1]), int.Parse(a[2]))); Tap(CellPoint(int.Parse(a[1]), int.Parse(a[2]))); break;
				// The key name ignores case: "key escape" gives KeyCode.Escape.
				case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); break;
				case "wait": EngineLoop.Run(F(a[1])); break;
				// Only "focus on" brings the app back; any other word sends it away.
				case "focus": Focus(a[1] == "on"); break;
				// Same six-character prefix rule as click: the rest of the line is the button
				// title.
				case "alert": PressAlert(line.Substring(6).Trim()); break;
				case "show": Console.Write(Show()); break;
				case "quit": quit = true; break;
				default: Console.WriteLine("! unknown command " + a[0]); break;
			}
		}

		static void Frame() { EngineLoop.Step(); }

		/// <summary>
		/// With an object given, the pointer goes down on it directly instead of on whatever the
		/// point hits. The frame afterwards is the one in which scripts see the button held and the
		/// touch Began.
		/// </summary>
		static void Press(Vector2 p, GameObject on = null)
		{
			Input.SetMousePosition(p);
			Input.SetMouseButton(0, true);
			Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Began });
			if (on != null) EventSystem.current?.PointerDown(on);
			else EventSystem.current?.PointerDown(p);
			Frame();
		}

		/// <summary>
		/// The Ended touch lasts exactly one frame. Clearing the touches after it leaves the
		/// following frames with no finger on the screen.
		/// </summary>
		static void Release(Vector2 p)
		{
			Input.SetMousePosition(p);
			Input.SetMouseButton(0, false);
			Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Ended });
			EventSystem.current?.PointerUp(p);
			Frame();
			Input.SetTouches();
		}

		/// <summary>
		/// Press and Release each run a frame. The third frame lets whatever the click set off run
		/// before the next command.
		/// </summary>
		static void Tap(Vector2 p) { Press(p); Release(p); Frame(); }

		/// <summary>
		/// Ten Moved steps cover the way evenly. From 0,0 to 100,0 the finger passes 10,0, 20,0 and
		/// so on up to 100,0, each step with deltaPosition 10,0. It is released at the end point,
		/// followed by one more frame.
		/// </summary>
		static void Drag(Vector2 from, Vector2 to, GameObject on = null)
		{
			Press(from, on);
			const int steps = 10;
			for (int i = 1; i <= steps; i++)
			{
				var p = Vector2.Lerp(from, to, i / (float)steps);
				Input.SetMousePosition(p);
				Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Moved, deltaPosition = (to - from) / steps });
				EventSystem.current?.PointerMove(p);
				Frame();
			}
			Release(to);
			Frame();
		}

		/// <summary>
		/// Two fingers stay level and symmetric about c while their distance goes from d0 to d1. i
		/// runs from 0 to 11: 0 is Began at d0, 1 to 10 are Moved, and 11 is Ended, where Min holds
		/// the distance at d1. With c 500,500, d0 100 and d1 300, the fingers start at x 450 and
		/// 550 and end at 350 and 650.
		/// </summary>
		static void Pinch(Vector2 c, float d0, float d1)
		{
			const int steps = 10;
			for (int i = 0; i <= steps + 1; i++)
			{
				float d = Mathf.Lerp(d0, d1, Mathf.Min(i, steps) / (float)steps) / 2f;
				var phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
				Input.SetTouches(new Touch { fingerId = 0, position = c - new Vector2(d, 0), phase = phase },
					new Touch { fingerId = 1, position = c + new Vector2(d, 0), phase = phase });
				Frame();
			}
			Input.SetTouches();
			Frame();
		}

		// Presses the button with this title on the native alert shown last.
		static void PressAlert(string title)
		{
			// Only the current alert's positive and negative buttons are compared, by exact title.
			// No alert at all prints the same message as no matching button.
			var alert = ZendaTra.Alert.current;
			var button = alert == null ? null : new[] { alert.PositiveButton, alert.NegativeButton }.FirstOrDefault(b => b != null && b.Title == title);
			if (button == null) { Console.WriteLine("! no alert button " + title); return; }
			// Cleared before the handler runs, so an alert that the handler opens stays current
			// for a later "alert" command.
			ZendaTra.Alert.current = null;
			button.Handler();
			Frame();
		}

		/// <summary>
		/// The key is down for one frame and up the next, so scripts see both the press and the
		/// release.
		/// </summary>
		static void Key(KeyCode key)
		{
			Input.SetKey(key, true);
			Frame();
			Input.SetKey(key, false);
			Frame();
		}

		// The app leaves the foreground (off) or comes back (on), as a phone tells it: focus and pause.
		static void Focus(bool on)
		{
			// Leaving sends focus lost before pause; coming back sends unpause before focus
			// regained, the reverse order.
			if (!on) EngineLoop.Broadcast("OnApplicationFocus", false);
			EngineLoop.Broadcast("OnApplicationPause", !on);
			if (on) EngineLoop.Broadcast("OnApplicationFocus", true);
			Frame();
		}

		// A finger on the named UI object (a name, or a path below a root, or the icon it shows).
		static void Click(string name)
		{
			var go = Find(name);
			if (go == null) { Console.WriteLine("! no active object named " + name); return; }
			EventSystem.current.ClickObject(go);
			Frame();
		}

		/// <summary>
		/// Two passes over Objects. The first matches an exact name or a path ending in "/" plus
		/// the name, so "PausePanel/MenuButtons/Start" picks one of several Start buttons. The
		/// second matches any image whose sprite name ends with the name. Only active objects under
		/// no disabled canvas count, and the first in scene order wins.
		/// </summary>
		static GameObject Find(string name)
		{
			return Objects().FirstOrDefault(g => g.activeInHierarchy && Shown(g) && (g.name == name || Path(g).EndsWith("/" + name)))
				?? Objects().FirstOrDefault(g => g.activeInHierarchy && Shown(g) && g.GetComponent<Image>()?.sprite?.name.EndsWith(name) == true);
		}

		// Not under a hidden canvas (a panel hides by disabling its canvas, so its buttons take no touch).
		static bool Shown(GameObject g)
		{
			// Checks the object and every parent above it; one disabled canvas anywhere hides it.
			for (var t = g.transform; t != null; t = t.parent)
				if (t.GetComponent<Canvas>() != null && !t.GetComponent<Canvas>().enabled) return false;
			return true;
		}

		// A finger pressed on the named UI object and dragged onto grid cell C,R, released there.
		static void DragTo(string name, int c, int r)
		{
			var go = Find(name);
			if (go == null) { Console.WriteLine("! no active object named " + name); return; }
			Rect rect;
			// The press starts at the centre of the object's screen rectangle and goes to that
			// object directly, whatever lies on top.
			EventSystem.ScreenRect(go, out rect);
			Drag(rect.center, CellPoint(c, r), go);
		}

		// Types text into the named input field (as pasted: one change) or moves the named slider to a value.
		static void Set(string name, string value)
		{
			var go = Find(name);
			if (go == null) { Console.WriteLine("! no active object named " + name); return; }
			// A slider takes the parsed number. Any other object is treated as an input field,
			// whose text is set in one assignment.
			var slider = go.GetComponent<Slider>();
			if (slider != null) slider.value = F(value);
			else go.GetComponent<InputField>().text = value;
			Frame();
		}

		// The screen point above grid cell C,R of the loaded level (the game's own grid-to-world mapping).
		static Vector2 CellPoint(int c, int r)
		{
			var w = Vector3.zero;
			UnityEngine.Object.FindObjectOfType<Zalvivo.Behaviours.GameBehaviour>().modules.level.Grid.ConvertRealCoordToWorldSpace(c, r, ref w);
			var p = Camera.main.WorldToScreenPoint(w);
			return new Vector2(p.x, p.y);
		}

		/// <summary>
		/// Yields every object of the loaded scenes among Game, UI, NodeMap and Audio, inactive
		/// ones included. Each root comes first, then its children depth first, and scenes not
		/// loaded are skipped. The sequence is lazy, so each caller walks the scenes afresh.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<GameObject> Objects()
		{
			foreach (var scene in new[] { "Game", "UI", "NodeMap", "Audio" })
			{
				var s = UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene);
				if (!s.IsValid()) continue;
				foreach (var r in s.GetRootGameObjects())
					foreach (var t in r.GetComponentsInChildren<Transform>(true)) yield return t.gameObject;
			}
		}

		/// <summary>
		/// Starts from the root name, e.g. "UI/ScreenSpace/DefaultPanel/PauseButton".
		/// </summary>
		static string Path(GameObject g)
		{
			return g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;
		}

		// The screen in text: each visible panel with the texts and buttons shown in it, and the node map's nodes.
		public static string Show()
		{
			var sb = new StringBuilder();
			foreach (var panel in UnityEngine.Object.FindObjectsOfType<UIPanel>())
			{
				if (!panel.Visible || !panel.gameObject.activeInHierarchy) continue;
				sb.AppendLine("[" + panel.name + "]");
				Describe(panel.transform, sb);
			}
			foreach (var menu in UnityEngine.Object.FindObjectsOfType<ContextMenuController>())
				if (menu.GetComponent<Canvas>().enabled)
					sb.AppendLine("  context menu: " + string.Join(" ", menu.GetComponentsInChildren<ContextButton>().Select(b => b.icon.sprite.name)));
			if (GUI.labels.Count > 0) sb.AppendLine("[GUI] " + string.Join(" | ", GUI.labels));
			var m = UnityEngine.Object.FindObjectOfType<Zalvivo.Behaviours.GameBehaviour>()?.modules;
			// The map lines need a loaded level grid and the touch camera, so they are left out on
			// the menu.
			if (m?.level?.Grid != null && m.mobileTouchCamera != null)
			{
				var sel = Zalvivo.Managers.EntitySelector.CurrentlySelected;
				var focus = m.zoomManager.FocusedEntity;
				var at = m.mobileTouchCamera.anchor.localPosition;
				// The anchor's x and z give its place on the ground plane, with one decimal each,
				// e.g. "[Camera] at 12.0,-3.5 zoom 40.0", then the zoom level and the focused
				// entity's cell if any.
				sb.AppendLine(string.Format("[Camera] at {0:0.0},{1:0.0} zoom {2:0.0} {3}{4}", at.x, at.z, m.mobileTouchCamera.CamZoom, m.zoomManager.ZoomLevel,
					focus == null ? "" : " focus " + focus.Data.Coord.x + "," + focus.Data.Coord.y));
				if (sel != null) sb.AppendLine("[Selected] " + sel.Data.Type + " at " + sel.Data.Coord.x + "," + sel.Data.Coord.y);
				// What moves on the map: the cells of power pulses and of a tornado.
				var moving = Objects().Where(g => g.activeInHierarchy && (g.name == "Pulse" || g.GetComponent<Tornado>() != null)).Select(g =>
				{
					var cell = Zalvivo.Sim.Point.zero;
					// Each pulse's or tornado's world x and z are mapped back to the grid cell it
					// is over.
					m.level.Grid.ConvertWorldSpaceToReal(g.transform.position.x, g.transform.position.z, ref cell);
					return (g.name == "Pulse" ? "pulse " : "tornado ") + cell.x + "," + cell.y;
				}).ToArray();
				if (moving.Length > 0) sb.AppendLine("[Map] " + string.Join(", ", moving));
				// The weather's look: the sun light's intensity and the weather effects that emit.
				var weather = UnityEngine.Object.FindObjectOfType<WeatherEffectsController>();
				if (weather != null && weather.container.activeSelf)
					sb.AppendLine("[Weather] light " + weather.GetComponent<Light>().intensity.ToString("0.00") + " " +
						string.Join(" ", weather.GetComponentsInChildren<ParticleSystem>().Where(p => p.enableEmission).Select(p => p.name)));
			}
			var splash = UnityEngine.Object.FindObjectOfType<SplashPanel>();
			if (splash != null && splash.GetComponent<Canvas>().enabled) sb.AppendLine("[SplashPanel]");
			foreach (var node in UnityEngine.Object.FindObjectsOfType<Zalvivo.NodeMenu.NodeButtonBehaviour>())
				if (node.GetComponentInParent<Zalvivo.NodeMenu.NodeMap>().GetCamera().enabled)
					sb.AppendLine("  node " + node.name.Replace("Node_", "") + ": " + string.Join(" ", node.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text))
						+ " " + node.GetType().GetField("state", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(node)
						+ " stars " + node.transform.Cast<Transform>().Count(t => t.name.StartsWith("Star") && t.gameObject.activeSelf));
			foreach (var gate in UnityEngine.Object.FindObjectsOfType<Zalvivo.NodeMenu.NodeGateBehaviour>())
				if (gate.GetComponentInParent<Zalvivo.NodeMenu.NodeMap>().GetCamera().enabled)
				{
					var padlock = gate.GetComponentInChildren<Animator>(true);
					// Reported locked while the padlock is active and not in a state tagged
					// "Unlocked". During the Unlock animation the tag is still "Locked", so the
					// gate reads locked until that state ends.
					bool locked = padlock.gameObject.activeSelf && !padlock.GetCurrentAnimatorStateInfo(0).IsTag("Unlocked");
					sb.AppendLine("  " + gate.name + ": " + gate.GetComponentInChildren<TMPro.TMP_Text>().text + " stars to go" + (locked ? ", locked" : ", open"));
				}
			return sb.ToString();
		}

		// Images that carry meaning on screen: stars and locks by name, icons by sprite, bars by fill, Hz meter arrows by place along the
		// meter (0..1), other arrows by direction, lamps by colour.
		static string ImageText(Transform c)
		{
			// A missing or disabled image says nothing. After that, the first name rule that
			// matches decides, so the order of the tests matters.
			var img = c.GetComponent<Image>();
			if (img == null || !img.enabled) return null;
			if (c.name.Contains("Star") || c.name.Contains("Lock")) return c.name;
			if (c.name.EndsWith("Marker")) return c.name + " at " + ((RectTransform)c).anchoredPosition.x.ToString("0") + "," + ((RectTransform)c).anchoredPosition.y.ToString("0");
			if (c.name == "icon" && img.sprite != null) return "icon " + img.sprite.name;
			// The fill is scaled by the bar's x scale: a fill of 0.5 at scale 0.8 reads 40%.
			if (c.name.EndsWith("Bar")) return c.name + ": " + Mathf.RoundToInt(100 * img.fillAmount * c.localScale.x) + "%";
			// Tested before the general Arrow rule, which would otherwise report an HzArrow as up
			// or down.
			if (c.name.StartsWith("HzArrow")) return c.name + " at " + ((RectTransform)c).anchorMax.x.ToString("0.00");
			// Within one degree of 180 about z counts as down; anything else counts as up.
			if (c.name.Contains("Arrow")) return c.name + (Mathf.Abs(c.localEulerAngles.z - 180) < 1 ? " down" : " up");
			if (c.name.Contains("Lamp"))
			{
				// Named after the first public Color field of ColorManager whose value on the
				// instance equals the lamp's colour exactly. Without a match, the raw colour is
				// printed.
				var colour = typeof(ColorManager).GetFields().FirstOrDefault(f => f.FieldType == typeof(Color) && (Color)f.GetValue(ColorManager.instance) == img.color);
				return c.name + ": " + (colour?.Name ?? img.color.ToString());
			}
			return null;
		}

		/// <summary>
		/// Walks active children depth first. A button gives one line, labelled with its first
		/// enabled non-empty Text, and its children are not walked. Otherwise a shown text, or else
		/// an image's meaning, gives a line, and the children follow.
		/// </summary>
		static void Describe(Transform t, StringBuilder sb)
		{
			foreach (Transform c in t)
			{
				if (!c.gameObject.activeSelf) continue;
				// A disabled text is not drawn: its stale string is not on the screen.
				var shown = c.GetComponents<Graphic>().FirstOrDefault(g => g.enabled && (g is Text || g is TMPro.TMP_Text));
				// Precedence: an enabled Text, then an enabled TMP text, then an input field's
				// text, then a slider's value.
				var text = (shown as Text)?.text ?? (shown as TMPro.TMP_Text)?.text ?? c.GetComponent<InputField>()?.text ?? c.GetComponent<Slider>()?.value.ToString();
				var note = c.GetComponent<NotificationWindow>();
				if (note != null && note.owner != null)
					sb.AppendLine("  " + note.notificationType + " at " + note.owner.Data.Coord.x + "," + note.owner.Data.Coord.y + (((RectTransform)c).sizeDelta == Vector2.zero ? "" : ", open"));
				if (c.GetComponent<Button>() != null)
				{
					var label = c.GetComponentsInChildren<Text>().Where(x => x.enabled).Select(x => x.text).FirstOrDefault(x => !string.IsNullOrEmpty(x));
					sb.AppendLine("  (" + c.name + (label == null ? "" : ": " + label.Replace("\n", " ")) + ")");
					continue;
				}
				else if (!string.IsNullOrEmpty(text)) sb.AppendLine("  " + c.name + ": " + text.Replace("\n", " ").Replace("\0", ""));
				else if (ImageText(c) != null) sb.AppendLine("  " + ImageText(c));
				Describe(c, sb);
			}
		}
	}
}
