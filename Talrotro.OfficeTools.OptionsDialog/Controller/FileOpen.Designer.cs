namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    partial class FileOpen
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileOpen));
            this._fileOpenGroupBox = new Talrotro.OfficeTools.Controls.SectionPanel();
            this._BDPCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this._BPUBCheckBox = new System.Windows.Forms.CheckBox();
            this._fileOpenGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _fileOpenGroupBox
            // 
            this._fileOpenGroupBox.Controls.Add(this._BPUBCheckBox);
            this._fileOpenGroupBox.Controls.Add(this.label1);
            this._fileOpenGroupBox.Controls.Add(this._BDPCheckBox);
            resources.ApplyResources(this._fileOpenGroupBox, "_fileOpenGroupBox");
            this._fileOpenGroupBox.Name = "_fileOpenGroupBox";
            // 
            // _BDPCheckBox
            // 
            resources.ApplyResources(this._BDPCheckBox, "_BDPCheckBox");
            this._BDPCheckBox.Name = "_BDPCheckBox";
            this._BDPCheckBox.UseVisualStyleBackColor = true;
            this._BDPCheckBox.CheckedChanged += new System.EventHandler(this._BDPCheckBox_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _BPUBCheckBox
            // 
            resources.ApplyResources(this._BPUBCheckBox, "_BPUBCheckBox");
            this._BPUBCheckBox.Name = "_BPUBCheckBox";
            this._BPUBCheckBox.UseVisualStyleBackColor = true;
            this._BPUBCheckBox.CheckedChanged += new System.EventHandler(this._BPUBCheckBox_CheckedChanged);
            // 
            // FileOpen
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._fileOpenGroupBox);
            this.Name = "FileOpen";
            this._fileOpenGroupBox.ResumeLayout(false);
            this._fileOpenGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Talrotro.OfficeTools.Controls.SectionPanel _fileOpenGroupBox;
        private System.Windows.Forms.CheckBox _BDPCheckBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox _BPUBCheckBox;
          
    }
}
