/*
 * Supplies the market-data version of the session hooks. Construction registers request metering,
 * and the initialize and terminate calls wrap a balanced startup and shutdown. Providers are built
 * fresh on each call, each with its own metering label: a suspendible data-point provider as the
 * default, plus providers keyed "#get_data", "#report", "#beqs" and "#track". The group cookie and
 * suspension settings go into the suspendible wrappers, and the renderer and request indicator go
 * into the report controllers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Talrotro.OfficeTools.DataModel;
using Talrotro.Rtd.Framework;
using Talrotro.Rtd.Framework.MarketData;
using Talrotro.Util;
using Talrotro.Util.Report;
using Talrotro.Util.Threading;

namespace Talrotro.Rtd.IpcServer
{
    public class MarketDataV2SessionSetup : IDataSessionSetup
    {
        public MarketDataV2SessionSetup()
        {
            DataRequestMetering.Register();
        }

        public void SessionInitialize()
        {
            MarketDataUtil.BalancedStartup();
        }

        public ITopicDataProvider CreateDefaultDataProvider(object requestIndicator, string groupCookie, ISetting<bool> realtimeSuspended, ISettingReader<bool> refreshResubscribe)
        {
            // The default provider is metered as "rtd" and gets null for the maximum string
            // length. The "#get_data" provider below passes 255 and meters as "bdp".
            ITopicDataProvider underlyingProvider = CreateTopicDataProvider(requestIndicator, CreateMeteringService("rtd"), null);
            return new SuspendibleTopicDataProvider(underlyingProvider, groupCookie, realtimeSuspended, refreshResubscribe);
        }

        public KeyValuePair<string, ITopicDataProvider>[] CreateKeyDataProviders(object requestIndicator, string groupCookie, ISetting<bool> realtimeSuspended, ISettingReader<bool> refreshResubscribe, IReportRenderer reportRenderer)
        {
            ITopicDataProvider underlyingProvider = CreateTopicDataProvider(requestIndicator, CreateMeteringService("bdp"), 255);
            underlyingProvider = new SuspendibleTopicDataProvider(underlyingProvider, groupCookie, realtimeSuspended, refreshResubscribe);

            // The "#report" and "#beqs" controllers share the session's renderer and request
            // indicator. "#track" is built only from a metering service with an empty label.
            var dataProviders = new KeyValuePair<string, ITopicDataProvider>[]
                {
                    new KeyValuePair<string, ITopicDataProvider>(@"#get_data", underlyingProvider),
                    new KeyValuePair<string, ITopicDataProvider>(@"#report", CreateReportController(reportRenderer, requestIndicator)),
                    new KeyValuePair<string, ITopicDataProvider>(@"#beqs", CreateEqsReportController(reportRenderer, requestIndicator)),
                    new KeyValuePair<string, ITopicDataProvider>(@"#track", new GenericMeteringProvider(CreateMeteringService(string.Empty)))
                };

            return dataProviders;
        }

        public void SessionTerminate()
        {
            MarketDataUtil.BalancedShutdown();
        }

        private static DataRequestMetering CreateMeteringService(string function)
        {
            return new DataRequestMetering(function);
        }

        private static ITopicDataProvider CreateTopicDataProvider(object requestIndicator, IDataRequestMetering meteringService, int? maxStringLength)
        {
            // Uses the culture current at creation time, whereas the dataset report provider below
            // is pinned to en-US.
            IFormatProvider cultureInfo = CultureInfo.CurrentCulture;

            IDataRequestService requestService = new MarketDataRequestService();
            return new DataPointProvider(1000, 100, requestIndicator, cultureInfo, requestService, meteringService, maxStringLength);
        }

        private static ReportDataController CreateReportController(IReportRenderer reportRenderer, object requestIndicator)
        {
            // The template's first placeholder receives the column count and the second the row
            // count.
            IReportTracker tracker = new ReportTrackerBySize(@"cols={0};rows={1}");

            ReportDataController reportController = new ReportDataController(@"#", requestIndicator, tracker, reportRenderer, new CommandQueue());
            // Two report kinds under the "#" controller, each with its own metering label and its
            // own registry update setting.
            reportController.InstallReportProvider(@"bds", new ReportProviderDataset(new CultureInfo(@"en-US", false), CreateMeteringService(@"bds")), RegistrySettings.BdsUpdate);
            reportController.InstallReportProvider(@"bdh", new ReportProviderHistory(CreateMeteringService(@"bdh")), RegistrySettings.BdhUpdate);

            return reportController;
        }

        private static EqsDataController CreateEqsReportController(IReportRenderer reportRenderer, object requestIndicator)
        {
            var tracker = new EqsReportTrackerBySize(@"cols={0};rows={1}");
            var reportController = new EqsDataController(@"#fw", requestIndicator, tracker, reportRenderer, new CommandQueue());
            reportController.InstallReportProvider(@"beqs", new ReportProviderEqs(CreateMeteringService(@"beqs")), RegistrySettings.EqsUpdate);

            return reportController;
        }
    }
}
