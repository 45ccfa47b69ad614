/*
 * Reference-counts starts and stops of the shared MarketDataAdapter so several users can share one
 * running adapter. BalancedStartup starts it when the count goes from 0 to 1, and BalancedShutdown
 * stops it when the count goes from 1 to 0. Both run under one lock, so the count and the adapter
 * state change together. Each startup call needs a matching shutdown call.
 */
using System;
using Talrotro.Api;
using Talrotro.OfficeTools.BuildInfo;
using NLog;
using Talrotro.Util.Exception;

namespace Talrotro.Rtd.Framework.MarketData
{
    public static class MarketDataUtil
    {
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Number of BalancedStartup calls not yet matched by BalancedShutdown; it is read and
        /// changed only while _startupLock is held.
        /// </summary>
        private static int _startupBalance = 0;
        private static Object _startupLock = new Object();

        public static void BalancedStartup()
        {
            lock (_startupLock)
            {
                if (_startupBalance == 0)
                {
                    Startup();
                }

                ++_startupBalance;

                // if for some reason the adapter was stopped while the startupBalance was greater that 0 
                // (an API user used the Shutdown() method), restart it.
                EnsureStartup();
            }
        }

        /// <summary>
        /// Runs under the lock after the count is raised; on a first start Startup has just run, so
        /// this only acts when the adapter reports that it is not started.
        /// </summary>
        private static void EnsureStartup()
        {
            if (!MarketDataAdapter.IsAdapterStarted())
            {
                LOGGER.Warn("Forcing MarketDataAdapter startup with startup balance counter = {0}", _startupBalance);
                Startup();
            }
        }

        public static void BalancedShutdown()
        {
            lock (_startupLock)
            {
                // Only the last outstanding user stops the adapter: with a count of 2, the first
                // shutdown just lowers it to 1.
                if (_startupBalance == 1)
                {
                    Shutdown();
                }

                --_startupBalance;
            }
        }

        private static void Startup()
        {
            LOGGER.Trace("Started MarketDataUtil.Startup()...");
            MarketDataAdapter.Startup();
            LOGGER.Trace("MarketDataUtil.Startup() done.");
        }

        private static void Shutdown()
        {
            LOGGER.Trace("Started MarketDataUtil.Shutdown()...");
            MarketDataAdapter.Shutdown();
            LOGGER.Trace("MarketDataUtil.Shutdown() done.");
        }
    }
}
