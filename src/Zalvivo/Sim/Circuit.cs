/*
 * Builds and solves a node-based system of equations for circuit elements placed on an integer
 * grid. AddElement and the remove methods change the element list and flag the circuit for
 * analysis. Analyze then merges coincident posts into shared nodes, numbers the voltage sources
 * and lets every element stamp the matrix. It also checks that nodes reach ground and that sources
 * have no bad loops, and it shrinks the system by folding constant and equal unknowns away. Run
 * repeatedly restores the stored system, lets elements update it, solves it and writes results
 * back as node voltages and source currents. Analyze must run after element changes and before
 * Run, since Run relies on the sizes and row mapping Analyze leaves behind.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Zalvivo.Sim
{
	using Elements;
	using SollaVik;
    using Interfaces;
    using Utils;
	
	public class Circuit
	{
		#region PRIVATE_MEMBERS
		private Simulator simulator;
		private Stamp stamp;
		
		/// <summary>
		/// Every element in insertion order; Analyze and Run visit them in this order.
		/// </summary>
		private List<CircuitElement> elements;
		/// <summary>
		/// Nodes built by Analyze. Index 0 is always the reference node, so matrix row n - 1 holds
		/// node n's voltage.
		/// </summary>
		private List<CircuitNode> nodeList;
		
		private bool analyzeFlag;
		/// <summary>
		/// Set true at the start of each sub-iteration in Run; it can be cleared through the
		/// Converged setter or by a NaN result.
		/// </summary>
		private bool converged;
		/// <summary>
		/// Indexed by global voltage source number; entry k is the element that owns source k,
		/// filled during Analyze.
		/// </summary>
		private List<CircuitElement> voltageSources;
		private bool circuitNonLinear;
		/// <summary>
		/// Analyze replaces this first with a full-size matrix and then with the reduced one, so
		/// the 256x256 start value only matters before the first Analyze.
		/// </summary>
		private float[,] circuitMatrix = new float[256, 256];
		/// <summary>
		/// One flag per node, true once the node is known to reach node 0 through element
		/// connections.
		/// </summary>
		private List<bool> closure;
		/// <summary>
		/// Right side of the reduced system. Run refills it from origRightSide each sub-iteration,
		/// and the solve leaves the solution in it.
		/// </summary>
		private List<float> circuitRightSide;
		/// <summary>
		/// Scratch right side built while Analyze reduces the matrix.
		/// </summary>
		private List<float> newrs;
		/// <summary>
		/// Right side after reduction, kept as the starting point of each sub-iteration.
		/// </summary>
		private List<float> origRightSide;
		/// <summary>
		/// Copy of the reduced matrix after stamping. It only grows, and Run copies from it only
		/// for nonlinear circuits.
		/// </summary>
		private float[,] origMatrix = new float[256, 256];
		/// <summary>
		/// Size of the reduced system that is actually solved.
		/// </summary>
		private int circuitMatrixSize;
		/// <summary>
		/// Size before reduction; Run walks this many RowInfo entries to map results back to nodes
		/// and sources.
		/// </summary>
		private int circuitMatrixFullSize;
		/// <summary>
		/// One entry per unreduced unknown, recording whether it is normal, equal to another
		/// unknown or constant, plus its mapped row and column.
		/// </summary>
		private List<RowInfo> circuitRowInfo;
		private List<int> circuitPermute;
		/// <summary>
		/// False while elements stamp the full matrix, true once the reduced mapping is in place.
		/// </summary>
		private bool circuitNeedsMap;
		/// <summary>
		/// Outer steps per Run call, fixed at 5 by the constructor.
		/// </summary>
		private int updateIterations;
		
		/// <summary>
		/// Analyze and its path checks take objects from these pools, and Dispose resets them.
		/// </summary>
		private ObjectPool<FindPathInfo> fpiPool;
		private ObjectPool<CircuitNode> nodePool;
		private ObjectPool<CircuitNodeLink> nodeLinkPool;
		#endregion
		
		//=== CONSTRUCTOR ===
		public Circuit(Simulator p_sim)
		{
			simulator = p_sim;
			stamp = new Stamp(this);
			updateIterations = 5;

			// These are only starting capacities; the resize helpers grow the lists when needed.
			this.circuitRowInfo = new List<RowInfo>(200);
			this.elements = new List<CircuitElement>(1000);
			this.nodeList = new List<CircuitNode>(1000);
			this.voltageSources = new List<CircuitElement>(200);
			this.analyzeFlag = false;
			this.newrs = new List<float>(100);
			this.circuitRightSide = new List<float>(100);
			this.origRightSide = new List<float>(100);
			this.circuitPermute = new List<int>(100);
			this.closure = new List<bool>(1000);
            // Each pool is created with a size and filled up front, before any analysis.
            this.fpiPool = new ObjectPool<FindPathInfo>(12, true);
            this.fpiPool.Fill();
            this.nodePool = new ObjectPool<CircuitNode>(200, true);
            this.nodePool.Fill();
            this.nodeLinkPool = new ObjectPool<CircuitNodeLink>(1000, true);
            this.nodeLinkPool.Fill();
		}
		//=== CONSTRUCTOR END ===

		public void Stop()
		{
			// Clears the analysis flag without touching elements or nodes.
			NeedAnalyzing = false;
		}
		
		public void Dispose()
		{
			// Drops all elements and nodes, flags a fresh analysis and resets the pools last.
			this.elements.Clear();
			this.NeedAnalyzing = true;
			this.nodeList.Clear();

            fpiPool.Reset();
            nodePool.Reset();
            nodeLinkPool.Reset();
		}
		
		public void UpdateVoltageSource(int n1, int n2, int vs, float v)
		{
			// Passes row nodeList.Count + vs and the value v to the stamp; with 5 nodes and vs = 2
			// the row is 7.
			this.stamp.RightSide(nodeList.Count + vs, v);
		}

		public bool NeedAnalyzing
		{
			get {return this.analyzeFlag;}
			set {this.analyzeFlag = value;}
		}

		public static int HashCoord(int x, int y)
		{
			// Expands to 16337 + 31*x + y before the subtraction, so the result is 31*x + y; x =
			// 2, y = 3 gives 65. Different points can share a value, such as (0, 31) and (1, 0).
			int hash = 17;
			hash = hash * 31 + x;
			hash = hash * 31 + y;
			return hash - 16337;
		}
		
		// Made public for Simulator
		public void Analyze()
		{
			// Rebuilds nodes, voltage source numbering and the reduced system from the current
			// elements. Each error goes through simulator.Err and returns at once, leaving
			// analyzeFlag unchanged.
			int i;
			int j;
            int en;
			int pt;
			int vscount = 0;

            // Nodes are rebuilt from scratch, and the node numbers stored in elements are
            // overwritten below.
            nodeList.Clear();

			int elc = this.elements.Count;
			// With no elements nothing is rebuilt, so the matrix and RowInfo keep their previous
			// contents.
			if (elc == 0)
			{
				return; //if no Elements in list return
			}
			
			bool gotGround = false;
			CircuitElement gotRail = null;

			// Records whether any ground element exists and finds the first voltage element, whose
			// post 0 becomes node 0's location when there is no ground.
			for (i = 0; i < elc; i++)
			{
				CircuitElement temp_ce = GetElement(i);
	
				if(temp_ce.type == ElementType.GROUND)
				{
					gotGround = true;
					continue;
				}
			
				if(temp_ce.type == ElementType.VOLTAGE)
				{
					if (gotRail == null)
					{	
						gotRail = temp_ce;
					}
				}
			}
			
			//Create the ground node out of thin air if it's needed
			CircuitNode gotnode = null;
            // Node 0 is always created first, whatever elements the circuit holds.
            nodePool.Spawn(ref gotnode);
            gotnode.Reset();
            CircuitNodeLink cnl = null;
			// With no ground element but a voltage element, node 0 sits on that element's post 0,
			// so posts there join it. Otherwise node 0 sits at (-1, -1) and only joins posts at
			// that coordinate.
			if (!gotGround && gotRail != null)
			{
                Point p = gotRail.GetPost(0);
				gotnode.x = p.x;
				gotnode.y = p.y;
				nodeList.Add(gotnode);	
			}
			else
			{
	            gotnode.x = -1;
	            gotnode.y = -1;
	            nodeList.Add(gotnode);
	        }
			
			CircuitElement ce = null;
	
			for (i = 0; i < elc; i++)
			{
				ce = GetElement(i);
			
				// Internal nodes get matrix rows but no grid position. Voltage sources are only
				// counted here and are numbered in a later loop.
				int inodes = ce.GetInternalNodeCount();
				int ivs    = ce.GetVoltageSourceCount();
				int posts  = ce.GetPostCount();
			
				// Go through every post
				// Find out which nodes have been allocated (does it already exist in another element?)
				for (en = 0; en < posts; en++)
				{
					// pt is read for each post, so a post can match nodes created earlier for this
					// same element.
					pt = nodeList.Count;
					Point p = ce.GetPost(en);
		
					// Linear search by coordinate; j == nodeList.Count after the loop means no
					// existing node shares this post.
					for (j = 0; j < pt; j++)
					{
						gotnode = GetCircuitNode(j);
						if (p.x == gotnode.x && p.y == gotnode.y)
						{
							break;
						}
					}
				
					// Allocate the node
					if (j == nodeList.Count)
					{
                        nodePool.Spawn(ref gotnode);
                        gotnode.Reset();

						gotnode.x = p.x;
						gotnode.y = p.y;
						
                        // Each link records which element touches the node and through which post
                        // or internal node; Run uses these links to hand out solved voltages.
                        nodeLinkPool.Spawn(ref cnl);
                        cnl.num = en;
                        cnl.elm = ce;
						gotnode.links.Add(cnl);
						
						ce.SetNode(en, nodeList.Count);
						nodeList.Add(gotnode);
					}
					else
					{
                        nodeLinkPool.Spawn(ref cnl);
                        cnl.num = en;
                        cnl.elm = ce;
                        gotnode.links.Add(cnl);
						
						ce.SetNode(en, j);
						
						// A post that lands on node 0 gets its voltage set to zero at once.
						if (j == 0)
						{
							ce.SetNodeVoltage(en, 0.0f);
						}
					}
				}
				
				// Allocate nodes in between nodes
				for (en = 0; en < inodes; en++)
				{
                    nodePool.Spawn(ref gotnode);
                    gotnode.Reset();
                    // Internal nodes are numbered after the element's posts, so an element with 2
                    // posts gets internal links numbered 2, 3 and so on.
                    gotnode.x = gotnode.y = -1;
                    gotnode.isInternal = true;

                    nodeLinkPool.Spawn(ref cnl);
                    cnl.num = en + posts;
                    cnl.elm = ce;
                    gotnode.links.Add(cnl);
					
					ce.SetNode(cnl.num, nodeList.Count);
					nodeList.Add(gotnode);
				}
				
				vscount += ivs;
			}
			
			// Circuit Matrix allocation
			ResizeVoltageSources(vscount);
			vscount = 0;
			this.circuitNonLinear = false;

			for (i = 0; i < elc; i++)
			{
				ce = GetElement(i);

				// One nonlinear element makes the whole circuit nonlinear, which changes when the
				// matrix is factored.
				if (ce.IsNonLinear)
				{
					this.circuitNonLinear = true;
				}
	
				int ivs = ce.GetVoltageSourceCount();

				for (en = 0 ; en < ivs ; en++)
				{
					this.voltageSources[vscount] = ce;
					// Sources are numbered across the circuit in element order: if the first
					// element has 2 sources and the second has 1, they get 0, 1 and 2.
					ce.SetVoltageSource(en, vscount++);
				}
			}
			
			//Setup the matrix with it's size
            int matrixSize = this.nodeList.Count - 1 + vscount;
			// One row for each node other than node 0 plus one per voltage source, so 4 nodes and
			// 2 sources give 3 + 2 = 5 rows.
			ResizeCircuitRightSide(matrixSize);
            ResizeOrigRightSide(matrixSize);
            ResizeCircuitMatrix(matrixSize, matrixSize);
            ResizeOrigMatrix(matrixSize, matrixSize);
			// The full size is kept so that results can be mapped back after the matrix is
			// reduced.
			this.circuitMatrixFullSize = this.circuitMatrixSize = matrixSize;
			
			ResizeCircuitPermute(matrixSize);
			ResizeCircuitRowInfo(matrixSize);
			this.circuitNeedsMap = false;

            for (i = 0; i != elc; i++)
			{
				ce = GetElement(i);
				// Every element writes into the full-size matrix and right side through the stamp
				// before any reduction.
				ce.Stamp();
			}

			//Preliminary preparations for gaussian elimination to solve Circuit Matrix
			ResizeClosure(nodeList.Count);
			bool closureChanged = true;
			closure[0] = true;
			
			while (closureChanged)
			{
				closureChanged = false;
				
				for (i = 0; i < elc; i++)
				{
					ce = GetElement(i);
				
					int cp = ce.GetPostCount();
					for(j = 0; j < cp; j++)
					{
						if (!closure[ce.GetNode(j)])
						{
							closureChanged |= closure[ce.GetNode(j)] = ce.HasGroundConnection(j);
						}
						else
						{
							for(int k = 0;k != cp; k++)
							{
								if (j == k)
								{	
									continue;
								}
							
								int kn = ce.GetNode(k);
								if (ce.GetConnection(j, k) && !closure[kn])
								{
									closure[kn] = true;
									closureChanged = true;
								}
							}
						}
					}
				}
				
				// When spreading stalls, the first unmarked non-internal node gets
				// stamp.Resistor(0, i, 1E5f) and is marked, and spreading resumes. One node is
				// handled per stall, so the loop ends once all non-internal nodes are marked.
				if (closureChanged == false)
				{
					for (i = 0; i < nodeList.Count; i++)
					{
						if (!closure[i] & !GetCircuitNode(i).isInternal)
						{
							stamp.Resistor(0, i, 1E5f);
							closure[i] = true;
							closureChanged = true;
							break;
						}
					}
				}
			}
			
			//Check if circuit has current sources or voltage source loops
			for (i = 0; i != elc; i++)
			{
				ce = GetElement(i);

				// Each current source needs an INDUCT path from its node 1 back to node 0; if none
				// is found, analysis stops with an error.
				if (ce.type == ElementType.CURRENT)
				{						
					FindPathInfo cur_info = null;
                    fpiPool.Spawn(ref cur_info);
                    cur_info.Reset(FindPathType.INDUCT, ce, ce.GetNode(1));

					if (!cur_info.FindPath(ce.GetNode(0)))
					{
						// The search object goes back to the pool on both branches.
						this.fpiPool.Despawn(cur_info);
						this.simulator.Err("Simulator.AnalyzeCircuit: No path for current source!", ce);
						return;
					}

                    this.fpiPool.Despawn(cur_info);
                }

                // For two-post voltage sources and wires, a VOLTAGE path between their nodes
                // counts as a loop with no resistance and stops analysis.
                if ((ce.type == ElementType.VOLTAGE && ce.GetPostCount() == 2)
					|| ce.type == ElementType.WIRE)
				{
					FindPathInfo vp_info = null;
                    fpiPool.Spawn(ref vp_info);
                    vp_info.Reset(FindPathType.VOLTAGE, ce, ce.GetNode(1));

					if (vp_info.FindPath(ce.GetNode(0)))
					{
						this.fpiPool.Despawn(vp_info);
						this.simulator.Err("Simulator.AnalyzeCircuit: Voltage source/wire loop with no resistance!", ce);
						return;
					}

                    this.fpiPool.Despawn(vp_info);
                }
			}
			
			// Reduction pass. A row with a single nonzero unknown, once constants are moved out,
			// fixes that unknown as a constant. A row holding only q and -q with a zero right side
			// makes the two unknowns equal. Rows flagged as changing or already dropped are
			// skipped.
			for (j = 0; j != matrixSize; j++)
			{
				RowInfo ri;
				int qm = -1;
				int qp = -1;
				float qv = 0.0f;
			
				ri = this.circuitRowInfo[j];
				if (ri.lsChanges || ri.dropRow || ri.rsChanges)
				{	
					continue;
				}
				
				float rsadd = 0.0f;
				
				//If we only have one element in this row we can drop it and remember its value
				for (i = 0; i < matrixSize; i++)
				{
					float q = this.circuitMatrix[j, i];
					// Columns already known to be constant move to the right side through rsadd
					// instead of counting as entries.
					if (this.circuitRowInfo[i].type == RowInfoType_t.CONST_VALUE)
					{
						//Handle more than one constant; eg.
						//150 = 150Vs1 + 150Vs2 + Rs2
						rsadd -= this.circuitRowInfo[i].value * q;
						continue;
					}
		
					if (q == 0.0f)
					{	
						continue;
					}
					
					// qp is the first nonzero column, and qm is the second only if it is the exact
					// negative of the first; any other extra entry breaks out early.
					if (qp == -1)
					{
						qp = i;
						qv = q;
						continue;
					}
					
					if (qm == -1 && q == -qv)
					{
						qm = i;
						continue;
					}
					
					break;
				}
				
				// i reaching matrixSize means the row had no more than these two entries.
				if (i == matrixSize)
				{
					// A row with no unknown left is reported as a matrix error, and analysis
					// stops.
					if (qp == -1)
					{
						this.simulator.Err("Matrix error", null);
						return;
					}
					
					RowInfo elt = this.circuitRowInfo[qp];
					if (qm == -1)
					{
						// Follows EQUAL links to the unknown that actually carries the value, for
						// at most 100 steps.
						for (int k = 0; elt.type == RowInfoType_t.EQUAL && k < 100; k++)
						{
							//Follow the chain...
							qp = elt.nodeEq;
							elt = this.circuitRowInfo[qp];
						}
				
						// If the entry is still EQUAL after 100 steps, it is turned back to
						// NORMAL.
						if (elt.type == RowInfoType_t.EQUAL)
						{
							//Break the chain
							elt.type = RowInfoType_t.NORMAL;
						}
						else if (elt.type == RowInfoType_t.NORMAL)
						{
							// Example: the row 2*x3 = 10 with no constants gives x3 the value (10
							// + 0) / 2 = 5 and drops the row.
							elt.type = RowInfoType_t.CONST_VALUE;
							elt.value = (this.circuitRightSide[j] + rsadd) / qv;
							this.circuitRowInfo[j].dropRow = true;
							// After the loop increment j becomes 0, so every row is scanned again
							// with the new constant known.
							j = -1;
							
							//Start over from scratch.
						}
						else
						{
							//Case of constant value row.
							continue;
						}
					}
					else
					{
						//Two elements in a row that are equal to each other
						if (this.circuitRightSide[j] + rsadd == 0.0f)
						{
							// Example: the row x2 - x5 = 0 makes x2 EQUAL to x5 and drops the row.
							// If x2 is not NORMAL the two are swapped, and if neither is NORMAL
							// the row is left alone.
							if (elt.type != RowInfoType_t.NORMAL)
							{
								// Make the other one NORMAL
								int qq = qm;
								qm = qp;
								qp = qq;
								
								elt = this.circuitRowInfo[qp];
					    
								if (elt.type != RowInfoType_t.NORMAL)
								{
									continue;
								}
							}

							elt.type = RowInfoType_t.EQUAL;
							elt.nodeEq = qm;
							this.circuitRowInfo[j].dropRow = true;
							
						}
					}
				}
			}
			
			// rsn counts the NORMAL unknowns and becomes the reduced size.
			int rsn = 0;
			
			//Create new rowInfoMap if ROW_EQUAL
			for(j = 0; j != matrixSize; j++)
			{
				RowInfo i_ri = this.circuitRowInfo[j];
		
				if (i_ri.type == RowInfoType_t.NORMAL)
				{
					// NORMAL unknowns get consecutive reduced columns in row order.
					i_ri.mapCol = rsn++;
					continue;
				}
					
				if (i_ri.type == RowInfoType_t.EQUAL)
				{
					// Shortcuts each EQUAL entry to the end of its chain. It stops at a non-EQUAL
					// target, at a cycle back to j, or after 100 steps.
					for (en = 0; en < 100; en++)
					{
						RowInfo e = this.circuitRowInfo[i_ri.nodeEq];
						if (e.type != RowInfoType_t.EQUAL)
						{
							break;
						}
						if (j == e.nodeEq)
						{	
							break;
						}
						i_ri.nodeEq = e.nodeEq;
					}
				}
				
				// Constants get no column; their values go to the right side instead.
				if (i_ri.type == RowInfoType_t.CONST_VALUE)
				{
					i_ri.mapCol = -1;
				}
			}
			
			//Find for each row, mapCol and mapRow.
			for(j = 0; j != matrixSize; j++)
			{
				RowInfo ji = this.circuitRowInfo[j];
				// An unknown equal to a constant becomes that constant; otherwise it shares the
				// column of the unknown it equals.
				if(ji.type == RowInfoType_t.EQUAL)
				{
					RowInfo jr = this.circuitRowInfo[ji.nodeEq];
					if(jr.type == RowInfoType_t.CONST_VALUE)
					{
						// If something is both dependent on a const and something else, then make it
						// const instead of equal.
						ji.type = jr.type;
						ji.value = jr.value;
						ji.mapCol = -1;
					}
					else
					{
						ji.mapCol = jr.mapCol;
					}
				}
			}
			
			// The reduced system is rsn by rsn, and newmatx is a freshly allocated array.
			int newsize = rsn;
			float[,] newmatx = new float[newsize, newsize];
			ResizeNewRS(newsize);
	
			int ii = 0;
			for (j = 0; j != matrixSize; j++)
			{
				RowInfo ri = this.circuitRowInfo[j];
				
				// Dropped rows get mapRow -1 and no row in the new system; kept rows are packed in
				// order.
				if (ri.dropRow)
				{
					ri.mapRow = -1;
					continue;
				}
				
				this.newrs[ii] = this.circuitRightSide[j];
				ri.mapRow = ii;

				for(i = 0; i != matrixSize; i++)
				{
					RowInfo ci = this.circuitRowInfo[i];
					
					// Constant columns are subtracted on the right side. The rest add into their
					// mapped column, so two equal unknowns merge their coefficients into one
					// column.
					if (ci.type == RowInfoType_t.CONST_VALUE)
					{
						this.newrs[ii] -= ci.value * this.circuitMatrix[j, i];
					}
					else 
					{
						newmatx[ii, ci.mapCol] += this.circuitMatrix[j, i];
					}
				}
				
				ii++;
			}
			
			// From here on, circuitMatrix and circuitMatrixSize describe the reduced system, while
			// circuitMatrixFullSize and circuitRowInfo keep the unreduced layout.
			this.circuitMatrix = newmatx;
			matrixSize = this.circuitMatrixSize = newsize;

			// Copy and Build Circuit Matrix without zero dropped rows.
			int jlen = this.newrs.Count;
			// The reduced right side overwrites the front of circuitRightSide; entries past it
			// stay as they were.
			for(j = 0; j < jlen; j++)
			{
				this.circuitRightSide[j] = this.newrs[j];
			}

            // The reduced right side and matrix are saved so that Run can restore them at every
            // sub-iteration.
            for (j = 0; j != matrixSize; j++)
			{
				this.origRightSide[j] = this.circuitRightSide[j];
			}
			
			for (j = 0; j != matrixSize; j++)
			{
				for (i = 0; i != matrixSize; i++)
				{
					this.origMatrix[j, i] = this.circuitMatrix[j, i];
				}
			}
			
			// The mapping is now complete. For linear circuits Lu.Factor runs once here and Run
			// only solves, while nonlinear circuits are factored inside Run. A false return is
			// reported as a singular matrix, but analysis still finishes.
			this.circuitNeedsMap = true;

			//Finally, time for some real Gaussian elimination to solve Circuit Matrix
			if (!this.circuitNonLinear && !Lu.Factor(this.circuitMatrix, this.circuitMatrixSize, this.circuitPermute))
			{
				this.simulator.Err("Singular matrix!", null);
			}

            // Only this path marks analysis as done; the early returns above leave the flag as it
            // was.
            analyzeFlag = false;

            nodePool.Reset();
            nodeLinkPool.Reset();
        }
		
		public bool Run(double deltaTime)
		{
			// Returns false without solving when there are no elements.
			if (this.circuitMatrix == null || this.elements.Count == 0)
			{
				return false;
			}

            // Runs up to updateIterations steps, each with up to 5 sub-iterations. Elapsed
            // wall-clock time is checked after each step, so at least one step always runs, and
            // the loop stops once deltaTime seconds have passed. Returns false only on the errors
            // below.
            DateTime dt1 = DateTime.UtcNow;
            double elapsed = 0;

            int i, j, k, subiter;
			for (k = 0; k != updateIterations; k++)
			{
				for (j = 0; j != this.elements.Count; j++)
				{
					CircuitElement elm = GetElement(j);
					// Each step begins with StartIteration on every element, before any
					// sub-iteration.
					elm.StartIteration();
				}
			
				int circuitNonLinearIterations = 5;
		
				for (subiter = 0; subiter != circuitNonLinearIterations; subiter++)
				{
					this.converged = true;
							
					for (j = 0; j != this.circuitMatrixSize; j++)
					{
						// The right side is restored on every sub-iteration but the matrix only
						// for nonlinear circuits, because a linear one keeps the factored form
						// from Analyze.
						this.circuitRightSide[j] = this.origRightSide[j];
					}
						
					if (this.circuitNonLinear)
					{
						for (j = 0; j != this.circuitMatrixSize; j++)
						{
							for (i = 0; i != this.circuitMatrixSize; i++)
							{
								this.circuitMatrix[j, i] = this.origMatrix[j, i];
							}
						}
					}
				
					for (j = 0; j != this.elements.Count; j++)
					{
						CircuitElement elm = GetElement(j);
						// Elements update the restored matrix and right side in place.
						elm.Update();
					}
					
					// Any NaN or infinite coefficient stops Run with an error and returns false.
					for (i = 0; i != this.circuitMatrixSize; i++)
					{
						for(j = 0; j != this.circuitMatrixSize;j++)
						{
							float x = this.circuitMatrix[j, i];
							if (float.IsNaN(x) || float.IsInfinity(x))
							{	
								this.simulator.Err("nan/infinite matrix!", null);
								return false;
							}
						}
					}
				
					if (this.circuitNonLinear)
					{
						// For nonlinear circuits, a converged pass after the first ends the loop
						// before refactoring, so the values from the previous solve stay in place.
						if (this.converged && subiter > 0)
						{	
							break;
						}
				
						if (!Lu.Factor(this.circuitMatrix, this.circuitMatrixSize, this.circuitPermute))
						{
							this.simulator.Err("Singular matrix!", null);
							return false;
						}
					}
					
					// The solution is left in circuitRightSide in reduced column order.
					Lu.Solve(this.circuitMatrix, this.circuitMatrixSize, this.circuitPermute, this.circuitRightSide);
										
					// Walks the unreduced layout: constant unknowns take their stored value, and
					// the others read their mapped column. Rows below nodeList.Count - 1 are
					// voltages of node j + 1, since node 0 has no row, and the rest are source
					// currents. With 4 nodes, j = 3 is source 0.
					for (j = 0; j != this.circuitMatrixFullSize; j++)
					{
						RowInfo ri = this.circuitRowInfo[j];
						float res = 0.0f;

                        if (ri.type == RowInfoType_t.CONST_VALUE)
                        {
                            res = ri.value;
                        }
                        else
                        {
                            res = this.circuitRightSide[ri.mapCol];
                        }
                        
						// A NaN result stops the mapping and marks the pass as not converged.
						if (float.IsNaN(res))
						{
							this.converged = false;
							break;
						}
						
						if (j < this.nodeList.Count - 1)
						{
							CircuitNode cn = GetCircuitNode(j + 1);

                            // The voltage goes to every element post or internal node linked to
                            // this node.
                            for (var b = 0; b != cn.links.Count; b++)
                            {
                                CircuitNodeLink cnl = cn.links[b];
                                cnl.elm.SetNodeVoltage(cnl.num, res);
                            }
                        }
						else
						{
							int ji = j - (this.nodeList.Count - 1);
							this.voltageSources[ji].SetCurrent(ji, res);
						}
					}

					// Linear circuits need only one solve per step.
					if (!this.circuitNonLinear)
					{	
						break;
					}
				}

				if (subiter > 5)
				{
					D.Log("Simulator.RunCircuit: Converged after " + subiter + " iterations");
				}
				
				// Reaching 5 sub-iterations reports a convergence error, but Run carries on with
				// the next step and still returns true.
				if (subiter == circuitNonLinearIterations)
				{
					this.simulator.Err("Convergence failed!", null);
				}

                elapsed = (DateTime.UtcNow.Subtract(dt1)).TotalSeconds;

                if (elapsed >= deltaTime)
                    break;
            }
						
			return true;
		}
		
		public void FindBadConnections()
		{
            // For each non-internal node with exactly one link, counts the other elements whose
            // BoundingBox contains the node's coordinates, using the nodes from the last Analyze.
            for (var i = 0; i != this.nodeList.Count; i++)
            {
                CircuitNode cn = GetCircuitNode(i);

                if (cn.isInternal || cn.links.Count != 1)
                {
                    continue;
                }

                int okflag = 0;
                int elti;
                CircuitNodeLink cnl = cn.links[0];

                for (elti = 0; elti != this.elements.Count; elti++)
                {
                    CircuitElement ce = GetElement(elti);
                    if (cnl.elm != ce &&
                        GetElement(elti).BoundingBox.Contains(cn.x, cn.y))
                    {
                        okflag++;
                    }
                }

                if (okflag > 0)
                {
                }
            }
		}
		
		//for splitting up circuits
		public List<List<CircuitElement>> GetCircuits()
		{
			// Splits all elements into groups joined through shared endpoints, comparing from and
			// to points in all four pairings. Posts other than these two endpoints play no part.
			// Each element lands in exactly one group, and groups are ordered by their first
			// member.
			List<CircuitElement> seen_ces = new List<CircuitElement>(this.elements);
			List<CircuitElement> search_stack = new List<CircuitElement>();
			List<List<CircuitElement>> circuits = new List<List<CircuitElement>>();
			
			while(seen_ces.Count > 0)
			{
				List<CircuitElement> this_circuit = new List<CircuitElement>();

				search_stack.Clear();
				search_stack.Add(seen_ces[0]);
				seen_ces.RemoveAt(0);
				
				while(search_stack.Count > 0)
				{
					// search_stack is read first in, first out, so the walk is breadth-first.
					CircuitElement active_ce = search_stack[0];
					search_stack.RemoveAt(0);
					
					if (this_circuit.Contains(active_ce))
					{
						continue;
					}
					
					this_circuit.Add(active_ce);
				
					// Iterating backwards keeps RemoveAt(i) from skipping the next element.
					for (int i = seen_ces.Count - 1; i >=0 ; --i)
					{
						CircuitElement ce = seen_ces[i];
					
						if (ce.XFromUnMult == active_ce.XFromUnMult && ce.YFromUnMult == active_ce.YFromUnMult ||
						   ce.XToUnMult == active_ce.XFromUnMult && ce.YToUnMult == active_ce.YFromUnMult ||
						   ce.XFromUnMult == active_ce.XToUnMult && ce.YFromUnMult == active_ce.YToUnMult ||
						   ce.XToUnMult == active_ce.XToUnMult && ce.YToUnMult == active_ce.YToUnMult)
						{
							search_stack.Add(ce);
							seen_ces.RemoveAt(i);
						}
					}
				}
				
				circuits.Add(this_circuit);
			}
			
			return circuits;
		}
		
		public List<CircuitElement> GetCircuit(CircuitElement elm)
		{
			// Same walk as GetCircuits, but starting from elm alone; elm is in the result even
			// when it is not in the element list.
			List<CircuitElement> seen_ces = new List<CircuitElement>(this.elements);
			List<CircuitElement> search_stack = new List<CircuitElement>();
			List<CircuitElement> this_circuit = new List<CircuitElement>();

			search_stack.Clear();
			search_stack.Add(elm);
			seen_ces.Remove(elm);
				
			while(search_stack.Count > 0)
			{
				CircuitElement active_ce = search_stack[0];
				search_stack.RemoveAt(0);
					
				if (this_circuit.Contains(active_ce))
				{
					continue;
				}
					
				this_circuit.Add(active_ce);
				
				for (int i = seen_ces.Count - 1; i >=0 ; --i)
				{
					CircuitElement ce = seen_ces[i];
					
					if (ce.XFromUnMult == active_ce.XFromUnMult && ce.YFromUnMult == active_ce.YFromUnMult ||
					    ce.XToUnMult == active_ce.XFromUnMult && ce.YToUnMult == active_ce.YFromUnMult ||
					    ce.XFromUnMult == active_ce.XToUnMult && ce.YFromUnMult == active_ce.YToUnMult ||
					    ce.XToUnMult == active_ce.XToUnMult && ce.YToUnMult == active_ce.YToUnMult)
					{
						search_stack.Add(ce);
						seen_ces.RemoveAt(i);
					}
				}
			}
			
			return this_circuit;
		}
		
		public bool NeedsMap 
		{
			get { return this.circuitNeedsMap; }
		}

		public List<CircuitElement> Elements {
			get { return this.elements; }
		}
		
		public List<CircuitNode> NodeList {
			get { return this.nodeList; }
		}
		
		/// <summary>
		/// Lets code outside the class set or clear the flag Run checks after each sub-iteration.
		/// </summary>
		public bool Converged {
			set { this.converged = value; }
		}
		
		public List<RowInfo> RowInfoList {
			get { return this.circuitRowInfo; }
		}
		
		/// <summary>
		/// These return the live objects. After Analyze, Matrix is the reduced matrix while
		/// RowInfoList still has one entry per unreduced unknown.
		/// </summary>
		public List<float> RightSide {
			get { return this.circuitRightSide; }
		}
		
		public float[,] Matrix {
			get { return this.circuitMatrix; }
		}

		public Stamp Stamp
		{
			get { return this.stamp; }
		}
		
		public T AddElement<T>(Point from_p, Point to_p, ICircuitEntityBehaviour owner)
			where T : CircuitElement
        {
			// Uses the two points as the from and to ends.
			return AddElement<T>(from_p.x, from_p.y, to_p.x, to_p.y, owner);
		}
		
		public T AddElement<T>(Point   from_p, 
		                 int     offset_x, 
		                  int     offset_y,
		                  int     width, 
		                  int     height,
		                  ICircuitEntityBehaviour owner)
			where T : CircuitElement
		{
			// The end point is from_p plus the offset plus width and height: from (2, 3) with
			// offset (1, 0) and size (4, 0) gives (3, 3) to (7, 3).
			return AddElement<T>(from_p.x + offset_x,
			                           from_p.y + offset_y,
			                           from_p.x + offset_x + width,
			                           from_p.y + offset_y + height, owner);
		}

		

		public T AddElement<T>(float     x_from, 
		                  float     y_from, 
		                  float     x_to, 
		                  float     y_to,
		                  ICircuitEntityBehaviour owner)
			where T : CircuitElement
		{
			// The casts truncate toward zero, so -0.7 becomes 0 and 2.9 becomes 2.
			return AddElement<T>((int)x_from, (int)y_from, 
			                           (int)x_to, (int)y_to, owner);
		}
		
		public T AddElement<T>(int     x_from, 
		                  int     y_from, 
		                  int     x_to, 
		                  int     y_to,
		                  ICircuitEntityBehaviour owner)
            where T : CircuitElement
        {
			T ce = null;

			// An element already spanning the same two points, in either direction, blocks the
			// add, and null is returned.
			if(Exists(x_from, y_from, x_to, y_to))
			{
				D.Log("Exists x_from " + x_from + " y_from " + y_from +
				      " x_to "+ x_to + " y_to " + y_to);
				return ce;
			}

			// Transformers need x_to to be at least one greater than x_from.
			if (typeof(T) == typeof(Elements.Transformer))
			{
				if (x_to - x_from < 1)
				{
					D.Err("A Transformer circuit element needs to be ar least 1 unit "+
					      "in width. Returning null");
					return null;
				}
			}

			// T needs a public constructor taking the owner as its only argument, or Activator
			// throws.
			ce = (T)Activator.CreateInstance(typeof(T), new object[]{owner});
			ce.Init(x_from, y_from, x_to, y_to);
			ce.SetPoints();
			this.elements.Add(ce);
			// Every successful add flags a new analysis.
			this.NeedAnalyzing = true;
			
			return ce;
		}

		public CircuitElement GetElement(int x_from, int y_from, int x_to, int y_to)
		{
			// Matches the endpoints in either direction and returns the first hit, or null if none
			// matches.
			foreach (CircuitElement elm in this.elements)
			{
				if (elm.XFromUnMult == x_from && elm.YFromUnMult == y_from &&
				    elm.XToUnMult == x_to && elm.YToUnMult == y_to)
				{
					return elm;
				}
				if (elm.XToUnMult == x_from && elm.YToUnMult == y_from
				   && elm.XFromUnMult == x_to && elm.YFromUnMult == y_to)
				{
					return elm;
				}
			}
			
			return null;
		}
		
		public List<CircuitElement> GetElements(Point coordUnMult)
		{
			return this.GetElements<CircuitElement>(coordUnMult, null);
		}

		public List<T> GetElements<T>(Point coordUnMult,
		                              Predicate<CircuitElement> validator = null)
			where T : CircuitElement
		{
			// Elements failing the validator are skipped first. An element whose from and to
			// points both equal the coordinate is added twice, and the as cast adds null for an
			// element that is not a T.
			List<T> elms = new List<T>(100);

			foreach (CircuitElement elm in this.elements)
			{
				if (validator != null)
				{
					if (!validator(elm))
						continue;
				}

				if (elm.XFromUnMult == coordUnMult.x && elm.YFromUnMult == coordUnMult.y)
					elms.Add(elm as T);

				if (elm.XToUnMult == coordUnMult.x && elm.YToUnMult == coordUnMult.y)
					elms.Add(elm as T);
			}

			return elms;
		}

		public void RemoveElement(CircuitElement element)
		{
			// NeedAnalyzing is set only when the element was present.
			if (this.elements.Contains(element))
			{
				this.elements.Remove(element);
				this.NeedAnalyzing = true;
			}
		}

		public void RemoveAllElements()
		{
			this.elements.Clear();
			this.NeedAnalyzing = true;
		}
		
		public void MoveElement(CircuitElement element, Point coord)
		{
			// Moves the element only; NeedAnalyzing is left as it is.
			element.MoveTo(coord.x, coord.y);
		}
		
		/// <summary>
		/// Uses the same two-way endpoint match as GetElement, returning a bool.
		/// </summary>
		public bool Exists(int x_from, int y_from, int x_to, int y_to)
		{
			foreach (CircuitElement elm in this.elements)
			{
				if (elm.XFromUnMult == x_from && elm.YFromUnMult == y_from &&
				    elm.XToUnMult == x_to && elm.YToUnMult == y_to)
				{
					return true;
				}
				if (elm.XFromUnMult == x_to && elm.YFromUnMult == y_to
				   && elm.XToUnMult == x_from && elm.YToUnMult == y_from)
				{
					return true;
				}
			}
			
			return false;
		}

		public CircuitElement GetElement(int i)
		{
			return this.elements[i];
		}
		
		public int NumCircuitElements
		{
			get { return this.elements.Count; }
		}
		
		public CircuitNode GetCircuitNode(int n)
		{
			return this.nodeList[n];
		}
        #region RESIZE_FUNCTIONS
		public void ResizeCircuitMatrix(int x, int y)
		{
			// Always allocates a new zeroed array, dropping the previous contents.
			this.circuitMatrix = new float[x, y];
		}

		//e.g. x = y = Matrix size
		public void ResizeOrigMatrix(int x, int y)
		{
			// Grows only when x exceeds the current first dimension; y is not compared, and a
			// larger existing array is kept.
			if (x > this.origMatrix.GetLength(0))
			{
				this.origMatrix = new float[x, y];
			}
		}

		/// <summary>
		/// The list helpers share one rule: capacity rises to at least size, the first size entries
		/// are reset, missing ones are appended, and entries past size are kept, so Count never
		/// shrinks. Here existing entries get Reset(), and new ones are placeholders with a null
		/// owner.
		/// </summary>
		public void ResizeVoltageSources(int size)
		{
            SetCapacity(ref voltageSources, size);

            int cachedcount = this.voltageSources.Count;

            for (int i = 0; i < size; i++)
            {
                if (i < cachedcount)
                {
                    this.voltageSources[i].Reset();
                    continue;
                }

                this.voltageSources.Add(new CircuitElement(null));
			}
		}

		public void ResizeClosure(int size)
		{
            SetCapacity(ref closure, size);

            int cachedcount = this.closure.Count;

            for (int i = 0; i < size; i++)
            {
                if (i < cachedcount)
                {
                    this.closure[i] = false;
                    continue;
                }

                this.closure.Add(false);
			}
		}
		
		public void ResizeCircuitRowInfo(int size)
		{
            SetCapacity(ref circuitRowInfo, size);

            int cachedcount = this.circuitRowInfo.Count;

            for (int i = 0; i < size; i++)
            {
                if (i < cachedcount)
                {
                    // Existing RowInfo objects are reset and reused rather than replaced.
                    this.circuitRowInfo[i].Reset();
                    continue;
                }

                this.circuitRowInfo.Add(new RowInfo());
			}
		}
		
		public void ResizeCircuitPermute(int size)
		{
            SetCapacity(ref circuitPermute, size);

            int cachedcount = this.circuitPermute.Count;

            for (int i = 0; i < size; i++)
            {   
                if (i < cachedcount)
                {
                    this.circuitPermute[i] = 0;
                    continue;
                }

                this.circuitPermute.Add(0);
			}
		}

		public void ResizeOrigRightSide(int size)
		{
            SetCapacity(ref origRightSide, size);

            int cachedcount = this.origRightSide.Count;

            for (int i = 0; i < size; i++)
            {
                if (i < cachedcount)
                {
                    this.origRightSide[i] = 0.0f;
                    continue;
                }

                this.origRightSide.Add(0.0f);
            }
		}

		public void ResizeCircuitRightSide(int size)
		{
            SetCapacity(ref circuitRightSide, size);

            int cachedcount = this.circuitRightSide.Count;

            for (int i = 0; i < size; i++)
            {
                if (i < cachedcount)
                {
                    this.circuitRightSide[i] = 0.0f;
                    continue;
                }

                this.circuitRightSide.Add(0.0f);
            }
		}

		public void ResizeNewRS(int size)
		{
            SetCapacity(ref newrs, size);

            int cachedcount = this.newrs.Count;

            for (int i = 0; i < size; i++)
            {
                if (i < cachedcount)
                {
                    this.newrs[i] = 0.0f;
                    continue;
                }

                this.newrs.Add(0.0f);
            }
		}
        #endregion

        void SetCapacity<T>(ref List<T> list, int size)
        {
            // Only raises capacity; a smaller size leaves the list as it is.
            if (list.Capacity < size)
                list.Capacity = size;
        }
	}
}
