/*
 * Marker property attribute with no members, placed on EntityType fields here.
 */
using UnityEngine;

namespace Zalvivo
{
	public class EnumFlagsFieldAttribute : PropertyAttribute { }
}
