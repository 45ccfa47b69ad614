/*
 * Carries the row index of a newly selected grid row; the private constructor forces callers to
 * supply the index.
 */
using System;

namespace WizardControls
{
    public class SecuritySpreadRatioGridSelectedRowEventArgs : EventArgs
    {
        private int _index;

        private SecuritySpreadRatioGridSelectedRowEventArgs()
        {
        }

        public SecuritySpreadRatioGridSelectedRowEventArgs(int index)
        {
            _index = index;
        }

        public int Index
        {
            get { return _index; }
        }
    }
}
