/*
 * Flattens one sheet's placement list. Each entry's Guid list is appended to
 * TransformedObjectsIds, and its object/transform pair is added to SheetObjects, both in input
 * order, so index i of SheetObjects matches entry i. Every construction creates fresh lists.
 */
using System;
using System.Collections.Generic;
using RhinoNestKernel;
using RhinoNestKernel.Kernel.Items;
using RhinoNestKernel.Kernel.Nesting;
using RhinoNestKernel.Nesting;
using Rhino.Commands;
using Rhino.Geometry;

namespace RhinoNestKernel.Nesting
{
    public struct RhinoNestSheetResult
    {
        public RhinoNestProject SheetInfo;
        public List<Guid> TransformedObjectsIds;
        public List<Tuple<RhinoNestObject, Transform>> SheetObjects;
        public RhinoNestSheetResult(RhinoNestProject sheet, List<Tuple<RhinoNestObject, Transform, List<Guid>>> nestedInfo)
        {
            TransformedObjectsIds = new List<Guid>();
            SheetObjects = new List<Tuple<RhinoNestObject, Transform>>();
            SheetInfo = sheet;
            foreach (var item in nestedInfo)
            {
                TransformedObjectsIds.AddRange(item.Item3);
                SheetObjects.Add(new Tuple<RhinoNestObject, Transform>(item.Item1, item.Item2));
            }
        }
    }
}
