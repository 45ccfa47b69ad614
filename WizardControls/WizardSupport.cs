using System.Windows.Forms;

namespace WizardControls
{
    /// <summary>A range of cells chosen in the spreadsheet, such as "Sheet1!A1:B5".</summary>
    public delegate void RangeSelectedHandler(string range);

    /// <summary>The range whose values were imported.</summary>
    public delegate void RangeImportedHandler(string range);

    /// <summary>
    /// Watches the spreadsheet's selection for a range picker: each change of the selection is
    /// handed on until the selector is stopped, and a range's values can be imported.
    /// </summary>
    public interface IRangePickerSelector
    {
        void StartSelector(RangeSelectedHandler rangeSelected);

        void StopSelector();

        void StartImportRange(string range, RangeImportedHandler rangeImported);
    }

    /// <summary>
    /// The wizard's error marks; they are shown again when the wizard's window comes back.
    /// </summary>
    public class WizardErrorProvider : ErrorProvider
    {
        public void ContainerControlActivated()
        {
            if (ContainerControl != null)
                ContainerControl.Refresh();
        }
    }
}
