/*
 * A modal Windows Forms dialog with three tabs for general, function-update and server settings.
 * The constructor builds one model per tab from the current RegistrySettings values. Load hands
 * those same model instances to the tab controls, and OK saves all three before closing the form.
 * The help file path is worked out once from the folder of the declaring module and paired with
 * the form's designer keyword. The function tab's update-frequency field reports focus changes,
 * which switch the form's AcceptButton off and back on.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using NLog;
using NLog.Config;

using Talrotro.Util;
using Talrotro.OfficeTools.CLRHost;
using Talrotro.OfficeTools.OptionsDialog.MarketData.Controller;
using Talrotro.OfficeTools.DataModel;

namespace Talrotro.OfficeTools.OptionsDialog.MarketData
{
  /// <summary>
  /// Modal options dialog that loads its three tab models from the registry and writes them back
  /// only when OK is clicked.
  /// </summary>
  public class OptionsTool : ToolBase, IAsyncInvokeReturn
  {
    #region members

    /// <summary>
    /// OK is both the AcceptButton set by the designer and the button restored when the
    /// update-frequency field loses focus.
    /// </summary>
    private Button _okButton;
    private Button _cancelButton;

    private System.Windows.Forms.HelpProvider _helpProvider;
    /// <summary>
    /// Tab page hosting _serverTab, which edits the consumer, publisher and directory settings.
    /// </summary>
    private TabPage _tabViperSettings;
    private ServerTab _serverTab;
    private TabPage _tabFunctions;
    private FunctionsTab _functionsTab;
    private TabPage _tabGeneral;
    private GeneralTab _generalTab;
    private TabControl _tabControl;

    /// <summary>
    /// These three models are created in the constructor and stay the same instances through Load
    /// and OK, so what the tabs edit is what gets saved.
    /// </summary>
    private GeneralTabModel _generalTabModel;
    private FunctionsTabModel _functionsTabModel;
    private ServerTabModel _serverTabModel;
    private readonly string _helpKeyword;

    private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();


    #endregion

    #region construction/destruction

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public OptionsTool()
    {
      InitializeComponent();
      IsModalTool = true;

      // Values are captured once here, so an open dialog does not pick up later RegistrySettings
      // changes.
      _generalTabModel = new GeneralTabModel(RegistrySettings.Language);
      _functionsTabModel =
          new FunctionsTabModel(RegistrySettings.BdpUpdate,
              RegistrySettings.BpubUpdate,
              RegistrySettings.Refresh,
              RegistrySettings.UpdateFrequency,
              RegistrySettings.BdpReturnDate);
      // Arguments are positional: consumer primary and secondary IPs, then their ports, then the
      // same four for the publisher, then the directory flag and entry. Reordering them would swap
      // settings without any error.
      _serverTabModel =
        new ServerTabModel(RegistrySettings.ConsumerPrimaryServerIP,
                           RegistrySettings.ConsumerSecondaryServerIP,
                           RegistrySettings.ConsumerPrimaryServerPort,
                           RegistrySettings.ConsumerSecondaryServerPort,
                           RegistrySettings.PublisherPrimaryServerIP,
                           RegistrySettings.PublisherSecondaryServerIP,
                           RegistrySettings.PublisherPrimaryServerPort,
                           RegistrySettings.PublisherSecondaryServerPort,
                           RegistrySettings.ActiveDirAuthentication,
                           RegistrySettings.ActiveDirEntry);
      // The help file is looked up beside the module that declares this class, not in the process
      // working directory.
      string path = Path.GetDirectoryName(MethodInfo.GetCurrentMethod().DeclaringType.Module.FullyQualifiedName);
      _helpProvider.HelpNamespace = Path.Combine(path, LocalizationOperations.HelpFileName);
      // The keyword set by the designer is read once here and reused whenever the help button is
      // clicked.
      _helpKeyword = _helpProvider.GetHelpKeyword(this);

      // UpdateFrequency eventing 
      _functionsTab.UpdFrequency.NumMSecsFocusSetEvent += new UpdateFrequency.NumMSecsFocusSetHandler(UpdFrequency_NumMSecsFocusSetEvent);
    }

    #endregion

    #region implementing IAsynInvokeReturn

    /// <summary>
    /// Left empty, so the dialog takes no action when an asynchronous invoke returns.
    /// </summary>
    void IAsyncInvokeReturn.AsyncInvokeActionReturned(string[] parameters)
    {
    }

    #endregion

    #region methods

    /// <summary>
    /// While the update-frequency field has focus, Enter must stay in that field instead of
    /// pressing OK, so AcceptButton is cleared and then restored when focus leaves.
    /// </summary>
    private void UpdFrequency_NumMSecsFocusSetEvent(bool isFocused)
    {
      if (isFocused)
        AcceptButton = null;
      else
        AcceptButton = _okButton;
    }

    #endregion methods

    #region events

    #region ToolBase ovverides

    /// <summary>
    /// Adds nothing beyond the base call.
    /// </summary>
    public override void ActivateModal()
    {
      base.ActivateModal();
    }

    #endregion

    /// <summary>
    /// Models are attached on Load, after InitializeComponent has created the tab controls.
    /// </summary>
    private void OptionsTool_Load(object sender, EventArgs e)
    {
      _generalTab.SetModel(_generalTabModel);
      _functionsTab.SetModel(_functionsTabModel);
      _serverTab.SetModel(_serverTabModel);
    }

    #region buttons

    private void _okButton_Click(object sender, EventArgs e)
    {
      // Saves run in order: general, functions, then server. If one throws, the later models are
      // not saved and DialogResult is not set, so the dialog stays open.
      _generalTabModel.Save();
      _functionsTabModel.Save();
      // The server tab is queried before its model is saved, so anything it gathers from its
      // controls goes into the save.
      _serverTab.GetModel();
      _serverTabModel.Save();
      // Setting DialogResult closes the modal form. Cancel closes through its own DialogResult and
      // saves nothing.
      DialogResult = DialogResult.OK;
    }
    #endregion buttons
    #region help

    private void OptionsTool_HelpButtonClicked(object sender,
      System.ComponentModel.CancelEventArgs e)
    {
      // Uses the form-level keyword captured at construction, so every help click opens the same
      // topic whichever control has focus.
      Help.ShowHelp(this, _helpProvider.HelpNamespace, _helpKeyword);
      // Cancelling stops the form from switching to the help cursor after the help file has been
      // shown.
      e.Cancel = true;
    }

    #endregion help

    #endregion events

    #region Windows Form Designer generated code

    /// <summary>
    /// The components container is disposed only when disposing and when it exists, before the base
    /// Form disposes its controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsDialog.MarketData.OptionsTool));
      this._okButton = new System.Windows.Forms.Button();
      this._cancelButton = new System.Windows.Forms.Button();
      this._helpProvider = new System.Windows.Forms.HelpProvider();
      this._tabControl = new System.Windows.Forms.TabControl();
      this._tabGeneral = new System.Windows.Forms.TabPage();
      this._generalTab = new OptionsDialog.MarketData.Controller.GeneralTab();
      this._tabFunctions = new System.Windows.Forms.TabPage();
      this._functionsTab = new OptionsDialog.MarketData.Controller.FunctionsTab();
      this._tabViperSettings = new System.Windows.Forms.TabPage();
      this._serverTab = new OptionsDialog.MarketData.Controller.ServerTab();
      this._tabControl.SuspendLayout();
      this._tabGeneral.SuspendLayout();
      this._tabFunctions.SuspendLayout();
      this._tabViperSettings.SuspendLayout();
      this.SuspendLayout();
      // 
      // _okButton
      // 
      this._okButton.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this._okButton, "_okButton");
      this._okButton.Name = "_okButton";
      this._okButton.UseVisualStyleBackColor = false;
      this._okButton.Click += new System.EventHandler(this._okButton_Click);
      // 
      // _cancelButton
      // 
      this._cancelButton.BackColor = System.Drawing.Color.Transparent;
      this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      resources.ApplyResources(this._cancelButton, "_cancelButton");
      this._cancelButton.Name = "_cancelButton";
      this._cancelButton.UseVisualStyleBackColor = false;
      // 
      // _tabControl
      // 
      this._tabControl.Controls.Add(this._tabGeneral);
      this._tabControl.Controls.Add(this._tabFunctions);
      this._tabControl.Controls.Add(this._tabViperSettings);
      resources.ApplyResources(this._tabControl, "_tabControl");
      this._tabControl.Name = "_tabControl";
      this._tabControl.SelectedIndex = 0;
      this._helpProvider.SetShowHelp(this._tabControl, ((bool)(resources.GetObject("_tabControl.ShowHelp"))));
      // 
      // _tabGeneral
      // 
      this._tabGeneral.Controls.Add(this._generalTab);
      resources.ApplyResources(this._tabGeneral, "_tabGeneral");
      this._tabGeneral.Name = "_tabGeneral";
      this._helpProvider.SetShowHelp(this._tabGeneral, ((bool)(resources.GetObject("_tabGeneral.ShowHelp"))));
      this._tabGeneral.UseVisualStyleBackColor = true;
      // 
      // _generalTab
      // 
      resources.ApplyResources(this._generalTab, "_generalTab");
      this._generalTab.Name = "_generalTab";
      this._helpProvider.SetShowHelp(this._generalTab, ((bool)(resources.GetObject("_generalTab.ShowHelp"))));
      // 
      // _tabFunctions
      // 
      this._tabFunctions.Controls.Add(this._functionsTab);
      resources.ApplyResources(this._tabFunctions, "_tabFunctions");
      this._tabFunctions.Name = "_tabFunctions";
      this._helpProvider.SetShowHelp(this._tabFunctions, ((bool)(resources.GetObject("_tabFunctions.ShowHelp"))));
      this._tabFunctions.UseVisualStyleBackColor = true;
      // 
      // _functionsTab
      // 
      this._functionsTab.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this._functionsTab, "_functionsTab");
      this._functionsTab.Name = "_functionsTab";
      this._helpProvider.SetShowHelp(this._functionsTab, ((bool)(resources.GetObject("_functionsTab.ShowHelp"))));
      // 
      // _tabViperSettings
      // 
      this._tabViperSettings.Controls.Add(this._serverTab);
      resources.ApplyResources(this._tabViperSettings, "_tabViperSettings");
      this._tabViperSettings.Name = "_tabViperSettings";
      this._helpProvider.SetShowHelp(this._tabViperSettings, ((bool)(resources.GetObject("_tabViperSettings.ShowHelp"))));
      this._tabViperSettings.UseVisualStyleBackColor = true;
      // 
      // _serverTab
      // 
      resources.ApplyResources(this._serverTab, "_serverTab");
      this._serverTab.Name = "_serverTab";
      this._helpProvider.SetShowHelp(this._serverTab, ((bool)(resources.GetObject("_serverTab.ShowHelp"))));
      // 
      // OptionsTool
      // 
      this.AcceptButton = this._okButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._cancelButton;
      this.Controls.Add(this._okButton);
      this.Controls.Add(this._cancelButton);
      this.Controls.Add(this._tabControl);
      this._helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
      this._helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
      this.Name = "OptionsTool";
      this._helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
      this.Load += new System.EventHandler(this.OptionsTool_Load);
      this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.OptionsTool_HelpButtonClicked);
      this._tabControl.ResumeLayout(false);
      this._tabGeneral.ResumeLayout(false);
      this._tabFunctions.ResumeLayout(false);
      this._tabViperSettings.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
  }
}
