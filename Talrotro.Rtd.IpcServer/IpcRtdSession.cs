/*
 * Runs one real-time data session between message queues and shared memory. RunSessionQueue takes
 * a named mutex, opens an Excel renderer and initializes the session setup. StartSession then
 * wires the caches, a receiver and a provider controller. The method loops, reading messages from
 * the to-server queue and dispatching them to an IpcRtdMessageHandler built on the from-server
 * queue, until a read reports that the session ended or an SEH fault occurs. One
 * request-outstanding object is created per run and shared by the caches, providers and handler.
 * On exit it terminates the setup, destroys both queues, releases the mutex and collects memory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using Talrotro.OfficeTools.BuildInfo;
using Talrotro.OfficeTools.DataModel;
using Talrotro.Rtd.Framework;
using Talrotro.Rtd.Ipc;
using Talrotro.Util;
using Talrotro.Util.Excel;
using Talrotro.Util.Report;
using Microsoft.Office.Interop.Excel;
using NLog;

namespace Talrotro.Rtd.IpcServer
{
    public class IpcRtdSession
    {
        /// <summary>
        /// Given to the setup as the group cookie and to the Excel renderer, so both refer to this
        /// session instance.
        /// </summary>
        private readonly string instanceCookie;
        private readonly string fromServerQueue;
        private readonly string toServerQueue;
        /// <summary>
        /// Names the run's mutex, the shared stream and the base of every named wait handle, so all
        /// cross-process objects for one session derive from this value.
        /// </summary>
        private readonly string sharedMemoryName;
        private readonly IDataSessionSetup dataSessionSetup;

        public IpcRtdSession(
            string instanceCookie,
            string fromServerQueue,
            string toServerQueue,
            string sharedMemoryName,
            IDataSessionSetup dataSessionSetup)
        {
            this.instanceCookie = instanceCookie;
            this.fromServerQueue = fromServerQueue;
            this.toServerQueue = toServerQueue;
            this.sharedMemoryName = sharedMemoryName;
            this.dataSessionSetup = dataSessionSetup;
        }

        /// <summary>
        /// Builds the pipeline in dependency order. The caches come first, then the receiver that
        /// flushes them, then a controller holding the default provider plus the keyed providers
        /// from the setup. The receiver is started with its update event before the provider
        /// starts, because the provider is handed the receiver as the consumer of its events.
        /// </summary>
        private void StartSession(object requestIndicator, IReportRenderer reportRenderer, out ITopicDataFlush[] dataCache, out ITopicDataProvider dataProvider, out ITopicDataReceiver dataReceiver)
        {
            // Each setting is read once here, and the same instances go to the default provider
            // and to every keyed provider.
            var realtimeSuspended = RegistrySettings.SuspendRealTimeUpdates;
            var refreshResubscribe = RegistrySettings.BdpUpdate;

            dataCache = CreateDataCache(requestIndicator);
            dataReceiver = CreateTopicDataReceiver(this.sharedMemoryName, dataCache);

            //Setup topic-to-data-provider mapping with one default topic. Define specific
            //mappings for other topics.

            TopicDataController dataController = new TopicDataController(
                dataSessionSetup.CreateDefaultDataProvider(requestIndicator, this.instanceCookie, realtimeSuspended, refreshResubscribe),
                requestIndicator);
            dataProvider = dataController;

            // Installs each keyed provider the setup returns onto the controller, in the order
            // they are returned.
            foreach (KeyValuePair<string, ITopicDataProvider> keyAndProvider in dataSessionSetup.CreateKeyDataProviders(requestIndicator, this.instanceCookie, realtimeSuspended, refreshResubscribe, reportRenderer))
            {
                dataController.InstallDataProvider(keyAndProvider.Key, keyAndProvider.Value);
            }

            //Start the data receiver with the update event handler
            var updateEventHandler = CreateUpdateEventHandler(this.sharedMemoryName);
            dataReceiver.StartReceiver(updateEventHandler);

            //Now start the data provider and give it the data
            //receiver as its event consumer
            dataProvider.StartProvider(dataReceiver);
        }

        /// <summary>
        /// Blocks the calling thread for the whole session and returns only after teardown.
        /// Exceptions outside the message loop are logged and swallowed rather than propagated.
        /// </summary>
        public void RunSessionQueue()
        {
            LOGGER.Info("Started listening to {0}.", this.toServerQueue);

            // Named mutexes are system-wide, so a second run for the same shared memory name, in
            // this or another process, waits at WaitOne until this run releases it in the finally
            // block.
            Mutex mutex = new Mutex(false, sharedMemoryName);
            try
            {
                mutex.WaitOne();
                // The renderer is disposed when the session ends, after SessionTerminate has run
                // in the inner finally.
                using (var excelBatch = CreateExcelRenderer(this.instanceCookie))
                {
                    this.dataSessionSetup.SessionInitialize();
                    try
                    {
                        // A fresh identity object per run. The same instance is passed to the data
                        // caches, the providers and the message handler, so they all share one
                        // marker for outstanding requests.
                        object requestOutstandingIndicator = new object();

                        ITopicDataFlush[] dataCache;
                        ITopicDataProvider topicDataProvider;
                        ITopicDataReceiver topicDataReceiver;
                        this.StartSession(requestOutstandingIndicator, new ReportRendererRtd(excelBatch), out dataCache, out topicDataProvider, out topicDataReceiver);

                        bool running = true;
                        IpcRtdMessageHandler handler = new IpcRtdMessageHandler(this.fromServerQueue, dataCache, topicDataProvider, topicDataReceiver, requestOutstandingIndicator);

                        // Throttles logging. After one general exception is logged, later ones are
                        // ignored until a message is processed without throwing, which re-arms
                        // logging. For example, three failures in a row log once, while a success
                        // followed by another failure logs again.
                        bool intrusiveExceptionLogging = false;
                        do
                        {
                            try
                            {
                                running = ProcessSessionMessage(handler);
                                intrusiveExceptionLogging = false;
                            }
                            catch (System.Runtime.InteropServices.SEHException ex)
                            {
                                // An SEH fault from native interop ends the loop. Other exceptions
                                // leave the loop running.
                                LOGGER.ErrorException("InteropServices exception when processing session message", ex);
                                running = false;
                            }
                            catch (Exception ex)
                            {
                                if (!intrusiveExceptionLogging)
                                {
                                    intrusiveExceptionLogging = true;
                                    LOGGER.ErrorException("unexpected session message processing exception", ex);
                                }
                            }
                        } while (running);
                    }
                    finally
                    {
                        this.dataSessionSetup.SessionTerminate();
                    }
                }  
            }
            catch (Exception ex)
            {
                LOGGER.ErrorException("unexpected session exception", ex);
            }
            finally
            {
                // Runs whether or not the session failed. Both queues are destroyed before the
                // mutex is released.
                MessageQueueInterop.DestroyMessageQueue(this.toServerQueue);
                MessageQueueInterop.DestroyMessageQueue(this.fromServerQueue);
                mutex.ReleaseMutex();
                MemoryManager.Collect();
            }

            LOGGER.Info("Stopped listening to {0}.", this.toServerQueue);
        }

        private static readonly NLog.Logger LOGGER = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Takes the culture's first general short pattern ('g'), or short date plus short time if
        /// there is none. It then strips every trailing 't' and space character to drop the AM/PM
        /// designator. For en-US, "M/d/yyyy h:mm tt" becomes "M/d/yyyy h:mm".
        /// </summary>
        private static string GetDateTimePattern(DateTimeFormatInfo info)
        {
            string[] patterns = info.GetAllDateTimePatterns('g');
            string fundamentalPattern = (patterns != null && patterns.Length > 0)
                ? patterns[0]
                : info.ShortDatePattern + " " + info.ShortTimePattern;
            fundamentalPattern = fundamentalPattern.TrimEnd(new char[] { 't', ' ' });
            return fundamentalPattern;
        }

        /// <summary>
        /// The lambda is not invoked here. It is passed to ReportRendererExcelRot with the instance
        /// cookie and, given an Excel Application, builds a renderer with the session's formats
        /// installed.
        /// </summary>
        private static ReportRendererExcelRot CreateExcelRenderer(string instanceCookie)
        {
            ReportRendererExcelRot.CreateUnderlyingMethod createUnderlying = (Application excelApplication) =>
                {
                    var renderer = new ReportRendererExcelNoRanges(excelApplication, VbeInteropRetryLimit(), VbeInteropRetryInterval());
                    renderer.InstallFormat(ReportDataFormat.Date, "M/d/yyyy");

                    // DateTime cells follow the installed UI culture through GetDateTimePattern,
                    // while the Date format is fixed.
                    DateTimeFormatInfo format = CultureInfo.InstalledUICulture.DateTimeFormat;
                    renderer.InstallFormat(ReportDataFormat.DateTime, GetDateTimePattern(format));

                    renderer.InstallFormat(ReportDataFormat.Double, "#,##0.00");
                    renderer.InstallFormat(ReportDataFormat.Time, "mm/dd/yyyy");

                    return renderer;
                };

            return new ReportRendererExcelRot(instanceCookie, createUnderlying);
        }

        /// <summary>
        /// Read from app configuration. A missing key gives 10, while a present but non-numeric
        /// value makes int.Parse throw a FormatException.
        /// </summary>
        private static int VbeInteropRetryLimit()
        {
            string retryLimit = System.Configuration.ConfigurationManager.AppSettings["Talrotro.VbeInteropRetryLimit"];
            return retryLimit == null ? 10 : int.Parse(retryLimit);
        }

        /// <summary>
        /// Same rules as the retry limit: a missing key yields 10 and a malformed value throws.
        /// </summary>
        private static int VbeInteropRetryInterval()
        {
            string retryInterval = System.Configuration.ConfigurationManager.AppSettings["Talrotro.VbeInteropRetryInterval"];
            return retryInterval == null ? 10 : int.Parse(retryInterval);
        }

        /// <summary>
        /// Adapts the shared-stream call to the flush signature by dropping the data array, because
        /// AddSharedStreamRequestOutstanding takes no values.
        /// </summary>
        private static TopicDataFlush<object>.FlushArrayFunction FlushRequestOustandingArray()
        {
            return (cookie, length, topicId, data, lengthHeader, typeCounts) => SharedStreamInterop.AddSharedStreamRequestOutstanding(
                cookie,
                length,
                topicId,
                lengthHeader,
                typeCounts);
        }

        /// <summary>
        /// Ignores the value and sends only the cookie over the message queue.
        /// </summary>
        private static TopicDataFlush<object>.FlushSingleValueFunction FlushSingleRequestOustanding()
        {
            return (cookie, value) => MessageQueueInterop.SendRequestOutstanding(cookie);
        }

        /// <summary>
        /// Each cache pairs a bulk shared-stream writer with a single-value message-queue sender
        /// for one kind of value: doubles, DateTimes, request-outstanding markers tied to the given
        /// object, and a catch-all sent as strings. The same array goes to the receiver and to the
        /// message handler.
        /// </summary>
        private static ITopicDataFlush[] CreateDataCache(object requestOutstanding) 
        {
            var dataTypesToCollect = new ITopicDataFlush[]
                {
                    new TopicNumericCache(
                        SharedStreamInterop.AddSharedStreamDouble,
                        MessageQueueInterop.SendVariantDouble),
                    new TopicStructCache<DateTime>(
                        SharedStreamInterop.AddSharedStreamDateTime,
                        MessageQueueInterop.SendVariantDate),
                    new TopicRequestOutstandingCache(
                        requestOutstanding,
                        FlushRequestOustandingArray(),
                        FlushSingleRequestOustanding()),
                    new TopicCatchAllCache(
                        SharedStreamInterop.AddSharedStreamString,
                        MessageQueueInterop.SendVariantString)
                };

            return dataTypesToCollect;
        }

        /// <summary>
        /// The need-data and has-data events are auto-reset handles named from the shared memory
        /// name, so a process opening the same names shares them, and each Set releases one waiter.
        /// CloseSharedStream is supplied so the stream can be closed by name.
        /// </summary>
        private static IpcTopicDataReceiver CreateTopicDataReceiver(string sharedMemoryName, ITopicDataFlush[] dataTypesToCollect)
        {
            IpcTopicDataReceiver dataReceiver = new IpcTopicDataReceiver(
                new EventWaitHandle(false, EventResetMode.AutoReset, sharedMemoryName + ".needDataEvent"),
                new EventWaitHandle(false, EventResetMode.AutoReset, sharedMemoryName + ".hasDataEvent"),
                TimeSpan.FromMilliseconds(5),
                sharedMemoryName,
                dataTypesToCollect,
                SharedStreamInterop.CloseSharedStream);

            return dataReceiver;
        }

        /// <summary>
        /// A third auto-reset event on the same base name, with the ".hasUpdateEvent" suffix.
        /// </summary>
        private static IpcEventRtdUpdateEvent CreateUpdateEventHandler(string sharedMemoryName)
        {
            IpcEventRtdUpdateEvent updateEventHandler = new IpcEventRtdUpdateEvent(
                new EventWaitHandle(false, EventResetMode.AutoReset, sharedMemoryName + ".hasUpdateEvent"));

            return updateEventHandler;
        }

        /// <summary>
        /// ReadRtdSessionMessage reads from the to-server queue, dispatches to the handler's
        /// callbacks and returns false when the session ends. In that case Stop is called before
        /// Handle, so the final Handle still runs on a stopping handler.
        /// </summary>
        private bool ProcessSessionMessage(IpcRtdMessageHandler handler)
        {
            bool running = MessageQueueInterop.ReadRtdSessionMessage(
                this.toServerQueue,
                handler.BatchDetected,
                handler.Subscribe,
                handler.Disconnect,
                handler.Refresh);

            //Stop the handler when the session ends
            if (!running)
            {
                handler.Stop();
            }

            //Process any data available for subscription or refresh
            handler.Handle();

            return running;
        }

        /// <summary>
        /// Forwards every call unchanged to the wrapped renderer, except report layout. There an
        /// out-of-bounds failure is rethrown as RtdException.Full with the original exception
        /// inside.
        /// </summary>
        private class ReportRendererRtd : IReportRenderer
        {
            private readonly IReportRenderer underlying;

            public ReportRendererRtd(IReportRenderer underlying)
            {
                this.underlying = underlying;
            }
            
            public void OnSuggestedFormat(ExcelAddress address, ReportDataFormat format)
            {
                underlying.OnSuggestedFormat(address, format);
            }

            public void OnReportLayout(ExcelAddress address, IReportLayout reportLayout)
            {
                try
                {
                    this.underlying.OnReportLayout(address, reportLayout);
                }
                catch (ReportRendererExcel.OutOfBoundsException e)
                {
                    throw new RtdException.Full(e);
                }
            }

            public void GotoNewSheet(string name, bool createNewBook)
            {
                this.underlying.GotoNewSheet(name, createNewBook);
            }

            public void NameCurrentSheetRange(string name)
            {
                this.underlying.NameCurrentSheetRange(name);
            }

        }
    }
}
