/*
 * Property attribute carrying one flag, ShowHeader, which defaults to false.
 */
using UnityEngine;

public class ExpandedAttribute : PropertyAttribute
{
	public bool ShowHeader;

	public ExpandedAttribute(bool showHeader = false)
	{
		ShowHeader = showHeader;
	}
}
