/*
 * Picks one powered cable next to a non-cable circuit entity, tags it broken and dispatches a
 * repair request carrying the event's duration. Activate gathers the non-cable entities and scores
 * each live adjacent cable. It then sorts the scores and breaks the top-ranked cable. A consumer
 * with exactly one live cable cuts this short and loses that cable at once.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using SollaVik;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Events;
using Zalvivo.Interfaces;
using Zalvivo.Sim;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
    [fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
    public class AdvancedBreakDownEvent : EventBase
    {

        /// <summary>
        /// Seconds passed to the repair request for whichever cable gets broken.
        /// </summary>
        [SerializeField]
        public float duration = 5.0f;

        public override void Activate()
        {
            // find all clients
            var clients = new List<ICircuitEntityBehaviour>();
            // Cables are filtered out here, so only the entities they connect are scanned.
            modules.entities.GetEntitiesOnBoard<ICircuitEntityBehaviour>(ent => !(ent is CableBehaviour), ref clients);

            var cableCandidates = new List<KeyValuePair<CableBehaviour, float>>();
            foreach (ICircuitEntityBehaviour client in clients)
            {
                var neighbours = new List<ICircuitEntityBehaviour>(4);
                modules.entities.GetNeighbours<ICircuitEntityBehaviour>(client.Data.Coord, ref neighbours);

                var cables = new List<CableBehaviour>(4);
                int cableCount = 0;
                float currentSum = 0.0f;
                foreach(ICircuitEntityBehaviour neighbour in neighbours)
                {
                    var cable = neighbour as CableBehaviour;
                    // Only switched-on cables count toward the current sum and become candidates.
                    if (cable != null && neighbour.Data.On)
                    {
                        cables.Add(cable);
                        currentSum += cable.Current;
                        cableCount++;
                    }            
                }


                // handle special case when there is only one cable (can only be client)
                if (cableCount == 1 && client is IConsumer)
                {
                    ICircuitEntityBehaviour entity = cables[0];

                    // The first consumer found with a single live cable ends the whole scan here,
                    // so no weights are compared and later entities are never looked at.
                    entity.Data.Tags = TagsUtil.AddTag(entity.Data.Tags, EntityTags.BROKEN);

                    var req = new Zalvivo.QRepairRequest();
                    req.entity = entity;
                    req.duration = duration;
                    Messenger.Dispatch(req);

                    return;
                }

                // Base weight of 1000 for a producer's cables against 500 for others, so with
                // similar currents a producer's cable ranks first.
                float factor = client is IProducer ? 1000.0f : 500.0f;
                 
                // calculate weight (current through cable)
                foreach (CableBehaviour cable in cables)
                {
                    if (cableCount > 1)
                    {
                        // Checks whether the remaining cables could carry the total if one were
                        // lost: with 3 cables summing 90, each needs maxCapacity of at least 45,
                        // else its base weight is halved.
                        bool currentIsOk = (cable.Data.maxCapacity >= currentSum / (cableCount - 1));
                        cableCandidates.Add(new KeyValuePair<CableBehaviour, float>(cable, factor * (currentIsOk ? 1.0f : 0.5f) + cable.Current));
                    }
                    else
                    {
                        // A lone cable beside a non-consumer keeps the full base weight plus its
                        // own current.
                        cableCandidates.Add(new KeyValuePair<CableBehaviour, float>(cable, factor + cable.Current));
                    }
                }
            }

            // sort candidates by weight, highest first
            cableCandidates.Sort((KeyValuePair<CableBehaviour, float> pair1, KeyValuePair<CableBehaviour, float> pair2) => Math.Sign(pair2.Value - pair1.Value));

            // pick a cable
            if (cableCandidates.Count < 1)
                return;
            
            // Math.Sign of the reversed difference sorts descending, so weights 1040 and 530 put
            // the 1040 cable at index 0.
            ICircuitEntityBehaviour cableToBreak = cableCandidates[0].Key;
            
            cableToBreak.Data.Tags = TagsUtil.AddTag(cableToBreak.Data.Tags, EntityTags.BROKEN);

            var repairRequest = new Zalvivo.QRepairRequest();
            repairRequest.entity = cableToBreak;
            repairRequest.duration = duration;
            Messenger.Dispatch(repairRequest);
        }
    }
}
