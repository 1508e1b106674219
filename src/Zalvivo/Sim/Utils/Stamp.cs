/*
 * Adds circuit element contributions to the circuit's Matrix and RightSide, the linear system for
 * node voltages and voltage-source currents. Index 0, the ground node, is skipped everywhere. Any
 * other node k uses row k - 1, or the row and column given by RowInfoList when NeedsMap is set.
 * Voltage source vs uses the extra row and column NodeList.Count + vs.
 */
using UnityEngine;

namespace Zalvivo.Sim.Utils
{
    public class Stamp
    {
        private Circuit circuit;

        public Stamp(Circuit p_circuit)
        {
            circuit = p_circuit;
        }

        public void VoltageSource(int n1, int n2, int vs, float v)
        {
            // With NodeList.Count 3 and vs 1, bn is 4, which is matrix row 3 when no map is in
            // use.
            int bn = circuit.NodeList.Count + vs;
            Matrix(bn, n1, -1f);
            Matrix(bn, n2, 1f);
            RightSide(bn, v);
            Matrix(n1, bn, 1f);
            Matrix(n2, bn, -1f);
        }

        /// <summary>
        /// Same stamp without a value. The source row is only flagged, through RightSide(int), as
        /// having a changing right side.
        /// </summary>
        public void VoltageSource(int n1, int n2, int vs)
        {
            int bn = circuit.NodeList.Count + vs;
            Matrix(bn, n1, -1f);
            Matrix(bn, n2, 1f);
            RightSide(bn);
            Matrix(n1, bn, 1f);
            Matrix(n2, bn, -1f);
        }

        public void CurrentSource(int n1, int n2, float i)
        {
            RightSide(n1, -i);
            RightSide(n2, i);
        }

        public void Conductance(int n1, int n2, float r0)
        {
            Matrix(n1, n1, r0);
            Matrix(n2, n2, r0);
            Matrix(n1, n2, -r0);
            Matrix(n2, n1, -r0);
        }

        public void VCCurrentSource(int cn1, int cn2, int vn1, int vn2, float g)
        {
            Matrix(cn1, vn1, g);
            Matrix(cn2, vn2, g);
            Matrix(cn1, vn2, -g);
            Matrix(cn2, vn1, -g);
        }

        /// <summary>
        /// Stamps 1/r in the same pattern as Conductance. A zero r gives an infinite value and
        /// takes the logging branch.
        /// </summary>
        public void Resistor(int n1, int n2, float r)
        {
            float r0 = 1 / r;
            if (float.IsNaN(r0) || float.IsInfinity(r0))
            {
                D.Log("bad resistance " + r + " " + r0 + "\n");
                int i = 0;
                i /= i;
            }

            Matrix(n1, n1, r0);
            Matrix(n2, n2, r0);
            Matrix(n1, n2, -r0);
            Matrix(n2, n1, -r0);
        }

        /// <summary>
        /// Under a map, a column whose RowInfo is ROW_CONST has a known value. x times that value
        /// goes to the right side instead of into the matrix.
        /// </summary>
        private void Matrix(int i, int j, float x)
        {
            if (i > 0 && j > 0)
            {
                if (circuit.NeedsMap)
                {
                    i = circuit.RowInfoList[i - 1].mapRow;
                    RowInfo ri = circuit.RowInfoList[j - 1];
                    if (ri.type == RowInfo.ROW_CONST)
                    {
                        circuit.RightSide[i] -= x * ri.value;
                        return;
                    }

                    j = ri.mapCol;
                }
                else
                {
                    i--;
                    j--;
                }

                circuit.Matrix[i, j] += x;
            }
        }

        public void RightSide(int i, float x)
        {
            if (i > 0)
            {
                if (circuit.NeedsMap)
                {
                    i = circuit.RowInfoList[i - 1].mapRow;
                }
                else
                {
                    i--;
                }

                circuit.RightSide[i] += x;
            }
        }

        /// <summary>
        /// Adds no value; it only sets the row's rsChanges flag.
        /// </summary>
        public void RightSide(int i)
        {
            if (i > 0)
            {
                circuit.RowInfoList[i - 1].rsChanges = true;
            }
        }

        public void NonLinear(int i)
        {
            if (i > 0)
            {
                circuit.RowInfoList[i - 1].lsChanges = true;
            }
        }
    }
}
