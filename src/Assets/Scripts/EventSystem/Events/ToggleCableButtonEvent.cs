/*
 * Dispatches a message that hides or shows the cable button for one currency type, copying both
 * serialized fields into it.
 */
using FullSerializer;
using SollaVik;
using Zalvivo;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Events;
using Zalvivo.Sim;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	[fsObject (MemberSerialization = fsMemberSerialization.OptIn)]
	public class ToggleCableButtonEvent : EventBase
	{
		[SerializeField]
		public CurrencyType type;

		[SerializeField]
		public bool hide;

		public override void Activate ()
		{
			CToggleCableButton msg = new CToggleCableButton ();
			msg.type = type;
			msg.hide = hide;
			Messenger.Dispatch (msg);
		}
	}
}
