// The market-data API's example: against the communication agent (or its stand-in, stubs/CommAgent)
// on 127.0.0.1, it asks for static data, history, intraday bars and a realtime subscription, and
// prints each reply.
using System;
using System.Threading;
using System.Xml;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Api.RemoteAPIDiagnosticsLib;

namespace Talrotro.Examples.ApiExample
{
    public static class Program
    {
        /// <summary>
        /// The API in desktop mode connects to the agent on 127.0.0.1:8194.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "diagnostics")
                return Diagnostics();
            MarketDataAdapter.StatusEvent += (status, description) => Console.WriteLine("status: {0} {1}", status, description);
            MarketDataAdapter.Startup();
            try
            {
                RequestForStatic statics = new RequestForStatic();
                statics.Securities.Add(new Security("IBM US Equity"));
                statics.Securities.Add(new Security("VOD LN Equity"));
                statics.Fields.Add(MarketDataAdapter.FieldTable["NAME"]);
                statics.Fields.Add(MarketDataAdapter.FieldTable["PX_LAST"]);
                Print("static", MarketDataAdapter.SynchronousRequest(statics, 30000));

                RequestForHistory history = new RequestForHistory();
                history.Securities.Add(new Security("IBM US Equity"));
                history.Fields.Add(MarketDataAdapter.FieldTable["PX_LAST"]);
                history.StartDate = new ExtendedDate(DateTime.Today.AddDays(-7));
                history.EndDate = new ExtendedDate(DateTime.Today);
                Print("history", MarketDataAdapter.SynchronousRequest(history, 30000));

                RequestForIntradayBars bars = new RequestForIntradayBars();
                bars.Securities.Add(new Security("IBM US Equity"));
                bars.Fields.Add(MarketDataAdapter.FieldTable["LAST_PRICE"]);
                bars.StartDateTime = DateTime.Now.AddHours(-1);
                bars.EndDateTime = DateTime.Now;
                bars.AspectTimeBarSize = 15;
                bars.AspectFields.Add(AspectField.AspectTime);
                bars.AspectFields.Add(AspectField.AspectOpen);
                bars.AspectFields.Add(AspectField.AspectHigh);
                bars.AspectFields.Add(AspectField.AspectLow);
                bars.AspectFields.Add(AspectField.AspectClose);
                bars.AspectFields.Add(AspectField.AspectVolume);
                Print("intraday bars", MarketDataAdapter.SynchronousRequest(bars, 30000));

                RequestForRealtime realtime = new RequestForRealtime();
                realtime.Securities.Add(new Security("IBM US Equity"));
                realtime.Fields.Add(MarketDataAdapter.FieldTable["LAST_PRICE"]);
                realtime.Fields.Add(MarketDataAdapter.FieldTable["BID"]);
                realtime.ReplyEvent += reply => Print("tick", reply);
                MarketDataAdapter.SendRequest(realtime);
                Thread.Sleep(3000);
                MarketDataAdapter.CancelRequest(realtime.RequestId);
                Thread.Sleep(1000);
                Console.WriteLine("subscription stopped");
            }
            finally
            {
                MarketDataAdapter.Shutdown();
            }
            return 0;
        }

        /// <summary>
        /// ApiExample diagnostics: registers with the remote API diagnostics agent (or its stand-in,
        /// stubs/ApiDiagAgent), answers its inquiry in the inquiry's own document, and stops.
        /// </summary>
        private static int Diagnostics()
        {
            ManualResetEvent answered = new ManualResetEvent(false);
            RAPIDiagnostics diagnostics = RAPIDiagnostics.getRAPIDiagnostics();
            int componentId;
            diagnostics.Init("ApiExample", (sender, e) =>
            {
                XmlElement answer = e.XmlDoc.CreateElement("ANSWER");
                answer.InnerText = e.XmlDoc.GetElementsByTagName("COMMAND")[0].InnerText + " of component " + e.ComponentId + ": running";
                e.XmlDoc.DocumentElement.AppendChild(answer);
                answered.Set();
            }, out componentId);
            bool done = answered.WaitOne(30000);
            diagnostics.Exit();
            Console.WriteLine(done ? "answered the agent's inquiry as component " + componentId : "no inquiry came");
            return done ? 0 : 1;
        }

        private static void Print(string what, Reply reply)
        {
            Console.WriteLine("{0} reply{1}:", what, reply.ReplyError == null ? "" : " error " + reply.ReplyError.DisplayName);
            if (reply.ReplyError != null)
                return;
            foreach (SecurityDataItem security in reply.GetSecurityDataItems())
            {
                foreach (FieldDataItem field in security.FieldsData)
                {
                    AspectFieldDataItem bars = field as AspectFieldDataItem;
                    if (bars == null)
                    {
                        Print(security.Security.Name + " " + field.Field.Mnemonic, field.DataPoints);
                        continue;
                    }
                    foreach (AspectFieldItem aspect in bars.AspectFieldItems)
                        Print(security.Security.Name + " " + field.Field.Mnemonic + " " + aspect.AspectField, aspect.DataPoints);
                }
            }
        }

        private static void Print(string what, DataPointsCollection points)
        {
            Console.Write("  {0}:", what);
            foreach (DataPoint point in points)
                Console.Write(" {0}", point.IsError ? point.ReplyError.DisplayName : point.Value is DateTime ? ((DateTime)point.Value).ToString("g") : point.Value);
            Console.WriteLine();
        }
    }
}
