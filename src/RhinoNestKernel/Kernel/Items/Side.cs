/*
 * Stores an outline as a singly linked list of sides, each with start and end points and a length.
 * AppendSegment builds chains after a throwaway head node, and FromSegment uses it to make the
 * four sides of an axis-aligned rectangle. The copy constructor and Clone duplicate chains, and
 * GetBounds measures a chain after rotating it.
 */
using System;

namespace RhinoNestKernel.Kernel.Items
{
  public class Side
  {
    internal double[] Start;
    internal double[] End;

    internal double Length;
    internal Side Next;
    internal bool IsFlipped;

    internal Side()
    {
      IsFlipped = false;
      Start = new double[2]; End = new double[2];
      Next = null;
    }
    internal Side(Side source)
    {
      Start = new double[] { source.Start[0], 
        source.Start[1] };
      End = new double[] { source.End[0], 
      source.End[1] };
      IsFlipped = source.IsFlipped;
      Length = source.Length;
      if (source.Next == null)
      { Next = null; }
      else
      { Next = new Side(source.Next); }
    }

    /// <summary>
    /// Copies the chain node by node after a dummy head and returns the node after it, so a null
    /// source gives null.
    /// </summary>
    internal static Side Clone(Side source)
    {
      Side head = new Side();
      Side tail = head;
      for (; (source != null); source = source.Next)
      {
        tail.Next = new Side();
        tail = tail.Next;
        tail.Start[0] = source.Start[0];
        tail.Start[1] = source.Start[1];
        tail.End[0] = source.End[0];
        tail.End[1] = source.End[1];
        tail.Length = source.Length;
      }
      tail.Next = null;
      return head.Next;
    }

    /// <summary>
    /// Each start and end point is rotated as x' = x·cos − y·sin, y' = y·cos + x·sin; with sin 1
    /// and cos 0, (2,3) becomes (−3,2). On a null chain the minima stay at double.MaxValue and the
    /// maxima at double.MinValue.
    /// </summary>
    internal static void GetBounds(Side side, ref double minX, ref double minY, ref double maxX, ref double maxY, double sin, double cos)
    {
      minX = double.MaxValue; minY = double.MaxValue;
      maxX = double.MinValue; maxY = double.MinValue;

      for (; (side != null); side = side.Next)
      {
        double value = side.Start[0] * cos -
          side.Start[1] * sin;
        if (minX > value)
        { minX = value; }
        if (maxX < value)
        { maxX = value; }

        value = side.Start[1] * cos +
          side.Start[0] * sin;
        if (minY > value)
        { minY = value; }
        if (maxY < value)
        { maxY = value; }

        value = side.End[0] * cos -
          side.End[1] * sin;
        if (minX > value)
        { minX = value; }
        if (maxX < value)
        { maxX = value; }

        value = side.End[1] * cos +
          side.End[0] * sin;
        if (minY > value)
        { minY = value; }
        if (maxY < value)
        { maxY = value; }
      }
    }
    internal static Side FromSegment(double x1, double y1,
      double x2, double y2)
    {
      Side head = new Side();
      // Four chained appends, so corners (0,0) and (4,2) give sides of length 4, 2, 4, 2 ending
      // back at (0,0).
      AppendSegment(AppendSegment(AppendSegment(AppendSegment(head,
      x1, y1, x2, y1), x2, y1, 
      x2, y2), x2, y2, 
      x1, y2), x1, y2,
      x1, y1).Next = null;
      return head.Next;
    }

    /// <summary>
    /// Overwrites side.Next with a new node and returns it, so calls chain; Length is the Euclidean
    /// distance from start to end.
    /// </summary>
    internal static Side AppendSegment(Side side, double startX,
      double startY, double endX, double endY)
    {
      side.Next = new Side();
      side = side.Next;
      side.Start[0] = startX;
      side.Start[1] = startY;
      side.End[0] = endX;
      side.End[1] = endY;

      endX -= startX;
      endY -= startY;
      side.Length = (double)System.Math.Sqrt(endX * endX + endY * endY);
      return side;
    }
  }
}
