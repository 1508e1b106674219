/*
 * Contract for a producer entity: definition, production tension, power, Hz value, Current circuit
 * element and audio transform.
 */
using UnityEngine;

using Zalvivo.Data;
using Zalvivo.Sim.Elements;

namespace Zalvivo.Interfaces
{
    public interface IProducer
    {
        ProducerDefinition Data { get; set; }
        ValueTension ProductionTension { get; set; }
        float Power { get; }
        Current CircuitElement { get; set; }
        float Hz { get; }

        Transform AudioHolder { get; }
    }
}
