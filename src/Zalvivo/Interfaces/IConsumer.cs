/*
 * Contract for a consumer entity: its definition, consumption values, resistor-power circuit
 * element and audio transform.
 */
using UnityEngine;

using Zalvivo.Data;
using Zalvivo.Sim.Elements;

namespace Zalvivo.Interfaces
{
    public interface IConsumer
    {
        ConsumerDefinition Data { get; set; }
        float ActualConsumption { get; }
        ValueTension ConsumptionTension { get; set; }
        ResistorPower CircuitElement { get; set; }

        Transform AudioHolder { get; }
    }
}
