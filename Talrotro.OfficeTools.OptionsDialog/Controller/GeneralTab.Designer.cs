namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    partial class GeneralTab
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralTab));
            this._languageGroupBox = new Talrotro.OfficeTools.Controls.SectionPanel();
            this._languageLabel = new System.Windows.Forms.Label();
            this._languageComboBox = new System.Windows.Forms.ComboBox();
            this._systemLanguageLabel = new System.Windows.Forms.Label();
            this._languageGroupBox.SuspendLayout();
            this.SuspendLayout();
            this._languageGroupBox.Controls.Add(this._languageLabel);
            this._languageGroupBox.Controls.Add(this._languageComboBox);
            resources.ApplyResources(this._languageGroupBox, "_languageGroupBox");
            this._languageGroupBox.Name = "_languageGroupBox";
            resources.ApplyResources(this._languageLabel, "_languageLabel");
            this._languageLabel.Name = "_languageLabel";
            this._languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._languageComboBox, "_languageComboBox");
            this._languageComboBox.Name = "_languageComboBox";
            this._languageComboBox.SelectedIndexChanged += new System.EventHandler(this._languageComboBox_SelectedIndexChanged);
            resources.ApplyResources(this._systemLanguageLabel, "_systemLanguageLabel");
            this._systemLanguageLabel.Name = "_systemLanguageLabel";
            this._systemLanguageLabel.Visible = false;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._languageGroupBox);
            this.Controls.Add(this._systemLanguageLabel);
            this.Name = "GeneralTab";
            this._languageGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Talrotro.OfficeTools.Controls.SectionPanel _languageGroupBox;
        private System.Windows.Forms.Label _languageLabel;
        private System.Windows.Forms.ComboBox _languageComboBox;
        private System.Windows.Forms.Label _systemLanguageLabel;
    }
}
