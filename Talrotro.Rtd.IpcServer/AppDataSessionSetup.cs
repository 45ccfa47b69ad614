namespace Talrotro.Rtd.IpcServer
{
  using System.Collections.Generic;

  using Talrotro.OfficeTools.DataModel;
  using Talrotro.Rtd.Framework;
  using Talrotro.Util;
  using Talrotro.Util.Report;

  /// <summary>
  /// Implements the IDataSessionSetup interface for the AppData data provider.
  /// </summary>
  public class AppDataSessionSetup : IDataSessionSetup
  {
    /// <summary>
    /// Performs any initialization required at the start of a new
    /// <see cref="IpcRtdSession"/>.
    /// </summary>
    public void SessionInitialize()
    {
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
      // Nothing to see here; move along quickly.
      return new TopicDataProviderNull();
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
      // The provider is created fresh for each session, so no subscription state is shared between
      // spreadsheet clients.
      var appDataProvider = new AppDataProvider();

      // Only topics keyed "#app_data" reach this provider; every other topic falls to the default
      // provider, which is a null provider here. The key is matched against what the client sends,
      // so renaming it breaks existing sheets.
      return new KeyValuePair<string, ITopicDataProvider>[] { new KeyValuePair<string, ITopicDataProvider>("#app_data", appDataProvider) };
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
  }
}
