/*
 * An integer 2D value type with vector arithmetic, value equality and named unit steps. Above,
 * Below, Left and Right each ask whether this point sits one step from the argument in that
 * direction.
 */
using System;
using UnityEngine;

namespace Zalvivo.Sim
{
	/// <summary>
	/// A grid cell or circuit coordinate; up is +y, right is +x.
	/// </summary>
	[Serializable]
	public struct Point
	{
		public int x;
		public int y;

		public static readonly Point zero = new Point(0, 0);
		public static readonly Point one = new Point(1, 1);
		public static readonly Point up = new Point(0, 1);
		public static readonly Point down = new Point(0, -1);
		public static readonly Point left = new Point(-1, 0);
		public static readonly Point right = new Point(1, 0);

		public Point(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public Point(Point p) : this(p.x, p.y)
		{
		}

		/// <summary>
		/// For example, (2, 3).Above((2, 2)) is true, since (2, 2) + up is (2, 3).
		/// </summary>
		public bool Above(Point p) { return this == p + up; }
		public bool Below(Point p) { return this == p + down; }
		public bool Left(Point p) { return this == p + left; }
		public bool Right(Point p) { return this == p + right; }

		/// <summary>
		/// Sums and differences are unchecked by default, so they wrap past the int limits.
		/// </summary>
		public static Point operator +(Point a, Point b) { return new Point(a.x + b.x, a.y + b.y); }
		public static Point operator -(Point a, Point b) { return new Point(a.x - b.x, a.y - b.y); }
		public static Point operator -(Point a) { return new Point(-a.x, -a.y); }
		public static bool operator ==(Point a, Point b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Point a, Point b) { return !(a == b); }
		/// <summary>
		/// Needs a cast; each int becomes a float, which is exact only up to 2^24 in size.
		/// </summary>
		public static explicit operator Vector2(Point p) { return new Vector2(p.x, p.y); }

		public override bool Equals(object obj)
		{
			// Only a boxed Point can match; null or any other type gives false.
			return obj is Point && this == (Point)obj;
		}

		public override int GetHashCode()
		{
			// Each coordinate gets its own multiplier before the XOR, so swapping x and y
			// generally changes the hash; the products may wrap.
			return x * 73856093 ^ y * 19349663;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}
}
