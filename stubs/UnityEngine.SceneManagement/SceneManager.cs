// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes come from the start's registry (EngineLoop.RegisterScene) and are built in the next frame.
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int handle;
		string m_Name;

		internal Scene(int handle, string name) { this.handle = handle; m_Name = name; }

		public string name { get { return m_Name; } }
		public bool isLoaded { get { return EngineLoop.IsLoaded(this); } }
		public bool IsValid() { return handle != 0; }

		public GameObject[] GetRootGameObjects()
		{
			if (!isLoaded) throw new System.ArgumentException("The scene is not loaded.");
			return EngineLoop.Roots(this);
		}

		public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
		public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
		public override bool Equals(object other) { return other is Scene s && s.handle == handle; }
		public override int GetHashCode() { return handle; }
	}

	public static class SceneManager
	{
		/// <summary>
		/// Here the load is always finished within the next EngineLoop.Step, while Unity may spread
		/// a load over several frames.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return EngineLoop.LoadSceneAsync(sceneName, mode); }
		public static Scene GetSceneByName(string name) { return EngineLoop.GetSceneByName(name); }
	}
}
