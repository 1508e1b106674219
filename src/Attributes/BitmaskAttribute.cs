using System;
using UnityEngine;

namespace Attributes
{
	/// <summary>
	/// Choose the amount of bits to give the user. From 1 (2). To 32 (4.2 billion).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class BitmaskAttribute : PropertyAttribute
	{
		public int bitCount;

		/// <summary>
		/// Sets the amount of bits to use. This can be very useful if you want to use a preset amount of bits to avoid confusion when creating your bitmask.
		/// </summary>
		public BitmaskAttribute(int bitCount)
		{
			// Stored unchecked, so callers keep it within 1..32 as the summary states. For
			// example, 8 bits give 256 combinations.
			this.bitCount = bitCount;
		}
	}
}
