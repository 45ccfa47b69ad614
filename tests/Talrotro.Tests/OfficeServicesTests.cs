using System;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Api.FieldsProxy;
using Talrotro.OfficeTools.DataModel;
using Talrotro.OfficeTools.DataModel.ArdService3;
using Talrotro.OfficeTools.DataModel.Xltsvsvc;
using Talrotro.Stubs.WebServices;
using Talrotro.Util.Report;
using Xunit;

namespace Talrotro.Tests
{
    /// <summary>The office data model's web-service jobs against the stand-in services on this machine.</summary>
    [Collection("Agent")]
    public class OfficeServicesTests
    {
        private const string ProxyKey = @"SOFTWARE\Talrotro L.P.\Connection Wizard";

        /// <summary>Runs the stand-in services and points the local proxy port setting at them.</summary>
        private static void WithServices(Action run)
        {
            int port = OfficeToolsTests.FreePort();
            using (LocalWebServices server = new LocalWebServices(port))
            {
                server.Start();
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProxyKey))
                    key.SetValue("Local HTTP Proxy Port", port);
                try
                {
                    run();
                }
                finally
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProxyKey))
                        key.DeleteValue("Local HTTP Proxy Port", false);
                }
            }
        }

        private static double Number(object cell)
        {
            return double.Parse((string)cell, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ReportService_GivesFundamentalsTransparencyAndDescriptions()
        {
            WithServices(() =>
            {
                Security ibm = new Security("IBM US Equity");
                IReportData grid;
                string company;
                FundamentalRequest fundamentals = new FundamentalRequest();
                ExtendedDateRange years = new ExtendedDateRange(new ExtendedDate(2022, 1, 1), new ExtendedDate(2023, 12, 31));
                Assert.Equal(0, fundamentals.Execute(ibm, TemplateLevelEnum.TalrotroFundamentals, 1, DisplayOrderEnum.Chronological, PeriodicityEnum.Annually,
                    null, FilingStatusEnum.Original, CalendarTypeEnum.Fiscal, null, years, out grid, out company));

                Assert.Equal("IBM Corp", company);
                Assert.Equal(4, grid.Columns);
                Assert.Equal(8, grid.Rows);
                Assert.Equal(new object[] { "Date:", "", "12/31/2022", "12/31/2023" }, new[] { grid[0, 0], grid[1, 0], grid[2, 0], grid[3, 0] });
                Assert.Equal(new object[] { "Gross Profit", "GROSS_PROFIT", "Original" }, new[] { grid[0, 4], grid[1, 4], grid[3, 1] });
                Assert.Equal(Number(grid[3, 2]) - Number(grid[3, 3]), Number(grid[3, 4]), 2);
                object revenue2023 = grid[3, 2];
                Assert.Equal("1|3|4", fundamentals.TransparencyMarker().Execute()[3, 4]);
                Assert.Equal("FY", fundamentals.TransparencyMarker().Execute()[3, 1]);

                // An as-reported grid has no mnemonic column.
                fundamentals.Execute(ibm, TemplateLevelEnum.AsReportedData, 1, DisplayOrderEnum.ReverseChronological, PeriodicityEnum.Quarterly,
                    "USD", FilingStatusEnum.Original, CalendarTypeEnum.Fiscal, ConsolidationLevelEnum.Consolidated, years, out grid, out company);
                Assert.Equal(9, grid.Columns);
                Assert.Equal("12/31/2023", grid[1, 0]);

                // Without a report: the error grid, with the company's short name from market data.
                Assert.Equal(102, fundamentals.Execute(ibm, TemplateLevelEnum.TalrotroFundamentals, 9, DisplayOrderEnum.Chronological, PeriodicityEnum.Annually,
                    null, FilingStatusEnum.Original, CalendarTypeEnum.Fiscal, null, years, out grid, out company));
                Assert.Equal("IBM Equity", company);
                Assert.Equal(new object[] { 2, 4, 102, "Unknown template 9" }, new[] { grid.Columns, grid.Rows, grid[1, 2], grid[1, 3] });
                Assert.Equal("9|0|5", fundamentals.TransparencyMarker().Execute()[0, 5]);

                string baseUrl;
                string[] labels, formulas, texts;
                Assert.Equal(0, new TransparencyRequest().Execute(ibm, TemplateLevelEnum.TalrotroFundamentals, 1, null, FilingStatusEnum.Original,
                    ConsolidationLevelEnum.Parent, "3", "2023", "FY", out baseUrl, out labels, out formulas, out texts));
                Assert.EndsWith("/transparency/1/3", baseUrl);
                Assert.Equal(new[] { "Revenue", "Cost of Revenue" }, labels);
                Assert.Equal(new[] { "+", "-" }, formulas);
                Assert.Equal(revenue2023, texts[0]);

                string description;
                Assert.Equal(0, new FieldDescriptionRequest().Execute(ibm, TemplateLevelEnum.TalrotroFundamentals, 1, null, FilingStatusEnum.Original,
                    ConsolidationLevelEnum.Parent, "3", "2023", "FY", out description));
                Assert.Equal("Gross Profit: Revenue less cost of revenue. ", description);
                Assert.Equal(105, new FieldDescriptionRequest().Execute(ibm, TemplateLevelEnum.TalrotroFundamentals, 1, null, FilingStatusEnum.Original,
                    ConsolidationLevelEnum.Parent, "99", "", "", out description));
                Assert.Equal("", description);
            });
        }

        [Fact]
        public void FieldsService_SearchesAndLooksUpTheFieldTable()
        {
            using (IFieldsServiceProxy fields = FieldServiceProxyFactory.GetFieldsServiceProxy())
            {
                FieldsServiceDesktopResponse found = fields.EndFieldsSearch(fields.BeginFieldsSearch(
                    new FieldsSearchSpecification { SearchText = "price bid", CategoryName = "Pricing" }, null, null));
                Assert.Contains("BID", found.Fields.Select(f => f.Mnemonic));
                Assert.All(found.Fields, f => Assert.Equal("Pricing", f.CategoryName));

                FieldsServiceDesktopResponse categories = fields.EndCategorySearch(fields.BeginCategorySearch(new CategorySearchSpecification { SearchText = "info" }, null, null));
                Assert.Equal(new[] { "Security Info" }, categories.Categories.Select(c => c.Name));

                FieldsServiceDesktopResponse looked = null;
                using (System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false))
                {
                    fields.BeginFieldsLookup(new FieldLookupSpecification { Mnemonics = new[] { "px_last", "NO_SUCH" } }, ar => { looked = fields.EndFieldsLookup(ar); done.Set(); }, null);
                    Assert.True(done.WaitOne(5000));
                }
                Assert.Equal("Closing price", looked.Fields.Single().Description);
                Assert.Equal("Unknown field: NO_SUCH", looked.Error);
            }
        }
    
        [Fact]
        public void TemplateService_GivesTheTemplateTree()
        {
            WithServices(() =>
            {
                DbgTemplateHeirarchy model = new DbgTemplateHeirarchy();
#pragma warning disable 618
                new DbgTemplateListRequestor().RequestTemplates(model, CultureInfo.GetCultureInfo("en-US"));
                Assert.Equal(new[] { "EQ_FUNDAMENTALS", "GOVT_CURVE" }, model.Templates.Select(t => t.name));
                Assert.Equal("EQ_FUNDAMENTALS", model.Categories["Equity"].SubCategories["Fundamentals"].Templates.Single().name);
                Assert.Equal("GOVT_CURVE", model.Categories["Currency"].Templates.Single().name);
                DbgTemplate curve = model.TemplatesByName["GOVT_CURVE"];
                Assert.Equal(new[] { "Economist", "Portfolio Manager / Pension Fund" }, curve.players);
                Assert.Equal(new[] { Talrotro.OfficeTools.DataModel.DbgService.ModelType.MonitorsTradeToolsPositions }, curve.modelTypes);
                Assert.Equal(new DateTime(2024, 5, 15), curve.date);

                // Another language's list isn't there.
                Assert.Throws<TemplateRequestException>(() => new DbgTemplateListRequestor().RequestTemplates(new DbgTemplateHeirarchy(), CultureInfo.GetCultureInfo("de-DE")));
#pragma warning restore 618
            });
        }

        [Fact]
        public void TemplateMetadata_IsFiledByAssetClassAndArea()
        {
            localizedTemplateMetadata_t library = new localizedTemplateMetadata_t
            {
                assetClasses = new[] { new reference_t { id = "420837", label = "Aktien" }, new reference_t { id = "420840", label = "Derivate" } },
                roles = new[] { new reference_t { label = "Analyst", englishLabel = "Fundamental Analyst" } },
                templateMetadata = new[]
                {
                    new templateMetadata_t { name = "EQ_SCREEN", title = "Screen", date = "03/01/2024", keywords = new[] { "stock\\20screen" },
                        ASSET_CLASSES_LABELS_STRING = "420837", AOI_LABEL_STRING = "Screening, Ideen", ROLE_LABEL_STRING = "Analyst, Händler", version = 3 },
                    new templateMetadata_t { name = "OPT_VOL", title = "Volatility", date = "04/02/2024", keywords = new[] { "DLIB" },
                        ASSET_CLASSES_LABELS_STRING = "420840", AOI_LABEL_STRING = "Optionen", ROLE_LABEL_STRING = "", version = 1 },
                }
            };

            DbgTemplateHeirarchy model = new DbgTemplateHeirarchy();
            DbgTemplateHierarchyFactory.PopulateHierarchy(library, model);
            Assert.Equal(new[] { "Ideen", "Screening" }, model.Categories["420837"].SubCategories.Keys.OrderBy(k => k));
            Assert.Equal("Aktien", model.FindDisplayName("420837"));
            Assert.Equal("unknown", model.FindDisplayName("unknown"));
            DbgTemplate screen = model.TemplatesByName["EQ_SCREEN"];
            Assert.Equal(new[] { "stock screen" }, screen.keywords);
            Assert.Equal(new[] { "Fundamental Analyst", "Händler" }, screen.players);
            Assert.Equal(new[] { "Fundamental Analyst", "Händler" }, model.Players.Keys);

            // Derivatives: only the library's derivatives templates, filed by area alone.
            DbgTemplateHeirarchy derivatives = new DbgTemplateHeirarchy();
            DbgTemplateHierarchyFactory.PopulateHierarchy(library, derivatives, true);
            Assert.Equal(new[] { "OPT_VOL" }, derivatives.Templates.Select(t => t.name));
            Assert.Equal(new[] { "Optionen" }, derivatives.Categories.Keys);
            Assert.Equal(0, derivatives.Templates[0].arrayIndex);
        }
    }
}
