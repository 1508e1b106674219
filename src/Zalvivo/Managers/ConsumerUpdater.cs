/*
 * Runs one frame of a switched-on consumer: copies its demand into its circuit element, updates
 * its consumption tension, dispatches how much of the demand is met and shows or clears a
 * power-shortage notification.
 */
using UnityEngine;
using Zalvivo.Interfaces;
using Zalvivo.Data;

namespace Zalvivo.Managers
{
    public class ConsumerUpdater
    {
		private EntityUpdater entityUpdater;
        /// <summary>
        /// One message instance is reused and redispatched on every update to avoid allocating per
        /// call.
        /// </summary>
        private NConsumerHappinessChanged happiness;

        public ConsumerUpdater(EntityUpdater entityUpdater)
		{
			this.entityUpdater = entityUpdater;
            this.happiness = new NConsumerHappinessChanged();
		}

		public void Update(IConsumer consumer)
        {
            if(!consumer.Data.On)
            {
                return;
            }

            // Sync circuit element power
            consumer.CircuitElement.NominalPower = consumer.Data.Consumption;

            // Update "consumption" tension based on difference in power
            consumer.ConsumptionTension.Difference(consumer.ActualConsumption, consumer.Data.Consumption, 1F);

            this.happiness.entity = consumer;
            // Share of demand met, kept in 0..1: consumption 10 and actual 7 gives 0.7; zero
            // demand gives 0 instead of dividing by zero.
            this.happiness.value = (consumer.Data.Consumption == 0F) ? 0F : Mathf.Clamp01(consumer.ActualConsumption / consumer.Data.Consumption);
            SollaVik.Messenger.Dispatch(this.happiness);

            // HACK - cast to IGameEntityBehaviour to read/write notification property
            IGameEntityBehaviour behaviour = consumer as IGameEntityBehaviour;

            // Show notification if something is wrong
            if ((float)consumer.ConsumptionTension >= 1F && (consumer.Data.Consumption - consumer.ActualConsumption) > 0F) 
            {
                // Notify only when the shortage notice is not already shown, so it is not raised
                // again every frame.
                if (behaviour.Notification == null || behaviour.Notification.notificationType != EntityNotificationType.POWER_SHORTAGE)
                {
                    entityUpdater.Notify(behaviour, true, EntityNotificationType.POWER_SHORTAGE);
                }
            }
            else
            {
                // Clears only when there is no notification or the current one is the shortage, so
                // notifications of other types stay.
                if (behaviour.Notification == null || behaviour.Notification.notificationType == EntityNotificationType.POWER_SHORTAGE)
                {
                    entityUpdater.Notify(consumer as IGameEntityBehaviour, false, EntityNotificationType.NONE);
                }
            }
        }
    }
}
