using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Talrotro.OfficeTools.BuildInfo;
using Talrotro.PriroRa.Util;
using Xunit;

namespace Talrotro.Tests
{
	public class BuildInfoTests
	{
		[Fact]
		public void ApiVersionFileRoundTrips()
		{
			var old = APIVersionInfo.APIVersion;
			try
			{
				APIVersionInfo.APIVersion = "3.12.1.1";
				Assert.Equal("3.12.1.1", APIVersionInfo.APIVersion);
			}
			finally
			{
				APIVersionInfo.APIVersion = old;
			}
		}

		[Fact]
		public void AssemblyIsMarkedAsMarketDataBuild()
		{
			Assert.True(BuildInfoUtil.IsMarketDataBuild);
			// The description is the build date, month.day.year.
			Assert.Equal(3, BuildInfoUtil.Description.Split('.').Length);
			Assert.All(BuildInfoUtil.Description.Split('.'), part => int.Parse(part));
			Assert.Equal(1033, Resources.LanguageId);
		}
	}

	public class PriroRaUtilTests
	{
		[Fact]
		public void WriterAndReaderUseNetworkByteOrder()
		{
			var ms = new MemoryStream();
			var w = new NetworkOrderWriter(ms, false);
			w.Write(0x01020304);
			w.Write((short)0x0506);
			w.Write(1.5f);
			w.Write(new[] { 7, -8 });
			w.Flush();
			var bytes = ms.ToArray();
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, bytes.Take(6).ToArray());

			var r = new HostOrderReader(new MemoryStream(bytes));
			Assert.Equal(0x01020304, r.ReadInt32());
			Assert.Equal((short)0x0506, r.ReadInt16());
			Assert.Equal(1.5f, r.ReadSingle());
			Assert.Equal(new[] { 7, -8 }, r.ReadInt32Array(2));
			Assert.Throws<EndOfStreamException>(() => r.ReadInt32Array(1));
		}

		[Fact]
		public void MemoryPoolHandsOutStreamsBySizeAndTakesThemBack()
		{
			var mgr = MemoryPoolMgr.Instance;
			var small = mgr[100];
			Assert.True(small.Capacity >= 100 && small.Capacity <= 512);
			var big = mgr[10000];
			Assert.True(big.Capacity >= 10000);

			small.Write(new byte[300], 0, 300);
			mgr[512] = small;
			var again = mgr[512];
			Assert.Equal(0, again.Length);
			Assert.Equal(512, again.Capacity);
		}

		[Fact]
		public void HexDumpPrintsOffsetHexAndText()
		{
			var bytes = System.Text.Encoding.ASCII.GetBytes("ABCDEFGHIJKLMNOPqr\n");
			var lines = new HexDump(bytes).ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(2, lines.Length);
			Assert.Equal("00000 41 42 43 44 45 46 47 48 49 4A 4B 4C 4D 4E 4F 50  ABCDEFGHIJKLMNOP", lines[0]);
			Assert.StartsWith("00010 71 72 0A ", lines[1]);
			// The text column of a short last row lines up with the full rows.
			Assert.Equal("qr.", lines[1].Substring(6 + 16 * 3 + 1));
		}

		[Fact]
		public void FileWriterTraceListenerWritesWeekdayFileWithOffsetHeader()
		{
			var dir = Path.Combine(Path.GetTempPath(), "talrotro-log-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var baseName = dir + "\\TalrotroApi";
			var listener = new FileWriterTraceListener(baseName + ":100000");
			listener.SplashMessage = "splash";
			listener.WriteLine("first");
			listener.WriteLine("second");
			listener.Dispose();

			// Logger.LogFile names the last file any listener opened, which a test running beside
			// this one may change; the file is the base name's weekday file.
			var file = baseName + "." + DateTime.Now.DayOfWeek + ".log";
			var text = File.ReadAllText(file);
			int offset = int.Parse(text.Substring(0, 10).TrimEnd('\0'));
			Assert.Equal(text.TrimEnd('\0').Length, offset);
			Assert.Contains("splash\r\nfirst" + Environment.NewLine + "second", text);
			File.Delete(file);
		}

		[Fact]
		public void LoggerWritesOnlyAtOrAboveItsLevel()
		{
			var writer = new StringWriter();
			var listener = new TextWriterTraceListener(writer);
			Trace.Listeners.Add(listener);
			var old = Logger.Level;
			try
			{
				Logger.Level = TraceLevel.Warning;
				Logger.WriteLineIf(TraceLevel.Error, "shown {0}", 1);
				Logger.WriteLineIf(TraceLevel.Verbose, "hidden");
				Logger.levelTemp = TraceLevel.Verbose;
				Logger.WriteLineIf(TraceLevel.Verbose, "temporary");
				Assert.Equal(TraceLevel.Warning, Logger.Level);
				Logger.WriteLineIf(TraceLevel.Verbose, "after");
				listener.Flush();
			}
			finally
			{
				Logger.Level = old;
				Trace.Listeners.Remove(listener);
			}
			var text = writer.ToString();
			Assert.Contains("shown 1", text);
			Assert.Contains("temporary", text);
			Assert.DoesNotContain("hidden", text);
			Assert.DoesNotContain("after", text);
		}
	}
}
