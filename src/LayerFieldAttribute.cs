/*
 * Attribute for fields that holds no data, so only its presence on a field matters.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class LayerFieldAttribute : PropertyAttribute
{
	public LayerFieldAttribute()
	{
	}
}
