/*
 * Keeps a per-security cache of field values and turns incoming values into cached data points.
 * FastLookField finds field descriptors, fronting the shared FieldTable with a Hashtable keyed
 * both by mnemonic and by reference id. GetSecurityCacheValue builds the next collection of points
 * for a security and field by applying a TransformOperation to what is already cached. Callers
 * then store that collection back with MarketReply.SetValue, as the initializers do when they seed
 * fixed groups of field ids with not-available sentinels, zero or an NA error. Per-security header
 * state lives in SecurityExtras entries that the header queries read, and GetSecurityCacheTopValue
 * falls back to a typed sentinel when no valid value is cached.
 */
using System;

using System.Collections;
using Talrotro.Api.DataTypes;
using Talrotro.Api.DataTypes.MetaData;
using Talrotro.PriroRa.Util;
using static Talrotro.PriroRa.DataServices.EnableFeaturesReply;

namespace Talrotro.Api.Replies.RulesEngine
{
    internal partial class RTTransformer: IDisposable
    {

        /// <summary>
        /// Source of field descriptors, consulted by FastLookField only when _mapFields has no
        /// entry for the key.
        /// </summary>
        FieldTable _fieldTable;
        /// <summary>
        /// Holds the current data points per security and field. ClearSecurityCacheAndExtras
        /// replaces the whole object, so code should read this field each time rather than keep an
        /// earlier reference.
        /// </summary>
        MarketReply _securityCache;
        /// <summary>
        /// Memo of Field lookups that holds both string mnemonic keys and boxed int reference-id
        /// keys in one table. The string "7" and the int 7 are different keys, so the two kinds
        /// never collide. Writes take a lock on the table; reads do not.
        /// </summary>
        Hashtable _mapFields;
        CCExtracter _ccExtracter;
        Mappings _relMappings;
        bool _isMetadataLoaded;

        /// <summary>
        /// Filled once by the constructor from GetAllHeaderFields.
        /// </summary>
        Field[] _allHeaderFields;
        /// <summary>
        /// Not-available sentinel for real-valued fields, equal to -2^30. GetSecurityCacheTopValue
        /// returns it when a real field has no valid value, and the initializers seed real fields
        /// with it.
        /// </summary>
        const double dFieldNAVal = -1073741824.0;
        /// <summary>
        /// The same sentinel as a long, used for integer fields; boxing it always gives a long,
        /// whatever the field's own width.
        /// </summary>
        const long lFieldNAVal = -1073741824;
        const long DEC_PLACES = 10;

        /// <summary>
        /// Built here with the fixed reference id 9000 and mnemonic SCALE instead of being taken
        /// from the field table, so it exists whether or not the table has such an entry.
        /// </summary>
        Field _scaleField = new Field(9000, "SCALE", "", false, false, false, false, true, false, false, false, false, false, false, false, 0, 0, "Scale", "Scale");

        /// <summary>
        /// SecurityExtras per Security. The header queries treat a missing entry as not complete,
        /// not waiting and no error.
        /// </summary>
        Hashtable _mapSecurityExtras;
        bool _cacheDeltaUpdates = false;

        /// <summary>
        /// Number of data points kept per security and field. GetSecurityCacheValue passes it when
        /// creating a collection and trims longer collections back toward it.
        /// </summary>
        int _cacheDepth = 1;
        int _tza = ReplyProcessor._InvalidTzaValue;
        object _TzaLock = new object();

        #region Implementation of RTTransformer

        /// <summary>
        /// Private and empty, so outside code must use the two-argument constructor, the only one
        /// that creates the caches. An instance made through this one has null _securityCache,
        /// _mapFields and _mapSecurityExtras; only the field initializers have run.
        /// </summary>
        RTTransformer()
        { }

        /// <summary>
        /// Creates empty caches, clears the metadata flag and the relationship mappings, and fills
        /// the header-field list. The field table and extracter are kept exactly as given, with no
        /// null check.
        /// </summary>
        public RTTransformer(FieldTable fieldTable, CCExtracter ccExtracter)
        {
            _fieldTable = fieldTable;
            _ccExtracter = ccExtracter;

            _securityCache = new MarketReply(1, 83, 1.0f);
            _mapFields = new Hashtable(83, 1.0f);
            _mapSecurityExtras = new Hashtable(17, 1.0f);
            _isMetadataLoaded = false;
            _relMappings = null;
            _allHeaderFields = GetAllHeaderFields();
            _cacheDeltaUpdates = false;

        }

