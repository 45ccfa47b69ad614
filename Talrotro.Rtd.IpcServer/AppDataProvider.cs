/*
 * Answers app-data topic subscriptions by switching on the first argument and passing the second
 * to a field lookup, a smart-tag menu helper or a localization helper. Unknown kinds yield an
 * empty string. Subscribe calls on one instance are serialized by a single lock; start, stop and
 * disconnect do nothing.
 */
namespace Talrotro.Rtd.IpcServer
{
  using System;
  using Talrotro.OfficeTools.DataModel;
  using Talrotro.Rtd.Framework.MarketData;
  using Talrotro.Rtd.Framework;
  using Talrotro.Util.Collections;

  public class AppDataProvider : ITopicDataProvider
  {
    private readonly object lockObject = new Object();

    #region ITopicDataProvider Members

    public void StartProvider(ITopicAsyncEvent topicEvent)
    {
      // Nothing to start up.
    }

    public object Subscribe(int topicId, IStringList args, bool keepExistingValue)
    {
      lock (lockObject)
      {
        // The first argument picks the request kind, and args[1] is handed to whichever handler
        // runs.
        string firstArgument = args[0];

        switch (firstArgument)
        {
            case "unique_id":
                // Any exception from the first field lookup triggers a retry with a second field
                // name; an exception from the retry propagates to the caller.
                try
                {
                  return StaticFieldRequest.GetResponse(args[1],
                    "PARSEKYABLE_DES_SOURCE");
                }
                catch (Exception)
                {
                  return StaticFieldRequest.GetResponse(args[1],
                    "ID_BB_UNIQUE");
                }

            case "st_menu":
                return SmartTagRtdOperations.SmartTagMenuConfig(args[1]);

            case "resx_localized":
                return LocalizationOperations.GetLocalizedString(args[1],
                  RegistrySettings.Language.Value);
        }
          return string.Empty;
      }
    }

    public void Refresh(params int[] topicIdList)
    {
      throw new InvalidOperationException(
        "The method or operation is not implemented.");
    }

    public void Disconnect(int topicId)
    {
    }

    public void StopProvider()
    {
      // Nothing to shutdown.
    }

    #endregion
  }
}
