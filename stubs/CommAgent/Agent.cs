// Part of the communication agent stand-in (see Program.cs): the agent's side of the protocol.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Talrotro.Api.DataTypes;
using Talrotro.Api.Metadata;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.DataServices.MetaData;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.Transport;
using Talrotro.PriroRa.Util;

namespace Talrotro.Stubs.CommAgent
{
    /// <summary>
    /// Accepts API connections on a loopback port and answers their requests. Realtime
    /// subscriptions get a tick every few hundred milliseconds until they are stopped.
    /// </summary>
    public sealed class Agent : IDisposable
    {
        private const int TickIntervalMs = 300;
        private const int ApiAccessTailType = 15;
        private const int ErrorNotAuthorized = -7;

        private readonly TcpAcceptor _acceptor;
        private readonly MarketData _data = new MarketData();
        private readonly Timer _tickTimer;
        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private int _nextMonitorId = 1000;

        private sealed class Subscription
        {
            public BBServerConnection Connection;
            public int MonitorId;
            public string Security;
            public int Sequence;
        }

        public Agent(int port)
        {
            _acceptor = new TcpAcceptor(port, typeof(BBServerConnection));
            _acceptor.NewConnection = OnNewConnection;
            _tickTimer = new Timer(SendTicks, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            _acceptor.Start();
            _tickTimer.Change(TickIntervalMs, TickIntervalMs);
        }

        public void Dispose()
        {
            _tickTimer.Dispose();
            _acceptor.Stop();
        }

        private void OnNewConnection(TcpServerConnection connection)
        {
            BBServerConnection conn = (BBServerConnection)connection;
            conn.MessageReady = OnMessage;
            conn.ConnectionClosed += closed =>
            {
                lock (_subscriptions)
                    _subscriptions.RemoveAll(s => s.Connection == closed);
            };
        }

        private void OnMessage(Message msg, object state)
        {
            BBServerConnection conn = (BBServerConnection)state;
            if (msg.PacketType != PacketTypeCode.ClientRequest)
                return;
            try
            {
                msg.MessageBody.Position = 0;
                HostOrderReader body = new HostOrderReader(msg.MessageBody);
                switch ((DataServiceCode)msg.PacketServiceCode)
                {
                    case DataServiceCode.TimezoneRequest: Timezone(conn, msg); break;
                    case DataServiceCode.ClientReportRequestFactory: ClientReport(conn, msg, body); break;
                    case DataServiceCode.StaticRequest: Static(conn, msg, body); break;
                    case DataServiceCode.HeaderRequest: Header(conn, msg, body); break;
                    case DataServiceCode.EnhancedHistoryRequest: History(conn, msg, body); break;
                    case DataServiceCode.IntradayRequest: Bars(conn, msg, body); break;
                    case DataServiceCode.EnhancedIntradayRequest: RawTicks(conn, msg, body); break;
                    case DataServiceCode.SubscriptionRequest: Subscribe(conn, msg, body); break;
                    case DataServiceCode.StopSubscriptionRequest:
                    case DataServiceCode.EnhancedStopSubscriptionRequest: Unsubscribe(conn, msg, body, false); break;
                    case DataServiceCode.StopAllSubscriptionsRequest: Unsubscribe(conn, msg, body, true); break;
                    case DataServiceCode.EnableFeatures: Send(conn, msg.CorrelationID, msg.PacketServiceCode, w => w.Write(0)); break;
                    case DataServiceCode.LogonStatus: LogonStatus(conn, msg, body); break;
                    case DataServiceCode.ServerApiUserRestrictions:
                    case DataServiceCode.ServerApiUserEntitlements:
                    case DataServiceCode.ServerApiSecurityEntitlements:
                    case DataServiceCode.ServerApiUserExchEntitlements:
                    case DataServiceCode.RealtimePermissionRequest:
                        // Licence queries are always refused.
                        Send(conn, msg.CorrelationID, msg.PacketServiceCode, w => { }, ErrorNotAuthorized);
                        break;
                    default:
                        Console.WriteLine("Unanswered request: service code {0}", msg.PacketServiceCode);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Request with service code {0} failed: {1}", msg.PacketServiceCode, ex);
            }
        }

        /// <summary>Sends a response with this body; a non-zero misc value is an error.</summary>
        private static void Send(BBServerConnection conn, uint correlationId, int serviceCode, Action<NetworkOrderWriter> body, int misc = 0)
        {
            ServerResponse reply = new ServerResponse(correlationId, serviceCode);
            NetworkOrderWriter writer = new NetworkOrderWriter(reply.MessageBody, false);
            body(writer);
            writer.Flush();
            reply.TailOffset = misc;
            conn.SendBBmessage(reply);
        }

        private static string CString(HostOrderReader reader)
        {
            StringBuilder sb = new StringBuilder();
            for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                sb.Append((char)b);
            return sb.ToString();
        }

        private static string FixedString(HostOrderReader reader, int length)
        {
            string text = Encoding.ASCII.GetString(reader.ReadBytes(length));
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        private static void WriteDouble(NetworkOrderWriter writer, double value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            writer.Write(bytes);
        }

        /// <summary>The tick value form: sign and excess-64 base-16 exponent, then 24 bits of fraction.</summary>
        private static byte[] TickValue(double value)
        {
            if (value == 0)
                return new byte[4];
            byte sign = (byte)(value < 0 ? 0x80 : 0);
            double fraction = Math.Abs(value);
            int exponent = 64;
            while (fraction >= 1) { fraction /= 16; exponent++; }
            while (fraction < 1.0 / 16) { fraction *= 16; exponent--; }
            int mantissa = (int)Math.Round(fraction * (1 << 24));
            if (mantissa >= 1 << 24) { mantissa >>= 4; exponent++; }
            return new byte[] { (byte)(sign | exponent), (byte)(mantissa >> 16), (byte)(mantissa >> 8), (byte)mantissa };
        }

        private static bool FromDesktop(Message msg)
        {
            foreach (Tail tail in msg.Tails)
            {
                GenericTail generic = tail as GenericTail;
                if (generic != null && generic.TailType == ApiAccessTailType)
                    return true;
            }
            return false;
        }

        private static void Timezone(BBServerConnection conn, Message msg)
        {
            int seconds = 0;
            try
            {
                TimeZoneInfo newYork = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
                DateTime now = DateTime.UtcNow;
                seconds = (int)(TimeZoneInfo.Local.GetUtcOffset(now) - newYork.GetUtcOffset(now)).TotalSeconds;
            }
            catch (TimeZoneNotFoundException)
            {
            }
            Send(conn, msg.CorrelationID, msg.PacketServiceCode, w =>
            {
                w.Write(1);
                w.Write(Encoding.ASCII.GetBytes(seconds.ToString()));
            });
        }

        /// <summary>
        /// Version and application info requests share a code; the second int tells them apart.
        /// A desktop client gets an application id made from its application info; a server API
        /// client is refused one.
        /// </summary>
        private static void ClientReport(BBServerConnection conn, Message msg, HostOrderReader body)
        {
            body.ReadInt32();
            int kind = body.ReadInt32();
            if (kind != 3)
            {
                Send(conn, msg.CorrelationID, msg.PacketServiceCode, w => { w.Write(1); w.Write((int)ClientReportRequestIDs.ReportVersionInfo); w.Write(1); });
                return;
            }
            if (!FromDesktop(msg))
            {
                Send(conn, msg.CorrelationID, msg.PacketServiceCode, w => { w.Write(1); w.Write(1); w.Write(0); }, 7);
                return;
            }
            string appInfo = Encoding.UTF8.GetString(body.ReadBytes((int)(body.BaseStream.Length - body.BaseStream.Position)));
            byte[] id = new byte[8];
            for (int i = 0; i < id.Length; i++)
                id[i] = (byte)(1 + 254 * MarketData.Hash(appInfo + i));
            Send(conn, msg.CorrelationID, msg.PacketServiceCode, w => { w.Write(1); w.Write(1); w.Write(id.Length); w.Write(id); });
        }

        private void Static(BBServerConnection conn, Message msg, HostOrderReader body)
        {
            body.ReadInt32();
            string[] securities = new string[body.ReadInt32()];
            for (int i = 0; i < securities.Length; i++)
                securities[i] = CString(body);
            body.ReadInt32Array(securities.Length);
            int[] fields = body.ReadInt32Array(body.ReadInt32());
            int[] overrideIds = body.ReadInt32Array(body.ReadInt32());
            string[] overrides = new string[overrideIds.Length];
            for (int i = 0; i < overrides.Length; i++)
            {
                IField field = _data.Field(overrideIds[i]);
                overrides[i] = (field == null ? overrideIds[i].ToString() : field.Mnemonic) + "=" + CString(body);
            }

            DateTime now = DateTime.Now;
            Send(conn, msg.CorrelationID, msg.PacketServiceCode, w =>
            {
                w.Write(securities.Length);
                w.Write(fields.Length);
                foreach (string security in securities)
                {
                    foreach (int id in fields)
                    {
                        IField field = _data.Field(id);
                        string value = !MarketData.IsKnown(security) ? "SECURITY UNKNOWN: " + security
                            : field == null ? "DATA UNAVAILABLE"
                            : _data.StaticValue(security, field, now, overrides);
                        w.Write(Encoding.ASCII.GetBytes(value));
                        w.Write((byte)0);
                    }
                }
            });
        }

        /// <summary>
        /// The fixed part of a header (204 bytes): id, scale, format, key, the day's prices with
        /// their valid flags, sizes and times.
        /// </summary>
        private static void WriteHeaderBase(NetworkOrderWriter w, string security)
        {
            DateTime now = DateTime.Now;
            double last = MarketData.Price(security, now);
            double open = MarketData.Price(security, now.Date);
            double spread = MarketData.Spread(security);
            float high = (float)Math.Max(open, last) * 1.01f;
            float low = (float)Math.Min(open, last) * 0.99f;
            int volume = MarketData.Volume(security, now.Date);
            int bidSize = MarketData.Size(security, "bid", now);
            int askSize = MarketData.Size(security, "ask", now);
            byte[] valid = { 0x40, 0, 0, 0 };
            byte[] key = new byte[32];
            Encoding.ASCII.GetBytes(security, 0, Math.Min(security.Length, 31), key, 0);

            w.Write(new byte[12]);                       // object id
            w.Write(1.0f);                               // scale
            w.Write(0);                                  // format
            w.Write(key);
            w.Write((float)open);
            w.Write(high);
            w.Write(low);
            w.Write((float)last);
            w.Write(valid);                              // flags of the last price
            w.Write((float)(last - spread));
            w.Write((float)(last + spread));
            w.Write((float)(last * 1.1));                // limit up
            w.Write((float)(last * 0.9));                // limit down
            w.Write(volume);
            w.Write(volume / 100);
            w.Write(9 * 3600);                           // time start
            w.Write(16 * 3600);                          // time end
            w.Write(0);                                  // open interest
            w.Write((int)now.TimeOfDay.TotalSeconds);    // time last
            w.Write(new byte[4]);                        // option key
            w.Write((float)MarketData.Price(security, now.Date.AddDays(-1)));
            w.Write(valid);                              // yesterday's last flags
            w.Write(valid);                              // open flags
            w.Write(valid);                              // high flags
            w.Write(10 * 3600);
            w.Write(valid);                              // low flags
            w.Write(11 * 3600);
            w.Write(bidSize);
            w.Write(askSize);
            // The values last set, which the API reads for the header fields.
            w.Write((float)open);
            w.Write(high);
            w.Write(low);
            w.Write((float)last);
            w.Write((float)(last - spread));
            w.Write((float)(last + spread));
            w.Write((float)MarketData.Yield(security, last - spread));
            w.Write((float)MarketData.Yield(security, last + spread));
            w.Write(volume);
            w.Write(volume / 100);
            w.Write(bidSize);
            w.Write(askSize);
            w.Write(int.Parse(now.ToString("yyyyMMdd")));
        }

        /// <summary>A request's securities: their count, one id each (not used), then their names.</summary>
        private static string[] SecurityList(HostOrderReader body)
        {
            int count = body.ReadInt32();
            body.ReadInt32Array(count);
            string[] securities = new string[count];
            for (int i = 0; i < count; i++)
                securities[i] = CString(body);
            return securities;
        }

        private static void Header(BBServerConnection conn, Message msg, HostOrderReader body)
        {
            body.ReadInt32();
            body.ReadInt32();
            body.ReadInt32();
            string[] securities = SecurityList(body);
            int count = securities.Length;

            Send(conn, msg.CorrelationID, msg.PacketServiceCode, w =>
            {
                w.Write(count);
                foreach (string security in securities)
                {
                    w.Write(MarketData.IsKnown(security) ? 0 : -1);
                    w.Write(1);                          // the old header layout, 256 bytes
                    WriteHeaderBase(w, security);
                    for (int i = 0; i < 8; i++)
                        w.Write(0);                      // filler
                    w.Write(new byte[4]);                // pricing sources
                    w.Write(int.Parse(DateTime.Now.ToString("yyyyMMdd")));
                    w.Write(int.Parse(DateTime.Now.AddDays(-1).ToString("yyyyMMdd")));
                }
            });
        }

        /// <summary>
        /// Resolves an extended date: no anchor is today, SD and ED are the other end of the range,
        /// and the offset moves by days, weeks, months, quarters, half years or years.
        /// </summary>
        private static DateTime Resolve(string text, DateTime other)
        {
            ExtendedDate date = ExtendedDate.Parse(text);
            DateTime day = date.Anchor == null ? DateTime.Today
                : ReferenceEquals(date.Anchor, DateAnchor.Start) || ReferenceEquals(date.Anchor, DateAnchor.End) ? other
                : date.Anchor.Date;
            if (date.Offset != null)
            {
                int n = date.Offset.Direction == OffsetDirection.Negative ? -date.Offset.Count : date.Offset.Count;
                switch (date.Offset.PeriodUnit)
                {
                    case PeriodUnit.Day: day = day.AddDays(n); break;
                    case PeriodUnit.Week: day = day.AddDays(7 * n); break;
                    case PeriodUnit.Month: day = day.AddMonths(n); break;
                    case PeriodUnit.Quarter: day = day.AddMonths(3 * n); break;
                    case PeriodUnit.SemiAnnual: day = day.AddMonths(6 * n); break;
                    case PeriodUnit.Year: day = day.AddYears(n); break;
                }
            }
            return day;
        }

        private static double HistoryValue(string security, IField field, DateTime day)
        {
            double close = MarketData.Price(security, day.AddHours(16));
            double open = MarketData.Price(security, day.AddHours(9));
            switch (field == null ? "" : field.Mnemonic)
            {
                case "PX_OPEN": return open;
                case "PX_HIGH": return Math.Round(Math.Max(open, close) * 1.01, 2);
                case "PX_LOW": return Math.Round(Math.Min(open, close) * 0.99, 2);
                case "PX_VOLUME": case "VOLUME": return MarketData.Volume(security, day);
                default: return close;
            }
        }

        private void History(BBServerConnection conn, Message msg, HostOrderReader body)
        {
            body.ReadInt32();
            int count = body.ReadInt32();
            int maxPoints = body.ReadInt32();
            int compression = body.ReadInt32();
            body.ReadInt32();
            string startText = FixedString(body, 32);
            string endText = FixedString(body, 32);
            string[] securities = new string[count];
            for (int i = 0; i < count; i++)
                securities[i] = CString(body);
            body.ReadInt32Array(count);
            body.ReadInt32Array(count);
            int[] fields = body.ReadInt32Array(body.ReadInt32());

            DateTime end = Resolve(endText, DateTime.Today);
            DateTime start = Resolve(startText, end);
            if (ExtendedDate.Parse(endText).Anchor == DateAnchor.Start)
                end = Resolve(endText, start);
            List<DateTime> days = new List<DateTime>();
            for (DateTime day = start; day <= end && days.Count < maxPoints; day = day.AddDays(1))
            {
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                    days.Add(day);
            }

            MemoryStream points = new MemoryStream();
            NetworkOrderWriter pw = new NetworkOrderWriter(points, false);
            int total = 0;
            foreach (string security in securities)
            {
                if (!MarketData.IsKnown(security))
                    continue;
                foreach (int id in fields)
                {
                    IField field = _data.Field(id);
                    foreach (DateTime day in days)
                    {
                        pw.Write(int.Parse(day.ToString("yyyyMMdd")));
                        pw.Write(0);
                        WriteDouble(pw, HistoryValue(security, field, day));
                        total++;
                    }
                }
            }
            pw.Flush();

            Send(conn, msg.CorrelationID, msg.PacketServiceCode, w =>
            {
                w.Write(total);
                w.Write(compression);
                w.Write(count);
                w.Write(fields.Length);
                w.Write(0);                              // no string fields
                foreach (string security in securities)
                    w.Write(MarketData.IsKnown(security) ? 0 : (int)Talrotro.Api.AvailableErrorCode.NASec);
                foreach (string security in securities)
                {
                    foreach (int id in fields)
                        w.Write(MarketData.IsKnown(security) ? days.Count : 0);
                }
                if (compression == (int)CompressionType.ZLIB)
                    w.Write(Zlib.Compress(points.GetBuffer(), (int)points.Length));
                else
                    w.Write(points.GetBuffer(), 0, (int)points.Length);
            });
        }

        /// <summary>The 256-byte header block of a time series reply.</summary>
        private static void WriteTimeSeriesHeader(NetworkOrderWriter w, string security)
        {
            MemoryStream block = new MemoryStream();
            NetworkOrderWriter bw = new NetworkOrderWriter(block, false);
            bw.Write(MarketData.IsKnown(security) ? 0 : -1);
            bw.Write(0);
            WriteHeaderBase(bw, security);
            bw.Flush();
            w.Write(block.GetBuffer(), 0, (int)block.Length);
            w.Write(new byte[256 - block.Length]);
        }

        private static void Bars(BBServerConnection conn, Message msg, HostOrderReader body)
        {
            body.ReadInt32();
            string security = FixedString(body, 32);
            body.ReadInt32();
            int flags = body.ReadInt32();
            int compression = body.ReadInt32();
            body.ReadInt32();
            int start = body.ReadInt32();
            int end = body.ReadInt32();
            int barMinutes = Math.Max(body.ReadInt32(), 1);

            MemoryStream ticks = new MemoryStream();
            NetworkOrderWriter tw = new NetworkOrderWriter(ticks, false);
            int records = 0;
            if (MarketData.IsKnown(security))
            {
                for (int t = start - start % 60; t < end; t += barMinutes * 60)
                {
                    DateTime barStart = TalrotroDateTime.ToLocalDateTime(t);
                    double open = MarketData.Price(security, barStart);
                    double close = MarketData.Price(security, barStart.AddMinutes(barMinutes));
                    int volume = MarketData.Volume(security, barStart) / 100;
                    tw.Write((int)TickType.bTickTIME); tw.Write(t);
                    tw.Write((int)TickType.bTickOPEN); tw.Write((float)open);
                    tw.Write((int)TickType.bTickHIGH); tw.Write((float)(Math.Max(open, close) + 0.05));
                    tw.Write((int)TickType.bTickLOW); tw.Write((float)(Math.Min(open, close) - 0.05));
                    tw.Write((int)TickType.bTickBT_LAST_RECAP); tw.Write((float)close);
                    tw.Write((int)TickType.bTickVOLUME); tw.Write(volume);
                    tw.Write((int)TickType.bTickBT_MKT_TURN); tw.Write((float)Math.Round(volume * (open + close) / 2));
                    tw.Write((int)TickType.bTickTICK_NUM); tw.Write(volume / 100 + 1);
                    records += 8;
                }
            }
            tw.Flush();

            Send(conn, msg.CorrelationID, msg.PacketServiceCode, w =>
            {
                w.Write(records);
                w.Write(new byte[8]);
                WriteTimeSeriesHeader(w, security);
                w.Write(new byte[8]);
                w.Write(compression);
                w.Write(flags & (int)IntraDayType.BTimeSeriesBARS);
                if (compression == (int)CompressionType.ZLIB)
                    w.Write(Zlib.Compress(ticks.GetBuffer(), (int)ticks.Length));
                else
                    w.Write(ticks.GetBuffer(), 0, (int)ticks.Length);
            });
        }

        /// <summary>Raw tick type codes of the enhanced time series reply (the flag byte's high nibble).</summary>
        private static int RawTickCode(int tickType)
        {
            switch ((TickType)tickType)
            {
                case TickType.bTickASK: return 1;
                case TickType.bTickBID: return 2;
                case TickType.bTickBT_MID_PRICE: return 3;
                case TickType.bTickASK_BEST: return 9;
                case TickType.bTickBID_BEST: return 10;
                default: return 4;
            }
        }

        private static void RawTicks(BBServerConnection conn, Message msg, HostOrderReader body)
        {
            body.ReadInt32();
            body.ReadInt32();
            string security = FixedString(body, 36);
            body.ReadInt32();
            int compression = body.ReadInt32();
            body.ReadInt32();
            int start = body.ReadInt32();
            int end = body.ReadInt32();
            int[] tickTypes = body.ReadInt32Array(body.ReadInt32());

            MemoryStream ticks = new MemoryStream();
            NetworkOrderWriter tw = new NetworkOrderWriter(ticks, false);
            int count = 0;
            if (MarketData.IsKnown(security))
            {
                // One tick of each asked type a minute.
                for (int t = start - start % 60; t < end && count < 100000; t += 60)
                {
                    double price = MarketData.Price(security, TalrotroDateTime.ToLocalDateTime(t));
                    foreach (int tickType in tickTypes)
                    {
                        int code = RawTickCode(tickType);
                        double spread = MarketData.Spread(security);
                        tw.Write(t);
                        tw.Write((float)(code == 2 || code == 10 ? price - spread : code == 1 || code == 9 ? price + spread : price));
                        tw.Write(new byte[] { (byte)(code << 4), 0, 0, 0 });
                        tw.Write(100 + t % 900);
                        count++;
                    }
                }
            }
            tw.Flush();

            Send(conn, msg.CorrelationID, msg.PacketServiceCode, w =>
            {
                w.Write((short)8);
                w.Write((short)0);
                w.Write((int)IntraDayType.ENHANCED_EVENTS);
                WriteTimeSeriesHeader(w, security);
                w.Write(compression);
                w.Write(count);
                if (compression == (int)CompressionType.ZLIB)
                    w.Write(Zlib.Compress(ticks.GetBuffer(), (int)ticks.Length));
                else
                    w.Write(ticks.GetBuffer(), 0, (int)ticks.Length);
            });
        }

        private void Subscribe(BBServerConnection conn, Message msg, HostOrderReader body)
        {
            body.ReadInt32();
            string[] securities = SecurityList(body);
            int count = securities.Length;

            int[] monitorIds = new int[count];
            int[] errors = new int[count];
            lock (_subscriptions)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!MarketData.IsKnown(securities[i]))
                    {
                        errors[i] = -3001;
                        continue;
                    }
                    monitorIds[i] = ++_nextMonitorId;
                    _subscriptions.Add(new Subscription { Connection = conn, MonitorId = monitorIds[i], Security = securities[i] });
                }
            }
            Send(conn, msg.CorrelationID, msg.PacketServiceCode, w =>
            {
                w.Write(count);
                w.Write(monitorIds);
                w.Write(new byte[12 * count]);
                w.Write(errors);
            });
        }

