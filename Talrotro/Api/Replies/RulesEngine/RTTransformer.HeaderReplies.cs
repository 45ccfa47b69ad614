/*
 * Turns a header reply message into a HeaderReply for one server request. Each security's header
 * values are written both into that reply and into the shared _securityCache, and the security's
 * SecurityExtras record is updated with flags and dates. All the work runs under a lock on
 * _securityCache, and a packet-level error returns before any security is touched. For each
 * security, the raw status picks one of two paths. The error path stamps ReplyErrors over the
 * cached and requested fields. The normal path copies prices, yields, sizes, volumes and times
 * field by field, then derives spreads, indicative-quote flags and a pending new-day flag.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Threading;

using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies;
using Enums = Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Api.Requests;
using Talrotro.Api.Requests.Server;
using Talrotro.Api.Replies;
using Talrotro.Api.Replies.Server;

namespace Talrotro.Api.Replies.RulesEngine
{

    /// <summary>
    /// This is the transformer that is used for RT data.
    /// </summary>
    internal partial class RTTransformer : IDisposable
    {
        #region Members

        #region TransformData
        
        /// <summary>
        /// This is the entrance method called by the ReplyMapper for header replies.
        /// </summary>
        /// <param name="replyMessage">The header reply.</param>
        /// <param name="serverRequest">The server request.</param>
        /// <param name="replyMapper">The reply mapper.</param>
        /// <returns>server header reply data.</returns>
        public HeaderReply TransformData(HeaderReplyMessage replyMessage, ServerRequest serverRequest, ReplyMapper replyMapper)
        {
            // val and valCollection are reused for every write. The error path builds a fresh
            // collection per field. On the normal path, the one collection returned by
            // GetSecurityCacheValue is passed to both the reply and the cache.
            DataPoint val;
            DataPointsCollection valCollection;
            // The reply is keyed by the message's correlation ID cast to long. It is returned
            // as-is when only a packet error is set.
            HeaderReply headerReply = new HeaderReply((long)replyMessage.CorrelationID);
            // replies is indexed with the same i as the request's Securities. The raw replies must
            // therefore be in request order and hold at least SecuritiesCount entries.
            HeaderRawReply[] replies = replyMessage.RawReplies;

            // Everything below, including the early returns, runs inside this lock. Any other code
            // that locks _securityCache waits until every security in the message has been
            // written.
            lock (_securityCache)
            {
                // A nonzero PacketMisc is a message-wide failure. The reply gets a ReplyError
                // built from that value and carries no security data, and no SecurityExtras is
                // changed.
                if (((HeaderReplyMessage)replyMessage).PacketMisc != 0)
                {
                    headerReply._replyError = new ReplyError(((HeaderReplyMessage)replyMessage).PacketMisc);
                    return headerReply;
                }

                Security security;
                Field field;
                int i;
                // The bound is the message's SecuritiesCount, not the request's list length;
                // request security i is paired with raw reply i.
                for (i = 0; i < replyMessage.SecuritiesCount; i++)
                {
                    // The request's security object is the key into _mapSecurityExtras, into
                    // _securityCache's fields map and into every SetValue below.
                    security = serverRequest.Request.Securities[i];

                    // _mapSecurityExtras is a non-generic map, so an unmapped security yields null
                    // and the cast passes that null through.
                    SecurityExtras securityExtras = ((SecurityExtras)_mapSecurityExtras[security]);
                    // Returning null here drops headerReply, including values already set for
                    // earlier securities in this message. Those earlier securities keep the extras
                    // and cache changes already made.
                    if (securityExtras == null)
                    {
                        // Don't think it is even possible to be in this state.
                        return null;
                    }
                    else
                    {
                        // got an error from the subscription try again when subscriptions are active again
                        // will need to un-map the subscription for now...
                        if (securityExtras._subscriptionError == true)
                        {
                            // A subscription error likewise ends the whole message with null.
                            // Securities before this index keep their updated extras and cache
                            // values.
                            return null;
                        }
                    }
                    // The object id is stored before the status is checked, so it is refreshed on
                    // both the error path and the normal path.
                    securityExtras._objectID = replies[i].Objectid;
                    // _rtID is raised atomically once per header. The new value goes into every
                    // GetSecurityCacheValue call for this security, so all values painted from
                    // this header carry the same id.
                    Interlocked.Increment(ref securityExtras._rtID);

                    // set these to true right away b/c they will not
                    // get set true in SubscriptionReply b/c they get
                    // set false in the header... ugh...
                    securityExtras._headerComplete = true;
                    // remove header waiting...
                    securityExtras._headerWaiting = false;

                    // UNKNOWN_TYPE means no error status matched, and it selects the normal path
                    // at the check below. Any status not named in these branches therefore falls
                    // through to normal processing.
                    AvailableErrorCode error = AvailableErrorCode.UNKNOWN_TYPE;
                    if (
                        (replyMessage.RawReplies[i].Status == Enums.eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_NOREALTIMEDATA)
                        ||
                        (replyMessage.RawReplies[i].Status == Enums.eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_SECNOTINTICKDB)
                        )
                    {
                        // Both the no-real-time-data status and the not-in-tick-database status
                        // map to NARlTim.
                        error = AvailableErrorCode.NARlTim;
                    }
                    else if (
                        (replyMessage.RawReplies[i].Status == Enums.eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_CANNOTIDSEC) ||
                        (replyMessage.RawReplies[i].Status == Enums.eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_CANNOTGETHEADER) ||
                        (replyMessage.RawReplies[i].Status == Enums.eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_INVALIDSEC)
                        )
                    {
                        // The cannot-identify, cannot-get-header and invalid-security statuses all
                        // share NASec.
                        error = AvailableErrorCode.NASec;
                    }
                    else if (replyMessage.RawReplies[i].Status == Enums.eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_NOTRADE30DAYS)
                    {
                        // Only the no-trade status maps to NATrd.
                        error = AvailableErrorCode.NATrd;
                    }

                    // Error path: every field already tracked for this security and every field in
                    // the current request gets a ReplyError of the chosen code instead of data.
                    if (error != AvailableErrorCode.UNKNOWN_TYPE)
                    {
                        // 9000 is the x value for AvailaeErrorCodes...
                        HybridDictionary fields = (HybridDictionary)_securityCache.SecuritiesFieldsMap[security];
                        // The per-security fields map is locked inside the _securityCache lock, so
                        // the nesting order here is the cache first, then the fields map.
                        lock (fields)
                        {
                            IDictionaryEnumerator enu = fields.GetEnumerator();
                            // Matching keys are collected into toRemove and written only
                            // afterwards. The enumerator over fields is therefore finished before
                            // any SetValue runs.
                            ArrayList toRemove = new ArrayList();
                            while (enu.MoveNext())
                            {
                                // Keys of the fields map are Field objects; the map's values are
                                // not read here.
                                field = (Field)enu.Key;
                                // Only fields whose FieldReference is below 9000 are stamped.
                                // Entries at or above it are left untouched in both the reply and
                                // the cache.
                                if (field.FieldReference < 9000)
                                {
                                    toRemove.Add(field);
                                }
                            }

                            foreach (Field remove in toRemove)
                            {
                                // Each error DataPoint carries the field's current top value from
                                // the cache alongside the error, timestamped with local time.
                                val = new DataPoint(new ReplyError(error), GetSecurityCacheTopValue(security, remove), DateTime.Now);
                                valCollection = new DataPointsCollection();
                                valCollection.Add(val);
                                headerReply.SetValue(security, remove, valCollection);
                                // The error collection goes to the cache as well as the reply, so
                                // later cache reads of these fields also return the error.
                                _securityCache.SetValue(security, remove, valCollection);
                            }

                            // set the current request values
                            foreach (Field remove in serverRequest.Request.Fields)
                            {
                                // Requested fields get the error with a null previous value and
                                // are written to the reply only. A requested field that was also
                                // in the fields map is written to the reply a second time here,
                                // after the loop above.
                                val = new DataPoint(new ReplyError(error), null, DateTime.Now);
                                valCollection = new DataPointsCollection();
                                valCollection.Add(val);
                                headerReply.SetValue(security, remove, valCollection);
                            }
                        }

                        // need to indicate that we got an error...
                        securityExtras._headerError = true;
                        // These two flags were already set this way before the status check. This
                        // path also sets _headerError, which the normal path never touches.
                        securityExtras._headerComplete = true;
                        securityExtras._headerWaiting = false;
                    }
                    else
                    {
                        // un-set all the fields
                        // set current request values
                        // NOTE: for RT the original code set all fields to null to clear them...
                        // doing this puts up notAvailable ReplyErrors instead...
                        foreach (Field remove in serverRequest.Request.Fields)
                        {
                            // Every requested field first gets NAAvailable in the reply. Requested
                            // fields that the code below also paints receive a later SetValue
                            // carrying header data.
                            DataPointsCollection valCol = new DataPointsCollection();
                            valCol.Add(new DataPoint(new ReplyError(AvailableErrorCode.NAAvailable), null, DateTime.Now));
                            headerReply.SetValue(security, remove, valCol);
                        }

                        // This is the one variable that tells us if this security is yield quoted... i hate the name of this field...
                        if (replies[i].Properties_is_yield_quoted != 0)
                        {
                            // yield quoted..
                            securityExtras._isYieldQuotedSecurity = true;
                            // wait till after process depth and deuser rules to process yield quoted stuff!
                        }
                        else
                        {
                            securityExtras._isYieldQuotedSecurity = false;
                        }

                        // Only exactly 1 turns on adjusted prices; every other value, including
                        // other nonzero values, turns them off.
                        if (replies[i].Cash_div_adjustment_intraday == 1)
                        {
                            securityExtras._useAdjustedPrice = true;
                        }
                        else
                        {
                            securityExtras._useAdjustedPrice = false;
                        }

                        // handle all of the trades and time fields
                        field = FastLookField(EDFieldIds.DFE_LAST_PRICE);
                        // Each field below follows the same three steps. GetSecurityCacheValue
                        // turns the raw header value into a collection stamped with this header's
                        // _rtID and OriginalPaint. The reply then receives that collection, and
                        // the cache receives the same collection object.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_last, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(EDFieldIds.DFE_BID);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_bid, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(EDFieldIds.DFE_ASK);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_ask, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // Fields 31 and 32 take the same raw bid and ask values as DFE_BID and
                        // DFE_ASK above.
                        field = FastLookField(31);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_bid, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(32);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_ask, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // The header's total volume arrives as ulong while the painted value is
                        // long.
                        ulong Volume_Total_64 = replies[i].Volume_Total_64;
                        // This cast is unchecked by default, so the unsigned missing marker would
                        // not come out as the signed one. Comparing the raw ulong against
                        // BBValMissingULong and substituting BBValMissing keeps the value marked
                        // missing.
                        long volume = (long)Volume_Total_64;
                        if (Volume_Total_64 == FloatConv.BBValMissingULong)
                        {
                            volume = FloatConv.BBValMissing;
                        }
                        // Field 7 receives the volume after the missing-marker substitution above.
                        field = FastLookField(7);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, volume, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                       

                        // Field 213, and field 13 further down, both take Equity_Turnover.
                        field = FastLookField(213);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Equity_Turnover, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);


                        field = FastLookField(944);
                        // Field 944 takes Volume_scale unchanged.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Volume_scale, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // Scale is painted under _scaleField, a field object held by the
                        // transformer rather than one fetched through FastLookField.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, _scaleField, replies[i].Scale, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, _scaleField, valCollection);
                        _securityCache.SetValue(security, _scaleField, valCollection);

                        // DFE_LAST_TRADE is painted from the raw Price_open value.
                        field = FastLookField(EDFieldIds.DFE_LAST_TRADE);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_open, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // Fields 9 and 10 take the header's high and low prices.
                        field = FastLookField(9);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_high, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(10);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_low, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // Fields 1007 and 1008 take the up and down limits. The same limits also
                        // feed fields 105 and 96 for some weather-flagged securities below.
                        field = FastLookField(1007);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Limit_up, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1008);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Limit_down, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1020);
                        // Ticks_total is cast to long before painting, so this field's value is a
                        // long.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, (long)replies[i].Ticks_total, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(985);
                        // Start and end times go through AddToTickerTime with a zero date.
                        // Whatever it returns is painted as-is.
                        object timeStart = AddToTickerTime(0, replies[i].Time_start);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, timeStart, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(986);
                        object timeEnd = AddToTickerTime(0, replies[i].Time_end);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, timeEnd, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // Field 16 takes Open_interest unchanged.
                        field = FastLookField(16);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Open_interest, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // current stays DateTime.MinValue unless the header has a last time and
                        // also has either today's last price or today's last yield. Only then is
                        // the header's Date converted and passed into AddToTickerTime for field
                        // 1023.
                        DateTime current = DateTime.MinValue;

                        // Example: if Time_last is present but both Price_last_tdy and
                        // Yield_last_tdy equal dFieldNAVal, current remains MinValue.
                        if (replies[i].Time_last != lFieldNAVal)
                        {
                            if (
                                (replies[i].Price_last_tdy != dFieldNAVal)
                                ||
                                (replies[i].Yield_last_tdy != dFieldNAVal)
                                )
                            {
                                current = TalrotroDateTime.BlpToCalendar(replies[i].Date);
                            }
                        }

                        object obj;
                        field = FastLookField(1023);
                        // The result is treated below as either a ReplyError or a DateTime; any
                        // other type would fail the (DateTime) cast in the else branch.
                        obj = AddToTickerTime(replies[i].Date, replies[i].Time_last, current);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, obj, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // go ahead and set the marketDayDate and lastTradeDate, we will set marketDayDate to yestClose.Date in the dps
                        if (obj is ReplyError)
                        {
                            // obj will be a replyError for 1023
                            if ((replies[i].Date == lFieldNAVal) || (replies[i].Time_last == lFieldNAVal))
                            {
                                // If Date or Time_last is missing, both remembered dates fall back
                                // to MinValue.
                                securityExtras._marketDayDate = securityExtras._lastTradeDate = DateTime.MinValue;
                            }
                            else
                            {
                                // Otherwise, even though 1023 came back as an error, both dates
                                // are rebuilt directly from Date and Time_last.
                                DateTime dt = TalrotroDateTime.BlpToCalendar(replies[i].Date, replies[i].Time_last);
                                securityExtras._marketDayDate = securityExtras._lastTradeDate = dt;
                            }
                        }
                        else
                        {
                            // 1023 will be a DateTime
                            securityExtras._marketDayDate = securityExtras._lastTradeDate = (DateTime)obj;
                        }

                        // Field 212 mirrors 1023: it gets either the same error object or the 1023
                        // time cut to midnight of its day.
                        field = FastLookField(212);
                        if (obj is ReplyError)
                        {
                            // 1023 is an error
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, obj, TransformOperation.OriginalPaint);
                        }
                        else
                        {
                            // Example: a 1023 value of 14:35:10 becomes 00:00:00 of the same day.
                            // The new DateTime has Kind Unspecified, since this constructor does
                            // not copy Kind.
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, new DateTime(((DateTime)obj).Year, ((DateTime)obj).Month, ((DateTime)obj).Day), TransformOperation.OriginalPaint);
                        }
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(EDFieldIds.DFE_PRICE_CLOSE);
                        // The prior close is written to the reply only; unlike the fields around
                        // it, no _securityCache.SetValue follows.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yest_price_last, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        // _pdfePrice keeps the raw Yest_Price_Last_Pdfe value; no field is painted
                        // from it here.
                        securityExtras._pdfePrice = replies[i].Yest_Price_Last_Pdfe;

                        field = FastLookField(EDFieldIds.DFE_BID_SIZE);
                        // Fields DFE_BID_SIZE and DFE_ASK_SIZE take the raw sizes. The same sizes
                        // also feed fields 102 and 103 for weather aliases.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Size_bid, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(EDFieldIds.DFE_ASK_SIZE);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Size_ask, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(996);
                        // Fields 996 to 1006 take today's open, high, low, last, bid, ask and bid
                        // and ask yields. Field 1000 is read back from the cache at the end of the
                        // loop for the new-day check.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_open_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1003);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_high_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1004);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_low_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1000);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_last_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1001);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_bid_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1002);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_ask_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1005);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_bid_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1006);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_ask_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // Today's volume repeats the ulong missing-marker substitution, reusing
                        // Volume_Total_64 and volume.
                        Volume_Total_64 = replies[i].Volume_total_tdy_64;
                        volume = (long)Volume_Total_64;
                        if (Volume_Total_64 == FloatConv.BBValMissingULong)
                        {
                            volume = FloatConv.BBValMissing;
                        }
                        field = FastLookField(999);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, volume, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(997);
                        // Today's ask and bid sizes are cast to long before painting.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, (long)replies[i].Size_ask_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(998);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, (long)replies[i].Size_bid_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(967);
                        // Yield open, high, low and last are painted here. For securities that are
                        // not weather aliases, they are painted again from the same raw values in
                        // the block further down.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_open, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(969);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_high, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(971);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_low, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(973);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_last, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(11);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_bid, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(12);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_ask, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(974);
                        // Yield_last_tdy is cast to double here. The non-weather block later
                        // paints field 974 again from the uncast value.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, (double)replies[i].Yield_last_tdy, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(EDFieldIds.DFE_MID_PRICE);
                        // The mid price and field 962 are also painted again in the non-weather
                        // block.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_mid, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(962);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_AT_trade, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(39);
                        // Field 39 takes Last_trade here. For non-weather securities, it is
                        // written again below according to the London flag.
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Last_trade, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(1016);
                        // The byte buffer is decoded as UTF-8 in full. GetString keeps every byte,
                        // so any zero padding stays in the resulting string.
                        string rtPCS = Encoding.UTF8.GetString(replies[i].Rt_pcs);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, rtPCS, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        field = FastLookField(13);
                        valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Equity_Turnover, TransformOperation.OriginalPaint);
                        headerReply.SetValue(security, field, valCollection);
                        _securityCache.SetValue(security, field, valCollection);

                        // Weather_sflag 8 with Weather_ssflag 11 or 12 sets _isWeatherAlias.
                        // Fields 97 to 105 are then filled from the ordinary header prices, sizes,
                        // volume and up limit. Nothing in this method sets the flag back to false.
                        if (
                            (replies[i].Weather_sflag == 8) && (
                            (replies[i].Weather_ssflag == 11) ||
                            (replies[i].Weather_ssflag == 12))
                            )
                        {
                            ((SecurityExtras)_mapSecurityExtras[security])._isWeatherAlias = true;

                            // In this block the cache is written before the reply; the same
                            // collection goes to both.
                            field = FastLookField(97);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_high, TransformOperation.OriginalPaint);
                            _securityCache.SetValue(security, field, valCollection);
                            headerReply.SetValue(security, field, valCollection);

                            field = FastLookField(98);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_low, TransformOperation.OriginalPaint);
                            _securityCache.SetValue(security, field, valCollection);
                            headerReply.SetValue(security, field, valCollection);

                            field = FastLookField(99);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_last, TransformOperation.OriginalPaint);
                            _securityCache.SetValue(security, field, valCollection);
                            headerReply.SetValue(security, field, valCollection);

                            field = FastLookField(100);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_bid, TransformOperation.OriginalPaint);
                            _securityCache.SetValue(security, field, valCollection);
                            headerReply.SetValue(security, field, valCollection);

                            field = FastLookField(102);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Size_bid, TransformOperation.OriginalPaint);
                            _securityCache.SetValue(security, field, valCollection);
                            headerReply.SetValue(security, field, valCollection);

                            field = FastLookField(101);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_ask, TransformOperation.OriginalPaint);
                            _securityCache.SetValue(security, field, valCollection);
                            headerReply.SetValue(security, field, valCollection);

                            field = FastLookField(103);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Size_ask, TransformOperation.OriginalPaint);
                            _securityCache.SetValue(security, field, valCollection);
                            headerReply.SetValue(security, field, valCollection);

                            field = FastLookField(104);
                            // Field 104 uses Volume_total directly, without the ulong
                            // missing-marker substitution applied for field 7.
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Volume_total, TransformOperation.OriginalPaint);
                            _securityCache.SetValue(security, field, valCollection);
                            headerReply.SetValue(security, field, valCollection);

                            field = FastLookField(105);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Limit_up, TransformOperation.OriginalPaint);
                            _securityCache.SetValue(security, field, valCollection);
                            headerReply.SetValue(security, field, valCollection);
                        }

                        // Weather_sflag 8 with Weather_ssflag 5 paints field 96 from Limit_down
                        // and sets _isEnergy. The ssflag values differ from those of the alias
                        // test, so at most one of the two blocks runs per header.
                        if (
                            (replies[i].Weather_sflag == 8) &&
                            (replies[i].Weather_ssflag == 5)
                            )
                        {
                            field = FastLookField(96);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Limit_down, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);
                            ((SecurityExtras)_mapSecurityExtras[security])._isEnergy = true;
                        }

                        // only do things that "might be london" if this isn't a weather alias... i think that is what
                        // old api did... because weather aliases need to have very custom data outputs...

                        if (!((SecurityExtras)_mapSecurityExtras[security])._isWeatherAlias)
                        {
                            // This block runs only when _isWeatherAlias is false, and the flag may
                            // still be true from an earlier header. Fields 973, 974, 967, 969,
                            // 971, 962 and DFE_MID_PRICE, painted above, are painted again here.
                            // The block also adds today's open, high, low and mid values plus
                            // yesterday's last yield.
                            field = FastLookField(973);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_last, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(974);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_last_tdy, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(967);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_open, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(968);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_open_tdy, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(969);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_high, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(970);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_high_tdy, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(971);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_low, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(972);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_low_tdy, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(980);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yest_yield_last, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(962);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_AT_trade, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(EDFieldIds.DFE_MID_PRICE);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_mid, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            field = FastLookField(975);
                            valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_mid_tdy, TransformOperation.OriginalPaint);
                            headerReply.SetValue(security, field, valCollection);
                            _securityCache.SetValue(security, field, valCollection);

                            // this could get reset later
                            ((SecurityExtras)_mapSecurityExtras[security])._isLondonSecurity = Convert.ToBoolean((int)(replies[i].Lse_flags & 0x00000001));

                            // this could get reset later
                            if (((SecurityExtras)_mapSecurityExtras[security])._isLondonSecurity)
                            {
                                // Only bit 0 of Lse_flags sets _isLondonSecurity. For example,
                                // flags 0x5 give true and 0x4 give false. Field 39 is then written
                                // from Last_trade when the bit is set, or from Price_last
                                // otherwise, after the Last_trade write above.
                                field = FastLookField(39);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Last_trade, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }
                            else
                            {
                                field = FastLookField(39);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_last, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }

                            // Only exactly 1 sets _yestDiffLast, and this flag drives the new-day
                            // check at the end of the loop. Weather aliases skip this block, so
                            // their flag keeps its previous value.
                            if (replies[i].Use_prev_close_prior_to_open == 1)
                            {
                                securityExtras._yestDiffLast = true;
                            }
                            else
                            {
                                securityExtras._yestDiffLast = false;
                            }

                            // yes this was really like this in the old api... not a typo...

                            if ((replies[i].Yest_yield_last != FloatConv.BBValMissing) && (replies[i].Yield_last != FloatConv.BBValMissing))
                            {
                                // The net yield change is today's last yield minus yesterday's,
                                // rounded to DEC_PLACES. Example: 4.25 minus 4.00 gives 0.25 in
                                // field 992.
                                double netSpreadYld = RoundDouble(replies[i].Yield_last - replies[i].Yest_yield_last, DEC_PLACES);
                                field = FastLookField(992);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, netSpreadYld, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);

                                // Field 993 divides that change by yesterday's yield and rounds
                                // the result, without scaling by 100. Example: 0.25 / 4.00 gives
                                // 0.0625 before rounding. The zero test keeps the division from
                                // running on a zero yield.
                                if ((replies[i].Yest_yield_last != 0) && (netSpreadYld != FloatConv.BBValMissing))
                                {
                                    field = FastLookField(993);
                                    valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, RoundDouble(netSpreadYld / replies[i].Yest_yield_last, DEC_PLACES), TransformOperation.OriginalPaint);
                                    headerReply.SetValue(security, field, valCollection);
                                    _securityCache.SetValue(security, field, valCollection);
                                }
                            }

                            // only a boolean quote datum with missing vals

                            if (replies[i].Price_ask_indicative != FloatConv.BBValMissing)
                            {
                                // Fields 995 and 994 flag whether an indicative ask or bid exists.
                                // When one does, the indicative value is also painted into DFE_ASK
                                // or DFE_BID, after the ordinary ask or bid written earlier.
                                field = FastLookField(995);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, true, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);

                                field = FastLookField(EDFieldIds.DFE_ASK);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_ask_indicative, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }
                            else
                            {
                                field = FastLookField(995);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, false, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }

                            if (replies[i].Price_bid_indicative != FloatConv.BBValMissing)
                            {
                                field = FastLookField(994);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, true, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);

                                field = FastLookField(EDFieldIds.DFE_BID);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Price_bid_indicative, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }
                            else
                            {
                                field = FastLookField(994);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, false, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }

                            // The yield indicative checks run after the price checks and write
                            // 995, 994, DFE_ASK and DFE_BID again. With both kinds present, the
                            // last write to DFE_ASK is Yield_ask_indicative, and the last write to
                            // 995 depends only on the yield ask.
                            if (replies[i].Yield_ask_indicative != FloatConv.BBValMissing)
                            {
                                field = FastLookField(995);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, true, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);

                                field = FastLookField(EDFieldIds.DFE_ASK);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_ask_indicative, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }
                            else
                            {
                                field = FastLookField(995);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, false, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }

                            if (replies[i].Yield_bid_indicative != FloatConv.BBValMissing)
                            {
                                field = FastLookField(994);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, true, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);

                                field = FastLookField(EDFieldIds.DFE_BID);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, replies[i].Yield_bid_indicative, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }
                            else
                            {
                                field = FastLookField(994);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, false, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);
                            }

                            if ((replies[i].Yest_price_last != FloatConv.BBValMissing) && (replies[i].Price_last != FloatConv.BBValMissing))
                            {
                                // The net price change is Price_last minus Yest_price_last,
                                // rounded; field 991 expresses it as a percent of yesterday's
                                // close. Example: 102 and 100 give 2 in field 990 and 2 in field
                                // 991.
                                double netSpread = RoundDouble(replies[i].Price_last - replies[i].Yest_price_last, DEC_PLACES);
                                field = FastLookField(990);
                                valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, netSpread, TransformOperation.OriginalPaint);
                                headerReply.SetValue(security, field, valCollection);
                                _securityCache.SetValue(security, field, valCollection);

                                if ((replies[i].Yest_price_last != FloatConv.BBValMissing) && (netSpread != FloatConv.BBValMissing))
                                {
                                    field = FastLookField(991);
                                    valCollection = GetSecurityCacheValue(securityExtras._rtID, security, field, RoundDouble(((netSpread / replies[i].Yest_price_last) * 100), DEC_PLACES), TransformOperation.OriginalPaint);
                                    headerReply.SetValue(security, field, valCollection);
                                    _securityCache.SetValue(security, field, valCollection);
                                }
                            }
                        }

                        // this is what the old api did... this is to handle rule 54
                        // which is 1000 (last_price_today)
                        if ((securityExtras._yestDiffLast == true) && ((double)GetSecurityCacheTopValue(security, FastLookField(1000), typeof(double)) == dFieldNAVal))
                        {
                            // A new day is marked pending when _yestDiffLast is set and field
                            // 1000, read back from the cache, still holds dFieldNAVal. That value
                            // is the one painted from Price_last_tdy earlier in this same pass,
                            // under the same lock. This method never clears the flag.
                            securityExtras._isNewDayPending = true;
                        }

                    }
                }
            }

            // Reached only when every security in the message passed the extras checks. The single
            // reply holds values for every security, whether it took the error path or the normal
            // one.
            return headerReply;
        }
        #endregion TransformData
        #endregion Members

    }
}
