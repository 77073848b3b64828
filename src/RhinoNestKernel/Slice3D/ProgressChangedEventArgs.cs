/*
 * Event data carrying one integer progress value, settable after construction with no range check.
 */
using System;

namespace RhinoNestKernel.Slice3D
{
    public class ProgressChangedEventArgs : EventArgs
    {
        private int progress;

        public ProgressChangedEventArgs()
        {
        }

        public int Progress
        {
            get { return progress; }
            set { progress = value; }
        }
    }
}
