/*
 * Each flag is a distinct power of two, so states combine with |; for example, BROKEN |
 * UNDER_CONSTRUCTION is 5.
 */
using System;

namespace Zalvivo.Data
{
	[Flags]
	public enum EntityTags
	{
		BROKEN = 1,
		OVERLOADED = 2,
		UNDER_CONSTRUCTION = 4
	}
}
