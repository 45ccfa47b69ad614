/*
 * Converts incoming self-description ticks into replies and keeps a per-security value cache
 * current, and also holds field-id helpers used elsewhere in the transformer.
 * TransformAtomicDataForTickStream copies each tick field into a SmartTickReply and leaves the
 * cache alone. TransformData also writes every field into _securityCache under a lock on that
 * cache, tagging the values with a per-security counter kept in _mapSecurityExtras. Date and time
 * values are shifted by the instance's _tza offset when one is set. The remaining methods are
 * stateless checks and lookups: header-check exemption, the scrub-exclusion list, the header field
 * list and a price-string cleanup.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;


using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.DataServices.MetaData;

using Talrotro.Api.DataTypes;
using Talrotro.Api.Replies;
using Talrotro.Api.Replies.Server;
using Talrotro.Api.Requests;

using Talrotro.PriroRa.Util;

using Talrotro.Api.Diagnostics;

namespace Talrotro.Api.Replies.RulesEngine
{
    internal partial class RTTransformer : IDisposable
    {
        /// <summary>
        /// Returns true for market-depth ticks, and for smart ticks whose first info entry has a
        /// field id from 281 to 296 inclusive. For example, a first FieldId of 290 gives true and
        /// 297 gives false. A smart tick with an empty info array, and any other tick type, gives
        /// false.
        /// </summary>
        public bool HeaderCheckExemption(BaseTick baseTick)
        {
            // For MKT_DEPTH exempt
            if (baseTick.TickType == TickType.bTickMARKET_DEPTH)
            {
                return true;
            }

            if (baseTick.TickType == TickType.bTickSMART)
            {
                // The cast relies on a tick reporting bTickSMART being a SmartTick instance; any
                // other class would throw InvalidCastException here.
                SmartTick.SmartTickInfo[] infos = ((SmartTick)baseTick).TicksInfo;
                if (infos.Length != 0)
                {
                    // Only the first entry decides the result; later entries are never examined.
                    long fieldId = infos[0].FieldId;

                    if ((fieldId >= 281) &&
                        (fieldId <= 296))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches a fixed set of single ids plus the DEC_PLACES constant, the open range 929 to
        /// 951 (both bounds are exclusive), and every id above 954. For example, 952, 953 and 954
        /// return false, while 955 returns true.
        /// </summary>
        private bool IsSmartTickExcluded(long fieldId)
        {
            // smart tick excluded fields - common ticker information that we don't scrub
            if ((fieldId == 1) ||
                (fieldId == 2) ||
                (fieldId == 3) ||
                (fieldId == 7) ||
                (fieldId == 9) ||
                (fieldId == DEC_PLACES) ||
                (fieldId == 11) ||
                (fieldId == 12) ||
                (fieldId == 31) ||
                (fieldId == 32) ||
                (fieldId == 35) ||
                (fieldId == 39) ||
                (fieldId == 45) ||
                (fieldId == 48) ||
                (fieldId == 53) ||
                (fieldId == 94) ||
                (fieldId == 96) ||
                (fieldId == 97) ||
                (fieldId == 98) ||
                (fieldId == 99) ||
                (fieldId == 100) ||
                (fieldId == 101) ||
                (fieldId == 102) ||
                (fieldId == 103) ||
                (fieldId == 104) ||
                (fieldId == 105) ||
                (fieldId == 111) ||
                (fieldId == 112) ||
                (fieldId == 113) ||
                (fieldId == 114) ||
                (fieldId == 115) ||
                (fieldId == 116) ||
                (fieldId == 117) ||
                (fieldId == 118) ||
                (fieldId == 119) ||
                (fieldId == 120) ||
                (fieldId == 123) ||
                (fieldId == 124) ||
                (fieldId == 125) ||
                (fieldId > 928 && fieldId < 952) ||
                (fieldId > 954))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves a fixed list of field ids to Field objects through FastLookField. The array
        /// keeps the order and the repeats written below, so several fields appear twice.
        /// </summary>
        private Field[] GetAllHeaderFields()
        {
            ArrayList list = new ArrayList();
                
            // If any lookup throws, the exception is swallowed and only the fields added before
            // that call are returned, giving a shorter array rather than an error.
            try
            {
                list.Add(FastLookField(EDFieldIds.DFE_LAST_PRICE));
                list.Add(FastLookField(EDFieldIds.DFE_BID));
                list.Add(FastLookField(EDFieldIds.DFE_ASK));
                list.Add(FastLookField(7));
                list.Add(FastLookField(213));
                list.Add(FastLookField(944));
                list.Add(FastLookField(EDFieldIds.DFE_LAST_TRADE));
                list.Add(FastLookField(9));
                list.Add(FastLookField(10));
                list.Add(FastLookField(1007));
                list.Add(FastLookField(1008));
                list.Add(FastLookField(1020));
                list.Add(FastLookField(985));
                list.Add(FastLookField(986));
                list.Add(FastLookField(5295));
                list.Add(FastLookField(1023));
                list.Add(FastLookField(EDFieldIds.DFE_PRICE_CLOSE));
                list.Add(FastLookField(EDFieldIds.DFE_BID_SIZE));
                list.Add(FastLookField(EDFieldIds.DFE_ASK_SIZE));
                list.Add(FastLookField(996));
                list.Add(FastLookField(1003));
                list.Add(FastLookField(1004));
                list.Add(FastLookField(1000));
                list.Add(FastLookField(1001));
                list.Add(FastLookField(1002));
                list.Add(FastLookField(1005));
                list.Add(FastLookField(1006));
                list.Add(FastLookField(999));
                list.Add(FastLookField(997));
                list.Add(FastLookField(998));
                list.Add(FastLookField(94));
                list.Add(FastLookField(967));
                list.Add(FastLookField(969));
                list.Add(FastLookField(971));
                list.Add(FastLookField(973));
                list.Add(FastLookField(14628));
                list.Add(FastLookField(14629));
                list.Add(FastLookField(974));
                list.Add(FastLookField(EDFieldIds.DFE_MID_PRICE));
                list.Add(FastLookField(962));
                list.Add(FastLookField(39));
                list.Add(FastLookField(1016));
                list.Add(FastLookField(15934));
                list.Add(FastLookField(15933));
                list.Add(FastLookField(97));
                list.Add(FastLookField(98));
                list.Add(FastLookField(99));
                list.Add(FastLookField(100));
                list.Add(FastLookField(102));
                list.Add(FastLookField(101));
                list.Add(FastLookField(103));
                list.Add(FastLookField(104));
                list.Add(FastLookField(105));
                list.Add(FastLookField(96));
                list.Add(FastLookField(973));
                list.Add(FastLookField(974));
                list.Add(FastLookField(967));
                list.Add(FastLookField(968));
                list.Add(FastLookField(969));
                list.Add(FastLookField(970));
                list.Add(FastLookField(971));
                list.Add(FastLookField(972));
                list.Add(FastLookField(980));
                list.Add(FastLookField(962));
                list.Add(FastLookField(EDFieldIds.DFE_MID_PRICE));
                list.Add(FastLookField(975));
                list.Add(FastLookField(39));
                list.Add(FastLookField(94));
                list.Add(FastLookField(992));
                list.Add(FastLookField(993));
                list.Add(FastLookField(EDFieldIds.DFE_BID));
                list.Add(FastLookField(EDFieldIds.DFE_ASK));
                list.Add(FastLookField(990));
                list.Add(FastLookField(991));
            }
            catch (Exception)
            {
            }
           
            // Returns null instead of an empty array when nothing was added, for example when the
            // very first lookup throws, so callers must test for null.
            if (list.Count > 0)
            {
                return (Field [])list.ToArray(typeof(Field));
            }
            else
            {
                return null;
            }
        
        }

        /// <summary>
        /// Strips every " MM" and then every " M" anywhere in the string. The order matters: "12
        /// MM" becomes "12", whereas removing " M" first would leave "12M". A null price throws on
        /// the first Replace.
        /// </summary>
        private String RemoveRomanNumeralDecoration(String price)
        {
            String newPrice = price;

            newPrice = newPrice.Replace(" MM","");
            newPrice = newPrice.Replace(" M","");

            return newPrice;
        }

        /// <summary>
        /// Builds one SmartTickInfo per self-description field, in the tick's order. The tick's
        /// event id is cast to int and its time is passed through unchanged.
        /// </summary>
        public SmartTickReply TransformAtomicDataForTickStream(Security[] securities,
                                                        int monitorID, 
                                                        SelfDescriptionTick selfDescriptionTick)
        {
            SmartTickReply reply = new SmartTickReply(securities,
                                                     monitorID,
                                                     (int)selfDescriptionTick.EventId,
                                                     selfDescriptionTick.Time);

            SelfDescriptionField [] fields = selfDescriptionTick.SelfDescriptionFieldData;
            for (int i = 0; i < fields.Length; ++i)
            {
                
                // The value is reset to numeric zero for each field before the switch picks the
                // member to fill.
                SmartTickReply.TickValue tickValue = new SmartTickReply.TickValue(); tickValue.int32Value=0;
                SmartTickReply.DataTYPE tyyp = SmartTickReply.DataTYPE.bTypeNUMERIC;
                switch (fields[i].DataType)
                {
                    case SmartTick.DataTYPE.bTypeNUMERIC:
                        tickValue.int32Value = fields[i].Value.int32Value;
                        tyyp = SmartTickReply.DataTYPE.bTypeNUMERIC;
                        break;
                    case SmartTick.DataTYPE.bTypePRICE:
                        tickValue.doubleValue = fields[i].Value.doubleValue;
                        tyyp = SmartTickReply.DataTYPE.bTypePRICE;
                        break;
                    // Every type other than numeric or price, including the date and time types,
                    // is carried as a string taken from stringValue, with no TZA adjustment.
                    default:
                        tyyp = SmartTickReply.DataTYPE.bTypeSTRING;
                        tickValue.stringValue = fields[i].Value.stringValue;
                        break;
                }
                // FieldIdentifier is narrowed to ushort, so ids above 65535 wrap; for example,
                // 65536 becomes 0.
                SmartTickReply.SmartTickInfo info = new SmartTickReply.SmartTickInfo (tyyp,tickValue,(ushort)(fields[i].FieldIdentifier));
                reply._ticksInfo.Add(info);
                
            }
            return reply;
        }
        /// <summary>
        /// Writes each field of the tick into both the shared security cache and a new TickReply,
        /// then returns the reply. Every field of one tick is tagged with the same freshly
        /// incremented _rtID for the security.
        /// </summary>
        public MarketReply TransformData(Security security, SelfDescriptionTick selfDescriptionTick)
        {
            TickReply reply = new TickReply(127);
            // Whether the reply records which securities and fields it updated follows the
            // transformer's _cacheDeltaUpdates setting.
            reply.RecordUpdatedSecuritiesAndFields = _cacheDeltaUpdates;
            


            SecurityExtras securityExtra;

            // Holding this lock keeps the lookup and insertion in _mapSecurityExtras, the counter
            // bump and all cache writes for one tick together, so two ticks for the same security
            // cannot each create their own SecurityExtras.
            lock (_securityCache)
            {
                // lets build a tick reply containing the data to update the security cahce.
                securityExtra = (SecurityExtras)_mapSecurityExtras[security];
                // The first tick seen for a security creates its extras record and marks its
                // header as complete straight away.
                if (securityExtra == null)
                {
                    securityExtra = new SecurityExtras();
                    _mapSecurityExtras[security] = securityExtra;
                    securityExtra._headerComplete = true;
                }

                // The counter is bumped once per tick before any field is written. For example, if
                // _rtID was 4, every field of this tick is stored with 5.
                System.Threading.Interlocked.Increment(ref securityExtra._rtID);

                SelfDescriptionField[] fields = selfDescriptionTick.SelfDescriptionFieldData;

                for (int i = 0; i < fields.Length; ++i)
                {
                    // The resolved Field is the key for both the cache write and the reply entry
                    // below.
                    Field field = FastLookField(fields[i].FieldIdentifier);

                //
                // #Transformation
                // Update all date/time supplemental data with TZA adjustment if one is found
                // Note that this code has a fall-back mechanism to allow for incorrect TZA's to make it into the
                // system (try...catch()).
                //
                    DataPointsCollection dpc;
                    // The adjustment applies only when _tza is non-zero and not the invalid
                    // marker, and the field is a date, time or datetime. Otherwise date values
                    // fall to the else branch, where the default case stores their stringValue.
                    if(_tza != 0 &&
                       _tza != ReplyProcessor._InvalidTzaValue &&
                       (fields[i].DataType == SmartTick.DataTYPE.bTypeDATE ||
                        fields[i].DataType == SmartTick.DataTYPE.bTypeTIME ||
                        fields[i].DataType == SmartTick.DataTYPE.bTypeDATETIME))
                    {
                        try
                        {
                            // Any exception from AddToTickerTime, or from casting its result to
                            // DateTime, is caught below.
                            DateTime dt = (DateTime)AddToTickerTime(fields[i].Value.dtValue);
                            dpc = GetSecurityCacheValue(securityExtra._rtID, security, field, dt,
                                                         TransformOperation.Replace);
                        }
                        catch(Exception ex)
                        {
                            // On failure the field still gets a cache entry: it holds a ReplyError
                            // with NAInvDateTimeSupplAdj and replaces the prior value.
                            dpc = GetSecurityCacheValue(securityExtra._rtID, security, field, 
                                                        new ReplyError(AvailableErrorCode.NAInvDateTimeSupplAdj),
                                                        TransformOperation.Replace);
                            // Logging goes through SpewFilter under the "TimeAdjError" key, so
                            // repeated failures do not write three lines each time.
                            if(SpewFilter.MustLogItem("TimeAdjError", 10000))
                            {
                                Logger.WriteLine("Error in Date/Time calculation. TZA = <" + _tza +">    Tick Time = <" + fields[i].Value.dtValue.ToString() + ">");
                                Logger.WriteLine("Date/Time error is in SelfDescription field <" + fields[i].FieldIdentifier + ">");
                                Logger.WriteLine(ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // The value is boxed as int, double or string according to the field's
                        // data type, mirroring the switch in TransformAtomicDataForTickStream.
                        object newValue=null;

                        switch (fields[i].DataType)
                        {
                            case SmartTick.DataTYPE.bTypeNUMERIC:
                                newValue = fields[i].Value.int32Value;
                                break;
                            case SmartTick.DataTYPE.bTypePRICE:
                                newValue = fields[i].Value.doubleValue;
                                break;
                            default:
                                newValue = fields[i].Value.stringValue;
                                break;
                        }

                        dpc = GetSecurityCacheValue(securityExtra._rtID, security, field, newValue, TransformOperation.Replace);
                    }

                    // The cache is written before the reply, and both receive the same
                    // DataPointsCollection instance.
                    _securityCache.SetValue(security, field, dpc);

                    reply.SetValue(security, field, dpc);
                }
                // Returning inside the lock block releases the lock on exit, so the reply is built
                // entirely while the cache is held.
                return reply;
                
            }
        }
    }
}
