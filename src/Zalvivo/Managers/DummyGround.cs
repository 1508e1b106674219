/*
 * Holds a ground element paired with a current source, both initially null.
 */
using UnityEngine;
using Zalvivo.Sim;
using Zalvivo.Sim.Elements;

namespace Zalvivo.Managers
{
    public class DummyGround
    {
        public Zalvivo.Sim.Elements.Ground ground = null;
        public Zalvivo.Sim.Elements.Current source = null;
    }
}
