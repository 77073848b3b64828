/*
 * Builds and handles linked chains of MObject candidates for row nesting. BuildCandidates rotates
 * a NestingObject by each of its breakpoints and runs the strip sweep and ranking.
 * CopyNestingState then copies the result into an MObject and unlinks nodes from the global strip
 * list at ValuesRhinoNest.Values.CurrentStrip. Other methods tag chains with their list position,
 * share scores between paired rows, compare two objects field by field, and search for a column
 * where an object fits. Several methods read and write static ValuesRhinoNest fields, so their
 * results depend on what ran before them.
 */
using System;
using System.Collections.Generic;
using RhinoNestKernel.Kernel.Items;
using RhinoNestKernel.Kernel.Nesting;
using RhinoNestKernel.Kernel.Sheet;


namespace RhinoNestKernel.Kernel
{
    /// <summary>
    /// Node of a singly linked chain through Next; each node holds a placement snapshot, its strip
    /// copies and evaluations, and the fields that scoring and placement checks read.
    /// </summary>
    public class MObject
    {
        //计算精度
        const double delta = 1e-12;

        /// <summary>
        /// Copied from NestingObject.OffsetX by CopyNestingState, as OffsetY is below.
        /// </summary>
        internal double OffsetX;

        internal double OffsetY;

        //旋转角
        internal double Rotation;

        /// <summary>
        /// BuildCandidates gives each chained node the input's Margin here, except the head, which
        /// gets 0; FindFeasiblePlacement rejects an object whose Progress, in cell heights, is too
        /// large.
        /// </summary>
        internal double Progress;

        /// <summary>
        /// Taken from NestingObject.Priority, then BuildCandidates overwrites each filled slot with
        /// the head's value.
        /// </summary>
        internal double Weight;

        /// <summary>
        /// Set only on the chain head, from the input's Angle.
        /// </summary>
        internal double Margin;

        /// <summary>
        /// Holds the nesting object's Shift.
        /// </summary>
        internal double Spacing;

        /// <summary>
        /// Two entries copied from NestingObject.Origin.
        /// </summary>
        internal double[] Anchor;

        /// <summary>
        /// Two entries copied from NestingObject.Position.
        /// </summary>
        internal double[] Extent;

        /// <summary>
        /// FindFeasiblePlacement uses it as a lower bound for the starting column when iMax is
        /// below 2.
        /// </summary>
        internal int Rows;

        /// <summary>
        /// FindFeasiblePlacement subtracts it from the column range it scans.
        /// </summary>
        internal int Slot;

        internal int Sequence;

        internal int Priority;

        /// <summary>
        /// Holds NestingObject.Copies; NormalizeScores only borrows a Score from an object whose
        /// Flag is positive.
        /// </summary>
        internal int Flag;

        /// <summary>
        /// Equals the Phase in force when CopyNestingState ran, which is also the length of the
        /// Strips list it built.
        /// </summary>
        internal int StripCount;

        /// <summary>
        /// Holds NestingObject.Id; NormalizeScores reads its sign and magnitude. Beyond ±10000 it
        /// borrows a score, and a negative side S passes a doubled score to the row whose side is
        /// -S.
        /// </summary>
        internal int Side;

        /// <summary>
        /// Holds NestingObject.Sequence.
        /// </summary>
        internal int Layer;

        /// <summary>
        /// Holds the input's Status, set both during chain setup and by CopyNestingState.
        /// </summary>
        internal int Mirror;

        /// <summary>
        /// Holds NestingObject.Flip.
        /// </summary>
        internal int Kind;

        internal int Order;

        internal int Mark;

        internal int Tag;

        /// <summary>
        /// Set only on the chain head, to the input's Orientation.
        /// </summary>
        internal int TotalCount;

        /// <summary>
        /// Position of the chain's head in the list passed to AssignStripIndices; IsEquivalent
        /// ignores it.
        /// </summary>
        internal int StripIndex;

