using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Talrotro.Api.DataTypes;
using Talrotro.Api.DataTypes.MetaData;
using Talrotro.Api.DataTypes.Schema;
using Talrotro.Api.Metadata;
using Xunit;

namespace Talrotro.Tests
{
	public class FieldMetadataTests
	{
		/// <summary>A copy of the shipped field table in a folder of the test's own.</summary>
		internal static string CopyShippedFieldTable()
		{
			var shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "api");
			var folder = Path.Combine(Path.GetTempPath(), "talrotro-fields-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			foreach (var file in Directory.GetFiles(shipped, "bbfields.*"))
			{
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			}
			return folder;
		}

		[Fact]
		public void MetadataServiceBuildsTheFieldDatabaseAndAnswersLookups()
		{
			var config = new NameValueCollection { { "RootMetadataFolder", CopyShippedFieldTable() } };
			var service = MetadataServiceFactory.GetService(MetadataServiceType.LocalApiDatabase, config);
			var factory = service.GetFieldFactory(60000);

			Assert.NotNull(factory);
			Assert.Equal("2026.12.1", factory.Version);
			var last = factory["px last"];
			Assert.Equal(0x1004, last.ApiReferenceId);
			Assert.True(last.IsHistorical && last.IsStatic);
			Assert.False(last.IsRealTime || last.IsIntraday);
			Assert.StartsWith("The price of the last trade", last.ExtendedDescription);
			Assert.Equal("BID", factory[2].Mnemonic);
			Assert.Equal(new[] { "BEST_FPERIOD_OVERRIDE" }, factory["BEST_EPS"].GetOverrides().Select(f => f.Mnemonic).ToArray());
			Assert.True(factory["INDX_MEMBERS"].IsBulkData);
			Assert.Equal(MetadataStatus.Available, service.MetadataStatus);
			var overridable = new Talrotro.OfficeTools.DataModel.OverrideMetadataFieldTable(factory);
			Assert.Equal("BEST_FPERIOD_OVERRIDE", overridable.LookupOverridableFields(factory["BEST_EPS"]).Single().Mnemonic);
			Assert.Empty(overridable.LookupOverridableFields(factory["NAME"]));
		}

		[Fact]
		public void LegacyFieldTableLoadsTheSameFilesWithAliasesAndOverrides()
		{
			var folder = CopyShippedFieldTable();
			var table = new LegacyFieldTable();
			table.LoadAll(Path.Combine(folder, "bbfields.tbl"), Path.Combine(folder, "bbfields.ovr"), Path.Combine(folder, "bbfields.ext"));

			Assert.Equal("2026.12.1", table.Version);
			Assert.Same(table["PX_LAST"], table["last px"]);
			Assert.Equal(new[] { "CRNCY" }, table[0x1004].GetOverrides().Select(f => f.Mnemonic).ToArray());
			Assert.Throws<ArgumentException>(() => table["NO_SUCH_FIELD"]);
			Assert.Throws<NotSupportedException>(() => LegacyFieldTable.ReadOnly(table).EmptyTables());

			// An optional file that can't be read leaves the fields table loaded.
			table.LoadAll(Path.Combine(folder, "bbfields.tbl"), Path.Combine(folder, "missing.ovr"), Path.Combine(folder, "bbfields.ext"));
			Assert.Equal("PX_LAST", table["PX_LAST"].Mnemonic);

			// A table that can't be read falls back to the embedded backup rows.
			table.LoadAll(Path.Combine(folder, "missing.tbl"), "", "");
			Assert.Equal("API_MACHINE", table[0x1EC8].Mnemonic);
		}
	}

