/*
 * Shows an about dialog that paints a tiled background image and, when the form loads, fills in a
 * terminal serial number, a build date, a version string and a data dictionary version. The Load
 * handler has two paths. A market-data build gets a resource string as the serial and no version
 * prefix. Any other build reads the serial through BBCert and starts MarketDataAdapter to read a
 * table version. The background brush is created only by the parameterless constructor and is
 * disposed when the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Talrotro.OfficeTools.AboutBox.Properties;
using Talrotro.OfficeTools.BuildInfo;
using Talrotro.OfficeTools.CLRHost;
using Talrotro.Api;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using Talrotro.Util;

namespace Talrotro.OfficeTools.AboutBox
{
    public class AboutBox : ToolBase
    {
        private readonly TextureBrush backBrush;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel _parentGroupBox;
        private System.Windows.Forms.Label _copyright;
        private System.Windows.Forms.Button _OKButton;
        private System.Windows.Forms.Label _serialNumber;
        private System.Windows.Forms.Label _versionLabel;
        private Label ultraLabel1;
        private Label ultraLabel2;
        private Label ultraLabel3;
        private Label ultraLabel4;
        private Label ultraLabel5;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label _bbfieldsVersionLabel;
        private Button buttonDiagnostics;

        /// <summary>
        /// Constructor for use by the manual ToolBase creation code path
        /// </summary>
        public AboutBox()
        {
            InitializeComponent();
            backBrush = new TextureBrush(Properties.Resources.BackgroundImage, WrapMode.Tile);
        }

        /// <summary>
        /// Constructor for use by the semiautomatic CommandLoadTool/CommandShowTool creation code path
        /// </summary>
        public AboutBox(IClient client, IntPtr owner, string toolID)
            : base(client, owner, toolID)
        {
            // backBrush is not assigned here, so forms built this way take the base painting
            // branch in OnPaintBackground.
            InitializeComponent();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Use a TextureBrush to paint the background
            if (backBrush != null)
            {
                // Filling only the clip rectangle repaints just the invalidated area, and
                // WrapMode.Tile repeats the image across it.
                e.Graphics.FillRectangle(backBrush, e.ClipRectangle);
            }
            else
            {
                base.OnPaintBackground(e);
            }
        }

        private void AboutBox_Load(object sender, EventArgs e)
        {
            bool relindata;
            relindata = BuildInfoUtil.IsMarketDataBuild;

            // Stays true unless the serial read completes, and in that case the fallback text
            // below is used.
            bool dbg = true;

            // Terminal serial number set to "Not available" if
            // the certificate or its registry entry is not found
            if (relindata)
            {
                _serialNumber.Text = Properties.Resources.MarketData;
            }
            else
            {
                BBCert bbc = new BBCert();
                // Only InvalidOperationException and ArgumentException, which BBCert throws for a
                // missing registry key or value, are caught here; any other exception leaves Load.
                try
                {
                    string serial = bbc.TerminalSerialNumber;
                    // The serial is appended to whatever text the label already holds from the
                    // resources.
                    _serialNumber.Text = _serialNumber.Text + serial;
                    dbg = false;
                }
                catch (System.InvalidOperationException)
                {
                }
                catch (System.ArgumentException)
                {
                }
                if (dbg)
                {
                    _serialNumber.Text = "Not available";
                }
            }

            string date;

            String cBuildInfoDesc = BuildInfoUtil.Description;
            // An empty description means no recorded build date, so the date shown is the last
            // write time of the executing assembly's file.
            if (cBuildInfoDesc.Length == 0)
            {
                Assembly oCurAssembly = Assembly.GetExecutingAssembly();
                DateTime LastBuildDate = File.GetLastWriteTime(oCurAssembly.Location);
                date = FormatDate(LastBuildDate);
            }
            else
            {
                // The description is read in month.day.year order, with parts 0, 1 and 2 giving
                // month, day and year; fewer than three parts or non-numeric parts throw here.
                string[] sBuildInfoDate = cBuildInfoDesc.Split('.');
                DateTime d = new DateTime(Convert.ToInt32(sBuildInfoDate[2]), Convert.ToInt32(sBuildInfoDate[0]), Convert.ToInt32(sBuildInfoDate[1]));
                date = FormatDate(d);
            }

            var version = BuildInfoUtil.Version;

            string strVersion = "";
            if (!relindata)
            {
                // A second tool parameter, when present, is shown in place of the API version.
                if (_parameters.Length > 1)
                    strVersion = _parameters[1];
                else
                    strVersion = "v" + APIVersionInfo.APIVersion;
                strVersion += " - ";

                MarketDataAdapter.Startup();

                _bbfieldsVersionLabel.Text = "API Data Dictionary Version - " + MarketDataAdapter.FieldTable["XX_TABLE_VERSION"].Description;
            }

            // For market-data builds strVersion stays empty, so the label holds only the date
            // followed by " - Build " and the build number.
            _versionLabel.Text = strVersion + date
                                 + " - Build " + version.Build;
        }

        private static string FormatDate(DateTime d)
        {
            string date;
            string resourceLanguage = LanguageUtil.GetCultureLanguage(CultureInfo.CurrentUICulture.Name);
            // An empty result means no resource language matched the UI culture, so the long date
            // pattern of the current culture is used.
            if (resourceLanguage != "")
            {
                CultureInfo ci = CultureInfo.GetCultureInfo(resourceLanguage);
                date = String.Format(ci, "{0:D}", d);
            }
            else
            {
                date = d.ToLongDateString();
            }
            return date;
        }

        private void _OKButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void AboutBox_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (backBrush != null)
            {
                backBrush.Dispose();
            }
        }

        private void buttonDiagnostics_Click(object sender, EventArgs e)
        {
            // The dialog closes before the process starts, and the executable is looked up in the
            // folder of the module that declares this method rather than the working directory.
            Close();
            var diagnosticsPath = new ProcessStartInfo();
            var dllpathtest = Path.GetDirectoryName(MethodBase.GetCurrentMethod().DeclaringType.Module.FullyQualifiedName);
            diagnosticsPath.FileName = Path.Combine(dllpathtest, "bxladiag.exe");
            Process.Start(diagnosticsPath);
        }

        #region Windows controls code

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose call, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls from localized resources and wires Load, FormClosed and both button
        /// handlers; the suspend and resume calls bracket the additions so layout runs once.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            _parentGroupBox = new System.Windows.Forms.Panel();
            this._bbfieldsVersionLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.ultraLabel3 = new System.Windows.Forms.Label();
            this.ultraLabel4 = new System.Windows.Forms.Label();
            this.ultraLabel5 = new System.Windows.Forms.Label();
            this.ultraLabel2 = new System.Windows.Forms.Label();
            this.ultraLabel1 = new System.Windows.Forms.Label();
            _versionLabel = new System.Windows.Forms.Label();
            _serialNumber = new System.Windows.Forms.Label();
            _OKButton = new System.Windows.Forms.Button();
            _copyright = new System.Windows.Forms.Label();
            this.buttonDiagnostics = new System.Windows.Forms.Button();
            _parentGroupBox.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _parentGroupBox
            // 
            _parentGroupBox.BackColor = System.Drawing.Color.Transparent;
            _parentGroupBox.Controls.Add(this.buttonDiagnostics);
            _parentGroupBox.Controls.Add(this._bbfieldsVersionLabel);
            _parentGroupBox.Controls.Add(this.flowLayoutPanel1);
            _parentGroupBox.Controls.Add(this.ultraLabel2);
            _parentGroupBox.Controls.Add(this.ultraLabel1);
            _parentGroupBox.Controls.Add(_versionLabel);
            _parentGroupBox.Controls.Add(_serialNumber);
            _parentGroupBox.Controls.Add(_OKButton);
            _parentGroupBox.Controls.Add(_copyright);
            resources.ApplyResources(_parentGroupBox, "_parentGroupBox");
            _parentGroupBox.Name = "_parentGroupBox";
            // 
            // _bbfieldsVersionLabel
            // 
            resources.ApplyResources(this._bbfieldsVersionLabel, "_bbfieldsVersionLabel");
            this._bbfieldsVersionLabel.ForeColor = System.Drawing.Color.White;
            this._bbfieldsVersionLabel.Name = "_bbfieldsVersionLabel";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.ultraLabel3);
            this.flowLayoutPanel1.Controls.Add(this.ultraLabel4);
            this.flowLayoutPanel1.Controls.Add(this.ultraLabel5);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // ultraLabel3
            // 
            resources.ApplyResources(this.ultraLabel3, "ultraLabel3");
            this.ultraLabel3.ForeColor = System.Drawing.Color.Orange;
            this.ultraLabel3.Name = "ultraLabel3";
            // 
            // ultraLabel4
            // 
            resources.ApplyResources(this.ultraLabel4, "ultraLabel4");
            this.ultraLabel4.ForeColor = System.Drawing.Color.Orange;
            this.ultraLabel4.Name = "ultraLabel4";
            // 
            // ultraLabel5
            // 
            resources.ApplyResources(this.ultraLabel5, "ultraLabel5");
            this.ultraLabel5.ForeColor = System.Drawing.Color.Orange;
            this.ultraLabel5.Name = "ultraLabel5";
            // 
            // ultraLabel2
            // 
            resources.ApplyResources(this.ultraLabel2, "ultraLabel2");
            this.ultraLabel2.ForeColor = System.Drawing.Color.Orange;
            this.ultraLabel2.Name = "ultraLabel2";
            // 
            // ultraLabel1
            // 
            resources.ApplyResources(this.ultraLabel1, "ultraLabel1");
            this.ultraLabel1.ForeColor = System.Drawing.Color.White;
            this.ultraLabel1.Name = "ultraLabel1";
            // 
            // _versionLabel
            // 
            resources.ApplyResources(_versionLabel, "_versionLabel");
            _versionLabel.ForeColor = System.Drawing.Color.White;
            _versionLabel.Name = "_versionLabel";
            // 
            // _serialNumber
            // 
            resources.ApplyResources(_serialNumber, "_serialNumber");
            _serialNumber.ForeColor = System.Drawing.Color.White;
            _serialNumber.Name = "_serialNumber";
            // 
            // _OKButton
            // 
            _OKButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(_OKButton, "_OKButton");
            _OKButton.Name = "_OKButton";
            _OKButton.UseVisualStyleBackColor = false;
            _OKButton.Click += new System.EventHandler(this._OKButton_Click);
            // 
            // _copyright
            // 
            resources.ApplyResources(_copyright, "_copyright");
            _copyright.ForeColor = System.Drawing.Color.White;
            _copyright.Name = "_copyright";
            // 
            // buttonDiagnostics
            // 
            resources.ApplyResources(this.buttonDiagnostics, "buttonDiagnostics");
            this.buttonDiagnostics.Name = "buttonDiagnostics";
            this.buttonDiagnostics.UseVisualStyleBackColor = true;
            this.buttonDiagnostics.Click += new System.EventHandler(this.buttonDiagnostics_Click);
            // 
            // AboutBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(_parentGroupBox);
            this.HelpButton = false;
            this.Name = "AboutBox";
            this.Load += new System.EventHandler(this.AboutBox_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AboutBox_FormClosed);
            _parentGroupBox.ResumeLayout(false);
            _parentGroupBox.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
