namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    partial class FunctionsTab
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
            this._fileOpen = new Talrotro.OfficeTools.OptionsDialog.MarketData.Controller.FileOpen();
            this._updateFrequency = new
             Talrotro.OfficeTools.OptionsDialog.MarketData.Controller.UpdateFrequency();
            this._refreshButton = new Talrotro.OfficeTools.OptionsDialog.MarketData.Controller.RefreshButton();
            this.SuspendLayout();
            // 
            // _fileOpen
            // 
            this._fileOpen.Location = new System.Drawing.Point(0, 0);
            this._fileOpen.Name = "_fileOpen";
            this._fileOpen.Size = new System.Drawing.Size(415, 100);
            this._fileOpen.TabIndex = 3;
            // 
            // _updateFrequency
            // 
            this._updateFrequency.Location = new System.Drawing.Point(0, 235);
            this._updateFrequency.Name = "_updateFrequency";
            this._updateFrequency.Size = new System.Drawing.Size(415, 165);
            this._updateFrequency.TabIndex = 5;
            // 
            // _refreshButton
            // 
            this._refreshButton.Location = new System.Drawing.Point(0, 105);
            this._refreshButton.Name = "_refreshButton";
            this._refreshButton.Size = new System.Drawing.Size(415, 125);
            this._refreshButton.TabIndex = 4;
            // 
            // FunctionsTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._refreshButton);
            this.Controls.Add(this._fileOpen);
            this.Controls.Add(this._updateFrequency);
            this.Name = "FunctionsTab";
            this.Size = new System.Drawing.Size(415, 375);
            this.ResumeLayout(false);
        }
        #endregion

        private FunctionsTabModel _model = null;

        private UpdateFrequency _updateFrequency = null;
        private FileOpen _fileOpen = null;
        private RefreshButton _refreshButton = null;
    }
}
