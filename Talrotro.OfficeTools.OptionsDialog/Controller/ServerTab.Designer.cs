namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
  partial class ServerTab : global::System.Windows.Forms.UserControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private global::System.ComponentModel.IContainer components = null;
    private global::System.Windows.Forms.TextBox _consumerPrimaryIPTextBox;
    private global::System.Windows.Forms.Label label1;
    private global::Talrotro.OfficeTools.Controls.SectionPanel sectionPanel1;
    private global::System.Windows.Forms.Label label3;
    private global::System.Windows.Forms.TextBox _consumerPrimaryPortTextBox;
    private global::System.Windows.Forms.Label label2;
    private global::System.Windows.Forms.Label label4;
    private global::System.Windows.Forms.TextBox _consumerSecondaryPortTextBox;
    private global::System.Windows.Forms.Label label5;
    private global::System.Windows.Forms.Label label6;
    private global::System.Windows.Forms.TextBox _consumerSecondaryIPTextBox;
    private global::Talrotro.OfficeTools.Controls.SectionPanel sectionPanel2;
    private global::System.Windows.Forms.RadioButton _activeDirRadioButton;
    private global::System.Windows.Forms.RadioButton _windowsLoginRadioButton;
    private global::System.Windows.Forms.Label _activeDirLabel;
    private global::System.Windows.Forms.TextBox _activeDirTextBox;
    private global::System.Windows.Forms.Label label7;
    private global::System.Windows.Forms.CheckBox _publisherCheckBox;
    private global::System.Windows.Forms.Label label8;
    private global::System.Windows.Forms.Panel _publisherPanel;
    private global::System.Windows.Forms.Label label12;
    private global::System.Windows.Forms.TextBox _publisherPrimaryIPTextBox;
    private global::System.Windows.Forms.TextBox _publisherPrimaryPortTextBox;
    private global::System.Windows.Forms.Label label9;
    private global::System.Windows.Forms.Label label14;
    private global::System.Windows.Forms.Label label10;
    private global::System.Windows.Forms.Label label13;
    private global::System.Windows.Forms.TextBox _publisherSecondaryPortTextBox;
    private global::System.Windows.Forms.TextBox _publisherSecondaryIPTextBox;
    private global::System.Windows.Forms.Label label11;
    private global::System.Windows.Forms.Label label15;
    private global::System.Windows.Forms.Button btnReset;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label15 = new global::System.Windows.Forms.Label();
      this.btnReset = new global::System.Windows.Forms.Button();
      this.sectionPanel2 = new global::Talrotro.OfficeTools.Controls.SectionPanel();
      this._windowsLoginRadioButton = new global::System.Windows.Forms.RadioButton();
      this._activeDirTextBox = new global::System.Windows.Forms.TextBox();
      this._activeDirRadioButton = new global::System.Windows.Forms.RadioButton();
      this._activeDirLabel = new global::System.Windows.Forms.Label();
      this.sectionPanel1 = new global::Talrotro.OfficeTools.Controls.SectionPanel();
      this.label8 = new global::System.Windows.Forms.Label();
      this._publisherCheckBox = new global::System.Windows.Forms.CheckBox();
      this._publisherPanel = new global::System.Windows.Forms.Panel();
      this.label12 = new global::System.Windows.Forms.Label();
      this._publisherPrimaryIPTextBox = new global::System.Windows.Forms.TextBox();
      this._publisherPrimaryPortTextBox = new global::System.Windows.Forms.TextBox();
      this.label9 = new global::System.Windows.Forms.Label();
      this.label14 = new global::System.Windows.Forms.Label();
      this.label10 = new global::System.Windows.Forms.Label();
      this.label13 = new global::System.Windows.Forms.Label();
      this._publisherSecondaryPortTextBox = new global::System.Windows.Forms.TextBox();
      this._publisherSecondaryIPTextBox = new global::System.Windows.Forms.TextBox();
      this.label11 = new global::System.Windows.Forms.Label();
      this.label7 = new global::System.Windows.Forms.Label();
      this.label1 = new global::System.Windows.Forms.Label();
      this._consumerPrimaryIPTextBox = new global::System.Windows.Forms.TextBox();
      this.label4 = new global::System.Windows.Forms.Label();
      this.label5 = new global::System.Windows.Forms.Label();
      this._consumerSecondaryPortTextBox = new global::System.Windows.Forms.TextBox();
      this.label3 = new global::System.Windows.Forms.Label();
      this._consumerSecondaryIPTextBox = new global::System.Windows.Forms.TextBox();
      this.label2 = new global::System.Windows.Forms.Label();
      this._consumerPrimaryPortTextBox = new global::System.Windows.Forms.TextBox();
      this.label6 = new global::System.Windows.Forms.Label();
      this.sectionPanel2.SuspendLayout();
      this.sectionPanel1.SuspendLayout();
      this._publisherPanel.SuspendLayout();
      this.SuspendLayout();
      //
      // label15
      //
      this.label15.AutoSize = true;
      this.label15.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte) (0)));
      this.label15.ImeMode = global::System.Windows.Forms.ImeMode.NoControl;
      this.label15.Location = new global::System.Drawing.Point(3, 396);
      this.label15.Name = "label15";
      this.label15.Size = new global::System.Drawing.Size(343, 13);
      this.label15.TabIndex = 4;
      this.label15.Text = "(You need to restart Excel for any changes to take effect.) ";
      //
      // btnReset
      //
      this.btnReset.Location = new global::System.Drawing.Point(329, 5);
      this.btnReset.Name = "btnReset";
      this.btnReset.Size = new global::System.Drawing.Size(75, 23);
      this.btnReset.TabIndex = 5;
      this.btnReset.Text = "Reset";
      this.btnReset.UseVisualStyleBackColor = true;
      this.btnReset.Click += new global::System.EventHandler(this.btnReset_Click);
      //
      // sectionPanel2
      //
      this.sectionPanel2.Controls.Add(this._windowsLoginRadioButton);
      this.sectionPanel2.Controls.Add(this._activeDirTextBox);
      this.sectionPanel2.Controls.Add(this._activeDirRadioButton);
      this.sectionPanel2.Controls.Add(this._activeDirLabel);
      this.sectionPanel2.Location = new global::System.Drawing.Point(3, 291);
      this.sectionPanel2.Name = "sectionPanel2";
      this.sectionPanel2.Section = "Authentication";
      this.sectionPanel2.Size = new global::System.Drawing.Size(409, 98);
      this.sectionPanel2.TabIndex = 3;
      //
      // _windowsLoginRadioButton
      //
      this._windowsLoginRadioButton.AutoSize = true;
      this._windowsLoginRadioButton.Checked = true;
      this._windowsLoginRadioButton.Location = new global::System.Drawing.Point(34, 26);
      this._windowsLoginRadioButton.Name = "_windowsLoginRadioButton";
      this._windowsLoginRadioButton.Size = new global::System.Drawing.Size(98, 17);
      this._windowsLoginRadioButton.TabIndex = 1;
      this._windowsLoginRadioButton.TabStop = true;
      this._windowsLoginRadioButton.Text = "Windows Login";
      this._windowsLoginRadioButton.UseVisualStyleBackColor = true;
      //
      // _activeDirTextBox
      //
      this._activeDirTextBox.Enabled = false;
      this._activeDirTextBox.Location = new global::System.Drawing.Point(88, 72);
      this._activeDirTextBox.Name = "_activeDirTextBox";
      this._activeDirTextBox.Size = new global::System.Drawing.Size(135, 20);
      this._activeDirTextBox.TabIndex = 7;
      //
      // _activeDirRadioButton
      //
      this._activeDirRadioButton.AutoSize = true;
      this._activeDirRadioButton.Location = new global::System.Drawing.Point(34, 49);
      this._activeDirRadioButton.Name = "_activeDirRadioButton";
      this._activeDirRadioButton.Size = new global::System.Drawing.Size(100, 17);
      this._activeDirRadioButton.TabIndex = 2;
      this._activeDirRadioButton.Text = "Active Directory";
      this._activeDirRadioButton.UseVisualStyleBackColor = true;
      this._activeDirRadioButton.CheckedChanged += new global::System.EventHandler(this.Authentication_CheckedChanged);
      //
      // _activeDirLabel
      //
      this._activeDirLabel.AutoSize = true;
      this._activeDirLabel.Enabled = false;
      this._activeDirLabel.Location = new global::System.Drawing.Point(52, 75);
      this._activeDirLabel.Name = "_activeDirLabel";
      this._activeDirLabel.Size = new global::System.Drawing.Size(34, 13);
      this._activeDirLabel.TabIndex = 9;
      this._activeDirLabel.Text = "Entry:";
      //
      // sectionPanel1
      //
      this.sectionPanel1.Controls.Add(this.label8);
      this.sectionPanel1.Controls.Add(this._publisherCheckBox);
      this.sectionPanel1.Controls.Add(this._publisherPanel);
      this.sectionPanel1.Controls.Add(this.label7);
      this.sectionPanel1.Controls.Add(this.label1);
      this.sectionPanel1.Controls.Add(this._consumerPrimaryIPTextBox);
      this.sectionPanel1.Controls.Add(this.label4);
      this.sectionPanel1.Controls.Add(this.label5);
      this.sectionPanel1.Controls.Add(this._consumerSecondaryPortTextBox);
      this.sectionPanel1.Controls.Add(this.label3);
      this.sectionPanel1.Controls.Add(this._consumerSecondaryIPTextBox);
      this.sectionPanel1.Controls.Add(this.label2);
      this.sectionPanel1.Controls.Add(this._consumerPrimaryPortTextBox);
      this.sectionPanel1.Controls.Add(this.label6);
      this.sectionPanel1.Location = new global::System.Drawing.Point(3, 25);
      this.sectionPanel1.Name = "sectionPanel1";
      this.sectionPanel1.Section = "IP Configuration";
      this.sectionPanel1.Size = new global::System.Drawing.Size(409, 265);
      this.sectionPanel1.TabIndex = 2;
      //
      // label8
      //
      this.label8.AutoSize = true;
      this.label8.Location = new global::System.Drawing.Point(31, 129);
      this.label8.Name = "label8";
      this.label8.Size = new global::System.Drawing.Size(207, 13);
      this.label8.TabIndex = 25;
      this.label8.Text = "Publishing/Non-Talrotro Provided Data:";
      //
      // _publisherCheckBox
      //
      this._publisherCheckBox.AutoSize = true;
      this._publisherCheckBox.Location = new global::System.Drawing.Point(57, 150);
      this._publisherCheckBox.Name = "_publisherCheckBox";
      this._publisherCheckBox.Size = new global::System.Drawing.Size(163, 17);
      this._publisherCheckBox.TabIndex = 27;
      this._publisherCheckBox.Text = "Use Talrotro Configuration";
      this._publisherCheckBox.UseVisualStyleBackColor = true;
      this._publisherCheckBox.CheckedChanged += new global::System.EventHandler(this._publisherCheckBox_CheckedChanged);
      //
      // _publisherPanel
      //
      this._publisherPanel.Controls.Add(this.label12);
      this._publisherPanel.Controls.Add(this._publisherPrimaryIPTextBox);
      this._publisherPanel.Controls.Add(this._publisherPrimaryPortTextBox);
      this._publisherPanel.Controls.Add(this.label9);
      this._publisherPanel.Controls.Add(this.label14);
      this._publisherPanel.Controls.Add(this.label10);
      this._publisherPanel.Controls.Add(this.label13);
      this._publisherPanel.Controls.Add(this._publisherSecondaryPortTextBox);
      this._publisherPanel.Controls.Add(this._publisherSecondaryIPTextBox);
      this._publisherPanel.Controls.Add(this.label11);
      this._publisherPanel.Location = new global::System.Drawing.Point(57, 169);
      this._publisherPanel.Name = "_publisherPanel";
      this._publisherPanel.Size = new global::System.Drawing.Size(321, 93);
      this._publisherPanel.TabIndex = 26;
      //
      // label12
      //
      this.label12.AutoSize = true;
      this.label12.Location = new global::System.Drawing.Point(0, 7);
      this.label12.Name = "label12";
      this.label12.Size = new global::System.Drawing.Size(78, 13);
      this.label12.TabIndex = 13;
      this.label12.Text = "Primary Server:";
      //
      // _publisherPrimaryIPTextBox
      //
      this._publisherPrimaryIPTextBox.Location = new global::System.Drawing.Point(57, 25);
      this._publisherPrimaryIPTextBox.Name = "_publisherPrimaryIPTextBox";
      this._publisherPrimaryIPTextBox.Size = new global::System.Drawing.Size(135, 20);
      this._publisherPrimaryIPTextBox.TabIndex = 12;
      //
      // _publisherPrimaryPortTextBox
      //
      this._publisherPrimaryPortTextBox.Location = new global::System.Drawing.Point(243, 25);
      this._publisherPrimaryPortTextBox.Name = "_publisherPrimaryPortTextBox";
      this._publisherPrimaryPortTextBox.Size = new global::System.Drawing.Size(44, 20);
      this._publisherPrimaryPortTextBox.TabIndex = 15;
      //
      // label9
      //
      this.label9.AutoSize = true;
      this.label9.Location = new global::System.Drawing.Point(21, 71);
      this.label9.Name = "label9";
      this.label9.Size = new global::System.Drawing.Size(20, 13);
      this.label9.TabIndex = 19;
      this.label9.Text = "IP:";
      //
      // label14
      //
      this.label14.AutoSize = true;
      this.label14.Location = new global::System.Drawing.Point(21, 28);
      this.label14.Name = "label14";
      this.label14.Size = new global::System.Drawing.Size(20, 13);
      this.label14.TabIndex = 14;
      this.label14.Text = "IP:";
      //
      // label10
      //
      this.label10.AutoSize = true;
      this.label10.Location = new global::System.Drawing.Point(0, 50);
      this.label10.Name = "label10";
      this.label10.Size = new global::System.Drawing.Size(95, 13);
      this.label10.TabIndex = 18;
      this.label10.Text = "Secondary Server:";
      //
      // label13
      //
      this.label13.AutoSize = true;
      this.label13.Location = new global::System.Drawing.Point(207, 28);
      this.label13.Name = "label13";
      this.label13.Size = new global::System.Drawing.Size(29, 13);
      this.label13.TabIndex = 16;
      this.label13.Text = "Port:";
      //
      // _publisherSecondaryPortTextBox
      //
      this._publisherSecondaryPortTextBox.Location = new global::System.Drawing.Point(243, 68);
      this._publisherSecondaryPortTextBox.Name = "_publisherSecondaryPortTextBox";
      this._publisherSecondaryPortTextBox.Size = new global::System.Drawing.Size(44, 20);
      this._publisherSecondaryPortTextBox.TabIndex = 20;
      //
      // _publisherSecondaryIPTextBox
      //
      this._publisherSecondaryIPTextBox.Location = new global::System.Drawing.Point(57, 68);
      this._publisherSecondaryIPTextBox.Name = "_publisherSecondaryIPTextBox";
      this._publisherSecondaryIPTextBox.Size = new global::System.Drawing.Size(135, 20);
      this._publisherSecondaryIPTextBox.TabIndex = 17;
      //
      // label11
      //
      this.label11.AutoSize = true;
      this.label11.Location = new global::System.Drawing.Point(207, 71);
      this.label11.Name = "label11";
      this.label11.Size = new global::System.Drawing.Size(29, 13);
      this.label11.TabIndex = 21;
      this.label11.Text = "Port:";
      //
      // label7
      //
      this.label7.AutoSize = true;
      this.label7.Location = new global::System.Drawing.Point(31, 18);
      this.label7.Name = "label7";
      this.label7.Size = new global::System.Drawing.Size(131, 13);
      this.label7.TabIndex = 12;
      this.label7.Text = "Talrotro Provided Data:";
      //
      // label1
      //
      this.label1.AutoSize = true;
      this.label1.Location = new global::System.Drawing.Point(54, 40);
      this.label1.Name = "label1";
      this.label1.Size = new global::System.Drawing.Size(78, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Primary Server:";
      //
      // _consumerPrimaryIPTextBox
      //
      this._consumerPrimaryIPTextBox.Location = new global::System.Drawing.Point(111, 57);
      this._consumerPrimaryIPTextBox.Name = "_consumerPrimaryIPTextBox";
      this._consumerPrimaryIPTextBox.Size = new global::System.Drawing.Size(135, 20);
      this._consumerPrimaryIPTextBox.TabIndex = 0;
      //
      // label4
      //
      this.label4.AutoSize = true;
      this.label4.Location = new global::System.Drawing.Point(264, 98);
      this.label4.Name = "label4";
      this.label4.Size = new global::System.Drawing.Size(29, 13);
      this.label4.TabIndex = 10;
      this.label4.Text = "Port:";
      //
      // label5
      //
      this.label5.AutoSize = true;
      this.label5.Location = new global::System.Drawing.Point(75, 98);
      this.label5.Name = "label5";
      this.label5.Size = new global::System.Drawing.Size(20, 13);
      this.label5.TabIndex = 8;
      this.label5.Text = "IP:";
      //
      // _consumerSecondaryPortTextBox
      //
      this._consumerSecondaryPortTextBox.Location = new global::System.Drawing.Point(300, 95);
      this._consumerSecondaryPortTextBox.Name = "_consumerSecondaryPortTextBox";
      this._consumerSecondaryPortTextBox.Size = new global::System.Drawing.Size(49, 20);
      this._consumerSecondaryPortTextBox.TabIndex = 9;
      //
      // label3
      //
      this.label3.AutoSize = true;
      this.label3.Location = new global::System.Drawing.Point(264, 60);
      this.label3.Name = "label3";
      this.label3.Size = new global::System.Drawing.Size(29, 13);
      this.label3.TabIndex = 5;
      this.label3.Text = "Port:";
      //
      // _consumerSecondaryIPTextBox
      //
      this._consumerSecondaryIPTextBox.Location = new global::System.Drawing.Point(111, 95);
      this._consumerSecondaryIPTextBox.Name = "_consumerSecondaryIPTextBox";
      this._consumerSecondaryIPTextBox.Size = new global::System.Drawing.Size(135, 20);
      this._consumerSecondaryIPTextBox.TabIndex = 6;
      //
      // label2
      //
      this.label2.AutoSize = true;
      this.label2.Location = new global::System.Drawing.Point(75, 60);
      this.label2.Name = "label2";
      this.label2.Size = new global::System.Drawing.Size(20, 13);
      this.label2.TabIndex = 3;
      this.label2.Text = "IP:";
      //
      // _consumerPrimaryPortTextBox
      //
      this._consumerPrimaryPortTextBox.Location = new global::System.Drawing.Point(300, 57);
      this._consumerPrimaryPortTextBox.Name = "_consumerPrimaryPortTextBox";
      this._consumerPrimaryPortTextBox.Size = new global::System.Drawing.Size(49, 20);
      this._consumerPrimaryPortTextBox.TabIndex = 4;
      //
      // label6
      //
      this.label6.AutoSize = true;
      this.label6.Location = new global::System.Drawing.Point(54, 79);
      this.label6.Name = "label6";
      this.label6.Size = new global::System.Drawing.Size(95, 13);
      this.label6.TabIndex = 7;
      this.label6.Text = "Secondary Server:";
      //
      // ServerTab
      //
      this.Controls.Add(this.btnReset);
      this.Controls.Add(this.label15);
      this.Controls.Add(this.sectionPanel2);
      this.Controls.Add(this.sectionPanel1);
      this.Name = "ServerTab";
      this.Size = new global::System.Drawing.Size(415, 436);
      this.sectionPanel2.ResumeLayout(false);
      this.sectionPanel2.PerformLayout();
      this.sectionPanel1.ResumeLayout(false);
      this.sectionPanel1.PerformLayout();
      this._publisherPanel.ResumeLayout(false);
      this._publisherPanel.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
