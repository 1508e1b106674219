using Zalvivo.Interfaces;

namespace Zalvivo.Sim.Elements
{
	/// <summary>
	/// Passes power between its two sides like a wire.
	/// </summary>
	public class Transformer : Resistor
	{
		public Transformer(ICircuitEntityBehaviour owner) : base(owner)
		{
			type = ElementType.TRANSFORMER;
		}
	}
}
