/*
 * Shows the model's RefreshSetting as a choice among four radio buttons and writes the user's
 * choice back. SetModel stores the model and checks the matching button, and each button's handler
 * then sets Refresh to its own value.
 */
using System;
using System.Windows.Forms;
using Talrotro.OfficeTools.DataModel;
 
namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    public partial class RefreshButton : UserControl
    {
        private FunctionsTabModel _model;

        public RefreshButton()
        {
            InitializeComponent();
        }

        public void SetModel(FunctionsTabModel model)
        {
            _model = model;
            this.GetBusinessModel();
        }

        private void GetBusinessModel()
        {
            // A value outside these four cases leaves the current selection as it is, which before
            // any change is the range button checked in InitializeComponent.
            switch (_model.Refresh)
            {
                case RefreshSetting.SelectedRange:
                    _rangeRadioButton.Checked = true;
                    break;
                case RefreshSetting.EntireWorksheet:
                    _sheetRadioButton.Checked = true;
                    break;
                case RefreshSetting.EntireWorkbook:
                    _bookRadioButton.Checked = true;
                    break;
                case RefreshSetting.AllWorkbooks:
                    _allRadioButton.Checked = true;
                    break;
            }

        }

        private void _rangeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // All four buttons sit in one panel, so checking one unchecks the previous one, and
            // both raise CheckedChanged. This guard stops the button being unchecked from
            // overwriting Refresh with its own value.
            if (_rangeRadioButton.Checked)
                _model.Refresh = RefreshSetting.SelectedRange;
        }

        private void _sheetRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Same guard as the range handler: only the button that is now checked updates the
            // model.
            if (_sheetRadioButton.Checked)
                _model.Refresh = RefreshSetting.EntireWorksheet;    
        }

        private void _bookRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (_bookRadioButton.Checked)
                _model.Refresh = RefreshSetting.EntireWorkbook;
        }

        private void _allRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (_allRadioButton.Checked)
                _model.Refresh = RefreshSetting.AllWorkbooks;
        }

 
    }
}
