using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Talrotro.OfficeTools.AppDataPersistence;
using Talrotro.OfficeTools.DataModel;
using Talrotro.Stubs.WebServices;
using Xunit;

namespace Talrotro.Tests
{
    public class OfficeToolsTests
    {
        private const string SettingsKey = @"Software\Talrotro L.P.\Office Tools\Settings";

        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void PersistentData_RoundTripsThroughTheWebService()
        {
            int port = FreePort();
            using (LocalWebServices server = new LocalWebServices(port))
            {
                server.Start();
                string url = "http://127.0.0.1:" + port + "/AppDataPersistence.asmx";
                string id = AppDataId.DataId(AppDataId.DataType.OfficeToolsFavorites);

                IPersistentData data = PersistentData.Factory(id, url);
                Assert.Equal(0, data.Count);
                data["fields"] = new[] { "PX_LAST", "NAME" };
                data["screen"] = 2;
                data.PersistToDatabase();
                data["screen"] = null;
                data.PersistToDatabase();

                IPersistentData reloaded = PersistentData.Factory(id, url);
                Assert.Equal(1, reloaded.Count);
                Assert.Equal(new[] { "PX_LAST", "NAME" }, (string[])reloaded["fields"]);

                // A loaded value set to null and saved reads back as null.
                reloaded["fields"] = null;
                reloaded.PersistToDatabase();
                Assert.Null(reloaded["fields"]);
            }
        }

        [Fact]
        public void FavoriteFields_KeepEachFieldOnceAndTellEveryChange()
        {
            FavoriteFieldsModel favorites = new FavoriteFieldsModel();
            var changes = new System.Collections.Generic.List<string>();
            favorites.FavoriteFieldsStateChanged += (sender, e) =>
            {
                FavoriteFieldsModelEventArgs change = (FavoriteFieldsModelEventArgs)e;
                changes.Add(change.Action + " " + change.CategoryName + " " + string.Join(",", change.Mnemonics) + (change.BASServicePersist ? " persist" : ""));
            };

            Assert.True(favorites.AddCategory("Prices", new System.Collections.Generic.List<string> { "PX_LAST" }));
            Assert.False(favorites.AddCategory("Prices", new System.Collections.Generic.List<string> { "BID" }));
            favorites.AddFields("Prices", new System.Collections.Generic.List<string> { "PX_LAST", "BID" }, false);
            favorites.RemoveField("Prices", "PX_LAST");

            Assert.Equal(new[] { "BID" }, favorites.GetFieldMnemonics("Prices"));
            Assert.Null(favorites.GetFieldMnemonics("Volumes"));
            Assert.Equal(new[] { "AddCategory Prices  persist", "AddField Prices BID", "RemoveField Prices PX_LAST" }, changes);
        }

        [Fact]
        public void FundamentalsModel_TellsWhichPartChanged()
        {
            FundamentalsFieldsModel model = new FundamentalsFieldsModel();
            var changes = new System.Collections.Generic.List<FundamentalsFieldsModelProperty>();
            model.UpdateModel += (sender, e) => changes.Add(((FundamentalsFieldsModelEventArgs)e).Property);

            model.TemplateHeirarchy = new System.Collections.Generic.List<FundamentalsTemplateHeirarchy>();
            model.SelectedTemplates.Add(new SelectedFundamentalsTemplate { Template = new FundamentalsTemplate { Id = 1, Name = "Income" } });

            Assert.Equal(new[] { FundamentalsFieldsModelProperty.TemplateHeirarchy, FundamentalsFieldsModelProperty.SelectedTemplates }, changes.ToArray());
            Assert.Equal("Income", model.SelectedTemplates.Templates.Single().Template.Name);
        }

