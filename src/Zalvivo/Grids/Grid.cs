/*
 * Models a grid of columns by rows integer-sized cells centred on the origin, plus a finer
 * "virtual" space. In that space each cell spans subDivColumns by subDivRows units, with one
 * padding unit between blocks. The class converts positions between world space, real cell indices
 * and virtual indices, and tracks occupied points in an excludes list.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using Zalvivo.Sim;
using Zalvivo.Utils;
using UnityEngine;
using Math = System.Math;

namespace Zalvivo.Grids {
	/// <summary>
	/// With OptIn, FullSerializer writes only the fields marked SerializeField, so the padding
	/// fields are never serialized.
	/// </summary>
	[Serializable, fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class Grid {
		[SerializeField]
		private int columns;
		[SerializeField]
		private int rows;
		[SerializeField]
		private int cellWidth;
		[SerializeField]
		private int cellHeight;
		[SerializeField]
		private int subDivColumns;
		[SerializeField]
		private int subDivRows;
		/// <summary>
		/// The constructors set both paddings to 1; they are never read from data.
		/// </summary>
		private readonly int sectionPaddingWidth;
		private readonly int sectionPaddingHeight;
		[SerializeField]
		private List<Point> excludes;

		/// <summary>
		/// All dimensions stay zero here; only the paddings and an empty excludes list are set.
		/// </summary>
		public Grid() {
			sectionPaddingWidth = 1;
			sectionPaddingHeight = 1;
			excludes = new List<Point>();
		}

		public Grid(int p_cols, int p_rows, int p_cellWidth, int p_cellHeight, int p_subDivCol, int p_subDivRow) {
			this.columns = p_cols;
			this.rows = p_rows;
			this.cellWidth = p_cellWidth;
			this.cellHeight = p_cellHeight;
			this.subDivColumns = p_subDivCol;
			this.subDivRows = p_subDivRow;
			this.sectionPaddingWidth = 1;
			this.sectionPaddingHeight = 1;
			this.excludes = new List<Point>();
		}

		/// <summary>
		/// The excludes are copied into a new list, so occupying points on the copy leaves the
		/// source list unchanged.
		/// </summary>
		public Grid(Grid copy) {
			this.columns = copy.columns;
			this.rows = copy.rows;
			this.cellWidth = copy.cellWidth;
			this.cellHeight = copy.cellHeight;
			this.subDivColumns = copy.subDivColumns;
			this.subDivRows = copy.subDivRows;
			this.excludes = new List<Point>(copy.excludes);
			this.sectionPaddingWidth = 1;
			this.sectionPaddingHeight = 1;
		}

		/// <summary>
		/// Upper bounds are inclusive. With 4 columns, x from 0 to 4 passes, giving columns+1 valid
		/// values per axis.
		/// </summary>
		public bool PointWithinGrid(Point coord) {
			if (coord.x < 0 || coord.x > columns) {
				return false;
			}
			if (coord.y < 0 || coord.y > rows) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Points outside the grid count as neither free nor occupied.
		/// </summary>
		public bool CoordIsFree(Point coord) {
			return PointWithinGrid(coord) && !excludes.Contains(coord);
		}

		public bool CoordIsOccupied(Point coord) {
			return PointWithinGrid(coord) && excludes.Contains(coord);
		}

		/// <summary>
		/// No duplicates are stored, so one FreeCoord call fully releases a point.
		/// </summary>
		public void OccupyCoord(Point coord) {
			if (!excludes.Contains(coord)) {
				excludes.Add(coord);
			}
		}

		public void FreeCoord(Point coord) {
			if (excludes.Contains(coord)) {
				excludes.Remove(coord);
			}
		}

		public void ConvertWorldSpaceToVirtual(float x, float y, ref Point coord) {
			// Each real index maps to the start of its block, which includes one padding unit per
			// earlier block. For example, with subDivColumns 4, column 2 becomes 2*4 + 2*1 = 10.
			coord.x = GetCol(x) * subDivColumns + GetCol(x) * sectionPaddingWidth;
			coord.y = GetRow(y) * subDivRows + GetRow(y) * sectionPaddingHeight;
		}

		public void ConvertWorldSpaceToReal(float x, float y, ref Point coord) {
			coord.x = GetCol(x);
			coord.y = GetRow(y);
		}

		/// <summary>
		/// Rounds to the nearest multiple of the cell size, clamps between the -Width/2 and
		/// +Width/2 edges, and truncates to int. Math.Round sends halves to even, so with cellWidth
		/// 2, x = 3 gives 1.5 → 2 → 4. The y component is left as passed.
		/// </summary>
		public void SnapWorldSpaceToGrid(float x, float y, ref Vector3 coord) {
			coord.x = (int)Mathf.Clamp((float)Math.Round(x / cellWidth) * cellWidth, Width * PivotX, Width * 0.5f);
			coord.z = (int)Mathf.Clamp((float)Math.Round(y / cellHeight) * cellHeight, Height * PivotY, Height * 0.5f);
		}

		public void ConvertRealCoordToVirtual(int x, int y, ref Point coord) {
			coord.x = x * subDivColumns + x * sectionPaddingWidth;
			coord.y = y * subDivRows + y * sectionPaddingHeight;
		}

		/// <summary>
		/// The int casts truncate toward zero, so 2.9 acts as 2 and -0.5 as 0.
		/// </summary>
		public void ConvertRealCoordToVirtual(float x, float y, ref Point coord) {
			ConvertRealCoordToVirtual((int)x, (int)y, ref coord);
		}

		/// <summary>
		/// Starts at the virtual area's left edge and steps by one virtual unit. For example, 3
		/// columns, cellWidth 4 and subDivColumns 2 give VirtualWidth 22, so col 0 lies at -11 and
		/// col 1 at -9.
		/// </summary>
		public void ConvertVirtualCoordToWorldSpace(int col, int row, ref Vector3 coord) {
			coord.x = VirtualWidth * PivotX + col * VirtualColSize;
			coord.z = VirtualHeight * PivotY + row * VirtualRowSize;
		}

		/// <summary>
		/// Measured in whole cells from the left and bottom edges. With 4 columns of width 2, x 0
		/// maps to -4 and x 4 maps to 4.
		/// </summary>
		public void ConvertRealCoordToWorldSpace(float x, float y, ref Vector3 coord) {
			coord.x = Columns * cellWidth * PivotX + x * cellWidth;
			coord.z = Rows * cellHeight * PivotY + y * cellHeight;
		}

		/// <summary>
		/// Counts columns+1 subdivision blocks, matching the inclusive real range, plus one padding
		/// unit between neighbouring blocks. For example, 3 columns with subDivColumns 2 give 4*2 +
		/// 3 = 11.
		/// </summary>
		public int VirtualColumns { get { return (columns + 1) * subDivColumns + columns * sectionPaddingWidth; }}
		public int VirtualRows { get { return (rows + 1) * subDivRows + rows * sectionPaddingHeight; }}
		/// <summary>
		/// Padding units are sized like subdivision units, so the virtual extent is larger than
		/// Width.
		/// </summary>
		public float VirtualWidth { get { return (float)cellWidth / (float)subDivColumns * VirtualColumns; }}
		public float VirtualHeight { get { return (float)cellHeight / (float)subDivRows * VirtualRows; }}
		public float VirtualColSize { get { return (float)cellWidth / (float)subDivColumns; }}
		public float VirtualRowSize { get { return (float)cellHeight / (float)subDivRows; }}
		public int SubDivColumns { get { return subDivColumns; }}
		public int SubDivRows { get { return subDivRows; }}
		public int Columns { get { return columns; } }
		public int Rows { get { return rows; } }
		public int Width { get { return columns * cellWidth; } }
		public int Height { get { return rows * cellHeight; } }
		public int CellWidth { get { return cellWidth; } }
		public int CellHeight { get { return cellHeight; } }
		/// <summary>
		/// Both pivots are fixed at -0.5, which centres the grid on the origin.
		/// </summary>
		public float PivotX { get { return -0.5f; } }
		public float PivotY { get { return -0.5f; } }
		public List<Point> Excludes { get { return excludes; } }
		public int NumExcludes { get { return excludes == null ? 0 : excludes.Count; } }
		public int SectionPaddingWidth { get { return sectionPaddingWidth; } }
		public int SectionPaddingHeight { get { return sectionPaddingHeight; } }

		/// <summary>
		/// Only the six dimensions are compared; padding and excluded points are ignored. The
		/// object casts avoid calling this operator again on null checks.
		/// </summary>
		public static bool operator==(Grid g1, Grid g2) {
			bool result;
			if (ReferenceEquals(g1, g2)) {
				result = true;
			}
			else if ((object)g1 == null || (object)g2 == null) {
				result = false;
			}
			else {
				result = g1.columns == g2.columns &&
					g1.rows == g2.rows &&
					g1.cellWidth == g2.cellWidth &&
					g1.cellHeight == g2.cellHeight &&
					g1.subDivColumns == g2.subDivColumns &&
					g1.subDivRows == g2.subDivRows;
			}
			return result;
		}

		public static bool operator!=(Grid g1, Grid g2) {
			return !(g1 == g2);
		}

		public override bool Equals(object obj) {
			bool result = false;
			if (obj is Grid) {
				Grid g = obj as Grid;
				result = this == g;
			}

			return result;
		}

		public override string ToString () {
      return "Grid { " +
				"columns:" + Columns + " " +
				"rows:" + Rows + " " +
				"cellWidth:" + CellWidth + " " +
				"cellHeight:" + CellHeight + " " +
				"subDivCols:" + SubDivColumns + " " +
				"subDivRows:" + SubDivRows + " " +
				"sectionPaddingWidth:" + sectionPaddingWidth + " " +
				"sectionPaddingHeight:" + sectionPaddingHeight +
				"}";
		}

		/// <summary>
		/// Odd column counts use floor and even counts use round. For example, with 4 columns of
		/// width 2, x = -0.9 gives offset 1.55, which rounds to 2. With 3 columns, x = -0.9 gives
		/// 1.05, which floors to 1.
		/// </summary>
		private int GetCol(float x) {
			if (MathUtils.IsOdd(columns)) {
				return (int) Math.Floor(OffsetLocalX(x));
			}
			return (int) Math.Round(OffsetLocalX(x));
		}

		private int GetRow(float y) {
			if (MathUtils.IsOdd(rows)) {
				return (int) Math.Floor(OffsetLocalY(y));
			}
			return (int) Math.Round(OffsetLocalY(y));
		}

		/// <summary>
		/// Moves the left edge to 0, then dividing by Width and multiplying by columns converts to
		/// cell units, the same as dividing by cellWidth.
		/// </summary>
		private float OffsetLocalX(float x) {
			return (x - Width * PivotX) / Width * columns;
		}

		private float OffsetLocalY(float y) {
			return (y - Height * PivotY) / Height * rows;
		}
	}
}
