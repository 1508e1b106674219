using System;
using Zalvivo.Interfaces;

namespace Zalvivo.Sim.Elements
{
	/// <summary>
	/// A current source pushing its value out of post 0 (From) into the circuit and back in at
	/// post 1 (To). The value changes every frame, so it is written in Update.
	/// </summary>
	public class Current : CircuitElement
	{
		private float currentValue;

		public Current(ICircuitEntityBehaviour owner) : base(owner)
		{
			type = ElementType.CURRENT;
		}

		public void SetCurrentValue(float value)
		{
			currentValue = value;
		}

		public float Power
		{
			get { return Math.Abs((volts[0] - volts[1]) * currentValue); }
		}

		public override void Stamp()
		{
			circuit.Stamp.RightSide(nodes[0]);
			circuit.Stamp.RightSide(nodes[1]);
		}

		public override void Update()
		{
			circuit.Stamp.CurrentSource(nodes[1], nodes[0], currentValue);
		}

		protected override void CalculateCurrent()
		{
			current = currentValue;
		}
	}
}