        /// <summary>
        /// Starts as a one-entry list holding 0; BuildCandidates makes each filled slot share the
        /// head's list instance, so a change made through one node shows in all of them.
        /// </summary>
        internal List<int> Indexes;

        /// <summary>
        /// Layer of the input object; BuildCandidates restores it after CopyNestingState writes the
        /// rotated object's Layer.
        /// </summary>
        internal int SheetId;

        /// <summary>
        /// NormalizeScores copies and doubles it between paired rows, then spreads each head's
        /// value over its chain.
        /// </summary>
        internal double Score;

        /// <summary>
        /// One Strip per phase, filled by CopyNestingState from the highest index down.
        /// </summary>
        internal List<Strip> Strips;

        /// <summary>
        /// Link to the following node; null ends the chain.
        /// </summary>
        internal MObject Next;

        /// <summary>
        /// Empty after construction but set to null by CopyNestingState; IsEquivalent treats null
        /// and non-null lists as unequal.
        /// </summary>
        internal List<Evaluate> Evaluations;

        /// <summary>
        /// Allocates the arrays and lists that other methods write into by index, so Anchor[1],
        /// Extent[1] and Indexes[0] are valid on a fresh object.
        /// </summary>
        internal MObject()
        {
            Anchor = new double[2];
            Extent = new double[2];

            Evaluations = new List<Evaluate>();
            Strips = new List<Strip>();
            
            Next = null;

            Indexes = new List<int>(1);
            for (int i = 0; i < 1; i ++)
            {
                Indexes.Add(0);
            }
        }

        /// <summary>
        /// 将排过的一行上的工件的链接信息复制到工件本身的成员变量中
        /// </summary>
        /// <param name="m_pNest"></param>
        /// <param name="pMObj"></param>
        /// <param name="dy"></param>
        internal static void CopyNestingState(NestingObject m_pNest, MObject pMObj, double dy)
        {
            // Strips are filled from the last slot downward; with Phase 4 the first removed node
            // goes to Strips[3].
            int i = ValuesRhinoNest.Values.Phase - 1;

            // Drops any evaluations the object held, so the copy starts without them.
            pMObj.Evaluations = null;

            pMObj.Spacing = m_pNest.Shift;
            pMObj.Kind = m_pNest.Flip;
            pMObj.Side = m_pNest.Id;
            pMObj.Layer = m_pNest.Sequence;

            // BuildCandidates passes the same breakpoint value it handed to NestingObject.Rotate.
            pMObj.Rotation = dy;

            pMObj.Mirror = m_pNest.Status;
            pMObj.Flag = m_pNest.Copies;
            pMObj.SheetId = m_pNest.Layer;
            pMObj.StripCount = ValuesRhinoNest.Values.Phase;
            pMObj.OffsetX = m_pNest.OffsetX;
            pMObj.OffsetY = m_pNest.OffsetY;
            pMObj.Anchor[0] = m_pNest.Origin[0];
            pMObj.Extent[0] = m_pNest.Position[0];
            pMObj.Anchor[1] = m_pNest.Origin[1];
            pMObj.Extent[1] = m_pNest.Position[1];
            pMObj.Weight = m_pNest.Priority;

            // A fresh list of Phase strips replaces whatever the object held; the removal loop
            // below writes into these by index.
            pMObj.Strips = new List<Strip>(ValuesRhinoNest.Values.Phase);
            for (int q = 0; q < ValuesRhinoNest.Values.Phase; q++)
            {
                pMObj.Strips.Add(new Strip());
            }

            // the strip link should be copied strip information.

            while (ValuesRhinoNest.Values.CurrentStrip.Next != null)
            {
                // Each pass walks the shared list from its head, unlinking one run of nodes with
                // equal Level and then skipping the next run. Passes repeat until only the head
                // remains, so the global list is used up. Example: levels 3,3,5,7,7 after the head
                // give Strips[P-1..P-4] = 3,3,7,7 on the first pass and Strips[P-5] = 5 on the
                // second.
                Strip pTtemp = ValuesRhinoNest.Values.CurrentStrip;
                Strip tt = ValuesRhinoNest.Values.CurrentStrip.Next;

                while (tt != null)
                {
                    int ocurNo = tt.Level;

                    do
                    {
                        // Unlinks tt before copying it; pTtemp stays put, so the next node of the
                        // run becomes pTtemp.Next.
                        pTtemp.Next = tt.Next;

                        pMObj.Strips[i].Level = tt.Level;
                        pMObj.Strips[i].Rank = tt.Rank;
                        pMObj.Strips[i].Range[0] = tt.Range[0];
                        pMObj.Strips[i].Range[1] = tt.Range[1];
                        pMObj.Strips[i].Marked = tt.Marked;

                        // The list after the head must hold at most Phase nodes, or i drops below
                        // zero.
                        i--;

                        tt = pTtemp.Next;

                    } while (tt != null && tt.Level == ocurNo);
                    // The list ended inside a removed run, so this pass is over.
                    if (tt == null)
                    {
                        break;
                    }
                    ocurNo = tt.Level;
                    // Steps pTtemp to the last node of the kept run, so the next removal unlinks
                    // the node right after it.
                    do
                    {
                        pTtemp = tt;
                        tt = tt.Next;
                    } while (tt != null && tt.Level == ocurNo);

                    tt = pTtemp.Next;
                }
            }
        }

