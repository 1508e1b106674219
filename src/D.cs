using UnityEngine;

/// <summary>
/// Short log calls: the arguments joined by spaces, one line each.
/// </summary>
public static class D
{
	public static void Log(params object[] args)
	{
		Debug.Log(string.Join(" ", args));
	}

	public static void Warn(params object[] args)
	{
		Debug.LogWarning(string.Join(" ", args));
	}

	public static void Err(params object[] args)
	{
		Debug.LogError(string.Join(" ", args));
	}
}
