namespace Zalvivo.Sim.Elements
{
	/// <summary>
	/// Post num of elm sits on the node holding this link.
	/// </summary>
	public class CircuitNodeLink
	{
		public int num;
		public CircuitElement elm;
	}
}
