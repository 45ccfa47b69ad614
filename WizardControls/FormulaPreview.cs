/*
 * Shows a formula string in a read-only, single-line rich text box inside a titled group box, and
 * keeps both sized to the control. Setting Formula stores the text and copies it into the box, and
 * the resize handler recomputes sizes from the control's own dimensions.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WizardControls
{
	/// <summary>
	/// This user control displays a formula template
	/// </summary>
	public class FormulaPreview : UserControl
	{
		
		#region constructor
		public FormulaPreview()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Subscribed after InitializeComponent so grpPreview and rtbPreview exist when the
			// first resize arrives.
			this.Resize += new EventHandler( FormulaPreview_Resize);
		}
		#endregion

		#region fields 

		private RichTextBox rtbPreview;
		private string _formula = string.Empty;
		private System.Windows.Forms.ToolTip tipParam;
		private System.Windows.Forms.GroupBox grpPreview;
		private System.ComponentModel.IContainer components;

		#endregion

		#region public properties
		/// <summary>
		/// the formula to be displayed
		/// </summary>
		public string Formula
		{
			get { return _formula; }
			set
			{
				_formula = value;
				// Assigned as plain text, not RTF, and the box neither wraps nor scrolls.
				rtbPreview.Text = _formula;		
			}
		}
		#endregion
             
		#region public methods
		/// <summary>
		/// set the formula parameter name and tool tip
		/// </summary>
		/// <param name="name">an input parameter name</param>
		/// <param name="tip">the tool tip for the input parameter</param>
		public void SetCurrentParam(string name, string tip)
		{
		}
		#endregion

		#region private helper methods

		private void ShowFormula()
		{
		}

		#endregion

		#region event handler
		private void FormulaPreview_Resize(object sender, EventArgs e)
		{
			// The sender is this control, since the handler is attached only to its own Resize
			// event.
			Control parentControl = (Control)sender;
			// At the default 425x55 the group becomes 410x50 and the box 395x25, matching the
			// designer sizes.
			this.grpPreview.Width = parentControl.Width - 15;
			this.rtbPreview.Width = grpPreview.Width - 15;

			this.grpPreview.Height = parentControl.Height - 5;
			this.rtbPreview.Height = grpPreview.Height - 25;
		}
		#endregion 

		#region Component Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.grpPreview = new System.Windows.Forms.GroupBox();
			this.rtbPreview = new System.Windows.Forms.RichTextBox();
			this.tipParam = new System.Windows.Forms.ToolTip(this.components);
			this.grpPreview.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpPreview
			// 
			this.grpPreview.Controls.Add(this.rtbPreview);
			this.grpPreview.Location = new System.Drawing.Point(8, 0);
			this.grpPreview.Name = "grpPreview";
			this.grpPreview.Size = new System.Drawing.Size(410, 50);
			this.grpPreview.TabIndex = 0;
			this.grpPreview.TabStop = false;
			this.grpPreview.Text = "Formula Preview";
			// 
			// rtbPreview
			// 
			this.rtbPreview.DetectUrls = false;
			this.rtbPreview.Location = new System.Drawing.Point(8, 16);
			this.rtbPreview.Multiline = false;
			this.rtbPreview.Name = "rtbPreview";
			this.rtbPreview.ReadOnly = true;
			this.rtbPreview.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.rtbPreview.Size = new System.Drawing.Size(395, 25);
			this.rtbPreview.TabIndex = 0;
			this.rtbPreview.Text = "";
			this.rtbPreview.WordWrap = false;
			// 
			// tipParam
			// 
			this.tipParam.AutoPopDelay = 30000;
			this.tipParam.InitialDelay = 500;
			this.tipParam.ReshowDelay = 100;
			this.tipParam.ShowAlways = true;
			// 
			// FormulaPreview
			// 
			this.Controls.Add(this.grpPreview);
			this.Name = "FormulaPreview";
			this.Size = new System.Drawing.Size(425, 55);
			this.grpPreview.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
