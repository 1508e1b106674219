namespace Zalvivo.Sim
{
	public static class Points
	{
		/// <summary>
		/// Turns the points in place from rotation index from to index to, a quarter turn
		/// clockwise seen from above per step (as Quaternion.Euler(0, 90, 0) turns (x, z)), and
		/// returns the new index.
		/// </summary>
		public static int Rotate(Point[] points, int from, int to)
		{
			int turns = ((to - from) % 4 + 4) % 4;
			for (int i = 0; i < points.Length; i++)
			{
				for (int t = 0; t < turns; t++)
				{
					points[i] = new Point(points[i].y, -points[i].x);
				}
			}
			return to;
		}
	}
}
