/*
 * A text box with a toggle button edits a range string, and the control also serves as a
 * DataGridView cell editor. The first click collapses it: it saves its parent and placement, swaps
 * the host's top-level group box for itself docked to fill, and starts the selector, whose
 * callback writes picked ranges into Range. The next click stops the selector and puts the group
 * box and this control back where they were. Init with the selector, host and group box must run
 * before any click, because the collapse and restore steps use them without checks. While
 * collapsed, text changes mark the grid cell dirty but do not raise ValueChanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WizardControls
{
	public class RangePicker : System.Windows.Forms.UserControl, IDataGridViewEditingControl
	{
		private System.Windows.Forms.TextBox _rangeText;
		private System.Windows.Forms.Button _pickerButton;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ImageList _imageList;
		private IRangePickerSelector _rangePickerSelector;
		private Control _host;
		private Control _topLevelGroupBox;
		private WizardErrorProvider _errorProvider;
		private Control _saveParent;
		private Point _saveLocation;
		private Size _saveSize;
		private bool _listen;
		private bool _collapsed;

		// The last known range when not collapsed, if _lastRange != Range,
		// the range has been changed since our last visit, thus giving us notice
		private string _lastRange;

		/// <summary>
		/// Set on every text change and exposed as EditingControlValueChanged, so the grid can read
		/// and clear it.
		/// </summary>
		private bool valueChanged = false;

		public RangePicker()
		{
			InitializeComponent();
			_listen = false;
			_collapsed = false;
		}

		public bool Listen
		{
			get
			{
				return _listen;
			}
		}

		public bool Collapsed
		{
			get
			{
				return _collapsed;
			}
		}

		/// <summary>
		/// The text is set before the baseline, so the TextChanged it fires may raise ValueChanged,
		/// while the next expansion compares against this value.
		/// </summary>
		public void Init(string range)
		{
			_rangeText.Text = range;
			_lastRange = range;
		}

		public string Range
		{
			get { return _rangeText.Text; }
			set { _rangeText.Text = value; }
		}

		public void Init(IRangePickerSelector iRangePickerSelector, Control host, Control topLevelGroupBox, WizardErrorProvider errorProvider)
		{
			_rangePickerSelector = iRangePickerSelector;
			_host = host;
			_topLevelGroupBox = topLevelGroupBox;
			_errorProvider = errorProvider;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RangePicker));
			this._rangeText = new System.Windows.Forms.TextBox();
			this._pickerButton = new System.Windows.Forms.Button();
			_imageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// _rangeText
			// 
			this._rangeText.Dock = System.Windows.Forms.DockStyle.Fill;
			this._rangeText.Location = new System.Drawing.Point(0, 0);
			this._rangeText.Name = "_rangeText";
			this._rangeText.Size = new System.Drawing.Size(60, 20);
			this._rangeText.TabIndex = 0;
			this._rangeText.TextChanged += new System.EventHandler(_rangeText_TextChanged);
			// 
			// _pickerButton
			// 
			this._pickerButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this._pickerButton.ImageIndex = 0;
			this._pickerButton.ImageList = this._imageList;
			this._pickerButton.Location = new System.Drawing.Point(38, 1);
			this._pickerButton.Name = "_pickerButton";
			this._pickerButton.Size = new System.Drawing.Size(21, 19);
			this._pickerButton.TabIndex = 1;
			this._pickerButton.TabStop = false;
			this._pickerButton.Click += new System.EventHandler(this._pickerButton_Click);
			//
			// _imageList
			//
			_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer) resources.GetObject("_imageList.ImageStream"));
			_imageList.TransparentColor = System.Drawing.Color.Transparent;
			_imageList.Images.SetKeyName(0, "RangePicker_unpushed.bmp");
			_imageList.Images.SetKeyName(1, "RangePicker_pushed.bmp");
			// 
			// RangePicker
			// 
			this.Controls.Add(this._pickerButton);
			this.Controls.Add(this._rangeText);
			this.Name = "RangePicker";
			this.Size = new System.Drawing.Size(60, 21);
			this.Enter += new System.EventHandler(this.RangePicker_Enter);
			this.Leave += new System.EventHandler(this.RangePicker_Leave);
			this.Resize += new System.EventHandler(this.RangePicker_Resize);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion

		public delegate void ValueChangedHandler(object sender, EventArgs e);
		public event ValueChangedHandler ValueChanged;

		public class CollapseEventArgs : EventArgs
		{
			private readonly bool collapsed;
			public CollapseEventArgs(bool collapsed)
			{
				this.collapsed = collapsed;
			}
			public bool Collapsed
			{
				get
				{
					return collapsed;
				}
			}
		}
		
		public delegate void CollapseChangedHandler(object sender, CollapseEventArgs e);
		public event CollapseChangedHandler CollapseChanged;

		private void _pickerButton_Click(object sender, System.EventArgs e)
		{
			_collapsed = !_collapsed;
			// Listening follows the collapsed state during selection, and Enter and Leave do not
			// touch it then.
			_listen = _collapsed;
			if (_collapsed)
				_pickerButton.ImageIndex = 1;
			else
				_pickerButton.ImageIndex = 0;
			CollapsedWindow(_collapsed);

			if (!_collapsed)
			{
				// Example: Init("A1"), collapse, and the selector writes "B2". ValueChanged was
				// held back while collapsed, so here "A1" != "B2" raises it once and moves the
				// baseline to "B2". An unchanged range raises CollapseChanged instead.
				if (_lastRange != Range)
				{
					_lastRange = Range;
					if (ValueChanged != null)
					{
						ValueChanged(sender, e);
					}
				}
				else
				{
					if (CollapseChanged != null)
					{
						CollapseChanged(sender, new CollapseEventArgs(_collapsed));
					}
				}
			}
		}

		private void CollapsedWindow(bool collapsed)
		{
			if (!collapsed)
			{
				// The selector stops before the layout is restored. Adding this control to its
				// saved parent also takes it off the host, since a control has one parent.
				_rangePickerSelector.StopSelector();
				_host.Controls.Add(_topLevelGroupBox);
				_saveParent.Controls.Add(this);
				// Dock goes back to None before Location and Size, because Fill would override
				// them.
				Dock = System.Windows.Forms.DockStyle.None;
				Location = _saveLocation;
				Size = _saveSize;
				PerformLayout();
				BringToFront();
				Focus();
				if (_errorProvider != null)
					_errorProvider.ContainerControlActivated();
			}
			else
			{
				// The restore branch reads these saved values. Toggling guarantees a collapse
				// always comes before a restore.
				_saveParent = Parent;
				_saveLocation = Location;
				_saveSize = Size;

				// Move this RangePicker to be a direct child 
				// of the host
				_host.Controls.Remove(_topLevelGroupBox);
				_host.Controls.Add(this);
				Location = new Point(0, 0);
				// Maximize the size of this RangePicker control
				Dock = System.Windows.Forms.DockStyle.Fill;

				// Each picked range goes through Range and fires TextChanged, which dirties the
				// grid cell but raises no ValueChanged while collapsed.
				RangeSelectedHandler OnRangeSelected = delegate(string range)
				{
					Range = range;
				};

				_rangePickerSelector.StartSelector(OnRangeSelected);
			}
		}

		public void HostImportButton_Click(RangeImportedHandler RangeImported)
		{
			_rangePickerSelector.StartImportRange(Range, RangeImported);
		}

		#region Generic Control Memebers

		private void RangePicker_Resize(object sender, EventArgs e)
		{
			Control c = (Control) sender;
			// Keeps a minimum width of 60 and a fixed height of 21, so a 40x30 resize becomes
			// 60x21. Setting the size here raises Resize again, and that second pass changes
			// nothing.
			if (c.Width < 60) c.Width = 60;
			c.Height = 21;
		}

		private void RangePicker_Enter(object sender, System.EventArgs e)
		{
			if (!_collapsed)
				_listen = true;
		}

		private void RangePicker_Leave(object sender, System.EventArgs e)
		{
			if (!_collapsed)
				_listen = false;
		}

		#endregion

		private void _rangeText_TextChanged(object sender, EventArgs e)
		{
			valueChanged = true;
			// Only set when the control is hosted as a grid editing control.
			if (EditingControlDataGridView != null)
				EditingControlDataGridView.NotifyCurrentCellDirty(true);

			if (!_collapsed)
			{
				if (ValueChanged != null)
				{
					ValueChanged(sender, e);
				}
			}
		}


		#region IDataGridViewEditingControl Members

		public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
		{
			this.Font = dataGridViewCellStyle.Font;
			
			this.ForeColor = dataGridViewCellStyle.ForeColor;
			this.BackColor = dataGridViewCellStyle.BackColor;
		}

		private DataGridView dataGridView = null;
		public DataGridView EditingControlDataGridView
		{
			get
			{
				return dataGridView;
			}
			set
			{
				dataGridView = value;
			}
		}

		public object EditingControlFormattedValue
		{
			get
			{
				return Range;
			}
			set
			{
				Range = value.ToString();
			}
		}

		private int rowIndex = -1;
		public int EditingControlRowIndex
		{
			get
			{
				return rowIndex;
			}
			set
			{
				rowIndex = value;
			}
		}

		public bool EditingControlValueChanged
		{
			get
			{
				return valueChanged;
			}
			set
			{
				valueChanged = value;
			}
		}

		public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
		{
			// Returning true for every key keeps keys such as the arrows in the text box instead
			// of letting the grid use them for navigation.
			return true;
		}

		public System.Windows.Forms.Cursor EditingPanelCursor
		{
			get
			{
				return Cursor;
			}
		}

		public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
		{
			return EditingControlFormattedValue;
		}

		public void PrepareEditingControlForEdit(bool selectAll)
		{
			// do nothing
		}

		public bool RepositionEditingControlOnValueChange
		{
			get
			{
				// The grid does not move the editor when the value changes.
				return false;
			}
		}

		#endregion
	}
}
