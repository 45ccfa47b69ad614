using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talrotro.Api;
using Talrotro.Rtd.Framework;
using Talrotro.Rtd.Framework.MarketData;
using Talrotro.Rtd.Ipc;
using Talrotro.Util;
using Talrotro.Util.Collections;
using Talrotro.Util.Report;
using Talrotro.Util.Threading;
using Xunit;

namespace Talrotro.Tests
{
    /// <summary>Records what the framework hands on: ticks, and the tables laid out.</summary>
    internal sealed class Recorder : ITopicAsyncEvent, IReportRenderer, ITopicDataProvider
    {
        public readonly List<KeyValuePair<int, object>> Ticks = new List<KeyValuePair<int, object>>();
        public readonly List<KeyValuePair<ExcelAddress, IReportData>> Layouts = new List<KeyValuePair<ExcelAddress, IReportData>>();
        public readonly List<string> Calls = new List<string>();
        public readonly ManualResetEvent Ticked = new ManualResetEvent(false);

        public void OnDataTick(int topicId, object data)
        {
            lock (Ticks) Ticks.Add(new KeyValuePair<int, object>(topicId, data));
            Ticked.Set();
        }

        public void OnSuggestedFormat(ExcelAddress address, ReportDataFormat format) { }

        public void OnReportLayout(ExcelAddress address, IReportLayout reportLayout)
        {
            lock (Layouts) Layouts.Add(new KeyValuePair<ExcelAddress, IReportData>(address, reportLayout.Data));
        }

        public void GotoNewSheet(string name, bool createNewBook) { }

        public void NameCurrentSheetRange(string name) { }

        public void StartProvider(ITopicAsyncEvent topicEvent) { Calls.Add("start"); }

        public object Subscribe(int topicId, IStringList args, bool keepExistingValue)
        {
            Calls.Add(topicId + ":" + string.Join(",", Enumerable.Range(0, args.Count).Select(i => args[i])));
            return "v" + topicId;
        }

        public void Refresh(params int[] topicIdList) { Calls.Add("refresh " + string.Join(",", topicIdList)); }

        public void Disconnect(int topicId) { Calls.Add("disconnect " + topicId); }

        public void StopProvider() { Calls.Add("stop"); }
    }

    internal sealed class Receiver : ITopicDataReceiver
    {
        public readonly List<string> Calls = new List<string>();

        public void OnDataTick(int topicId, object data) { Calls.Add("tick " + topicId + "=" + data); }

        public void StartReceiver(ITopicUpdateEvent updateEvent) { }

        public ITopicDataIterator PopPendingData() { return null; }

        public void StopReceiver() { Calls.Add("stop"); }
    }

    internal sealed class Setting<T> : ISetting<T>
    {
        public T Value { get; set; }
        public event Action<T> Updated { add { } remove { } }
    }

    public class RtdFrameworkTests
    {
        [Fact]
        public void TopicDataController_RoutesByKeyWithoutTheKey()
        {
            Recorder fallback = new Recorder(), keyed = new Recorder();
            TopicDataController controller = new TopicDataController(fallback, "pending");
            controller.InstallDataProvider("#get_data", keyed);
            controller.StartProvider(new Recorder());

            Assert.Equal("v1", controller.Subscribe(1, new StringListAdapter(new[] { "IBM US Equity", "LAST_PRICE" }), false));
            Assert.Equal("v2", controller.Subscribe(2, new StringListAdapter(new[] { "#get_data", "IBM US Equity", "NAME" }), false));
            controller.Refresh(1, 2);
            controller.Disconnect(2);

            Assert.Equal(new[] { "start", "1:IBM US Equity,LAST_PRICE", "refresh 1" }, fallback.Calls);
            Assert.Equal(new[] { "start", "2:IBM US Equity,NAME", "refresh 2", "disconnect 2" }, keyed.Calls);
        }

        [Fact]
        public void Caches_TakeEachValueByTypeAndFlushWithTypeCounts()
        {
            object pending = new object();
            List<string> flushes = new List<string>();
            ITopicDataFlush[] caches =
            {
                new TopicNumericCache((c, n, ids, data, h, counts) => flushes.Add("double " + string.Join(",", ids) + Header(h, counts)), (c, v) => { }),
                new TopicStructCache<DateTime>((c, n, ids, data, h, counts) => flushes.Add("date " + string.Join(",", ids) + Header(h, counts)), (c, v) => { }),
                new TopicRequestOutstandingCache(pending, (c, n, ids, data, h, counts) => flushes.Add("pending " + string.Join(",", ids) + Header(h, counts)), (c, v) => { }),
                new TopicCatchAllCache((c, n, ids, data, h, counts) => flushes.Add("text " + string.Join(",", data) + Header(h, counts)), (c, v) => { })
            };
            AutoResetEvent needData = new AutoResetEvent(false), hasData = new AutoResetEvent(false);
            IpcTopicDataReceiver receiver = new IpcTopicDataReceiver(needData, hasData, TimeSpan.FromMilliseconds(5), "shm", caches, cookie => { });
            receiver.StartReceiver(new UpdateEvent());

            receiver.OnDataTick(1, "IBM");
            receiver.OnDataTick(2, 5);
            receiver.OnDataTick(3, new DateTime(2026, 12, 14));
            receiver.OnDataTick(4, new RtdException.InvalidSecurity(null));
            receiver.OnDataTick(5, true);
            receiver.OnDataTick(6, null);
            needData.Set();
            Assert.True(hasData.WaitOne(5000));
            receiver.StopReceiver();

            Assert.Equal(new[] { "double 2 [1,1,0,4]", "date 3", "text IBM,#N/A Sec,True," }, flushes);
        }

