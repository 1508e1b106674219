/*
 * Gives RowInfo's three row constants other names; as consts, their values are compiled into each
 * caller.
 */
using Zalvivo.Sim.Utils;

namespace Zalvivo.Sim.Elements
{
	public static class RowInfoType_t
	{
		public const int NORMAL = RowInfo.ROW_NORMAL;
		public const int CONST_VALUE = RowInfo.ROW_CONST;
		public const int EQUAL = RowInfo.ROW_EQUAL;
	}
}
