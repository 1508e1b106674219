/*
 * Each update pushes a producer's ActualProduction into its circuit element, when it has one, and
 * sets its PRODUCER notification.
 */
using UnityEngine;
using Zalvivo.Interfaces;
using Zalvivo.Data;

namespace Zalvivo.Managers
{
	public class ProducerUpdater
	{
		private EntityUpdater entityUpdater;

        public ProducerUpdater(EntityUpdater entityUpdater)
		{
			this.entityUpdater = entityUpdater;
		}

		public void Update(IProducer producer)
		{            
            if(producer.CircuitElement != null)
            {
                producer.CircuitElement.SetCurrentValue(producer.Data.ActualProduction);
            }

            entityUpdater.Notify(producer as IGameEntityBehaviour, true, EntityNotificationType.PRODUCER);
        }
	}
}
