/*
 * Add spawns the DEV/FPSCounter prefab from Resources. When a main camera exists, it also gives
 * that camera a GUILayer if it lacks one.
 */
using UnityEngine;

namespace Zalvivo.Debuggers 
{
	public static class FPSCounter
	{
		public static void Add()
		{
			var go = Resources.Load("DEV/FPSCounter") as GameObject;
			UnityEngine.GameObject.Instantiate(go);

			if(Camera.main == null)
			{
				return;
			}	

			if(Camera.main.gameObject.GetComponent<GUILayer>() == null)
			{
				Camera.main.gameObject.AddComponent<GUILayer>();
			}
		}
	}
}
