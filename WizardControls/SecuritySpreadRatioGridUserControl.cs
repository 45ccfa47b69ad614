/*
 * Wraps a three-column grid as a user control: first security, a None/Spread/Ratio combo box, and
 * a second security. Edits to the grid become Changed events and row selection becomes Selected
 * events. Callers fill rows with AddSecurity or AddMultiSecurityDefinitionItem and act on the
 * single selected row with AddSecurityToSelectedItem and RemoveSelectedItem. Changed carries
 * SecuritySpreadRatioGridEventArgs and Selected carries
 * SecuritySpreadRatioGridSelectedRowEventArgs, both typed as plain EventArgs, so handlers must
 * cast them.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Talrotro.OfficeTools.DataModel;
using Talrotro.OfficeTools.DataModel.Charts;
using Talrotro.Api.DataTypes;

namespace WizardControls
{
    public class SecuritySpreadRatioGridUserControl : UserControl
    {
        /// <summary>
        /// AddSecurity reads this flag at each add, so it only shapes rows added after it is set.
        /// </summary>
        private bool _isTwoSecuritySpread;

        /// <summary>
        /// Handler lists behind Changed and Selected; the custom add/remove accessors and the On
        /// methods share them.
        /// </summary>
        private EventHandler _changedChanged;
        private EventHandler _selectedChanged;

        public SecuritySpreadRatioGridUserControl()
        {
            InitializeComponent();
            // Gives each combo editor the index-change handler that keeps the second-security
            // column in step with the Spread/Ratio choice.
            this.dataGridViewSecuritySpreadRatio.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(dataGridViewSecuritySpreadRatio_EditingControlShowing);
        }

        public event EventHandler Changed
        {
            add { _changedChanged += value; }
            remove { _changedChanged -= value; }
        }

        public event EventHandler Selected
        {
            add { _selectedChanged += value; }
            remove { _selectedChanged -= value; }
        }

        private void OnSelected(EventArgs e)
        {
            if (_selectedChanged != null)
                _selectedChanged(this, e);
        }

        /// <summary>
        /// Raises Changed only when at least one handler is attached; OnSelected does the same for
        /// Selected.
        /// </summary>
        private void OnChanged(EventArgs e)
        {
            if (_changedChanged != null)
                _changedChanged(this, e);
        }

        public bool IsTwoSecuritySpread
        {
            get { return _isTwoSecuritySpread; }
            // Setting true removes "None" from the combo column's choices; setting false later
            // does not put it back.
            set
            {
                _isTwoSecuritySpread = value;
                if (_isTwoSecuritySpread)
                {
                    // Column 1 is the Spread/Ratio combo column added in InitializeComponent, and
                    // the cast relies on that column order.
                    DataGridViewComboBoxColumn cbColumn = dataGridViewSecuritySpreadRatio.Columns[1] as DataGridViewComboBoxColumn;
                    cbColumn.Items.Remove("None");
                }
            }
        }

        public int Count
        {
            get { return dataGridViewSecuritySpreadRatio.Rows.Count; }
        }

        /// <summary>
        /// Builds a row from a stored definition, using empty text where either security is null
        /// and the spread ratio's string form for the combo cell.
        /// </summary>
        public void AddMultiSecurityDefinitionItem(MultiSecurityDefinitionItem multiSecurityDefinitionItem)
        {
            string[] row = new string[3];
            if (multiSecurityDefinitionItem.Security1 != null)
                row[0] = multiSecurityDefinitionItem.Security1.DisplayName;
            else
                row[0] = "";
            row[1] = multiSecurityDefinitionItem.SpreadRatio.ToString();
            if (multiSecurityDefinitionItem.Security2 != null)
                row[2] = multiSecurityDefinitionItem.Security2.DisplayName;
            else
                row[2] = "";
            this.dataGridViewSecuritySpreadRatio.Rows.Add(row);
            // Clears the selection so the new row is not left selected for the row-based methods
            // below.
            this.dataGridViewSecuritySpreadRatio.ClearSelection();
        }

        /// <summary>
        /// Builds the row's default pairing: with two-security spreads on, it is a Spread against
        /// "SPX Index"; otherwise the ratio is "None" and the second cell is empty.
        /// </summary>
        public void AddSecurity(Security security)
        {
            string[] row = new string[3];
            row[0] = security.DisplayName;
            if (_isTwoSecuritySpread)
            {
                row[1] = "Spread";
                row[2] = "SPX Index";
            }
            else
            {
                row[1] = "None";
                row[2] = "";
            }
            this.dataGridViewSecuritySpreadRatio.Rows.Add(row);
            this.dataGridViewSecuritySpreadRatio.ClearSelection();
        }

        /// <summary>
        /// Returns the selected row's index, or -1 when no row is selected; MultiSelect is off, so
        /// at most one row is selected. Setting the cell also passes through CellValueChanged and
        /// raises Security2Change.
        /// </summary>
        public int AddSecurityToSelectedItem(Security security)
        {
            DataGridViewSelectedRowCollection selectedRows = this.dataGridViewSecuritySpreadRatio.SelectedRows;
            if (selectedRows != null && selectedRows.Count != 0)
            {
                selectedRows[0].Cells[2].Value = security.DisplayName;
                return selectedRows[0].Index;
            }

            return -1;
        }

        /// <summary>
        /// Returns the index the removed row had, or -1 when nothing is selected. Rows below it
        /// move up, so removing row 1 of 3 makes the old row 2 the new row 1.
        /// </summary>
        public int RemoveSelectedItem()
        {
            DataGridViewSelectedRowCollection selectedRows = this.dataGridViewSecuritySpreadRatio.SelectedRows;

            if (selectedRows != null && selectedRows.Count != 0)
            {
                int index = selectedRows[0].Index;
                this.dataGridViewSecuritySpreadRatio.Rows.RemoveAt(index);
                return index;
            }

            return -1;
        }

        public void RemoveAllItems()
        {
            this.dataGridViewSecuritySpreadRatio.Rows.Clear();
        }

        /// <summary>
        /// Maps column 0 to Security1Change, 1 to SpreadRatioChange and 2 to Security2Change, and
        /// sends the row index with the cell's new value.
        /// </summary>
        private void dataGridViewSecuritySpreadRatio_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // An index of -1 means a header cell, which holds no data value.
            if (e.ColumnIndex == -1 || e.RowIndex == -1)
                return;
            switch (e.ColumnIndex)
            {
                case 0:
                    OnChanged(new SecuritySpreadRatioGridEventArgs(SecuritySpreadRatioGridEventArgs.EventType.Security1Change,
                                                                   e.RowIndex,
                                                                   this.dataGridViewSecuritySpreadRatio[e.ColumnIndex, e.RowIndex].Value));
                    break;
                case 1:
                    OnChanged(new SecuritySpreadRatioGridEventArgs(SecuritySpreadRatioGridEventArgs.EventType.SpreadRatioChange,
                                                                   e.RowIndex,
                                                                   this.dataGridViewSecuritySpreadRatio[e.ColumnIndex, e.RowIndex].Value));
                    break;
                case 2:
                    OnChanged(new SecuritySpreadRatioGridEventArgs(SecuritySpreadRatioGridEventArgs.EventType.Security2Change,
                                                                   e.RowIndex,
                                                                   this.dataGridViewSecuritySpreadRatio[e.ColumnIndex, e.RowIndex].Value));
                    break;
                default:
                    break;
            }
        }

        private void dataGridViewSecuritySpreadRatio_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // The cast assumes the combo column is the only editable one; both security columns
            // are read-only.
            ComboBox comboBox = (ComboBox)e.Control;
            // The grid can reuse one editing control for many cells, so unsubscribing first keeps
            // the handler attached only once.
            comboBox.SelectedIndexChanged -= new EventHandler(ComboBox_SelectedIndexChanged);
            comboBox.SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
        }

        /// <summary>
        /// Runs while the combo is being edited, before the cell commits. Choosing None clears the
        /// second security. Choosing Spread or Ratio on a row whose second security is empty fills
        /// in "SPX Index". Either way it then raises SpreadRatioChange with the editor's text.
        /// </summary>
        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection selectedRows = this.dataGridViewSecuritySpreadRatio.SelectedRows;

            if (selectedRows != null && selectedRows.Count != 0) 
            {
                int row = selectedRows[0].Index;
                if (row != -1)
                {
                    if (((DataGridViewComboBoxEditingControl)sender).EditingControlFormattedValue.Equals("None"))
                        this.dataGridViewSecuritySpreadRatio.SelectedRows[0].Cells[2].Value = "";
                    else
                    {
                        // Rows added by this control store "" rather than null in this cell, and
                        // this comparison relies on that.
                        if (this.dataGridViewSecuritySpreadRatio.SelectedRows[0].Cells[2].Value.Equals(""))
                        {
                            this.dataGridViewSecuritySpreadRatio.SelectedRows[0].Cells[2].Value = "SPX Index";
                        }
                    }
                    // Any change written to the second-security cell above has already gone
                    // through CellValueChanged as a Security2Change, so handlers see that event
                    // before this one.
                    OnChanged(new SecuritySpreadRatioGridEventArgs(SecuritySpreadRatioGridEventArgs.EventType.SpreadRatioChange,
                                                                   row,
                                                                   ((DataGridViewComboBoxEditingControl)sender).EditingControlFormattedValue));
                }
            }
        }

        /// <summary>
        /// Reports the first selected row; an empty selection, as after ClearSelection, raises
        /// nothing.
        /// </summary>
        private void dataGridViewSecuritySpreadRatio_SelectionChanged(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection selectedRows = this.dataGridViewSecuritySpreadRatio.SelectedRows;
            if (selectedRows != null && selectedRows.Count != 0) 
            {
                int row = selectedRows[0].Index;
                OnSelected(new SecuritySpreadRatioGridSelectedRowEventArgs(row));
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
            this.dataGridViewSecuritySpreadRatio = new DataGridView();
            this.columnSecurity = new DataGridViewTextBoxColumn();
            this.columnSpreadRatio = new DataGridViewComboBoxColumn();
            this.columnSecurity2 = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSecuritySpreadRatio)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewSecuritySpreadRatio
            // 
            this.dataGridViewSecuritySpreadRatio.AllowUserToAddRows = false;
            this.dataGridViewSecuritySpreadRatio.AllowUserToDeleteRows = false;
            this.dataGridViewSecuritySpreadRatio.AllowUserToResizeColumns = false;
            this.dataGridViewSecuritySpreadRatio.AllowUserToResizeRows = false;
            this.dataGridViewSecuritySpreadRatio.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewSecuritySpreadRatio.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewSecuritySpreadRatio.Columns.AddRange(new DataGridViewColumn[] {
            this.columnSecurity,
            this.columnSpreadRatio,
            this.columnSecurity2});
            this.dataGridViewSecuritySpreadRatio.Dock = DockStyle.Fill;
            this.dataGridViewSecuritySpreadRatio.Location = new System.Drawing.Point(0, 0);
            this.dataGridViewSecuritySpreadRatio.MultiSelect = false;
            this.dataGridViewSecuritySpreadRatio.Name = "dataGridViewSecuritySpreadRatio";
            this.dataGridViewSecuritySpreadRatio.RowHeadersVisible = false;
            this.dataGridViewSecuritySpreadRatio.ScrollBars = ScrollBars.Vertical;
            this.dataGridViewSecuritySpreadRatio.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewSecuritySpreadRatio.ShowRowErrors = false;
            this.dataGridViewSecuritySpreadRatio.Size = new System.Drawing.Size(316, 399);
            this.dataGridViewSecuritySpreadRatio.TabIndex = 0;
            this.dataGridViewSecuritySpreadRatio.CellValueChanged += new DataGridViewCellEventHandler(dataGridViewSecuritySpreadRatio_CellValueChanged);
            this.dataGridViewSecuritySpreadRatio.SelectionChanged += new EventHandler(dataGridViewSecuritySpreadRatio_SelectionChanged);
            // 
            // columnSecurity
            // 
            this.columnSecurity.FillWeight = 38F;
            this.columnSecurity.HeaderText = "Security";
            this.columnSecurity.Name = "columnSecurity";
            this.columnSecurity.ReadOnly = true;
            // 
            // columnSpreadRatio
            // 
            this.columnSpreadRatio.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            this.columnSpreadRatio.FillWeight = 24F;
            this.columnSpreadRatio.HeaderText = "Spread/Ratio";
            this.columnSpreadRatio.Items.AddRange(new object[] {
            "None",
            "Spread",
            "Ratio"});
            this.columnSpreadRatio.MinimumWidth = 75;
            this.columnSpreadRatio.Name = "columnSpreadRatio";
            // 
            // columnSecurity2
            // 
            this.columnSecurity2.FillWeight = 38F;
            this.columnSecurity2.HeaderText = "Security";
            this.columnSecurity2.Name = "columnSecurity2";
            this.columnSecurity2.ReadOnly = true;
            // 
            // SecuritySpreadRatioGridUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridViewSecuritySpreadRatio);
            this.Name = "SecuritySpreadRatioGridUserControl";
            this.Size = new System.Drawing.Size(316, 399);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSecuritySpreadRatio)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The column order here (security, ratio combo, second security) is what the numeric
        /// column indexes in the methods above rely on.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridViewSecuritySpreadRatio;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSecurity;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnSpreadRatio;
        /// <summary>
        /// No components are added to this container, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSecurity2;

    }
}
