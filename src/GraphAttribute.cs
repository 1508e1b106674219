/*
 * Attribute for fields and properties that carries a graph name and a list of string values given
 * at construction.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class GraphAttribute : System.Attribute
{
	public GraphAttribute(string graphName, params string[] values)
	{
		GraphName = graphName;
		Values = values;
	}

	public readonly string GraphName;

	public string[] Values { get; set; }
}
