using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Api.RemoteAPIDiagnosticsLib;
using Xunit;

namespace Talrotro.Tests
{
    /// <summary>Runs the communication agent stand-in (bbcomm.exe) on a free port of this machine.</summary>
    public sealed class AgentFixture : IDisposable
    {
        public readonly int Port;
        private readonly Process _agent;

        public AgentFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _agent = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bbcomm.exe"), "--port " + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            _agent.StandardOutput.ReadLine();
            Talrotro.PriroRa.Util.CRegistry.BBCommPort = Port;
        }

        public void Dispose()
        {
            _agent.Kill();
        }
    }

    [CollectionDefinition("Agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }

    public class RemoteApiDiagnosticsTests
    {
        [Fact]
        public void RegistersWithTheAgentAndAnswersItsInquiry()
        {
            Process agent = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apidagent.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Func<string> line = () =>
            {
                var read = agent.StandardOutput.ReadLineAsync();
                Assert.True(read.Wait(10000));
                return read.Result;
            };
            try
            {
                Assert.StartsWith("listening on 127.0.0.1:", line());
                RAPIDiagnostics diagnostics = RAPIDiagnostics.getRAPIDiagnostics();
                int id;
                diagnostics.Init("Tests", (sender, e) =>
                    e.XmlDoc.DocumentElement.AppendChild(e.XmlDoc.CreateElement("ANSWER")).InnerText = "to " + e.XmlDoc.GetElementsByTagName("COMMAND")[0].InnerText, out id);

                Assert.Equal("registered: <APID_MSG_DATA><COMMAND>Register</COMMAND><NAME>Tests</NAME><ID>" + id + "</ID></APID_MSG_DATA>", line());
                line();
                Assert.Equal("answer: <APID_MSG_DATA><COMMAND>Status</COMMAND><ANSWER>to Status</ANSWER></APID_MSG_DATA>", line());
                diagnostics.Exit();
                Assert.Equal("disconnected", line());
            }
            finally
            {
                if (!agent.HasExited)
                    agent.Kill();
            }
        }
    }

    public class CertificateChainTests
    {
        // DER certificates, RSA and SHA-256: Root is a self-signed CA; Leaf, Old (valid only in
        // 2020) and NotCA are issued by Root, and Under is issued by NotCA, which is no CA.
        private const string Root = "MIIBqTCCARKgAwIBAgIBATANBgkqhkiG9w0BAQsFADAPMQ0wCwYDVQQDDARSb290MCAXDTI2MDEwMTAwMDAwMFoYDzIwOTkwMTAxMDAwMDAwWjAPMQ0wCwYDVQQDDARSb290MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCvyjy8iAqc2PsPViVLa4YjPXPjVN3z71qKJAgPk3VdkI5DqBNq2MhKxSWduaaqoGtfqftUw+8tZ2ZDOxmHsn2L4BpDtoF3Zxg3xsFii4wr4m8pquAAbcTgX49ATYoKD84k4KhdYnO+u1gMxj3qT/ttayWfoqfKnLuHuZWLn0421QIDAQABoxMwETAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBAEsJEZ38SW3v9vuxuwbCj8dzF/S3oJdF7+lu4plOFioqJyNg+5kTH7/VbJrdt6JOE34zyrbehkEH+9OfINfW9fKBkcKH+mGlY3NXxMG2ChLbpjixdu3Q7t/W3rrJ1Y2rvhkVui8OIcqSLYYvv0ZvxK2cvKX49Q8wUkXb1f41K3uy";
        private const string Leaf = "MIIBpjCCAQ+gAwIBAgIBAjANBgkqhkiG9w0BAQsFADAPMQ0wCwYDVQQDDARSb290MCAXDTI2MDEwMTAwMDAwMFoYDzIwOTkwMTAxMDAwMDAwWjAPMQ0wCwYDVQQDDARMZWFmMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCmVNZi2KhhkeHTWDBjSILq2PlyYVpjknQHEEh0IWeRTzxnD/Dk7Va/ZPXSPBPT2WIHP3t6tUDfadfiykkJukb9LiZSZYwoaWlI6JhOoLG3zswEmxzO3Plr3haF5GHEgLRgCQHt52lAkv125oeYz431ukGcMnbaovJ1xGj8eSllZwIDAQABoxAwDjAMBgNVHRMBAf8EAjAAMA0GCSqGSIb3DQEBCwUAA4GBABG5QLa/tpA4mEmfwDHmWGmPH2HmMACdWCVWY55dQg7ckxX4ae/DUoKqJ74NrEqsZenOHuQFjTUeA73MZqwnDfemgBtKWHM6iqtaD1KTHLkDwfAhFOz8VBGSQMpvKn2LauGlkssXfObacE4dknNHkKwO8XWdZZxjPTNab08lfWQc";
        private const string Old = "MIIBozCCAQygAwIBAgIBAzANBgkqhkiG9w0BAQsFADAPMQ0wCwYDVQQDDARSb290MB4XDTIwMDEwMTAwMDAwMFoXDTIxMDEwMTAwMDAwMFowDjEMMAoGA1UEAwwDT2xkMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDdkjcPjTj1i+t33Rr0V+mzy3aLl1JvImko6knvbUs2PJ4R1hMpiNh+8HYrFN0LHU3Lo8bwTz3utbbyuOdm01YxphJ9E0FXhqcIOzrwLsg5Iugq+rKj6XW/z0Nxkb4qFOdI84EakcIG61vR1yAkut8LN3XjH81bW0r0y0xAl1v0QQIDAQABoxAwDjAMBgNVHRMBAf8EAjAAMA0GCSqGSIb3DQEBCwUAA4GBAI4e4QmRDx32UvgLuYexk5qO57o24tthYPXOKaF/c6Xqzb13OTnU3BP6bHmg+EUo/eFA0g3iTf98u7fnHi6FjMmMdKU3hOoqqewfqLGGCPsExk/EtwW1UvbKJ2V1gH2A5885dtHAqck3945pccM/aWOWUbmTF/WTvgCm3Tvv8ALm";
        private const string NotCA = "MIIBpzCCARCgAwIBAgIBBDANBgkqhkiG9w0BAQsFADAPMQ0wCwYDVQQDDARSb290MCAXDTI2MDEwMTAwMDAwMFoYDzIwOTkwMTAxMDAwMDAwWjAQMQ4wDAYDVQQDDAVOb3RDQTCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAwIw6uVYIej8tyQVWYzSaPFYneetyZJZL46u3ItapNDJ2rZtKCiIOAIEkD6GEO6g2eG1/KJIIlXSUFawf5VgDClhVaLGP/MLcw9gZsqPzNA3bgbAYlXFHNPihqRMjGbqGSCKcwD8Sr5Aju9OiyNAtOgj9jXH9vl4/01wX2TEvwmUCAwEAAaMQMA4wDAYDVR0TAQH/BAIwADANBgkqhkiG9w0BAQsFAAOBgQBRuGfsy0+LPL5gIa+wEggqj84hlRYTqDWV4uex9OVihWWxN29JXIXBdUeXC9hZbqmlT+NuQ8md1otCFnH3Ur/eXbE6+YhcPZsgA2bHsnw3mBotHIXqQSST+n+x4AgkTYy08txC4vg5o7r3rXWrmkPX4rpHfCPwXoRcezi2CEO1+g==";
        private const string Under = "MIIBqDCCARGgAwIBAgIBBTANBgkqhkiG9w0BAQsFADAQMQ4wDAYDVQQDDAVOb3RDQTAgFw0yNjAxMDEwMDAwMDBaGA8yMDk5MDEwMTAwMDAwMFowEDEOMAwGA1UEAwwFVW5kZXIwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBANaXbyJ8ReWrGFOOzk2h0YFMbggfiFivBSCDxLkvs/lQDWn0x9ZExp9LxYkuSt54A5A1iLdNU4TK4jaORNPfsyJ3T7c9/lkI1VS6XcRZOOgyg5MJ4OZbyAe+aC+Ozzn+FEmkBvnBd9sOW1eXa0dq4SmLtebRwa5ZULOsOpcvDadlAgMBAAGjEDAOMAwGA1UdEwEB/wQCMAAwDQYJKoZIhvcNAQELBQADgYEAhTnj1ftwbSNWeFpDqlxQkAhdR6X0gZIvXNd6j7RnMIfuisgYtixarnhqWwqlvyq7czjqqyKEhGCbzN/3IVFSiSc4WxWePKMsB7hdXw8uymYPhJh0pvagA9zsVqGQ3+jcpy5RsBIOIST9gQOOtCRTJFsM4YQ7g9iGQCIxTG1TWns=";

        private static bool Valid(params string[] chain)
        {
            return Talrotro.Api.X509Cert.IsValidChain(chain.Select(c => new Talrotro.Api.X509Cert(Convert.FromBase64String(c))).ToArray());
        }

        [Fact]
        public void ChainIsValidOnlyWithCurrentDatesAndCaIssuers()
        {
            Assert.True(Valid(Root, Leaf));
            Assert.False(Valid(Root, Old));
            Assert.False(Valid(Root, NotCA, Under));
        }
    }

    public class TerminalMonitorTests
    {
        [Fact]
        public void WithoutTheTerminalsUserInfoKey_TheUserIsLoggedOff()
        {
            Assert.Null(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Talrotro L.P.\User Info"));
            long uuid;
#pragma warning disable 618
            Assert.Equal(TerminalMonitor.LogonStatus.LoggedOff, TerminalMonitor.Instance.GetLogonStatus(out uuid));
#pragma warning restore 618
            Assert.Equal(TerminalMonitor.InvalidUuid, uuid);
        }
    }

    [Collection("Agent")]
    public class MarketDataAdapterTests
    {
        private readonly AgentFixture _agent;

        public MarketDataAdapterTests(AgentFixture agent)
        {
            _agent = agent;
        }

        internal static Reply Run(Func<IRequestBase> request)
        {
            MarketDataAdapter.Startup();
            try
            {
                return MarketDataAdapter.SynchronousRequest(request(), 20000);
            }
            finally
            {
                MarketDataAdapter.Shutdown();
            }
        }

        private static DataPointsCollection Points(Reply reply, string security, string field)
        {
            Assert.Null(reply.ReplyError);
            SecurityDataItem item = reply.GetSecurityDataItems().Cast<SecurityDataItem>().First(s => s.Security.Name == security);
            return item.FieldsData.Cast<FieldDataItem>().Single(f => f.Field.Mnemonic == field).DataPoints;
        }

        [Fact]
        public void StaticRequest_AnswersEachSecurityAndField()
        {
            Reply reply = Run(() =>
            {
                RequestForStatic request = new RequestForStatic();
                request.Securities.Add(new Security("IBM US Equity"));
                request.Securities.Add(new Security("NOT-A-TICKER US Equity"));
                request.Fields.Add(MarketDataAdapter.FieldTable["NAME"]);
                request.Fields.Add(MarketDataAdapter.FieldTable["PX_LAST"]);
                request.Fields.Add(new Field(0x1FFF, "NO_SUCH_FIELD", "Static", false, false, true, false, false, false, false,
                    false, false, false, false, false, 9, 4094, "", ""));
                return request;
            });

            Assert.Equal("IBM Equity", Points(reply, "IBM US Equity", "NAME")[0].Value);
            Assert.True(Convert.ToDouble(Points(reply, "IBM US Equity", "PX_LAST")[0].Value) > 0);
            Assert.True(Points(reply, "NOT-A-TICKER US Equity", "PX_LAST")[0].IsError);
            Assert.True(Points(reply, "IBM US Equity", "NO_SUCH_FIELD")[0].IsError);
        }

        [Fact]
        public void SynchronousRequest_AnswersARequestObjectSentBefore()
        {
            Reply reply = Run(() =>
            {
                RequestForStatic request = new RequestForStatic();
                request.Securities.Add(new Security("IBM US Equity"));
                request.Fields.Add(MarketDataAdapter.FieldTable["NAME"]);
                MarketDataAdapter.SendRequest(request);
                return request;
            });

            Assert.Equal("IBM Equity", Points(reply, "IBM US Equity", "NAME")[0].Value);
        }

        [Fact]
        public void StaticRequest_EndsWithItsValueOnTheRequestsEvent()
        {
            MarketDataAdapter.Startup();
            try
            {
                RequestForStatic request = new RequestForStatic();
                request.Securities.Add(new Security("IBM US Equity"));
                request.Fields.Add(MarketDataAdapter.FieldTable["NAME"]);
                object last = null;
                ManualResetEvent replied = new ManualResetEvent(false);
                request.ReplyEvent += reply =>
                {
                    foreach (SecurityDataItem item in reply.GetSecurityDataItems())
                        foreach (FieldDataItem field in item.FieldsData)
                            last = field.DataPoints[0].Value;
                    replied.Set();
                };

                MarketDataAdapter.SendRequest(request);
                Assert.True(replied.WaitOne(10000));
                Thread.Sleep(1000);

                Assert.Equal("IBM Equity", last);
            }
            finally
            {
                MarketDataAdapter.Shutdown();
            }
        }

        [Fact]
        public void HistoryRequest_GivesOneCloseForEachTradingDay()
        {
            DataPointsCollection closes = Points(Run(() =>
            {
                RequestForHistory request = new RequestForHistory();
                request.Securities.Add(new Security("IBM US Equity"));
                request.Fields.Add(MarketDataAdapter.FieldTable["PX_LAST"]);
                request.StartDate = new ExtendedDate(new DateTime(2026, 12, 7));
                request.EndDate = new ExtendedDate(new DateTime(2026, 12, 13));
                return request;
            }), "IBM US Equity", "PX_LAST");

            Assert.Equal(5, closes.Count);
            Assert.All(closes.Cast<DataPoint>(), p => Assert.True(Convert.ToDouble(p.Value) > 0));
        }

        [Fact]
        public void IntradayBars_GiveEachAspectPerBar()
        {
            Reply reply = Run(() =>
            {
                RequestForIntradayBars request = new RequestForIntradayBars();
                request.Securities.Add(new Security("IBM US Equity"));
                request.Fields.Add(MarketDataAdapter.FieldTable["LAST_PRICE"]);
                request.StartDateTime = DateTime.Now.AddHours(-1);
                request.EndDateTime = DateTime.Now;
                request.AspectTimeBarSize = 15;
                request.AspectFields.Add(AspectField.AspectTime);
                request.AspectFields.Add(AspectField.AspectHigh);
                request.AspectFields.Add(AspectField.AspectLow);
                return request;
            });

            Assert.Null(reply.ReplyError);
            AspectFieldDataItem bars = (AspectFieldDataItem)reply.GetSecurityDataItems().Cast<SecurityDataItem>().Single().FieldsData.Cast<FieldDataItem>().Single();
            AspectFieldItem[] aspects = bars.AspectFieldItems.Cast<AspectFieldItem>().ToArray();
            Assert.Equal(3, aspects.Length);
            DateTime[] times = aspects[0].DataPoints.Cast<DataPoint>().Select(p => (DateTime)p.Value).ToArray();
            Assert.True(times.Length >= 4);
            Assert.Equal(TimeSpan.FromMinutes(15), times[1] - times[0]);
            for (int i = 0; i < times.Length; i++)
                Assert.True(Convert.ToDouble(aspects[1].DataPoints[i].Value) >= Convert.ToDouble(aspects[2].DataPoints[i].Value));
        }

        [Fact]
        public void IntradayRaw_GivesTicksInTheRange()
        {
            DateTime start = DateTime.Now.AddMinutes(-30);
            DataPointsCollection ticks = Points(Run(() =>
            {
                RequestForIntradayRaw request = new RequestForIntradayRaw();
                request.Securities.Add(new Security("IBM US Equity"));
                request.Fields.Add(MarketDataAdapter.FieldTable["LAST_PRICE"]);
                request.StartDateTime = start;
                request.EndDateTime = DateTime.Now;
                return request;
            }), "IBM US Equity", "LAST_PRICE");

            Assert.NotEmpty(ticks);
            Assert.All(ticks.Cast<DataPoint>(), p => Assert.True(Convert.ToDouble(p.Value) > 0));
        }

        [Fact]
        public void RealtimeRequest_TicksUntilCancelled()
        {
            MarketDataAdapter.Startup();
            try
            {
                RequestForRealtime request = new RequestForRealtime();
                request.Securities.Add(new Security("IBM US Equity"));
                request.Fields.Add(MarketDataAdapter.FieldTable["LAST_PRICE"]);
                int ticks = 0;
                ManualResetEvent ticked = new ManualResetEvent(false);
                request.ReplyEvent += reply =>
                {
                    if (Convert.ToDouble(Points(reply, "IBM US Equity", "LAST_PRICE")[0].Value) > 0)
                    {
                        Interlocked.Increment(ref ticks);
                        ticked.Set();
                    }
                };

                MarketDataAdapter.SendRequest(request);
                Assert.True(ticked.WaitOne(10000));
                MarketDataAdapter.CancelRequest(request.RequestId);
                Thread.Sleep(500);
                int afterCancel = ticks;
                Thread.Sleep(1000);

                Assert.Equal(afterCancel, ticks);
            }
            finally
            {
                MarketDataAdapter.Shutdown();
            }
        }

        [Fact]
        public void RequestBatch_TellsOfARefusedRequestAndSendsTheRest()
        {
            string refused = null;
            ManualResetEvent told = new ManualResetEvent(false);
            StatusEventHandler onStatus = (status, description) =>
            {
                if (status == StatusCode.UnableToSendRequest)
                {
                    refused = description;
                    told.Set();
                }
            };
            MarketDataAdapter.StatusEvent += onStatus;
            MarketDataAdapter.Startup();
            try
            {
                RequestForStatic request = new RequestForStatic { Securities = { new Security("IBM US Equity") }, Fields = { MarketDataAdapter.FieldTable["NAME"] } };
                ManualResetEvent replied = new ManualResetEvent(false);
                request.ReplyEvent += reply => replied.Set();

                // A tick stream can't join a realtime request, so the mapper refuses it.
                MarketDataAdapter.SendRequest(new IRequestBase[]
                {
                    new RequestForRealtime { Securities = { new Security("IBM US Equity") }, Fields = { MarketDataAdapter.FieldTable["LAST_PRICE"] } },
                    (Request)new RequestForTickStream { Securities = { new Security("IBM US Equity") } },
                    request
                });

                Assert.True(told.WaitOne(10000));
                Assert.Contains("TickStreamException", refused);
                Assert.True(replied.WaitOne(10000));
            }
            finally
            {
                MarketDataAdapter.StatusEvent -= onStatus;
                MarketDataAdapter.Shutdown();
            }
        }

        [Fact]
        public void Shutdown_ClosesTheConnectionsToTheAgent()
        {
            Func<int> open = () => System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.RemoteEndPoint.Port == _agent.Port && c.State == System.Net.NetworkInformation.TcpState.Established);
            int before = open();

            Run(() => new RequestForStatic { Securities = { new Security("IBM US Equity") }, Fields = { MarketDataAdapter.FieldTable["NAME"] } });
            Thread.Sleep(500);

            Assert.Equal(before, open());
        }

        [Fact]
        public void TickStream_RaisesTicksOnTheAdapterEvent()
        {
            int ticks = 0;
            ReplyEventHandler handler = reply =>
            {
                if (reply is BaseTickReply)
                    Interlocked.Increment(ref ticks);
            };
            MarketDataAdapter.ReplyEvent += handler;
            MarketDataAdapter.Startup();
            try
            {
                RequestForTickStream request = new RequestForTickStream();
                request.Securities.Add(new Security("IBM US Equity"));
                MarketDataAdapter.SendRequest(request);
                Thread.Sleep(2000);

                Assert.True(ticks > 0);
            }
            finally
            {
                MarketDataAdapter.ReplyEvent -= handler;
                MarketDataAdapter.Shutdown();
            }
        }

        [Fact]
        public void IntradayActions_MapToTheirValueSizeAndConditionFields()
        {
            Talrotro.OfficeTools.DataModel.FieldMapping lastPrice;
            try
            {
                lastPrice = Talrotro.OfficeTools.DataModel.IntradayActionFieldMapping.FieldMappings[Talrotro.OfficeTools.DataModel.IntradayActionFieldMapping.IntradayActionType.lastPrice];
            }
            finally
            {
                MarketDataAdapter.Shutdown();
            }

            Assert.Equal("SIZE_LAST_TRADE", lastPrice.SizeMnemonic);
            Assert.Equal("ALL_PRICE_COND_CODE", lastPrice.ConditionCodeMnemonic);
            Assert.Equal(Talrotro.OfficeTools.DataModel.IntradayActionFieldMapping.IntradayActionType.bid, Talrotro.OfficeTools.DataModel.IntradayActionFieldMapping.GetActionType("BID_SIZE"));
            Assert.Equal(Talrotro.OfficeTools.DataModel.IntradayActionFieldMapping.IntradayActionType.invalid, Talrotro.OfficeTools.DataModel.IntradayActionFieldMapping.GetActionType("bid"));
        }

        [Fact]
        public void ToolMetering_SendsItsTailAsAReportingRequest()
        {
            Talrotro.OfficeTools.Tool.ToolMetering.Register();
            try
            {
                Talrotro.OfficeTools.Tool.ToolMetering.SendMeteringTail(new System.Collections.Generic.KeyValuePair<string, string>("tool", "options"));
                Reply reply = MarketDataAdapter.SynchronousRequest(new RequestForStatic { Securities = { new Security("IBM US Equity") }, Fields = { MarketDataAdapter.FieldTable["NAME"] } }, 20000);

                Assert.Equal("IBM Equity", Points(reply, "IBM US Equity", "NAME")[0].Value);
            }
            finally
            {
                System.AppDomain.CurrentDomain.SetData("804B4E5E-DD23-412c-8DC6-3ED45E38981D", null);
                MarketDataAdapter.Shutdown();
            }
        }

        [Fact]
        public void ServerApi_IsRefusedWithoutAnApplicationId()
        {
            string api = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "api");
            string currencies = Path.GetTempFileName();
            File.WriteAllText(currencies, "USD|1|US Dollar");
            XmlDocument config = new XmlDocument();
            config.LoadXml("<Talrotro><TalrotroApi><Connection><Host>127.0.0.1</Host><Port>" + _agent.Port + "</Port></Connection>"
                + "<MarketDataAdapter><IsServerApi>true</IsServerApi><ApplicationIdTimeout>5000</ApplicationIdTimeout></MarketDataAdapter><Metadata>"
                + "<FieldTable>" + Path.Combine(api, "bbfields.tbl") + "</FieldTable><FieldTableOverrides>" + Path.Combine(api, "bbfields.ovr") + "</FieldTableOverrides>"
                + "<FieldTableExtendedDescriptions>" + Path.Combine(api, "bbfields.ext") + "</FieldTableExtendedDescriptions>"
                + "<CurrencyTable>" + currencies + "</CurrencyTable></Metadata></TalrotroApi></Talrotro>");
            MarketDataAdapter.IsServerApi = true;
            MarketDataAdapter.Startup(config.DocumentElement);
            try
            {
                RequestForStatic request = new RequestForStatic();
                request.Securities.Add(new Security("IBM US Equity"));
                request.Fields.Add(MarketDataAdapter.FieldTable["PX_LAST"]);
                Thread.Sleep(2000);

                Assert.Throws<InvalidUserCredentialsException>(() => MarketDataAdapter.SendRequest(request));
            }
            finally
            {
                MarketDataAdapter.Shutdown();
                MarketDataAdapter.IsServerApi = false;
            }
        }
    }
}
