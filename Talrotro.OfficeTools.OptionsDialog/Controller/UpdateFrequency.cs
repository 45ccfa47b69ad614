/*
 * Keeps a shared FunctionsTabModel's update interval and return-date flag in sync with a set of
 * radio buttons, a milliseconds box and a check box. SetModel stores the model and then loads its
 * values into the controls. After that, the change handlers write each user edit straight back
 * into the model. Focus changes on the milliseconds box are passed to listeners through
 * NumMSecsFocusSetEvent.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    public partial class UpdateFrequency : System.Windows.Forms.UserControl
    {
        #region Events
        /// <summary>
        /// for event NumMSecsFocusSetHandler
        /// </summary>
        public delegate void NumMSecsFocusSetHandler(bool isFocused);
        #endregion

        #region Event handlers
        /// <summary>
        /// Raised when the milliseconds box gains or loses focus
        /// </summary>
        public event NumMSecsFocusSetHandler NumMSecsFocusSetEvent;

        #endregion

        public UpdateFrequency()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        public void SetModel(FunctionsTabModel model)
        {
            // Assign before GetBusinessModel, because the control changes it makes fire handlers
            // that write back to _model.
            _model = model;
            GetBusinessModel();
        }

        private void GetBusinessModel()
        {
            this.SuspendLayout();
            _numMsecsNumericUpDown.Enabled = false;
            
            // For example, 5000 selects radio5Seconds, while 10000 matches no preset and falls
            // through to the custom branch.
            if(_model.UpdateFrequency == 300)
                radioImmediate.Checked = true;
            else if(_model.UpdateFrequency == 5000)
                radio5Seconds.Checked = true;
            else if(_model.UpdateFrequency == 60000)
                radio1Minute.Checked = true;
            else
            {
                // Set before radioCustom is checked, so radio_CheckedChanged reads this value
                // rather than the box's old one. NumericUpDown throws if the value lies outside
                // 300 to 3600000.
                _numMsecsNumericUpDown.Value = _model.UpdateFrequency;
                radioCustom.Checked = true;
                _numMsecsNumericUpDown.Enabled = true;
            }

            _bdpDateCheckBox.Checked = _model.BdpReturnDate;


            this.ResumeLayout();
        }

        private void _numMsecsNumericUpDown_ValueChanged(object sender, System.EventArgs e)
        {
            // Also fires when GetBusinessModel sets the value, which just writes the same number
            // back.
            _model.UpdateFrequency = (int)_numMsecsNumericUpDown.Value;
        }

        private void _numMsecsNumericUpDown_Leave(object sender, System.EventArgs e)
        {
            // Listeners receive false when the box loses focus and true when it gains focus.
            if (NumMSecsFocusSetEvent != null)
                NumMSecsFocusSetEvent(false);
        }

        private void _numMsecsNumericUpDown_Enter(object sender, System.EventArgs e)
        {
            if (NumMSecsFocusSetEvent != null)
                NumMSecsFocusSetEvent(true);
        }
        
        private void radio_CheckedChanged(object sender, System.EventArgs e) 
        {
            RadioButton radioButton = sender as RadioButton;

            // A selection change fires this for both the button being cleared and the one being
            // set, so only the newly checked one goes on.
            if(radioButton == null  || radioButton.Checked == false)
                return;

            // The box stays editable only while radioCustom is selected.
            _numMsecsNumericUpDown.Enabled = false;

            if(radioButton == radioImmediate)
                _model.UpdateFrequency = 300;
            else if(radioButton == radio5Seconds)
                _model.UpdateFrequency = 5000;
            else if(radioButton == radio1Minute)
                _model.UpdateFrequency = 60000;
            else if(radioButton == radioCustom)
            {
                _model.UpdateFrequency = (int)_numMsecsNumericUpDown.Value;
                _numMsecsNumericUpDown.Enabled = true;
            }
        }

        private void _bdpDateCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            _model.BdpReturnDate = _bdpDateCheckBox.Checked;
        }

        private FunctionsTabModel _model = null;
    }
}
