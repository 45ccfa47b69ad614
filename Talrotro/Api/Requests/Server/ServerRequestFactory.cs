/*
 * Builds a table of named RequestConstraints and keeps a registry of factory instances. Both are
 * held in static fields, so every factory instance shares the same table, registry and FieldTable.
 * Initialize looks up fields in the FieldTable, sorts them into required and statistics lists, and
 * stores six named constraint entries. It must run before SetConstraints, RegisterFactory or
 * Update, because those read the static collections it creates. Subclasses pick an entry with
 * SetConstraints, register themselves, and override CreateServerRequest and
 * NotifyConstraintUpdate; Update calls NotifyConstraintUpdate on each registered factory so it can
 * read its entry again.
 */
using System;
using System.Collections.Generic;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Api.DataTypes.MetaData;
using System.Collections;
using Talrotro.Api.Requests.Server;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api.Requests.Server
{
    internal class ServerRequestFactory
    {
        /// <summary>
        /// Maps constraint names to RequestConstraints and is replaced by a fresh table on every
        /// Initialize call.
        /// </summary>
        static Hashtable _mapConstraints;
        /// <summary>
        /// Each Initialize call replaces this with an empty list, which drops any factories
        /// registered before it.
        /// </summary>
        static ArrayList _listFactories;
        /// <summary>
        /// Only the FieldTable constructor sets this. If it was never set, every lookup in
        /// Initialize throws, is caught and logged, and both intraday field arrays end up empty.
        /// </summary>
        static FieldTable _fieldTable;
        /// <summary>
        /// Set by SetConstraints for this instance only, and passed to each request a subclass
        /// creates.
        /// </summary>
        public RequestConstraints _requestConstraints;

        public ServerRequestFactory()
        {
        }

        /// <summary>
        /// Because the field is static, this overwrites the table for every factory instance.
        /// </summary>
        public ServerRequestFactory(FieldTable fieldTable)
        {
            _fieldTable = fieldTable;
        }

        public void Initialize()
        {
            ArrayList requiredIntradayFieldsList = new ArrayList();
            ArrayList statsIntradayFieldsList = new ArrayList();
            Field lastPrice = null, bestBid = null, bestAsk = null, bid = null, ask = null, sizeLastTrade = null, allPrice = null;
            Field bidSize = null, askSize = null, bidCond = null, askCond = null, mid = null;

            // Each lookup has its own try, so a lookup or cast that throws only drops that one
            // field and logs a warning. The first three fields go into both lists, and the rest go
            // only into the statistics list.
            try
            {
                lastPrice = (Field)_fieldTable[1];
                requiredIntradayFieldsList.Add(lastPrice);
                statsIntradayFieldsList.Add(lastPrice);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field LAST_PRICE 0x0001 from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                bestBid = (Field)_fieldTable[31];
                requiredIntradayFieldsList.Add(bestBid);
                statsIntradayFieldsList.Add(bestBid);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field BEST_BID 0x001F from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                bestAsk = (Field)_fieldTable[32];
                requiredIntradayFieldsList.Add(bestAsk);
                statsIntradayFieldsList.Add(bestAsk);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field BEST_ASK 0x0020 from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                bid = (Field)_fieldTable[2];
                statsIntradayFieldsList.Add(bid);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field BID 0x0002 from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                ask = (Field)_fieldTable[3];
                statsIntradayFieldsList.Add(ask);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field ASK 0x0003 from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                sizeLastTrade = (Field)_fieldTable[1017];
                statsIntradayFieldsList.Add(sizeLastTrade);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field SIZE_LAST_TRADE 0x03F9 from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                sizeLastTrade = (Field)_fieldTable[7];
                statsIntradayFieldsList.Add(sizeLastTrade);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field SIZE_LAST_TRADE 0x03F9 from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                allPrice = (Field)_fieldTable[952];
                statsIntradayFieldsList.Add(allPrice);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field ALL_PRICE_COND_CODE 0x03B8 from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                bidSize = (Field)_fieldTable[1019];
                statsIntradayFieldsList.Add(bidSize);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field BID_SIZE 0x03FB from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                askSize = (Field)_fieldTable[1018];
                statsIntradayFieldsList.Add(askSize);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field ASK_SIZE 0x03FA from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                bidCond = (Field)_fieldTable[953];
                statsIntradayFieldsList.Add(bidCond);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field BID_COND_CODE 0x03B9 from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                askCond = (Field)_fieldTable[954];
                statsIntradayFieldsList.Add(askCond);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field ASK_COND_CODE 0x03BA from bbfields. Intraday requests will not function properly.");
            }
            try
            {
                mid = (Field)_fieldTable[35];
                statsIntradayFieldsList.Add(mid);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning,
                    "Problem loading Intraday field MID 0x0023 from bbfields. Intraday requests will not function properly.");
            }

            _mapConstraints = new Hashtable();
            _listFactories = new ArrayList();

            _mapConstraints.Add("Static", new RequestConstraints(10, 40));

            // ToArray with typeof(Field) produces a typed Field array, so the cast holds, and an
            // empty list gives a zero-length array.
            Field[] requiredFields = (Field[])requiredIntradayFieldsList.ToArray(typeof(Field));
            Field[] statsFields = (Field[])statsIntradayFieldsList.ToArray(typeof(Field));

            // Intraday and IntradayRaw share the same two field arrays and differ only in their
            // second number.
            _mapConstraints.Add("Intraday", new RequestConstraints(1, 1, requiredFields, statsFields));

            _mapConstraints.Add("IntradayRaw", new RequestConstraints(1, 99, requiredFields, statsFields));

            _mapConstraints.Add("Interday", new RequestConstraints(1, 5));
            _mapConstraints.Add("Realtime", new RequestConstraints(10, 99999));
            _mapConstraints.Add("Header", new RequestConstraints(10, 99999));
        }

        public void SetConstraints(string key)
        {
            // The Hashtable indexer returns null for a missing key, and the key match is
            // case-sensitive. For example, asking for "static" stores null in the field and then
            // throws, so the previous value is lost.
            _requestConstraints = (RequestConstraints)_mapConstraints[key];
            if (_requestConstraints == null)
            {
                throw new Exception("Constraint key not found");
            }
        }
        public void RegisterFactory(ServerRequestFactory requestFactory)
        {
            // There is no duplicate check, so a factory registered twice is notified twice on each
            // Update.
            _listFactories.Add(requestFactory);
        }
        public void UnregisterAllFactories()
        {
            _listFactories.Clear();
        }

        // this just calls NotifyConstraintUpdate() for all factories
        public void Update()
        {
            // Enumeration fails if a NotifyConstraintUpdate override registers or unregisters
            // factories during the loop.
            IEnumerator enumerator = _listFactories.GetEnumerator();
            while (enumerator.MoveNext())
            {
                ServerRequestFactory factory = (ServerRequestFactory)enumerator.Current;
                factory.NotifyConstraintUpdate();
            }
        }
        /// <summary>
        /// The base does nothing; StaticRequestFactory overrides it to read its entry again.
        /// </summary>
        public virtual void NotifyConstraintUpdate()
        {
        }
        /// <summary>
        /// The base returns null, so callers get null from any factory that does not override this.
        /// </summary>
        public virtual ServerRequest CreateServerRequest(RequestContainer request)
        {
            return null;
        }
    }
}
