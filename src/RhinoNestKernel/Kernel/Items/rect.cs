/*
 * Holds a pair of integer dimensions with index, priority and count values.
 */
using System;

namespace RhinoNestKernel.Kernel.Items
{
  public class rect
  {
    internal int[] Dimensions;
    internal int Index;
    internal int Priority;
    internal int Count;
    internal rect()
    {
      Dimensions = new int[2];
    }
  }
}
