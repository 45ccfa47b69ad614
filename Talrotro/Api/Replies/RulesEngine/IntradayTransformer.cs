/*
 * Converts intraday time-series reply messages into reply objects keyed by security and field, and
 * hands each result to the server request it came from. Bar replies are regrouped from runs of
 * eight bar ticks into one column per bar value, and missing bar slots can be padded. Raw tick
 * replies are decoded tick by tick into a fourteen-slot per-field cache (_rawIntradayCol), and
 * that cache is then copied onto the reply under fixed field-table entries. Raw replies that need
 * condition codes wait in a locked queue until MetadataLoaded runs and flushes them. Enhanced
 * replies take condition codes from each tick's own string data and skip ticks for fields not
 * requested, using _fieldsHeld. Both _rawIntradayCol and _fieldsHeld are replaced at the start of
 * each pass, so a pass's results depend on no other pass touching them meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Api.DataTypes.MetaData;
using Talrotro.Api.Replies.Utility;
using Talrotro.Api.Replies.Server;
using Talrotro.Api.Requests.Server;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.DataServices.MetaData;


namespace Talrotro.Api.Replies.RulesEngine
{
    /// <summary>
    /// One instance serves many replies. Its per-pass state is _rawIntradayCol and _fieldsHeld, and
    /// its cross-call state is the pending queue and the metadata flag. Dispose only empties the
    /// pending queue.
    /// </summary>
    internal class IntradayTransformer : IDisposable
    {
        /// <summary>
        /// Starts false and is set only by MetadataLoaded. Nothing shown resets it, so once
        /// metadata is loaded every later raw reply is transformed at once instead of being queued.
        /// </summary>
        private bool _isMetadataLoaded;
        /// <summary>
        /// Maps FieldReference to Field for the request currently being handled by the enhanced
        /// path. TransformEnhancedRawIntradayReply tests entries for null to decide whether a tick
        /// type is wanted at all.
        /// </summary>
        private Hashtable _fieldsHeld = new Hashtable();
        /// <summary>
        /// Holds RawIntradayData items that wait for condition-code metadata. It also serves as the
        /// lock object for both enqueueing and flushing, which is what keeps the flag check in
        /// TransformData and the flush in MetadataLoaded from losing an item between them.
        /// </summary>
        private Queue _queueIntradayData;
        /// <summary>
        /// Turns the Int32 condition-code words read from a raw message body into strings. It is
        /// only consulted when condition codes were requested.
        /// </summary>
        private CCExtracter _ccExtracter;
        private FieldTable _fieldTable;
        /// <summary>
        /// Per-pass cache with one collection per RawField member, indexed by the enum's integer
        /// value. It must be recreated with length 14 before each raw or enhanced transform,
        /// otherwise points from an earlier reply would be merged into the next one.
        /// </summary>
        private DataPointsCollection[] _rawIntradayCol;
        /// <summary>
        /// Starts at the invalid marker from ReplyProcessor and is read and written only through
        /// TimezoneSecFromNY under _TzaLock.
        /// </summary>
        private int _tza = ReplyProcessor._InvalidTzaValue;
        private object _TzaLock = new object();
        private const double dFieldNAVal = -1073741824;

        /// <summary>
        /// Blocks construction without a field table and condition-code extracter, both of which
        /// the transform methods dereference.
        /// </summary>
        private IntradayTransformer() {}

        /// <summary>
        /// The field table supplies the Field objects that the decoded slots are stored under. The
        /// queue is created here because both flushing and enqueueing lock on it.
        /// </summary>
        public IntradayTransformer(FieldTable fieldTable,
            CCExtracter ccExtracter)
        {
            _isMetadataLoaded = false;
            _ccExtracter = ccExtracter;
            _fieldTable = fieldTable;
            _queueIntradayData = new Queue();
        }

        /// <summary>
        /// Sets the flag before flushing. TransformData re-reads the flag inside the queue lock
        /// after enqueueing, so an item added just as this runs is either flushed here or flushed
        /// by TransformData itself.
        /// </summary>
        public void MetadataLoaded()
        {
            _isMetadataLoaded = true;
            FlushRepliesToServerRequest();
        }
        /// <summary>
        /// Drains every queued raw reply while holding the queue lock. Each reply is transformed,
        /// reversed when the request asks for reverse order, and delivered, so ProcessReply
        /// callbacks run under the lock and any concurrent enqueue waits until the drain finishes.
        /// </summary>
        public void FlushRepliesToServerRequest()
        {
            lock (_queueIntradayData)
            {
                while (_queueIntradayData.Count > 0)
                {
                    RawIntradayData rawData = (RawIntradayData)_queueIntradayData.Dequeue();
                    // Each queued reply gets a fresh fourteen-slot cache, because
                    // TransformRawIntradayReply appends into whatever array is current.
                    _rawIntradayCol = new DataPointsCollection[14];
                    // Queued items exist only because condition codes were requested, so decoding
                    // always reads the per-tick condition-code words from the message body here.
                    IntradayReply intradayReply = TransformRawIntradayReply(rawData, true/*condCodeRequested*/);
                    // Reverse this reply for reverse chronological order
                    if ( rawData.ServerRequest.Request.ReverseChronological )
                    {
                        ReplyUtil.ReverseOrderOfArray(intradayReply);
                    }
                    // Delivery goes through the captured ServerRequest, so the reply reaches the
                    // request that produced the message even when the flush happens much later.
                    rawData.ProcessReply(intradayReply);
                }
            }
        }

        /// <summary>
        /// Pairs a raw time-series message with its originating request so that the message can sit
        /// in the queue and be delivered later.
        /// </summary>
        internal class RawIntradayData
        {
            private TimeseriesReplyMessage _tseriesReply;
            private ServerRequest _serverRequest;
            private int _tza = ReplyProcessor._InvalidTzaValue;
            private object _TzaLock = new object();

            private RawIntradayData() {}
            public RawIntradayData(TimeseriesReplyMessage tseriesReply, ServerRequest serverRequest)
            {
                _tseriesReply = tseriesReply;
                _serverRequest = serverRequest;
            }

            public TimeseriesReplyMessage BBCommTimeseriesReply
            {
                get {return _tseriesReply;}
            }
            public ServerRequest ServerRequest
            {
                get {return _serverRequest;}
            }
            /// <summary>
            /// Forwards straight to the captured request's ProcessReply.
            /// </summary>
            public void ProcessReply(MarketReply serverReply)
            {
                _serverRequest.ProcessReply(serverReply);
            }
        }
        /// <summary>
        /// Same pairing as RawIntradayData, but for enhanced messages. The enhanced path transforms
        /// it at once and never queues it.
        /// </summary>
        internal class EnhancedRawIntradayData
        {
            private EnhancedTimeseriesReplyMessage _tseriesReply;
            private ServerRequest _serverRequest;
            private int _tza = ReplyProcessor._InvalidTzaValue;
            private object _TzaLock = new object();

            private EnhancedRawIntradayData() {}
            public EnhancedRawIntradayData(EnhancedTimeseriesReplyMessage tseriesReply, ServerRequest serverRequest)
            {
                _tseriesReply = tseriesReply;
                _serverRequest = serverRequest;
            }

            public EnhancedTimeseriesReplyMessage BBCommTimeseriesReply
            {
                get {return _tseriesReply;}
            }
            public ServerRequest ServerRequest
            {
                get {return _serverRequest;}
            }
            public void ProcessReply(MarketReply serverReply)
            {
                _serverRequest.ProcessReply(serverReply);
            }
        }
        /// <summary>
        /// Appends one time-stamped point to the cache slot for index and creates the slot on first
        /// use. The serverReply and security parameters are not read. The kind of point depends on
        /// the runtime type of objVal, so callers signal an error simply by passing a ReplyError.
        /// </summary>
        private void CacheValue(IntradayReply serverReply,
                                Security security,
                                RawField index,
                                Object objVal,
                                DateTime rawTime)
        {
            DataPointsCollection fieldData = _rawIntradayCol[(int)index];

            if(fieldData == null)
            {
                fieldData = new DataPointsCollection();
                _rawIntradayCol[(int)index] = fieldData;
            }

            // ReplyError goes into the error argument with no value. A DataPointsCollection, as
            // used for the condition-code lists, becomes a nested collection. Anything else, such
            // as a scaled price or a size, becomes the plain value.
            if(objVal is ReplyError)
            {
                fieldData.Add(new DataPoint((ReplyError)objVal, null, rawTime));
            }
            else if(objVal is DataPointsCollection)
            {
                fieldData.Add(new DataPoint(null, null, rawTime, (DataPointsCollection)objVal));
            }
            else
            {
                fieldData.Add(new DataPoint(null, objVal, rawTime));
            }
        }

        /// <summary>
        /// Copies one cache slot onto the reply for the given security and field. Several fields
        /// may read the same slot; for example, the volume slot is stored under two field entries.
        /// </summary>
        private void ConvertCacheValuesToArray(IntradayReply serverReply, 
            Security security, 
            Field field, 
            RawField index)
        {
            DataPointsCollection fieldData = _rawIntradayCol[(int)index];

            // A slot that never received a point, because no tick of that type arrived, becomes a
            // one-point collection carrying an NAHistory error with time -1. Every listed field
            // therefore gets some value.
            if(fieldData == null)
            {
                fieldData = new DataPointsCollection(1);
                fieldData.Add(new DataPoint(new ReplyError(AvailableErrorCode.NAHistory), null, -1));
            }
            serverReply.SetValue(security, field, fieldData);
        }
        /// <summary>
        /// Builds a bar reply from bar ticks that arrive in groups of eight, one tick per bar
        /// value, and consumes them eight at a time into eight columns indexed 0 to 7. Under
        /// PreviousDay or ShowNoNumber, the expected bar times are walked from the request start
        /// and gaps are filled. Each aspect field then selects a column, and the selected columns
        /// are nested in one collection stored under the first security and first field.
        /// </summary>
        public IntradayReply TransformBarsIntradayReply(TimeseriesReplyMessage tseriesReply, ServerRequest serverRequest)
        {
            int iTimeToCloud = 0;

            int iNumCloudBars = 0;

            IntradayBarsReply TransformedReply = new IntradayBarsReply(tseriesReply.CorrelationID, serverRequest.Request.AspectFields.ToArray());
            TransformedReply.InvalidFields = serverRequest.InvalidFields;
            BarTick[] barTicks = tseriesReply.BarTicks;
            // Provisional start of the expected-bar clock. The block below overwrites it whenever
            // ticks exist.
            if (barTicks.Length > 0)
            {
                iTimeToCloud = TalrotroDateTime.ToTalrotroTime(barTicks[0].Time);
            }

            // Gap filling is sized from the request window only when a fill mode is set, the
            // message carries no positive PacketMisc and at least one bar tick exists. In every
            // other case the bar count comes from the tick count.
            if ((serverRequest.Request.NonTradingDayValue == NonTradingDayValue.PreviousDay || serverRequest.Request.NonTradingDayValue == NonTradingDayValue.ShowNoNumber)
                && tseriesReply.PacketMisc <= 0 
                && barTicks.Length > 0)
            {
                // Drops the remainder modulo 60 from the start time. For example, a start of 1000
                // becomes 1000 - 40 = 960.
                int iBarStartMidnightTime = TalrotroDateTime.ToTalrotroTime(serverRequest.Request.StartDateTime) - (TalrotroDateTime.ToTalrotroTime(serverRequest.Request.StartDateTime) % 60);

                // Whole bars between the truncated start and the end. With end 2800, start 960 and
                // bar size 5, this is (2800 - 960) / 300 = 6.
                iNumCloudBars = (TalrotroDateTime.ToTalrotroTime(serverRequest.Request.EndDateTime) - iBarStartMidnightTime) / (60 * serverRequest.Request.AspectTimeBarSize);
                int aspectBarDuration = 0;
                // A bar size of 60 uses 59 as the divisor for the remainder test below. Any other
                // size is used as it is.
                if (serverRequest.Request.AspectTimeBarSize == 60)
                    aspectBarDuration = 59;
                else
                    aspectBarDuration = serverRequest.Request.AspectTimeBarSize;
                // A nonzero remainder adds one more bar for a partial interval. Continuing the
                // example, 1840 % 300 = 40, so 7 bars are walked. With bar size 60, 1840 / 3600 =
                // 0, and 1840 % 3540 = 1840 gives 1 bar.
                int iCloudTime = (TalrotroDateTime.ToTalrotroTime(serverRequest.Request.EndDateTime) - iBarStartMidnightTime) % (60 * aspectBarDuration);
                if (iCloudTime != 0)
                {
                    iNumCloudBars++;
                }
            }
            else
            {
                // Without gap filling, each bar is exactly eight ticks, so 24 ticks give 3 bars.
                // Integer division ignores a trailing partial group, which keeps the eight-tick
                // reads below within the array.
                iNumCloudBars = barTicks.Length / 8;
            }

            if (barTicks.Length > 0)
            {
                // In fill modes the clock restarts at the truncated request start, even when
                // PacketMisc was positive above. Otherwise it starts at the first tick's time.
                if ((serverRequest.Request.NonTradingDayValue == NonTradingDayValue.PreviousDay || serverRequest.Request.NonTradingDayValue == NonTradingDayValue.ShowNoNumber))
                {
                    iTimeToCloud = TalrotroDateTime.ToTalrotroTime(serverRequest.Request.StartDateTime) - (TalrotroDateTime.ToTalrotroTime(serverRequest.Request.StartDateTime) % 60);
                }
                else
                {
                    iTimeToCloud = TalrotroDateTime.ToTalrotroTime(barTicks[0].Time);
                }
            }
            // Columns in the order the switch fills them: time, open, high, low, last recap,
            // volume, turnover and tick number. The aspect fields' integer values must fall in 0
            // to 7 to select one of them.
            DataPointsCollection[] TransformedCollection = new DataPointsCollection[8];
            for (int i = 0; i < 8; i++)
            {
                TransformedCollection[i] = new DataPointsCollection(barTicks.Length / 8);
            }
            DataPointsCollection TransformedReplyCollection = new DataPointsCollection();

            int j = 0;
            // Last value seen per column, used by PreviousDay filling. The initial ReplyError
            // marks a column that has had no real bar yet, so filling before the first bar yields
            // NANA instead of a stale value.
            object[] prevfieldValues = new object[8];
            for (int i = 0; i < 8; i++)
            {
                prevfieldValues[i] = new ReplyError(AvailableErrorCode.NANA);
            }
            // Walks expected bar slots. j is the index into barTicks and advances by eight only
            // when a real bar is consumed, so filler slots and real bars interleave in time order.
            for (int barCounter = 0; barCounter < iNumCloudBars; barCounter++)
            {

                if ((serverRequest.Request.NonTradingDayValue == NonTradingDayValue.PreviousDay || serverRequest.Request.NonTradingDayValue == NonTradingDayValue.ShowNoNumber))
                {
                    // A slot is filled when the ticks are used up or the next tick's time is later
                    // than the expected slot time. A tick at or before the slot time is consumed
                    // as the bar for this slot.
                    if ((j >= barTicks.Length) || (TalrotroDateTime.ToTalrotroTime(barTicks[j].Time) > iTimeToCloud))
                    {
                        DateTime noData = TalrotroDateTime.ToLocalDateTime(iTimeToCloud);
                        // ShowNoNumber puts the filler time in column 0 and a NANA ReplyError as
                        // the value in every other column, whatever was seen before.
                        if (serverRequest.Request.NonTradingDayValue == NonTradingDayValue.ShowNoNumber)
                        {
                            for (int fieldIndex = 0; fieldIndex < 8; fieldIndex++)
                            {
                                if (fieldIndex == 0)
                                {
                                    TransformedCollection[fieldIndex].Add(new DataPoint(null, noData, noData));
                                }
                                else
                                {
                                    TransformedCollection[fieldIndex].Add(new DataPoint(null, new ReplyError(AvailableErrorCode.NANA), noData));
                                }
                            }
                        }
                        else
                        {
                            for (int fieldIndex = 0; fieldIndex < 8; fieldIndex++)
                            {
                                // PreviousDay repeats the last real value per column. Column 0
                                // still gets the filler time rather than the previous bar's time,
                                // so timestamps stay on the expected grid.
                                if (prevfieldValues[fieldIndex] is ReplyError)
                                {
                                    TransformedCollection[fieldIndex].Add(new DataPoint(null, new ReplyError(AvailableErrorCode.NANA), noData));
                                    if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                                    {
                                        Logger.WriteLine("Time: <" + noData + ">\tType: <" + fieldIndex + ">\tValue: <" + AvailableErrorCode.NANA + ">");
                                    }
                                }
                                else
                                {
                                    if (fieldIndex == 0)
                                    {
                                        TransformedCollection[fieldIndex].Add(new DataPoint(null, noData, noData));
                                    }
                                    else
                                    {
                                        TransformedCollection[fieldIndex].Add(new DataPoint(null, prevfieldValues[fieldIndex], noData));
                                        if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                                        {
                                            Logger.WriteLine("Time: <" + noData + ">\tType: <" + fieldIndex + ">\tValue: <" + prevfieldValues[fieldIndex] + ">");
                                        }
                                    }
                                }
                            }
                        }
                        // Moves the clock one bar ahead, treating AspectTimeBarSize as a count of
                        // 60-unit steps, and retries the same tick against the next slot.
                        iTimeToCloud = iTimeToCloud + (serverRequest.Request.AspectTimeBarSize * 60);
                        continue;
                    }
                }
                
                if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + barTicks[j].Time + ">\tType: <" + barTicks[j].Type + ">\tValue: <" + barTicks[j].Value + ">");
                }
                // Stops at the first bar whose time passes the request end. Later ticks are
                // ignored.
                if (barTicks[j].Time > serverRequest.Request.EndDateTime)
                {
                    break;
                }
                // Consumes exactly eight ticks, and each tick's Type picks its column. A Type
                // outside these eight cases still advances j but adds nothing.
                for (int i = 0; i < 8; i++, j++)
                {
                    switch (barTicks[j].Type)
                    {
                        case TickType.bTickTIME:
                            TransformedCollection[0].Add(new DataPoint(null, barTicks[j].Time,barTicks[j].Time));
                            prevfieldValues[0] = barTicks[j].Time;
                            break;

                        case TickType.bTickOPEN:
                            // Price-like values (open, high, low and last recap) are multiplied by
                            // the header Scale. Volume, turnover and tick number below are stored
                            // unscaled.
                            TransformedCollection[1].Add(new DataPoint(null, barTicks[j].Value * tseriesReply.HeaderReply.Scale, barTicks[j].Time));
                            prevfieldValues[1] = barTicks[j].Value * tseriesReply.HeaderReply.Scale;
                            break;

                        case TickType.bTickHIGH:
                            TransformedCollection[2].Add(new DataPoint(null, barTicks[j].Value * tseriesReply.HeaderReply.Scale, barTicks[j].Time));
                            prevfieldValues[2] = barTicks[j].Value * tseriesReply.HeaderReply.Scale;
                            break;

                        case TickType.bTickLOW:
                            TransformedCollection[3].Add(new DataPoint(null, barTicks[j].Value * tseriesReply.HeaderReply.Scale, barTicks[j].Time));
                            prevfieldValues[3] = barTicks[j].Value * tseriesReply.HeaderReply.Scale;
                            break;

                        case TickType.bTickBT_LAST_RECAP:
                            double scaledBarValue = barTicks[j].Value * tseriesReply.HeaderReply.Scale;
                            TransformedCollection[4].Add(new DataPoint(null, scaledBarValue, barTicks[j].Time));
                            prevfieldValues[4] = scaledBarValue;
                            break;

                        case TickType.bTickVOLUME:
                            TransformedCollection[5].Add(new DataPoint(null, barTicks[j].Value, barTicks[j].Time));
                            prevfieldValues[5] = barTicks[j].Value;
                            break;

                        case TickType.bTickBT_MKT_TURN:
                            TransformedCollection[6].Add(new DataPoint(null, barTicks[j].Value, barTicks[j].Time));
                            prevfieldValues[6] = barTicks[j].Value;
                            break;

                        case TickType.bTickTICK_NUM:
                            TransformedCollection[7].Add(new DataPoint(null, barTicks[j].Value, barTicks[j].Time));
                            prevfieldValues[7] = barTicks[j].Value;
                            break;
                    }
                }
                // In fill modes the clock also advances after a real bar, so the next expected
                // slot follows the bar that was just consumed.
                if ((serverRequest.Request.NonTradingDayValue == NonTradingDayValue.PreviousDay || serverRequest.Request.NonTradingDayValue == NonTradingDayValue.ShowNoNumber))
                {
                    iTimeToCloud = iTimeToCloud + (serverRequest.Request.AspectTimeBarSize * 60);
                }
            }
            // Builds the result in the order of the request's aspect fields. Each field's integer
            // value picks the column nested at that position.
            IAspectFieldEnumerator aspectReicIter = serverRequest.Request.AspectFields.GetEnumerator();
            while (aspectReicIter.MoveNext())
            {
                DataPointsCollection tempNextReplyCollection = (DataPointsCollection)TransformedCollection.GetValue((int)aspectReicIter.Current);

                // An empty column means no bar supplied that value. PacketMisc 0 yields NAHistory,
                // and a negative PacketMisc becomes a per-column error.
                if (tempNextReplyCollection == null || tempNextReplyCollection.Count == 0)
                {
                    ReplyError replyError;
                    if (tseriesReply.PacketMisc == 0)
                    {
                        replyError = new ReplyError(AvailableErrorCode.NAHistory);
                    }
                    else
                    {
                        // A positive PacketMisc instead sets the error on the whole reply and
                        // leaves the loop, so this column and any later aspect fields are not
                        // added.
                        if (tseriesReply.PacketMisc > 0)
                        {
                            TransformedReply._replyError = new ReplyError(tseriesReply.PacketMisc);
                            break;
                        }
                        else
                            replyError = new ReplyError(tseriesReply.PacketMisc);
                    }
                    tempNextReplyCollection.Add(new DataPoint(replyError, null, -1));
                }
                // Each column is nested in a point whose time argument is its one-based position,
                // 1, 2, 3, and so on, in aspect order.
                TransformedReplyCollection.Add(new DataPoint(null, null, TransformedReplyCollection.Count + 1, tempNextReplyCollection));


            }

            // The whole nested result is stored under the first security and first field only.
            // Other securities in the request get nothing from this method.
            TransformedReply.SetValue(serverRequest.Request.Securities[0], serverRequest.Request.Fields[0], TransformedReplyCollection);
            return TransformedReply;
        }

        /// <summary>
        /// Stores one shared single-point error collection, timestamped now, under the same
        /// thirteen field-table entries that the decoding path fills, for every security in the
        /// request. A caller that gets this reply sees the error per field instead of missing
        /// fields.
        /// </summary>
        private bool FixupIntradayErrorReply(IntradayRawReply ir, RawIntradayData rawData, ReplyError replyError)
        {
            DataPointsCollection fieldData = new DataPointsCollection();
            fieldData.Add(new DataPoint(replyError, null, DateTime.Now));
            foreach (Security security in rawData.ServerRequest.Request.Securities)
            {
                ir.SetValue(security, _fieldTable[1], fieldData);
                ir.SetValue(security, _fieldTable[2], fieldData);
                ir.SetValue(security, _fieldTable[3], fieldData);
                ir.SetValue(security, _fieldTable[7], fieldData);
                ir.SetValue(security, _fieldTable[1017], fieldData);
                ir.SetValue(security, _fieldTable[952], fieldData);
                ir.SetValue(security, _fieldTable[31], fieldData);
                ir.SetValue(security, _fieldTable[1019], fieldData);
                ir.SetValue(security, _fieldTable[953], fieldData);
                ir.SetValue(security, _fieldTable[32], fieldData);
                ir.SetValue(security, _fieldTable[1018], fieldData);
                ir.SetValue(security, _fieldTable[954], fieldData);
                ir.SetValue(security, _fieldTable[35], fieldData);
            }
            return true;
        }
        /// <summary>
        /// Same as the RawIntradayData overload; the enhanced path uses this one.
        /// </summary>
        private bool FixupIntradayErrorReply(IntradayRawReply ir, EnhancedRawIntradayData rawData, ReplyError replyError)
        {
            DataPointsCollection fieldData = new DataPointsCollection();
            fieldData.Add(new DataPoint(replyError, null, DateTime.Now));
            foreach (Security security in rawData.ServerRequest.Request.Securities)
            {
                ir.SetValue(security, _fieldTable[1], fieldData);
                ir.SetValue(security, _fieldTable[2], fieldData);
                ir.SetValue(security, _fieldTable[3], fieldData);
                ir.SetValue(security, _fieldTable[7], fieldData);
                ir.SetValue(security, _fieldTable[1017], fieldData);
                ir.SetValue(security, _fieldTable[952], fieldData);
                ir.SetValue(security, _fieldTable[31], fieldData);
                ir.SetValue(security, _fieldTable[1019], fieldData);
                ir.SetValue(security, _fieldTable[953], fieldData);
                ir.SetValue(security, _fieldTable[32], fieldData);
                ir.SetValue(security, _fieldTable[1018], fieldData);
                ir.SetValue(security, _fieldTable[954], fieldData);
                ir.SetValue(security, _fieldTable[35], fieldData);
            }
            return true;
        }
        /// <summary>
        /// Decodes a raw tick message. It screens PacketMisc first, returning an error reply for
        /// anything but 0 or 667. It then walks ticks in order up to an optional cutoff, and for
        /// each tick optionally reads that tick's condition-code words from the message body. Each
        /// tick type writes its slots into _rawIntradayCol, and finally the slots are copied to the
        /// first security under fixed field-table entries.
        /// </summary>
        public IntradayReply  TransformRawIntradayReply(RawIntradayData rawData, bool condCodeRequested)
        {
            TimeseriesReplyMessage tseriesReply = rawData.BBCommTimeseriesReply;
            Field field = null;

            if (tseriesReply.PacketMisc != 0)
            {
                IntradayRawReply junkIR;
                // PacketMisc -3 becomes an NASec error filled into every field for every security.
                if (tseriesReply.PacketMisc == -3)
                {
                    junkIR = new IntradayRawReply(tseriesReply.CorrelationID, tseriesReply.IsIncomplete);
                    ReplyError replyError = new ReplyError(AvailableErrorCode.NASec);
                    if (!FixupIntradayErrorReply(junkIR, rawData, replyError))
                    {
                        junkIR._replyError = replyError;
                    }
                    return junkIR;
                }
                else
                {
                    // Any other nonzero PacketMisc except 667 sets a reply-level error from that
                    // code and also fills every field with it. 667 falls through and is decoded
                    // like a normal message.
                    if (tseriesReply.PacketMisc != 667)
                    {
                        junkIR = new IntradayRawReply(tseriesReply.CorrelationID, tseriesReply.IsIncomplete);
                        junkIR._replyError = new ReplyError(tseriesReply.PacketMisc);
                        FixupIntradayErrorReply(junkIR, rawData, junkIR._replyError);
                        return junkIR;
                    }
                }
            }

            // The reader below starts from this position, so rewinding is needed if the body
            // stream was read or positioned earlier.
            tseriesReply.MessageBody.Position = 0;
            long payloadSize = tseriesReply.MessageBody.Length;
            // No ticks gives a reply with only a reply-level NAHistory error and no per-field
            // values. This check also prevents the division by the tick count below from dividing
            // by zero.
            if (tseriesReply.RawTicks.Length == 0)
            {
                IntradayRawReply junkIR = new IntradayRawReply(tseriesReply.CorrelationID, tseriesReply.IsIncomplete);
                junkIR._replyError = new ReplyError(AvailableErrorCode.NAHistory);
                return junkIR;
            }
            // Number of Int32 condition-code words per tick, assuming the body is split evenly
            // across ticks. For example, 480 bytes over 10 ticks gives 480 / 10 / 4 = 12 words.
            // Integer division drops any remainder.
            long dataSegmentSize = payloadSize / tseriesReply.RawTicks.Length / 4;

            BinaryReader messageBodyStreamReader =
                new BinaryReader(tseriesReply.MessageBody);

            IntradayRawReply rawDataRepsonse = new IntradayRawReply(tseriesReply.CorrelationID, tseriesReply.IsIncomplete);
            rawDataRepsonse.InvalidFields = rawData.ServerRequest.InvalidFields;
            RawTick[] rawTicks = tseriesReply.RawTicks;
            DateTime incompleteCutOffTime = DateTime.MaxValue;
            // For an incomplete message, the reply is marked incomplete and ticks later than a
            // cutoff are dropped. The cutoff is the last tick's time with its milliseconds removed
            // and one more second taken off: a last tick at 10:00:05.250 gives 10:00:04.000.
            if (tseriesReply.IsIncomplete)
            {
                if (tseriesReply.RawTicks.Length != 0)
                {
                    // BBCOMM fix for RDS #613136
                    // set incomplete bit for late arriving non-HistoricalBar fields.
                    rawDataRepsonse.SetIncomplete(true);
                    incompleteCutOffTime = tseriesReply.RawTicks[tseriesReply.RawTicks.Length - 1].Time;
                    // There is a bug in the message from the server as the value of the last received type is not valid because the stream was cut mid-value.
                    incompleteCutOffTime = incompleteCutOffTime.AddMilliseconds(-1 * (incompleteCutOffTime.Millisecond + 1000));
                }
            }
            for (int i = 0; i < rawTicks.Length; i++)
            {
                DateTime absoluteTime = rawTicks[i].Time;
                // Uses break, not continue, so ticks are treated as time-ordered. The first tick
                // past the cutoff ends decoding, and any condition-code words left in the body
                // stay unread.
                if (absoluteTime > incompleteCutOffTime)
                {
                    break; // out of for loop
                }

                // The words are read in tick order, so each tick's read must happen even when its
                // codes are unused. Skipping a read would shift every later tick's codes.
                int[] ccCodes = new int[dataSegmentSize];
                string[] values = new string[] { "#N/A N.A." };
                // When condition codes are not requested, the body is never read and every tick
                // keeps the single default string.
                if (condCodeRequested)
                {
                    for (int index = 0; index < dataSegmentSize; index++)
                    {
                        ccCodes[index] = messageBodyStreamReader.ReadInt32();
                    }

                    string[] conditionCode;
                    // An empty result keeps the default single-string array, so values always has
                    // at least one entry.
                    _ccExtracter.ExtractCCCodes(ccCodes, CCMetadataInfo.TickKind.ticdb,
                        tseriesReply.HeaderReply.Objectid, out conditionCode);
                    if (conditionCode.Length > 0)
                        values = conditionCode;
                }

                string sCondValues = null;
                // The condition-code holders all start as the same values array. Only the tick
                // types that carry condition codes replace their holder with a nested collection.
                Array condCodeValues = values;

                object lastPrice = null;
                object volume = null;
                object allPriceCondCode = values;

                object bid = null;
                object bidSize = null;
                object bidCondCode = values;

                object ask = null;
                object askSize = null;
                object askCondCode = values;

                object mid = null;

                object bestBid = null;
                object bestBidSize = null;
                object bestBidCondCode = values;

                object bestAsk = null;
                object bestAskSize = null;
                object bestAskCondCode = values;

                // Used only for its Mnemonic in verbose log lines. Each tick is logged under this
                // entry whichever slot it fills.
                field = _fieldTable[1023];

                // Only the listed tick types write to the cache. A tick of any other type adds no
                // point to any slot.
                switch (rawTicks[i].Type)
                {
                    // A trade or last-recap tick writes three slots at the same time: scaled
                    // price, unscaled size as volume, and the condition codes.
                    case TickType.bTickTRADE:
                    case TickType.bTickBT_LAST_RECAP:
                        lastPrice = rawTicks[i].Value * tseriesReply.HeaderReply.Scale;
                        CacheValue(rawDataRepsonse, 
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.lastPrice,
                            lastPrice, 
                            absoluteTime);

                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + lastPrice +">");
                        }

                        volume = rawTicks[i].Size;
                        CacheValue(rawDataRepsonse, 
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.volume,
                            volume, 
                            absoluteTime);

                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + volume +">");
                        }

                        // Builds the "<code><code>" text used only by the verbose log.
                        for (int counter = 0; counter < condCodeValues.Length; counter++)
                        {
                            sCondValues = sCondValues + "<" + condCodeValues.GetValue(counter) + ">";
                        }

                        // Turns each condition-code string into a point with DateTime.MinValue as
                        // its time. CacheValue then nests the list as a single point under the
                        // tick's time.
                        if (values.Length > 0)
                        {
                            DataPointsCollection fieldData;
                            fieldData = new DataPointsCollection();
                            for (int count = 0; count < values.Length; count++)
                            {
                                fieldData.Add(new DataPoint(null, values[count], DateTime.MinValue));
                            }
                            allPriceCondCode = fieldData;
                        }

                        CacheValue(rawDataRepsonse,
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.allPriceCondCode,
                            allPriceCondCode,
                            absoluteTime);

                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + sCondValues + ">\n");
                        }
                        break;
                    // Writes the scaled bid price and the tick size into the slots named in the
                    // two CacheValue calls below.
                    case TickType.bTickBID:
                        bid = rawTicks[i].Value * tseriesReply.HeaderReply.Scale;
                        CacheValue(rawDataRepsonse, 
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.bid,
                            bid, 
                            absoluteTime);

                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bid + ">");
                        }

                        bestBidSize = rawTicks[i].Size;
                        CacheValue(rawDataRepsonse, 
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.bestBidSize,
                            bestBidSize, 
                            absoluteTime);

                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bidSize +">");
                        }
                        break;

                    case TickType.bTickASK:
                        ask = rawTicks[i].Value * tseriesReply.HeaderReply.Scale;
                        CacheValue(rawDataRepsonse, 
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.ask,
                            ask, 
                            absoluteTime);

                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + ask + ">");
                        }

                        bestAskSize = rawTicks[i].Size;
                        CacheValue(rawDataRepsonse, 
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.bestAskSize,
                            bestAskSize, 
                            absoluteTime);

                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + askSize +">");
                        }
                        break;

                    // Writes the scaled price, the size and the condition codes, which go into the
                    // bidCondCode slot.
                    case TickType.bTickBID_BEST:
                        bestBid = rawTicks[i].Value * tseriesReply.HeaderReply.Scale;
                        CacheValue(rawDataRepsonse, 
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.bestBid,
                            bestBid, 
                            absoluteTime);

                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bestBid + ">");
                        }

                        bestBidSize = rawTicks[i].Size;
                        CacheValue(rawDataRepsonse, 
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.bestBidSize,
                            bestBidSize, 
                            absoluteTime);

                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bestBidSize +">");
                        }

                        for (int counter = 0; counter < condCodeValues.Length; counter++)
                        {
                            sCondValues = sCondValues + "<" + condCodeValues.GetValue(counter) + ">";
                        }
                        if (values.Length > 0)
                        {
                            DataPointsCollection fieldData;
                            fieldData = new DataPointsCollection();
                            for (int count = 0; count < values.Length; count++)
                            {
                                fieldData.Add(new DataPoint(null, values[count], DateTime.MinValue));
                            }
                            bestBidCondCode = fieldData;
                        }

                        CacheValue(rawDataRepsonse,
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.bidCondCode,
                            bestBidCondCode,
                            absoluteTime);
                        if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + sCondValues + ">\n");
                        }
                        break;

                    // Writes the scaled price, the size and the condition codes, which go into the
                    // askCondCode slot.
                    case TickType.bTickASK_BEST:
                        bestAsk = rawTicks[i].Value * tseriesReply.HeaderReply.Scale;
                        CacheValue(rawDataRepsonse,
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.bestAsk,
                            bestAsk,
                            absoluteTime);
                        
                        if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bestAsk + ">");
                        }

                        bestAskSize = rawTicks[i].Size;
                        CacheValue(rawDataRepsonse,
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.bestAskSize,
                            bestAskSize,
                            absoluteTime);

                        if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bestAskSize + ">");
                        }

                        for (int counter = 0; counter < condCodeValues.Length; counter++)
                        {
                            sCondValues = sCondValues + "<" + condCodeValues.GetValue(counter) + ">";
                        }
                        if (values.Length > 0)
                        {
                            DataPointsCollection fieldData;
                            fieldData = new DataPointsCollection();
                            for (int count = 0; count < values.Length; count++)
                            {
                                fieldData.Add(new DataPoint(null, values[count], DateTime.MinValue));
                            }
                            bestAskCondCode = fieldData;
                        }

                        CacheValue(rawDataRepsonse,
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.askCondCode,
                            bestAskCondCode,
                            absoluteTime);

                        if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + sCondValues + ">\n");
                        }
                        break;

                    // A mid-price tick writes only the mid slot, with no size or condition codes.
                    case TickType.bTickBT_MID_PRICE:
                        mid = rawTicks[i].Value * tseriesReply.HeaderReply.Scale;
                        CacheValue(rawDataRepsonse,
                            rawData.ServerRequest.Request.Securities[0],
                            RawField.mid,
                            mid,
                            absoluteTime);

                        if (Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                        {
                            Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + mid + ">\n");
                        }
                        break;
                }

            }
            // Copies slots to fixed field-table entries for the first security only. A slot that
            // no tick wrote becomes an NAHistory point in ConvertCacheValuesToArray.
            field = _fieldTable[1];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.lastPrice);

            field = _fieldTable[2];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bid);

            field = _fieldTable[3];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.ask);

            field = _fieldTable[7];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.volume);

            // This entry also reads the volume slot, so fields 7 and 1017 get the same collection.
            field = _fieldTable[1017];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.volume);

            field = _fieldTable[952];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.allPriceCondCode);

            field = _fieldTable[31];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bestBid);

            field = _fieldTable[1019];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bestBidSize);


            field = _fieldTable[953];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bidCondCode);

            field = _fieldTable[32];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bestAsk);

            field = _fieldTable[1018];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bestAskSize);


            field = _fieldTable[954];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.askCondCode);

            field = _fieldTable[35];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.mid);

            return rawDataRepsonse;
        }
        /// <summary>
        /// Entry point for standard time-series messages, dispatched on TimeSeriesType. Bars are
        /// transformed and delivered at once. Raw ticks are delivered at once or queued until
        /// metadata loads. Any other type produces no reply. Every path shown leaves
        /// fReleaseMsgBodyToPool false.
        /// </summary>
        public void TransformData(TimeseriesReplyMessage tseriesReply, ServerRequest serverRequest, ref bool fReleaseMsgBodyToPool)
        {
            // default value
            fReleaseMsgBodyToPool = false;

            // Fresh cache for an immediate raw transform. Queued items get their own fresh cache
            // when flushed.
            _rawIntradayCol = new DataPointsCollection[14];

            MarketReply marketReply;
            switch (tseriesReply.TimeSeriesType)
            {
                // Bars never need condition-code metadata, so they are never queued.
                case IntraDayType.BTimeSeriesBARS:
                    marketReply = TransformBarsIntradayReply(tseriesReply, serverRequest);
                    if(serverRequest.Request.ReverseChronological)
                    {
                        ReplyUtil.ReverseOrderOfArray(marketReply);
                    }
                    serverRequest.ProcessReply(marketReply);
                    fReleaseMsgBodyToPool = false;
                    break;
                case IntraDayType.BTimeSeriesRAWTICKS:
                    {
                        // RDS 00561789
                        // If the user has not asked for CondCode or AllPriceCondCode, then don't wait for the metadata to process this Reply.
                        // Instead, simply return it immediately
                        bool bCondCodeOrAllPriceCodeRequested = false;
                        // Looks through every subscriber's fields for 952, 953 or 954, the entries
                        // that the decoding step fills from the condition-code slots, and stops at
                        // the first match.
                        foreach (RequestContainer request in serverRequest.Subscribers)
                        {
                            foreach (Talrotro.Api.DataTypes.Field field in request.Request.Fields)
                            {
                                if ((field.FieldReference == 952) ||
                                    (field.FieldReference == 953) ||
                                    (field.FieldReference == 954))
                                {
                                    bCondCodeOrAllPriceCodeRequested = true;
                                    break;
                                }
                            }
                            if (bCondCodeOrAllPriceCodeRequested)
                                break;
                        }
                        RawIntradayData rawData = new RawIntradayData(tseriesReply, serverRequest);
                        // Only a reply that needs condition codes and arrives before metadata is
                        // loaded is queued. All other raw replies are transformed now.
                        if (!_isMetadataLoaded && bCondCodeOrAllPriceCodeRequested) // RDS 00561789, 00562367 : except for when we have not asked for conditioncode/allpricecondcode then lets go ahead and process the request rather than waiting
                        {
                            bool bFlushNow;
                            lock (_queueIntradayData)
                            {
                                _queueIntradayData.Enqueue(rawData);
                                // Re-reads the flag inside the same lock MetadataLoaded's flush
                                // takes. If the flag became true after the check above, the flush
                                // may already have run, so flushing here keeps the new item from
                                // being stranded.
                                bFlushNow = _isMetadataLoaded;
                            }
                            if (bFlushNow)
                            {
                                FlushRepliesToServerRequest();
                            }
                        }
                        else
                        {
                            // The flag is passed on as condCodeRequested, so when no subscriber
                            // wants condition codes, the message body is not read and the
                            // extracter is not called.
                            IntradayReply rawReply = TransformRawIntradayReply(rawData, bCondCodeOrAllPriceCodeRequested);
                            // Reverse this reply for reverse chronological order
                            if(serverRequest.Request.ReverseChronological)
                            {
                                ReplyUtil.ReverseOrderOfArray(rawReply);
                            }
                            serverRequest.ProcessReply(rawReply);
                            fReleaseMsgBodyToPool = false;
                        }
                    }
                    break;
            }
            return;
        }
        /// <summary>
        /// Entry point for enhanced messages. They are always transformed and delivered at once,
        /// because their condition codes come inside the ticks rather than from metadata.
        /// </summary>
        public void TransformData(EnhancedTimeseriesReplyMessage enhTSeriesReply, ServerRequest serverRequest, ref bool fReleaseMsgBodyToPool)
        {
            _rawIntradayCol = new DataPointsCollection[14];

            MarketReply marketReply;
            EnhancedRawIntradayData rawData = new EnhancedRawIntradayData(enhTSeriesReply, serverRequest);

            //RDG_36045 EID_40291
            //enhanced intraday gateway responses include all valid fields (not just requested ones).
            //to mitigate this we can construct a Hashtable for Fields being processed which
            //contain requested fields. This hash table will be referenced in transformation code 
            //to skip over Enhanced SmartTick Values
            _fieldsHeld.Clear();
            // Enhanced messages carry all fields, so the table is rebuilt from only this request's
            // fields. Ticks are then skipped when none of their related fields is in it.
            foreach (Field fld in serverRequest.Request.Fields)
            {
                _fieldsHeld[fld.FieldReference] = fld;
            }
            marketReply = TransformEnhancedRawIntradayReply(rawData);
            // Reverse this reply for reverse chronological order
            if (serverRequest.Request.ReverseChronological)
            {
                ReplyUtil.ReverseOrderOfArray(marketReply);
            }
            serverRequest.ProcessReply(marketReply);
            fReleaseMsgBodyToPool = false;
        }
        /// <summary>
        /// Decodes an enhanced message with the same PacketMisc screening as the raw path. Every
        /// tick that is processed writes all twelve cached slots, using NANA errors or the default
        /// condition-code list where the tick has no value. The twelve slot collections therefore
        /// have equal length and line up by time.
        /// </summary>
        public IntradayReply  TransformEnhancedRawIntradayReply(EnhancedRawIntradayData rawData)
        {
            EnhancedTimeseriesReplyMessage tseriesReply = rawData.BBCommTimeseriesReply;
            Field field = null;

            if (tseriesReply.PacketMisc != 0)
            {
                IntradayRawReply junkIR;
                if (tseriesReply.PacketMisc == -3)
                {
                    junkIR = new IntradayRawReply(tseriesReply.CorrelationID, tseriesReply.IsIncomplete);
                    ReplyError replyError = new ReplyError(AvailableErrorCode.NASec);
                    if (!FixupIntradayErrorReply(junkIR, rawData, replyError))
                    {
                        junkIR._replyError = replyError;
                    }
                    return junkIR;
                }
                else
                {
                    if (tseriesReply.PacketMisc != 667)
                    {
                        junkIR = new IntradayRawReply(tseriesReply.CorrelationID, tseriesReply.IsIncomplete);
                        junkIR._replyError = new ReplyError(tseriesReply.PacketMisc);
                        FixupIntradayErrorReply(junkIR, rawData, junkIR._replyError);
                        return junkIR;
                    }
                }
            }

            // Unlike the raw path, an empty tick list also fills every field with the NAHistory
            // error in addition to the reply-level error.
            if (tseriesReply.ExtendedRawTicks.Length == 0)
            {
                IntradayRawReply junkIR = new IntradayRawReply(tseriesReply.CorrelationID, tseriesReply.IsIncomplete);
                junkIR._replyError = new ReplyError(AvailableErrorCode.NAHistory);
                FixupIntradayErrorReply(junkIR, rawData, junkIR._replyError);
                return junkIR;
            }

            IntradayRawReply rawDataRepsonse = new IntradayRawReply(tseriesReply.CorrelationID, tseriesReply.IsIncomplete);
            rawDataRepsonse.InvalidFields = rawData.ServerRequest.InvalidFields;
            EnhancedTimeseriesReplyMessage.ExtendedRawTick[] rawTicks = tseriesReply.ExtendedRawTicks;
            DateTime incompleteCutOffTime = DateTime.MaxValue;
            if (tseriesReply.IsIncomplete)
            {
                if (tseriesReply.ExtendedRawTicks.Length != 0)
                {
                    // BBCOMM fix for RDS #613136
                    // set incomplete bit for late arriving non-HistoricalBar fields.
                    rawDataRepsonse.SetIncomplete(true);
                    incompleteCutOffTime = tseriesReply.ExtendedRawTicks[tseriesReply.ExtendedRawTicks.Length - 1].RawTick.Time;
                    // There is a bug in the message from the server as the value of the last received type is not valid because the stream was cut mid-value.
                    incompleteCutOffTime = incompleteCutOffTime.AddMilliseconds(-1 * (incompleteCutOffTime.Millisecond + 1000));
                }
            }

            // One collection instance holding the default string is shared by every point that has
            // no real condition codes.
            DataPointsCollection defaultCondCode = new DataPointsCollection();
            //RDG_36045 EID_40291 tag all entries as invalid by default
            defaultCondCode.Add(new DataPoint((ReplyError)null, "#N/A N.A.", DateTime.MinValue));
            string[] condCodeValues = new string[] { "#N/A N.A." };

            for (int i = 0; i < tseriesReply.ExtendedRawTicks.Length; i++)
            {
                DateTime absoluteTime = tseriesReply.ExtendedRawTicks[i].RawTick.Time;
                SmartTick.SmartTickInfo[] smartTicksInfo = tseriesReply.ExtendedRawTicks[i].SmartTick.TicksInfo;
                condCodeValues = null;

                // Each tick starts from the default single string. Only string-typed smart-tick
                // entries for field 337 replace it.
                condCodeValues = new string[1];
                condCodeValues[0] = "#N/A N.A.";

                string sCondValues = null;
                ArrayList enhCondCodeValues = new ArrayList();
                
                for (int counter = 0; counter < smartTicksInfo.Length; counter++)
                {
                    //RDG_36045 EID_40291
                    //smart tick values are screened for cond code field,
                    //only cond code values, are retrieved.
                    SmartTick.DataTYPE t = smartTicksInfo[counter].DataType;
                    if (t == SmartTick.DataTYPE.bTypeSTRING && smartTicksInfo[counter].FieldId == /*COND_CODE_FIELD_ID*/337)
                    {
                        char[] splitter = { ',', '\n' };
                        
                        String enhCcStr = smartTicksInfo[counter].Value.stringValue;
                        // replace any junk characters
                        int nullStrPos = enhCcStr.IndexOf('\0');
                        // Cuts the string at its first NUL character, so anything after it is
                        // ignored.
                        if (nullStrPos != -1)
                        {
                            enhCcStr = enhCcStr.Remove(nullStrPos, enhCcStr.Length - nullStrPos);
                        }

                        // Splitting on comma and newline turns "A,B\nC" into A, B and C. A
                        // trailing separator such as "A," also yields an empty string entry.
                        enhCondCodeValues.AddRange(enhCcStr.Split(splitter));
                    }
                }

                // Codes from several matching entries on the same tick are concatenated in entry
                // order.
                if (enhCondCodeValues.Count > 0)
                {
                    condCodeValues = (string[])enhCondCodeValues.ToArray(typeof(string));
                }
            
                // Same cutoff rule as the raw path. The condition-code parse above has already run
                // for this tick, but its result is discarded.
                if (absoluteTime > incompleteCutOffTime)
                {
                    break; // out of for loop
                }

                // Fresh defaults per tick. A slot the tick type does not supply gets a NANA error,
                // and CacheValue stores it as an error point.
                object lastPrice = new ReplyError(AvailableErrorCode.NANA);
                object volume = new ReplyError(AvailableErrorCode.NANA);
                object allPriceCondCode = defaultCondCode;

                field = _fieldTable[1023];
               
                object bid = new ReplyError(AvailableErrorCode.NANA);
                object bidSize = new ReplyError(AvailableErrorCode.NANA);

                object ask = new ReplyError(AvailableErrorCode.NANA);
                object askSize = new ReplyError(AvailableErrorCode.NANA);
                object askCondCode = defaultCondCode;

                object mid = new ReplyError(AvailableErrorCode.NANA);

                object bestBid = new ReplyError(AvailableErrorCode.NANA);
                object bestBidSize = new ReplyError(AvailableErrorCode.NANA);
                object bestBidCondCode = defaultCondCode;

                object bestAsk = new ReplyError(AvailableErrorCode.NANA);
                object bestAskSize = new ReplyError(AvailableErrorCode.NANA);


                // Each case first checks whether any related field was requested. The codes tested
                // are those that the final conversion reads from the slots this tick type writes.
                switch (tseriesReply.ExtendedRawTicks[i].RawTick.Type)
                {
                    case TickType.bTickTRADE:
                    case TickType.bTickBT_LAST_RECAP:
                        {
                            if ((_fieldsHeld[1] == null &&
                                _fieldsHeld[7] == null &&
                                _fieldsHeld[952] == null &&
                                _fieldsHeld[1017] == null))
                            { // only proceed if this field has been requested
                                // continue skips the caching below entirely, so a skipped tick
                                // adds no point to any slot. Slot alignment holds because no slot
                                // gets a point either.
                                continue;
                            }
                            lastPrice = tseriesReply.ExtendedRawTicks[i].RawTick.Value * tseriesReply.HeaderReply.Scale;
                            volume = tseriesReply.ExtendedRawTicks[i].RawTick.Size;
                            for (int counter = 0; counter < enhCondCodeValues.Count; counter++)
                            {
                                sCondValues = sCondValues + "<" + enhCondCodeValues[counter] + ">";
                            }

                            if (condCodeValues.Length > 0)
                            {
                                DataPointsCollection fieldData;
                                fieldData = new DataPointsCollection();
                                for (int count = 0; count < condCodeValues.Length; count++)
                                {
                                    fieldData.Add(new DataPoint(null, condCodeValues[count], DateTime.MinValue));
                                }
                                allPriceCondCode = fieldData;
                            }
                            break;
                        }
                    // Uses the same requested-field test as BID_BEST except for its own price
                    // entry. The condition codes go to the bidCondCode slot through
                    // bestBidCondCode.
                    case TickType.bTickBID:
                        {
                            if ((_fieldsHeld[2] == null &&
                                _fieldsHeld[1019] == null &&
                                _fieldsHeld[953] == null))
                            {  // only proceed if this field has been requested
                                continue;
                            }
                            bid = tseriesReply.ExtendedRawTicks[i].RawTick.Value * tseriesReply.HeaderReply.Scale;
                            bidSize = tseriesReply.ExtendedRawTicks[i].RawTick.Size;

                            for (int counter = 0; counter < enhCondCodeValues.Count; counter++)
                            {
                                sCondValues = sCondValues + "<" + enhCondCodeValues[counter] + ">";
                            }
                            if (condCodeValues.Length > 0)
                            {
                                DataPointsCollection fieldData;
                                fieldData = new DataPointsCollection();
                                for (int count = 0; count < condCodeValues.Length; count++)
                                {
                                    fieldData.Add(new DataPoint(null, condCodeValues[count], DateTime.MinValue));
                                }
                                bestBidCondCode = fieldData;
                            }
                            break;
                        }
                    // The size and condition codes go into the askSize and askCondCode holders.
                    case TickType.bTickASK:
                        {
                            if ((_fieldsHeld[3] == null &&
                                _fieldsHeld[1018] == null &&
                                _fieldsHeld[954] == null))
                            {  // only proceed if this field has been requested
                                continue;
                            }
                            ask = tseriesReply.ExtendedRawTicks[i].RawTick.Value * tseriesReply.HeaderReply.Scale;
                            askSize = tseriesReply.ExtendedRawTicks[i].RawTick.Size;
                            if (condCodeValues.Length > 0)
                            {
                                DataPointsCollection fieldData;
                                fieldData = new DataPointsCollection();
                                for (int count = 0; count < condCodeValues.Length; count++)
                                {
                                    fieldData.Add(new DataPoint(null, condCodeValues[count], DateTime.MinValue));
                                }
                                askCondCode = fieldData;
                            }
                            break;
                        }
                    case TickType.bTickBID_BEST:
                        {
                            if ((_fieldsHeld[31] == null &&
                                _fieldsHeld[1019] == null &&
                                _fieldsHeld[953] == null))
                            {  // only proceed if this field has been requested
                                continue;
                            }


                            bestBid = tseriesReply.ExtendedRawTicks[i].RawTick.Value * tseriesReply.HeaderReply.Scale;
                            bidSize = tseriesReply.ExtendedRawTicks[i].RawTick.Size;
                            for (int counter = 0; counter < enhCondCodeValues.Count; counter++)
                            {
                                sCondValues = sCondValues + "<" + enhCondCodeValues[counter] + ">";
                            }
                            if (condCodeValues.Length > 0)
                            {
                                DataPointsCollection fieldData;
                                fieldData = new DataPointsCollection();
                                for (int count = 0; count < condCodeValues.Length; count++)
                                {
                                    fieldData.Add(new DataPoint(null, condCodeValues[count], DateTime.MinValue));
                                }
                                bestBidCondCode = fieldData;
                            }
                            break;
                        }
                    case TickType.bTickASK_BEST:
                        {
                            if ((_fieldsHeld[32] == null &&
                                _fieldsHeld[1018] == null &&
                                _fieldsHeld[954] == null))
                            {  // only proceed if this field has been requested
                                continue;
                            }

                            bestAsk = tseriesReply.ExtendedRawTicks[i].RawTick.Value * tseriesReply.HeaderReply.Scale;
                            askSize = tseriesReply.ExtendedRawTicks[i].RawTick.Size;
                            for (int counter = 0; counter < enhCondCodeValues.Count; counter++)
                            {
                                sCondValues = sCondValues + "<" + enhCondCodeValues[counter] + ">";
                            }
                            if (condCodeValues.Length > 0)
                            {
                                DataPointsCollection fieldData;
                                fieldData = new DataPointsCollection();
                                for (int count = 0; count < condCodeValues.Length; count++)
                                {
                                    fieldData.Add(new DataPoint(null, condCodeValues[count], DateTime.MinValue));
                                }
                                askCondCode = fieldData;
                            }
                            break;
                        }
                    // Only field 35 enables mid ticks.
                    case TickType.bTickBT_MID_PRICE:
                        {
                            if (_fieldsHeld[35] == null)
                            {  // only proceed if this field has been requested
                                continue;
                            }

                            mid = tseriesReply.ExtendedRawTicks[i].RawTick.Value * tseriesReply.HeaderReply.Scale;
                            break;
                        }
                    // An unlisted tick type is not skipped: it falls through and caches a NANA
                    // error or the default codes in every slot.
                    default:
                        {
                            break;
                        }
                }
                // Every processed tick writes the same twelve slots in a fixed order, each stamped
                // with the tick time. That is why the enhanced slot collections line up point by
                // point.
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.lastPrice,
                    lastPrice, 
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + lastPrice +">");
                }
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.volume,
                    volume, 
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + volume +">");
                }
                CacheValue(rawDataRepsonse,
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.allPriceCondCode,
                    allPriceCondCode,
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + sCondValues + ">\n");
                }
                
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.bid,
                    bid, 
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bid + ">");
                }
                // The bidSize holder is stored in the bestBidSize slot, which is the slot the
                // conversion below reads.
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.bestBidSize,
                    bidSize,
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bestBidSize +">");
                }
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.ask,
                    ask, 
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + ask + ">");
                }
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.bestAskSize,
                    askSize,
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bestAskSize + ">");
                }
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.bestBid,
                    bestBid, 
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bestBid +">");
                }
                CacheValue(rawDataRepsonse,
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.bidCondCode,
                    bestBidCondCode,
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + sCondValues + ">\n");
                }
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.bestAsk,
                    bestAsk, 
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + bestAsk +">");
                }
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.askCondCode,
                    askCondCode,
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + sCondValues + ">\n");
                }
                
                CacheValue(rawDataRepsonse, 
                    rawData.ServerRequest.Request.Securities[0],
                    RawField.mid,
                    mid, 
                    absoluteTime);
                if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
                {
                    Logger.WriteLine("Time: <" + absoluteTime + ">\tField: <" + field.Mnemonic + ">\tValue: <" + mid + ">\n");
                }
            }

            // Same slot-to-field mapping as the raw path, for the first security only.
            field = _fieldTable[1];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.lastPrice);


            field = _fieldTable[2];

            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bid);

            field = _fieldTable[3];
            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.ask);

            field = _fieldTable[7];
            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.volume);

            field = _fieldTable[1017];
            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.volume);

            field = _fieldTable[952];
            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.allPriceCondCode);

            field = _fieldTable[31];


            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bestBid);

            field = _fieldTable[1019];
            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bestBidSize);

            field = _fieldTable[953];
            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bidCondCode);

            field = _fieldTable[32];


            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bestAsk);

            field = _fieldTable[1018];
            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.bestAskSize);

            field = _fieldTable[954];
            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.askCondCode);

            field = _fieldTable[35];
            ConvertCacheValuesToArray(rawDataRepsonse,
                rawData.ServerRequest.Request.Securities[0],
                field,
                RawField.mid);

            return rawDataRepsonse;
        }
        /// <summary>
        /// Reads and writes _tza under _TzaLock so that values set on one thread are seen whole on
        /// another. Until something sets it, it returns ReplyProcessor._InvalidTzaValue.
        /// </summary>
        public int TimezoneSecFromNY
        {
            get
            {
                lock (_TzaLock)
                {
                    return _tza;
                }
            }
            set
            {
                lock (_TzaLock)
                {
                    _tza = value;
                }
            }
        }
        /// <summary>
        /// Drops any replies still waiting for metadata, so their requests never get ProcessReply
        /// from this instance.
        /// </summary>
        public void Dispose()
        {
            _queueIntradayData.Clear();
        }

        /// <summary>
        /// Declaration order sets each member's index into _rawIntradayCol, 0 to 13. Adding a
        /// member requires raising the length 14 used wherever the cache is created.
        /// </summary>
        private enum RawField
        {
            lastPrice,
            volume,
            allPriceCondCode,
            bid,
            bidSize,
            bidCondCode,
            ask,
            askSize,
            askCondCode,
            mid,
            bestBid,
            bestBidSize,
            bestAsk,
            bestAskSize
        };
    }
}