        /// <summary>
        /// 在多排排样中调用
        /// 遍历每个链表中的所有工件，并将所有工件的StripIndex值赋为链表的序号
        /// </summary>
        /// <param name="pWrokList"></param>
        internal static void AssignStripIndices(List<MObject> pWrokList)
        {
            // Each entry is a chain head; each node reached through Next gets the entry's index,
            // and a null entry is skipped. Example: heads A→B and C give A and B index 0 and C
            // index 1.
            int kk = 0;
            //工作链表的长度
            while (kk < pWrokList.Count)
            {
                for (MObject ttwork = pWrokList[kk]; ttwork != null; ttwork = ttwork.Next)
                {
                    ttwork.StripIndex = kk;
                }
                kk = kk + 1;
            }
        }

        /// <summary>
        /// 由inwork生成MObject链表。构造初始树铰结点树枝（每个结点只有一个枝）
        /// </summary>
        /// <param name="inwork"></param>
        /// <param name="nWorksLayer"></param>
        /// <returns></returns>
        internal static MObject BuildCandidates(NestingObject inwork, ref int nWorksLayer)
        {
            // temp aliases nWorksLayer, so both names change the caller's variable, which ends up
            // holding the number of linked nodes in the returned chain.
            ref int temp = ref nWorksLayer;
            // init nested length of works
            if (inwork.Orientation <= 0)
            {
                temp = 1;
            }
            else
            {
                temp = 2 * inwork.Orientation;
            }
            // mO_iCut is the number of breakpoint rotations nested below; Breakpoints must hold at
            // least that many entries.
            int mO_iCut;
            if (inwork.Orientation > 0)
            {
                mO_iCut = inwork.Orientation;
            }
            else
            {
                mO_iCut = 1;
            }

            // cPos is the slot stride; with stride 2, each nested rotation is followed by its
            // mirrored copy. Example: Orientation 3 with Status 0 gives nWorksLayer 6, mO_iCut 3
            // and cPos 2, filling slots 0, 2 and 4 and mirrors 1, 3 and 5.
            int cPos = inwork.Orientation > 0 && inwork.Status == 0 ? 2 : 1;
            if (inwork.Orientation < 0)
            {
                mO_iCut = mO_iCut + 1;
                nWorksLayer = nWorksLayer + 1;
            }
            // Orientation 80 overrides all three values: two rotations in consecutive slots, with
            // no mirrors.
            if (inwork.Orientation == 80)
            {
                mO_iCut = 2;
                nWorksLayer = 2;
                cPos = 1;
            }
            // Twice nWorksLayer nodes are allocated, so the Next link to i1 + 1 below stays inside
            // the list.
            List<MObject> m_pLine = new List<MObject>(2 * nWorksLayer);
            for (int i = 0; i < 2 * nWorksLayer; i++)
            {
                // 不写引用为null！！！
                m_pLine.Add(new MObject());
            }

            int cPre;
            // With a positive Status no mirrors are interleaved, so only half the nodes are
            // chained. Example: Orientation 3 with Status 1 halves 6 to 3, and the rotations fill
            // slots 0, 1 and 2.
            if (nWorksLayer > 1 && inwork.Status > 0)
            {
                nWorksLayer = nWorksLayer / 2;
            }
            // Only the head records the input's Orientation and Angle.
            m_pLine[0].TotalCount = inwork.Orientation;
            m_pLine[0].Margin = inwork.Angle;

            int i1 = 0;
            for (; i1 < nWorksLayer; i1++)
            {
                m_pLine[i1].Progress = inwork.Margin;
                m_pLine[i1].SheetId = inwork.Layer;
                m_pLine[i1].Next = m_pLine[i1 + 1];
                m_pLine[i1].Mirror = inwork.Status;
            }

            // The head starts at zero progress, while later nodes carry the input's Margin.
            m_pLine[0].Progress = 0d;

            // Ends the chain after nWorksLayer nodes; any extra allocated nodes stay unlinked.
            m_pLine[nWorksLayer - 1].Next = null;

            cPre = 0;
            i1 = 0;

            // An empty breakpoint list gives null before the loop below reads Breakpoints[0].
            if (inwork.Breakpoints.Count == 0)
            {
                // nWorksLayer already holds its computed count when this returns null.
                return null;
            }

            for (; i1 < mO_iCut; i1++)
            {
                // create a single layer
                NestingObject work = NestingObject.Rotate(inwork, inwork.Breakpoints[i1]);

                // The sweep and ranking run on shared static state before CopyNestingState reads
                // the global strip list, so this order must be kept.
                NestingObject.Recenter(work, ValuesRhinoNest.ScoreB);
                Strip.SweepNesting(work, ValuesRhinoNest.ScoreA, ValuesRhinoNest.ScoreB, 1, 0d, 99999999);

                Strip.ComputeRanks();

                CopyNestingState(work, m_pLine[cPos * i1], inwork.Breakpoints[i1]);

                // Weight and Indexes come from the head, which the first pass filled; Indexes
                // becomes the same list object.
                m_pLine[cPos * i1].Weight = m_pLine[0].Weight;
                m_pLine[cPos * i1].Indexes = m_pLine[0].Indexes;

                Evaluate.Analyze(m_pLine[cPos * i1], 1);

                // CopyNestingState set SheetId from the rotated work; this resets it to the
                // input's layer.
                m_pLine[cPos * i1].SheetId = inwork.Layer;

                if (cPos > 1)
                {
                    // Writes the mirrored version into the slot right after the rotation.
                    NestingObject.CopyMirrored(m_pLine[cPos * i1], m_pLine[cPos * i1 + 1], ValuesRhinoNest.CellWidth, ValuesRhinoNest.CellHeight);
                }
                work.Breakpoints = null;
            }

            // With cPre at zero, this ends the chain at the same node as before the loop.
            m_pLine[nWorksLayer - cPre - 1].Next = null;
            return m_pLine[0];
        }

