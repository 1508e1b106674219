using System;
using Zalvivo.Sim.Elements;
using UnityEngine;

namespace Zalvivo.Sim.Utils
{
    /// <summary>
    /// Depth-first search over circuit nodes from n1 toward dest, never passing through firstElm.
    /// Init must run before Reset, because Reset reads circuit.NodeList.
    /// </summary>
    public class FindPathInfo
    {
        private static Circuit circuit;
        private bool[] used;
        private int dest;
        private CircuitElement firstElm;
        private FindPathType type;
        private Branch<int, int> checkDest;
        private Branch<int, int> checkDepth;
        private Branch<int, int> checkUsed;

        public FindPathInfo()
        {
            // Starts at 100 entries; Reset enlarges it to the node count when needed.
            used = new bool[100];
            // The three branches are chained: checkDest runs first, its Right hands over to
            // checkDepth, whose Right hands over to checkUsed, and only checkUsed reaches
            // SearchFrom.
            checkUsed = Branch<int, int>.Create((n1, depth) =>
            {
                return Convert.ToInt32(!used[n1]);
            }).Left((n1, depth) =>
            {
                return false;
            }).Right((n1, depth) =>
            {
                return SearchFrom(n1, depth);
            });
            checkDepth = Branch<int, int>.Create((n1, depth) =>
            {
                // For integer depth this selector is 0 only when depth == 0, the limit used up. A
                // negative depth (no limit) never reaches 0.
                return (int)Mathf.Clamp01(Mathf.Abs(depth));
            }).Left((n1, depth) =>
            {
                return false;
            }).Right((n1, depth) =>
            {
                return checkUsed.Validate(n1, depth - 1);
            });
            checkDest = Branch<int, int>.Create((n1, depth) =>
            {
                // Selector is 0 only when n1 == dest; any other node gives 1.
                return (int)Mathf.Clamp01(Mathf.Abs(n1 - dest));
            }).Left((n1, depth) =>
            {
                return true;
            }).Right(checkDepth.Validate);
        }

        public static void Init(Circuit p_circuit)
        {
            circuit = p_circuit;
        }

        public void Reset(FindPathType t, CircuitElement e, int d)
        {
            dest = d;
            type = t;
            firstElm = e;
            // The array only grows and is never shrunk.
            if (used.Length < circuit.NodeList.Count)
            {
                used = new bool[circuit.NodeList.Count];
            }
            Array.Clear(used, 0, used.Length);
        }

        public bool FindPath(int n1)
        {
            return FindPath(n1, -1);
        }

        public bool FindPath(int n1, int depth)
        {
            return checkDest.Validate(n1, depth);
        }

        private bool SearchFrom(int n1, int depth)
        {
            // Marks n1 as visited before recursing; Reset clears the marks for the next search.
            used[n1] = true;
            for (int i = 0; i < circuit.Elements.Count; i++)
            {
                CircuitElement ce = circuit.Elements[i];
                // Non-short-circuit operators: ce.type is read even when ce is firstElm. Current
                // sources are skipped only for INDUCT searches.
                if (ce == firstElm | (type == FindPathType.INDUCT & ce.type == ElementType.CURRENT))
                {
                    continue;
                }

                int k;
                int count = ce.GetPostCount();
                int index = -1;
                for (k = 0; k < count; k++)
                {
                    int m = ce.GetNode(k);
                    // From ground node 0 the path may go on through any post with a ground
                    // connection.
                    if (n1 == 0 && ce.HasGroundConnection(k) && FindPath(m, depth))
                    {
                        used[n1] = false;
                        return true;
                    }

                    if (m == n1)
                    {
                        index = k;
                    }
                }

                if (index == -1)
                {
                    continue;
                }

                if (ce.HasGroundConnection(index) && FindPath(0, depth))
                {
                    used[n1] = false;
                    return true;
                }

                for (int j = 0; j < count; j++)
                {
                    if (index == j)
                    {
                        continue;
                    }

                    if (ce.GetConnection(index, j) && FindPath(ce.GetNode(j), depth))
                    {
                        used[n1] = false;
                        return true;
                    }
                }
            }

            // A node that leads nowhere stays marked, so no search walks it twice.
            return false;
        }
    }
}
