/*
 * Property attribute that keeps the lower and upper limits exactly as given, without checking that
 * minLimit is below maxLimit.
 */
using UnityEngine;

public class MinMaxRangeAttribute : PropertyAttribute
{
    public float minLimit;
    public float maxLimit;

    public MinMaxRangeAttribute (float minLimit, float maxLimit)
    {
        this.minLimit = minLimit;
        this.maxLimit = maxLimit;
    }
}
