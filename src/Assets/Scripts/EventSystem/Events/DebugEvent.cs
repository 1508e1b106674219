/*
 * Writes the configured text to the game's log when the event activates.
 */
using FullSerializer;
using Zalvivo.Events;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class DebugEvent : EventBase
	{
		[SerializeField]
		public string text;

		public override void Activate ()
		{
			D.Log (this.text);
		}
	}
}
