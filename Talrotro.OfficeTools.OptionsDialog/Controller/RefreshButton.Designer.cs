namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    partial class RefreshButton
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RefreshButton));
            this._panelBDP = new System.Windows.Forms.Panel();
            this._allRadioButton = new System.Windows.Forms.RadioButton();
            this._bookRadioButton = new System.Windows.Forms.RadioButton();
            this._sheetRadioButton = new System.Windows.Forms.RadioButton();
            this._rangeRadioButton = new System.Windows.Forms.RadioButton();
            this._refreshButtonGroupBox = new Talrotro.OfficeTools.Controls.SectionPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._panelBDP.SuspendLayout();
            this._refreshButtonGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _panelBDP
            // 
            this._panelBDP.Controls.Add(this._allRadioButton);
            this._panelBDP.Controls.Add(this._bookRadioButton);
            this._panelBDP.Controls.Add(this._sheetRadioButton);
            this._panelBDP.Controls.Add(this._rangeRadioButton);
            resources.ApplyResources(this._panelBDP, "_panelBDP");
            this._panelBDP.Name = "_panelBDP";
            // 
            // _allRadioButton
            // 
            resources.ApplyResources(this._allRadioButton, "_allRadioButton");
            this._allRadioButton.Name = "_allRadioButton";
            this._allRadioButton.UseVisualStyleBackColor = true;
            this._allRadioButton.CheckedChanged += new System.EventHandler(this._allRadioButton_CheckedChanged);
            // 
            // _bookRadioButton
            // 
            resources.ApplyResources(this._bookRadioButton, "_bookRadioButton");
            this._bookRadioButton.Name = "_bookRadioButton";
            this._bookRadioButton.UseVisualStyleBackColor = true;
            this._bookRadioButton.CheckedChanged += new System.EventHandler(this._bookRadioButton_CheckedChanged);
            // 
            // _sheetRadioButton
            // 
            resources.ApplyResources(this._sheetRadioButton, "_sheetRadioButton");
            this._sheetRadioButton.Name = "_sheetRadioButton";
            this._sheetRadioButton.UseVisualStyleBackColor = true;
            this._sheetRadioButton.CheckedChanged += new System.EventHandler(this._sheetRadioButton_CheckedChanged);
            // 
            // _rangeRadioButton
            // 
            resources.ApplyResources(this._rangeRadioButton, "_rangeRadioButton");
            this._rangeRadioButton.Checked = true;
            this._rangeRadioButton.Name = "_rangeRadioButton";
            this._rangeRadioButton.TabStop = true;
            this._rangeRadioButton.UseVisualStyleBackColor = true;
            this._rangeRadioButton.CheckedChanged += new System.EventHandler(this._rangeRadioButton_CheckedChanged);
            // 
            // _refreshButtonGroupBox
            // 
            this._refreshButtonGroupBox.Controls.Add(this.label2);
            this._refreshButtonGroupBox.Controls.Add(this.label1);
            this._refreshButtonGroupBox.Controls.Add(this._panelBDP);
            resources.ApplyResources(this._refreshButtonGroupBox, "_refreshButtonGroupBox");
            this._refreshButtonGroupBox.Name = "_refreshButtonGroupBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // RefreshButton
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._refreshButtonGroupBox);
            this.Name = "RefreshButton";
            this._panelBDP.ResumeLayout(false);
            this._panelBDP.PerformLayout();
            this._refreshButtonGroupBox.ResumeLayout(false);
            this._refreshButtonGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel _panelBDP;
        private System.Windows.Forms.RadioButton _allRadioButton;
        private System.Windows.Forms.RadioButton _bookRadioButton;
        private System.Windows.Forms.RadioButton _sheetRadioButton;
        private System.Windows.Forms.RadioButton _rangeRadioButton;
        private Talrotro.OfficeTools.Controls.SectionPanel _refreshButtonGroupBox;
       private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
    }
}