        /// <summary>
        /// Only stores the flag; setting it changes no cached data.
        /// </summary>
        public bool CacheDeltaUpdates
        {
            get { return _cacheDeltaUpdates; }
            set { _cacheDeltaUpdates = value; }
        }

        /// <summary>
        /// A new depth takes effect only as GetSecurityCacheValue next touches each collection.
        /// Each call removes at most the entry at index _cacheDepth, so lowering the depth from 3
        /// to 1 shrinks a 3-point collection to 2 on the next call and to 1 on the one after.
        /// </summary>
        public int CacheDepth
        {
            get { return _cacheDepth; }
            set { _cacheDepth = value; }
        }

        /// <summary>
        /// Empties the header state and swaps in a fresh MarketReply. Objects handed out earlier by
        /// GetSecurityCache keep the old data, the field memo _mapFields is kept, and no lock on
        /// the cache is taken here.
        /// </summary>
        public void ClearSecurityCacheAndExtras()
        {
            _mapSecurityExtras.Clear();
            _securityCache = null;
            _securityCache = new MarketReply(1, 83, 1.0f);
        }

        /// <summary>
        /// Returns the object the transformer itself writes to, so changes made through it change
        /// the transformer's cache.
        /// </summary>
        public MarketReply GetSecurityCache()
        {
            return _securityCache;
        }

        /// <summary>
        /// Only the constructor sets this flag to false.
        /// </summary>
        public void MetadataLoaded()
        {
            _isMetadataLoaded = true;
        }

        public Mappings RelationshipMappings
        {
            get { return _relMappings; }
            set { _relMappings = value; }
        }

        /// <summary>
        /// The missing-entry check comes first, so a security with overrides but no extras entry is
        /// still reported incomplete.
        /// </summary>
        public bool IsHeaderComplete(Security security)
        {
            SecurityExtras ests = (SecurityExtras)_mapSecurityExtras[security];
            if (ests == null)
            {
                return false;
            }

            ///when security has overrides we do not get complete header information,
            ///so the header is treated as complete.
            if (security.HasOverrides)
            {
                return true;
            }

            return ests._headerComplete;
        }

        /// <summary>
        /// Reports false when no extras entry exists, the same as for an entry whose flag is clear.
        /// </summary>
        public bool IsWaitingForHeader(Security security)
        {
            SecurityExtras ests = (SecurityExtras)_mapSecurityExtras[security];
            if (ests == null)
            {
                return false;
            }

            bool res = ests._headerWaiting;
            return res;
        }

        /// <summary>
        /// Does nothing when the security has no extras entry, so the flag can be raised only after
        /// an entry exists; nothing shown here clears it.
        /// </summary>
        public void SetWaitingForHeaderFlag(Security security)
        {
            SecurityExtras ests = (SecurityExtras)_mapSecurityExtras[security];
            if (ests == null)
            {
                return;
            }

            ests._headerWaiting = true;
        }


        /// <summary>
        /// False for a security with no extras entry.
        /// </summary>
        public bool IsHeaderError(Security security)
        {
            SecurityExtras ests = (SecurityExtras)_mapSecurityExtras[security];
            if (ests == null)
            {
                return false;
            }

            return ests._headerError;
        }




        /// <summary>
        /// Scales up, adds 0.5, floors and scales back, so halves round toward positive infinity.
        /// For example, 2.3456 with 2 places gives floor(234.56 + 0.5) = 235, so 2.35; -2.345 gives
        /// floor(-234.5 + 0.5) = -234, so -2.34.
        /// </summary>
        double RoundDouble(double val, long numOfDecimalPlaces)
        {
            return System.Math.Floor(val * System.Math.Pow(10, numOfDecimalPlaces) + 0.5) / System.Math.Pow(10, numOfDecimalPlaces);
        }

