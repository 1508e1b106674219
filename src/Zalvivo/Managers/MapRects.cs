/*
 * Static table of tile shapes, keyed by the integer value of an EntityType, that the entity
 * factories copy into each new entity's Tiles. The static constructor fills the table once, and
 * CopyFrom hands out a fresh array on every call.
 */
using System.Collections.Generic;
using Zalvivo.Sim;
using SollaVik;
using Zalvivo.Data;
using Zalvivo.Behaviours.Entities;

namespace Zalvivo.Managers
{
	public static class MapRects
	{
		/// <summary>
		/// Every listed shape starts with offset (0,0) and adds offsets around it, for 1 to 12
		/// points per shape.
		/// </summary>
		public static Dictionary<int, Point[]> tiles;

		public static Point[] CopyFrom(EntityType type)
		{
			// A type missing from the table throws KeyNotFoundException.
			var original = tiles[(int)type];
			var copy = new Point[original.Length];
			for(int i = 0; i < copy.Length; i++)
			{
				// Each point is rebuilt through the Point constructor into a new array, so writing
				// to a slot of the returned array does not touch the shared table.
				copy[i] = new Point(original[i]);
			}

			return copy;
		}

		static MapRects()
		{
			tiles = new Dictionary<int, Point[]> ();

			tiles.Add(6208, new Point[]
				{
					new Point(0,0),
				}
			);

			tiles.Add(6272, new Point[]
				{
					new Point(0,0),
					new Point(0,1),
				}
			);

			tiles.Add(6400, new Point[]
				{
					new Point(0,0),
					new Point(0,1),
					new Point(1,0),
					new Point(1,1)
				}
			);

			tiles.Add(10304, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(10368, new Point[]
				{
					new Point(0,0),
					new Point(0,1),
					new Point(-1,1),
					new Point(1,1),
					new Point(-1,0),
					new Point(1,0),
					new Point(0,-1),
					new Point(-1,-1),
				}
			);

			tiles.Add(10496, new Point[]
				{
					new Point(0,0),
					new Point(0,1),
					new Point(0,-1),
					new Point(0,2),

					new Point(-1,0),
					new Point(-1,1),
					new Point(-1,-1),
					new Point(-2,-1),
					new Point(-2,0),

					new Point(1,0),
					new Point(1,1),
					new Point(1,-1),
				}
			);
			
			tiles.Add(1024, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(66, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(130, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(258, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(68, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(132, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(260, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(33, new Point[]
				{
					new Point(0,0)
				}
			);

			// Ten cells: the origin plus a three-wide block over rows 1 to 3.
			tiles.Add(17, new Point[]
				{
					new Point(0,0),
					new Point(-1,1),
					new Point(0,1),
					new Point(1,1),
					new Point(-1,2),
					new Point(0,2),
					new Point(1,2),
					new Point(-1,3),
					new Point(0,3),
					new Point(1,3),
				}
			);

			tiles.Add(9, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(1025, new Point[]
				{
					new Point(0,0)
				}
			);

			tiles.Add(512, new Point[]
				{
					new Point(0,0)
				}
			);
		}
	}
}
