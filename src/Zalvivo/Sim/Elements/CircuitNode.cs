using System.Collections.Generic;

namespace Zalvivo.Sim.Elements
{
	/// <summary>
	/// A point of the circuit where element posts meet.
	/// </summary>
	public class CircuitNode
	{
		public int x;
		public int y;
		public List<CircuitNodeLink> links = new List<CircuitNodeLink>(4);
		public bool isInternal;

		public void Reset()
		{
			x = 0;
			y = 0;
			links.Clear();
			isInternal = false;
		}
	}
}
