namespace Talrotro.Rtd.IpcServer
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;

  using Talrotro.OfficeTools.DataModel;
  using Talrotro.DesktopServices.MarketData;

  using Talrotro.Rtd.Framework;
  using Talrotro.Rtd.APIv3DataProviders;
  using Talrotro.Util.Report;
  using Talrotro.Util;
  using Talrotro.Util.Threading;

  /// <summary>
  /// Implements the IDataSessionSetup interface for the market data v3
  /// data providers.
  /// </summary>
  public class MarketDataV3SessionSetup : IDataSessionSetup
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public MarketDataV3SessionSetup()
    {
    }

    /// <summary>
    /// Performs any initialization required at the start of a new
    /// <see cref="IpcRtdSession"/>.
    /// </summary>
    public void SessionInitialize()
    {
      // Nothing to start up.
    }

    /// <summary>
    /// Create the default data provider.
    /// </summary>
    ///
    /// <param name="requestIndicator">A value to represent a non-reply
    /// situation; for example, if a request is sent to the server an the
    /// server determines that it cannot fullfil the request, or that no
    /// response is available at this time, then the requestIndicator
    /// value is sent instead of an actual reply.</param>
    ///
    /// <param name="groupCookie">Identifier to be used by provider when
    /// enlisting in group suspension.</param>
    ///
    /// <param name="realtimeSuspended">Settable boolean indicator: set
    /// True to cause all providers in the session to suspend real-time
    /// responses.</param>
    ///
    /// <param name="refreshResubscribe">Settable/readable boolean: set
    /// True to cause a provider to initiate a resubscribe whenever it
    /// receives a refresh.</param>
    public ITopicDataProvider CreateDefaultDataProvider(
      object requestIndicator,
      string groupCookie,
      ISetting<bool> realtimeSuspended,
      ISettingReader<bool> refreshResubscribe)
    {
      // controller takes ownership of providerData
      ITopicDataProvider providerData = 
        CreateTopicDataProvider(requestIndicator, null);

      // The default provider takes no string-length cap (null), while the key-mapped provider is
      // capped at 255.
      return new SuspendibleTopicDataProvider(providerData,
        groupCookie, realtimeSuspended, refreshResubscribe);
    }

    /// <summary>
    /// Create all key-mapped data providers used by this session.
    /// </summary>
    ///
    /// <param name="requestIndicator">A value to represent a non-reply
    /// situation; for example, if a request is sent to the server an the
    /// server determines that it cannot fullfil the request, or that no
    /// response is available at this time, then the requestIndicator
    /// value is sent instead of an actual reply.</param>
    ///
    /// <param name="groupCookie">Identifier to be used by provider when
    /// enlisting in group suspension.</param>
    ///
    /// <param name="realtimeSuspended">Settable boolean indicator: set
    /// True to cause all providers in the session to suspend real-time
    /// responses.</param>
    ///
    /// <param name="refreshResubscribe">Settable/readable boolean: set
    /// True to cause a provider to initiate a resubscribe whenever it
    /// receives a refresh.</param>
    ///
    /// <param name="reportRenderer">The report renderer object that
    /// receives the report data and knows how to display the results
    /// in whatever it is we're populating.</param>
    public KeyValuePair<string, ITopicDataProvider>[] CreateKeyDataProviders(
      object requestIndicator,
      string groupCookie,
      ISetting<bool> realtimeSuspended,
      ISettingReader<bool> refreshResubscribe,
      IReportRenderer reportRenderer)
    {
      // 255 caps each converted string value at 255 characters. A negative value would instead
      // make the cap depend on caller count.
      ITopicDataProvider providerData = CreateTopicDataProvider(
        requestIndicator, 255);

      // bds lacks suspend uniquely suitable for use in toolbar button;
      // wrap providerData so the new instance is suspendible
      providerData = new SuspendibleTopicDataProvider(providerData,
        groupCookie, realtimeSuspended, refreshResubscribe);

      // controller takes ownership of providerController
      ReportDataController providerController = CreateReportController(reportRenderer,
        requestIndicator);

      // The keys "#get_data" and "#report" are matched against incoming topics. The report
      // controller is built with the "#" prefix.
      return new KeyValuePair<string, ITopicDataProvider>[] {
        new KeyValuePair<string, ITopicDataProvider>("#get_data", providerData),
        new KeyValuePair<string, ITopicDataProvider>("#report", providerController)
      };
    }

    /// <summary>
    /// Performs any final cleanup only when the session terminates.
    /// </summary>
    ///
    /// <remarks>
    /// Note, the last call ever made on this class, happens just after
    /// this method returns.
    /// </remarks>
    public void SessionTerminate()
    {
    }

    #region Helpers

    /// <summary>
    /// Create a topic data provider.
    /// </summary>
    ///
    /// <param name="requestIndicator">A value to represent a non-reply
    /// situation; for example, if a request is sent to the server an the
    /// server determines that it cannot fullfil the request, or that no
    /// response is available at this time, then the requestIndicator
    /// value is sent instead of an actual reply.</param>
    ///
    /// <param name="maxStringLength">If specified, the maximum length after
    /// conversion to string; if less than zero, string length cap to be
    /// calculated dynamically according to the callerCount.</param>
    private static ITopicDataProvider CreateTopicDataProvider(
      object requestIndicator,
      int? maxStringLength)
    {
      // Values are formatted with the current user's culture, while the bds dataset provider uses
      // fixed en-US formatting.
      IFormatProvider format = CultureInfo.CurrentCulture;

      MarketDataServiceConfig mdsConfig = new MarketDataServiceConfig();
      // The caller state supplies the topic id, so each topic id must map to exactly one request.
      mdsConfig.Service.CallerStateSuppliesUniqueTopicId = true;

      // The API service is the missing linchpin.
      IAPIv3DataRequestService dataRequestService = 
        new APIv3MarketDataRequestService(
      mdsConfig, new MarketDataServiceStatusEventHandler(StatusEventHandler));

      // The numeric arguments are passed through as given; their meaning belongs to the provider.
      ITopicDataProvider result = new APIv3TopicDataProvider(1000, 1000000,
        requestIndicator, format, dataRequestService,
        new APIv3DataRequestMetering("bdp"), maxStringLength);

      return result;
    }

    private static ReportDataController CreateReportController(
      IReportRenderer reportRenderer,
      object requestIndicator)
    {
      // controller takes ownership of reportTracker 
      ReportTrackerBySize reportTracker = new ReportTrackerBySize(
        "cols={0};rows={1}");

      // controller takes ownership of providerController 
      ReportDataController providerController = new ReportDataController(
        "#", requestIndicator, reportTracker, reportRenderer,
        new CommandQueue());

      // controller takes ownership of reportProvider 
      providerController.InstallReportProvider("bds",
        new APIv3ReportDatasetProvider(
          new CultureInfo("en-US", false),
          new APIv3DataRequestMetering("bds")),
        RegistrySettings.BdsUpdate);

      // controller takes ownership of providerHistory 
      providerController.InstallReportProvider("bdh",
        new APIv3ReportHistoryProvider(
          new APIv3DataRequestMetering("bdh")),
        RegistrySettings.BdhUpdate);

      // The returned controller owns the tracker, the command queue and both installed report
      // providers.
      return providerController;
    }

    /// <summary>
    /// Status event handler for the market data service.
    /// </summary>
    /// 
    /// <remarks>
    /// Currently, status events are ignored.
    /// </remarks>
    /// 
    /// <param name="sender">The object sending the notification.</param>
    /// 
    /// <param name="eventArgs">Event with a description of the status 
    /// information received.</param>
    private static void StatusEventHandler(object sender, 
      MarketDataServiceStatusEventArgs eventArgs)
    {
    }

    #endregion
  }
}
