/*
 * Keeps sorted chains of double values, each running from a head node to the shared InfinitePoint
 * end node, and merges two such chains as sets of intervals, with consecutive values pairing up as
 * start and end. MergeChains builds the result in the OriginA chain from coincident points
 * (AddCoincident) and from each chain's points lying outside or inside the other chain's intervals
 * (AddUncovered). It then moves that result into OriginC and resets OriginB to empty. InsertSorted
 * keeps every addition in order.
 */
#region Using directives

using System;
using RhinoNestKernel.Kernel.Nesting;

#endregion

namespace RhinoNestKernel.Kernel {
  public class Point {
    internal double Value;
    /// <summary>
    /// Following node; the merge code stops at ValuesRhinoNest.Values.InfinitePoint, not at null.
    /// </summary>
    internal Point Next;

    internal Point() {
      Value = 0.0;
      Next = null;
    }

    internal Point(double value,
      Point next) {
      Value =
        value;
      Next = next;
    }

    internal Point(double value,
      ref Point next) {
      Value =
        value;
      Next = next;
    }

    /// <summary>
    /// Walks past every node smaller than value and links a new node in front of the first node
    /// that is not smaller, so the chain stays ascending; nothing is inserted if null is reached
    /// first.
    /// </summary>
    internal static void InsertSorted(
      Point head,
      double value) {
      Point previous = head;
      Point current = head.Next;
      while (current != null) {
        double difference =
          current.Value -
            value;
        // An equal value is moved down by 0.0001 and still placed before the match, so inserting
        // 2.0 into 1.0, 2.0 gives 1.0, 1.9999, 2.0.
        if (Math.Abs(difference) <
            double.Epsilon)
          value -= 0.0001;
        if (difference < 0.0)
          previous =
            current;
        else {
          var inserted = new Point {
            Value = value
          };
          previous.Next = inserted;
          inserted.Next = current;
          return;
        }

        current = current.Next;
      }
    }

    /// <summary>
    /// Parities count how many points of each chain lie before the current position, telling
    /// whether each point opens or closes an interval; an equal point that has the same role in
    /// both chains is added once to OriginA.
    /// </summary>
    private static void AddCoincident() {
      var otherParity = 0;
      var currentParity = 0;
      Point current =
        ValuesRhinoNest.Values.OriginC.Next;
      Point other =
        ValuesRhinoNest.Values.OriginB.Next;
      while (other !=
             ValuesRhinoNest.Values.InfinitePoint) {
        while (current !=
               ValuesRhinoNest.Values.InfinitePoint &&
               current.Value <
               other.Value) {
          currentParity =
            (currentParity + 1) % 2;
          current =
            current.Next;
        }

        if (current ==
            ValuesRhinoNest.Values.InfinitePoint) return;
        if (Math.Abs(current.
            Value -
            other.
              Value) <
            double.Epsilon && otherParity ==
            currentParity)
          InsertSorted(ValuesRhinoNest.Values.OriginA,
            current.
              Value);
        otherParity =
          (otherParity + 1) % 2;
        other =
          other.Next;
      }
    }

    /// <summary>
    /// Both lists are ascending, so one boundary cursor serves every interval. A positive direction
    /// keeps boundaries outside the intervals; otherwise it keeps those strictly inside them.
    /// </summary>
    private static void AddUncovered(
      Point intervals, Point boundaries,
      int direction) {
      Point boundary =
        boundaries.Next;
      Point intervalEnd;
      for (var intervalStart = intervals.Next;
        intervalStart !=
        ValuesRhinoNest.Values.InfinitePoint;
        intervalStart =
          intervalEnd.Next) {
        intervalEnd =
          intervalStart.Next;
        // An unpaired last start ends the pass, skipping the trailing boundaries below.
        if (intervalEnd ==
            ValuesRhinoNest.Values.InfinitePoint)
          return;
        if (direction > 0) {
          while (boundary !=
                 ValuesRhinoNest.Values.InfinitePoint &&
                 boundary.Value <
                 intervalStart.Value) {
            InsertSorted(ValuesRhinoNest.Values.OriginA,
              boundary.Value);
            boundary =
              boundary.Next;
          }

          while (boundary !=
                 ValuesRhinoNest.Values.InfinitePoint &&
                 boundary.Value <=
                 intervalEnd.Value)
            boundary =
              boundary.Next;
        } else {
          while (boundary !=
                 ValuesRhinoNest.Values.InfinitePoint &&
                 boundary.Value <=
                 intervalStart.Value)
            boundary =
              boundary.Next;
          while (boundary !=
                 ValuesRhinoNest.Values.InfinitePoint &&
                 boundary.Value <
                 intervalEnd.Value) {
            InsertSorted(ValuesRhinoNest.Values.OriginA,
              boundary.Value);
            boundary =
              boundary.Next;
          }
        }
      }

      // Boundaries past the last interval lie outside all intervals, so only the positive
      // direction keeps them.
      if (direction <= 0) return;
      while (boundary !=
             ValuesRhinoNest.Values.InfinitePoint) {
        InsertSorted(ValuesRhinoNest.Values.OriginA,
          boundary.Value);
        boundary =
          boundary.Next;
      }
    }

    /// <summary>
    /// With intervals B = [1,3] and C = [0,2],[4,5], a positive direction yields 0,3,4,5 (union)
    /// and any other yields 1,2 (intersection).
    /// </summary>
    internal static void MergeChains(int direction, int replaceOnly) {
      if (replaceOnly > 0) {
        ValuesRhinoNest.Values.OriginC.Next =
          ValuesRhinoNest.Values.OriginB.Next;
        ValuesRhinoNest.Values.OriginB.Next =
          ValuesRhinoNest.Values.InfinitePoint;
      } else {
        ValuesRhinoNest.Values.OriginA.Next =
          ValuesRhinoNest.Values.InfinitePoint;
        AddCoincident();
        AddUncovered(ValuesRhinoNest.Values.OriginB, ValuesRhinoNest.Values.OriginC,
          direction);
        AddUncovered(ValuesRhinoNest.Values.OriginC, ValuesRhinoNest.Values.OriginB,
          direction);
        if (ValuesRhinoNest.Values.OriginC.Next !=
            null)
          Strip.ClearPoints(ref ValuesRhinoNest.Values.OriginC.
            Next);
        // OriginA still points at the same nodes afterwards; the next merge resets OriginA.Next
        // before inserting.
        ValuesRhinoNest.Values.OriginC.Next =
          ValuesRhinoNest.Values.OriginA.Next;
        if (ValuesRhinoNest.Values.OriginB.Next !=
            null)
          Strip.ClearPoints(ref ValuesRhinoNest.Values.OriginB.
            Next);
        ValuesRhinoNest.Values.OriginB.Next =
          ValuesRhinoNest.Values.InfinitePoint;
      }
    }
  }
}
