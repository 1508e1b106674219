using System;
using Zalvivo.Interfaces;

namespace Zalvivo.Sim.Elements
{
	/// <summary>
	/// A load drawing NominalPower at NominalVoltage: its conductance is NominalPower /
	/// NominalVoltage², so loads in parallel share a current in proportion to their demand.
	/// Demand changes every frame, so the conductance is written in Update.
	/// </summary>
	public class ResistorPower : CircuitElement
	{
		// Keeps a load without demand from leaving its node unconnected (a singular matrix).
		private const float MIN_POWER = 1E-4f;

		public float NominalPower;
		public float NominalVoltage;

		public ResistorPower(ICircuitEntityBehaviour owner) : base(owner)
		{
			type = ElementType.RESISTOR_POWER;
			NominalVoltage = 1f;
		}

		public float CurrentAbs
		{
			get { return Math.Abs(current); }
		}

		public override bool IsNonLinear
		{
			get { return true; }
		}

		private float Conductance
		{
			get { return Math.Max(NominalPower, MIN_POWER) / (NominalVoltage * NominalVoltage); }
		}

		public override void Stamp()
		{
			circuit.Stamp.NonLinear(nodes[0]);
			circuit.Stamp.NonLinear(nodes[1]);
		}

		public override void Update()
		{
			circuit.Stamp.Conductance(nodes[0], nodes[1], Conductance);
		}

		protected override void CalculateCurrent()
		{
			current = (volts[0] - volts[1]) * Conductance;
		}
	}
}
