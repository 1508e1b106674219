/*
 * Empty property attribute that can be placed only on fields.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class ExposedAttribute : PropertyAttribute
{

}
