/*
 * Small numeric helpers for sign, branch-free absolute value, linear range remapping and turning a
 * quarter-turn count into degrees.
 */
using UnityEngine;

namespace Mandarin {
    public static class M {
        public static float Sign(float value) {
            // Zero and NaN both fail the two comparisons and return 0.
            return (value > 0) ? 1.0f : (value < 0) ? -1.0f : 0.0f;
        }
        public static uint Abs(int n) {
            // The arithmetic shift gives 0 for non-negative n and -1 for negative n; for -5, (-5 ^
            // -1) - (-1) = 4 + 1 = 5, and int.MinValue wraps to 2147483648 once read as unsigned.
            var mask = n >> 31;
            return (uint)((n ^ mask) - mask);
        }
        public static float Map(float val, float mina, float maxa, float minb, float maxb) {
            // The result is not clamped, so values outside mina..maxa are extrapolated; Map(5, 0,
            // 10, 100, 200) is 150.
            return minb + (maxb - minb) * ((val - mina) / (maxa - mina));
        }
        /// <summary>
        /// Only 1, 2 and 3 map to nonzero angles; every other value, including 4 and negatives,
        /// gives 0.
        /// </summary>
        public static int GetDegrees(this int rotation) {
            switch (rotation) {
                case 1:
                    return 90;
                case 2:
                    return 180;
                case 3:
                    return 270;
                default:
                    return 0;
            }
        }
    }
}
