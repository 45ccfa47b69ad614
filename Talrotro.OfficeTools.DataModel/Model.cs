using System;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// A model that tells its listeners of each change, with event arguments that say what
    /// changed.
    /// </summary>
    public abstract class Model
    {
        public event EventHandler UpdateModel;

        protected void FireUpdateModelEvent(EventArgs e)
        {
            EventHandler handler = UpdateModel;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
