/*
 * Sets ProdConsValue on the SwedenBehaviour at a given coordinate when activated; if no such
 * entity stands at that coordinate, nothing changes.
 */
using FullSerializer;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Events;
using Zalvivo.Sim;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	[fsObject (MemberSerialization = fsMemberSerialization.OptIn)]
	public class UpdateSwedenValuesEvent : EventBase
	{
		[SerializeField]
		public Point coord;

		[SerializeField]
		public float value;

		public override void Activate ()
		{
			SwedenBehaviour entity = null;
			if(modules.entities.GetEntityAt<SwedenBehaviour> (this.coord, out entity))
			{
				entity.ProdConsValue = value;
			}
		}
	}
}
