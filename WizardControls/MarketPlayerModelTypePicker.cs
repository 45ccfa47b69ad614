/*
 * Lets the user filter by markets, players and model types through three checkbox grids that share
 * one layout: row 0 is a bold group heading whose checkbox toggles the whole grid, and each later
 * row holds a checkbox and a caption from resources, with the item key in the caption cell's Tag.
 * Assigning OrderedMarkets, AvailablePlayers or AvailableModelTypes rebuilds the matching grid
 * with every item checked and refills the matching checked list. After that, each checkbox change
 * on an item row is mirrored into that list and raises FilterUpdated, so the checked lists are
 * what callers read. The buttons check everything, check only the highlighted rows, or hide the
 * parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Resources;
using System.Windows.Forms;
using Talrotro.OfficeTools.DataModel;

namespace WizardControls
{
    public partial class MarketPlayerModelTypePicker : UserControl
    {
        /// <summary>
        /// Kept so ResetFilters can rebuild the market grid; only the OrderedMarkets setter writes
        /// it.
        /// </summary>
        private ArrayList _orderedMarkets;
        /// <summary>
        /// Only stored and compared; the market grid is filled from OrderedMarkets, not from this
        /// list.
        /// </summary>
        private SortedList _availableYellowKeys;
        /// <summary>
        /// Maps each checked key to itself; InitView refills it and CellValueChanged keeps it in
        /// step with the grid, as with the two other checked lists.
        /// </summary>
        private SortedList _checkedYellowKeys;

        private SortedList _availablePlayers;
        private SortedList _checkedPlayers;

        private SortedList _availabeModelTypes;
        private SortedList _checkedModelTypes;

        public event FilterUpdatedEvent FilterUpdated;


        public MarketPlayerModelTypePicker()
        {
            // The checked lists must exist before any setter runs InitView, which clears them; the
            // available lists stay null until assigned.
            InitializeComponent();
            _checkedYellowKeys = new SortedList();
            _checkedPlayers = new System.Collections.SortedList();
            _checkedModelTypes = new SortedList();

        }
        public void LayoutAccordingToTextExtent(Control parent)
        {
            // Padding added to each grid's text width: two widths of "W" in the control's font.
            int extend = TextRenderer.MeasureText("W", Font).Width * 2;

            int markets_width = GetMaxTextExtend(_marketList) + extend;
            int players_width = GetMaxTextExtend(_playerList) + extend;
            int modeltypes_width = GetMaxTextExtend(_modelTypeList) + extend;

            // Each term includes the padding, so the total cannot be zero even for empty grids,
            // and the divisions below never divide by zero.
            int total_width = GetMaxTextExtend(_marketList) + extend + GetMaxTextExtend(_playerList) + extend +
                GetMaxTextExtend(_modelTypeList) + extend;

            parent.Width = total_width;
            // The grids split this control's width in proportion to their padded text. Example:
            // 120, 80 and 60 give a total of 260; with a width of 520 the market grid gets 240,
            // the player grid 160, and the model grid the remaining 120, which also absorbs
            // integer rounding.
            _marketList.Width = this.Width * markets_width / total_width;
            _playerList.Width = this.Width * players_width / total_width;
            _modelTypeList.Width = this.Width - _marketList.Width - _playerList.Width;
            // Places the three grids side by side, left to right.
            _playerList.Left  = _marketList.Left + _marketList.Width;
            _modelTypeList.Left = _playerList.Left + _playerList.Width;
        }
        /// <summary>
        /// Widest caption in pixels, heading row included; 0 for a grid with no rows. Every row
        /// needs a non-null caption value, or ToString throws.
        /// </summary>
        private int GetMaxTextExtend(DataGridView grid)
        {
            int maxExtend = 0;
            int len;
            foreach (DataGridViewRow row in grid.Rows)
            {
                len = TextRenderer.MeasureText(row.Cells[1].Value.ToString(), grid.DefaultCellStyle.Font).Width;
                maxExtend = Math.Max(maxExtend, len);
            }
            return maxExtend;
        }
        public ResourceManager ResourceManager
        {
            get { return WizardControls.Properties.Resources.ResourceManager; }
        }
        public ArrayList OrderedMarkets
        {
            set
            {
              _orderedMarkets = value;
              InitView(value, _checkedYellowKeys, _marketList, "Market");
            }
        }
        /// <summary>
        /// Adds the heading as a checked row with a bold caption looked up under "Heading" plus
        /// type. It gets no Tag, which is how CellValueChanged tells it apart from item rows.
        /// </summary>
        private void RowGroupHeading(DataGridView grid, string type)
        {
            string header = WizardControls.Properties.Resources.ResourceManager.GetString("Heading" + type);
            int authHeader = grid.Rows.Add(true, header);
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            headerStyle.Font = new System.Drawing.Font(grid.Font, FontStyle.Bold);
            grid.Rows[authHeader].Cells[1].Style = headerStyle;
        }
        public SortedList AvailableYellowKeys
        {
            get { return _availableYellowKeys; }
            set { _availableYellowKeys = value; }
        }
        /// <summary>
        /// Returns the standard yellow-key strings, in standard order, that also occur in the
        /// input; input entries outside the standard list are dropped. Walking backwards keeps
        /// RemoveAt from shifting indices not yet visited. Example: standard A, B, C and input C, A
        /// give A, C.
        /// </summary>
        public static ICollection GetYellowKeyOrderedList(ICollection orgCollectiion)
        {
            ArrayList yks = new ArrayList(YellowKeyListAdapter.ToStringArray(YellowKeyListAdapter.AllStandard));
            ArrayList orgList = new ArrayList(orgCollectiion);
            for (int it = yks.Count - 1; it >= 0; it--)
            {
               if( !orgList.Contains(yks[it]) )
                   yks.RemoveAt(it);
            }
            return yks;
        }
        public SortedList CheckedYellowKeys
        {
            get { return _checkedYellowKeys; }
        }
        public SortedList CheckedModelTypes
        {
            get { return _checkedModelTypes; }
        }
        /// <summary>
        /// Discards a pending edit on an item row so its checkbox shows the stored value again; an
        /// edit on the heading row (index 0) is kept.
        /// </summary>
        private void RefreshOneCheckboxGroup(DataGridView grid, SortedList checkedList)
        {
            if (grid.CurrentCell != null)
            {
                if (grid.CurrentCell.RowIndex > 0)
                    grid.CancelEdit();
            }
        }
        private void InitView(ICollection avail, SortedList checkedList, DataGridView grid, string prefix)
        {
            // Rebuilds the font from family and size only, dropping any style such as bold.
            Font = new Font(Font.FontFamily, Font.Size);

            // A null collection leaves both the grid and the checked list untouched.
            if (avail != null)
            {
                checkedList.Clear();
                grid.Rows.Clear();

                RowGroupHeading(grid, prefix);

                // A SortedList contributes its keys; any other collection is iterated directly,
                // and each element must be a string or the foreach cast throws.
                ICollection keyCol = avail is SortedList ? ((SortedList)avail).Keys : avail;
                foreach (string key in keyCol)
                {
                    // Captions come from resource strings named prefix plus key.
                    string caption = WizardControls.Properties.Resources.ResourceManager.GetString(prefix + key);
                    DataGridViewRow toAdd = new DataGridViewRow();
                    toAdd.CreateCells(grid);
                    toAdd.Cells[0].Value = true;
                    toAdd.Cells[1].Value = caption;

                    toAdd.Cells[1].ToolTipText = caption;
                    toAdd.Cells[1].Tag = key;
                    toAdd.Height = 17;
                    grid.Rows.Add(toAdd);

                    // Every item starts checked, so a freshly built grid selects all its keys.
                    checkedList[key] = key;
                }
            }
        }
        public SortedList AvailableModelTypes
        {
            get { return _availabeModelTypes; }
            set 
            { 
                _availabeModelTypes = value;
                InitView(_availabeModelTypes, _checkedModelTypes, _modelTypeList, "Model");
            }
        }
        public SortedList AvailablePlayers
        {
            get { return _availablePlayers; }
            set
            {
                _availablePlayers = value;
                InitView(_availablePlayers, _checkedPlayers, _playerList, "Player");
            }
        }
        /// <summary>
        /// Returns the checked player keys.
        /// </summary>
        public SortedList CheckedFieldTypes
        {
            get { return _checkedPlayers; }
        }
        /// <summary>
        /// Re-runs each setter with its stored collection, rebuilding all three grids fully
        /// checked, then raises FilterUpdated once. A grid whose collection was never set stays as
        /// it is.
        /// </summary>
        public void ResetFilters()
        {
            OrderedMarkets = _orderedMarkets;
            AvailablePlayers = _availablePlayers;
            AvailableModelTypes = _availabeModelTypes;
            if (FilterUpdated != null)
                FilterUpdated(this, new EventArgs());
        }
        /// <summary>
        /// Compares only players and markets; model types are replaced only when one of those
        /// differs. Returns true when the lists were replaced. Setting AvailableYellowKeys stores
        /// the markets without rebuilding the market grid.
        /// </summary>
        public bool SetAvailYellowKeysFieldTypesIfDiff(SortedList players, SortedList markets, SortedList modelTypes)
        {
            bool areEqual = AreAvailYellowKeysFieldTypesIEqual(players, markets);
            if (! areEqual)
            {
                AvailableYellowKeys = markets;
                AvailablePlayers = players;
                AvailableModelTypes = modelTypes;
            }
            return ! areEqual;
        }
        /// <summary>
        /// If any list is null, equality falls back to reference identity of both pairs. Otherwise
        /// counts must match and every stored key must be in the new list; since SortedList keys
        /// are unique, that means identical key sets. Values are ignored.
        /// </summary>
        private bool AreAvailYellowKeysFieldTypesIEqual(SortedList fieldTypes, SortedList yellowKeys)
        {
            if (_availableYellowKeys == null || _availablePlayers == null || yellowKeys == null || fieldTypes == null)
                return _availableYellowKeys == yellowKeys && _availablePlayers == fieldTypes;
            else if (_availableYellowKeys.Count != yellowKeys.Count || _availablePlayers.Count != fieldTypes.Count)
                return false;
            else
            {
                string key;
                foreach (object yk in _availableYellowKeys.Keys)
                {
                    key = (string)yk;
                    if (!yellowKeys.ContainsKey(key))
                        return false;
                }
                foreach (object ft in _availablePlayers.Keys)
                {
                    key = (string)ft;
                    if (!fieldTypes.ContainsKey(key))
                        return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Checks every row not marked read-only, heading rows included; each changed value raises
        /// CellValueChanged, so FilterUpdated can fire once per changed item row.
        /// </summary>
        private void _allButton_Click(object sender, EventArgs e)
        {
            DataGridViewRow row;
            foreach (object rowO in _marketList.Rows)
            {
                row = (DataGridViewRow)rowO;
                if (!row.ReadOnly)
                    row.Cells[0].Value = true;
            }
            foreach (object rowO in _playerList.Rows)
            {
                row = (DataGridViewRow)rowO;
                if (!row.ReadOnly)
                    row.Cells[0].Value = true;
            }
            foreach (object rowO in _modelTypeList.Rows)
            {
                row = (DataGridViewRow)rowO;
                if (!row.ReadOnly)
                    row.Cells[0].Value = true;
            }
        }
        private void _yellowKeysList_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            CellValueChanged(e.RowIndex, _marketList, _checkedYellowKeys);
        }
        private void _playerList_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            CellValueChanged(e.RowIndex, _playerList, _checkedPlayers);
        }
        private void _modelTypeList_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            CellValueChanged(e.RowIndex, _modelTypeList, _checkedModelTypes);
        }
        /// <summary>
        /// Shared by all three grids. Index -1 is the column header and a null Tag marks the
        /// heading row; both are ignored. Otherwise the checkbox value, which must be a bool, adds
        /// or removes the key.
        /// </summary>
        private void CellValueChanged(int index, DataGridView grid, SortedList checkedList)
        {
            if (index == -1)
                return;

            DataGridViewRow row = grid.Rows[index];
            string key = (string)row.Cells[1].Tag;
            if (key == null)
                return;
            if ((bool)row.Cells[0].Value)
            {
                checkedList[key] = key;
            }
            else
            {
                checkedList.Remove(key);
            }
            if (FilterUpdated != null)
                FilterUpdated(this, new EventArgs());
        }
        /// <summary>
        /// Makes the only checked item row read-only so the last checked item cannot be unchecked;
        /// with two or more checked, all checked rows are editable. Example: 4 rows give groupStart
        /// 3, so rows 1 to 3 are scanned and heading row 0 is skipped.
        /// </summary>
        private void ReadOnlyLastRow(DataGridView grid)
        {
            int row = 0;
            int selNums = 0;
            DataGridViewRow lastSelRow = null;
            int[] groupStarts = new int[] { grid.Rows.Count - 1 };
            foreach (int groupStart in groupStarts)
            {
                 selNums = 0;
                 row++;
                 int end = row + groupStart;
                 for (; row < end; row++)
                 {
                     DataGridViewRow currRow = grid.Rows[row];
                     if ((bool)currRow.Cells[0].Value)
                     {
                         currRow.ReadOnly = false;
                         lastSelRow = currRow;
                         selNums++;
                     }
                 }
                 if (selNums == 1)
                     lastSelRow.ReadOnly = true;
            }
        }
        private void _highlightedButton_Click(object sender, EventArgs e)
        {
            SelectHighlingted(_marketList);
            SelectHighlingted(_playerList);
            SelectHighlingted(_modelTypeList);
        }
        /// <summary>
        /// Unchecks every unselected row, checks selected rows that are not read-only, then passes
        /// each selected row to GroupSelectIfAny so a selected heading spreads its state to the
        /// whole grid.
        /// </summary>
        private void SelectHighlingted(DataGridView grid)
        {
            DataGridViewRow row;
            foreach (object rowItem in grid.Rows)
            {
                row = (DataGridViewRow)rowItem;
                if (!row.Selected)
                    row.Cells[0].Value = false;
            }
            foreach (object selItem in grid.SelectedRows)
            {
                row = (DataGridViewRow)selItem;
                if (!row.ReadOnly)
                    row.Cells[0].Value = true;
            }
            foreach (object selItem in grid.SelectedRows)
            {
                row = (DataGridViewRow)selItem;
                GroupSelectIfAny(grid, row.Index);
            }
        }
        /// <summary>
        /// The heading's value is flipped here first because the click handler flips it again; the
        /// two flips cancel and the heading's current value is copied to every item row. Example: a
        /// selected heading set to true becomes false here, true again in the handler, and all rows
        /// end up checked. Other rows pass through the handler, which ignores them.
        /// </summary>
        private void GroupSelectIfAny(DataGridView grid, int row)
        {
            DataGridViewCellEventArgs e = new DataGridViewCellEventArgs(0, row);
            if (row == 0)
                grid.Rows[row].Cells[0].Value = !(bool)grid.Rows[row].Cells[0].Value;
            _filterList_CellContentClick(grid, e);
        }
        /// <summary>
        /// Same effect as the grid SelectionChanged handler, for ListView selection events.
        /// </summary>
        private void _yellowKeysList_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            EnableHighlightButton();
        }
        private void EnableHighlightButton()
        {
            // Enabled while any of the three grids has at least one selected row.
            _highlightedButton.Enabled = (_marketList.SelectedRows.Count + _playerList.SelectedRows.Count +
                _modelTypeList.SelectedRows.Count) > 0; 
        }
        private void _okButton_Click(object sender, EventArgs e)
        {
            // Closes the picker by hiding its parent container; Parent must be non-null.
            Parent.Hide();
        }
        private void _yellowKeysList_SelectionChanged(object sender, EventArgs e)
        {
            EnableHighlightButton();
        }
        /// <summary>
        /// Only the heading checkbox (row 0, column 0) acts: it flips the stored value itself
        /// instead of reading the checkbox's edit state, then copies the new value to every item
        /// row and clears their cell read-only flags, which raises CellValueChanged for each
        /// changed row.
        /// </summary>
        private void _filterList_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                DataGridView grid = (DataGridView)sender;
                if (e.RowIndex != 0)
                    return;
                grid.Rows[e.RowIndex].Cells[0].Value = !(bool)grid.Rows[e.RowIndex].Cells[0].Value;
                for (int it = 1; it < grid.Rows.Count; it++)
                {
                    grid.Rows[it].Cells[0].ReadOnly = false;
                    grid.Rows[it].Cells[0].Value = grid.Rows[e.RowIndex].Cells[0].Value;
                }
            }
        }
        private void MarketPlayerModelTypePicker_VisibleChanged(object sender, EventArgs e)
        {
            // Acts only when the control becomes visible, not when it hides.
            if (this.Visible)
            {
                RefreshOneCheckboxGroup(_marketList, _checkedYellowKeys);
                RefreshOneCheckboxGroup(_playerList, _checkedPlayers);
                RefreshOneCheckboxGroup(_modelTypeList, _checkedModelTypes);
            }
        }
    }
    /// <summary>
    /// Handler signature for FilterUpdated; the picker passes itself and empty EventArgs.
    /// </summary>
    public delegate void FilterUpdatedEvent(object sender, EventArgs e);
}