        private void Unsubscribe(BBServerConnection conn, Message msg, HostOrderReader body, bool all)
        {
            body.ReadInt32();
            List<int> ids = new List<int>(all ? new int[0] : body.ReadInt32Array(body.ReadInt32()));
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Connection == conn && (all || ids.Contains(s.MonitorId)));
            if (!all)
                Send(conn, msg.CorrelationID, msg.PacketServiceCode, w => { });
        }

        /// <summary>
        /// Each subscription gets a tick in turn: a trade, a bid, then an ask at the current price.
        /// </summary>
        private void SendTicks(object state)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.ToArray();
            DateTime now = DateTime.Now;
            foreach (Subscription s in subscriptions)
            {
                int step = s.Sequence++ % 3;
                TickType type = step == 0 ? TickType.bTickTRADE : step == 1 ? TickType.bTickBID : TickType.bTickASK;
                double price = MarketData.Price(s.Security, now) + (step == 1 ? -MarketData.Spread(s.Security) : step == 2 ? MarketData.Spread(s.Security) : 0);
                try
                {
                    Send(s.Connection, 0, (int)DataServiceCode.TickDataReply, w =>
                    {
                        w.Write(1);
                        w.Write(s.MonitorId);
                        w.Write(TickValue(price));
                        w.Write(100 * (1 + s.Sequence % 10));
                        w.Write(new byte[] { 0, 0, (byte)type, 0 });
                        w.Write((int)now.TimeOfDay.TotalSeconds);
                    });
                }
                catch (Exception)
                {
                    lock (_subscriptions)
                        _subscriptions.Remove(s);
                }
            }
        }

        private static void LogonStatus(BBServerConnection conn, Message msg, HostOrderReader body)
        {
            body.ReadInt32();
            int uuid = body.ReadInt32();
            Send(conn, msg.CorrelationID, msg.PacketServiceCode, w => w.Write(uuid > 0 ? 0 : -1));
        }
    }
}
