using System;
using Zalvivo.Interfaces;

namespace Zalvivo.Sim.Elements
{
	/// <summary>
	/// A wire of a cable or transformer.
	/// </summary>
	public class Resistor : CircuitElement
	{
		// A house at the nominal 0.1 V is 1 / (100 * demand) ohm (2.5E-4 for a demand of 40); a
		// wire stays far below any load even over a long line, so demand, not distance, decides
		// how power splits. Much lower, the wire currents drown in float rounding.
		public const float WIRE_RESISTANCE = 1E-7f;

		private float resistance;

		public Resistor(ICircuitEntityBehaviour owner) : base(owner)
		{
			type = ElementType.RESISTOR;
			resistance = WIRE_RESISTANCE;
		}

		public float Resistance
		{
			get { return resistance; }
		}

		public float CurrentAbs
		{
			get { return Math.Abs(current); }
		}

		public float VoltageDiffAbs
		{
			get { return Math.Abs(volts[0] - volts[1]); }
		}

		public float Power
		{
			get { return (volts[0] - volts[1]) * current; }
		}

		public override void Stamp()
		{
			circuit.Stamp.Resistor(nodes[0], nodes[1], resistance);
		}

		protected override void CalculateCurrent()
		{
			current = (volts[0] - volts[1]) / resistance;
		}
	}
}
