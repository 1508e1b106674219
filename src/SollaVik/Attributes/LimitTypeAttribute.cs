using System;
using UnityEngine;

namespace SollaVik.Attributes
{
	/// <summary>
	/// Limits the specified string to the desired type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class LimitTypeAttribute : PropertyAttribute
	{
		public Type type;

		/// <summary>
		/// Initializes a new instance of the <see cref="LimitTypeAttribute"/> class.
		/// </summary>
		/// <param name="type">Type (This requires super or interface).</param>
		public LimitTypeAttribute(Type type)
		{
			// Stored as given; per the parameter note, pass a base class or interface type.
			this.type = type;
		}
	}
}