        [Fact]
        public void SmartTagModel_EditsAUserMenuAndResetsItToTheDefault()
        {
            SmartTagMenu defaults = SmartTagMenuSerializer.DefaultMenu;
            SmartTagModel model = new SmartTagModel(Talrotro.Api.DataTypes.MARKETSECTOR.Equity, null, defaults, SmartTagMenuSerializer.RecommendedFunctions, new Setting<bool>());
            Assert.Equal(defaults.EquityMenuItem, model.SelectedMenu.MarketSectorMenuItems);
            Assert.Equal(defaults.Screen, model.UserMenus.Screen);

            model.SelectedMenu.Add("Options");
            model.CurrentMarketSector = Talrotro.Api.DataTypes.MARKETSECTOR.Corp;
            Assert.Null(model.UserMenus.CorpMenuItem);
            model.CurrentMarketSector = Talrotro.Api.DataTypes.MARKETSECTOR.Equity;
            Assert.Equal(defaults.EquityMenuItem.Concat(new[] { "Options" }), model.UserMenus.EquityMenuItem);
            Assert.Equal(model.UserMenus.EquityMenuItem, model.SelectedMenu.MarketSectorMenuItems);

            model.ResetMenu();
            Assert.Null(model.UserMenus.EquityMenuItem);
            Assert.Equal(defaults.EquityMenuItem, model.SelectedMenu.MarketSectorMenuItems);
            Assert.NotSame(defaults.EquityMenuItem, model.SelectedMenu.MarketSectorMenuItems);
            Assert.Throws<System.ArgumentException>(() => model.SelectedScreen = 5);
        }

