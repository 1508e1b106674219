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
	public static class Program
	{
		static bool quit;

		public static int Main(string[] args)
		{
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			if (args.Length > 0) Application.persistentDataPath = args[0];
			Application.quitting += () => quit = true;
			Scenes.Register();
			EngineLoop.LoadScene("Game");
			EngineLoop.Run(1f);
			string line;
			while (!quit && (line = Console.ReadLine()) != null)
			{
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
				Console.WriteLine("> " + line.Trim());
				try { Execute(line.Trim()); }
				catch (Exception e) { Console.WriteLine("! " + e.Message); }
			}
			PlayerPrefs.Save();
			return 0;
		}

		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		public static void Execute(string line)
		{
			var a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			switch (a[0])
			{
				case "tap": Tap(new Vector2(F(a[1]), F(a[2]))); break;
				case "dtap": Tap(new Vector2(F(a[1]), F(a[2]))); Tap(new Vector2(F(a[1]), F(a[2]))); break;
				case "hold": Press(new Vector2(F(a[1]), F(a[2]))); EngineLoop.Run(F(a[3])); Release(new Vector2(F(a[1]), F(a[2]))); break;
				case "drag": Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4]))); break;
				case "pinch": Pinch(new Vector2(F(a[1]), F(a[2])), F(a[3]), F(a[4])); break;
				case "click": Click(line.Substring(6).Trim()); break;
				case "cell": Tap(CellPoint(int.Parse(a[1]), int.Parse(a[2]))); break;
				case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); break;
				case "wait": EngineLoop.Run(F(a[1])); break;
				case "show": Console.Write(Show()); break;
				case "quit": quit = true; break;
				default: Console.WriteLine("! unknown command " + a[0]); break;
			}
		}

		static void Frame() { EngineLoop.Step(); }

		static void Press(Vector2 p)
		{
			Input.SetMousePosition(p);
			Input.SetMouseButton(0, true);
			Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Began });
			EventSystem.current?.PointerDown(p);
			Frame();
		}

		static void Release(Vector2 p)
		{
			Input.SetMousePosition(p);
			Input.SetMouseButton(0, false);
			Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Ended });
			EventSystem.current?.PointerUp(p);
			Frame();
			Input.SetTouches();
		}

		static void Tap(Vector2 p) { Press(p); Release(p); Frame(); }

		static void Drag(Vector2 from, Vector2 to)
		{
			Press(from);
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
		}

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

		static void Key(KeyCode key)
		{
			Input.SetKey(key, true);
			Frame();
			Input.SetKey(key, false);
			Frame();
		}

		// A finger on the named UI object (a name, or a path below a root).
		static void Click(string name)
		{
			var go = Objects().FirstOrDefault(g => g.activeInHierarchy && (g.name == name || Path(g).EndsWith("/" + name)));
			if (go == null) { Console.WriteLine("! no active object named " + name); return; }
			EventSystem.current.ClickObject(go);
			Frame();
		}

		// The screen point above the centre of grid cell C,R (the grid lies on the ground plane, a unit a cell).
		static Vector2 CellPoint(int c, int r)
		{
			var p = Camera.main.WorldToScreenPoint(new Vector3(c + 0.5f, 0, r + 0.5f));
			return new Vector2(p.x, p.y);
		}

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
			var splash = UnityEngine.Object.FindObjectOfType<SplashPanel>();
			if (splash != null && splash.GetComponent<Canvas>().enabled) sb.AppendLine("[SplashPanel]");
			foreach (var node in UnityEngine.Object.FindObjectsOfType<Zalvivo.NodeMenu.NodeButtonBehaviour>())
				if (node.GetComponentInParent<Zalvivo.NodeMenu.NodeMap>().GetCamera().enabled)
					sb.AppendLine("  node " + node.name.Replace("Node_", "") + ": " + string.Join(" ", node.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text)));
			return sb.ToString();
		}

		static void Describe(Transform t, StringBuilder sb)
		{
			foreach (Transform c in t)
			{
				if (!c.gameObject.activeSelf) continue;
				var text = c.GetComponent<Text>()?.text ?? c.GetComponent<TMPro.TMP_Text>()?.text;
				if (c.GetComponent<Button>() != null)
				{
					var label = c.GetComponentsInChildren<Text>().Select(x => x.text).FirstOrDefault(x => !string.IsNullOrEmpty(x));
					sb.AppendLine("  (" + c.name + (label == null ? "" : ": " + label.Replace("\n", " ")) + ")");
					continue;
				}
				else if (!string.IsNullOrEmpty(text)) sb.AppendLine("  " + c.name + ": " + text.Replace("\n", " "));
				Describe(c, sb);
			}
		}
	}
}