        private static string Header(int length, int[] counts)
        {
            return length == 0 ? string.Empty : " [" + string.Join(",", counts) + "]";
        }

        private sealed class UpdateEvent : ITopicUpdateEvent
        {
            public void UpdateNotify() { }
        }

        [Fact]
        public void ReportTrackerBySize_LaysOutTheTableWithTheFormulaRewritten()
        {
            ReportTrackerBySize tracker = new ReportTrackerBySize("cols={0};rows={1}");
            IReportDataRequest request;
            tracker.Subscribe(7, "bdh", new ExcelAddress("[Book1]Sheet1!$B$2"),
                new ExcelFormula("=BDH(\"IBM US Equity\",\"PX_LAST\",\"cols=2;rows=3\")"),
                new StringListAdapter(new[] { "IBM US Equity", "PX_LAST", "cols=2;rows=3" }), out request);
            Recorder recorder = new Recorder();

            Assert.Equal(2, request.Args.Count);
            tracker.OnReportData(new ReportDataAdaptor(new object[,] { { "a", 1.0 }, { "b", 2.0 } }), request, recorder, recorder);

            Assert.Equal("a", recorder.Ticks.Single().Value);
            KeyValuePair<ExcelAddress, IReportData> layout = recorder.Layouts.Single();
            Assert.Equal("[Book1]Sheet1!B2", layout.Key.ToString());
            Assert.Equal("=BDH(\"IBM US Equity\",\"PX_LAST\",\"cols=2;rows=2\")", layout.Value[0, 0]);
            Assert.Equal(2.0, layout.Value[1, 1]);
            Assert.Equal(string.Empty, layout.Value[0, 2]);
        }

        [Fact]
        public void ExcelRenderer_WritesTheLayoutAtItsAddressAndRefusesWhatDoesNotFit()
        {
            Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.Application();
            excel.Workbooks.Add();
            Talrotro.Util.Excel.ReportRendererExcelNoRanges renderer = new Talrotro.Util.Excel.ReportRendererExcelNoRanges(excel, 3, 10);
            ReportDataAdaptor data = new ReportDataAdaptor(new object[,] { { "a", 1.0 }, { "b", 2.0 } });

            renderer.OnReportLayout(new ExcelAddress("[Book1]Sheet1!$B$2"), new ReportLayoutAdaptor(data));

            object[,] cells = (object[,])excel.ActiveWorkbook.ActiveSheet.Cells(2, 2, 3, 3).Value2;
            Assert.Equal(new object[,] { { "a", 1.0 }, { "b", 2.0 } }, cells);
            Assert.Throws<Talrotro.Util.Excel.ReportRendererExcel.OutOfBoundsException>(() =>
                renderer.OnReportLayout(new ExcelAddress("Sheet1!A1048576"), new ReportLayoutAdaptor(data)));
        }

        [Fact]
        public void MessageHandler_RepliesThroughTheQueueOrInBatchThroughTheReceiver()
        {
            object pending = new object();
            List<string> queued = new List<string>();
            ITopicDataFlush[] caches =
            {
                new TopicNumericCache((c, n, ids, data, h, counts) => { }, (c, v) => queued.Add(c + " double " + v)),
                new TopicRequestOutstandingCache(pending, (c, n, ids, data, h, counts) => { }, (c, v) => queued.Add(c + " pending")),
                new TopicCatchAllCache((c, n, ids, data, h, counts) => { }, (c, v) => queued.Add(c + " text " + v))
            };
            Recorder provider = new Recorder();
            Receiver receiver = new Receiver();
            Talrotro.Rtd.IpcServer.IpcRtdMessageHandler handler = new Talrotro.Rtd.IpcServer.IpcRtdMessageHandler("fromQ", caches, provider, receiver, pending);

            handler.Subscribe(1, new[] { "IBM US Equity", "NAME" }, false);
            handler.Refresh(new[] { "1" });
            handler.Handle();
            handler.BatchDetected();
            handler.Subscribe(2, new[] { "VOD LN Equity", "NAME" }, false);
            handler.Disconnect(1);
            handler.Handle();
            handler.Stop();
            handler.Handle();

            Assert.Equal(new[] { "fromQ text v1" }, queued);
            Assert.Equal(new[] { "tick 2=v2", "stop" }, receiver.Calls);
            Assert.Equal(new[] { "1:IBM US Equity,NAME", "refresh 1", "2:VOD LN Equity,NAME", "disconnect 1", "stop" }, provider.Calls);
        }

