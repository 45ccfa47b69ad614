namespace WizardControls
{
    partial class MarketPlayerModelTypePicker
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MarketPlayerModelTypePicker));
            this._marketList = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._allButton = new System.Windows.Forms.Button();
            this._highlightedButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._playerList = new System.Windows.Forms.DataGridView();
            this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._modelTypeList = new System.Windows.Forms.DataGridView();
            this.dataGridViewCheckBoxColumn2 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this._marketList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._playerList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._modelTypeList)).BeginInit();
            this.SuspendLayout();
            // 
            // _marketList
            // 
            this._marketList.AllowUserToAddRows = false;
            this._marketList.AllowUserToDeleteRows = false;
            this._marketList.AllowUserToResizeColumns = false;
            this._marketList.AllowUserToResizeRows = false;
            resources.ApplyResources(this._marketList, "_marketList");
            this._marketList.BackgroundColor = System.Drawing.SystemColors.Window;
            this._marketList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._marketList.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this._marketList.ColumnHeadersVisible = false;
            this._marketList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2});
            this._marketList.Name = "_marketList";
            this._marketList.RowHeadersVisible = false;
            this._marketList.RowTemplate.Height = 17;
            this._marketList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._marketList.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this._yellowKeysList_CellValueChanged);
            this._marketList.SelectionChanged += new System.EventHandler(this._yellowKeysList_SelectionChanged);
            this._marketList.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this._filterList_CellContentClick);
            // 
            // Column1
            // 
            resources.ApplyResources(this.Column1, "Column1");
            this.Column1.Name = "Column1";
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Column2, "Column2");
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // _allButton
            // 
            resources.ApplyResources(this._allButton, "_allButton");
            this._allButton.Name = "_allButton";
            this._allButton.Click += new System.EventHandler(this._allButton_Click);
            // 
            // _highlightedButton
            // 
            resources.ApplyResources(this._highlightedButton, "_highlightedButton");
            this._highlightedButton.Name = "_highlightedButton";
            this._highlightedButton.Click += new System.EventHandler(this._highlightedButton_Click);
            // 
            // _okButton
            // 
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _playerList
            // 
            this._playerList.AllowUserToAddRows = false;
            this._playerList.AllowUserToDeleteRows = false;
            this._playerList.AllowUserToResizeColumns = false;
            this._playerList.AllowUserToResizeRows = false;
            resources.ApplyResources(this._playerList, "_playerList");
            this._playerList.BackgroundColor = System.Drawing.SystemColors.Window;
            this._playerList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._playerList.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this._playerList.ColumnHeadersVisible = false;
            this._playerList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewCheckBoxColumn1,
            this.dataGridViewTextBoxColumn1});
            this._playerList.Name = "_playerList";
            this._playerList.RowHeadersVisible = false;
            this._playerList.RowTemplate.Height = 17;
            this._playerList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._playerList.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this._playerList_CellValueChanged);
            this._playerList.SelectionChanged += new System.EventHandler(this._yellowKeysList_SelectionChanged);
            this._playerList.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this._filterList_CellContentClick);
            // 
            // dataGridViewCheckBoxColumn1
            // 
            resources.ApplyResources(this.dataGridViewCheckBoxColumn1, "dataGridViewCheckBoxColumn1");
            this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // _modelTypeList
            // 
            this._modelTypeList.AllowUserToAddRows = false;
            this._modelTypeList.AllowUserToDeleteRows = false;
            this._modelTypeList.AllowUserToResizeColumns = false;
            this._modelTypeList.AllowUserToResizeRows = false;
            resources.ApplyResources(this._modelTypeList, "_modelTypeList");
            this._modelTypeList.BackgroundColor = System.Drawing.SystemColors.Window;
            this._modelTypeList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._modelTypeList.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this._modelTypeList.ColumnHeadersVisible = false;
            this._modelTypeList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewCheckBoxColumn2,
            this.dataGridViewTextBoxColumn2});
            this._modelTypeList.Name = "_modelTypeList";
            this._modelTypeList.RowHeadersVisible = false;
            this._modelTypeList.RowTemplate.Height = 17;
            this._modelTypeList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._modelTypeList.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this._modelTypeList_CellValueChanged);
            this._modelTypeList.SelectionChanged += new System.EventHandler(this._yellowKeysList_SelectionChanged);
            this._modelTypeList.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this._filterList_CellContentClick);
            // 
            // dataGridViewCheckBoxColumn2
            // 
            resources.ApplyResources(this.dataGridViewCheckBoxColumn2, "dataGridViewCheckBoxColumn2");
            this.dataGridViewCheckBoxColumn2.Name = "dataGridViewCheckBoxColumn2";
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // MarketPlayerModelTypePicker
            // 
            this.Controls.Add(this._modelTypeList);
            this.Controls.Add(this._playerList);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._highlightedButton);
            this.Controls.Add(this._allButton);
            this.Controls.Add(this._marketList);
            this.Name = "MarketPlayerModelTypePicker";
            resources.ApplyResources(this, "$this");
            this.VisibleChanged += new System.EventHandler(this.MarketPlayerModelTypePicker_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this._marketList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._playerList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._modelTypeList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button _allButton;
        private System.Windows.Forms.DataGridView _marketList;
        private System.Windows.Forms.Button _highlightedButton;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.DataGridView _playerList;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridView _modelTypeList;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    }
}
