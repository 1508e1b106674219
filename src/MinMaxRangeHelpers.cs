/*
 * Extension methods on MinMaxRange that draw a random float between its two ends and test a value
 * against both ends inclusively.
 */
using UnityEngine;


public static class MinMaxRangeHelpers
{
    public static float GetRandomValue(this MinMaxRange range)
    {
        return Random.Range(range.rangeStart, range.rangeEnd);
    }

    public static bool IsInRange(this MinMaxRange range, float value)
    {
        return (value >= range.rangeStart && value <= range.rangeEnd);
    }
}