        /// <summary>
        /// 做结果，在多排合并的过程中调用
        /// </summary>
        internal static void NormalizeScores()
        {
            for (int i = 0; i < ValuesRhinoNest.Values.RowCount; i++)
            {
                ValuesRhinoNest.RemainingObjects[i].Score = (ValuesRhinoNest.RemainingObjects[i].Score / 2d) * 2;
            }

            // Rows whose Side is below -10000 take the score of the first row with a Side between
            // -10000 and 0 and a positive Flag. Rows above +10000 do the same among sides between
            // 0 and 10000 on the same sheet. If no row matches, the score stays as it was.
            for (int i = 0; i < ValuesRhinoNest.Values.RowCount; i++)
            {
                if (ValuesRhinoNest.RemainingObjects[i].Side < -10000)
                {
                    for (int j = 0; j < ValuesRhinoNest.Values.RowCount; j++)
                    {
                        if (ValuesRhinoNest.RemainingObjects[j].Side < 0 && ValuesRhinoNest.RemainingObjects[j].Side > -10000
                            && ValuesRhinoNest.RemainingObjects[j].Flag > 0)
                        {
                            ValuesRhinoNest.RemainingObjects[i].Score = ValuesRhinoNest.RemainingObjects[j].Score;
                            break;
                        }
                    }
                }

                if (ValuesRhinoNest.RemainingObjects[i].Side > 10000)
                {
                    for (int j = 0; j < ValuesRhinoNest.Values.RowCount; j++)
                    {
                        if (ValuesRhinoNest.RemainingObjects[j].Side > 0 && ValuesRhinoNest.RemainingObjects[j].Side < 10000 &&
                            ValuesRhinoNest.RemainingObjects[j].Flag > 0
                            && ValuesRhinoNest.RemainingObjects[j].SheetId == ValuesRhinoNest.RemainingObjects[i].SheetId)
                        {
                            ValuesRhinoNest.RemainingObjects[i].Score = ValuesRhinoNest.RemainingObjects[j].Score;
                            break;
                        }
                    }
                }
            }
            // Each negative-side row then sets the first row with the opposite Side to twice its
            // score. This runs after the borrowing above, so borrowed scores are doubled too.
            // Example: Side -5 with Score 3 gives the row with Side 5 a Score of 6.
            for (int i = 0; i < ValuesRhinoNest.Values.RowCount; i++)
            {
                if (ValuesRhinoNest.RemainingObjects[i].Side < 0)
                {
                    for (int j = 0; j < ValuesRhinoNest.Values.RowCount; j++)
                    {
                        if (ValuesRhinoNest.RemainingObjects[i].Side == -ValuesRhinoNest.RemainingObjects[j].Side)
                        {
                            ValuesRhinoNest.RemainingObjects[j].Score = ValuesRhinoNest.RemainingObjects[i].Score * 2;
                            break;
                        }
                    }
                }
            }

            // Last, each row's head score is written to every node in its chain, so each chain
            // carries one Score.
            for (int i = 0; i < ValuesRhinoNest.Values.RowCount; i++)
            {
                double m_dSum;
                MObject pTemp = ValuesRhinoNest.RemainingObjects[i];
                m_dSum = pTemp.Score;
                while (pTemp != null)
                {
                    pTemp.Score = m_dSum;
                    pTemp = pTemp.Next;
                }
            }
        }

