using System.ComponentModel;
using System.Windows.Forms;

namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    public partial class FunctionsTab: System.Windows.Forms.UserControl
    {
        public FunctionsTab()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Takes the whole model but only provides the function tab controls limited access to their portion
        /// of it.
        /// </summary>
        public void SetModel(FunctionsTabModel model)
        {
            _model = model;

            // All three controls share this one model instance. It must not be null, because
            // UpdateFrequency reads it as soon as it gets it.
            _fileOpen.SetModel(model);
            _refreshButton.SetModel(model);
            _updateFrequency.SetModel(model);
        }
        
        #region Exposed Controls
        public UpdateFrequency UpdFrequency
        {
            get { return _updateFrequency; }
        }
        #endregion
    }
}