        [Fact]
        public void Scenarios_GiveTheFieldsOfTheChosenPathAndFilterOverrides()
        {
            var config = new System.Collections.Specialized.NameValueCollection { { "RootMetadataFolder", FieldMetadataTests.CopyShippedFieldTable() } };
            Talrotro.Api.Metadata.IFieldFactory fields = Talrotro.Api.Metadata.MetadataServiceFactory.GetService(Talrotro.Api.Metadata.MetadataServiceType.LocalApiDatabase, config).GetFieldFactory(60000);
            ScenarioSelectionModel model = new ScenarioSelectionModel(ScenariosSerializer.SampleScenarios, mnemonic => fields[mnemonic]);

            Assert.Equal(new[] { "ASK", "ASK_SIZE" }, model.GetFieldList(false, new System.Collections.Generic.List<int> { 0, 1 }).Select(f => f.Mnemonic));
            Assert.Equal(new[] { "PX_LAST", "PX_VOLUME" }, model.GetFieldList(null, new System.Collections.Generic.List<int> { 0, 2, 0 }).Select(f => f.Mnemonic));
            Assert.Equal(new[] { Talrotro.Api.DataTypes.MARKETSECTOR.Equity, Talrotro.Api.DataTypes.MARKETSECTOR.Index }, model.ApplicableMarketSectors);
            Assert.Empty(model.GetFilteredOverrides(new[] { fields["CRNCY"] }));
            Assert.Throws<System.ArgumentException>(() => model.GetFieldList(null, new System.Collections.Generic.List<int> { 0 }));
            Assert.Throws<System.InvalidOperationException>(() => ScenariosSerializer.DeserilializeScenarios(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<Scenarios xmlns=\"http://www.talrotro.com/api/excel/scenario\"><MarketSectorCategory Name=\"x\"><YellowKey>Equity</YellowKey></MarketSectorCategory></Scenarios>"))));
        }

        private sealed class Client : Talrotro.OfficeTools.CLRHost.IClient
        {
            public void AsyncInvokeAction(Talrotro.OfficeTools.CLRHost.IAsyncInvokeReturn callback, string[] parameters) { }
        }

        [Fact]
        public void AboutBox_ShowsTheBuildWhenTheHostOpensIt()
        {
            using (System.Windows.Forms.Form spreadsheet = new System.Windows.Forms.Form())
            using (Talrotro.OfficeTools.AboutBox.AboutBox about = new Talrotro.OfficeTools.AboutBox.AboutBox())
            {
                spreadsheet.Show();
                string[] closedWith = null;
                about.OnDeactivateAction += parameters => closedWith = parameters;
                about.InitializeAction(new Client(), spreadsheet.Handle, "ABOUT");
                about.ActivateAction(new string[0]);

                var labels = about.Controls[0].Controls.Cast<System.Windows.Forms.Control>().ToDictionary(c => c.Name, c => c.Text);
                Assert.EndsWith(" - Build " + Talrotro.OfficeTools.BuildInfo.BuildInfoUtil.Version.Build, labels["_versionLabel"]);
                Assert.Equal("Market Data", labels["_serialNumber"]);
                about.DeactivateAction();
                Assert.NotNull(closedWith);
            }
        }

        private static T Find<T>(System.Windows.Forms.Control parent, string name) where T : System.Windows.Forms.Control
        {
            foreach (System.Windows.Forms.Control child in parent.Controls)
            {
                if (child.Name == name)
                    return (T)child;
                T found = Find<T>(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void OptionsDialog_SavesItsTabsOnOkAndNothingOnCancel()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                key.SetValue("BdpUpdate", "1");
            try
            {
                foreach (string button in new[] { "_cancelButton", "_okButton" })
                {
                    using (System.Windows.Forms.Form spreadsheet = new System.Windows.Forms.Form())
                    using (var options = new Talrotro.OfficeTools.OptionsDialog.MarketData.OptionsTool())
                    {
                        spreadsheet.Show();
                        options.InitializeAction(new Client(), spreadsheet.Handle, "OPTIONS");
                        options.ActivateAction(new[] { "Book1.xls" });
                        options.Show(spreadsheet);
                        Find<System.Windows.Forms.CheckBox>(options, "_BDPCheckBox").Checked = false;
                        Find<System.Windows.Forms.Button>(options, button).PerformClick();

                        Assert.Equal(button == "_okButton" ? "0" : "1", Registry.CurrentUser.OpenSubKey(SettingsKey).GetValue("BdpUpdate"));
                    }
                }
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                    key.DeleteValue("BdpUpdate", false);
            }
        }

        [Fact]
        public void WizardControls_FollowTheirRules()
        {
            using (System.Windows.Forms.Form host = new System.Windows.Forms.Form())
            {
                var grid = new WizardControls.SecuritySpreadRatioGridUserControl();
                var yellowKey = new WizardControls.YellowKeyPicker1();
                host.Controls.Add(grid);
                host.Controls.Add(yellowKey);
                host.Show();

                grid.AddSecurity(new Talrotro.Api.DataTypes.Security("IBM US Equity"));
                grid.IsTwoSecuritySpread = true;
                grid.AddSecurity(new Talrotro.Api.DataTypes.Security("VOD LN Equity"));
                var rows = Find<System.Windows.Forms.DataGridView>(grid, "dataGridViewSecuritySpreadRatio").Rows;
                Assert.Equal(new object[] { "None", "" }, new[] { rows[0].Cells[1].Value, rows[0].Cells[2].Value });
                Assert.Equal(new object[] { "Spread", "SPX Index" }, new[] { rows[1].Cells[1].Value, rows[1].Cells[2].Value });

                yellowKey.SetApplicableMarketSectorList(new SecuritySectorModel(Talrotro.Api.DataTypes.MARKETSECTOR.Equity));
                Assert.True(yellowKey.DoesTickerIncludeYellowKey("IBM US Equity"));
                Assert.False(yellowKey.DoesTickerIncludeYellowKey("IBM US"));
                yellowKey.SetYellowKeyByTicker("T 2 05/15/30 Govt");
                Assert.Equal(Talrotro.Api.DataTypes.MARKETSECTOR.Govt, yellowKey.SelectedMarketSector);

                // The range picker fills the host while a range is picked, then goes back and tells the new range.
                var box = new System.Windows.Forms.GroupBox();
                var picker = new WizardControls.RangePicker();
                var sheet = new Selector();
                picker.Location = new System.Drawing.Point(10, 20);
                box.Controls.Add(picker);
                host.Controls.Add(box);
                picker.Init("Sheet1!A1");
                picker.Init(sheet, host, box, new WizardControls.WizardErrorProvider());
                int changes = 0;
                picker.ValueChanged += (sender, e) => changes++;
                var button = Find<System.Windows.Forms.Button>(picker, "_pickerButton");
                var size = picker.Size;
                button.PerformClick();
                Assert.True(picker.Collapsed);
                Assert.Same(host, picker.Parent);
                Assert.False(host.Controls.Contains(box));
                sheet.Selected("Sheet1!B2:C5");
                button.PerformClick();
                Assert.Same(box, picker.Parent);
                Assert.Equal("Sheet1!B2:C5", picker.Range);
                Assert.Equal(1, changes);
                Assert.Null(sheet.Selected);
                // Expanded, it is laid out as before, its button inside it, so it can be collapsed again.
                Assert.Equal(size, picker.Size);
                Assert.True(new System.Drawing.Rectangle(System.Drawing.Point.Empty, picker.Size).Contains(button.Bounds));
            }
        }

        private sealed class Selector : WizardControls.IRangePickerSelector
        {
            public WizardControls.RangeSelectedHandler Selected;
            public void StartSelector(WizardControls.RangeSelectedHandler rangeSelected) { Selected = rangeSelected; }
            public void StopSelector() { Selected = null; }
            public void StartImportRange(string range, WizardControls.RangeImportedHandler rangeImported) { rangeImported(range); }
        }

        [Fact]
        public void VersionComparer_FindsAStagedVersionUntilItIsInstalled()
        {
            Setting<string> current = new Setting<string> { Value = "" }, waiting = new Setting<string> { Value = "" };
            var comparer = new Talrotro.OfficeTools.VersionManager.BrivelorVersionComparer(new Talrotro.OfficeTools.VersionManager.BrivelorVersionRetriever(current, waiting));

            Assert.False(comparer.IsUpdateWaiting);
            waiting.Value = "3.1.0.0";
            Assert.True(comparer.IsUpdateWaiting);
            Assert.Equal("3.1.0.0", comparer.Waiting);
            comparer.Updated();
            Assert.Equal("3.1.0.0", current.Value);
            Assert.False(comparer.IsUpdateWaiting);
        }

        [Fact]
        public void VersionCheck_TellsOfAStagedUpdateAndTheUserOfNone()
        {
            Setting<bool> checkForUpdates = new Setting<bool>();
            Setting<string> checkTime = new Setting<string> { Value = "not a time" }, current = new Setting<string> { Value = "3.0.0.0" }, waiting = new Setting<string> { Value = "" };
            Func<TimeSpan> untilNextCheck = () => DateTime.Parse(checkTime.Value, System.Globalization.CultureInfo.InvariantCulture) - DateTime.Now;
            using (System.Windows.Forms.Form parent = new System.Windows.Forms.Form())
            {
                parent.Show();
                var versionCheck = new Talrotro.OfficeTools.VersionManager.BrivelorVersionCheck(parent, checkForUpdates, checkTime,
                    new Talrotro.OfficeTools.VersionManager.BrivelorVersionRetriever(current, waiting), new Talrotro.OfficeTools.VersionManager.BrivelorVersionRetriever(new Setting<string>(), new Setting<string>()));
                Assert.False(versionCheck.DisplayAsMenu);
                versionCheck.Start();
                Assert.InRange(untilNextCheck(), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10));
                try
                {
                    // The timer's check tells nothing when there is no update; the user's does.
                    versionCheck.CheckForUpdate(versionCheck, EventArgs.Empty);
                    Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>(), form => form.Visible && form is Talrotro.OfficeTools.VersionManager.NotifyForm);
                    versionCheck.Trigger(parent, EventArgs.Empty);
                    var notify = System.Windows.Forms.Application.OpenForms.OfType<Talrotro.OfficeTools.VersionManager.NotifyForm>().Single();
                    Assert.StartsWith("Your version of Talrotro for Excel is up to date.", Find<System.Windows.Forms.Label>(notify, "labelMsg").Text);

                    waiting.Value = "3.1.0.0";
                    versionCheck.CheckForUpdate(versionCheck, EventArgs.Empty);
                    Assert.True(notify.Visible);
                    Assert.StartsWith("Your version of Talrotro for Excel is out of date.", Find<System.Windows.Forms.Label>(notify, "labelMsg").Text);
                    Assert.InRange(untilNextCheck(), TimeSpan.FromHours(23.9), TimeSpan.FromHours(24));
                    Assert.True(versionCheck.DisplayAsMenu);
                    Assert.True(checkForUpdates.Value);
                    notify.Dispose();
                }
                finally
                {
                    versionCheck.Stop();
                }
            }
        }

        [Fact]
        public void RegistrySettings_SaveReadAndFallBackOnBadValues()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.DeleteValue("BdhUpdate", false);
                key.SetValue("TsapiSystem", "NoSuchSystem");
            }
            try
            {
                Assert.False(RegistrySettings.BdhUpdate.Value);
                RegistrySettings.BdhUpdate.Value = true;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
                    Assert.Equal("1", key.GetValue("BdhUpdate"));
                Assert.True(RegistrySettings.BdhUpdate.Value);
                Assert.Equal(TsapiSystemSetting.Production, RegistrySettings.TsapiSystem.Value);
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                {
                    key.DeleteValue("BdhUpdate", false);
                    key.DeleteValue("TsapiSystem", false);
                }
            }
        }
    }
}