        /// <summary>
        /// a==b，判别相同的方法
        /// Mobject a,b
        /// </summary>
        /// <param name="inwork1"></param>
        /// <param name="inwork2"></param>
        /// <returns></returns>
        internal static bool IsEquivalent(MObject inwork1, MObject inwork2)
        {
            // Compares structure first: the strip count, each strip pair through
            // Strip.AreEquivalent, then the evaluations in order.
            if (inwork1.StripCount != inwork2.StripCount)
                return false;
            if (inwork1.Strips.Count != inwork2.Strips.Count)
                return false;

            for (int i = 0; i < inwork1.Strips.Count; i++)
            {
                Strip s1 = inwork1.Strips[i];
                Strip s2 = inwork2.Strips[i];

                if (!Strip.AreEquivalent(s1, s2))
                    return false;
            }

            // A null list never matches a non-null one, even an empty one.
            if (inwork1.Evaluations == null && inwork2.Evaluations != null ||
                inwork2.Evaluations == null && inwork1.Evaluations != null)
            {
                return false;
            }
            if (inwork1.Evaluations != null && inwork2.Evaluations != null)
            {
                if (inwork1.Evaluations.Count != inwork2.Evaluations.Count)
                    return false;

                for (int i = 0; i < inwork1.Evaluations.Count; i++)
                {
                    Evaluate e1 = inwork1.Evaluations[i];
                    Evaluate e2 = inwork2.Evaluations[i];

                    if (!Evaluate.AreEqual(e1, e2))
                        return false;
                }
            }

            // Doubles match within delta; Tag, StripIndex, SheetId, Indexes and Next are not
            // compared.
            if (Dabs(inwork1.OffsetX - inwork2.OffsetX) > delta)
                return false;
            if (Dabs(inwork1.OffsetY - inwork2.OffsetY) > delta)
                return false;
            if (Dabs(inwork1.Anchor[0] - inwork2.Anchor[0]) > delta ||
                Dabs(inwork1.Anchor[1] - inwork2.Anchor[1]) > delta)
                return false;
            if (Dabs(inwork1.Rotation - inwork2.Rotation) > delta)
                return false;
            if (Dabs(inwork1.Progress - inwork2.Progress) > delta)
                return false;
            if (Dabs(inwork1.Weight - inwork2.Weight) > delta)
                return false;
            if (Dabs(inwork1.Spacing - inwork2.Spacing) > delta)
                return false;
            if (Dabs(inwork1.Margin - inwork2.Margin) > delta)
                return false;
            if (Dabs(inwork1.Extent[0] - inwork2.Extent[0]) > delta ||
                Dabs(inwork1.Extent[1] - inwork2.Extent[1]) > delta)
                return false;
            // Unequal integer fields passed through Dabs differ by at least 1, so these checks are
            // exact.
            if (Dabs(inwork1.Rows - inwork2.Rows) > delta)
                return false;
            if (Dabs(inwork1.Slot - inwork2.Slot) > delta)
                return false;
            if (Dabs(inwork1.Sequence - inwork2.Sequence) > delta)
                return false;
            if (Dabs(inwork1.Priority - inwork2.Priority) > delta)
                return false;
            if (Dabs(inwork1.Score - inwork2.Score) > delta)
                return false;

            if (inwork1.StripCount != inwork2.StripCount)
                return false;
            if (inwork1.Flag != inwork2.Flag)
                return false;
            if (inwork1.Side != inwork2.Side)
                return false;
            if (inwork1.Layer != inwork2.Layer)
                return false;
            if (inwork1.Mirror != inwork2.Mirror)
                return false;
            if (inwork1.Kind != inwork2.Kind)
                return false;
            if (inwork1.Mark != inwork2.Mark)
                return false;
            if (inwork1.Order != inwork2.Order)
                return false;
            if (inwork1.TotalCount != inwork2.TotalCount)
                return false;

            return true;
        }
        /// <summary>
        /// 检查工件能否放入某个可行的排中
        /// </summary>
        /// <param name="cMObj"></param>
        /// <param name="iIndex"></param>
        /// <param name="iWorkType"></param>
        /// <param name="cPart"></param>
        /// <returns></returns>
        internal static int FindFeasiblePlacement(MObject cMObj, int iIndex, int iWorkType, int cPart)
        {
            // With a single rotation the depth is drawn from 0 to 6, so iMax becomes -1 and the
            // reflected second candidate below is skipped.
            if (ValuesRhinoNest.Values.Rotations == 1)
            {
                ValuesRhinoNest.SearchDepth = ValuesRhinoNest.Values.RandomSource.Next(0, 7);
            }

            int iMax;
            int k;

            // Depths above 7 start the scan from the sheet width in cells plus 2. Example: BaseX
            // 100, CellWidth 10 and Slot 3 give 12 - 3 - 1 = 8 when finished, and 12 - 1 = 11
            // otherwise, since Slot / 2 is integer division.
            if (ValuesRhinoNest.SearchDepth > 7)
            {
                if (ValuesRhinoNest.IsFinished)
                {
                    iMax = (int)((ValuesRhinoNest.BaseX / ValuesRhinoNest.CellWidth + 2.0) - cMObj.Slot -
                                 cMObj.Slot % 2);
                }
                else
                {
                    iMax = (int)((ValuesRhinoNest.BaseX / ValuesRhinoNest.CellWidth + 2.0) - cMObj.Slot / 2);
                }
            }
            else
            {
                iMax = -1;
            }

            // Adding 0.99 rounds the progress in cell heights upward. Progress 25 with CellHeight
            // 10 gives 3.49, which exceeds a StartIndex of 3, so the method returns 0.
            if (cMObj.Progress / ValuesRhinoNest.CellHeight + 0.99 > ValuesRhinoNest.StartIndex)
            {
                return 0;
            }
            // When the start column computed above is below 2 and iIndex is nonzero, the scan
            // starts at the larger of iWorkType and Rows.
            if (iMax < 2 && iIndex != 0)
            {
                iMax = iWorkType > cMObj.Rows ? iWorkType : cMObj.Rows;
            }

            // Finished mode scans columns downward from iMax to Slot; otherwise the scan runs
            // upward to just below cPart - Slot. Each column is tried as is and, at depth 8 or
            // more, also at a reflected column if that column is at least 2.
            if (ValuesRhinoNest.IsFinished)
            {
                for (int kkk = iMax; kkk > cMObj.Slot - 1; kkk--)
                {
                    for (int k0 = 0; k0 < 2; k0++)
                    {
                        if (k0 == 0)
                        {
                            k = kkk;
                        }
                        else
                        {
                            if (ValuesRhinoNest.SearchDepth < 8)
                            {
                                continue;
                            }

                            // Reflected column in finished mode: BaseX 100, CellWidth 10, Slot 3,
                            // cPart 8 and kkk 5 give 10 - 3 - 2 = 5.
                            k = (int)(ValuesRhinoNest.BaseX / ValuesRhinoNest.CellWidth -
                                      cMObj.Slot - (cPart - 1 - kkk));
                            if (k < 2)
                            {
                                continue;
                            }
                        }

                        // The first column FeasibleStrip.CanPlace accepts ends the search with 1;
                        // 0 means no column was accepted.
                        if (FeasibleStrip.CanPlace(cMObj, k, iIndex))
                        {
                            return 1;
                        }
                    }
                }
            }
            else
            {
                for (int kkk = iMax; kkk < (cPart - cMObj.Slot); kkk++)
                {
                    for (int k0 = 0; k0 < 2; k0++)
                    {
                        if (k0 == 0)
                        {
                            k = kkk;
                        }
                        else
                        {
                            if (ValuesRhinoNest.SearchDepth < 8)
                            {
                                continue;
                            }

                            // Reflected column otherwise uses twice the width: with the numbers
                            // above, 20 - 3 - 5 = 12.
                            k = (int)(2d * ValuesRhinoNest.BaseX / ValuesRhinoNest.CellWidth - cMObj.Slot -
                                      kkk);
                            if (k < 2)
                            {
                                continue;
                            }
                        }

                        if (FeasibleStrip.CanPlace(cMObj, k, iIndex))
                        {
                            return 1;
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Absolute value used by IsEquivalent's tolerance tests.
        /// </summary>
        private static double Dabs(double t)
        {
            if (t > 0.0)
                return t;
            else
                return -t;
        }

        /// <summary>
        /// Holder for a width, a height, a sine and cosine pair and four min/max deltas; its empty
        /// constructor leaves each field at zero.
        /// </summary>
        public class Mvalue
        {
            internal double Width;
            internal double Height;
            internal double Sin;
            internal double Cos;
            internal double DeltaMinX;
            internal double DeltaMinY;
            internal double DeltaMaxX;
            internal double DeltaMaxY;

            public Mvalue()
            {
            }
        }
    }
}
