using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using RhinoNestKernel.Kernel;
using RhinoNestKernel.Kernel.Items;
using RhinoNestKernel.Kernel.Sheet;
using RhinoNestKernel.Kernel.Nesting;

namespace RhinoNestKernel.Nesting
{

    #region Results from nesting

    /// <summary>
    /// Results of nesting
    /// </summary>
    public class SheetResults
    {
        #region Properties

        /// <summary>
        /// Object results of nesting.
        /// </summary>
        public ResultKernel[] ObjectsResults
        {
            get { return _resultKernels; }
        }

        /// <summary>
        /// Get sheet data.
        /// </summary>
        public RhinoNestSheet Sheet
        {
            get { return _sheet; }
        }

        #endregion

        #region Fields

        private int _id;
        private RhinoNestSheet _sheet;
        private ResultKernel[] _resultKernels;
        private double _shiftX;
        private double _shiftY;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the instance of class.
        /// </summary>
        /// <param name="id">Identification number.</param>
        /// <param name="sheet">Referenced sheet.</param>
        public SheetResults(int id, RhinoNestSheet sheet)
        {
            _id = id;
            _sheet = sheet;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Gets the list of transformation matrices to each nested object.
        /// </summary>
        /// <param name="scale">Partial scaling factor. Required for preview nesting</param>
        /// <returns>List of list. Each list contain specialized transformation matrixes for duplicated objet.</returns>
        public Dictionary<int, List<Transform>> GetObjectsTransforms(double scale)
        {
            if (_resultKernels == null)
                return new Dictionary<int, List<Transform>>();

            Transform partialScaleTransform = Transform.Identity;

            // A scale at or below zero tolerance means no preview scaling, which also avoids
            // dividing by zero. The factor is applied as 1/scale, so 2 halves the size.
            if (scale>RhinoMath.ZeroTolerance)
                partialScaleTransform = Transform.Scale(Point3d.Origin, 1 / scale);

            Dictionary<int, List<Transform>> dictTransforms = new Dictionary<int, List<Transform>>(_resultKernels.Length);

            for (int i = 0; i < _resultKernels.Length; i++)
            {
                ResultKernel result = _resultKernels[i];

                // Rotation is applied first, then the placement plus sheet shift, then the scale,
                // so parts rotate about their own origin.
                Transform t = partialScaleTransform
                    *Transform.Translation(new Vector3d(result.X + _shiftX, result.Y + _shiftY, 0))
                    *Transform.Rotation(result.Angle, Vector3d.ZAxis, Point3d.Origin);

                if (!dictTransforms.ContainsKey(result.ItemIdent))
                {
                    dictTransforms.Add(result.ItemIdent, new List<Transform>());
                }

                dictTransforms[result.ItemIdent].Add(t);
            }

            return dictTransforms;
        }

        /// <summary>
        /// Gets transformation matrix for referenced sheet.
        /// </summary>
        /// <param name="scale">Partial scaling factor. Required for preview nesting</param>
        /// <returns>Specialized transformation matrix.</returns>
        public Transform GetSheetTransform(double scale)
        {
            // Uses the same zero rule and order as GetObjectsTransforms so outlines and parts stay
            // lined up.
            if (scale < RhinoMath.ZeroTolerance)
                return Transform.Translation(_shiftX, _shiftY, 0);

            return Transform.Scale(Point3d.Origin, 1 / scale)
                *Transform.Translation(_shiftX, _shiftY, 0);
        }

        /// <summary>
        /// Set nesting results.
        /// </summary>
        /// <param name="size">Size of array.</param>
        /// <param name="res">Data.</param>
        internal void SetObjectResults(int size, ResultKernel[] res)
        {
            // Replaces earlier results with copies, so later changes to res do not reach this
            // object.
            _resultKernels = new ResultKernel[size];

            for (int i = 0; i < size; i++)
            {
                _resultKernels[i] = new ResultKernel(res[i]);
            }
        }

        /// <summary>
        /// Same grid as SheetShifting, with _id as the sheet index.
        /// </summary>
        internal void ComputeOffsets(double distanceSheetToSheetX, double distanceSheetToSheetY, int sheetPerRow)
        {
            int col = _id;
            int row = 0;

            if (sheetPerRow > 0)
            {
                row = _id / sheetPerRow;
                col = col % sheetPerRow;
            }

            _shiftX = col * (_sheet.LenX() + distanceSheetToSheetX);
            _shiftY = -row * (_sheet.LenY() + distanceSheetToSheetY);
        }

        #endregion
    }

    #endregion
}
