/*
 * Keeps an inclusive integer rectangle in which width and height count cells, so corners (4,5) and
 * (2,3) give x 2, y 3, width 3, height 3. Set replaces the bounds whichever way the corners are
 * ordered. Adjust only grows the current bounds so they also cover new corners.
 */
using System;

namespace Zalvivo.Sim
{
	public class BoundingBox : Rectangle
	{
		public float dpx1;
		public float dpy1;

		public BoundingBox(int x, int y, int x2, int y2)
		{
			this.x = Math.Min(x, x2);
			this.y = Math.Min(y, y2);
			width = Math.Abs(x2 - x) + 1;
			height = Math.Abs(y2 - y) + 1;
		}

		public void Set(int x1, int y1, int x2, int y2)
		{
			if (x1 > x2)
			{
				int tmp = x1;
				x1 = x2;
				x2 = tmp;
			}

			if (y1 > y2)
			{
				int tmp = y1;
				y1 = y2;
				y2 = tmp;
			}

			SetBounds(x1, y1, x2 - x1 + 1, y2 - y1 + 1);
		}

		public void Set(int x1, int y1)
		{
			SetBounds(x1, y1, width, height);
		}

		public void Set(Point p1, Point p2, double w)
		{
			Set(p1.x, p1.y, p2.x, p2.y);
			int dx1 = ((int)(dpx1 * w));
			int dy1 = ((int)(dpy1 * w));
			// After Set, this widens the box symmetrically around p1 by dpx1 and dpy1 scaled by w.
			// For example, dpx1 0.5 and w 4 give dx1 2. The int cast truncates toward zero.
			Adjust(p1.x + dx1, p1.y + dy1, p1.x - dx1, p1.y - dy1);
		}

		public void Adjust(int x1, int y1, int x2, int y2)
		{
			if (x1 > x2)
			{
				int tmp = x1;
				x1 = x2;
				x2 = tmp;
			}

			if (y1 > y2)
			{
				int tmp = y1;
				y1 = y2;
				y2 = tmp;
			}

			x1 = Math.Min(x, x1);
			y1 = Math.Min(y, y1);
			x2 = Math.Max(x + width - 1, x2);
			y2 = Math.Max(y + height - 1, y2);

			SetBounds(x1, y1, x2 - x1 + 1, y2 - y1 + 1);
		}

		public void Adjust(Point p1, Point p2)
		{
			Adjust(p1.x, p1.y, p2.x, p2.y);
		}

		public override string ToString()
		{
			return "BoundingBox {"
				+ "x:" + x
				+ ", y:" + y
				+ ", width:" + width
				+ ", height:" + height
				+ "}";
		}
	}
}
