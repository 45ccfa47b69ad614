using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Talrotro.Api.DataTypes;
using Talrotro.OfficeTools.DataModel;
using WizardControls;

namespace WizardControls
{
	public class YellowKeyPicker1 : System.Windows.Forms.UserControl
	{
		private ArrayList listenToControls;
		private System.Windows.Forms.ComboBox _cmbYellowKeyPicker;

		static SecuritySectorModel StandardModel = new SecuritySectorModel(MARKETSECTOR.Equity);

		SecuritySectorModel _model = new SecuritySectorModel(MARKETSECTOR.Equity);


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
		private System.ComponentModel.Container components = null;

		public YellowKeyPicker1()
		{
			InitializeComponent();

			InitItemsList();

			_cmbYellowKeyPicker.KeyUp += new KeyEventHandler(ListenTo_KeyUp);

			listenToControls = new ArrayList();
		}

		public void SetApplicableMarketSectorList(SecuritySectorModel model)
		{
			_model = model;

			InitItemsList();
		}

		private void InitItemsList()
		{
			_cmbYellowKeyPicker.Items.Clear();
			
			string displayProp; 
			foreach(string item in YellowKeyListAdapter.ToStringArray(_model.AvailableSectors))
			{
				displayProp = item;
				_cmbYellowKeyPicker.Items.Add(displayProp);
			}

			SelectedMarketSector = _model.SelectedSector;
		}
		
		#region Control Maintenance

		/// <summary>
		/// Add a listener, so when when the specified control gets a YK shortcut, this YK control will change
		/// </summary>
		public void AddControl(Control listenTo)
		{
			if (null==listenTo)
				return;

			listenTo.KeyUp += new KeyEventHandler(ListenTo_KeyUp);
			listenToControls.Add(listenTo);
		}

		/// <summary>
		/// Remove a listener. 
		/// </summary>
		public void RemoveControl(Control dontListenTo)
		{
			if (null==dontListenTo)
				return;

			if (listenToControls.Contains(dontListenTo))
			{
				listenToControls.Remove(dontListenTo);
				dontListenTo.KeyUp -= new KeyEventHandler(ListenTo_KeyUp);
			}
		}

		private void ListenTo_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode >= Keys.F2 && e.KeyCode < Keys.F12)
			{
				MARKETSECTOR ms = YellowKeyListAdapter.AllStandard[e.KeyCode - Keys.F2];
				int index = Array.IndexOf(_model.AvailableSectors, ms);
				if (index >= 0)
					_cmbYellowKeyPicker.SelectedIndex = index;
				e.Handled = true;
			}
		}

		#endregion

		#region Methods

		public bool DoesTickerIncludeYellowKey(string strTicker)
		{
			string[] strtmp = strTicker.Trim().Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);

			string strTickYellowKey = "";
			string strTickerYellowKeyPrev = "";

			if (strtmp.Length < 2)
			{
				return false;
			}

			strTickYellowKey = strtmp[strtmp.Length - 1].Trim().ToUpper();
			if (strtmp.Length > 2)
			{
				strTickerYellowKeyPrev = strtmp[strtmp.Length - 2].Trim().ToUpper();
			}

			foreach(string strKey in YellowKeyListAdapter.ToStringArray(YellowKeyListAdapter.AllStandard))
			{
				if (strKey.ToUpper() == strTickYellowKey || strKey.ToUpper() == strTickerYellowKeyPrev)
				{
					return true;
				}
			}

			return false;
		}

		public void SetYellowKeyByTicker(string strTicker)
		{
			if (!_cmbYellowKeyPicker.Enabled) return;

			string[] strtmp = strTicker.Trim().Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
			if (strtmp.Length == 0) return;

			string strTickYellowKey = "";
			string strTickerYellowKeyPrev = "";
			string strYellowKeySelected = "";

			strTickYellowKey = strtmp[strtmp.Length - 1].Trim().ToUpper();
			if (strtmp.Length > 2)
			{
				strTickerYellowKeyPrev = strtmp[strtmp.Length - 2].Trim().ToUpper();
			}

			for (int i=0; i < _model.AvailableSectors.Length; ++i)
			{
				strYellowKeySelected = YellowKeyListAdapter.ToString(_model.AvailableSectors[i]);
				if (strYellowKeySelected.ToUpper() == strTickYellowKey || strYellowKeySelected.ToUpper() == strTickerYellowKeyPrev)
				{
					_cmbYellowKeyPicker.SelectedItem = _cmbYellowKeyPicker.Items[i];
				}
			}

		}
		#endregion

		// Accessors
		public MARKETSECTOR SelectedMarketSector
		{
			get
			{
				return _model.AvailableSectors[_cmbYellowKeyPicker.SelectedIndex];
			}
			set
			{
				int index = Array.IndexOf(_model.AvailableSectors, value);
				if (index >= 0)
					_cmbYellowKeyPicker.SelectedIndex = index;
			}
		}

		public object SelectedItem
		{
			get
			{
				return _cmbYellowKeyPicker.SelectedItem;
			}
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			_cmbYellowKeyPicker = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// _cmbYellowKeyPicker
			// 
			this._cmbYellowKeyPicker.Dock = System.Windows.Forms.DockStyle.Fill;
			this._cmbYellowKeyPicker.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbYellowKeyPicker.Location = new System.Drawing.Point(0, 0);
			this._cmbYellowKeyPicker.Name = "_cmbYellowKeyPicker";
			this._cmbYellowKeyPicker.Size = new System.Drawing.Size(136, 21);
			this._cmbYellowKeyPicker.TabIndex = 0;
			this._cmbYellowKeyPicker.SelectedIndexChanged += new System.EventHandler(this._cmbYellowKeyPicker_SelectedIndexChanged);
			// 
			// YellowKeyPicker1
			// 
			this.Controls.Add(this._cmbYellowKeyPicker);
			this.Name = "YellowKeyPicker1";
			this.Size = new System.Drawing.Size(136, 21);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Event Handlers
		private void UpdateSelectedSector(MARKETSECTOR sector)
		{
			_model.SelectedSector = sector;
		}
		#endregion

		private void _cmbYellowKeyPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateSelectedSector(SelectedMarketSector);
		}
	}

	public class ComboItem<T>
	{
		public const string DisplayMember = "DisplayProp";
		public const string ValueMember = "DataValueProp";

		private T dataValue;
		private string display;

		public ComboItem(T val, string display)
		{
			dataValue = val;
			this.display = display;
		}

		public T DataValue
		{
			get
			{
				return dataValue;
			}
			set
			{
				dataValue = value;
			}
		}
		public T DataValueProp
		{
			get
			{
				return DataValue;
			}
		}

		public string DisplayProp
		{
			get
			{
				return display;
			}
		}

		public override string ToString()
		{
			return display;
		}

	}

	
}
