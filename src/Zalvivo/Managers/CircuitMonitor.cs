/*
 * Groups circuit entities into connected circuits and keeps totals for each circuit: producer and
 * consumer counts, consumption, production and frequency. The entity manager and simulator circuit
 * arrive only with the setup message, so that message must come before any change message. A
 * circuit change rebuilds the grouping and then recomputes the totals. A production or consumption
 * change only recomputes the totals over the grouping already built. Either way, producers' actual
 * output is then rescaled from the new totals and one update notification is dispatched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Sim;
using Zalvivo.Interfaces;
using Zalvivo.Sim.Elements;
using Zalvivo.Behaviours.Entities;

namespace Zalvivo.Managers
{
    /// <summary>
    /// One connected circuit: its entities plus totals that UpdateCircuits recalculates from zero
    /// each time.
    /// </summary>
    public class CircuitData
    {
        public List<ICircuitEntityBehaviour> entities;
        public int consumers;
        public int producers;
        public float consumption;
        public float production;
        /// <summary>
        /// Frequency that HzMonitor derives from this circuit's production and consumption.
        /// </summary>
        public float Hz;

        public CircuitData()
        {
            entities = new List<ICircuitEntityBehaviour>();
        }
    }

    public class CircuitMonitor
    {
        private List<CircuitData> circuitCache;
        private EntityManager entities;
        private Circuit circuit;
        /// <summary>
        /// A single notification instance, reused for every dispatch.
        /// </summary>
        private NCircuitsUpdated updated;

        public CircuitMonitor()
        {
            Messenger.AddListener<NProductionChanged>((NProductionChanged msg) => { ProdConsChanged(); });
            Messenger.AddListener<NConsumptionChanged>((NConsumptionChanged msg) => { ProdConsChanged(); });
            Messenger.AddListener<NCircuitChanged>(CircuitChanged);
            Messenger.AddListener<NSetupComplete>(OnSetupComplete);

            circuitCache = new List<CircuitData>();
            updated = new NCircuitsUpdated();
        }

        private void OnSetupComplete(NSetupComplete msg)
        {
            entities = msg.modules.entities;
            circuit = msg.modules.simulator.Circuit;
        }

        private void CircuitChanged(Message msg)
        {
            // Order matters: the totals are summed over the grouping built by UpdateCache, and
            // UpdateProducers reads those totals.
            this.UpdateCache();
            this.UpdateCircuits();
            this.UpdateProducers();

            Messenger.Dispatch(updated);
        }

        private void ProdConsChanged()
        {
            this.UpdateCircuits();
            this.UpdateProducers();

            Messenger.Dispatch(updated);
        }

        /// <summary>
        /// Rebuilds the cache with one CircuitData per element list from the simulator, in the same
        /// order. An entity joins the first circuit that holds any element at its virtual
        /// coordinate and is then removed from the pool, so it belongs to at most one circuit.
        /// Entities that match no circuit are left out.
        /// </summary>
        private void UpdateCache()
        {
            List<List<CircuitElement>> elementLists = circuit.GetCircuits();
            circuitCache.Clear();

            List<ICircuitEntityBehaviour> availableEntities = new List<ICircuitEntityBehaviour>();
            entities.GetEntities<ICircuitEntityBehaviour>(ref availableEntities);

            foreach (List<CircuitElement> list in elementLists)
            {
                CircuitData circuitData = new CircuitData();
                // Walks backwards so that RemoveAt does not shift entries still to be visited.
                for (int entityIndex = availableEntities.Count - 1; entityIndex >= 0; entityIndex--)
                {
                    ICircuitEntityBehaviour circuitEntity = availableEntities[entityIndex];
                    List<CircuitElement> elements = circuit.GetElements(circuitEntity.Data.VirtualCoord);

                    foreach (CircuitElement element in elements)
                    {
                        if (!list.Contains(element))
                            continue;

                        if (!circuitData.entities.Contains(circuitEntity))
                            circuitData.entities.Add(circuitEntity);

                        availableEntities.RemoveAt(entityIndex);
                        break;
                    }
                }

                circuitCache.Add(circuitData);
            }
        }

        /// <summary>
        /// Scales each producer's output by the ratio consumption / production, capped at its rated
        /// Production and at the circuit's total consumption. Example: production 100 and
        /// consumption 50 give a ratio of 0.5, so a producer rated 40 gets 20. With consumption 150
        /// the ratio is 1.5, which gives 60, capped to 40. With zero total production the ratio is
        /// 0 and every producer gets 0.
        /// </summary>
        private void UpdateProducers()
        {
            foreach (CircuitData circuitData in circuitCache)
            {
                foreach (ICircuitEntityBehaviour entityBehaviour in circuitData.entities)
                {
                    float exceedAmount = circuitData.production != 0.0f ?
                        circuitData.consumption / circuitData.production : 
                        0.0f;

                    // Only plain producers and producers flagged SWEDEN are handled; other types
                    // are left unchanged.
                    switch (EntityTypeHelper.GetBaseType(entityBehaviour.Data.Type))
                    {
                        case EntityType.PRODUCER:
                            IProducer producer = entityBehaviour as IProducer;
                            float production = Mathf.Clamp(producer.Data.Production * exceedAmount, 0.0f, producer.Data.Production);
                            producer.Data.ActualProduction = Mathf.Clamp(production, 0.0f, circuitData.consumption);
                            break;
                        case EntityType.PRODUCER | EntityType.SWEDEN:
                            SwedenBehaviour swedenBehaviour = entityBehaviour as SwedenBehaviour;
                            float sweden_productionAmount = Mathf.Clamp(swedenBehaviour.Data.Production * exceedAmount, 0.0f, swedenBehaviour.Data.Production);
                            swedenBehaviour.Data.ActualProduction = Mathf.Clamp(sweden_productionAmount, 0.0f, circuitData.consumption);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Resets and re-sums each circuit's totals, counting only entities whose Data.On is set.
        /// </summary>
        private void UpdateCircuits()
        {
            foreach (CircuitData circuitData in circuitCache)
            {
                circuitData.production = 0.0f;
                circuitData.producers = 0;
                circuitData.consumers = 0;
                circuitData.consumption = 0.0f;

                foreach (ICircuitEntityBehaviour entityBehaviour in circuitData.entities)
                {
                    if (!entityBehaviour.Data.On)
                        continue;

                    SwedenBehaviour swedenBehaviour = entityBehaviour as SwedenBehaviour;

                    switch (EntityTypeHelper.GetBaseType(entityBehaviour.Data.Type))
                    {
                        case EntityType.CONSUMER:
                            circuitData.consumers++;
                            circuitData.consumption += (entityBehaviour.Data as ConsumerDefinition).Consumption;
                            break;
                        case EntityType.PRODUCER:
                            circuitData.producers++;
                            circuitData.production += (entityBehaviour as IProducer).Data.Production;
                            break;
                        // A SWEDEN entity counts as a producer or consumer only while the matching
                        // percentage is above zero, but it then adds its full Production or
                        // Consumption.
                        case EntityType.PRODUCER | EntityType.SWEDEN:
                            if (swedenBehaviour.Data.ProductionPercentage > 0.0f)
                            {
                                circuitData.producers++;
                                circuitData.production += swedenBehaviour.Data.Production;
                            }
                            break;
                        case EntityType.CONSUMER | EntityType.SWEDEN:
                            if (swedenBehaviour.Data.ConsumptionPercentage > 0.0f)
                            {
                                circuitData.consumers++;
                                circuitData.consumption += swedenBehaviour.Data.Consumption;
                            }
                            break;
                    }
                }

                circuitData.Hz = HzMonitor.CalculateHz(circuitData.production, circuitData.consumption);
            }
        }

        /// <summary>
        /// Returns the cache list itself, so changes made by the caller alter the monitor's state.
        /// </summary>
        public List<CircuitData> GetCircuits()
        {
            return circuitCache;
        }

        /// <summary>
        /// Linear search that returns the first circuit containing the entity, or null if the
        /// entity is in none.
        /// </summary>
        public CircuitData GetCircuit(ICircuitEntityBehaviour entity)
        {
            int count = circuitCache.Count;
            for (int i = 0; i < count; i++)
            {
                CircuitData circuitData = circuitCache[i];
                if (circuitData.entities.Contains(entity))
                    return circuitData;
            }
            return null;
        }

        /// <summary>
        /// Removes from the cache itself every circuit that has no entity IsType reports as
        /// CONSUMER or PRODUCER, then returns the cache. Removed circuits stay gone until
        /// UpdateCache rebuilds the list.
        /// </summary>
        public List<CircuitData> GetValidCircuits()
        {
            // Iterates backwards so that removals do not skip circuits.
            for (int i = circuitCache.Count - 1; i >= 0; i--)
            {
                bool hasComponent = false;

                for (int j = 0; j < circuitCache[i].entities.Count; j++)
                {
                    ICircuitEntityBehaviour entity = circuitCache[i].entities[j];
                    hasComponent |= EntityTypeHelper.IsType(entity.Data.Type, EntityType.CONSUMER);
                    hasComponent |= EntityTypeHelper.IsType(entity.Data.Type, EntityType.PRODUCER);

                    if (hasComponent) break;
                }

                if (!hasComponent)
                    circuitCache.RemoveAt(i);
            }

            return circuitCache;
        }
    }
}
