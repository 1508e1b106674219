// Stand-in for Advanced FPS Counter (CodeStage.AdvancedFPSCounter): a scene object whose memory counter reads this process's memory.
using System;
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter {
	public enum OperationMode {
		Disabled,
		Background,
		Normal
	}

	public class AFPSCounter : MonoBehaviour {
		public static AFPSCounter Instance { get; private set; }

		public OperationMode OperationMode = OperationMode.Normal;
		public readonly MemoryCounterData memoryCounter = new MemoryCounterData();

		/// <summary>Adds the counter object once; later calls keep the first.</summary>
		public static void AddToScene() {
			if (Instance != null) return;
			var go = new GameObject("Advanced FPS Counter");
			DontDestroyOnLoad(go);
			Instance = go.AddComponent<AFPSCounter>();
			Console.WriteLine("[AFPSCounter] added to scene");
		}
	}

	public class MemoryCounterData {
		/// <summary>Bytes the process holds.</summary>
		public long LastTotalValue { get { return Environment.WorkingSet; } }
		/// <summary>Bytes allocated on the managed heap.</summary>
		public long LastAllocatedValue { get { return GC.GetTotalMemory(false); } }
	}
}
