/*
 * Pauses or resumes HyperTime when activated: a true paused flag calls Pause and false calls
 * Start, so one class serves both timeline steps.
 */
using FullSerializer;
using SollaVik;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Events;
using Zalvivo.Sim;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	[fsObject (MemberSerialization = fsMemberSerialization.OptIn)]
	public class SetPausedEvent : EventBase
	{
		[SerializeField]
		public bool paused;

		public override void Activate ()
		{
			if(paused)
			{
				HyperTime.Pause ();
			}
			else
			{
				HyperTime.Start ();
			}
		}
	}
}
