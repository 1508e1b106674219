// Stand-in for the Unity engine (UnityEngine.Input, Touch, TouchPhase): input state that the start sets; KeyDown holds for one frame (until Input.EndFrame).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly bool[] buttons = new bool[3];
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		static List<Touch> touchList = new List<Touch>();

		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButton(int button) { return buttons[button]; }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		public static int touchCount { get { return touchList.Count; } }
		public static Touch[] touches { get { return touchList.ToArray(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }

		// Hooks for the start.
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		public static void SetMouseButton(int button, bool pressed)
		{
			buttons[button] = pressed;
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (keys.Contains(key) == pressed) return;
			if (pressed) { keys.Add(key); keysDown.Add(key); }
			else keys.Remove(key);
		}

		// The touches of this frame, with their phases (Began, Moved, Ended ...).
		public static void SetTouches(params Touch[] frameTouches) { touchList = new List<Touch>(frameTouches); }

		// Called by the frame loop at the end of each frame: one-frame states end; touches that began or moved
		// stand still, ended ones go.
		public static void EndFrame()
		{
			keysDown.Clear();
			List<Touch> next = new List<Touch>();
			foreach (Touch t in touchList) {
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
				Touch s = t;
				s.phase = TouchPhase.Stationary;
				s.deltaPosition = Vector2.zero;
				next.Add(s);
			}
			touchList = next;
		}
	}
}
