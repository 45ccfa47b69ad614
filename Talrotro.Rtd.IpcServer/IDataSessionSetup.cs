/*
 * Declares the hooks a session uses to build its data sources: a paired initialize and terminate
 * call around the session, one default topic data provider, and keyed providers, all given the
 * same request indicator, cookie and suspension settings.
 */
using System.Collections.Generic;
using Talrotro.Rtd.Framework;
using Talrotro.Util;
using Talrotro.Util.Report;

namespace Talrotro.Rtd.IpcServer
{
    public interface IDataSessionSetup
    {
        void SessionInitialize();

        ITopicDataProvider CreateDefaultDataProvider(
            object requestIndicator, 
            string groupCookie, 
            ISetting<bool> realtimeSuspended,
            ISettingReader<bool> refreshResubscribe);

        KeyValuePair<string, ITopicDataProvider>[] CreateKeyDataProviders(
            object requestIndicator,
            string groupCookie,
            ISetting<bool> realtimeSuspended,
            ISettingReader<bool> refreshResubscribe,
            IReportRenderer reportRenderer);

        void SessionTerminate();
    }
}
