/*
 * Keeps a linked list of cut rows, one for each close pair of parts, and runs a simplex-style loop
 * over a tableau that adds, slides and drops those rows. SelectCutPairs walks the sorted list from
 * Lmin.headNode beside every part pair. It links new rows through InsertCut, which picks the
 * separating edge with ComputeEdgeTerms and FindMinimumRatio and stores coefficients with
 * FillCutRow. RunSimplexLoop prices a column, scales it in ComputeStepLength, ratio-tests the
 * rows, and lets TryMoveNode and TryPairMove slide a blocking row to a neighbouring edge pair.
 * CheckConvergence then accepts the values or adds cuts. All state is shared through static fields
 * of Lmin.
 */
using App.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoNestKernel.Kernel.Minimization
{
	public static class PlaneColumnGen
	{
		public static Nesting.ValuesRhinoNest ValuesStructs;

		private static int swapCount;

		static PlaneColumnGen()
		{
		}

		/// <summary>
		/// Checks all part pairs against the current positions and
		/// inserts cut rows for pairs that come too close.</summary>
		///
		/// <returns>1 if a cut was added, 2 if a basic node was hit</returns>
		internal static int SelectCutPairs(ref List<double> baseValues)
		{
			int i, j, c, v;
			int mx = 0;
			int wh;
			int wl = 0;
			List<int> a1 = new List<int>();
			List<int> b1 = new List<int>();
			// bstnp is the cursor into the row list, which is kept in pair order (Height,
			// Channels); new rows are linked right after it.
			Layer bstnp = Lmin.headNode;
			Layer np = new Layer();
			var parts = Lmin.layoutObjects;

			np = Lmin.headNode.Next;
			while (np != null && np.Next != null)
				np = np.Next;
			// wh and wl hold the pair of the row after the cursor; with no such row wh is 32000,
			// so i < wh holds and every remaining close pair takes the insert branch.
			if (Lmin.headNode.Next != null)
			{
				wh = Lmin.headNode.Next.Height;
				wl = Lmin.headNode.Next.Channels;
			}
			else
			{
				wh = 32000;
			}

			// Visits the pairs (i, j) with j < i in the same order the rows are kept, so one
			// forward walk of the list matches pairs to rows.
			for (i = Lmin.iterationCount; i < Lmin.startIndex; i++)
			{
				if (parts[i].Config.Type != 2)
				{
					if (parts[i].Config.Row != 32000)
					{
						if (parts[i].PointCount != 0)
						{
							a1 = parts[i].Config.VertexIndices;
							for (j = 0; j < i; j++)
							{
								if (parts[i].Config.Index != parts[j].Config.Index)
								{
									if (parts[j].Config.Type != 2)
									{
										if (parts[j].PointCount != 0)
										{
											if (parts[j].Config.Row != 32000)
											{
												// Two parts that both have Type 0 never get a cut
												// between them.
												if (parts[i].Config.Type == 0
															&&
														parts[j].Config.Type == 0
													)
												{
													continue;
												}
												// A part whose EdgeIndices list holds the other part's
												// Column is never cut against it; both directions
												// are checked.
												if (parts[i].Config.Count > 0)
												{
													for (c = 0; c < parts[i].Config.Count; c++)
													{
														if (parts[i].Config.EdgeIndices[c] == parts[j].Config.Column)
														{
															break;
														}
													}
													if (c < parts[i].Config.Count)
													{
														continue;
													}
												}
												if (parts[j].Config.Count > 0)
												{
													for (c = 0; c < parts[j].Config.Count; c++)
													{
														if (parts[j].Config.EdgeIndices[c] == parts[i].Config.Column)
														{
															break;
														}
													}
													if (c < parts[j].Config.Count)
													{
														continue;
													}
												}

												b1 = parts[j].Config.VertexIndices;

												// For each axis c the gap is the distance between
												// the box centres, scaled by each part's third
												// variable, minus both scaled extents. A gap above
												// pairBuffer[c] breaks with c < 2, and c == 2 means
												// the boxes come within the buffer on both axes.
												// Example: centres 10 apart, extents 3 and 4 at
												// scale 1, buffer 2: the gap is 3 > 2, so the pair
												// is separated.
												for (c = 0; c < 2; c++)
												{
													if (System.Math.Abs(
																baseValues[a1[c]]
																-
																baseValues[b1[c]]
																+
																parts[i].Centers[c] * baseValues[a1[2]]
																-
																parts[j].Centers[c] * baseValues[b1[2]]
																)
															-
															parts[i].Extents[c] * baseValues[a1[2]]
															-
															parts[j].Extents[c] * baseValues[b1[2]]
															>
															Lmin.pairBuffer[c]
														)
													{
														break;
													}
												}

												// The pair sorts before the next row's pair, so it
												// has no row yet; a close pair gets a new row after
												// the cursor, and the cursor moves onto it.
												if (i < wh || j < wl)
												{
													if (c >= 2)
													{
														InsertCut(i, j, ref bstnp);
														mx = 1;
													}
												}
												else
												{
													// Otherwise the next row stands for this pair. It is
													// dropped when the pair is separated or its
													// activation has reached bestObjective; otherwise
													// the cursor moves onto it.
													np = bstnp.Next;
													if (c < 2 || np.Activation >= Lmin.bestObjective)
													{
														// A row held in nodeList is basic in the tableau and
														// cannot be unlinked, so the walk stops with 2.
														for (v = 0; v < Lmin.dimension; v++)
														{
															if (ReferenceEquals(np, Lmin.nodeList[v]))
															{
																bstnp = np;
																return 2;
															}
														}

														if (v == Lmin.dimension)
														{
															bstnp.Next = np.Next;
														}
													}
													else
													{
														bstnp = np;
													}

													// Refreshes the pair bounds from the row now after
													// the cursor, whether the previous one was unlinked
													// or passed.
													if (bstnp.Next != null)
													{
														wh = bstnp.Next.Height;
														wl = bstnp.Next.Channels;
													}
													else
													{
														wh = 32000;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return mx;
		}

		/// <summary>
		/// Builds a cut row for a part pair, links it after the given node and moves the node on
		/// to it, so rows stay in ascending pair order.</summary>
		/// <param name="p1">First part index</param>
		/// <param name="p2">Second part index</param>
		internal static void InsertCut(int p1, int p2, ref Layer nd)
		{
			Layer np = new Layer();
			double[] tj = new double[6];
			int a = 0;
			int b = 0;
			int c = 0;

			// Fills tj[0], tj[1] and tj[3], sets a to the edge index and b to the vertex index,
			// and sets c to +1 when the edge is on p1 or -1 when it is on p2; c stays 0 when no
			// edge beats the limit.
			ComputeEdgeTerms(p1, p2, tj, ref a, ref b, ref c);
			// A row whose value already exceeds bestObjective is skipped when activeCount is 0, or
			// when both parts' third variables have indices at or above dimension.
			if (tj[3] > Lmin.bestObjective)
			{
				if (Lmin.activeCount == 0 || Lmin.layoutObjects[p1].Config.VertexIndices[2] >= Lmin.dimension && Lmin.layoutObjects[p2].Config.VertexIndices[2] >= Lmin.dimension)
					return;
			}

			np.Height = p1;
			np.Channels = p2;
			np.Rows = a;
			np.Columns = b;
			np.Width = c;
			// tj[4] goes with the edge owner's third variable and tj[5] with the vertex owner's:
			// the negated third entry of the normal and the negated normal-vertex product.
			if (c > 0)
			{
				tj[4] = -Lmin.layoutObjects[p1].Normals[a][2];
				tj[5] = -ddot(Lmin.layoutObjects[p1].Normals[a], Lmin.layoutObjects[p2].Outputs[b]);
			}
			else
			{
				tj[4] = -Lmin.layoutObjects[p2].Normals[a][2];
				tj[5] = -ddot(Lmin.layoutObjects[p2].Normals[a], Lmin.layoutObjects[p1].Outputs[b]);
			}
			FillCutRow(np, tj);
			// Linking after nd and then advancing nd keeps several inserts from one SelectCutPairs
			// walk in pair order.
			np.Next = nd.Next;
			nd.Next = np;
			nd = np;
		}

		/// <summary>
		/// Finds the separating edge between two parts in both directions.</summary>
		internal static void ComputeEdgeTerms(
				int p1,
				int p2,
				double[] tj,
				ref int h,
				ref int l,
				ref int rp
			)
		{
			// limit starts slightly above objectiveValue and is shared by both searches, so the
			// second direction replaces the first result only with a lower value.
			double limit = Lmin.objectiveValue * 1.009;
			double[] q = new double[4];
			var parts = Lmin.layoutObjects;

			// q holds the position difference p1 minus p2, then the edge owner's (p2) and the
			// vertex owner's (p1) third variables.
			q[0] = Lmin.baseValues[parts[p1].Config.VertexIndices[0]]
				-
				Lmin.baseValues[parts[p2].Config.VertexIndices[0]];
			q[1] = Lmin.baseValues[parts[p1].Config.VertexIndices[1]]
				-
				Lmin.baseValues[parts[p2].Config.VertexIndices[1]];
			q[2] = Lmin.baseValues[parts[p2].Config.VertexIndices[2]];
			q[3] = Lmin.baseValues[parts[p1].Config.VertexIndices[2]];

			FindMinimumRatio(parts[p2].Normals, parts[p2].PointCount, parts[p1].PointCount, -1, tj, q, ref limit, ref h, ref l, ref rp, parts[p1].Outputs);
			// Reverses roles, testing p1's edges against p2's vertices, with the difference
			// negated and the third variables swapped.
			q[0] = -q[0];
			q[1] = -q[1];
			q[2] = Lmin.baseValues[parts[p1].Config.VertexIndices[2]];
			q[3] = Lmin.baseValues[parts[p2].Config.VertexIndices[2]];
			FindMinimumRatio(parts[p1].Normals, parts[p1].PointCount, parts[p2].PointCount, 1, tj, q, ref limit, ref h, ref l, ref rp, parts[p2].Outputs);
		}

		/// <summary>
		/// Picks the edge whose farthest vertex of the other part
		/// gives the largest separation below the current limit.</summary>
		internal static void FindMinimumRatio(
				List<double>[] os,
				int normalCount,
				int vertexCount,
				int ds,
				double[] tj,
				double[] cfs,
				ref double limit,
				ref int h,
				ref int l,
				ref int cs,
				List<double>[] vertices
			)
		{
			double cx, mn, u, C;
			int r, k;
			int mr = -1;
			int ms = 0;
			int s = 0;

			// An edge's value is u, the position and offset term, plus cfs[3] times the largest
			// normal-vertex product over the other part's vertices.
			for (r = 0; r < normalCount; r++)
			{
				mn = -9.99999999e+08;
				u = ddot(os[r], cfs.ToList()) + os[r][2] * cfs[2];
				C = limit - u;
				for (k = 0; k < vertexCount; k++)
				{
					cx = ddot(os[r], vertices[k]);
					// Once a vertex reaches the limit this edge cannot beat the best so far, so
					// the scan stops and k < vertexCount rejects it.
					if (cx * cfs[3] >= C)
						break;
					if (!(cx <= mn))
					{
						mn = cx;
						s = k;
					}
				}
				// All vertices stayed below the limit, so the limit drops to this edge's value and
				// the last edge kept has the smallest such value. Example: with limit 10 and edge
				// values 5 then 3, the result is limit 3 on the second edge.
				if (k >= vertexCount)
				{
					limit = mn * cfs[3] + u;
					mr = r;
					ms = s;
				}
			}

			// No edge beat the limit, so tj and the ref outputs keep their values and an earlier
			// result survives.
			if (mr < 0)
				return;

			// ds writes the normal from p1's side; tj[3] stores the negated value.
			tj[0] = ds * os[mr][0];
			tj[1] = ds * os[mr][1];
			tj[3] = -limit;
			cs = ds;
			h = mr;
			l = ms;
		}

		/// <summary>
		/// Tries to move a cut row to a neighbouring edge pair.</summary>
		///
		/// <returns>1 if the row was moved</returns>
		internal static int TryMoveNode(Layer cr, double step, int mode)
		{
			if (cr.Height == 32000)
			{
				return 0;
			}
			int lead, follow, sign, row, nextRow, afterRow, prevRow, column, nextColumn, afterColumn, prevColumn, beforeColumn;
			double[] trial = new double[4];
			double[] current = new double[4];
			double[] delta = new double[4];
			var parts = Lmin.layoutObjects;
			List<int> ia = parts[cr.Height].Config.VertexIndices;
			List<int> ib = parts[cr.Channels].Config.VertexIndices;
			int degenerate = 0;
			double[] sum = new double[2];

			// delta is the negated slack because RunSimplexLoop moves values as base minus slack
			// times step, so trial is the state after a move of length step.
			current[0] = Lmin.baseValues[ia[0]] - Lmin.baseValues[ib[0]];
			current[1] = Lmin.baseValues[ia[1]] - Lmin.baseValues[ib[1]];
			delta[0] = Lmin.slackValues[ib[0]] - Lmin.slackValues[ia[0]];
			delta[1] = Lmin.slackValues[ib[1]] - Lmin.slackValues[ia[1]];
			trial[0] = current[0] + step * delta[0];
			trial[1] = current[1] + step * delta[1];
			// Width says which part owns the edge: lead owns the edge and follow the vertex, and
			// slots 2 and 3 follow that order.
			sign = cr.Width;
			if (sign > 0)
			{
				lead = cr.Height;
				follow = cr.Channels;
			}
			else
			{
				lead = cr.Channels;
				follow = cr.Height;
			}
			ia = parts[lead].Config.VertexIndices;
			ib = parts[follow].Config.VertexIndices;
			current[2] = Lmin.baseValues[ia[2]];
			current[3] = Lmin.baseValues[ib[2]];
			delta[2] = -Lmin.slackValues[ia[2]];
			delta[3] = -Lmin.slackValues[ib[2]];
			trial[2] = current[2] + step * delta[2];
			trial[3] = current[3] + step * delta[3];
			row = cr.Rows;
			column = cr.Columns;
			// Edge and vertex indices wrap around the outline: index PointCount-1 is followed by
			// 0.
			nextRow = parts[lead].PointCount == row + 1 ? 0 : row + 1;

			switch (ClassifyEdgeStatus(lead, follow, row, nextRow, column, sign, 0, trial, ref degenerate, mode))
			{
				case 0:
					return 0;
				case 1:
					// Near-zero sums of both normal components mean the two edges are antiparallel
					// and slide along each other, so the next vertex and the next edge are checked
					// as well.
					nextColumn = parts[follow].PointCount == column + 1 ? 0 : column + 1;
					sum[0] = parts[lead].Normals[row][0] + parts[follow].Normals[column][0];
					sum[1] = parts[lead].Normals[row][1] + parts[follow].Normals[column][1];
					if (Division.IsNearZero(sum[0]))
					{
						if (Division.IsNearZero(sum[1]))
						{
							if (ClassifyEdgeStatus(lead, follow, row, nextRow, nextColumn, sign, 1, trial, ref degenerate, mode) == 0)
							{
								return 0;
							}
							afterColumn = parts[follow].PointCount == nextColumn + 1 ? 0 : nextColumn + 1;
							if (TryPairMove(cr, lead, follow, nextRow, nextColumn, afterColumn, sign, trial, current, delta, mode * degenerate, 2, 3) > 0)
							{
								return 1;
							}
							afterRow = parts[lead].PointCount == nextRow + 1 ? 0 : nextRow + 1;
							if (TryPairMove(cr, follow, lead, nextColumn, nextRow, afterRow, -sign, trial, current, delta, mode * degenerate, 3, 2) > 0)
							{
								return 1;
							}
							return 0;
						}
					}
					// Tries lead's next edge against the same vertex, then follow's edge at column
					// against lead's vertex nextRow; the first that holds is kept.
					afterRow = parts[lead].PointCount == nextRow + 1 ? 0 : nextRow + 1;
					if (TryPairMove(cr, lead, follow, nextRow, column, nextColumn, sign, trial, current, delta, mode * degenerate, 2, 3) > 0)
					{
						return 1;
					}
					if (TryPairMove(cr, follow, lead, column, nextRow, afterRow, -sign, trial, current, delta, mode * degenerate, 3, 2) > 0)
					{
						return 1;
					}
					return 0;
				case 2:
					// Mirrors the case above toward the previous edge and vertex, wrapping from 0
					// to PointCount-1.
					prevColumn = column == 0 ? parts[follow].PointCount - 1 : column - 1;
					sum[0] = parts[lead].Normals[row][0] + parts[follow].Normals[prevColumn][0];
					sum[1] = parts[lead].Normals[row][1] + parts[follow].Normals[prevColumn][1];
					if (Division.IsNearZero(sum[0]))
					{
						if (Division.IsNearZero(sum[1]))
						{
							if (ClassifyEdgeStatus(lead, follow, row, nextRow, prevColumn, sign, 2, trial, ref degenerate, mode) == 0)
							{
								return 0;
							}
							beforeColumn = prevColumn == 0 ? parts[follow].PointCount - 1 : prevColumn - 1;
							prevRow = row == 0 ? parts[lead].PointCount - 1 : row - 1;
							if (TryPairMove(cr, lead, follow, prevRow, prevColumn, beforeColumn, sign, trial, current, delta, mode * degenerate, 2, 3) > 0)
							{
								return 1;
							}
							if (TryPairMove(cr, follow, lead, beforeColumn, row, prevRow, -sign, trial, current, delta, mode * degenerate, 3, 2) > 0)
							{
								return 1;
							}
							return 0;
						}
					}
					prevRow = row == 0 ? parts[lead].PointCount - 1 : row - 1;
					if (TryPairMove(cr, lead, follow, prevRow, column, prevColumn, sign, trial, current, delta, mode * degenerate, 2, 3) > 0)
					{
						return 1;
					}
					if (TryPairMove(cr, follow, lead, prevColumn, row, prevRow, -sign, trial, current, delta, mode * degenerate, 3, 2) > 0)
					{
						return 1;
					}
					return 0;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Tries a new edge pair for a cut row and refills the row if it holds.</summary>
		internal static int TryPairMove(
				Layer primary,
				int first,
				int second,
				int row,
				int column,
				int nextColumn,
				int sign,
				double[] trial,
				double[] current,
				double[] delta,
				int mode,
				int branchCount,
				int otherBranch
			)
		{
			double[] tj = new double[6];
			double[] edge = new double[2];
			var parts = Lmin.layoutObjects;

			// If second's next vertex lies farther along first's normal than vertex column, column
			// is not the extreme vertex for this edge, and the pair is refused.
			edge[0] = parts[second].Outputs[nextColumn][0] - parts[second].Outputs[column][0];
			edge[1] = parts[second].Outputs[nextColumn][1] - parts[second].Outputs[column][1];
			if (ddot(parts[first].Normals[row], edge.ToList()) > 0d)
			{
				return 0;
			}
			tj[0] = sign * parts[first].Normals[row][0];
			tj[1] = sign * parts[first].Normals[row][1];
			tj[4] = -parts[first].Normals[row][2];
			tj[5] = -ddot(parts[first].Normals[row], parts[second].Outputs[column]);

			// branchCount and otherBranch choose the third-variable slots: 2 and 3 when first is
			// the lead, 3 and 2 when the roles are swapped.
			double trialValue = tj[0] * trial[0] + tj[1] * trial[1] + tj[4] * trial[branchCount] + tj[5] * trial[otherBranch];
			if (trialValue < -Lmin.tolerance)
			{
				return 0;
			}
			double deltaValue = tj[0] * delta[0] + tj[1] * delta[1] + tj[4] * delta[branchCount] + tj[5] * delta[otherBranch];
			// mode arrives multiplied by the degenerate flag, so only in degenerate mode-1 cases
			// is a row refused when it is tight at the trial point and not growing along the step.
			if (trialValue <= 0d && mode == 1 && deltaValue <= 0d)
			{
				return 0;
			}
			tj[3] = tj[0] * current[0] + tj[1] * current[1] + tj[4] * current[branchCount] + tj[5] * current[otherBranch];
			// A row already violated at the current values is stored in savedState, with its
			// previous edge pair and coefficients in Secondary, so RemoveInactiveCuts can put the
			// previous row back when the new one is still violated after the next swap.
			if (tj[3] < -Lmin.tolerance)
			{
				Objects.backup saved = new Objects.backup();
				saved.Next = Lmin.savedState.Next;
				saved.Primary = primary;
				Lmin.savedState.Next = saved;
				saved.Secondary = new Layer { Rows = primary.Rows, Columns = primary.Columns, Width = primary.Width, Count = primary.Count, Inputs = primary.Inputs, InputIndices = primary.InputIndices };
			}
			else
			{
				// The old coefficient lists are dropped; FillCutRow builds new ones.
				primary.Inputs = null;
				primary.InputIndices = null;
			}
			// SwapAndUpdateDuals subtracts Bias times step, moving the activation by deltaValue
			// times step until RunSimplexLoop recomputes Bias. Example: tj[3] = 0.4, deltaValue =
			// -0.1 and step 2 give 0.2, which equals trialValue.
			primary.Bias = -deltaValue;
			primary.Rows = row;
			primary.Columns = column;
			primary.Width = sign;
			FillCutRow(primary, tj);
			return 1;
		}

		/// <summary>
		/// Fills the coefficient list and the variable indices of a cut row.</summary>
		internal static void FillCutRow(Layer cs, double[] tj)
		{
			double hs = 0d;

			if (cs.Height == 32000)
			{
				return;
			}
			List<int> u = Lmin.layoutObjects[cs.Height].Config.VertexIndices;
			List<int> d = Lmin.layoutObjects[cs.Channels].Config.VertexIndices;
			int n = 0;
			int po;
			int r;
			int k;
			cs.Count = 0;
			// Variables with index below pivotCount get a coefficient slot; the others are folded
			// into the constant hs using baseValues. This first pass only counts, so the lists are
			// sized exactly.
			for (k = 0; k < 2; k++)
			{
				if (Division.IsNonZero(tj[k]))
				{
					if (u[k] < Lmin.pivotCount)
					{
						n++;
					}
					if (d[k] < Lmin.pivotCount)
					{
						n++;
					}
				}
			}
			if (cs.Width > 0)
			{
				po = u[2];
				r = d[2];
			}
			else
			{
				po = d[2];
				r = u[2];
			}
			if (Division.IsNonZero(tj[4]) && po < Lmin.pivotCount)
			{
				n++;
			}
			if (Division.IsNonZero(tj[5]) && r < Lmin.pivotCount)
			{
				n++;
			}
			cs.InputIndices = new List<int>(new int[n]);
			// Inputs has one extra last entry for the constant. Example: with tj all non-zero, u =
			// (4, 5, 6), d = (7, 8, 9), pivotCount 8 and Width 1, the slots go to 4, 7, 5 and 6,
			// and the terms for 8 and 9 go into the constant.
			cs.Inputs = new List<double>(new double[n + 1]);
			for (k = 0; k < 2; k++)
			{
				if (Division.IsNonZero(tj[k]))
				{
					if (u[k] < Lmin.pivotCount)
					{
						// The first part takes +tj[k] and the second -tj[k], as the row acts on
						// their position difference.
						cs.Inputs[cs.Count] = tj[k];
						cs.InputIndices[cs.Count++] = u[k];
					}
					else
					{
						hs += tj[k] * Lmin.baseValues[u[k]];
					}
					if (d[k] < Lmin.pivotCount)
					{
						cs.Inputs[cs.Count] = -tj[k];
						cs.InputIndices[cs.Count++] = d[k];
					}
					else
					{
						hs -= tj[k] * Lmin.baseValues[d[k]];
					}
				}
			}
			if (Division.IsNonZero(tj[4]))
			{
				if (po < Lmin.pivotCount)
				{
					cs.Inputs[cs.Count] = tj[4];
					cs.InputIndices[cs.Count++] = po;
				}
				else
				{
					hs += tj[4] * Lmin.baseValues[po];
				}
			}
			if (Division.IsNonZero(tj[5]))
			{
				if (r < Lmin.pivotCount)
				{
					cs.Inputs[cs.Count] = tj[5];
					cs.InputIndices[cs.Count++] = r;
				}
				else
				{
					hs += tj[5] * Lmin.baseValues[r];
				}
			}
			cs.Inputs[cs.Count] = hs;
			cs.Activation = tj[3];
		}

		/// <summary>
		/// Classifies where the other part's vertex lies against an edge.</summary>
		///
		/// <returns>0 for no move, 1 for the next edge, 2 for the previous edge</returns>
		internal static int ClassifyEdgeStatus(
				int first,
				int second,
				int lastIndex,
				int nextIndex,
				int column,
				int sign,
				int status,
				double[] trial,
				ref int degenerate,
				int mode
			)
		{
			degenerate = 0;
			double x1, x2, y1, y2;
			var parts = Lmin.layoutObjects;
			// -sign times trial gives second's position minus first's, so x1, y1 and x2, y2 are
			// second's vertex relative to the two ends of first's edge at the trial values.
			double o = -sign * trial[0] + parts[second].Outputs[column][0] * trial[3];
			double p = -sign * trial[1] + parts[second].Outputs[column][1] * trial[3];
			x1 = o - parts[first].Outputs[lastIndex][0] * trial[2];
			y1 = p - parts[first].Outputs[lastIndex][1] * trial[2];
			x2 = o - parts[first].Outputs[nextIndex][0] * trial[2];
			y2 = p - parts[first].Outputs[nextIndex][1] * trial[2];
			double q;
			// Tests on the axis with the larger offsets, with q the edge's extent on that axis.
			if (Math.Abs(x1) + Math.Abs(x2) > Math.Abs(y1) + Math.Abs(y2))
			{
				o = x1;
				p = x2;
				q = parts[first].Outputs[nextIndex][0] - parts[first].Outputs[lastIndex][0];
			}
			else
			{
				o = y1;
				p = y2;
				q = parts[first].Outputs[nextIndex][1] - parts[first].Outputs[lastIndex][1];
			}
			if (Division.IsNearZero(o) || Division.IsNearZero(p))
			{
				degenerate = 1;
			}
			if (mode == 0 && degenerate > 0)
			{
				return 0;
			}
			// Offsets of opposite sign put the vertex between the ends, so the current pair still
			// holds.
			if (o > Lmin.tolerance && p < -Lmin.tolerance)
			{
				return 0;
			}
			if (o < -Lmin.tolerance && p > Lmin.tolerance)
			{
				return 0;
			}
			// The larger offset decides: the same sign as q means past the next end (1), otherwise
			// past the start (2). status 1 forbids 2 and status 2 forbids 1, giving 0 instead.
			if (Math.Abs(o) < Math.Abs(p))
			{
				o = p;
			}
			if (o < 0d && q < 0d || o > 0d && q > 0d)
			{
				if (status != 2)
				{
					return 1;
				}
			}
			else if (status != 1)
			{
				return 2;
			}
			return 0;
		}

		/// <summary>
		/// Runs the simplex steps of the tableau form.
		/// </summary>
		internal static int RunSimplexLoop(List<List<double>> coefficientMatrix, List<double> slackValues, List<int> basisColumns, int dimension, int lastIndex)
		{
			int j, m, state;
			Layer c = new Layer();
			Layer q = new Layer();
			Layer p = new Layer();
			Layer i = new Layer();
			double r, d, md;
			// e is the objective on entry; the return value compares it with the final one to
			// report whether anything changed.
			double e = Lmin.baseValues[lastIndex];

			while (true)
			{
				while (Lmin.stopFlag == 0)
				{
					// Picks the column not marked 1 with the largest objective entry in magnitude
					// above tolerance; a positive entry counts only for columns marked -1.
					// Example: entries -0.3 and 0.5, both on columns marked 0, pick the -0.3
					// column.
					j = 0;
					m = -1;
					r = -Lmin.tolerance;
					for (; j < dimension; j++)
					{
						if (basisColumns[j] != 1)
						{
							d = coefficientMatrix[lastIndex][j];
							if (!(d <= -r) || !(-d <= -r))
							{
								if (d > r)
								{
									if (basisColumns[j] != -1)
									{
										continue;
									}
								}
								m = j;
								r = d > 0d ? -d : d;
							}
						}
					}
					if (m < 0)
						break;

					// The column comes back scaled so that a step of 1 stays inside pairBuffer; a
					// positive result means no axis bounds the step.
					if (ComputeStepLength(coefficientMatrix, slackValues, m, lastIndex) > 0)
					{
						return 4;
					}
					int pn = 0;
					do
					{
						// Ratio test: d starts at the full step 1, and a row whose rate r would
						// take its activation below zero before d shortens d; q ends as the
						// blocking row, or the head node if none blocks.
						d = 1d;
						i = null;
						q = Lmin.headNode;
						c = Lmin.headNode.Next;
						p = c;
						for (; c != null; c = p)
						{
							r = 0d;
							for (j = 0; j < c.Count; j++)
							{
								r += c.Inputs[j] * slackValues[c.InputIndices[j]];
							}
							c.Bias = r;
							if (r < Lmin.tolerance || r * d <= c.Activation)
							{
								p = c.Next;
							}
							else
							{
								// A basic row cannot block, so the step ends with 4 if the
								// objective is unchanged and 2 otherwise.
								for (j = 0; j < dimension; j++)
								{
									if (ReferenceEquals(Lmin.nodeList[j], c))
									{
										RemoveInactiveCuts();
										if (e == Lmin.baseValues[lastIndex])
											return 4;
										return 2;
									}
								}
								// Before a row blocks, it is slid to a neighbouring edge pair at
								// that step. A moved row is checked once more (i prevents a second
								// retry), or skipped if it is now violated.
								md = c.Activation / r;
								if (TryMoveNode(c, md, 1) > 0)
								{
									if (c.Activation < -Lmin.tolerance)
									{
										p = c.Next;
									}
									if (!ReferenceEquals(i, c))
									{
										i = c;
										continue;
									}
								}
								i = null;
								q = c;
								d = md;
								p = c.Next;
							}
						}

						// currentValues holds the tentative values at step d; baseValues changes
						// only when SwapAndUpdateDuals swaps the lists.
						for (j = 0; j < Lmin.pivotCount; j++)
						{
							Lmin.currentValues[j] = Lmin.baseValues[j] - slackValues[j] * d;
						}
						// No row blocked the full step. variableCount 0 makes CheckConvergence
						// skip its test once, and once stepSize, raised by CheckConvergence and
						// reset when a row blocks, passes 1000, the loop shows a message and
						// stops.
						if (ReferenceEquals(q, Lmin.headNode))
						{
							Lmin.variableCount = 0;
							if (Lmin.stepSize > 1000)
							{
								System.Windows.Forms.MessageBox.Show(StringTable.ReadString(3946));
								Lmin.stopFlag = 1;
								return 0;
							}
							if (Lmin.stepSize > 0)
							{
								SwapAndUpdateDuals(d, lastIndex);
							}
						}
						else
						{
							Lmin.stepSize = 0;
						}

						// 0 means the parts stayed within the buffer; 1 means cuts were added and
						// the ratio test repeats; 2 means a basic row had to go. 5000 rounds end
						// with 5.
						state = CheckConvergence();
						pn++;
						if (state == 2)
						{
							return 4;
						}
						if (pn == 5000)
						{
							return 5;
						}
					} while (state > 0 && Lmin.stopFlag == 0);

					// The entering column is marked -1, the values are committed, and the blocking
					// row q pivots into slot m with marker 0.
					basisColumns[m] = -1;
					SwapAndUpdateDuals(d, lastIndex);
					RemoveInfeasibleCuts(Lmin.baseValues, basisColumns);
					if (PivotColumn(Lmin.currentValues, coefficientMatrix, q, basisColumns, m, 0) == 5)
					{
						return 5;
					}
					if (++Lmin.stepCount > Lmin.offsetIndex)
						break;
				}

				// When pricing finds no column, and stepCount is within offsetIndex and not a
				// multiple of phaseIndex, movable basic rows are freed and pricing resumes if any
				// were.
				if (Lmin.stepCount <= Lmin.offsetIndex && Lmin.stepCount % Lmin.phaseIndex > 0)
				{
					if (RemoveInfeasibleCuts(Lmin.baseValues, basisColumns) > 0)
						continue;
				}
				break;
			}

			RemoveInactiveCuts();
			if (e == Lmin.baseValues[lastIndex])
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Swaps the current and the base values and updates the row activations.</summary>
		internal static void SwapAndUpdateDuals(double step, int lastIndex)
		{
			swapCount++;
			// Swapping the references makes the tentative values current without copying; the old
			// list becomes the next scratch buffer.
			List<double> swap = Lmin.baseValues;
			Lmin.baseValues = Lmin.currentValues;
			Lmin.currentValues = swap;
			// Each activation moves linearly by its rate Bias times the step, without recomputing
			// the row.
			for (Layer nd = Lmin.headNode.Next; nd != null; nd = nd.Next)
			{
				nd.Activation -= nd.Bias * step;
			}
			// Must follow the swap, because restored rows rebuild their activation from
			// baseValues.
			RemoveInactiveCuts();
		}

		/// <summary>
		/// Releases the saved rows and restores the previous row, with its
		/// activation, of rows that are still infeasible.</summary>
		internal static void RemoveInactiveCuts()
		{
			int k;
			Objects.backup saved = Lmin.savedState.Next;
			// Every saved entry is popped, so savedState ends empty; rows no longer violated keep
			// their new edge pair.
			while (saved != null)
			{
				Layer nd = saved.Primary;
				// A saved row that is still negative gets its previous edge pair and coefficients
				// back, and its activation rebuilt from the constant plus coefficients times base
				// values.
				if (nd.Activation < -Lmin.tolerance)
				{
					nd.Inputs = saved.Secondary.Inputs;
					nd.InputIndices = saved.Secondary.InputIndices;
					nd.Count = saved.Secondary.Count;
					nd.Rows = saved.Secondary.Rows;
					nd.Columns = saved.Secondary.Columns;
					nd.Width = saved.Secondary.Width;
					nd.Activation = nd.Inputs[nd.Count];
					for (k = 0; k < nd.Count; k++)
					{
						nd.Activation += nd.Inputs[k] * Lmin.baseValues[nd.InputIndices[k]];
					}
					saved.Secondary.Inputs = null;
					saved.Secondary.InputIndices = null;
				}
				Lmin.savedState.Next = saved.Next;
				saved = Lmin.savedState.Next;
			}
		}

		/// <summary>
		/// Pivots the tableau on the column of the given row.</summary>
		internal static int PivotColumn(List<double> slackValues, List<List<double>> coefficientMatrix, Layer row, List<int> basisColumns, int leaving, int width)
		{
			int k, l;
			double m;
			double n = Lmin.tolerance;

			// slackValues receives the row's image in the tableau: its coefficients times the
			// matching rows of coefficientMatrix, for each of the dimension columns.
			for (k = 0; k < Lmin.dimension; k++)
			{
				slackValues[k] = 0d;
				for (l = 0; l < row.Count; l++)
				{
					slackValues[k] += row.Inputs[l] * coefficientMatrix[row.InputIndices[l]][k];
				}
			}
			// With no leaving column given, picks the column marked -1 with the largest image
			// above tolerance; if there is none, returns 1.
			if (leaving < 0)
			{
				for (k = 0; k < Lmin.dimension; k++)
				{
					if (basisColumns[k] == -1)
					{
						if (Math.Abs(slackValues[k]) > n)
						{
							leaving = k;
							n = Math.Abs(slackValues[k]);
						}
					}
				}
			}
			if (leaving < 0)
			{
				return 1;
			}
			if (slackValues[leaving] == 0d)
			{
				return 5;
			}
			// The leaving column is scaled by 1/pivot and subtracted from each other column in
			// proportion to its image; zeroing the pivot entry first leaves the leaving column
			// out. Example: pivot 0.5 scales it by 2, and a column with image 3 loses 3 times that
			// column.
			m = 1d / slackValues[leaving];
			slackValues[leaving] = 0d;
			for (k = 0; k < Lmin.rowCount; k++)
			{
				coefficientMatrix[k][leaving] *= m;
			}
			for (k = 0; k < Lmin.dimension; k++)
			{
				m = slackValues[k];
				if (m != 0d)
				{
					for (l = 0; l < Lmin.rowCount; l++)
					{
						coefficientMatrix[l][k] -= coefficientMatrix[l][leaving] * m;
					}
				}
			}
			// The row takes the basis slot, and width becomes the slot's marker.
			Lmin.nodeList[leaving] = row;
			basisColumns[leaving] = width;
			return 0;
		}

		/// <summary>
		/// Moves non-basic rows that can be moved and frees their basis slots.</summary>
		internal static int RemoveInfeasibleCuts(List<double> baseValues, List<int> basisColumns)
		{
			int k = 0;
			// Slots marked 0 hold rows pivoted in by RunSimplexLoop. Each is tried at zero step in
			// mode 0, which refuses degenerate positions, and a moved row leaves the basis,
			// freeing its slot as -1.
			for (int l = 0; l < Lmin.dimension; l++)
			{
				if (basisColumns[l] == 0)
				{
					if (TryMoveNode(Lmin.nodeList[l], 0d, 0) > 0)
					{
						basisColumns[l] = -1;
						k = 1;
						Lmin.nodeList[l] = null;
					}
				}
			}
			return k;
		}

		/// <summary>
		/// Checks whether the parts moved less than the buffer since the
		/// last accepted positions and adds new cuts otherwise.</summary>
		///
		/// <returns>0 when converged, 1 to go on, 2 if a basic node was hit</returns>
		internal static int CheckConvergence()
		{
			int k;
			// variableCount 0, set after an unblocked full step, skips the test once and goes
			// straight to adding cuts.
			if (Lmin.variableCount > 0)
			{
				int l = 0;
				for (; l < 2; l++)
				{
					double m, shift, turn;
					// lo and hi bound each axis's moves since bestValues of every part's bound
					// points, so no two of these points move relative to each other by more than
					// hi - lo.
					double hi = -9.99999999e+08;
					double lo = 9.99999999e+08;
					for (k = 0; k < Lmin.solutionCount; k++)
					{
						var part = Lmin.parameters[k];
						if (part.Row != 32000)
						{
							if (part.Type != 2)
							{
								shift = Lmin.currentValues[part.VertexIndices[l]] - Lmin.bestValues[part.VertexIndices[l]];
								turn = Lmin.currentValues[part.VertexIndices[2]] - Lmin.bestValues[part.VertexIndices[2]];
								m = shift + part.Bounds[l][0] * turn;
								if (lo > m)
								{
									lo = m;
								}
								if (Lmin.activeCount > 0)
								{
									m = shift + part.Minimums[l] * turn;
								}
								if (hi < m)
								{
									hi = m;
								}
								m = shift + part.Bounds[l][1] * turn;
								if (hi < m)
								{
									hi = m;
								}
								if (Lmin.activeCount > 0)
								{
									m = shift + part.Maximums[l] * turn;
								}
								if (lo > m)
								{
									lo = m;
								}
							}
						}
					}
					// A spread above pairBuffer means some pair may have closed in past the
					// buffer, so new cuts are needed.
					if (hi - lo > Lmin.pairBuffer[l])
					{
						break;
					}
				}
				if (l == 2)
				{
					return 0;
				}
			}
			else
			{
				Lmin.variableCount = 1;
			}

			// Takes the base values as the new reference, settles saved rows, frees movable basic
			// rows and looks for new close pairs, in that order.
			for (k = 0; k < Lmin.pivotCount; k++)
			{
				Lmin.bestValues[k] = Lmin.baseValues[k];
			}
			RemoveInactiveCuts();
			RemoveInfeasibleCuts(Lmin.baseValues, Lmin.basisColumns);
			if (SelectCutPairs(ref Lmin.baseValues) == 2)
			{
				return 2;
			}
			Lmin.stepSize++;
			return 1;
		}

		/// <summary>
		/// Loads the entering column and scales it so that no part
		/// moves farther than the buffer.</summary>
		///
		/// <returns>1 if the step is unbounded</returns>
		internal static int ComputeStepLength(List<List<double>> coefficientMatrix, List<double> slackValues, int entering, int lastIndex)
		{
			int k, l;
			double m;
			double n = 9.99999999e+08;

			for (k = 0; k < Lmin.rowCount; k++)
			{
				slackValues[k] = coefficientMatrix[k][entering];
			}
			// Per unit step, hi - lo is the spread of the bound-point moves on each axis, built as
			// in CheckConvergence; n becomes the smallest pairBuffer-to-spread ratio.
			for (l = 0; l < 2; l++)
			{
				double hi = -9.99999999e+08;
				double lo = 9.99999999e+08;
				for (k = 0; k < Lmin.solutionCount; k++)
				{
					var part = Lmin.parameters[k];
					if (part.Row != 32000)
					{
						if (part.Type != 2)
						{
							double shift = slackValues[part.VertexIndices[l]];
							double turn = slackValues[part.VertexIndices[2]];
							m = shift + part.Bounds[l][0] * turn;
							if (lo > m)
							{
								lo = m;
							}
							if (Lmin.activeCount > 0)
							{
								m = shift + part.Minimums[l] * turn;
							}
							if (hi < m)
							{
								hi = m;
							}
							m = shift + part.Bounds[l][1] * turn;
							if (hi < m)
							{
								hi = m;
							}
							if (Lmin.activeCount > 0)
							{
								m = shift + part.Maximums[l] * turn;
							}
							if (lo > m)
							{
								lo = m;
							}
						}
					}
				}
				m = hi - lo;
				if (Division.IsNonZero(m))
				{
					m = Lmin.pairBuffer[l] / m;
					if (n > m)
					{
						n = m;
					}
				}
			}
			if (n > 9.9999999e+07)
			{
				return 1;
			}
			// Scales by 0.99 n, taking the sign of the objective entry. Example: buffer 2 and
			// spreads 4 and 0.5 give ratios 0.5 and 4, so the column is scaled by 0.495, or by
			// -0.495 for a negative entry.
			n = coefficientMatrix[lastIndex][entering] > 0d ? n * 0.99 : -n * 0.99;
			for (k = 0; k < Lmin.pivotCount; k++)
			{
				slackValues[k] *= n;
			}
			return 0;
		}

		/// <summary>
		/// Dot product of the first two entries only; callers handle the third normal entry
		/// separately.
		/// </summary>
		private static double ddot(List<double> a, List<double> b)
		{
			return a[0] * b[0] + a[1] * b[1];
		}
	}
}
