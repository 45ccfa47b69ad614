/*
 * Keeps two check boxes and two boolean settings on a FunctionsTabModel in step: SetModel copies
 * the model's values onto the boxes, and each box's CheckedChanged handler writes its state back.
 * The handlers write through _model, so SetModel must run before the user can toggle a box.
 */
using System;
using System.Windows.Forms;

namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    public partial class FileOpen : UserControl
    {
        private FunctionsTabModel _model;

        public FileOpen()
        {
            InitializeComponent();
        }

        public void SetModel(FunctionsTabModel model)
        {
            _model = model;
            // Setting Checked here raises CheckedChanged when the value differs, which writes that
            // same value back to the model.
            this.GetBusinessModel();
        }

        private void GetBusinessModel()
        {

            _BDPCheckBox.Checked = _model.BdpUpdate;
            _BPUBCheckBox.Checked = _model.BpubUpdate;
        }

        private void _BDPCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _model.BdpUpdate = _BDPCheckBox.Checked;
        }

        private void _BPUBCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _model.BpubUpdate = _BPUBCheckBox.Checked;
        }
    
    }
}