        /// <summary>
        /// Reads the top point cached for a security and field. When that point is missing or is an
        /// error, the method returns a fallback chosen by field.DataType instead of throwing.
        /// </summary>
        object GetSecurityCacheTopValue(Security security, Field field)
        {
            DataPointsCollection dpc = _securityCache.GetValue(security, field);
            // The initializers store sentinels as ordinary values, so a field that has only been
            // seeded comes back through this branch with the sentinel unchanged.
            if (dpc != null && dpc.Count > 0 && !dpc[0].IsError)
            {
                return dpc[0].Value;
            }
            switch (field.DataType)
            {
                case FieldDataType.Char:
                    // A top point can reach this line only when it is an error, so its error name
                    // is returned; with no points at all, the display name of a fresh NAAvailable
                    // error is returned instead.
                    return (dpc != null && dpc.Count > 0) ? dpc[0].ReplyError.DisplayName : new ReplyError(AvailableErrorCode.NAAvailable).DisplayName;
                case FieldDataType.Int:
                    // Boxed long sentinel, returned also when an Int field's top point is an
                    // error, so the error itself is not passed on.
                    return lFieldNAVal;
                case FieldDataType.Real:
                    return dFieldNAVal;
                case FieldDataType.Date:
                case FieldDataType.Time:
                case FieldDataType.Datetime:
                case FieldDataType.Sequence:
                    return DateTime.MinValue;
            }
            // Any other data type gives null.
            return null;
        }

        /// <summary>
        /// Uses the same fallback scheme as the other overload, but picks the fallback by the type
        /// the caller asks for instead of by field.DataType.
        /// </summary>
        object GetSecurityCacheTopValue(Security security, Field field, Type type)
        {
            DataPointsCollection dpc = _securityCache.GetValue(security, field);
            if (dpc != null && dpc.Count > 0 && !dpc[0].IsError)
            {
                return dpc[0].Value;
            }

            // Type.FullName is namespace-qualified, so the System.* names are the ones that select
            // a branch.
            if(type.FullName == "System.String" || type.FullName == "string")
            {
                return (dpc != null && dpc.Count > 0) ? dpc[0].ReplyError.DisplayName : new ReplyError(AvailableErrorCode.NAAvailable).DisplayName;
            }
            if(type.FullName == "System.Int64" || type.FullName == "System.Int32" || type.FullName == "System.Int16" || type.FullName == "int" || type.FullName == "long")
            {
                // The result is a boxed long even when System.Int32 or System.Int16 is asked for,
                // so callers must convert it rather than unbox it to int.
                return lFieldNAVal;
            }
            if(type.FullName == "System.Double" || type.FullName == "System.Single" || type.FullName == "float" || type.FullName == "double")
            {
                // Likewise always a boxed double, System.Single included.
                return dFieldNAVal;
            }
            if(type.FullName == "System.DateTime")
            {
                return DateTime.MinValue;
            }
            
            // Types not listed above give null.
            return null;
        }


