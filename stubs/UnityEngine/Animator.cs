// Stand-in for the Unity engine (UnityEngine.Animator, RuntimeAnimatorController, StateMachineBehaviour, AnimatorStateInfo): a small state machine of named states with triggers, timed moves and behaviours.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public struct AnimatorStateInfo
	{
		internal string m_Tag;

		public bool IsTag(string tag) { return m_Tag == tag; }
	}

	// The states stand in for the controller's graph (set by the start or a prefab's "fields"): the first is the
	// default state; SetTrigger(t) enters the state whose trigger is t at the animator's next update; after `length`
	// seconds a state moves to `next`.
	// Entering a state calls OnStateEnter of its behaviours (StateMachineBehaviour class names).
	public class Animator : Behaviour
	{
		[Serializable]
		public class State
		{
			public string name = "", tag = "", trigger = "", next = "";
			public float length;
			public string[] behaviours = new string[0];
		}

		public State[] states = new State[0];
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		State m_Current;
		float m_Time;
		string m_Trigger;
		readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
		readonly Dictionary<string, StateMachineBehaviour[]> m_Behaviours = new Dictionary<string, StateMachineBehaviour[]>();

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var s = m_Current ?? new State();
			return new AnimatorStateInfo { m_Tag = s.tag };
		}

		public void SetTrigger(string name) { if (isActiveAndEnabled) m_Trigger = name; }

		public void SetBool(string name, bool value) { m_Bools[name] = value; }

		public void Rebind() { m_Bools.Clear(); m_Trigger = null; Enter(states.Length > 0 ? states[0] : null); }

		void OnEnable() { Rebind(); }

		void Update()
		{
			var trigger = m_Trigger;
			m_Trigger = null;
			if (trigger != null)
				foreach (var s in states) if (s.trigger == trigger) { Enter(s); return; }
			if (m_Current == null) return;
			m_Time += Time.deltaTime;
			if (m_Current.length > 0f && m_Time >= m_Current.length && m_Current.next != "")
				foreach (var s in states) if (s.name == m_Current.next) { Enter(s); break; }
		}

		void Enter(State s)
		{
			m_Current = s;
			m_Time = 0f;
			if (s == null) return;
			StateMachineBehaviour[] list;
			if (!m_Behaviours.TryGetValue(s.name, out list))
			{
				var made = new List<StateMachineBehaviour>();
				foreach (var typeName in s.behaviours)
				{
					var t = Resources.FindType(typeName);
					if (t != null) made.Add((StateMachineBehaviour)ScriptableObject.CreateInstance(t));
				}
				m_Behaviours[s.name] = list = made.ToArray();
			}
			var info = GetCurrentAnimatorStateInfo(0);
			foreach (var b in list)
			{
				try { b.OnStateEnter(this, info, 0); }
				catch (Exception e) { EngineLoop.LogException(e); }
			}
		}
	}
}
