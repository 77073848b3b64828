/*
 * Mutable holder for nesting data: counts, vertex references, integer arrays, an untyped placement
 * list, coordinate frames and drawing points.
 */
namespace App.Rendering {
    internal class NestState {
        internal int itemCount;
        internal Vertex firstVertex;
        internal Vertex lastVertex;
        internal int[] orders;
        /// <summary>
        /// ArrayList is untyped, so readers must cast each placement.
        /// </summary>
        internal System.Collections.ArrayList placements;
        internal Vertex origin;
        internal int[] rotations;
        internal PointCoords[] frames;
        internal System.Drawing.Point[] corners;
        public NestState() {
        }
    }
}
