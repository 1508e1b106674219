using System;

/// <summary>
/// A float range, both ends included.
/// </summary>
[Serializable]
public class MinMaxRange
{
	public float rangeStart;
	public float rangeEnd;
}
