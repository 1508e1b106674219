using UnityEngine;
using Zalvivo.Interfaces;
using Zalvivo.Data;
using Zalvivo.Behaviours.Entities;

namespace Zalvivo.Managers
{
	public class SwedenUpdater
	{
		private EntityUpdater entityUpdater;

		public SwedenUpdater(EntityUpdater entityUpdater)
		{
			this.entityUpdater = entityUpdater;

            SollaVik.Messenger.AddListener<NSpawnedEntity>(OnSpawnedEntity);
            SollaVik.Messenger.AddListener<NRemovedEntity>(OnRemovedEntity);
        }        

        private void OnRemovedEntity(NRemovedEntity msg)
        {
            if(!msg.entity.Data.Type.HasTag(EntityType.SWEDEN) )
            {
                return;
            }

            // Reset sweden "dummy" type... ugly
            (msg.entity as SwedenBehaviour).Data.Type = EntityType.SWEDEN;
        }

        private void OnSpawnedEntity(NSpawnedEntity msg)
        {
            if(!msg.entity.Data.Type.HasTag(EntityType.SWEDEN))
            {
                return;
            }

			var def = msg.entity.Data as SwedenDefinition;

            // Assign sweden "dummy" type to actual type
			if (def.Type.GetBaseType() == EntityType.SWEDEN)
            {               
				def.Type = EntityType.PRODUCER | EntityType.SWEDEN;
			}             
		}

		/* We can keep this much much simpler for now since there is only a single instance of this in the game.
           However, making it a module in EntityUpdater makes it consistent with IConsumers and IProducers
        */
		public void Update(SwedenBehaviour sweden)
		{
            if (!sweden.Data.On)
            {
                return;
            }

            SwedenDefinition definition = sweden.Data;

			// Update producer of sweden
			if (definition.Type.HasTag(EntityType.PRODUCER))
            {
                sweden.CircuitElmProd.SetCurrentValue(definition.ActualProduction);
                entityUpdater.Notify(sweden, true, EntityNotificationType.PRODUCER);                
			}

			// Update consumer of sweden
			if (definition.Type.HasTag(EntityType.CONSUMER))
            {
                sweden.CircuitElmCons.NominalPower = definition.Consumption;
                sweden.ConsumptionTension.Difference(sweden.ActualConsumption, sweden.Data.Consumption, 1F);

                if ((float)sweden.ConsumptionTension >= 1F && (definition.Consumption - sweden.ActualConsumption) > 0F)
                {
                    if (sweden.Notification == null || sweden.Notification.notificationType != EntityNotificationType.POWER_SHORTAGE)
                    {
                        entityUpdater.Notify(sweden, true, EntityNotificationType.POWER_SHORTAGE);
                    }
                }
                else
                {
                    if (sweden.Notification == null || sweden.Notification.notificationType == EntityNotificationType.POWER_SHORTAGE)
                    {
                        entityUpdater.Notify(sweden, false, EntityNotificationType.NONE);
                    }
                }
            }                        
		}
	}
}
