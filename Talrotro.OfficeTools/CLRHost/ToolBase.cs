using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using Excel = Microsoft.Office.Interop.Excel; //Or it thinks we mean System
using Talrotro.Util;
using NLog;

namespace Talrotro.OfficeTools.CLRHost
{
    /// <summary>
    /// Summary description for ToolBase.
    /// </summary>
    public class ToolBase : System.Windows.Forms.Form, ITool
    {
        #region Win32 API
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwndOwner, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hwndOwner);
        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hwndOwner, int msg, IntPtr wparam, IntPtr lparam);
        #endregion

        #region Member Variables and Constructors
        private const int WM_ACTIVATE = 0x0006;
        private const int WA_ACTIVE = 1;
        
        //Tool identification and owning container/callback interface
        private string _toolID;
        protected IClient _client;

        //Instance data for the tool that sub-classes of ToolBase should not directly access
        protected IntPtr _hwndOwner;
        protected string[] _parameters;
        protected IAsyncInvokeReturn _clientsAsyncInvokeCallbackInterface;
        
        //Implementation sub-classes should set these variables
        protected bool IsModalTool;
        
        protected Talrotro.Util.WindowHandleAdapter ownerAdapter;

        //Must have this call to make the Designer in VS 2208 work
        private System.ComponentModel.Container components = null;
        private bool _isInitialized = false;

        protected ToolBase()
        {
            InitializeComponent();
        }

        protected ToolBase(IClient client, IntPtr hwndOwner, string toolID)
        {
            InitializeComponent();
            InternalInitialize(client, hwndOwner, toolID); 
        }
        #endregion

        #region Deactivate Action Event
        private DeactivateActionHandler _deactivateAction;
        public virtual event DeactivateActionHandler OnDeactivateAction
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _deactivateAction += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _deactivateAction -= value;
            }
        }
        #endregion

        #region Properties
        public string ToolID
        {
            get
            {
                return _toolID;
            }
        }

        public bool IsModal
        {
            get
            {
                return IsModalTool;
            }
        }

        #endregion
                
        #region Initialize Action Instantiation
        protected virtual void InternalInitialize(IClient client, IntPtr hwndOwner, string toolID)
        {
            //Register Load/Closed handlers 
            this.Load += new System.EventHandler(this.Tool_Load);
            this.Closed += new System.EventHandler(this.Tool_Closed);

            //Instance data
            _client = client; //The container
            _hwndOwner = hwndOwner;
            _toolID = toolID; //The class identification used by the container
            _isInitialized = true;

            //No async data
            _clientsAsyncInvokeCallbackInterface = null;

            //Owner window wrapper used when showing the form
            ownerAdapter = new WindowHandleAdapter(_hwndOwner);

            //A convenient method of setting initial window location
            this.Location = WindowLocation.SetWindowLocation(hwndOwner, this.Width, this.Height);
        }

        public void InitializeAction(IClient client, IntPtr hwndOwner, string toolID)
        {
            if (!_isInitialized)
            {
                InternalInitialize(client, hwndOwner, toolID);
            }
        }
        #endregion

        #region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(320, 214);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ToolBase";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "ToolBase";
			this.ResumeLayout(false);
		}

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>   
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
				if (components != null) 
				{
					components.Dispose();
				}
            }
            base.Dispose(disposing);
        }
        #endregion
  
        #region ITool Utility Members that Sub Classes Should Overload
        public virtual void ActivateAction(string[] parameters)
        {
            _parameters = parameters;
            LOGGER.Trace("Toolbase:{0}", "Activation - preshow");

            if (!this.IsModal)
            {
                LOGGER.Trace("Toolbase:{0}", "Activation - modeless show");
                this.Show(ownerAdapter);
            }
            LOGGER.Trace("Toolbase:{0}", "Activation - postshow");
        }

        public virtual void ActivateModal()
        {
            LOGGER.Trace("Toolbase:{0}", "Activation - modal show");

            // Never return until form closes
            this.ShowDialog(ownerAdapter);

            SetForegroundWindow(_hwndOwner);
            //The OPTIONS form needs an extra nudge as well as some return code machinery to make the menus stick
            if (_toolID.ToUpper().Contains("OPTIONS"))
            {
                string excelPath = _parameters[0];
                RunningTableUtil.RentExcelInstance(excelPath, app => ExcelUtilVba.RefreshMenu(app)); 
            }
            PostMessage(_hwndOwner, ToolBase.WM_ACTIVATE, new System.IntPtr(WA_ACTIVE), System.IntPtr.Zero);
        }

        public virtual void DeactivateAction()
        {
            this.Close();
        }

        public virtual void AsyncInvokeAction(IAsyncInvokeReturn callback, string[] parameters)
        {
            _clientsAsyncInvokeCallbackInterface = callback;
        }
        #endregion

        #region Event Handlers
        private void Tool_Load(object sender, System.EventArgs e)
        {
            SetWindowLong(this.Handle, -8/*GWL_HWNDPARENT*/, _hwndOwner);
            WindowLocation.SetWindowZOrder(this.Handle, _hwndOwner);
        }

        private void Tool_Closed(object sender, System.EventArgs e)
        {
            SetWindowLong(this.Handle, -8/*GWL_HWNDPARENT*/, System.IntPtr.Zero);

            if (_deactivateAction != null) _deactivateAction(_parameters);
        }
#endregion

        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();
    }

    #region ITool and Event related declarations
public delegate void DeactivateActionHandler(string[] parameters);

public interface IAsyncInvokeReturn
{
	void AsyncInvokeActionReturned(string[] parameters);
}

public interface IClient
{
	void AsyncInvokeAction(IAsyncInvokeReturn callback, string[] parameters);
}

public interface ITool
{

	//Class registers for OnDeactivateAction notification prior to InitializeAction
	event DeactivateActionHandler OnDeactivateAction;

	//After isntantiation, initialize the tool instance; done at class factory as opposed to ctor
	void InitializeAction(IClient client, System.IntPtr hwndOwner, string toolID);

	//Start the tool - either a modal dialog or starts a modeless dialog
	void ActivateAction(string[] parameters);
	void ActivateModal();

	//Stops and release all the resources of the tool and closes and destroys any windows
	void DeactivateAction();

	//Reserved, generally unused, asybchronous invoke; tool may redirect to form if it has one and
	//an event is required
	void AsyncInvokeAction(IAsyncInvokeReturn callback, string[] parameters);

	//Returns ToolID of this Itool implementation class.
	string ToolID
	{
		get;
	}

	//Returns true if this tool is a modal tool; the dialog stays up until the user dismisses it
	bool IsModal
	{
		get;
	}

}
    #endregion
}
