namespace Talrotro.OfficeTools.OptionsDialog.MarketData.Controller
{
    partial class UpdateFrequency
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateFrequency));
            this._updateFrequencyGroupBox = new Talrotro.OfficeTools.Controls.SectionPanel();
            this._restartExcelLabel = new System.Windows.Forms.Label();
            this._bdpDateTimePanel = new System.Windows.Forms.Panel();
            this._bdpDateCheckBox = new System.Windows.Forms.CheckBox();
            this._bdpDateTimeLabel = new System.Windows.Forms.Label();
            this._updateIntervalLabel = new System.Windows.Forms.Label();
            this.radioCustom = new System.Windows.Forms.RadioButton();
            this.radio1Minute = new System.Windows.Forms.RadioButton();
            this._numMsecsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.radio5Seconds = new System.Windows.Forms.RadioButton();
            this._millisecondsLabel = new System.Windows.Forms.Label();
            this.radioImmediate = new System.Windows.Forms.RadioButton();
            this._updateFrequencyGroupBox.SuspendLayout();
            this._bdpDateTimePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numMsecsNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // _updateFrequencyGroupBox
            // 
            this._updateFrequencyGroupBox.AccessibleDescription = null;
            this._updateFrequencyGroupBox.AccessibleName = null;
            resources.ApplyResources(this._updateFrequencyGroupBox, "_updateFrequencyGroupBox");
            this._updateFrequencyGroupBox.BackgroundImage = null;
            this._updateFrequencyGroupBox.Controls.Add(this._restartExcelLabel);
            this._updateFrequencyGroupBox.Controls.Add(this._bdpDateTimePanel);
            this._updateFrequencyGroupBox.Controls.Add(this._updateIntervalLabel);
            this._updateFrequencyGroupBox.Controls.Add(this.radioCustom);
            this._updateFrequencyGroupBox.Controls.Add(this.radio1Minute);
            this._updateFrequencyGroupBox.Controls.Add(this._numMsecsNumericUpDown);
            this._updateFrequencyGroupBox.Controls.Add(this.radio5Seconds);
            this._updateFrequencyGroupBox.Controls.Add(this._millisecondsLabel);
            this._updateFrequencyGroupBox.Controls.Add(this.radioImmediate);
            this._updateFrequencyGroupBox.Font = null;
            this._updateFrequencyGroupBox.Name = "_updateFrequencyGroupBox";
            // 
            // _restartExcelLabel
            // 
            this._restartExcelLabel.AccessibleDescription = null;
            this._restartExcelLabel.AccessibleName = null;
            resources.ApplyResources(this._restartExcelLabel, "_restartExcelLabel");
            this._restartExcelLabel.Font = null;
            this._restartExcelLabel.Name = "_restartExcelLabel";
            // 
            // _bdpDateTimePanel
            // 
            this._bdpDateTimePanel.AccessibleDescription = null;
            this._bdpDateTimePanel.AccessibleName = null;
            resources.ApplyResources(this._bdpDateTimePanel, "_bdpDateTimePanel");
            this._bdpDateTimePanel.BackgroundImage = null;
            this._bdpDateTimePanel.Controls.Add(this._bdpDateCheckBox);
            this._bdpDateTimePanel.Controls.Add(this._bdpDateTimeLabel);
            this._bdpDateTimePanel.Font = null;
            this._bdpDateTimePanel.Name = "_bdpDateTimePanel";
            // 
            // _bdpDateCheckBox
            // 
            this._bdpDateCheckBox.AccessibleDescription = null;
            this._bdpDateCheckBox.AccessibleName = null;
            resources.ApplyResources(this._bdpDateCheckBox, "_bdpDateCheckBox");
            this._bdpDateCheckBox.BackgroundImage = null;
            this._bdpDateCheckBox.Font = null;
            this._bdpDateCheckBox.Name = "_bdpDateCheckBox";
            this._bdpDateCheckBox.UseVisualStyleBackColor = true;
            this._bdpDateCheckBox.CheckedChanged += new System.EventHandler(this._bdpDateCheckBox_CheckedChanged);
            // 
            // _bdpDateTimeLabel
            // 
            this._bdpDateTimeLabel.AccessibleDescription = null;
            this._bdpDateTimeLabel.AccessibleName = null;
            resources.ApplyResources(this._bdpDateTimeLabel, "_bdpDateTimeLabel");
            this._bdpDateTimeLabel.Font = null;
            this._bdpDateTimeLabel.Name = "_bdpDateTimeLabel";
            // 
            // _updateIntervalLabel
            // 
            this._updateIntervalLabel.AccessibleDescription = null;
            this._updateIntervalLabel.AccessibleName = null;
            resources.ApplyResources(this._updateIntervalLabel, "_updateIntervalLabel");
            this._updateIntervalLabel.Font = null;
            this._updateIntervalLabel.Name = "_updateIntervalLabel";
            // 
            // radioCustom
            // 
            this.radioCustom.AccessibleDescription = null;
            this.radioCustom.AccessibleName = null;
            resources.ApplyResources(this.radioCustom, "radioCustom");
            this.radioCustom.BackgroundImage = null;
            this.radioCustom.Font = null;
            this.radioCustom.Name = "radioCustom";
            this.radioCustom.TabStop = true;
            this.radioCustom.UseVisualStyleBackColor = true;
            this.radioCustom.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // radio1Minute
            // 
            this.radio1Minute.AccessibleDescription = null;
            this.radio1Minute.AccessibleName = null;
            resources.ApplyResources(this.radio1Minute, "radio1Minute");
            this.radio1Minute.BackgroundImage = null;
            this.radio1Minute.Font = null;
            this.radio1Minute.Name = "radio1Minute";
            this.radio1Minute.TabStop = true;
            this.radio1Minute.UseVisualStyleBackColor = true;
            this.radio1Minute.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // _numMsecsNumericUpDown
            // 
            this._numMsecsNumericUpDown.AccessibleDescription = null;
            this._numMsecsNumericUpDown.AccessibleName = null;
            resources.ApplyResources(this._numMsecsNumericUpDown, "_numMsecsNumericUpDown");
            this._numMsecsNumericUpDown.Font = null;
            this._numMsecsNumericUpDown.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this._numMsecsNumericUpDown.Maximum = new decimal(new int[] {
            3600000,
            0,
            0,
            0});
            this._numMsecsNumericUpDown.Minimum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this._numMsecsNumericUpDown.Name = "_numMsecsNumericUpDown";
            this._numMsecsNumericUpDown.Value = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this._numMsecsNumericUpDown.ValueChanged += new System.EventHandler(this._numMsecsNumericUpDown_ValueChanged);
            this._numMsecsNumericUpDown.Leave += new System.EventHandler(this._numMsecsNumericUpDown_Leave);
            this._numMsecsNumericUpDown.Enter += new System.EventHandler(this._numMsecsNumericUpDown_Enter);
            // 
            // radio5Seconds
            // 
            this.radio5Seconds.AccessibleDescription = null;
            this.radio5Seconds.AccessibleName = null;
            resources.ApplyResources(this.radio5Seconds, "radio5Seconds");
            this.radio5Seconds.BackgroundImage = null;
            this.radio5Seconds.Font = null;
            this.radio5Seconds.Name = "radio5Seconds";
            this.radio5Seconds.TabStop = true;
            this.radio5Seconds.UseVisualStyleBackColor = true;
            this.radio5Seconds.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // _millisecondsLabel
            // 
            this._millisecondsLabel.AccessibleDescription = null;
            this._millisecondsLabel.AccessibleName = null;
            resources.ApplyResources(this._millisecondsLabel, "_millisecondsLabel");
            this._millisecondsLabel.Font = null;
            this._millisecondsLabel.Name = "_millisecondsLabel";
            // 
            // radioImmediate
            // 
            this.radioImmediate.AccessibleDescription = null;
            this.radioImmediate.AccessibleName = null;
            resources.ApplyResources(this.radioImmediate, "radioImmediate");
            this.radioImmediate.BackgroundImage = null;
            this.radioImmediate.Checked = true;
            this.radioImmediate.Font = null;
            this.radioImmediate.Name = "radioImmediate";
            this.radioImmediate.TabStop = true;
            this.radioImmediate.UseVisualStyleBackColor = true;
            this.radioImmediate.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // UpdateFrequency
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this._updateFrequencyGroupBox);
            this.Font = null;
            this.Name = "UpdateFrequency";
            this._updateFrequencyGroupBox.ResumeLayout(false);
            this._updateFrequencyGroupBox.PerformLayout();
            this._bdpDateTimePanel.ResumeLayout(false);
            this._bdpDateTimePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numMsecsNumericUpDown)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private Talrotro.OfficeTools.Controls.SectionPanel _updateFrequencyGroupBox;
        private System.Windows.Forms.Panel _bdpDateTimePanel;
        private System.Windows.Forms.CheckBox _bdpDateCheckBox;
        private System.Windows.Forms.Label _bdpDateTimeLabel;
        private System.Windows.Forms.Label _updateIntervalLabel;
        private System.Windows.Forms.RadioButton radioCustom;
        private System.Windows.Forms.RadioButton radio1Minute;
        private System.Windows.Forms.NumericUpDown _numMsecsNumericUpDown;
        private System.Windows.Forms.RadioButton radio5Seconds;
        private System.Windows.Forms.Label _millisecondsLabel;
        private System.Windows.Forms.RadioButton radioImmediate;
        private System.Windows.Forms.Label _restartExcelLabel;
    }
}
