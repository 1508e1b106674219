// Stand-in for the Unity engine (UnityEngine.ParticleSystem, Canvas, CanvasGroup, AudioListener, AudioClip, GUILayer, GUIStyle, GUI): state kept, nothing drawn; GUI labels are kept for the start to show.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public float duration = 5f;
		public float emissionRate = 10f;
		public bool enableEmission = true;
		internal int particleCount;
		internal bool isPlaying = true;

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; particleCount = 0; }
		public void Emit(int count) { particleCount += count; }
	}

	public sealed class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
		public int sortingOrder { get; set; }
		public Camera worldCamera { get; set; }

		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class AudioListener : Behaviour { }

	public sealed class AudioClip : Object { }

	public sealed class GUILayer : Behaviour { }

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public static class GUI
	{
		// The labels drawn by OnGUI in the last frame.
		public static readonly List<string> labels = new List<string>();

		public static void Label(Rect position, string text) { labels.Add(text); }
		public static void Label(Rect position, string text, GUIStyle style) { labels.Add(text); }
	}
}
