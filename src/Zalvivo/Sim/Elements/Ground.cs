using Zalvivo.Interfaces;

namespace Zalvivo.Sim.Elements
{
	/// <summary>
	/// One post held at 0 V by a voltage source to the ground node 0.
	/// </summary>
	public class Ground : CircuitElement
	{
		public Ground(ICircuitEntityBehaviour owner) : base(owner)
		{
			type = ElementType.GROUND;
		}

		public override int GetPostCount()
		{
			return 1;
		}

		public override int GetVoltageSourceCount()
		{
			return 1;
		}

		public override void Stamp()
		{
			circuit.Stamp.VoltageSource(0, nodes[0], voltSource, 0f);
		}

		public override void SetCurrent(int vs, float c)
		{
			current = -c;
		}

		public override bool HasGroundConnection(int n)
		{
			return true;
		}
	}
}
