// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent with listeners; those added while the start builds a scene count as the scene's persistent calls (kept by Instantiate, not removed by RemoveAllListeners).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal List<Delegate> persistent = new List<Delegate>();
		internal List<Delegate> runtime = new List<Delegate>();

		protected void Add(Delegate d) { (EngineLoop.BuildingScene ? persistent : runtime).Add(d); }
		protected void Remove(Delegate d) { runtime.RemoveAll(x => x.Equals(d)); }
		public void RemoveAllListeners() { runtime.Clear(); }

		protected Delegate[] Calls()
		{
			var all = new List<Delegate>(persistent);
			all.AddRange(runtime);
			return all.ToArray();
		}

		// The copy keeps the persistent calls, pointed at the copied objects where the target was copied.
		internal UnityEventBase CopyWith(Func<object, object> remap)
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy.runtime = new List<Delegate>();
			copy.persistent = new List<Delegate>();
			foreach (var d in persistent)
			{
				var target = d.Target is Object ? remap(d.Target) : d.Target;
				copy.persistent.Add(target == d.Target ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method));
			}
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (UnityAction a in Calls()) a(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls()) a(arg0); }
	}
}
