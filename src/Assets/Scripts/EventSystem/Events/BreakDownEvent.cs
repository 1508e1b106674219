/*
 * Breaks the circuit entity at a fixed tile by tagging it broken and dispatching a repair request
 * with the set duration; nothing happens if the tile holds no entity.
 */
using FullSerializer;
using SollaVik;
using Zalvivo;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Events;
using Zalvivo.Interfaces;
using Zalvivo.Sim;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class BreakDownEvent : EventBase
	{
		[SerializeField]
		public Point  tile;

		[SerializeField]
		public float duration = 5.0f;

		public override void Activate ()
		{
			ICircuitEntityBehaviour entity;

			// No entity at the tile means no tag and no repair request.
			if (!modules.entities.GetEntityAt (tile, out entity))
			{
				return;
			}

			entity.Data.Tags = TagsUtil.AddTag (entity.Data.Tags, EntityTags.BROKEN);

			var req = new Zalvivo.QRepairRequest();
			req.entity = entity;
			req.duration = duration;

			Messenger.Dispatch(req);
		}
	}
}
