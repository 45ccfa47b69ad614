/*
 * Keeps a per-security cache of field values in step with messages from the data link, and builds
 * replies from those messages or from the cache. InitializeAllValues creates a security's extras
 * record and writes not-available defaults. It then calls InitializeValues, which resets the core
 * real-time fields; UpdateNewDayFields carries a few values across a day boundary before making
 * that same reset. The TransformData overloads build replies: one fills every requested point with
 * an error, one reads straight from the cache, and one turns a static reply message into typed
 * values written to the reply and the cache. A security is cached only once it has an entry in
 * _mapSecurityExtras.
 */
namespace Talrotro.Api.Replies.RulesEngine
{
    using System;
    using System.Text;
    using System.Collections.Specialized;
    using System.Globalization;

    using Talrotro.Api.Diagnostics;
    using Talrotro.Api.Replies.Server;
    using Talrotro.Api.DataTypes;
    using Talrotro.Api.Requests.Server;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.DataServices;

    /// <summary>
    /// Class which enapsulates the translation between messages from datalink and a cache of the
    /// current state of the data
    /// </summary>
    internal partial class RTTransformer : IDisposable
    {
        #region InitializeValues
        /// <summary>
        /// Resets the cached values of the core real-time fields of the security to not-available values.
        /// </summary>
        /// <param name="security"></param>
        private void InitializeValues(Security security)
        {
            // The whole reset runs under the cache lock, so the TransformData overloads, which
            // take the same lock, see the core fields either before or after the full reset. A
            // monitor lock is re-entrant, so this can also be called while the lock is already
            // held.
            lock (_securityCache)
            {
                // Each step looks up the field by id and builds a new data-point collection from
                // the given default, with rtID 0 and the OriginalPaint operation. It then stores
                // that collection as the field's cached value, replacing whatever was there
                // before. Most fields take dFieldNAVal; the exceptions are noted where they occur.
                Field field = FastLookField(EDFieldIds.DFE_LAST_PRICE);
                DataPointsCollection data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(9);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(10);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(EDFieldIds.DFE_MID_PRICE);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(39);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(EDFieldIds.DFE_LAST_TRADE);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                // Field 66 takes lFieldNAVal instead of dFieldNAVal. The same default is used for
                // 202, 929, 963, 985, 986, 1016, the last-trade size, 1020 and 1023.
                field = FastLookField(66);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(94);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(108);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(111);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(112);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(113);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(114);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(115);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(125);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(202);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(361);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(929);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(930);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(944);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                // Field 952 is the only field here seeded with a ReplyError (NAAvailable) rather
                // than a sentinel number, so its cached value reads as an error until data
                // arrives.
                field = FastLookField(952);
                data = GetSecurityCacheValue(0, security, field, new ReplyError(AvailableErrorCode.NAAvailable), TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(960);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(962);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(963);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(964);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(967);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(969);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(971);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                // Field 973 is read by UpdateNewDayFields and copied into field 980 before that
                // method calls this one. That copy has to come first, because this line overwrites
                // 973 with dFieldNAVal.
                field = FastLookField(973);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(977);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                // Fields 978 and 979, and later 988, 989, 1010 and 1011, start at 0 rather than a
                // not-available value, so after a reset they hold zero.
                field = FastLookField(978);
                data = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(979);
                data = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(985);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(986);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(987);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(988);
                data = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(989);
                data = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(990);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(991);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(992);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(993);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(1007);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(1008);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);
    
                field = FastLookField(1009);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(1010);
                data = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(1011);
                data = GetSecurityCacheValue(0, security, field, 0, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(1016);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(EDFieldIds.DFE_LAST_TRADE_SIZE);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(1020);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(1023);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                // The consecutive ids 281 through 296 all get dFieldNAVal. Adding a field to this
                // reset means adding another lookup-build-store triple inside the lock.
                field = FastLookField(281);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(282);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(283);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(284);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(285);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(286);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(287);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(288);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(289);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(290);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(291);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(292);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(293);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(294);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(295);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(296);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

            }
        }

        /// <summary>
        /// Initializes state values for the security.
        /// </summary>
        /// <param name="security"></param>
        public void InitializeAllValues(Security security)
        {
            // Passing false means a security that already has extras keeps its cached values. Only
            // its subscription-error flag is cleared.
            InitializeAllValues(security, false);
        }

        /// <summary>
        /// Initializes all cached security data to not-available values.
        /// </summary>
        /// <param name="security">Security</param>
        /// <param name="force">Reinitialize even when the security is already known</param>
        public void InitializeAllValues(Security security, bool force)
        {
            lock (_securityCache)
            {
                // The extras record marks a security as known: TransformData caches only for
                // securities with an entry here, and UpdateNewDayFields does nothing without one.
                // The code treats a null lookup as an unknown security, creating and storing a new
                // record.
                SecurityExtras extras = (SecurityExtras) _mapSecurityExtras[security];
                if (extras == null)
                {
                    extras = new SecurityExtras();
                    _mapSecurityExtras[security] = extras;
                }
                else
                {
                    // dont clear when subscribing agian
                    extras._subscriptionError = false;

                    // Without force, an already known security returns here, still inside the
                    // lock. None of the resets below run, and neither do the three Initialize
                    // calls after the lock.
                    if (!force)
                        return;
                }

                // From here on the security is either new or being forced. Each flag in its extras
                // returns to false, _rtID goes to 0, and both stored prices go to dFieldNAVal.
                extras._yestDiffLast            = false;
                extras._isLondonSecurity        = false;
                extras._isNewDayPending         = false;
                // _lastTrnarndTime starts at zero; UpdateNewDayFields later sets it from
                // DateTime.Now.Ticks.
                extras._lastTrnarndTime         = new TimeSpan(0);
                extras._headerComplete          = false;
                extras._headerWaiting           = false;
                extras._headerError             = false;
                extras._rtID                    = 0;
                extras._subscriptionError       = false;
                extras._pdfePrice               = dFieldNAVal;
                extras._pdfeAdjustedPrice       = dFieldNAVal;

                // clear field map
                HybridDictionary mapFields = (HybridDictionary) _securityCache.SecuritiesFieldsMap[security];
                // A security may have no entry in SecuritiesFieldsMap, and then there is nothing
                // to clear. The map is also locked on its own while it is cleared.
                if (mapFields != null)
                {
                    lock (mapFields)
                    {
                        mapFields.Clear();
                    }
                }

                Field field;
                DataPointsCollection data;

                // None of the numbered fields set below appear in InitializeValues' list, so the
                // reset inside UpdateNewDayFields leaves them alone. Apart from writes of real
                // data, they are reset only here.
                field = FastLookField(EDFieldIds.DFE_PRICE_CLOSE);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                // Fields 212 and 227 default to DateTime.MinValue rather than a numeric
                // not-available value.
                field = FastLookField(212);
                data = GetSecurityCacheValue(0, security, field, DateTime.MinValue, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(227);
                data = GetSecurityCacheValue(0, security, field, DateTime.MinValue, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                // Field 173 is also the field whose parsed decimal value, in a static reply,
                // updates extras._pdfeAdjustedPrice.
                field = FastLookField(173);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                // Field 980 is where UpdateNewDayFields stores the previous field-973 value at a
                // day change. It stays dFieldNAVal until the first such change.
                field = FastLookField(980);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                // _scaleField is not looked up by id, and it starts at 1 rather than
                // not-available. The explicit cast makes the default a double, not an int.
                data = GetSecurityCacheValue(0, security, _scaleField, (double) 1, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, _scaleField, data);

                field = FastLookField(959);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(48);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(118);
                data = GetSecurityCacheValue(0, security, field, dFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(957);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

                field = FastLookField(958);
                data = GetSecurityCacheValue(0, security, field, lFieldNAVal, TransformOperation.OriginalPaint);
                _securityCache.SetValue(security, field, data);

            }
            // These calls run after the cache lock is released; InitializeValues takes the lock
            // again itself. The early return above means they run only for new securities or
            // forced resets.
            InitializeValues(security);
            InitializePrePostMarketValues(security);
            InitializeTodayValues(security, null);
        }
        #endregion

        /// <summary>
        /// Updates cached data on a DRF point
        /// </summary>
        /// <param name="security"></param>
        /// <param name="serverReply"></param>
        public void UpdateNewDayFields(Security security, MarketReply serverReply, bool useAdjustedPrice)
        {
            // A security that never went through InitializeAllValues has no extras, so nothing is
            // carried over or reset for it.
            SecurityExtras extras = (SecurityExtras) _mapSecurityExtras[security];
            if (extras == null)
                return;

            // Both values are read before InitializeValues below resets the last price and field
            // 973; read afterwards, they would only give dFieldNAVal. The cast to double requires
            // the cache to return a boxed double for these fields.
            double pxLastYest = (double) GetSecurityCacheTopValue(security, FastLookField(EDFieldIds.DFE_LAST_PRICE), typeof(double));
            // The last price becomes _pdfePrice only when it is available and the adjusted price
            // is not in use. Otherwise _pdfePrice keeps its earlier value, which
            // InitializeAllValues set to dFieldNAVal.
            if (pxLastYest != dFieldNAVal && !useAdjustedPrice)
            {
                // cache it for the last record and force price 
                extras._pdfePrice = pxLastYest;
            }

            // For example, if field 973 holds 1.25, a collection holding 1.25 is built with
            // extras._rtID and the Replace operation. It goes into field 980 in both serverReply
            // and the cache, while 973 itself is reset below. serverReply is used only in this
            // branch.
            double yestDiffLast = (double)GetSecurityCacheTopValue(security, FastLookField(973), typeof(double));
			if(yestDiffLast != dFieldNAVal) 
			{
				Field field = FastLookField(980);
				DataPointsCollection data = GetSecurityCacheValue(extras._rtID, security, field, yestDiffLast, TransformOperation.Replace);

				serverReply.SetValue(security, field, data);
				_securityCache.SetValue(security, field, data);
			}

            // The reset that follows covers only InitializeValues' fields. Field 980, just
            // written, and the other fields set only by InitializeAllValues keep their values.
            extras._isNewDayPending = false;
            InitializeValues(security);

            // This stores the current local DateTime's tick count as a TimeSpan, so the value
            // measures time since the start of DateTime's range, not the time of day.
            extras._lastTrnarndTime = new TimeSpan(DateTime.Now.Ticks);
        }

        /// <summary>
        /// Builds a TickReply that carries only errors, with reply id 0. With a null security,
        /// every requested security and field pair gets a ReplyError for errorCode; otherwise only
        /// the given security gets one per requested field. Each point is stamped with
        /// DateTime.Now, and nothing is written to the cache.
        /// </summary>
        public TickReply TransformData(uint correlationID, ServerRequest serverRequest, Security security, AvailableErrorCode errorCode)
        {
            TickReply reply = new TickReply(0);

            lock (_securityCache)
            {
                if (security == null)
                {
                    foreach (Security requestSecurity in serverRequest.Request.Securities)
                    {
                        foreach (Field field in serverRequest.Request.Fields)
                        {
                            DataPointsCollection data = new DataPointsCollection();
                            // Each pair gets its own new collection holding a single error point
                            // with a null value.
                            data.Add(new DataPoint(new ReplyError(errorCode), null, DateTime.Now));
                            reply.SetValue(requestSecurity, field, data);
                        }
                    }
                }
                else
                {
                    foreach (Field field in serverRequest.Request.Fields)
                    {
                        DataPointsCollection data = new DataPointsCollection();
                        data.Add(new DataPoint(new ReplyError(errorCode), null, DateTime.Now));
                        reply.SetValue(security, field, data);
                    }
                }

                return reply;
            }
        }

        /// <summary>
        /// Answers a static request entirely from the cache, with no server message involved. For
        /// each requested security and field it takes the top cached value and wraps it in one data
        /// point. When nothing is cached, the point is an NAAvailable error instead.
        /// </summary>
        public StaticReply TransformData(uint correlationID, ServerRequest serverRequest)
        {
            StaticReply reply = new StaticReply(correlationID);
            lock (_securityCache)
            {
                foreach (Security security in serverRequest.Request.Securities)
                {
                    foreach (Field field in serverRequest.Request.Fields)
                    {
                        object cachedObject = GetSecurityCacheTopValue(security, field);
                        DataPointsCollection data = new DataPointsCollection();
                        if (cachedObject != null)
                        {
                            // Cached values are added with -1 as the last argument, the same form
                            // the message-based overload uses for parsed values. The error point
                            // below is stamped with DateTime.Now.
                            data.Add(new DataPoint(null, cachedObject, -1));
                        }
                        else
                        {
                            data.Add(new DataPoint(new ReplyError(AvailableErrorCode.NAAvailable), null, DateTime.Now));
                        }
                        reply.SetValue(security, field, data);
                    }
                }
            }
            return reply;
        }
        /// <summary>
        /// Converts one static reply message into a StaticReply carrying the message's correlation
        /// id. A non-zero PacketMisc fills every requested point with that error. Otherwise each
        /// value is sorted into one of four cases: an error, a language-specific string, a number
        /// or date string, or a value kept as received. Each result is written to the reply and,
        /// when allowed, to the cache.
        /// </summary>
        public StaticReply TransformData(StaticReplyMessage staticReply, ServerRequest serverRequest)
        {
            StaticReply reply = new StaticReply(staticReply.CorrelationID);
            lock (_securityCache)
            {
                // if we have a misc indication from datalink that there are errors, there will be no data.
                // to populate the grid with error codes, we need to shoot misc into each field/security point
                if (staticReply.PacketMisc != 0)
                {
                    // These error points go only into the reply; the cache keeps its previous
                    // values.
                    foreach (Security security in serverRequest.Request.Securities)
                    {
                        foreach (Field field in serverRequest.Request.Fields)
                        {
                            DataPointsCollection data = new DataPointsCollection();
                            data.Add(new DataPoint(new ReplyError(staticReply.PacketMisc), null, DateTime.Now));
                            reply.SetValue(security, field, data);
                        }
                    }
                    return reply;
                }

                // Values are paired by position: the entry at [iSec, iField] is taken to belong to
                // the request's security iSec and field iField. The message's order must therefore
                // match the request's, and its counts must not exceed the request's lists.
                for (int iSec = 0; iSec < staticReply.SecuritiesCount; iSec++)
                {
                    for (int iField = 0; iField < staticReply.FieldsCount; iField++)
                    {
                        // A point is cached only if the field is real-time or
                        // MarketDataAdapter.DisableStaticCache is off. The security must also have
                        // extras, which is checked at each write.
                        bool cacheable = true;
                        DataPointsCollection data = new DataPointsCollection();
                        Security security = serverRequest.Request.Securities[iSec];
                        Field field = serverRequest.Request.Fields[iField];
                        if (!field.IsRealTime)
                        {
                            if (MarketDataAdapter.DisableStaticCache)
                            {
                                cacheable = false;
                            }
                        }
                        // The branches are tested in order. An empty string, a calculation-error
                        // string or a "SECURITY UNKNOWN:" message therefore wins over the language
                        // and type handling below, even for the language fields.
                        object fieldValue = staticReply.FieldValues[iSec, iField];

                        // N/A due to page settings is not returned as an error but simply as an empty string
                        if (fieldValue is string && ((string)fieldValue).Equals(""))
                        {
                            fieldValue = new ReplyError(AvailableErrorCode.NAAp);
                            data.Add(new DataPoint((ReplyError)fieldValue, null, -1));
                        }
                        else if (fieldValue != null && fieldValue.GetType() == typeof(string) && ReplyError.IsCalcrtError(fieldValue.ToString(), field.DataType))
                        {
                            // The received string is kept next to the error built from it, so the
                            // point carries both.
                            ReplyError error = new ReplyError((string)fieldValue, field.DataType);
                            data.Add(new DataPoint(error, fieldValue.ToString(), -1));
                        }
                        else if (fieldValue != null && fieldValue.GetType() == typeof(string) && ((string)fieldValue).IndexOf("SECURITY UNKNOWN:") != -1)
                        {
                            // A string containing "SECURITY UNKNOWN:" anywhere becomes an NASec
                            // error, and its text is dropped.
                            fieldValue = new ReplyError(AvailableErrorCode.NASec);
                            data.Add(new DataPoint((ReplyError)fieldValue, null, -1));
                        }

                        // Bulk Data Japanese fields

                        else if (field.Mnemonic == "NAME_KANJI" || field.Mnemonic == "JPN_ISSUER_CATEGORY_KANJI" || field.Mnemonic == "JAPANESE_PRIMARY_EXCH" || field.Mnemonic == "CIE_DES_BULK_JAPANESE")
                        {
                            // For these fields the string is turned back into bytes with
                            // Encoding.GetEncoding(0), and those bytes are decoded again under
                            // code page 932. The Chinese and Korean branches below do the same
                            // with 950, 936 and 949. A value that is not a string becomes an empty
                            // string rather than an error.
                            string newValue = "";
                            string tmp = fieldValue as string;
                            if (tmp != null)
                            {
                                byte[] unicodeBytes = Encoding.GetEncoding(0).GetBytes(tmp);
                                newValue = Encoding.GetEncoding(932).GetString(unicodeBytes, 0, unicodeBytes.Length);
                            }
                            data.Add(new DataPoint(null, newValue, -1));
                        }
                        else if (field.Mnemonic == "CIE_DES_BULK_CHINESE_TRADITIONAL" || field.Mnemonic == "NAME_CHINESE_TRADITIONAL")
                        {
                            string newValue = "";
                            string tmp = fieldValue as string;
                            if (tmp != null)
                            {
                                byte[] unicodeBytes = Encoding.GetEncoding(0).GetBytes(tmp);
                                newValue = Encoding.GetEncoding(950).GetString(unicodeBytes, 0, unicodeBytes.Length);
                            }
                            data.Add(new DataPoint(null, newValue, -1));
                        }
                        else if (field.Mnemonic == "CIE_DES_BULK_CHINESE_SIMPLIFIED" || field.Mnemonic == "NAME_CHINESE_SIMPLIFIED")
                        {
                            string newValue = "";
                            string tmp = fieldValue as string;
                            if (tmp != null)
                            {
                                byte[] unicodeBytes = Encoding.GetEncoding(0).GetBytes(tmp);
                                newValue = Encoding.GetEncoding(936).GetString(unicodeBytes, 0, unicodeBytes.Length);
                            }
                            data.Add(new DataPoint(null, newValue, -1));
                        }
                        else if (field.Mnemonic == "CIE_DES_BULK_KOREAN" || field.Mnemonic == "NAME_KOREAN")
                        {
                            // Same byte round trip as above; an empty result still goes out as a
                            // value, not as an error.
                            string newValue = "";
                            string tmp = fieldValue as string;
                            if (tmp != null)
                            {
                                byte[] unicodeBytes = Encoding.GetEncoding(0).GetBytes(tmp);
                                newValue = Encoding.GetEncoding(949).GetString(unicodeBytes, 0, unicodeBytes.Length);
                            }
                            data.Add(new DataPoint(null, newValue, -1));
                        }
                        else
                        {
                            // Date and Number values go through a hand-written parser. Each exit
                            // from it writes the reply and the cache itself and moves to the next
                            // field, so only the default case reaches the shared write after the
                            // switch.
                            switch (field.DataType)
                            {
                                case FieldTypes.Date:
                                case FieldTypes.Number:
                                {
                                    // handle conversion to ints higher up as casting may fail
                                    string strValue = RemoveRomanNumeralDecoration((string)fieldValue);

                                    // iPos walks the string. denominator stays 1 unless a '-'
                                    // introduces 32nds, iPositive carries the sign, and prefix
                                    // gathers the value.
                                    int iPos = 0;
                                    int iDotPos = 0;
                                    double denominator = 1;
                                    int iPositive = 1;

                                    double numerator = 0;
                                    double prefix = 0;

                                    double fValue = 0;
                                    // A fixed en-US culture makes '.' the decimal separator and
                                    // ',' the group separator whatever the machine's settings are.
                                    CultureInfo culture = new CultureInfo("en-US", false);
                                    NumberFormatInfo provider = culture.NumberFormat;

                                    // Leading spaces and plus signs are skipped. An empty string,
                                    // or one made only of those characters, ends as an NANA error.
                                    while (iPos < strValue.Length && (strValue[iPos] == ' ' || strValue[iPos] == '+'))
                                        iPos++;

                                    if (iPos == strValue.Length)
                                    {
                                        // This reply-then-cache write is repeated at each exit of
                                        // the parser, each followed by continue.
                                        data.Add(new DataPoint(new ReplyError(AvailableErrorCode.NANA), null, -1));
                                        reply.SetValue(security, field, data);
                                        if (_mapSecurityExtras[security] != null & cacheable)
                                            _securityCache.SetValue(security, field, data);
                                        continue;
                                    }

                                    //
                                    //(1) There is a '.' in the string, we need to double it.
                                    iDotPos = iPos;
                                    while (iDotPos < strValue.Length - 1 && strValue[iDotPos] != '.')
                                        iDotPos++;
                                    if (strValue[iDotPos] == '.')
                                    {
                                        try
                                        {
                                            // For example, "  12.5" gives 12.5 and "1,234.5" gives
                                            // 1234.5. Text such as "1.2.3" or "12.5x" makes the
                                            // conversion throw, and the catch below turns that
                                            // into NANA.
                                            fValue = Convert.ToDouble(strValue.Substring(iPos), provider);
                                        }
                                        catch
                                        {
                                            data.Add(new DataPoint(new ReplyError(AvailableErrorCode.NANA), null, -1));
                                            reply.SetValue(security, field, data);
                                            if (_mapSecurityExtras[security] != null & cacheable)
                                                _securityCache.SetValue(security, field, data);
                                            continue;
                                        }
                                        data.Add(new DataPoint(null, fValue, -1));
                                        reply.SetValue(security, field, data);
                                        if (_mapSecurityExtras[security] != null & cacheable)
                                        {
                                            _securityCache.SetValue(security, field, data);

                                            // The freshly cached top value of field 173 is copied
                                            // into extras._pdfeAdjustedPrice. This happens only on
                                            // this decimal-point path, so a field-173 value
                                            // without a '.' leaves it unchanged.
                                            SecurityExtras extras = (SecurityExtras)_mapSecurityExtras[security];
                                            if (extras != null && field.FieldReference == 173)
                                                extras._pdfeAdjustedPrice = (double)GetSecurityCacheTopValue(security, field);
                                        }

                                        continue;
                                    }

                                    // Without a decimal point, the value is read by hand in this
                                    // order: an optional minus, the whole digits, an optional '-'
                                    // followed by a count of 32nds, then an optional '+'.
                                    if (strValue[iPos] == '-')
                                    {
                                        iPositive = -1;
                                        iPos++;
                                    }

                                    numerator = 0;
                                    for (; iPos < strValue.Length && (strValue[iPos] >= '0' && strValue[iPos] <= '9'); iPos++)
                                    {
                                        numerator = 10 * numerator + strValue[iPos] - '0';
                                    }

                                    prefix = numerator;
                                    // For example, "-42" ends here as -42, and "42 extra" stops at
                                    // the space and gives 42.
                                    if (iPos == strValue.Length || strValue[iPos] == ' ')
                                    {
                                        fValue = iPositive * prefix;

                                        data.Add(new DataPoint(null, fValue, -1));
                                        reply.SetValue(security, field, data);
                                        if (_mapSecurityExtras[security] != null & cacheable)
                                            _securityCache.SetValue(security, field, data);
                                        continue;
                                    }

                                    // A '-' after the whole digits makes the next digits 32nds:
                                    // "99-16" gives 99 + 16/32 = 99.5. "-99-16" gives -99.5,
                                    // because the sign set earlier applies to the total.
                                    if (strValue[iPos] == '-')
                                    {
                                        denominator = 32;
                                        iPos++;
                                    }

                                    numerator = 0;
                                    for (; iPos < strValue.Length && (strValue[iPos] >= '0' && strValue[iPos] <= '9'); iPos++)
                                    {
                                        numerator = 10 * numerator + strValue[iPos] - '0';
                                    }
                                    prefix += numerator / denominator;
                                    if (iPos == strValue.Length || strValue[iPos] == ' ')
                                    {
                                        fValue = iPositive * prefix;
                                        data.Add(new DataPoint(null, fValue, -1));
                                        reply.SetValue(security, field, data);
                                        if (_mapSecurityExtras[security] != null & cacheable)
                                            _securityCache.SetValue(security, field, data);
                                        continue;
                                    }

                                    // Any other character ends parsing, and the whole string,
                                    // trimmed, is returned as text. A date such as "12/31" stops
                                    // at '/' and comes back as the string "12/31", and "5x" comes
                                    // back as "5x". A lone tab trims to empty and becomes NANA.
                                    if (strValue[iPos] != '+' && strValue[iPos] != '-')
                                    {
                                        string strTrimedValue = strValue.Trim();
                                        if (strTrimedValue.Length > 0)
                                        {
                                            data.Add(new DataPoint(null, strTrimedValue, -1));
                                        }
                                        else
                                        {
                                            data.Add(new DataPoint(new ReplyError(AvailableErrorCode.NANA), null, -1));
                                        }

                                        reply.SetValue(security, field, data);
                                        if (_mapSecurityExtras[security] != null & cacheable)
                                            _securityCache.SetValue(security, field, data);
                                        continue;
                                    }

                                    // A '+' adds 32/(denominator*64), and characters after it are
                                    // ignored. "99-16+" gives 99 + 16/32 + 32/2048 = 99.515625.
                                    // Without a '-' before it the denominator stays 1, so "99+"
                                    // gives 99 + 32/64 = 99.5.
                                    numerator = strValue[iPos] == '+' ? 32 : strValue[iPos] - 128 + 1;
                                    prefix += numerator / (denominator * 64);
                                    fValue = iPositive * prefix;
                                    data.Add(new DataPoint(null, fValue, -1));
                                    reply.SetValue(security, field, data);
                                    if (_mapSecurityExtras[security] != null & cacheable)
                                        _securityCache.SetValue(security, field, data);
                                    continue;
                                }
                                default:
                                {
                                    // Values of other data types are stored as received, null
                                    // included, and written by the shared code after the switch.
                                    data.Add(new DataPoint(null, fieldValue, -1));
                                    break;
                                }
                            }
                        }

                        // This is the shared write for the error, language and default branches;
                        // Number and Date values never reach it.
                        reply.SetValue(security, field, data);
                        // The single & evaluates both sides, so the extras lookup runs even when
                        // caching is off. Either way, a point is cached only when both conditions
                        // hold.
                        if (_mapSecurityExtras[security] != null & cacheable)
                            _securityCache.SetValue(security, field, data);
                    }
                }
            }

            // The reply holds one collection for each security and field pair the loops visited,
            // whether or not that pair was cached.
            return reply;
        }
    }
}
