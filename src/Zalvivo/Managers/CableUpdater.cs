/*
 * Tracks cable overloads: each update sets or clears a cable's not-connected notice, then, in
 * play, moves its load tension towards overload from the current and its capacity, dispatching
 * NTensionUpdated on change. At a tension of 1 it tags the cable OVERLOADED and dispatches
 * NOverloadedEntity. The OnConnected listener clears that tag and turns cables back on when an
 * NEntityConnected message names them. Update returns early for cables that are off, so only
 * connected cables build up tension.
 */
using UnityEngine;
using Zalvivo.Interfaces;
using Zalvivo.Data;

namespace Zalvivo.Managers
{
	public class CableUpdater
	{
        /// <summary>
        /// Shared across every cable this updater handles, so overload handling runs at most once
        /// per 0.1 seconds of HyperTime for all cables together.
        /// </summary>
        private float lastBreakDownTime;
        private EntityUpdater entityUpdater;
        private bool isSelected;

        public CableUpdater(EntityUpdater entityUpdater)
		{
            this.entityUpdater = entityUpdater;
            this.lastBreakDownTime = 0;

            SollaVik.Messenger.AddListener<NEntityConnected>(OnConnected);
		}

		private void OnConnected(NEntityConnected msg)
		{
			ToggleOn(msg.entity);

			for (int i = 0; i < msg.neighbours.Count; ++i)
			{
				ToggleOn(msg.neighbours[i]);
			}
		}

		/// <summary>
		/// Only entities tagged CABLE are touched; a cable that was switched off by an overload
		/// comes back on with its OVERLOADED tag removed.
		/// </summary>
		private void ToggleOn(ICircuitEntityBehaviour entity)
		{
            if (entity.Data.Type.HasTag(EntityType.CABLE))
            {
                entity.Data.Tags = entity.Data.Tags.RemoveTag(EntityTags.OVERLOADED);
                entity.Data.On = true;
            }
		}

        public void Update(Behaviours.Entities.CableBehaviour cable)
        {
            this.isSelected = (EntitySelector.CurrentlySelected == cable);

            // A cable needs two connections to count as connected; the selected cable and cables
            // under construction never get the warning, and broken cables keep whatever
            // notification they already have.
            if (!this.isSelected && cable.Data.ConnectionCount < 2 && !cable.Data.Tags.HasTag(EntityTags.UNDER_CONSTRUCTION) )
            {
                this.entityUpdater.Notify(cable, true, EntityNotificationType.NOT_CONNECTED);
            }
            else if (!cable.Data.Tags.HasTag(EntityTags.BROKEN) && !cable.Data.Tags.HasTag(EntityTags.UNDER_CONSTRUCTION))
            {
                this.entityUpdater.Notify(cable, false, EntityNotificationType.NONE);
            }

            if(!cable.Data.On)
            {
                return;
            }

			var tension = cable.LoadTension;
			float prevValue = (float)tension;

			if (!UIPanelEditor.inEditor)
			{
				// Below capacity a tiny 0.001 duration is passed; at or above capacity the cable's
				// overloadDuration is used, floored at 0.001 so it is never zero or negative.
				tension.GreaterThanOverTime(cable.Current, cable.Data.maxCapacity, cable.Data.maxCapacity + 5f,
											 (cable.Current >= cable.Data.maxCapacity) ? Mathf.Max(cable.Data.overloadDuration, 0.001f ) : 0.001f);
			}
			else
			{
				tension.GreaterThan(cable.Current, cable.Data.maxCapacity, cable.Data.maxCapacity + 5f);
			}

			float newValue = (float)tension;
			// Changes of 0.001 or less are not dispatched, which keeps tiny float jitter from
			// flooding listeners.
			if (System.Math.Abs(prevValue - newValue ) > 0.001f )
            {
                var nTensionUpdated = new NTensionUpdated();
                nTensionUpdated.cable = cable;
                nTensionUpdated.oldvalue = prevValue;
                nTensionUpdated.newvalue = newValue;
                SollaVik.Messenger.Dispatch(nTensionUpdated);
            }

			if ((float)tension >= 1f && !UIPanelEditor.inEditor)
            {
                // If another overload was handled within the last 0.1 seconds, this cable returns
                // with its tension still at 1 or more and is handled on a later update.
                if (SollaVik.HyperTime.time - lastBreakDownTime <= 0.1f)
                {
                    return;
                }

                lastBreakDownTime = SollaVik.HyperTime.time;

                NOverloadedEntity msg = new NOverloadedEntity();
                msg.entity = cable;
                SollaVik.Messenger.Dispatch(msg);
                cable.Data.Tags = cable.Data.Tags.AddTag(EntityTags.OVERLOADED);
                // Setting tension to 0.01 rather than 0 keeps it above zero, so ScoreManager still
                // counts the cable as an overloaded line.
                cable.LoadTension = 0.01f;
            }
        }
	}
}
