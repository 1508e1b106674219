// Stand-in for Fabric audio middleware (Fabric.EventManager, EventAction): logs each sound event posted to it, keeps the parameters it is given and logs each change of value.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fabric {
	public enum EventAction { PlaySound, StopSound }

	public class EventManager {
		public static readonly EventManager Instance = new EventManager();

		private readonly Dictionary<(string, string, GameObject), float> parameters = new Dictionary<(string, string, GameObject), float>();

		/// <summary>Logs only when the value of this event's parameter (on this object) changes.</summary>
		public void SetParameter(string eventName, string parameterName, float value, GameObject parentGameObject = null) {
			var key = (eventName, parameterName, parentGameObject);
			float old;
			if (parameters.TryGetValue(key, out old) && old == value) return;
			parameters[key] = value;
			Console.WriteLine("[Fabric] " + eventName + " " + parameterName + " = " + value + (ReferenceEquals(parentGameObject, null) ? "" : " on " + parentGameObject.name));
		}

		/// <summary>Logs the sound played or stopped, and on which object: "Sound play: name on object".</summary>
		public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject) {
			Console.WriteLine("Sound " + (eventAction == EventAction.PlaySound ? "play: " : "stop: ") + eventName + (parentGameObject != null ? " on " + parentGameObject.name : ""));
			return true;
		}
	}
}