        /// <summary>
        /// Returns the collection that should be cached for a security and field after applying
        /// operation to objVal. rtID is stamped on the new point. The method does not store the
        /// collection; callers pass it to SetValue, as the initializers do.
        /// </summary>
        DataPointsCollection GetSecurityCacheValue(long rtID, Security security, Field field, object objVal, TransformOperation operation)
        {
            DataPointsCollection dpc = _securityCache.GetValue(security, field);
            // With nothing cached, operation is ignored and objVal becomes the first point as
            // given. For example, a YesNo call with true stores the bool true here, not "Y".
            if (null == dpc)
            {
                dpc = new DataPointsCollection(_cacheDepth);

                DataPoint dp = new DataPoint(null, objVal, rtID);
                dpc.Add(dp);
            }
            else
            {
                DataPoint dp = null;
                switch (operation)
                {
                    case TransformOperation.Collection:
                        // objVal must be a DataPointsCollection or the cast throws; the new point
                        // carries it as a nested collection and has a null value.
                        dp = new DataPoint(null, null, rtID, (DataPointsCollection)objVal);
                        break;
                    case TransformOperation.Replace:
                        dp = new DataPoint(null, objVal, rtID);
                        break;
                    // Adds the new value to the cached top value, and the type of the cached value
                    // picks the arithmetic; the new value is converted to that type. For example, a
                    // cached 100L plus a trade size of 5 stores 105L.
                    case TransformOperation.Add:
                        // Reads the current top point, so at least one cached point with a
                        // non-null value is expected. If that value is not an int, long, float or
                        // double, dp stays null and a null point is stored.
                        if (dpc[0].Value.GetType() == typeof(int))
                        {
                            dp = new DataPoint(null, (int)dpc[0].Value + Convert.ToInt32(objVal), rtID);
                        }
                        else if (dpc[0].Value.GetType() == typeof(long))
                        {
                            dp = new DataPoint(null, (long)dpc[0].Value + Convert.ToInt64(objVal), rtID);
                        }
                        else if (dpc[0].Value.GetType() == typeof(float))
                        {
                            dp = new DataPoint(null, (float)dpc[0].Value + Convert.ToSingle(objVal), rtID);
                        }
                        else if (dpc[0].Value.GetType() == typeof(double))
                        {
                            dp = new DataPoint(null, (double)dpc[0].Value + Convert.ToDouble(objVal), rtID);
                        }
                        break;
                    case TransformOperation.OriginalPaint:
                        dp = new DataPoint(null, objVal, rtID);
                        break;
                    // objVal must be a bool; the cache then holds the string "Y" or "N" rather
                    // than the bool.
                    case TransformOperation.YesNo:
                        if ((bool)objVal)
                        {
                            dp = new DataPoint(null, "Y", rtID);
                        }
                        else
                        {
                            dp = new DataPoint(null, "N", rtID);
                        }
                        break;
                }
                // An existing but empty collection gets the point appended; otherwise the top
                // point is overwritten, so no operation makes the collection grow.
                if (dpc.Count == 0)
                {
                    dpc.Add(dp);
                }
                else
                {
                    DataPoint ddp = dpc[0];
                    ddp = null;

                    dpc[0] = dp;
                }
                // Removes at most one entry, the one at index _cacheDepth.
                if (dpc.Count > _cacheDepth)
                {
                    dpc.RemoveAt(_cacheDepth);
                }
            }

            return dpc;
        }

        /// <summary>
        /// A miss is logged at Warning and returns null without being memoized, so every later
        /// lookup of an unknown mnemonic goes to the field table again.
        /// </summary>
        public Field FastLookField(string mnemonic)
        {
            Field field = (Field)_mapFields[mnemonic];
            if (null == field)
            {
                field = _fieldTable[mnemonic];
                if (null == field)
                {
                    Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning, "Field: " + mnemonic + " does not exist in Field Table:");
                }
                else
                {
                    lock (_mapFields)
                    {
                        _mapFields[mnemonic] = field;
                    }
                }
            }
            return field;
        }

