/*
 * Turns one realtime market tick into field values for a security, writing each value both to the
 * shared security cache and to a TickReply returned to the caller. TransformData looks up the
 * security's SecurityExtras under the cache lock and drops the tick when that entry is missing or
 * its header is incomplete. It then bumps the per-security update id carried by every value it
 * writes. Weather-alias and energy securities get special routing first, then metadata tick
 * mappings, then a switch on the tick type does the per-type work. Many branches read cached
 * values before overwriting them to derive previous, direction, high, low and change fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talrotro.PriroRa.DataServices;
using Talrotro.Api.DataTypes;
using Talrotro.Api.Replies.RulesEngine;
using Talrotro.Api.Replies.Server;
using Talrotro.PriroRa.Util;
using MetaData = Talrotro.PriroRa.DataServices.MetaData;

namespace Talrotro.Api.Replies.RulesEngine
{
    internal partial class RTTransformer : IDisposable
    {
        #region public section

        #region public methods

        //
        /// <summary>
        /// This routine is used when a Realtime RuleTick has no cached value
        /// associated with it (first update type)
        /// </summary>
        //
        /******************************************************************/
        public MarketReply TransformData(Security security, BaseTick baseTick, int[] tickBuf, TickReply serverReply)
        {
            // Set once any metadata tick mapping matches this tick type. The default case of the
            // main switch reads it to decide whether a tick type with no case of its own still
            // yields a reply.
            bool update969 = false;

            // A caller may pass an existing reply so several ticks add to one reply; only when
            // none is given is a fresh reply built from the numeric tick type. The early null
            // returns below discard this fresh reply, while a caller-supplied reply keeps whatever
            // it already held.
            if (serverReply == null) {
                serverReply = new TickReply((int) baseTick.TickType);
                // The new reply takes the transformer's _cacheDeltaUpdates setting as its
                // RecordUpdatedSecuritiesAndFields flag; a caller-supplied reply keeps its own
                // setting untouched.
                serverReply.RecordUpdatedSecuritiesAndFields = _cacheDeltaUpdates;
            }

            // The whole transformation runs under the _securityCache lock. Many branches read a
            // cached value, compute from it and write back, so holding the lock keeps those
            // read-compute-write steps from interleaving with other code that locks the same
            // object.
            lock (_securityCache) {
                // SecurityExtras holds the per-security state used throughout this method: flags
                // such as _isWeatherAlias, _useAdjustedPrice, _yestDiffLast and _isLondonSecurity,
                // the update id, and remembered prices and dates. A missing entry drops the tick
                // with a null return, before any cache write.
                SecurityExtras securityExtras = (SecurityExtras) _mapSecurityExtras[security];
                if (securityExtras == null)
                    return null;
                // Until the security's header is complete, only ticks that HeaderCheckExemption
                // accepts are processed; any other tick returns null without touching the cache or
                // the reply.
                if (securityExtras._headerComplete == false &&
                    HeaderCheckExemption(baseTick) == false) {
                    return null;
                }
                // Incremented once per accepted tick, after both drop checks, so rejected ticks
                // use no id and every data point built from this tick is passed the same _rtID
                // value.
                System.Threading.Interlocked.Increment(ref securityExtras._rtID);

                // Need to do special case to handle weather aliases
                if (securityExtras._isWeatherAlias) {
                    // Weather aliases map a small set of tick types onto the alternate fields
                    // whose names end in 2, with no scale factor applied, and return straight
                    // away, so neither the metadata mappings nor the main switch run for them.
                    Field field;
                    DataPointsCollection values;
                    // Tick types not listed in this inner switch fall out of it and still return
                    // the reply, which then holds nothing new from this tick.
                    switch (baseTick.TickType) {
                        case MetaData.TickType.bTickHIGH:
                            field = FastLookField(EDFieldIds.DFE_HIGH2);
                            // The raw high price is stored as sent; compare the main bTickHIGH
                            // case further down, which multiplies by the cached scale factor
                            // before storing.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.High.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            // The cache is written before the reply, here and in almost every pair
                            // below, and both calls receive the same collection object built by
                            // GetSecurityCacheValue.
                            serverReply.SetValue(security, field, values);
                            break;

                        case MetaData.TickType.bTickLOW:
                            field = FastLookField(EDFieldIds.DFE_LOW2);
                            // Low ticks follow the same pattern as high ticks, writing the
                            // unscaled low price to DFE_LOW2 only.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.Low.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            break;

                        case MetaData.TickType.bTickTRADE:
                            field = FastLookField(EDFieldIds.DFE_LAST_PRICE2);
                            // For weather aliases a trade only sets DFE_LAST_PRICE2; none of the
                            // volume, high, low, close or change work done by the main bTickTRADE
                            // case happens.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.Trade.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            break;

                        case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID:
                            field = FastLookField(EDFieldIds.DFE_BID2);
                            // A bid tick feeds two alternate fields in turn: the unscaled price,
                            // then the size.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.Bid.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            field = FastLookField(EDFieldIds.DFE_BID_SIZE2);
                            // The size is explicitly converted to double before storing, so
                            // DFE_BID_SIZE2 receives a double value.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, (double)((ClassicTick)baseTick).TickValues.Bid.Size, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            break;


                        case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK:
                            field = FastLookField(EDFieldIds.DFE_ASK2);
                            // Ask ticks mirror the bid handling above, filling DFE_ASK2 and then
                            // DFE_ASK_SIZE2 with the size converted to double.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.Ask.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            field = FastLookField(EDFieldIds.DFE_ASK_SIZE2);
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, (double)((ClassicTick)baseTick).TickValues.Ask.Size, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            break;

                        case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickVOLUME:
                            field = FastLookField(EDFieldIds.DFE_VOLUME2);
                            // Volume is converted to double for the alternate field, whereas the
                            // main bTickVOLUME case passes the tick's volume on unconverted.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, (double)((ClassicTick)baseTick).TickValues.Volume.Volume, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            break;

                        case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID_YIELD:
                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_BID2);
                            // Only the yield is used here; the BidYield size is not stored for
                            // weather aliases.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.BidYield.Yield, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            break;
                    }
                    // Returning here also skips the unknown-type logging in the main switch's
                    // default case, so unlisted tick types for weather aliases are never logged.
                    return serverReply;
                }
                else if (securityExtras._isEnergy) {
					// Energy securities add one extra write for bid yield ticks and then fall
					// through, so the same tick still passes the mapping loop and the main switch;
					// a bid yield tick therefore also updates DFE_YLD_YTM_BID through the
					// bTickBID_YIELD case below.
					Field field;
                    DataPointsCollection values;
                    switch (baseTick.TickType) {
                        case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID_YIELD:
							// Field 96 receives the unscaled bid yield; other tick types add
							// nothing in this block.
							field = FastLookField(96); 
							values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.BidYield.Yield, TransformOperation.Replace);
							_securityCache.SetValue(security, field, values);								
							serverReply.SetValue(security, field, values);
							break;
                    }
                }

                // Metadata-driven mappings apply only once _isMetadataLoaded is set; before that
                // the tick goes straight to the main switch.
                if (_isMetadataLoaded)
                    {

                    // Each RelMapping lists the tick types it reacts to, in MapTickTypes indexed
                    // by tick type number, and the field ids to fill when one of them arrives.
                    EnableFeaturesReply.RelMapping[] tickMaps = _relMappings.RelMappings;

                    for (int i = 0; i < tickMaps.Length; i++)
                    {
                        // MapTickTypes is indexed by the numeric tick type, so it must be long
                        // enough for every tick type that reaches here. A non-null entry means
                        // this mapping applies; several mappings can match the same tick.
                        if (tickMaps[i].MapTickTypes[(int)baseTick.TickType] != null)
                        {
                            // Recording the match stops the default case from nulling the reply
                            // for a tick type the main switch has no case for.
                            update969 = true;

                            int[] newTickTypes = tickMaps[i].TickTypes;

                            // Only field ids 930 and 952 are handled; any other id in the list is
                            // passed over without a write.
                            foreach (int FieldId in tickMaps[i].FieldIds)
                            {
                                switch (FieldId)
                                {
                                    case 930:
                                        {
                                            // The cached _scaleField value multiplies the price;
                                            // for example an AllPrice of 12345 with a scale of
                                            // 0.01 is stored as 123.45. The cast requires the
                                            // cached value to come back as a boxed double.
                                            double scaleFactor = (double)GetSecurityCacheTopValue(security, _scaleField, typeof(double));
                                            Field field = FastLookField(FieldId);
                                            DataPointsCollection values;
                                            // The cast to ClassicTick assumes every tick type
                                            // mapped to field 930 arrives as a ClassicTick; any
                                            // other tick class would throw an InvalidCastException
                                            // here.
                                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.AllPrice.Price * scaleFactor, TransformOperation.Replace);
                                            _securityCache.SetValue(security, field, values);
                                            serverReply.SetValue(security, field, values);
                                            // Field 929 is written alongside 930 with the AllPrice
                                            // size, unscaled.
                                            field = FastLookField(929);
                                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.AllPrice.Size, TransformOperation.Replace);
                                            _securityCache.SetValue(security, field, values);
                                            serverReply.SetValue(security, field, values);
                                        }
                                        break;
                                    case 952:
                                        {
                                            Field field = FastLookField(FieldId);
                                            DataPointsCollection values;
                                            // Field 952 takes no value from the tick; it is set to
                                            // an NAAvailable ReplyError. A later smart tick
                                            // carrying 952 replaces it with a code list through
                                            // the smart tick branch.
                                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, new ReplyError(AvailableErrorCode.NAAvailable), TransformOperation.Replace);
                                            _securityCache.SetValue(security, field, values);
                                            serverReply.SetValue(security, field, values);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                // The main switch handles the tick by its type. Most cases write their fields and
                // return the reply directly; bTickBT_MID_PRICE, bTickVWAP, the default case and
                // the no-metadata paths of the bid and ask cases break instead and reach the
                // return after the lock.
                switch (baseTick.TickType)
                {
                    // Smart ticks carry a variable list of field id, data type and value entries
                    // instead of fixed price and size slots; both smart tick types share this
                    // handling.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickSMART:
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickSMART_QUOTE:
                        {
                            SmartTick.SmartTickInfo[] tickInfo = ((SmartTick)baseTick).TicksInfo;
                            // Entries are processed in order, so if the same field id appears
                            // twice the later entry's value is the one left in the cache.
                            for (int i = 0; i < tickInfo.Length; i++)
                            {
                                // Excluded field ids are skipped entirely: nothing is written to
                                // the cache or the reply for them.
                                if (!IsSmartTickExcluded(tickInfo[i].FieldId))
                                {
                                    // The entry's own field id selects the target field, so a
                                    // smart tick can update any field id it names that is not
                                    // excluded.
                                    Field field = FastLookField(tickInfo[i].FieldId);
                                    DataPointsCollection values;
                                    // Fields 952, 953 and 954 carry delimited code lists rather
                                    // than single values and are stored as collections.
                                    if (tickInfo[i].FieldId == 952 || 
										tickInfo[i].FieldId == 953 || 
										tickInfo[i].FieldId == 954)
                                    {
                                        // Both commas and newlines separate codes, so the two can
                                        // be mixed in one value.
                                        char[] delim = { ',', '\n' };
                                        string tempStr = tickInfo[i].Value.stringValue;
                                        // The string may carry a terminating null character
                                        // followed by leftover bytes; everything from the first
                                        // null onward is cut before splitting. For example the
                                        // text AB,CD followed by a null and junk becomes AB,CD,
                                        // then the two codes AB and CD.
                                        int nullIndex = tempStr.IndexOf('\0');
                                        if (nullIndex != -1)
                                        {
                                            tempStr = tempStr.Remove(nullIndex, tempStr.Length - nullIndex);
                                        }
                                        // String.Split keeps empty entries, so an empty string
                                        // yields one empty code and a trailing comma yields an
                                        // empty last code; every entry becomes its own data point.
                                        string[] exchCodes = tempStr.Split(delim);
                                        DataPointsCollection exchCodesList = new DataPointsCollection();
                                        foreach (string exchCode in exchCodes)
                                        {
                                            // Each code becomes a data point built with a null
                                            // first argument and DateTime.MinValue as its time.
                                            exchCodesList.Add(new DataPoint(null, exchCode, DateTime.MinValue));
                                        }
                                        // The list is handed over with
                                        // TransformOperation.Collection, the same operation the
                                        // bid and ask cases use for their exchange code lists in
                                        // fields 953 and 954.
                                        values = GetSecurityCacheValue(securityExtras._rtID, security, field, exchCodesList, TransformOperation.Collection);
                                    }
                                    else {
                                        // Take Time Zone Adjust of the Bb/Ask Time Field
                                        if (_tza != 0 && _tza != ReplyProcessor._InvalidTzaValue
                                            && (tickInfo[i].DataType == SmartTick.DataTYPE.bTypeDATE || 
													tickInfo[i].DataType == SmartTick.DataTYPE.bTypeTIME || 
													tickInfo[i].DataType == SmartTick.DataTYPE.bTypeDATETIME)) {
                                            // A time zone adjustment applies only when _tza is
                                            // non-zero and not the ReplyProcessor._InvalidTzaValue
                                            // marker, and only to date, time and date-time
                                            // entries; AddToTickerTime builds the adjusted value
                                            // from dtValue.
                                            object val;
                                            try
                                            {
                                                val = AddToTickerTime(tickInfo[i].Value.dtValue);
                                                values = GetSecurityCacheValue(securityExtras._rtID, security, field, val, TransformOperation.Replace);
                                            }
                                            catch (System.Exception e)
                                            {
                                                // If the adjustment throws, the field gets an
                                                // NAInvDateTimeSupplAdj error in place of a value;
                                                // that error is still written to the cache and reply
                                                // after this block.
                                                values = GetSecurityCacheValue(securityExtras._rtID, security, field, new ReplyError(AvailableErrorCode.NAInvDateTimeSupplAdj), TransformOperation.Replace);
                                                // SpewFilter.MustLogItem under the TimeAdjError key
                                                // throttles the log lines, so a stream of bad times
                                                // does not flood the log; the error value is written
                                                // either way.
                                                if (SpewFilter.MustLogItem("TimeAdjError", 10000))
                                                {
                                                    Logger.WriteLine("Error in Date/Time calculation. TZA = <" + _tza + ">    Tick Time = <" + tickInfo[i].Value.dtValue + ">");
                                                    Logger.WriteLine("Date/Time error is in SmartTick field <" + tickInfo[i].FieldId + ">");
                                                    Logger.WriteLine("" + e.Message);
                                                }
                                            }
                                        }
                                        else
                                        {
											// Without an adjustment the value is taken from the
											// union slot that matches the entry's data type:
											// int32Value for numeric, doubleValue for price,
											// dtValue for date and time types, and stringValue for
											// everything else.
											object val = null;
											switch ((SmartTick.DataTYPE) tickInfo[i].DataType)
                                            {
                                                case SmartTick.DataTYPE.bTypeNUMERIC:
                                                    // Numeric entries are stored as the 32-bit integer
                                                    // slot, so a numeric field written here holds an int
                                                    // rather than a long or double.
                                                    val = tickInfo[i].Value.int32Value;
                                                    break;
                                                case SmartTick.DataTYPE.bTypePRICE:
                                                    // Smart tick prices are stored unscaled; no cached
                                                    // scale factor is applied in this branch.
                                                    val = tickInfo[i].Value.doubleValue;
                                                    break;
                                                case SmartTick.DataTYPE.bTypeDATETIME:
                                                case SmartTick.DataTYPE.bTypeDATE:
                                                case SmartTick.DataTYPE.bTypeTIME:
													// The unadjusted dtValue is the starting value for
													// date, time and date-time entries.
													object dt = tickInfo[i].Value.dtValue;
													if (_tza != 0 && 
														_tza != ReplyProcessor._InvalidTzaValue) {

														try {
															// correct for the time zone adjust
															dt = AddToTickerTime(
																tickInfo[i].Value.dtValue);
														}
														catch (System.Exception e)
														{
															values = GetSecurityCacheValue(securityExtras._rtID, security, field, new ReplyError(AvailableErrorCode.NAInvDateTimeSupplAdj), TransformOperation.Replace);
															if (SpewFilter.MustLogItem("TimeAdjError", 10000))
															{
																Logger.WriteLine("Error in Date/Time calculation. TZA = <" + _tza + ">    Tick Time = <" + tickInfo[i].Value.dtValue + ">");
																Logger.WriteLine("Date/Time error is in SmartTick field <" + tickInfo[i].FieldId + ">");
																Logger.WriteLine("" + e.Message);
																_securityCache.SetValue(security, field, values);
																serverReply.SetValue(security, field, values);
															}
															continue;
														}
													}
													val = dt;
													break;
                                                case SmartTick.DataTYPE.bTypeSTRING:
                                                case SmartTick.DataTYPE.bTypeBOOLEAN:
                                                default:
                                                    // Strings, booleans and any unlisted data type all
                                                    // use stringValue, so booleans reach the cache as
                                                    // text.
                                                    val = tickInfo[i].Value.stringValue;
                                                    break;
                                            }
                                            // The chosen value replaces the cached one; entries of
                                            // every data type in this branch use Replace.
                                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, val, TransformOperation.Replace);
                                        }
                                    }
                                    // Both the cache and the reply get the value whichever branch
                                    // produced it, including the ReplyError from a failed time
                                    // adjustment in the first branch.
                                    _securityCache.SetValue(security, field, values);
                                    serverReply.SetValue(security, field, values);
                                }
                            }
                            // Smart ticks return the reply even when every entry was excluded and
                            // nothing was written.
                            return serverReply;
                        }

                    // bTickSmart136 entries are stored like smart tick fields, but the case also
                    // watches for a price adjustment and a split flag, and detects the start of a
                    // new market day from the data stream time stamp.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickSmart136:
                        {
                            // Tracks whether this tick changed the price adjustment or started a
                            // new day; only those make the case return a reply, and the per-entry
                            // writes in the loop do not set it.
                            bool bValueUpdated = false;

                            // convert simple ticks into smart tick
                            double adjustedPrice_127 = dFieldNAVal;
                            // adjustedPrice_127 starts at the NA marker and changes only if the
                            // tick carries a DFE_PRICE_ADJUST price; subject_to_split_243 stays
                            // false when the tick has no DFE_SUBJECT_TO_SPLIT_ADJ entry.
                            bool subject_to_split_243 = false;
                            SmartTick.SmartTickInfo[] tickInfo = ((SmartTick)baseTick).TicksInfo;
                            // The scale factor is read once here and used only for the price
                            // adjustment entry.
                            double scaleFactor = (double)GetSecurityCacheTopValue(security, _scaleField, typeof(double));
                            DateTime marketDayDt = DateTime.MinValue;
                            Field field = FastLookField(EDFieldIds.DFE_DATA_STREAMS);
                            // The market day is whatever the cache holds for DFE_DATA_STREAMS
                            // before this tick's entries are applied; if that is not a DateTime it
                            // stays DateTime.MinValue, which makes any later stream time count as
                            // a new day.
                            object tmpObj = GetSecurityCacheTopValue(security, field);

                            if (tmpObj is DateTime)
                            {
                                marketDayDt = (DateTime)tmpObj;
                            }

                            for (int i = 0; i < tickInfo.Length; i++)
                            {
                                if (!IsSmartTickExcluded(tickInfo[i].FieldId))
                                {
                                    // The entry's field id selects the field; field is reused
                                    // after the loop for DFE_DATA_STREAMS and the day-change
                                    // writes.
                                    field = FastLookField((int)tickInfo[i].FieldId);
                                    DataPointsCollection values;
                                    object val = null;
                                    switch ((SmartTick.DataTYPE) tickInfo[i].DataType)
                                    {
                                        case SmartTick.DataTYPE.bTypeNUMERIC:
                                            val = tickInfo[i].Value.int32Value;
                                            break;
                                        case SmartTick.DataTYPE.bTypePRICE:
                                            // A DFE_PRICE_ADJUST price is scaled and remembered
                                            // both in _pdfeAdjustedPrice and the local copy, but
                                            // not written to the cache here; continue skips the
                                            // common write at the end of the loop. For example
                                            // 9950 with a scale of 0.01 gives 99.5.
                                            if (field.FieldReference == EDFieldIds.DFE_PRICE_ADJUST)
                                            {
                                                securityExtras._pdfeAdjustedPrice = adjustedPrice_127 = tickInfo[i].Value.doubleValue * scaleFactor;
                                                continue;
                                            }
                                            else
                                            {
                                                // Other price entries are stored unscaled.
                                                val = tickInfo[i].Value.doubleValue;
                                            }
                                            break;
                                        case SmartTick.DataTYPE.bTypeDATETIME:
                                        case SmartTick.DataTYPE.bTypeDATE:
                                        case SmartTick.DataTYPE.bTypeTIME:
                                            // Take Time Zone Adjust of the Bb/Ask Time Field
                                            if (_tza != 0 && _tza != ReplyProcessor._InvalidTzaValue)
                                            {
                                                try
                                                {
                                                    // Date and time entries get the same time zone
                                                    // adjustment as in the smart tick branch when _tza
                                                    // is usable.
                                                    val = AddToTickerTime(tickInfo[i].Value.dtValue);
                                                }
                                                catch (System.Exception e)
                                                {
                                                    if (SpewFilter.MustLogItem("TimeAdjError", 10000))
                                                    {
                                                        values = GetSecurityCacheValue(securityExtras._rtID, security, field, new ReplyError(AvailableErrorCode.NAInvDateTimeSupplAdj), TransformOperation.Replace);
                                                        Logger.WriteLine("Error in Date/Time calculation. TZA = <" + _tza + ">    Tick Time = <" + tickInfo[i].Value.dtValue + ">");
                                                        Logger.WriteLine("Date/Time error is in NewMarketDayTick field <" + tickInfo[i].FieldId + ">");
                                                        Logger.WriteLine("" + e.Message);
                                                        _securityCache.SetValue(security, field, values);
                                                        serverReply.SetValue(security, field, values);
                                                    }
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                // With no usable adjustment the raw dtValue is
                                                // stored.
                                                val = tickInfo[i].Value.dtValue;
                                            }
                                            break;
                                        case SmartTick.DataTYPE.bTypeBOOLEAN:
                                            // Boolean entries arrive as text and are stored as
                                            // text; only the split flag entry is also interpreted.
                                            val = tickInfo[i].Value.stringValue;
                                            if (field.FieldReference == EDFieldIds.DFE_SUBJECT_TO_SPLIT_ADJ)
                                            {
                                                // Only exact Y or T count as true for the split
                                                // flag; anything else, including lower-case letters,
                                                // leaves it false.
                                                if (((string)val) == "Y" || ((string)val) == "T")
                                                {
                                                    subject_to_split_243 = true;
                                                }
                                                else
                                                {
                                                    subject_to_split_243 = false;
                                                }
                                            }
                                            break;
                                        case SmartTick.DataTYPE.bTypeSTRING:
                                        default:
                                            val = tickInfo[i].Value.stringValue;
                                            break;
                                    }
                                    // Every entry that gets this far is written with Replace, so
                                    // the cache now holds this tick's DFE_DATA_STREAMS value if
                                    // the tick carried one.
                                    values = GetSecurityCacheValue(securityExtras._rtID, security, field, val, TransformOperation.Replace);
                                    _securityCache.SetValue(security, field, values);
                                    serverReply.SetValue(security, field, values);
                                }
                            }

                            // Data filters
                            // Test to see if the data_stream_timestamp is modifien in the update... if so, we should update the
                            // cache with possible new open value...
                            field = FastLookField(EDFieldIds.DFE_DATA_STREAMS);
                            // Reading DFE_DATA_STREAMS after the loop picks up any time stamp this
                            // tick just wrote; comparing it with marketDayDt, read before the
                            // loop, is what detects the day change further down.
                            DateTime streamTime = (DateTime)GetSecurityCacheTopValue(security, field, typeof(DateTime));

                            // Need to get Price Adjust field - which tells us what the adjusted price is, if any
                            Field field127 = FastLookField(EDFieldIds.DFE_PRICE_ADJUST);
                            // The cached price adjustment is read as an object because a
                            // not-available entry comes back as a string rather than a number.
                            object pa = GetSecurityCacheTopValue(security, field127);
                            if (pa is string)
                            {
                                // N/A error, set it to our val used if not handling adjusted price
                                pa = dFieldNAVal;
                            }

                            // we may have splits adjusted price 
                            double priceAdjust = (double)pa;
                            // Unboxing pa to double requires the cached value to be a boxed double
                            // or to have been replaced by dFieldNAVal. The branch here runs only
                            // when this tick carried a price adjustment.
                            if (adjustedPrice_127 != dFieldNAVal)
                            {
                                Field field53 = FastLookField(EDFieldIds.DFE_PRICE_CLOSE);

                                // When the security uses adjusted prices, or is not subject to a
                                // split adjustment, the adjusted price simply becomes the
                                // remembered close in _pdfePrice, which later cases write to
                                // DFE_PRICE_CLOSE.
                                if (securityExtras._useAdjustedPrice)
                                {
                                    securityExtras._pdfePrice = adjustedPrice_127;
                                }
                                else if (subject_to_split_243 == false)
                                {
                                    // In this branch nothing is written to the cache and
                                    // bValueUpdated stays false, so the new _pdfePrice alone does
                                    // not make the case return a reply.
                                    securityExtras._pdfePrice = adjustedPrice_127;
                                }
                                else
                                {
                                    // For a security subject to a split adjustment the adjusted
                                    // price is instead published as DFE_PRICE_ADJUST, but only
                                    // when it differs from the cached value. For example cached
                                    // 100.0 and new 50.0 writes 50.0; a repeated 50.0 writes
                                    // nothing.
                                    if (priceAdjust != adjustedPrice_127)
                                    {
                                        // need to update all values that are cached that use DFE_PRICE_CLOSE 
                                        DataPointsCollection serverValues = GetSecurityCacheValue(securityExtras._rtID, security, field127, adjustedPrice_127, TransformOperation.Replace);
                                        _securityCache.SetValue(security, field127, serverValues);
                                        serverReply.SetValue(security, field127, serverValues);
                                        // This change alone is enough to make the case return the
                                        // reply rather than null; _pdfePrice is left as it was.
                                        bValueUpdated = true;
                                    }
                                }
                            }

                            // check out new market day
                            if (streamTime.Year > marketDayDt.Year ||
                                streamTime.Month > marketDayDt.Month ||
                                streamTime.Day > marketDayDt.Day)
                            {
                                // A new market day is detected when the stream time's year, month
                                // or day is greater than the cached market day's, each compared on
                                // its own. Day 6 against day 5 of the same month counts as new, as
                                // does any real date against the DateTime.MinValue default. Field
                                // 202 is then reset to the long NA marker.
                                field = FastLookField(202);
                                DataPointsCollection values = GetSecurityCacheValue(securityExtras._rtID, security, field, lFieldNAVal, TransformOperation.Replace);
                                _securityCache.SetValue(security, field, values);
                                serverReply.SetValue(security, field, values);

                                // The two initialisation helpers run before the close and change
                                // computations below, which read the cache after they have
                                // finished.
                                InitializePrePostMarketValues(security);
                                InitializeTodayValues(security, serverReply);

                                // When _yestDiffLast is set this block is skipped and only the
                                // pending flag and market day below record the new day.
                                if (!securityExtras._yestDiffLast)
                                {
                                    // open53 first holds the cached close and is overwritten by
                                    // one of the two branches below.
                                    double open53 = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_PRICE_CLOSE), typeof(double));
                                    // make sure not using adjusted price, and rawPrice exist if needed
                                    if (securityExtras._useAdjustedPrice == false && (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE), typeof(double)) != dFieldNAVal)
                                    {
                                        // With unadjusted prices and a known last price, the
                                        // cached last price becomes the new close. For example a
                                        // cached last price of 101.5 is written to DFE_PRICE_CLOSE
                                        // as 101.5.
                                        field = FastLookField(EDFieldIds.DFE_PRICE_CLOSE);
                                        open53 = (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE), typeof(double));
                                        values = GetSecurityCacheValue(securityExtras._rtID, security, field, open53, TransformOperation.Replace);
                                        _securityCache.SetValue(security, field, values);
                                        serverReply.SetValue(security, field, values);
                                    }
                                    else
                                    {
                                        // Otherwise the close comes from _pdfePrice, the value
                                        // remembered in SecurityExtras, for example by the price
                                        // adjustment step above.
                                        field = FastLookField(EDFieldIds.DFE_PRICE_CLOSE);
                                        values = GetSecurityCacheValue(securityExtras._rtID, security, field, securityExtras._pdfePrice, TransformOperation.Replace);
                                        _securityCache.SetValue(security, field, values);
                                        serverReply.SetValue(security, field, values);
                                        open53 = securityExtras._pdfePrice;
                                    }

                                    // default is 0 but should be DFE_NA_VALUE
                                    if (open53 == 0)
                                    {
                                        // For example a _pdfePrice of 0 becomes dFieldNAVal here,
                                        // so both change fields below are written as not available
                                        // rather than computed against zero; the close field
                                        // itself was already written with 0.
                                        open53 = dFieldNAVal;
                                    }

                                    // The last price is read after the close write so both change
                                    // fields compare the same pair of values.
                                    double lastPrice = (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE), typeof(double));

                                    field = FastLookField(EDFieldIds.DFE_PRICE_ADJUST);
                                    // The remembered _pdfeAdjustedPrice is republished as
                                    // DFE_PRICE_ADJUST for the new day.
                                    values = GetSecurityCacheValue(securityExtras._rtID, security, field, securityExtras._pdfeAdjustedPrice, TransformOperation.Replace);
                                    _securityCache.SetValue(security, field, values);
                                    serverReply.SetValue(security, field, values);

                                    field = FastLookField(EDFieldIds.DFE_NET_CHANGE_EXTERNALLY_REPORTED);

                                    // The cached value read here is always replaced by one of the
                                    // two branches that follow.
                                    double netChange990 = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                                    if (lastPrice != dFieldNAVal && open53 != dFieldNAVal)
                                    {
                                        // Net change is last minus close, rounded to DEC_PLACES;
                                        // for example last 101.25 and close 100.00 give 1.25.
                                        netChange990 = RoundDouble(lastPrice - open53, DEC_PLACES);
                                    }
                                    else
                                    {
                                        netChange990 = dFieldNAVal;
                                    }

                                    values = GetSecurityCacheValue(securityExtras._rtID, security, field, netChange990, TransformOperation.Replace);
                                    _securityCache.SetValue(security, field, values);
                                    serverReply.SetValue(security, field, values);

                                    field = FastLookField(EDFieldIds.DFE_PERCENT_CHANGE_EXTERNALLY_REPORTED);
                                    double percentChange991 = (double)GetSecurityCacheTopValue(security, field, typeof(double));
                                    if (open53 != dFieldNAVal && netChange990 != dFieldNAVal)
                                    {
                                        // Percent change is net change over close, times 100; with
                                        // the numbers above, 1.25 / 100.00 * 100 gives 1.25 before
                                        // rounding.
                                        percentChange991 = RoundDouble((netChange990 / open53) * 100, DEC_PLACES);
                                    }
                                    else
                                    {
                                        percentChange991 = dFieldNAVal;
                                    }

                                    values = GetSecurityCacheValue(securityExtras._rtID, security, field, percentChange991, TransformOperation.Replace);
                                    _securityCache.SetValue(security, field, values);
                                    serverReply.SetValue(security, field, values);
                                }

                                // Marking the new day pending lets the next trade or LSE last tick
                                // run UpdateNewDayFields; the stream time becomes the market day
                                // used to stamp _lastTradeDate.
                                securityExtras._isNewDayPending = true;
                                securityExtras._marketDayDate = streamTime;
                                bValueUpdated = true;
                            }

                            // Without a day change or a published split price adjustment null is
                            // returned, although the entry writes made in the loop stay in the
                            // cache and in the reply object.
                            if (bValueUpdated)
                            {
                                return serverReply;
                            }
                            return null;
                        }

                    // Market depth ticks carry a list of field id and value pairs, each stored
                    // unchanged with Replace.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickMARKET_DEPTH:
                        {
                            // The list is non-generic, so the foreach casts each element to
                            // MarketDepthTick.TickItem; an element of another type would throw an
                            // InvalidCastException.
                            IList ticks = ((MarketDepthTick)baseTick).TickItems;

                            foreach (MarketDepthTick.TickItem tick in ticks)
                            {
                                Field field = FastLookField(tick.FieldId);

                                // The item's value goes in as delivered, with no scale factor and
                                // no type conversion.
                                DataPointsCollection values = GetSecurityCacheValue(securityExtras._rtID, security, field, tick.Value, TransformOperation.Replace);
                                _securityCache.SetValue(security, field, values);
                                serverReply.SetValue(security, field, values);
                            }
                            // Returns the reply even when the list is empty.
                            return serverReply;
                        }
                    // NYSE liquidity ticks set the indicative price and amount as sent, with no
                    // scale factor.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickNYSE_LIQUIDITY_BID:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_NYSE_LIQUIDITY_INDICATIVE_BID);
                            DataPointsCollection values;
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.NyseLiquidityBid.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            // The size goes in without conversion, unlike the weather-alias and
                            // market-maker sizes which are converted to double.
                            field = FastLookField(EDFieldIds.DFE_NYSE_LIQUIDITY_INDICATIVE_BID_AMOUNT);
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.NyseLiquidityBid.Size, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }

                    // The ask side mirrors the bid side with its own pair of indicative fields.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickNYSE_LIQUIDITY_ASK:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_NYSE_LIQUIDITY_INDICATIVE_ASK);
                            DataPointsCollection values;
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.NyseLiquidityAsk.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            field = FastLookField(EDFieldIds.DFE_NYSE_LIQUIDITY_INDICATIVE_ASK_AMOUNT);
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.NyseLiquidityAsk.Size, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    // Indicative bid and ask, the Japanese evaluated price, the weighted average
                    // spreads and the limit prices below are each one unscaled Replace write.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickINDICATIVE_BID:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_INDICATED_BID2);
                            DataPointsCollection values;
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.IndicativeBid.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickINDICATIVE_ASK:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_INDICATED_ASK2);
                            DataPointsCollection values;
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.IndicativeAsk.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickEVAL_JAPANESE:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_EVALUATED_JAPAN_INDIC);
                            DataPointsCollection values;
                            // Only the price slot is used; a single field is written and the reply
                            // returned.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.EvalJapanese.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    // Market indicator ticks publish two yes/no flags and two status codes turned
                    // into text from raw values.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickMKT_INDICATOR:
                        {
                            Field field;
                            DataPointsCollection values;
                            // set MARKET_TRADING_INDIC
                            field = FastLookField(EDFieldIds.DFE_SEC_MARKET_TRADING_INDIC);
                            // Trading and Quotation go through TransformOperation.YesNo instead of
                            // Replace, so GetSecurityCacheValue receives the raw value together
                            // with that conversion request.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.MktIndicator.Trading, TransformOperation.YesNo);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);

                            // set SECURITY_TRADING_STATUS
                            field = FastLookField(EDFieldIds.DFE_SEC_SECURITY_QUOTATION);
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.MktIndicator.Quotation, TransformOperation.YesNo);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);

                            // BitConverter.GetBytes returns the value's bytes in the machine's
                            // byte order, and ASCII decoding turns each byte into one character,
                            // so the status text has as many characters as the value has bytes,
                            // zero bytes included.
                            byte[] exchMktStatusBytes = BitConverter.GetBytes(((ClassicTick)baseTick).TickValues.MktIndicator.ExchMktStatus);
                            byte[] simplSecStatusBytes = BitConverter.GetBytes(((ClassicTick)baseTick).TickValues.MktIndicator.SimplSecStatus);
                            string exchMktStatus = System.Text.Encoding.ASCII.GetString(exchMktStatusBytes);
                            string simplSecStatus = System.Text.Encoding.ASCII.GetString(simplSecStatusBytes);

                            // set TRADING_STATUS_ID
                            field = FastLookField(EDFieldIds.DFE_TRADING_STATUS);
                            // The security status text becomes DFE_TRADING_STATUS.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, simplSecStatus, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);

                            // set JAPAN_TRADING_STATUS
                            field = FastLookField(48);
                            // Field 48 receives the exchange market status text.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, exchMktStatus, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    // Trading period ticks store the trading period value in the
                    // market-trading-indicator field with Replace rather than YesNo.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickTRADING_PERIOD:
                        {
                            Field field;
                            DataPointsCollection values;
                            // set MARKET_TRADING_INDIC
                            field = FastLookField(EDFieldIds.DFE_SEC_MARKET_TRADING_INDIC);
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.TradingPeriod.TradingPeriod, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);

                            // set SECURITY_TRADING_STATUS
                            field = FastLookField(EDFieldIds.DFE_SEC_SECURITY_QUOTATION);
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick)baseTick).TickValues.MktIndicator.Quotation, TransformOperation.YesNo);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);

                            // The trading period value is also turned into text by the same
                            // byte-to-ASCII conversion and published as
                            // DFE_EXCHANGE_TRADING_PERIOD.
                            byte[] exchMktStatusBytes = BitConverter.GetBytes(((ClassicTick)baseTick).TickValues.TradingPeriod.TradingPeriod);
                            byte[] simplSecStatusBytes = BitConverter.GetBytes(((ClassicTick)baseTick).TickValues.TradingPeriod.SimplSecStatus);
                            string exchMktStatus = System.Text.Encoding.ASCII.GetString(exchMktStatusBytes);
                            string simplSecStatus = System.Text.Encoding.ASCII.GetString(simplSecStatusBytes);

                            // set TRADING_STATUS_ID
                            field = FastLookField(EDFieldIds.DFE_TRADING_STATUS);
                            // The security status text from the trading period slot becomes
                            // DFE_TRADING_STATUS, as in the market indicator case.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, simplSecStatus, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);

                            // set EXCHANGE_TRADING_PERIOD
                            field = FastLookField(EDFieldIds.DFE_EXCHANGE_TRADING_PERIOD);
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, exchMktStatus, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    // The theoretical price is scaled by the cached scale factor; its size is
                    // stored unscaled.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickTHEO_PRICE:
                        {
                            double scaleFactor = (double)GetSecurityCacheTopValue(security, _scaleField, typeof(double));
                            Field field = null;
                            DataPointsCollection values;
                            field = FastLookField(EDFieldIds.DFE_THEO_PRICE);
                            // For example a theoretical price of 2050 with a scale of 0.01 is
                            // stored as 20.5.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.TheoPrice.Price * scaleFactor, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            field = FastLookField(EDFieldIds.DFE_THEO_PRICE_SIZE);
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.TheoPrice.Size, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID_WEIGHTED_AVG_SPREAD:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_BID_SPREAD);
                            DataPointsCollection values;
                            // The bid spread comes from the weighted average spread slot,
                            // unscaled.
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.BidWeightedAvgSpread.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK_WEIGHTED_AVG_SPREAD:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_ASK_SPREAD);
                            DataPointsCollection values;
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.AskWeightedAvgSpread.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    // Each limit tick writes one field; in-session and out-of-session limits go to
                    // separate up and down fields.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickMIN_LIMIT:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_LIMIT_DOWN);
                            DataPointsCollection values;
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.MinLimit.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickMAX_LIMIT:
                        {

                            Field field = FastLookField(EDFieldIds.DFE_LIMIT_UP);
                            DataPointsCollection values;
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.MaxLimit.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickMIN_LIMIT_OUT_OF_SESSION:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_LIMIT_DOWN_OFF_HRS);
                            DataPointsCollection values;
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.MinLimitOutOfSession.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickMAX_LIMIT_OUT_OF_SESSION:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_LIMIT_UP_OFF_HRS);
                            DataPointsCollection values;
                            values = GetSecurityCacheValue(securityExtras._rtID, security, field, ((ClassicTick) baseTick).TickValues.MaxLimitOutOfSession.Price, TransformOperation.Replace);
                            _securityCache.SetValue(security, field, values);
                            serverReply.SetValue(security, field, values);
                            return serverReply;
                        }

                    // A trade tick drives most of the day's derived fields: the close, volumes and
                    // weighted price sum, trade size, highs and lows, the last price and its
                    // previous value, the last trade time, the direction flag, and the net and
                    // percent changes.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickTRADE:
                        {
                            // This gets reset to DFE_NA_VALUE in DLT... we use this time as our
                            // de facto indicator of a new day.
                            if (securityExtras._isNewDayPending)
                            {
                                // A pending new day is finished first, so the close and change
                                // computations below see the new day's values; the price
                                // adjustment remembered in _pdfeAdjustedPrice is republished with
                                // it.
                                UpdateNewDayFields(security, serverReply, securityExtras._useAdjustedPrice);
                                Field field127 = FastLookField(EDFieldIds.DFE_PRICE_ADJUST);
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field127,
                                    securityExtras._pdfeAdjustedPrice,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(security, field127, values);
                                serverReply.SetValue(security, field127, values);
                            }

                            // open53 starts as the cached close and is then replaced by one of the
                            // two branches below.
                            double open53 = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_PRICE_CLOSE), typeof(double));

                            // if the last trade is undefined we can safely update open with the last price
                            if (securityExtras._useAdjustedPrice == false && 
                                securityExtras._yestDiffLast && 
                                (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_TRADE), typeof(double)) == dFieldNAVal &&
                                (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE), typeof(double)) != dFieldNAVal)
                            {
                                // With unadjusted prices and _yestDiffLast set, while
                                // DFE_LAST_TRADE is still the NA marker and the last price is
                                // known, the last price becomes the close. For example a last
                                // price of 50.2 and no last trade set DFE_PRICE_CLOSE to 50.2.
                                Field field53 = FastLookField(EDFieldIds.DFE_PRICE_CLOSE);
                                open53 = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE), typeof(double));

                                DataPointsCollection values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field53,
                                    open53,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field53,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field53,
                                    values);
                            }
                            else
                            {
                                // In every other case the close is rewritten from _pdfePrice on
                                // each trade.
                                Field field53 = FastLookField(EDFieldIds.DFE_PRICE_CLOSE);
                                DataPointsCollection values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field53,
                                    securityExtras._pdfePrice,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field53,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field53,
                                    values);
                                // open53 follows the value just written so the change fields use
                                // the same close as the cache.
                                open53 = securityExtras._pdfePrice;
                            }

                            // A zero close is treated as not available, so the change fields below
                            // are written as NA rather than computed against zero.
                            if (open53 == 0)
                                open53 = dFieldNAVal;

                            // Trade prices are multiplied by the cached scale factor everywhere
                            // below; for example a price of 4520 with a scale of 0.01 becomes
                            // 45.2.
                            double scaleFactor = (double)GetSecurityCacheTopValue(security, _scaleField, typeof(double));
                            Field field = FastLookField(EDFieldIds.DFE_LAST_TRADE);

                            // init last price
                            if ((double)GetSecurityCacheTopValue(security, FastLookField(996), typeof(double)) == dFieldNAVal)
                            {

                                // While field 996 is still NA, both DFE_LAST_TRADE and field 996
                                // are seeded with this trade's scaled price; once 996 holds a
                                // value, later trades leave both alone in this step.
                                DataPointsCollection lastPriceOsValue = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    lastPriceOsValue);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    lastPriceOsValue);

                                DataPointsCollection rawLastPriceOsValue = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    FastLookField(996),
                                    ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    FastLookField(996),
                                    rawLastPriceOsValue);
                                serverReply.SetValue(
                                    security,
                                    FastLookField(996),
                                    rawLastPriceOsValue);
                            }

                            // Make sure VOLUME, DAY_VOLUME and OS filter field for sums are initialized
                            if ((long) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_VOLUME), typeof(long)) == lFieldNAVal)
                            {

                                // DFE_VOLUME and DFE_LAST_DAY_VOLUME are seeded with 0 when they
                                // hold the long NA marker, and DFE_DAY_VOLWEIGHT_PRICE with 0.0
                                // when it holds the double marker, before the Add operations below
                                // are applied to them.
                                field = FastLookField(EDFieldIds.DFE_VOLUME);
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    0L,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            if ((long) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_DAY_VOLUME), typeof(long)) == lFieldNAVal)
                            {
                                // Seeded on its own test, so it is set to 0 even when DFE_VOLUME
                                // already held a number.
                                field = FastLookField(EDFieldIds.DFE_LAST_DAY_VOLUME);
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    0L,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // The weighted price sum is seeded with a double zero because it takes
                            // double additions below.
                            field = FastLookField(EDFieldIds.DFE_DAY_VOLWEIGHT_PRICE);
                            if ((double) GetSecurityCacheTopValue(security, field, typeof(double)) == dFieldNAVal)
                            {
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    0D,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // The trade size is compared with the double NA marker; only a real
                            // size adds to the volumes and the weighted sum.
                            if (((ClassicTick) baseTick).TickValues.Trade.Size != dFieldNAVal)
                            {
                                field = FastLookField(EDFieldIds.DFE_VOLUME);
                                // Volume accumulates through TransformOperation.Add. The first
                                // data point of the returned collection is then read as a long and
                                // copied to DFE_LAST_DAY_VOLUME, so its value must be a boxed
                                // long.
                                DataPointsCollection values1 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Size,
                                    TransformOperation.Add);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values1);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values1);

                                // The last day volume follows the new running volume; for example
                                // 12,000 plus a 300-share trade gives 12,300 in both fields.
                                field = FastLookField(EDFieldIds.DFE_LAST_DAY_VOLUME);
                                DataPointsCollection values2 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    (long)values1[0].Value,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values2);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values2);

                                field = FastLookField(EDFieldIds.DFE_DAY_VOLWEIGHT_PRICE);
                                // DFE_DAY_VOLWEIGHT_PRICE accumulates scaled price times size; for
                                // example 1,000 shares at a scaled 45.2 add 45,200.
                                DataPointsCollection values3 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                       (((ClassicTick)baseTick).TickValues.Trade.Price * scaleFactor) *
                                    ((ClassicTick)baseTick).TickValues.Trade.Size,
                                    TransformOperation.Add);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values3);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values3);

                                // The trade size is also stored with Replace as
                                // DFE_LAST_TRADE_SIZE and DFE_WVWAP_SIZE.
                                field = FastLookField(EDFieldIds.DFE_LAST_TRADE_SIZE);
                                DataPointsCollection values4 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Size,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values4);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values4);

                                field = FastLookField(EDFieldIds.DFE_WVWAP_SIZE);
                                DataPointsCollection values5 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Size,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values5);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values5);
                            }
                            else if (securityExtras._isLondonSecurity == false)
                            {
                                // When the size is the NA marker, non-London securities still
                                // record it as the last trade size and WVWAP size; London
                                // securities leave both fields as they were.
                                field = FastLookField(EDFieldIds.DFE_LAST_TRADE_SIZE);
                                DataPointsCollection values5 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Size,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values5);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values5);

                                field = FastLookField(EDFieldIds.DFE_WVWAP_SIZE);
                                DataPointsCollection values6 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Size,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values6);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values6);
                            }

                            // The day high is replaced when it is NA or lower than the scaled
                            // trade price; a high of 45.0 and a trade at 45.2 raise it to 45.2,
                            // while a trade at 44.9 leaves it.
                            field = FastLookField(EDFieldIds.DFE_HIGH);
                            double high = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            if ((high == dFieldNAVal) || (high < ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor))
                            {
                                DataPointsCollection values7 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values7);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values7);
                            }

                            // The realtime high and the two lows below follow the same rule on
                            // their own tests, so each moves only against its own cached value.
                            field = FastLookField(EDFieldIds.DFE_HIGH_REALTIME);
                            double highRealtime = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            if ((highRealtime == dFieldNAVal) || (highRealtime < ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor))
                            {
                                DataPointsCollection values7 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values7);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values7);
                            }

                            // Lows move when they are NA or higher than the scaled trade price; a
                            // low of 44.8 and a trade at 44.5 lower it to 44.5.
                            field = FastLookField(EDFieldIds.DFE_LOW);
                            double low = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            if ((low == dFieldNAVal) || (low > ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor))
                            {
                                DataPointsCollection values8 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values8);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values8);
                            }

                            field = FastLookField(EDFieldIds.DFE_LOW_REALTIME);
                            double lowRealtime = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            if ((lowRealtime == dFieldNAVal) || (lowRealtime > ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor))
                            {
                                DataPointsCollection values8 = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values8);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values8);
                            }


                            // Despite its name, netChange holds the previous exchange last price
                            // from DFE_LAST_PRICE_EXCHANGE, and lastPrice the last price before
                            // this trade.
                            double netChange = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE_EXCHANGE), typeof(double));
                            double lastPrice = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE), typeof(double));

                            // If that earlier exchange price is known and differs from the last
                            // price, the current direction flag is first copied into field 1011,
                            // before the flag is recomputed below.
                            if (netChange != dFieldNAVal && netChange != lastPrice)
                            {
                                // Field 1011 receives the cached direction flag as an object,
                                // whatever type it is stored as.
                                field = FastLookField(1011);
                                DataPointsCollection values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE_POS_NEG)),
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // The last price from before this trade becomes the new
                            // DFE_LAST_PRICE_EXCHANGE value, so that field lags DFE_LAST_PRICE by
                            // one trade.
                            netChange = lastPrice;

                            // Update new last price
                            field = FastLookField(EDFieldIds.DFE_LAST_PRICE_EXCHANGE);
                            DataPointsCollection values14 =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    netChange,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values14);
                            serverReply.SetValue(
                                security,
                                field,
                                values14);


                            // Writes the new scaled trade price as DFE_LAST_PRICE; lastPrice now
                            // holds this value for the direction and change calculations.
                            field = FastLookField(EDFieldIds.DFE_LAST_PRICE);
                            lastPrice = ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor;
                            DataPointsCollection values15 =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    lastPrice,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values15);
                            serverReply.SetValue(
                                security,
                                field,
                                values15);

                            // DFE_PRICE_CLOSE_REALTIME tracks every trade, unlike DFE_PRICE_CLOSE
                            // which follows the close rules above.
                            field = FastLookField(EDFieldIds.DFE_PRICE_CLOSE_REALTIME);
                            DataPointsCollection values16 =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    lastPrice,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values16);
                            serverReply.SetValue(
                                security,
                                field,
                                values16);

                            field = FastLookField(EDFieldIds.DFE_LAST_TRADE_TIME);
                            // AddToTickerTime turns the tick's seconds into a time or a
                            // ReplyError; either result is stored as DFE_LAST_TRADE_TIME.
                            object tickerTime = AddToTickerTime(0, ((ClassicTick) baseTick).Seconds);
                            // grab our market day timestamp for now
                            if (tickerTime is ReplyError)
                            {
                                // On a ReplyError _lastTradeDate is the market day at midnight;
                                // otherwise the market day's date is combined with the ticker
                                // time's hour, minute and second. For example market day D and a
                                // ticker time of 14:30:15 give D at 14:30:15, discarding the
                                // ticker time's own date.
                                securityExtras._lastTradeDate = new DateTime(securityExtras._marketDayDate.Year, securityExtras._marketDayDate.Month, securityExtras._marketDayDate.Day);
                            }
                            else
                            {
                                securityExtras._lastTradeDate = new DateTime(securityExtras._marketDayDate.Year, securityExtras._marketDayDate.Month, securityExtras._marketDayDate.Day, ((DateTime) tickerTime).Hour, ((DateTime) tickerTime).Minute, ((DateTime) tickerTime).Second);
                            }

                            DataPointsCollection values17 =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    tickerTime,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values17);
                            serverReply.SetValue(
                                security,
                                field,
                                values17);

                            // The previous last price is compared with the new one, with the close
                            // standing in when it is NA. Previous 10.50 and new 10.40 set the flag
                            // to -1; previous NA with a close of 10.00 and new 10.40 set it to 1.
                            double prev_last_price = netChange;
                            if (prev_last_price == dFieldNAVal)
                            {
                                prev_last_price = open53;
                            }

                            field = FastLookField(EDFieldIds.DFE_LAST_PRICE_POS_NEG);
                            if (prev_last_price != dFieldNAVal)
                            {
                                if (prev_last_price > lastPrice)
                                {
                                    DataPointsCollection values7 =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        -1,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values7);
                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values7);
                                }
                                // Equal prices write nothing, leaving the flag from the last
                                // change in place.
                                if (prev_last_price < lastPrice)
                                {
                                    DataPointsCollection values8 =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        1,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values8);
                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values8);
                                }
                            }
                            else
                            {
                                // With neither a previous price nor a close available the flag is
                                // set to the long NA marker.
                                DataPointsCollection values9 =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    lFieldNAVal,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values9);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values9);
                            }

                            // Net change from previous close
                            field = FastLookField(EDFieldIds.DFE_NET_CHANGE_EXTERNALLY_REPORTED);
                            // As in the new-day block, the cached value is overwritten by one
                            // branch or the other; net change is last minus close, rounded to
                            // DEC_PLACES.
                            double netChange990 = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            if (lastPrice != dFieldNAVal && open53 != dFieldNAVal)
                            {
                                netChange990 = RoundDouble(lastPrice - open53, DEC_PLACES);
                            }
                            else
                            {
                                netChange990 = dFieldNAVal;
                            }

                            DataPointsCollection values10 =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    netChange990,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values10);
                            serverReply.SetValue(
                                security,
                                field,
                                values10);

                            field = FastLookField(EDFieldIds.DFE_PERCENT_CHANGE_EXTERNALLY_REPORTED);
                            double percentChange991 = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            // For example a net change of -0.6 against a close of 40.0 gives -1.5
                            // percent.
                            if (open53 != dFieldNAVal && netChange990 != dFieldNAVal)
                            {
                                percentChange991 = RoundDouble((netChange990 / open53) * 100, DEC_PLACES);
                            }
                            else
                            {
                                percentChange991 = dFieldNAVal;
                            }

                            DataPointsCollection values11 =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                percentChange991,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values11);
                            serverReply.SetValue(
                                security,
                                field,
                                values11);


                            // If London Exchange do not set this field
                            if (securityExtras._isLondonSecurity == false)
                            {
                                // Field 39 receives the scaled trade price for non-London
                                // securities only; the bTickBT_LSE_LAST case also writes this
                                // field.
                                field = FastLookField(39);
                                DataPointsCollection values13 =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Trade.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values13);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values13);
                            }
                            // The trade case always returns the reply, even when the size was NA
                            // and only the price fields changed.
                            return serverReply;
                        }

                    // A settle tick updates the close, last trade, high, low, last price and
                    // change fields much like a trade, using the settle price, and also records
                    // DFE_SETTLE_PRICE; it leaves the volume fields and realtime high and low
                    // alone.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickSETTLE:
                        {
                            // Repeats the lookup made at the top of the method; a null entry
                            // returns null there as well.
                            securityExtras = (SecurityExtras) _mapSecurityExtras[security];
                            if (securityExtras == null)
                                return null;

                            // The settle price is scaled by the cached scale factor everywhere it
                            // is used below.
                            double scaleFactor = (double) GetSecurityCacheTopValue(security, _scaleField, typeof(double));
                            Field field45 = FastLookField(EDFieldIds.DFE_LAST_TRADE);
                            Field field1 = FastLookField(EDFieldIds.DFE_LAST_PRICE);
                            Field field53;

                            // if ticker crossed midnight and is equity, use last price as close
                            if (securityExtras._useAdjustedPrice == false && 
                                securityExtras._yestDiffLast &&
                                (double) GetSecurityCacheTopValue(security, field45, typeof(double)) == dFieldNAVal && 
                                (double) GetSecurityCacheTopValue(security, field1, typeof(double)) != dFieldNAVal)
                            {
                                // Same close rule as the trade case: with unadjusted prices,
                                // _yestDiffLast set, DFE_LAST_TRADE still NA and a known last
                                // price, the last price becomes the close; otherwise _pdfePrice
                                // does.
                                field53 = FastLookField(EDFieldIds.DFE_PRICE_CLOSE);
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field53,
                                    (double)GetSecurityCacheTopValue(security, field1, typeof(double)),
                                    TransformOperation.Replace);
                                        
                                _securityCache.SetValue(
                                    security,
                                    field53,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field53,
                                    values);
                            }
                            else
                            {
                                field53 = FastLookField(EDFieldIds.DFE_PRICE_CLOSE);
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field53,
                                    securityExtras._pdfePrice,
                                    TransformOperation.Replace);
                                _securityCache.SetValue
                                    (security,
                                    field53,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field53,
                                    values);
                            }

                            // The remembered _pdfeAdjustedPrice is republished as DFE_PRICE_ADJUST
                            // on every settle tick, whether or not a new day is pending.
                            Field field127 = FastLookField(EDFieldIds.DFE_PRICE_ADJUST);
                            DataPointsCollection values1 = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field127,
                                securityExtras._pdfeAdjustedPrice,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field127,
                                values1);
                            serverReply.SetValue(
                                security,
                                field127,
                                values1);


                            // init last price
                            Field field = FastLookField(EDFieldIds.DFE_LAST_TRADE);
                            // DFE_LAST_TRADE is seeded with the scaled settle price only while it
                            // is NA; unlike the trade case this tests the field itself rather than
                            // field 996.
                            if ((double)GetSecurityCacheTopValue(security, field, typeof(double)) == dFieldNAVal)
                            {
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Settle.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // High today needs to be synced with DFE_LAST_TRADE
                            field = FastLookField(EDFieldIds.DFE_HIGH);
                            // The day high and low are widened by the settle price with the same
                            // rules as for trades.
                            double high = (double)GetSecurityCacheTopValue(security, field, typeof(double));
                            if ((high == dFieldNAVal) || (high < ((ClassicTick) baseTick).TickValues.Settle.Price * scaleFactor))
                            {
                                DataPointsCollection values2 =
                                    GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        ((ClassicTick) baseTick).TickValues.Settle.Price * scaleFactor,
                                        TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values2);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values2);
                            }

                            field = FastLookField(EDFieldIds.DFE_LOW);
                            double low = (double)GetSecurityCacheTopValue(security, field, typeof(double));
                            if ((low == dFieldNAVal) || (low > ((ClassicTick) baseTick).TickValues.Settle.Price * scaleFactor))
                            {
                                DataPointsCollection values3 =
                                    GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        ((ClassicTick) baseTick).TickValues.Settle.Price * scaleFactor,
                                        TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values3);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values3);
                            }

                            // The last price from before this tick is saved to
                            // DFE_LAST_PRICE_EXCHANGE before the settle price overwrites
                            // DFE_LAST_PRICE, so the direction comparison below sees the old
                            // value.
                            field = FastLookField(EDFieldIds.DFE_LAST_PRICE_EXCHANGE);
                            DataPointsCollection values4 =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)GetSecurityCacheTopValue(security, field1, typeof(double)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values4);
                            serverReply.SetValue(
                                security,
                                field,
                                values4);

                            DataPointsCollection values5 =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field1,
                                ((ClassicTick) baseTick).TickValues.Settle.Price * scaleFactor,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field1,
                                values5);
                            serverReply.SetValue(
                                security,
                                field1,
                                values5);

                            // do calculations
                            double lastPrice = (double)GetSecurityCacheTopValue(security, field1, typeof(double));
                            // lastPrice, read just before, is the settle price written above;
                            // netChange is the previous last price saved a moment ago, and open53
                            // the close chosen at the start of this case.
                            double netChange = (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE_EXCHANGE), typeof(double));
                            double open53 = (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_PRICE_CLOSE), typeof(double));

                            double prev_last_price = netChange;
                            if (prev_last_price == dFieldNAVal)
                                prev_last_price = open53;

                            // As for trades, a known previous price that differs from the last
                            // price first copies the direction flag to field 1011, here read as a
                            // double.
                            if (netChange != dFieldNAVal && netChange != lastPrice)
                            {
                                DataPointsCollection values7 =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    FastLookField(1011),
                                    GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE_POS_NEG), typeof(double)),
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    FastLookField(1011),
                                    values7);
                                serverReply.SetValue(
                                    security,
                                    FastLookField(1011),
                                    values7);
                            }

                            field = FastLookField(EDFieldIds.DFE_LAST_PRICE_POS_NEG);
                            // The flag becomes -1 when the price fell and 1 when it rose; equal
                            // prices leave it unchanged.
                            if (prev_last_price > lastPrice)
                            {
                                DataPointsCollection values8 =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    -1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values8);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values8);
                            }

                            if (prev_last_price < lastPrice)
                            {
                                DataPointsCollection values9 =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values9);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values9);
                            }

                            field = FastLookField(EDFieldIds.DFE_NET_CHANGE_EXTERNALLY_REPORTED);
                            double netChange990 = (double)GetSecurityCacheTopValue(security, field, typeof(double));
                            // Net change is the settle-based last price minus the close, rounded
                            // to DEC_PLACES; for example 75.40 against 74.90 gives 0.50.
                            if (lastPrice != dFieldNAVal && open53 != dFieldNAVal)
                            {
                                netChange990 = RoundDouble(lastPrice - open53, DEC_PLACES);
                            }
                            else
                            {
                                netChange990 = dFieldNAVal;
                            }

                            DataPointsCollection values10 =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                netChange990,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field, 
                                values10);
                            serverReply.SetValue(
                                security,
                                field,
                                values10);

                            field = FastLookField(EDFieldIds.DFE_PERCENT_CHANGE_EXTERNALLY_REPORTED);
                            double percentChange991 = (double)GetSecurityCacheTopValue(security, field, typeof(double));
                            // Percent change is net over close, times 100; 0.50 over 74.90 gives
                            // about 0.6676 before rounding.
                            if (open53 != dFieldNAVal && netChange990 != dFieldNAVal)
                            {
                                percentChange991 = RoundDouble((netChange990 / open53) * 100, DEC_PLACES);
                            }
                            DataPointsCollection values11 =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                percentChange991,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values11);
                            serverReply.SetValue(
                                security,
                                field,
                                values11);


                            // If London Exchange do not set this field
                            if (securityExtras._isLondonSecurity == false)
                            {
                                // Field 39 gets the scaled settle price for non-London securities.
                                field = FastLookField(39);
                                DataPointsCollection values13 =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field, 
                                    ((ClassicTick) baseTick).TickValues.Settle.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values13);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values13);
                            }

                            // The last trade time and _lastTradeDate follow the same rules as in
                            // the trade case, using the settle tick's seconds.
                            field = FastLookField(EDFieldIds.DFE_LAST_TRADE_TIME);
                            object tickerTime = AddToTickerTime(
                                0,
                                ((ClassicTick) baseTick).Seconds);
                            // grab our market day timestamp for now
                            if (tickerTime is ReplyError)
                            {
                                securityExtras._lastTradeDate = new DateTime(securityExtras._marketDayDate.Year, securityExtras._marketDayDate.Month, securityExtras._marketDayDate.Day);
                            }
                            else
                            {
                                securityExtras._lastTradeDate = new DateTime(securityExtras._marketDayDate.Year, securityExtras._marketDayDate.Month, securityExtras._marketDayDate.Day, ((DateTime)tickerTime).Hour, ((DateTime)tickerTime).Minute, ((DateTime)tickerTime).Second);
                            }

                            DataPointsCollection values15 =
                                GetSecurityCacheValue(
                                securityExtras._rtID, 
                                security,
                                field,
                                tickerTime,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values15);
                            serverReply.SetValue(
                                security,
                                field,
                                values15);

                            // The scaled settle price is kept in DFE_SETTLE_PRICE as well as in
                            // DFE_LAST_PRICE.
                            field = FastLookField(EDFieldIds.DFE_SETTLE_PRICE);
                            DataPointsCollection values16 =
                                GetSecurityCacheValue(
                                    securityExtras._rtID, 
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Settle.Price * scaleFactor, 
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values16);
                            serverReply.SetValue(
                                security,
                                field,
                                values16);

                            return serverReply;
                        }
                    // An AT trade tick moves the previous AT trade value to DFE_AT_TRADE_PRE
                    // before storing the new scaled price, size, sum and WVWAP size.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickAT_TRADE:
                        {
                            securityExtras = (SecurityExtras) _mapSecurityExtras[security];
                            if (securityExtras == null)
                                return null;

                            double scaleFactor = (double)GetSecurityCacheTopValue(security, _scaleField, typeof(double));
                            Field field;
                            DataPointsCollection values;

                            // Transfer filtering up support
                            field = FastLookField(EDFieldIds.DFE_AT_TRADE_PRE);
                            // The current DFE_AT_TRADE is read before it is overwritten; swapping
                            // this write and the next would make the PRE field equal the new
                            // price.
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_AT_TRADE), typeof(double)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_AT_TRADE);
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.AtTrade.Price * scaleFactor,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // The AT trade size is stored unscaled.
                            field = FastLookField(EDFieldIds.DFE_AT_TRADE_SIZE);
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.AtTrade.Size,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // DFE_AT_TRADE_SUM is written with Replace, not with Add as the volume
                            // sums in the trade case are.
                            field = FastLookField(EDFieldIds.DFE_AT_TRADE_SUM);
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.AtTrade.Price * scaleFactor,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // The WVWAP size is set from AT trade ticks as well as from trade and
                            // LSE last ticks, so it holds the size from whichever of them came
                            // last.
                            field = FastLookField(EDFieldIds.DFE_WVWAP_SIZE);
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.AtTrade.Size,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }
                    // A mid price tick moves the old mid price to DFE_BTMID_PRICE_PRE, stores the
                    // new scaled mid price in DFE_MID_PRICE and DFE_BTMID_PRICE, then updates the
                    // net-change direction fields.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBT_MID_PRICE:
                        {
                            double scaleFactor = (double)GetSecurityCacheTopValue(security, _scaleField, typeof(double));
                            Field field;
                            DataPointsCollection values;

                            // Transfer filtering up support
                            field = FastLookField(EDFieldIds.DFE_BTMID_PRICE_PRE);
                            // The previous mid price must be read before DFE_MID_PRICE is
                            // rewritten.
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_MID_PRICE), typeof(double)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_MID_PRICE);
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.BtMidPrice.Price * scaleFactor,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_BTMID_PRICE);
                            // DFE_BTMID_PRICE is filled by reading back the mid price just
                            // written, so both fields match after this tick.
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_MID_PRICE), typeof(double)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // set 989
                            double btmid = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_MID_PRICE), typeof(double));
                            // prev_btmid is the PRE value written above; when it is NA the cached
                            // close stands in. For example PRE NA, close 20.00 and new mid 20.05
                            // set the direction to 1.
                            double prev_btmid = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_BTMID_PRICE_PRE), typeof(double));
                            double prev_last_price = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_PRICE_CLOSE), typeof(double));

                            if (prev_btmid == dFieldNAVal)
                                prev_btmid = prev_last_price;

                            field = FastLookField(EDFieldIds.DFE_PRICE_CHANGE_NET_RT);
                            // The existing direction flag is copied into DFE_PRICE_CHANGE_NET_RT
                            // before the flag is recomputed, so that field holds the direction
                            // from the previous tick.
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_PRICE_CHANGE_NET_RT_POS_NEG)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // set 988
                            field = FastLookField(EDFieldIds.DFE_PRICE_CHANGE_NET_RT_POS_NEG);
                            // Equal values leave the direction flag unchanged.
                            if (prev_btmid > btmid)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    -1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            if (prev_btmid < btmid)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            // The case breaks rather than returning, so control reaches the return
                            // after the lock with the same reply.
                            break;
                        }


                    // A yield tick maintains yield highs and lows, filtered yields, the current
                    // and previous yields in field 973 and DFE_YLD_YTM_ASK_CLOCAL, a direction
                    // flag, and the 24-hour change fields.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickYIELD:
                        {
                            Field field;
                            DataPointsCollection values;

                            // maturity holds the cached field 973 value from before this tick,
                            // which this case later overwrites with the new yield; it therefore
                            // serves as the previous yield below.
                            double maturity = (double) GetSecurityCacheTopValue(security, FastLookField(973), typeof(double));

                            if (securityExtras._yestDiffLast
                                && (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_YLD_YTM_ASK_OSFILTERED), typeof(double)) == dFieldNAVal
                                && maturity != dFieldNAVal)
                            {
                                // While DFE_YLD_YTM_ASK_OSFILTERED is still NA and _yestDiffLast
                                // is set, a known previous yield is copied into field 980, the
                                // reference the 24-hour change fields use below.
                                field = FastLookField(980);
                                values =
                                    GetSecurityCacheValue(
                                        securityExtras._rtID, 
                                        security,
                                        field,
                                        maturity,
                                        TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // The filtered ask and bid yields are seeded with this tick's yield
                            // only while they are NA; the ask seeding must stay after the field
                            // 980 step, which relies on the ask field still being NA.
                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_ASK_OSFILTERED);
                            if ((double) GetSecurityCacheTopValue(security, field, typeof(double)) == dFieldNAVal)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Yield.Yield,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }


                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_BID_OSFILTERED);
                            if ((double) GetSecurityCacheTopValue(security, field, typeof(double)) == dFieldNAVal)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Yield.Yield,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // Field 969 is raised when it is NA or lower than the new yield.
                            field = FastLookField(969);
                            double high = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            if (high == dFieldNAVal || high < ((ClassicTick) baseTick).TickValues.Yield.Yield)
                            {
                                values =
                                    GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security, 
                                        field,
                                        ((ClassicTick) baseTick).TickValues.Yield.Yield,
                                        TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            field = FastLookField(970);
                            double low = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            if (low == dFieldNAVal || low < ((ClassicTick) baseTick).TickValues.Yield.Yield)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Yield.Yield,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            field = FastLookField(971);
                            // Fields 971 and 972 are lowered when NA or higher than the new yield,
                            // each tested against its own cached value.
                            double low_rt = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            if ((low_rt == dFieldNAVal) || (low_rt > ((ClassicTick) baseTick).TickValues.Yield.Yield))
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Yield.Yield,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            field = FastLookField(972);
                            double low_nrt = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            if ((low_nrt == dFieldNAVal) || (low_nrt > ((ClassicTick) baseTick).TickValues.Yield.Yield))
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Yield.Yield,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // The value read from DFE_YLD_YTM_ASK_CLOCAL is replaced by maturity
                            // on the next line, so the previous 973 yield is what gets written to
                            // that field.
                            double netChange = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_YLD_YTM_ASK_CLOCAL), typeof(double)); 

                            netChange = maturity;
                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_ASK_CLOCAL);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                maturity,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // The new yield becomes field 973 and DFE_YLD_YTM_ASK_CLOCAL_24, so
                            // the next yield tick reads it back as maturity.
                            double close = ((ClassicTick) baseTick).TickValues.Yield.Yield;
                            field = FastLookField(973);
                            values =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    close,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_ASK_CLOCAL_24);
                            values =
                                GetSecurityCacheValue(
                                    securityExtras._rtID, 
                                    security,
                                    field,
                                    close,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // prev_last_yield is the field 980 reference; prev_yield is the
                            // previous 973 yield, falling back to that reference when NA.
                            double prev_last_yield = (double) GetSecurityCacheTopValue(security, FastLookField(980), typeof(double));

                            double prev_yield = netChange;
                            if (prev_yield == dFieldNAVal)
                                prev_yield = prev_last_yield;

                            // The current DFE_YLD_YTM_BID_CLOCAL_POS_NEG_24 flag is copied into
                            // field 979 before being recomputed.
                            field = FastLookField(979);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_YLD_YTM_BID_CLOCAL_POS_NEG_24)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_BID_CLOCAL_POS_NEG_24);
                            // Direction compares the previous yield with the new one; 4.30 then
                            // 4.25 sets -1. Equal yields leave the flag unchanged.
                            if (prev_yield > close)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    -1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            if (prev_yield < close)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            field = FastLookField(EDFieldIds.DFE_NET_CHANGE_EXTERNALLY_REPORTED_24);
                            double netChange992 = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            // The 24-hour net change is the previous 973 yield minus the field 980
                            // reference, rounded to DEC_PLACES; for example 4.20 and 4.00 give
                            // 0.20. It is NA when either input is NA.
                            if (maturity != dFieldNAVal && prev_last_yield != dFieldNAVal)
                            {
                                netChange992 = RoundDouble(maturity - prev_last_yield, DEC_PLACES);
                            }
                            else
                            {
                                netChange992 = dFieldNAVal;
                            }

                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                netChange992,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_PERCENT_CHANGE_EXTERNALLY_RPTED_24);
                            double percentChange993 = (double) GetSecurityCacheTopValue(security, field, typeof(double));
                            // The zero check on the reference keeps the division from dividing by
                            // zero; with the numbers above, 0.20 / 4.00 * 100 gives 5.0.
                            if (prev_last_yield != 0D && netChange992 != dFieldNAVal)
                            {
                                percentChange993 = RoundDouble((netChange992 / prev_last_yield) * 100, DEC_PLACES);
                            }
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                percentChange993,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // The last trade time and _lastTradeDate are set from the tick's
                            // seconds as in the trade case.
                            field = FastLookField(EDFieldIds.DFE_LAST_TRADE_TIME);
                            object tickerTime = AddToTickerTime(
                                0,
                                ((ClassicTick) baseTick).Seconds);
                            // grab our market day timestamp for now
                            if (tickerTime is ReplyError)
                            {
                                securityExtras._lastTradeDate = new DateTime(securityExtras._marketDayDate.Year, securityExtras._marketDayDate.Month, securityExtras._marketDayDate.Day);
                            }
                            else
                            {
                                securityExtras._lastTradeDate = new DateTime(securityExtras._marketDayDate.Year, securityExtras._marketDayDate.Month, securityExtras._marketDayDate.Day, ((DateTime)tickerTime).Hour, ((DateTime)tickerTime).Minute, ((DateTime)tickerTime).Second);
                            }
                            values =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field, 
                                    tickerTime, 
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }

                    // Bid and BT secondary bid ticks share this case: the old bid becomes
                    // DFE_PREV_BID, the new bid is stored, copies go to the original and realtime
                    // bid fields, the direction flag is updated, and exchange codes are extracted
                    // when metadata is loaded.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBT_SEC_BID:
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID:
                        {
                            Field field;
                            DataPointsCollection values;

                            // DFE_PREV_BID must be written before DFE_BID is overwritten; the
                            // direction comparison further down reads both.
                            field = FastLookField(EDFieldIds.DFE_PREV_BID);
                            values =
                                GetSecurityCacheValue(
                                    securityExtras._rtID, 
                                    security,
                                    field,
                                    (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_BID), typeof(double)), 
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // Both kinds of bid are scaled by the cached scale factor.
                            double scaleFactor = (double)GetSecurityCacheTopValue(security, _scaleField, typeof(double));

                            if (baseTick.TickType == MetaData.TickType.bTickBID)
                            {
                                field = FastLookField(EDFieldIds.DFE_BID);
                                values =
                                    GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        ((ClassicTick) baseTick).TickValues.Bid.Price * scaleFactor,
                                        TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);

                                // For yield-quoted securities the bid size is left alone here; the
                                // bTickBID_YIELD case writes it instead.
                                if (securityExtras._isYieldQuotedSecurity == false)
                                {
                                    field = FastLookField(EDFieldIds.DFE_BID_SIZE);
                                    values =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        ((ClassicTick) baseTick).TickValues.Bid.Size,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values);

                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values);
                                }

                                // Default that this bid is a price quote... can be changed
                                // by the tickbtsecbid tick
                                field = FastLookField(EDFieldIds.DFE_BPS_IS_YIELD_BID);
                                // A plain bid marks the bid as a price quote by setting
                                // DFE_BPS_IS_YIELD_BID to false.
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    false,
                                    TransformOperation.Replace);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            else   // it's bTickBtSecBid
                            {
                                // A BT secondary bid uses its own price slot in the tick values.
                                field = FastLookField(EDFieldIds.DFE_BID);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.BtSecBid.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);

                                // For price-quoted securities the secondary bid resets the bid
                                // size to the long NA marker, since no size from this tick is
                                // stored.
                                if (securityExtras._isYieldQuotedSecurity == false)
                                {
                                    field = FastLookField(EDFieldIds.DFE_BID_SIZE);
                                    values =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        lFieldNAVal,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values);

                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values);
                                }

                                // The secondary bid is marked as a yield quote by setting the flag
                                // true.
                                field = FastLookField(EDFieldIds.DFE_BPS_IS_YIELD_BID);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    true,
                                    TransformOperation.Replace);

                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // The original and realtime bid copies are read back from DFE_BID
                            // after the write above, so they equal the new scaled bid.
                            field = FastLookField(EDFieldIds.DFE_ORIGINAL_BID);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_BID), typeof(double)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);

                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_BID_REALTIME);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_BID), typeof(double)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);

                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            if (securityExtras._isYieldQuotedSecurity == false)
                            {
                                // The realtime bid size mirrors DFE_BID_SIZE, which for a
                                // secondary bid is the NA marker just written.
                                field = FastLookField(EDFieldIds.DFE_BID_SIZE_REALTIME);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    (long)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_BID_SIZE), typeof(long)),
                                                                           TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);

                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // prev_bid is the value saved to DFE_PREV_BID at the start of this
                            // case, so the flag shows the move from the previous bid to this one;
                            // 99.5 then 99.75 sets 1. Equal bids leave the flag.
                            double bid = (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_BID), typeof(double));
                            double prev_bid =
                                (double)
                                GetSecurityCacheTopValue(
                                    security,
                                    FastLookField(EDFieldIds.DFE_PREV_BID),
                                    typeof(double));

                            field = FastLookField(EDFieldIds.DFE_BID_POS_NEG);
                            if (prev_bid > bid)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    -1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            if (prev_bid < bid)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            string[] exchCodes;
                            // Only plain bids stamp the quote time, storing the same
                            // AddToTickerTime result in fields 961 and 501.
                            if (baseTick.TickType == MetaData.TickType.bTickBID)
                            {
                                field = FastLookField(961);
                                object tickerTime = AddToTickerTime(
                                    0,
                                    ((ClassicTick) baseTick).Seconds);

                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    tickerTime,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);

                                field = FastLookField(501);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    tickerTime,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // Without metadata the case stops here and the reply is returned after
                            // the lock, without the exchange code field.
                            if (!_isMetadataLoaded)
                                break;

                            // ExtractCCCodes reads the exchange codes for this object from the raw
                            // tick buffer; tickBuf is used only on this path and the ask path. The
                            // out array must come back non-null, since its Length is read next.
                            _ccExtracter.ExtractCCCodes(
                                tickBuf,
                                CCMetadataInfo.TickKind.tkrmon,
                                securityExtras._objectID,
                                out exchCodes);

                            field = FastLookField(953);
                            // A non-empty code list goes to field 953 as a collection, one data
                            // point per code in the order returned; an empty list sets the field
                            // to an NAAvailable error.
                            if (exchCodes.Length > 0)
                            {
                                DataPointsCollection exchCodesList = new DataPointsCollection();
                                for (int j = 0;
                                     j < exchCodes.Length;
                                     j++)
                                {
                                    exchCodesList.Add(new DataPoint(null, exchCodes[j], DateTime.MinValue));
                                }
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    exchCodesList,
                                    TransformOperation.Collection);
                            }
                            else
                            {
                                values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    new ReplyError(AvailableErrorCode.NAAvailable),
                                    TransformOperation.Replace);
                            }

                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            // Bid ticks with metadata loaded return here, after the exchange code
                            // write.
                            return serverReply;
                        }

                    // Ask ticks mirror the bid case field for field: DFE_PREV_ASK, DFE_ASK and its
                    // size, the yield-quote flag, the original and realtime copies, the direction
                    // flag, the time fields and exchange codes in field 954.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBT_SEC_ASK:
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK:
                        {
                            Field field;
                            DataPointsCollection values;

                            // Saving the old ask first is what lets the direction comparison below
                            // see the move.
                            field = FastLookField(EDFieldIds.DFE_PREV_ASK);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_ASK), typeof(double)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            double scaleFactor = (double)GetSecurityCacheTopValue(security, _scaleField, typeof(double));

                            if (baseTick.TickType == Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK)
                            {
                                field = FastLookField(EDFieldIds.DFE_ASK);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Ask.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);

                                // Yield-quoted securities get their ask size from bTickASK_YIELD
                                // ticks instead.
                                if (securityExtras._isYieldQuotedSecurity == false)
                                {
                                    field = FastLookField(EDFieldIds.DFE_ASK_SIZE);
                                    values =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        ((ClassicTick) baseTick).TickValues.Ask.Size,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values);
                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values);
                                }

                                // Default that this ask is a price quote... can be changed
                                // by the tickbtsecask tick
                                field = FastLookField(EDFieldIds.DFE_APS_IS_YIELD_ASK);
                                // A plain ask sets DFE_APS_IS_YIELD_ASK to false; a secondary ask
                                // below sets it true.
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    false,
                                    TransformOperation.Replace);

                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            else   // it's bTickBtSecAsk
                            {
                                field = FastLookField(EDFieldIds.DFE_ASK);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.BtSecAsk.Price * scaleFactor,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);

                                if (securityExtras._isYieldQuotedSecurity == false)
                                {
                                    // The secondary ask resets the ask size to the long NA marker
                                    // for price-quoted securities.
                                    field = FastLookField(EDFieldIds.DFE_ASK_SIZE);
                                    values =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        lFieldNAVal,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values);
                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values);
                                }

                                field = FastLookField(EDFieldIds.DFE_APS_IS_YIELD_ASK);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    true,
                                    TransformOperation.Replace);

                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // Original and realtime ask copies are read back from the newly
                            // written DFE_ASK.
                            field = FastLookField(EDFieldIds.DFE_ORIGINAL_ASK);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_ASK), typeof(double)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_ASK_REALTIME);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_ASK), typeof(double)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            if (securityExtras._isYieldQuotedSecurity == false)
                            {
                                field = FastLookField(EDFieldIds.DFE_ASK_SIZE_REALTIME);
                                values =
                                    GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        (long)GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_ASK_SIZE), typeof(long)),
                                                                   TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // Rules to set previous_ask

                            double ask =
                                (double)GetSecurityCacheTopValue(
                                    security,
                                    FastLookField(EDFieldIds.DFE_ASK),
                                    typeof(double));
                            // For example a previous ask of 100.25 and a new one of 100.00 set the
                            // flag to -1; equal asks leave it.
                            double prev_ask =
                                (double)
                                GetSecurityCacheTopValue(
                                    security,
                                    FastLookField(EDFieldIds.DFE_PREV_ASK),
                                    typeof(double));

                            field = FastLookField(EDFieldIds.DFE_ASK_POS_NEG);
                            if (prev_ask > ask)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    -1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            if (prev_ask < ask)
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    1,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            string[] exchCodes;
                            if (baseTick.TickType == MetaData.TickType.bTickASK)
                            {
                                // Plain asks store the quote time in field 961 and
                                // DFE_PMC_ASK_TIME; field 961 is also written by the bid and yield
                                // cases, so it holds the time of whichever of those ticks came
                                // last.
                                field = FastLookField(961);
                                object tickerTime =
                                    AddToTickerTime(
                                        0,
                                        ((ClassicTick) baseTick).Seconds);

                                values =
                                    GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        tickerTime,
                                        TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);

                                field = FastLookField(EDFieldIds.DFE_PMC_ASK_TIME);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    tickerTime,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // As for bids, the exchange code step is skipped until metadata is
                            // loaded.
                            if (!_isMetadataLoaded)
                                break;

                            _ccExtracter.ExtractCCCodes(
                                tickBuf,
                                CCMetadataInfo.TickKind.tkrmon,
                                securityExtras._objectID,
                                out exchCodes);

                            field = FastLookField(954);
                            // Non-empty code lists go to field 954 as a collection; empty ones
                            // become an NAAvailable error.
                            if (exchCodes.Length > 0)
                            {
                                DataPointsCollection exchCodesList = new DataPointsCollection();
                                for (int j = 0;
                                     j < exchCodes.Length;
                                     j++)
                                {
                                    exchCodesList.Add(new DataPoint(null, exchCodes[j], DateTime.MinValue));
                                }
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    exchCodesList,
                                    TransformOperation.Collection);
                            }
                            else
                            {
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    new ReplyError(AvailableErrorCode.NAAvailable),
                                    TransformOperation.Replace);
                            }
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }

                    // A bid yield tick records the yield, its realtime copy, the size for
                    // yield-quoted securities, a direction flag and the quote time.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID_YIELD:
                        {
                            Field field;
                            DataPointsCollection values;

                            // The previous bid yield is read before the write so the direction
                            // flag can compare old and new.
                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_BID);
                            double bid =
                                (double)GetSecurityCacheTopValue(
                                    security,
                                    field,
                                    typeof(double));
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.BidYield.Yield,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_BID_REALTIME);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.BidYield.Yield,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // Only yield-quoted securities take their bid size from this tick, the
                            // counterpart of the size skip in the bid case.
                            if (securityExtras._isYieldQuotedSecurity)
                            {
                                field = FastLookField(EDFieldIds.DFE_BID_SIZE);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.BidYield.Size,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);

                                field = FastLookField(EDFieldIds.DFE_BID_SIZE_REALTIME);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.BidYield.Size,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_BID_POS_NEG);
                            // The flag changes only when a previous yield is known and differs;
                            // 3.10 then 3.15 sets 1, and a yield arriving after NA leaves the flag
                            // untouched.
                            if (bid != dFieldNAVal && ((ClassicTick) baseTick).TickValues.BidYield.Yield != bid)
                            {
                                if (bid > ((ClassicTick) baseTick).TickValues.BidYield.Yield)
                                {
                                    values =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        -1,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values);
                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values);
                                }
                                if (bid < ((ClassicTick) baseTick).TickValues.BidYield.Yield)
                                {
                                    values =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        1,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values);
                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values);
                                }
                            }

                            // Field 961 gets the quote time, as in the bid and ask cases.
                            field = FastLookField(961);
                            object tickerTime =
                                AddToTickerTime(
                                    0,
                                    ((ClassicTick) baseTick).Seconds);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                tickerTime,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }

                    // Ask yield ticks follow the same steps as bid yield ticks using the ask
                    // fields.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK_YIELD:
                        {
                            Field field;
                            DataPointsCollection values;

                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_ASK);
                            double ask =
                                (double)GetSecurityCacheTopValue(
                                    security,
                                    field,
                                    typeof(double));
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.AskYield.Yield,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_ASK_REALTIME);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.AskYield.Yield,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // Only yield-quoted securities take their ask size and realtime ask
                            // size from this tick.
                            if (securityExtras._isYieldQuotedSecurity)
                            {
                                field = FastLookField(EDFieldIds.DFE_ASK_SIZE);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.AskYield.Size,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);

                                field = FastLookField(EDFieldIds.DFE_ASK_SIZE_REALTIME);
                                values =
                                    GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.AskYield.Size,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            field = FastLookField(EDFieldIds.DFE_YLD_YTM_ASK_POS_NEG);
                            // For example a cached ask yield of 3.20 and a new one of 3.18 set the
                            // flag to -1.
                            if (ask != dFieldNAVal && ((ClassicTick) baseTick).TickValues.AskYield.Yield != ask)
                            {
                                if (ask > ((ClassicTick) baseTick).TickValues.AskYield.Yield)
                                {
                                    values =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        -1,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values);
                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values);
                                }
                                if (ask < ((ClassicTick) baseTick).TickValues.AskYield.Yield)
                                {
                                    values =
                                        GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        1,
                                        TransformOperation.Replace);
                                    _securityCache.SetValue(
                                        security,
                                        field,
                                        values);
                                    serverReply.SetValue(
                                        security,
                                        field,
                                        values);
                                }
                            }

                            field = FastLookField(961);
                            object tickerTime =
                                AddToTickerTime(
                                    0,
                                    ((ClassicTick) baseTick).Seconds);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                tickerTime,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }

                    // A volume tick replaces the day volume outright, unlike trade, LSE last and
                    // volume update ticks, which add to it.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickVOLUME:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_VOLUME);
                            long ov =
                                (long)GetSecurityCacheTopValue(
                                    security,
                                    field,
                                    typeof(long));                            
                            // GetSecurityCacheValue runs before the comparison, so the data point
                            // is built even when the volume is unchanged and nothing is written.
                            DataPointsCollection values =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Volume.Volume,
                                    TransformOperation.Replace);                            
                            // The cache and reply are written only when the value changed; an
                            // unchanged volume adds nothing to the reply, though the reply is
                            // still returned.
                            if (ov != ((ClassicTick) baseTick).TickValues.Volume.Volume)
                            {
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // DFE_LAST_DAY_VOLUME is compared and written separately, so it is
                            // updated even when DFE_VOLUME already matched.
                            field = FastLookField(EDFieldIds.DFE_LAST_DAY_VOLUME);
                            ov = (long) GetSecurityCacheTopValue(security, field, typeof(long));
                            if (ov != ((ClassicTick) baseTick).TickValues.Volume.Volume)
                            {
                                values =
                                    GetSecurityCacheValue(
                                        securityExtras._rtID,
                                        security,
                                        field,
                                        ((ClassicTick)baseTick).TickValues.Volume.Volume,
                                        TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            return serverReply;
                        }

                    // High and low ticks overwrite the day and realtime high or low with the
                    // scaled price outright, without the comparison that trade ticks make.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickHIGH:
                        {
                            double scaleFactor = (double)GetSecurityCacheTopValue(
                                security,
                                _scaleField,
                                typeof(double));
                            Field field = FastLookField(EDFieldIds.DFE_HIGH);
                            DataPointsCollection values =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.High.Price * scaleFactor,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_HIGH_REALTIME);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.High.Price * scaleFactor,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }

                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickLOW:
                        {
                            double scaleFactor = (double)GetSecurityCacheTopValue(
                                security,
                                _scaleField,
                                typeof(double));
                            Field field = FastLookField(EDFieldIds.DFE_LOW);
                            DataPointsCollection values =
                                GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.Low.Price * scaleFactor,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_LOW_REALTIME);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.Low.Price * scaleFactor,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }

                    // High yield ticks set fields 969 and 970, and low yield ticks set 971 and
                    // 972, all with the unscaled yield.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickHIGH_YIELD:
                        {
                            Field field;
                            DataPointsCollection values;

                            field = FastLookField(969);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick)baseTick).TickValues.HighYield.Yield,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(970);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick)baseTick).TickValues.HighYield.Yield,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }

                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickLOW_YIELD:
                        {
                            Field field;
                            DataPointsCollection values;

                            field = FastLookField(971);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.LowYield.Yield,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(972);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.LowYield.Yield,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }

                    // An LSE last tick updates volume, the field 39 price, trade size, WVWAP size
                    // and trade time; it does not touch high, low, last price or change fields.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBT_LSE_LAST:
                        {
                            // Repeats the extras lookup done at the top; a null entry returns
                            // null.
                            securityExtras = (SecurityExtras) _mapSecurityExtras[security];
                            if (securityExtras == null)
                                return null;

                            // This gets reset to DFE_NA_VALUE in DLT... we use this time as our
                            // de facto indicator of a new day

                            if (securityExtras._isNewDayPending)
                            {
                                // A pending new day is completed first, as for trade ticks, but
                                // the price adjustment is not republished here.
                                UpdateNewDayFields(security, serverReply, securityExtras._useAdjustedPrice);
                            }

                            double scaleFactor = (double)GetSecurityCacheTopValue(
                                security,
                                _scaleField,
                                typeof(double));
                            Field field = FastLookField(EDFieldIds.DFE_VOLUME);

                            // Volume is seeded with 0 when it holds the long NA marker, before Add
                            // is applied.
                            if ((long) GetSecurityCacheTopValue(security, field, typeof(long)) == lFieldNAVal)
                            {
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    0L,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // A size equal to the double NA marker adds nothing, but the following
                            // steps still run.
                            if (((ClassicTick) baseTick).TickValues.BtLseLast.Size != dFieldNAVal)
                            {
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    ((ClassicTick) baseTick).TickValues.BtLseLast.Size,
                                    TransformOperation.Add);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }

                            // The volume, whether or not it was just added to, is copied to
                            // DFE_LAST_DAY_VOLUME.
                            long volume = (long) GetSecurityCacheTopValue(security, field, typeof(long));
                            field = FastLookField(EDFieldIds.DFE_LAST_DAY_VOLUME);
                            DataPointsCollection valus = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                volume,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                valus);
                            serverReply.SetValue(
                                security,
                                field,
                                valus);

                            // Field 39 gets the scaled price on every LSE last tick, whatever the
                            // security's London flag.
                            field = FastLookField(39);
                            valus = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.BtLseLast.Price * scaleFactor,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                valus);
                            serverReply.SetValue(
                                security,
                                field,
                                valus);


                            // Trade size and WVWAP size are written even when the size is the NA
                            // marker.
                            field = FastLookField(EDFieldIds.DFE_LAST_TRADE_SIZE);
                            valus = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick)baseTick).TickValues.BtLseLast.Size,
                                TransformOperation.Replace);

                            _securityCache.SetValue(
                                security,
                                field,
                                valus);
                            serverReply.SetValue(
                                security,
                                field,
                                valus);

                            field = FastLookField(EDFieldIds.DFE_WVWAP_SIZE);
                            valus = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.BtLseLast.Size,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                valus);
                            serverReply.SetValue(
                                security,
                                field,
                                valus);

                            // The last trade time and _lastTradeDate follow the same rules as in
                            // the trade case.
                            field = FastLookField(EDFieldIds.DFE_LAST_TRADE_TIME);
                            object tickerTime = AddToTickerTime(
                                0,
                                ((ClassicTick) baseTick).Seconds);
                            // grab our market day timestamp for now
                            if (tickerTime is ReplyError)
                            {
                                securityExtras._lastTradeDate = new DateTime(securityExtras._marketDayDate.Year, securityExtras._marketDayDate.Month, securityExtras._marketDayDate.Day);
                            }
                            else
                            {
                                securityExtras._lastTradeDate = new DateTime(securityExtras._marketDayDate.Year, securityExtras._marketDayDate.Month, securityExtras._marketDayDate.Day, ((DateTime)tickerTime).Hour, ((DateTime)tickerTime).Minute, ((DateTime)tickerTime).Second);
                            }
                            valus = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                tickerTime,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                valus);
                            serverReply.SetValue(
                                security,
                                field,
                                valus);
                            return serverReply;
                        }

                    // A volume update tick adds its size to the day volume and its scaled price
                    // times size to the weighted price sum, without changing the last price or
                    // trade size.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickVOLUME_UPDATE:
                        {
                            double scaleFactor = (double)GetSecurityCacheTopValue(
                                security,
                                _scaleField,
                                typeof(double));
                            Field field = FastLookField(EDFieldIds.DFE_VOLUME);
                            if ((long) GetSecurityCacheTopValue(security, field, typeof(long)) == lFieldNAVal)
                            {
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    0L,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            // For example a volume of 10,000 and an update of 500 shares at a
                            // scaled 12.5 give 10,500 and add 6,250 to the weighted sum.
                            DataPointsCollection valus = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick)baseTick).TickValues.VolumeUpdate.Size,
                                TransformOperation.Add);
                            _securityCache.SetValue(
                                security,
                                field,
                                valus);
                            serverReply.SetValue(
                                security,
                                field,
                                valus);

                            // The last day volume is read back from the cache after the Add, so it
                            // equals the new total.
                            Field lvfield = FastLookField(EDFieldIds.DFE_LAST_DAY_VOLUME);
                            DataPointsCollection values1 = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                lvfield,
                                (long) GetSecurityCacheTopValue(security, field, typeof(long)),
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                lvfield,
                                values1);
                            serverReply.SetValue(
                                security,
                                lvfield,
                                values1);

                            field = FastLookField(EDFieldIds.DFE_DAY_VOLWEIGHT_PRICE);
                            // The weighted sum is seeded with 0.0 when it holds the double NA
                            // marker, before its Add.
                            if ((double) GetSecurityCacheTopValue(security, field, typeof(double)) == dFieldNAVal)
                            {
                                DataPointsCollection values = GetSecurityCacheValue(
                                    securityExtras._rtID,
                                    security,
                                    field,
                                    0D,
                                    TransformOperation.Replace);
                                _securityCache.SetValue(
                                    security,
                                    field,
                                    values);
                                serverReply.SetValue(
                                    security,
                                    field,
                                    values);
                            }
                            valus = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                   (((ClassicTick) baseTick).TickValues.VolumeUpdate.Price * scaleFactor) *
                                ((ClassicTick) baseTick).TickValues.VolumeUpdate.Size,
                                TransformOperation.Add);
                            _securityCache.SetValue(
                                security,
                                field,
                                valus);
                            serverReply.SetValue(
                                security,
                                field,
                                valus);
                            return serverReply;
                        }

                    // Market maker bid ticks store the maker indicator from the price slot as
                    // sent, the size as a double in two fields, and the tick's seconds as a
                    // double.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickBID_MKT_MAKER:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_MARKET_MAKER_INDIC);
                            DataPointsCollection values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.BidMktMaker.Price,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_BEST_BID_RELEVANT_MM_SIZE);
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)((ClassicTick) baseTick).TickValues.BidMktMaker.Size,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // Field 528 receives the same size as DFE_BEST_BID_RELEVANT_MM_SIZE.
                            field = FastLookField(528);
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)((ClassicTick) baseTick).TickValues.BidMktMaker.Size,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            // The tick's seconds are stored as a number, not turned into a time
                            // through AddToTickerTime as the quote time fields are.
                            field = FastLookField(EDFieldIds.DFE_BEST_BID_RELEVANT_MM_SEC);
                            values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)((ClassicTick) baseTick).Seconds,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }

                    // The ask market maker case mirrors the bid one, with field 529 receiving the
                    // size a second time.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickASK_MKT_MAKER:
                        {
                            Field field = FastLookField(EDFieldIds.DFE_MARKET_MAKER_INDIC2);
                            DataPointsCollection values =
                                GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                ((ClassicTick) baseTick).TickValues.AskMktMaker.Price,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_BEST_ASK_RELEVANT_MM_SIZE);
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)((ClassicTick) baseTick).TickValues.AskMktMaker.Size,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(529);
                            values = GetSecurityCacheValue(
                                securityExtras._rtID,
                                security,
                                field,
                                (double)((ClassicTick) baseTick).TickValues.AskMktMaker.Size,
                                TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);

                            field = FastLookField(EDFieldIds.DFE_BEST_ASK_RELEVANT_MM_SEC);
                            values =
                                GetSecurityCacheValue(
                                    securityExtras._rtID, 
                                    security,
                                    field,
                                    (double)((ClassicTick) baseTick).Seconds,
                                    TransformOperation.Replace);
                            _securityCache.SetValue(
                                security,
                                field,
                                values);
                            serverReply.SetValue(
                                security,
                                field,
                                values);
                            return serverReply;
                        }
                    // VWAP ticks need no field writes here; breaking returns the reply, which may
                    // hold values from the metadata mappings.
                    case Talrotro.PriroRa.DataServices.MetaData.TickType.bTickVWAP:
                        {
                            break;
                        }
					default:
                        // A tick type with no case produces a reply only when a metadata mapping
                        // matched this tick; otherwise the reply becomes null and the type is
                        // logged at Info level or higher. A caller-supplied reply is then not
                        // returned either, though its contents stay as they were.
                        if (!update969)
                        {
                            serverReply = null;
                            if (Logger.Level >= System.Diagnostics.TraceLevel.Info)
                            {
                                Logger.WriteLine(string.Format("RTTranformer unable to transform unknown ticktype: {0}", baseTick.TickType));
                            }
                        }
                        break;
                }
            }

            // Reached by the cases that break: the reply from the switch, or null from the default
            // case.
            return serverReply;
        }
        #endregion
        #endregion
    }
}
