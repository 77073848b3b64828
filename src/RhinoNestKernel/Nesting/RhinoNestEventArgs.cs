using System;

namespace RhinoNestKernel.Nesting
{
    #region RhinoNestKernel

    /// <summary>
    /// Progress data for a nesting run. Setting Cancel to true asks the run to stop.
    /// </summary>
    public class RhinoNestEventArgs : EventArgs
    {
        /// <summary>
        /// These counters are plain fields with no checks. A handler may write them, so
        /// NestedObjects plus RemainingObjects need not equal TotalObjects.
        /// </summary>
        private int _nestedObjects;
        private int _objectRemainingCount;
        private int _totalCopiesCount;
        private bool _cancel = false;
        /// <summary>
        /// CurrentObjectIndex is the object's position in the current packing order, not its
        /// ItemIdent.
        /// </summary>
        private int _currentObjectIdx;

        /// <summary>
        /// Number of nested objects.
        /// </summary>
        public int NestedObjects
        {
            get { return _nestedObjects; }
            set { _nestedObjects = value; }
        }

        /// <summary>
        /// Number of remaining objects to nest.
        /// </summary>
        public int RemainingObjects
        {
            get { return _objectRemainingCount; }
            set { _objectRemainingCount = value; }
        }

        /// <summary>
        /// Total number of objects to nest.
        /// </summary>
        public int TotalObjects
        {
            get { return _totalCopiesCount; }
            set { _totalCopiesCount = value; }
        }

        /// <summary>
        /// Indicate whether to cancel.
        /// </summary>
        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

    	/// <summary>
    	/// Gets or sets the current object index in packing.
    	/// </summary>
    	public int CurrentObjectIndex
    	{
    		get { return _currentObjectIdx; }
    		set { _currentObjectIdx = value; }
    	}
    }

    #endregion

}
