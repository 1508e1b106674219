namespace Zalvivo.Sim
{
	/// <summary>
	/// An integer rectangle: x, y is the corner, and a point is inside up to but not including
	/// x + width and y + height.
	/// </summary>
	public class Rectangle
	{
		public int x;
		public int y;
		public int width;
		public int height;

		public void SetBounds(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public bool Contains(int px, int py)
		{
			return px >= x && py >= y && px < x + width && py < y + height;
		}
	}
}
