/*
 * Marker attribute for properties, at most one per property, inherited by overrides.
 */
using UnityEngine;
using System;

[AttributeUsage (AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class ExposePropertyAttribute : System.Attribute
{
	public ExposePropertyAttribute()
	{
	}
}
