/*
 * Binds a ServerTabModel's consumer and publisher server addresses and ports, and its
 * authentication choice, to this tab's controls. SetModel keeps the model and fills the controls,
 * and GetModel writes the control values back into that same model, so SetModel must be called
 * first. The event handlers keep the Active Directory entry enabled only while its radio button is
 * selected. They also copy the consumer servers into the publisher fields when the checkbox is
 * ticked, and load the RegistrySettings defaults when Reset is clicked.
 */
namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;

  using Talrotro.OfficeTools.DataModel;

  public partial class ServerTab : UserControl
  {
    public ServerTab()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

#region Methods

    /// <summary>
    /// Ports are shown as text through ToString. Checking one radio button unchecks the other and
    /// raises Authentication_CheckedChanged, which enables or disables the entry box to match the
    /// loaded choice.
    /// </summary>
    public void SetModel(ServerTabModel model)
    {
      _model = model;
      _consumerPrimaryIPTextBox.Text = _model.ConsumerPrimaryServerIP;
      _consumerPrimaryPortTextBox.Text = _model.ConsumerPrimaryServerPort.ToString();
      _consumerSecondaryIPTextBox.Text = _model.ConsumerSecondaryServerIP;
      _consumerSecondaryPortTextBox.Text = _model.ConsumerSecondaryServerPort.ToString();
      _publisherPrimaryIPTextBox.Text = _model.PublisherPrimaryServerIP;
      _publisherPrimaryPortTextBox.Text = _model.PublisherPrimaryServerPort.ToString();
      _publisherSecondaryIPTextBox.Text = _model.PublisherSecondaryServerIP;
      _publisherSecondaryPortTextBox.Text = _model.PublisherSecondaryServerPort.ToString();
      if (_model.ActiveDirAuthentication)
        _activeDirRadioButton.Checked = true;
      else
        _windowsLoginRadioButton.Checked = true;
      _activeDirTextBox.Text = _model.ActiveDirEntry;
    }

    /// <summary>
    /// Updates the model object given to SetModel in place, and _model is null before that call.
    /// Convert.ToInt32 throws FormatException on empty or non-numeric port text such as "80a", and
    /// any fields written before the failing line keep their new values.
    /// </summary>
    public void GetModel()
    {
      _model.ConsumerPrimaryServerIP = _consumerPrimaryIPTextBox.Text;
      _model.ConsumerPrimaryServerPort = Convert.ToInt32(_consumerPrimaryPortTextBox.Text);
      _model.ConsumerSecondaryServerIP = _consumerSecondaryIPTextBox.Text;
      _model.ConsumerSecondaryServerPort = Convert.ToInt32(_consumerSecondaryPortTextBox.Text);
      _model.PublisherPrimaryServerIP = _publisherPrimaryIPTextBox.Text;
      _model.PublisherPrimaryServerPort = Convert.ToInt32(_publisherPrimaryPortTextBox.Text);
      _model.PublisherSecondaryServerIP = _publisherSecondaryIPTextBox.Text;
      _model.PublisherSecondaryServerPort = Convert.ToInt32(_publisherSecondaryPortTextBox.Text);
      _model.ActiveDirAuthentication = _activeDirRadioButton.Checked;
      _model.ActiveDirEntry = _activeDirTextBox.Text;
    }

#endregion

    private ServerTabModel _model;

    #region Event handlers

    private void Authentication_CheckedChanged(
      object sender,
      EventArgs e)
    {
      // Only the Active Directory button is wired to this handler. It still runs when that button
      // becomes unchecked because Windows Login was chosen.
      bool _checked = _activeDirRadioButton.Checked;
      _activeDirLabel.Enabled = _checked;
      _activeDirTextBox.Enabled = _checked;
    }

    private void _publisherCheckBox_CheckedChanged(
      object sender,
      EventArgs e)
    {
      bool _checked = _publisherCheckBox.Checked;

      // The copy happens once, at the moment of ticking. Later edits to the consumer boxes are not
      // mirrored, and unticking keeps the copied values.
      if (_checked)
      {
        _publisherPrimaryIPTextBox.Text = _consumerPrimaryIPTextBox.Text;
        _publisherPrimaryPortTextBox.Text = _consumerPrimaryPortTextBox.Text;
        _publisherSecondaryIPTextBox.Text = _consumerSecondaryIPTextBox.Text;
        _publisherSecondaryPortTextBox.Text = _consumerSecondaryPortTextBox.Text;
      }

      // Disabling the panel also disables every publisher box and label inside it.
      _publisherPanel.Enabled = !_checked;
    }

    /// <summary>
    /// Changes only the controls, so the model keeps its old values until GetModel runs. The
    /// publisher checkbox state is left as it was.
    /// </summary>
    private void btnReset_Click(object sender, EventArgs e)
    {
      _consumerPrimaryIPTextBox.Text = RegistrySettings.ConsumerPrimaryServerIP.DefaultValue;
      _consumerPrimaryPortTextBox.Text = RegistrySettings.ConsumerPrimaryServerPort.DefaultValue.ToString();
      _consumerSecondaryIPTextBox.Text = RegistrySettings.ConsumerSecondaryServerIP.DefaultValue;
      _consumerSecondaryPortTextBox.Text = RegistrySettings.ConsumerSecondaryServerPort.DefaultValue.ToString();
      _publisherPrimaryIPTextBox.Text = RegistrySettings.PublisherPrimaryServerIP.DefaultValue;
      _publisherPrimaryPortTextBox.Text = RegistrySettings.PublisherPrimaryServerPort.DefaultValue.ToString();
      _publisherSecondaryIPTextBox.Text = RegistrySettings.PublisherSecondaryServerIP.DefaultValue;
      _publisherSecondaryPortTextBox.Text = RegistrySettings.PublisherSecondaryServerPort.DefaultValue.ToString();
      if (RegistrySettings.ActiveDirAuthentication.DefaultValue)
        _activeDirRadioButton.Checked = true;
      else
        _windowsLoginRadioButton.Checked = true;
      _activeDirTextBox.Text = RegistrySettings.ActiveDirEntry.DefaultValue;
    }

#endregion
  }
}
