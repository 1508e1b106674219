/*
 * Extends the game entity contract with circuit state: the definition, ground, simulator element,
 * connected behaviours, visualisation item, numbered lines and wire transforms. LineCount tells
 * how many lines GetLine, SetLine and ClearLine address by index n. Data redeclares the inherited
 * Data with a narrower type, so the base member is hidden rather than overridden.
 */
using System.Collections.Generic;
using UnityEngine;
using Zalvivo.Managers;
using Zalvivo.Sim.Elements;

namespace Zalvivo.Interfaces
{
    public interface ICircuitEntityBehaviour : IGameEntityBehaviour
    {
        ICircuitEntityDefinition Data { get; }
        DummyGround Ground { get; set; }
        CircuitElement CircuitElement { get; }
        List<ICircuitEntityBehaviour> Connections { get; }
        PowerVizItem vizItem { get; set; }

        int LineCount { get; }
        LineData GetLine(int n);
        void SetLine(int n, LineData value);
        void ClearLine(int n);

        Transform WireHolder { get; }
        List<Transform> WirePoints { get; }
        List<GameObject> Wires { get; set; }
        bool isConnected { get; set; }
        bool isDisrupted { get; set; }
    }
}
