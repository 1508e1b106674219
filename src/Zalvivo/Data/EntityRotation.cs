using System;

namespace Zalvivo.Data
{
	/// <summary>
	/// Allowed rotations: bit p stands for rotation index p (p quarter turns).
	/// </summary>
	[Flags]
	public enum EntityRotation
	{
		None = 0,
		N = 1,
		E = 2,
		S = 4,
		W = 8,
		All = 15
	}
}
