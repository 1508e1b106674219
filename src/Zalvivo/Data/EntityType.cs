using System;

namespace Zalvivo.Data
{
	/// <summary>
	/// Base type, production type and size as flags; the values are the keys of MapRects.
	/// </summary>
	[Flags]
	public enum EntityType
	{
		SIZE_DEFAULT = 0,
		PRODUCER = 1,
		CONSUMER = 2,
		CABLE = 4,
		WIND = 8,
		WATER = 16,
		SUN = 32,
		SMALL = 64,
		MEDIUM = 128,
		LARGE = 256,
		TRANSFORMER = 512,
		SWEDEN = 1024,
		DECOR = 2048,
		FOREST = 4096,
		MOUNTAIN = 8192,
		BIRD = 16384,
		BOMB = 32768,
		HOUSE = 65536,
		HUMAN = 131072,
		MOLE = 262144
	}
}