	public class ApiConfigurationTests
	{
		[Fact]
		public void ConfigurationRoundTripsAndMatchesTheShippedSchema()
		{
			var config = new TalrotroApi
			{
				Connection = new Connection { Host = "localhost", Port = "8194", ConnectTimeout = 5000, ConnectTimeoutSpecified = true },
				Log = new Log { Folder = "/tmp/log", LogLevel = TalrotroApiLogLevel.Info },
				ServerApiLicense = new ServerApiLicense { Uuid = 1234, Sid = 5, SidInstance = 1 },
			};
			var file = Path.GetTempFileName();
			ApiConfigurationPersist.Write(file, config);

			var schemas = new XmlSchemaSet();
			schemas.Add(ApiConfigurationSchema.Namespace, XmlReader.Create(new StringReader(ApiConfigurationSchema.SchemaString)));
			var document = new XmlDocument();
			document.Load(file);
			document.Schemas = schemas;
			document.Validate(null);

			var read = ApiConfigurationPersist.Read(file);
			Assert.Equal("localhost", read.Connection.Host);
			Assert.Equal(5000, read.Connection.ConnectTimeout);
			Assert.Equal(TalrotroApiLogLevel.Info, read.Log.LogLevel);
			Assert.Equal(1234, read.ServerApiLicense.Uuid);

			var parsed = new TalrotroApi();
			ApiConfigurationPersist.Parse(parsed, file);
			Assert.Equal("8194", parsed.Connection.Port);
		}

		[Fact]
		public void BadConfigurationFileIsReportedAsSchemaException()
		{
			var file = Path.GetTempFileName();
			File.WriteAllText(file, "<TalrotroApi xmlns='urn:talrotro.api.configuration'><Connection>");
			Assert.Throws<SchemaException>(() => ApiConfigurationPersist.Read(file));
			Assert.Throws<SchemaException>(() => ApiConfigurationPersist.Parse(new TalrotroApi(), file));
		}
	}

	public class RequestDataTypeTests
	{
		[Fact]
		public void SecurityParsingNormalisesTickerSectorAndQualifier()
		{
			var security = new Security("  ibm   us equity ?ovr=1");
			Assert.Equal("IBM US", security.Ticker);
			Assert.Equal("Equity", security.GetMarketSectorString());
			Assert.True(security.HasOverrides);
			var stream = new MemoryStream();
			security.SerializeNormalizedSecurityName(stream);
			Assert.Equal("IBM US Equity\0", System.Text.Encoding.ASCII.GetString(stream.ToArray()));

			Assert.True(Security.Validate("EH1 Index"));
			Assert.False(Security.Validate("IBM"));
			Assert.Throws<ArgumentException>(() => new Security("IBM"));
		}

		[Fact]
		public void ExtendedDatesParseAnchorsAndOffsets()
		{
			var start = ExtendedDate.Parse("20200131-3CM");
			Assert.Equal(new DateTime(2020, 1, 31), start.Anchor.Date);
			Assert.Equal(OffsetDirection.Negative, start.Offset.Direction);
			Assert.Equal(3, start.Offset.Count);
			Assert.Equal(PeriodUnit.Month, start.Offset.PeriodUnit);
			Assert.Equal("20200131-3CM", start.ToString());

			// SD and ED anchor one end of a range at the other end.
			var range = new ExtendedDateRange(new ExtendedDate("ed-3cm"), new ExtendedDate(2020, 1, 31));
			Assert.Same(DateAnchor.End, range.StartDate.Anchor);
			Assert.Throws<ArgumentException>(() => new ExtendedDateRange(start, new ExtendedDate("ED")));

			var quarter = ExtendedDate.Parse("fq22020");
			Assert.Equal(CalendarType.Fiscal, quarter.Anchor.CalendarType);
			Assert.Equal(new DateTime(2020, 6, 30), quarter.Anchor.Date);
			Assert.Equal(quarter, ExtendedDate.Parse(quarter.ToString()));
			Assert.True(quarter.IsExtended);

			Assert.Throws<FormatException>(() => ExtendedDate.Parse("20201340"));
			Assert.Throws<ArgumentException>(() => new ExtendedDateRange(new ExtendedDate(2020, 2, 1), new ExtendedDate(2020, 1, 1)));
		}
	}
}
