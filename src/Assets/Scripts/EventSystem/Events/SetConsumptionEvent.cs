/*
 * Overwrites the minimum and maximum consumption of the consumer at a fixed tile when activated; a
 * tile without a consumer is left alone.
 */
using FullSerializer;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Events;
using Zalvivo.Sim;
using UnityEngine;
namespace Assets.Scripts.EventSystem.Events
{
	[fsObject (MemberSerialization = fsMemberSerialization.OptIn)]
	public class SetConsumptionEvent : EventBase
	{
		[SerializeField]
		public Point tile;

		[SerializeField]
		public float minConsumption;

		[SerializeField]
		public float maxConsumption;

		public override void Activate ()
		{
			ConsumerBehaviour entity;
			// The return value is unused; a null out parameter is what the next check treats as a
			// missing consumer.
			modules.entities.GetEntityAt<ConsumerBehaviour> (this.tile.x, this.tile.y, out entity);

			if(entity == null)
			{
				return;
			}

			entity.Data.MinConsumption = minConsumption;
			entity.Data.MaxConsumption = maxConsumption;
			entity.Data.MinConsumption = minConsumption;
		}
	}
}
