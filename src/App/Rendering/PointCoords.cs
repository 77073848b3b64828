/*
 * Five integer coordinates (top, bottom, left, right, skew), each behind a plain get/set property
 * with no checks or derived values.
 */
namespace App.Rendering {
    /// <summary>
    /// As a struct it is copied on assignment, so changing a copy held in a local leaves the
    /// original unchanged.
    /// </summary>
    internal struct PointCoords {
        private int top;
        private int bottom;
        private int left;
        private int right;
        private int skew;
        /// <summary>
        /// No rule ties Top to Bottom or Left to Right, so any order of values is accepted.
        /// </summary>
        internal int Top {
            get {
                return top;
            }
            set {
                top = value;
            }
        }
        internal int Bottom {
            get {
                return bottom;
            }
            set {
                bottom = value;
            }
        }
        internal int Left {
            get {
                return left;
            }
            set {
                left = value;
            }
        }
        internal int Right {
            get {
                return right;
            }
            set {
                right = value;
            }
        }
        internal int Skew {
            get {
                return skew;
            }
            set {
                skew = value;
            }
        }
    }
}
