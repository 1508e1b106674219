/*
 * Plain data holding two grid points, a and b.
 */
using Zalvivo.Sim;

namespace Zalvivo.Data
{
	public class WireNode
	{
		public Point a = default(Point);
		public Point b = default(Point);
	}
}