        [Fact]
        public void CommandQueue_RunsCommandsInOrderAndSurvivesAFailure()
        {
            CommandQueue queue = new CommandQueue();
            List<int> done = new List<int>();
            ManualResetEvent finished = new ManualResetEvent(false);
            queue.Enqueue(new CommandAdapter(() => done.Add(1)));
            queue.Enqueue(new CommandAdapter(() => { throw new InvalidOperationException(); }));
            queue.Enqueue(new CommandAdapter(() => { done.Add(2); finished.Set(); }));
            queue.Start();

            Assert.True(finished.WaitOne(5000));
            queue.Stop();
            Assert.Equal(new[] { 1, 2 }, done);
        }
    }

    [Collection("Agent")]
    public class RtdMarketDataTests
    {
        [Fact]
        public void GetDataTopic_IsAnsweredThroughTheApi()
        {
            MarketDataAdapter.Startup();
            Recorder sheet = new Recorder();
            TopicDataController controller = new TopicDataController(new TopicDataProviderNull(), "pending");
            controller.InstallDataProvider("#get_data", new SuspendibleTopicDataProvider(
                new DataPointProvider(100, 100, "pending", System.Globalization.CultureInfo.InvariantCulture,
                    new MarketDataRequestService(), new DataRequestMetering("bdp"), 5),
                "cookie", new Setting<bool>(), new Setting<bool>()));
            controller.StartProvider(sheet);
            try
            {
                Assert.Equal("pending", controller.Subscribe(1, new StringListAdapter(new[] { "#get_data", "IBM US Equity", "NAME" }), false));
                Assert.True(sheet.Ticked.WaitOne(10000));

                Assert.Equal("IBM E", sheet.Ticks[0].Value);
            }
            finally
            {
                controller.StopProvider();
                MarketDataAdapter.Shutdown();
            }
        }

        [Fact]
        public void HistoryReport_IsLaidOutBelowItsFormula()
        {
            MarketDataAdapter.Startup();
            Recorder sheet = new Recorder();
            ReportDataController reports = new ReportDataController("#", "pending", new ReportTrackerBySize("cols={0};rows={1}"), sheet, new CommandQueue());
            reports.InstallReportProvider("bdh", new ReportProviderHistory(new DataRequestMetering("bdh")), new Setting<bool>());
            TopicDataController controller = new TopicDataController(new TopicDataProviderNull(), "pending");
            controller.InstallDataProvider("#report", reports);
            controller.StartProvider(sheet);
            try
            {
                controller.Subscribe(3, new StringListAdapter(new[] { "#report", "bdh", "Sheet1!A1",
                    "=BDH(\"IBM US Equity\",\"PX_LAST\",\"20261207\",\"20261211\")", "IBM US Equity", "PX_LAST", "20261207", "20261211" }), false);
                Assert.True(sheet.Ticked.WaitOne(10000));
                Thread.Sleep(200);

                IReportData table = sheet.Layouts.Single().Value;
                Assert.Equal(5, table.Rows);
                Assert.Equal("=BDH(\"IBM US Equity\",\"PX_LAST\",\"20261207\",\"20261211\",\"cols=1;rows=5\")", table[0, 0]);
                Assert.True(Convert.ToDouble(table[0, 4]) > 0);
            }
            finally
            {
                controller.StopProvider();
                MarketDataAdapter.Shutdown();
            }
        }

        [Fact]
        public void RequestParser_RefusesAnUnknownFieldOrOverride()
        {
            MarketDataAdapter.Startup();
            try
            {
                RequestParser parser = new RequestParser(false, false);
                Assert.Throws<RtdException.InvalidField>(() => parser.Parse("IBM US Equity", "NO_SUCH_FIELD",
                    new NamedParamsReader(new StringListAdapter(new string[0])), new Talrotro.OfficeTools.Function.Metadata.OptionRecognizerMetadata(new Talrotro.OfficeTools.Function.Metadata.FunctionMetadataHistory())));
                Assert.Throws<RtdException.InvalidParameter>(() => parser.Parse("IBM US Equity", "PX_LAST",
                    new NamedParamsReader(new StringListAdapter(new[] { "NO_SUCH_OVERRIDE=1" })), new Talrotro.OfficeTools.Function.Metadata.OptionRecognizerMetadata(new Talrotro.OfficeTools.Function.Metadata.FunctionMetadataHistory())));
            }
            finally
            {
                MarketDataAdapter.Shutdown();
            }
        }
    }
}
