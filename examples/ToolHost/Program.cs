// The part of the spreadsheet add-in's host that opens a tool, for a tool named on the command
// line: it creates the tool, asks to hear when it closes, initializes it with a client and the
// host's window as the owner (a plain form here, standing for the spreadsheet's), activates it with
// the remaining arguments as its parameters, and waits for it.
//
// ToolHost <tool class> <tool id> [parameters...]
// for example: ToolHost Talrotro.OfficeTools.AboutBox.AboutBox ABOUT
//
// The host's menu plug-in, the version check, is started the way the host starts it, with its
// registry settings, and offered as a menu entry of the host's window while it wants one:
// ToolHost Talrotro.OfficeTools.VersionManager.BrivelorVersionCheck
//
// A wizard control is shown alone in a plain form, as a wizard would hold it; the range picker
// takes the range typed in the box below it while collapsed:
// ToolHost WizardControls.MarketPlayerModelTypePicker
using System;
using System.Linq;
using System.Windows.Forms;
using Talrotro.OfficeTools.CLRHost;
using Talrotro.OfficeTools.DataModel;
using Talrotro.OfficeTools.VersionManager;
using WizardControls;

namespace Talrotro.Examples.ToolHost
{
    public static class Program
    {
        private sealed class Client : IClient
        {
            public void AsyncInvokeAction(IAsyncInvokeReturn callback, string[] parameters)
            {
                callback.AsyncInvokeActionReturned(parameters);
            }
        }

        /// <summary>Hands on the range typed in a box while the range picker listens.</summary>
        private sealed class TypedSelection : IRangePickerSelector
        {
            private RangeSelectedHandler _rangeSelected;

            public TypedSelection(TextBox selection)
            {
                selection.TextChanged += delegate
                {
                    if (_rangeSelected != null)
                        _rangeSelected(selection.Text);
                };
            }

            public void StartSelector(RangeSelectedHandler rangeSelected)
            {
                _rangeSelected = rangeSelected;
            }

            public void StopSelector()
            {
                _rangeSelected = null;
            }

            public void StartImportRange(string range, RangeImportedHandler rangeImported)
            {
                rangeImported(range);
            }
        }

        private static int RunVersionCheck()
        {
            Form spreadsheetWindow = new Form { Text = "Spreadsheet" };
            BrivelorVersionCheck versionCheck = new BrivelorVersionCheck(spreadsheetWindow, RegistrySettings.CheckForUpdates, RegistrySettings.CheckForUpdateTime,
                new BrivelorVersionRetriever(RegistrySettings.CurrentVersion, RegistrySettings.WaitingVersion),
                new BrivelorVersionRetriever(RegistrySettings.CurrentPathName, RegistrySettings.WaitingPathName));
            MenuStrip menu = new MenuStrip();
            spreadsheetWindow.Controls.Add(menu);
            spreadsheetWindow.Shown += delegate
            {
                if (versionCheck.DisplayAsMenu)
                    menu.Items.Add(versionCheck.TriggerText, null, versionCheck.Trigger);
                versionCheck.Start();
            };
            Application.Run(spreadsheetWindow);
            versionCheck.Stop();
            return 0;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == typeof(BrivelorVersionCheck).FullName)
                return RunVersionCheck();
            Type type = args.Length == 0 ? null : typeof(ToolBase).Assembly.GetType(args[0], true);
            if (type != null && !typeof(ITool).IsAssignableFrom(type) && typeof(Control).IsAssignableFrom(type))
            {
                Form wizard = new Form { Text = type.Name };
                Control control = (Control)Activator.CreateInstance(type);
                RangePicker picker = control as RangePicker;
                if (picker != null)
                {
                    // The wizard's part: the picker in its group box, the window it collapses
                    // into, and a box below standing for the spreadsheet's selection.
                    GroupBox box = new GroupBox { Text = "Range", Location = new System.Drawing.Point(10, 10), Size = new System.Drawing.Size(200, 50) };
                    TextBox selection = new TextBox { Text = "Sheet1!A1:B5", Location = new System.Drawing.Point(10, 80), Width = 200 };
                    picker.Location = new System.Drawing.Point(10, 20);
                    box.Controls.Add(picker);
                    wizard.Controls.Add(selection);
                    picker.Init(new TypedSelection(selection), wizard, box, null);
                    control = box;
                }
                wizard.Controls.Add(control);
                Application.Run(wizard);
                return 0;
            }
            if (args.Length < 2)
            {
                Console.Error.WriteLine("ToolHost <tool class> <tool id> [parameters...] | ToolHost <version check or wizard control class>");
                return 2;
            }
            ITool tool = (ITool)Activator.CreateInstance(type);
            tool.OnDeactivateAction += parameters => Application.ExitThread();
            Form spreadsheetWindow = new Form { Text = "Spreadsheet", ShowInTaskbar = false };
            spreadsheetWindow.Show();
            tool.InitializeAction(new Client(), spreadsheetWindow.Handle, args[1]);
            tool.ActivateAction(args.Skip(2).ToArray());
            if (tool.IsModal)
            {
                try
                {
                    tool.ActivateModal();
                }
                catch (InvalidOperationException ex)
                {
                    // After the dialog, a tool may reach for the spreadsheet itself, which isn't here.
                    Console.Error.WriteLine(ex.Message);
                }
            }
            else
                Application.Run();
            return 0;
        }
    }
}
