/*
 * Factors a square matrix in place with row pivoting, then solves linear systems with the result.
 * Factor leaves the unit-diagonal L multipliers below the diagonal of a, U on and above it, and
 * each column's pivot row in ipvt. Solve takes the same a, n and ipvt and overwrites b with the
 * solution. ipvt and b must already hold n entries, since both are written by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalvivo.Sim.Utils
{
    public class Lu
    {
        /// <summary>
        /// Scratch list shared by every Factor call. It grows to the largest n seen and is zeroed
        /// for the first n rows on each call.
        /// </summary>
        private static List<float> scaleFactors = new List<float>();

        public static bool Factor(float[,] a, int n, List<int> ipvt)
        {
            if (n > scaleFactors.Capacity)
            {
                scaleFactors.Capacity = n;
            }

            int c;
            int j;
            int l;
            int sz = scaleFactors.Count;
            for (int i = 0; i < n; i++)
            {
                if (i < sz)
                {
                    scaleFactors[i] = 0f;
                }
                else
                {
                    scaleFactors.Add(0f);
                }
            }

            // Each row's scale is the reciprocal of its largest absolute entry, so row [2, -4]
            // gives 0.25. An all-zero row returns false before a has been changed.
            for (c = 0; c != n; c++)
            {
                float temp = 0f;
                for (j = 0; j != n; j++)
                {
                    float q = a[c, j];
                    if (q > temp)
                    {
                        temp = q;
                    }
                    else if (-q > temp)
                    {
                        temp = -q;
                    }
                }

                if (temp == 0f)
                {
                    return false;
                }

                scaleFactors[c] = 1f / temp;
            }

            // For each column, the entries above the diagonal become U values. The entries from
            // the diagonal down get the remaining sums, and the largest absolute one picks the
            // pivot row.
            for (j = 0; j != n; j++)
            {
                float q;
                for (c = 0; c != j; c++)
                {
                    q = a[c, j];
                    for (l = 0; l != c; l++)
                    {
                        q -= a[c, l] * a[l, j];
                    }

                    a[c, j] = q;
                }

                float temp = 0f;
                int largest = -1;
                for (c = j; c != n; c++)
                {
                    q = a[c, j];
                    for (l = 0; l != j; l++)
                    {
                        q -= a[c, l] * a[l, j];
                    }

                    a[c, j] = q;
                    float x = q;
                    if (x < 0f)
                    {
                        x = -x;
                    }

                    if (x >= temp)
                    {
                        temp = x;
                        largest = c;
                    }
                }

                // Swapping whole rows also moves the L multipliers already stored to the left,
                // which keeps them consistent with ipvt.
                if (j != largest)
                {
                    for (l = 0; l != n; l++)
                    {
                        float x = a[largest, l];
                        a[largest, l] = a[j, l];
                        a[j, l] = x;
                    }

                    scaleFactors[largest] = scaleFactors[j];
                }

                ipvt[j] = largest;
                // A zero pivot becomes 1e-18, so the divisions here and in Solve stay finite.
                if (a[j, j] == 0.0)
                {
                    a[j, j] = 1E-18f;
                }

                // Scaling the entries below the pivot turns them into L multipliers. The last
                // column has no entries below its pivot.
                if (j != n - 1)
                {
                    float mult = 1f / a[j, j];
                    for (c = j + 1; c != n; c++)
                    {
                        a[c, j] = a[c, j] * mult;
                    }
                }
            }

            return true;
        }

        public static void Solve(float[,] a, int n, List<int> ipvt, List<float> b)
        {
            // Applies the ipvt swaps to b in order and stops at the first nonzero entry. Every
            // entry before that point is zero.
            int i = 0;
            int pj;
            while (i != n)
            {
                pj = ipvt[i];
                float temp = b[pj];
                b[pj] = b[i];
                b[i] = temp;
                if (temp != 0f)
                {
                    break;
                }

                i++;
            }

            // bi marks the first nonzero entry, so forward substitution skips leading zeros. For
            // example, with b = [0, 0, 3] and no swaps, bi is 2 and b stays [0, 0, 3] before back
            // substitution.
            int bi = i++;
            for (; i < n; i++)
            {
                pj = ipvt[i];
                float tot = b[pj];
                b[pj] = b[i];
                for (int j = bi; j < i; j++)
                {
                    tot -= a[i, j] * b[j];
                }

                b[i] = tot;
            }

            // Back substitution with U, dividing by diagonals that Factor keeps nonzero.
            for (i = n - 1; i >= 0; i--)
            {
                float tot = b[i];
                for (int j = i + 1; j != n; j++)
                {
                    tot -= a[i, j] * b[j];
                }

                b[i] = tot / a[i, i];
            }
        }
    }
}