        /// <summary>
        /// Never returns null. An id the table lacks, or whose lookup throws, gets a placeholder
        /// field named unknown_field_ followed by the id, such as unknown_field_4242 for 4242.
        /// </summary>
        public Field FastLookField(int refId)
        {
            Field field = (Field)_mapFields[refId];
            if (null == field)
            {
                try
                {
                    field = _fieldTable[refId];
                    if (null == field)
                    {
                        Logger.WriteLineIf(System.Diagnostics.TraceLevel.Info,
                            "Creating artificial field for referenceID: " + refId
                            );
                        field = new Field(refId, "unknown_field_" + refId, "",
                                                                false, true, false, false, false, false, false, false, false, false, false, false,
                                                                0, 0, "unknown_field_" + refId, "unknown_field_" + refId);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLineIf(System.Diagnostics.TraceLevel.Info,
                        "Creating artificial field for referenceID: " + refId
                        + " due to exception:" + ex.Message);
                    field = new Field(refId, "unknown_field_" + refId, "",
                                                            false, true, false, false, false, false, false, false, false, false, false, false,
                                                            0, 0, "unknown_field_" + refId, "unknown_field_" + refId);
                }
                // The placeholder is memoized too, so later calls keep returning it even if the
                // table gains the id. It is stored under the id only, not under its mnemonic.
                lock (_mapFields)
                {
                    _mapFields[refId] = field;
                }
            }
            return field;
        }

        /// <summary>
        /// Reinitializes each security in array order through InitializeAllValues with true; a null
        /// array throws before any security is touched.
        /// </summary>
        public void InvalidateSecurities(Security[] securities)
        {
            foreach (Security security in securities)
            {
                InitializeAllValues(security, true);
            }
        }


        /// <summary>
        /// Resets a fixed set of field ids to seed values in _securityCache. It takes no lock
        /// itself, so any locking is up to the caller.
        /// </summary>
        void InitializePrePostMarketValues(Security security)
        {
            #region Initial Price Level
            //Set RELEVANT INITIAL PRICE FIELD VALUES
            Field field = FastLookField(EDFieldIds.DFE_BID);
            // Each step pairs GetSecurityCacheValue, using rtID 0 and OriginalPaint, with
            // SetValue. OriginalPaint overwrites an existing top point, so repeated calls reset
            // the field rather than add history.
            DataPointsCollection dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(EDFieldIds.DFE_ASK);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(983);
            // A literal 0 seed is a boxed int, so a later Add on this field takes the int branch;
            // for example, 0 plus 5 stores int 5.
            dpc = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(984);
            dpc = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);
            #endregion

            #region PreMarket Level
            //RELEVANT PREMKT FIELD VALUES
            field = FastLookField(953);
            // Here the seed is a ReplyError object, passed as the point's value.
            dpc = GetSecurityCacheValue(0, security, field, new ReplyError(AvailableErrorCode.NAAvailable), TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(954);
            dpc = GetSecurityCacheValue(0, security, field, new ReplyError(AvailableErrorCode.NAAvailable), TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(955);
            // Integer seeds use the long sentinel, so a later Add works in long arithmetic; for
            // example, adding 5 gives -1073741819.
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(956);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);
            #endregion

            #region LAST LEVEL

            //RELEVANT LAST LEVEL FIELD VALUES
            field = FastLookField(119);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(120);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(123);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(124);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(116);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(117);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(11);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(12);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);
            #endregion

            #region Day Range

            // Seeds in this group mix the long sentinel with literal int zeros, so the arithmetic
            // type of a later Add differs per field.
            field = FastLookField(961);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(EDFieldIds.DFE_ASK_SIZE);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(EDFieldIds.DFE_BID_SIZE);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(1012);
            dpc = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(1013);
            dpc = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(1014);
            dpc = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(1015);
            dpc = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            #endregion EOM.

            #region 52 Week Range

            field = FastLookField(931);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(932);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(933);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(934);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(935);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(936);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(937);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(938);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(939);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(940);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(941);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(942);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(943);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(945);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(946);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(947);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(948);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(949);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(950);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            field = FastLookField(951);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            #endregion

            #region Total Volume

            field = FastLookField(7);
            dpc = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);
                        
            #endregion

            #region Ask Price
            field = FastLookField(213);
            dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
            _securityCache.SetValue(security, field, dpc);

            #endregion
        }

        /// <summary>
        /// Resets a second fixed group of field ids under a lock on the current cache object. Each
        /// reset collection is also written into serverReply when one is given, so the outgoing
        /// reply carries the same seeds as the cache.
        /// </summary>
        void InitializeTodayValues(Security security, MarketReply serverReply)
        {
            lock (_securityCache)
            {
                // A missing extras entry is replaced by a local SecurityExtras with _rtID 0 that
                // is not added to _mapSecurityExtras. The points below then get rtID 0, and no
                // header state is created.
                SecurityExtras ests = (SecurityExtras)_mapSecurityExtras[security];
                if (ests == null)
                {
                    ests = new SecurityExtras();
                    ests._rtID = 0;
                }
                Field field;
                DataPointsCollection dpc;
                // The first two fields always use rtID 0; the rest use the extras' _rtID.
                field = FastLookField(965);
                dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                // The same collection object is handed to serverReply as well as to the cache.
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }
                field = FastLookField(968);
                dpc = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(970);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(972);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(974);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(975);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                // In this group, integer fields get the long sentinel and real fields get the
                // double sentinel.
                field = FastLookField(976);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

            field = FastLookField(996);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(997);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(998);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(999);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(1000);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(1001);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(1002);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(1003);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(1004);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }


                field = FastLookField(1005);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }

                field = FastLookField(1006);
                dpc = GetSecurityCacheValue(ests._rtID, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, dpc);
                if (serverReply != null)
                {
                    serverReply.SetValue(security, field, dpc);
                }
  
            }
        }


        #endregion
    }
}
