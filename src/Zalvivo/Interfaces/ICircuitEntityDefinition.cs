/*
 * Adds circuit fields to an entity definition: owner behaviour, virtual coordinate, on state and
 * connection points.
 */
using Zalvivo.Sim;

namespace Zalvivo.Interfaces
{
    public interface ICircuitEntityDefinition : IGameEntityDefinition
    {
        ICircuitEntityBehaviour Owner { get; }

        Point VirtualCoord { get; set; }
        bool On { get; set; }
        Point[] Connections { get; }
    }
}
