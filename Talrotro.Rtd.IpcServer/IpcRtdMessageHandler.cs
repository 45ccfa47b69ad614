namespace Talrotro.Rtd.IpcServer
{
  using System;
  using System.Collections.Generic;
  using Talrotro.OfficeTools.DataModel;
  using Talrotro.Rtd.Framework;
  using Talrotro.Rtd.Ipc;
  using Talrotro.Util.Collections;
  using NLog;

  public class IpcRtdMessageHandler
  {
    private readonly static Logger LOGGER = LogManager.GetCurrentClassLogger();

    private readonly string fromServerQueue;
    private readonly ITopicDataFlush[] dataCache;
    private readonly ITopicDataProvider dataProvider;
    private readonly ITopicDataReceiver dataReceiver;
    private readonly object requestIndicator;

    /// <summary>
    /// The lock guards only the swap and the appends. listHandling is used outside the lock, which
    /// is fine because only the service thread touches it.
    /// </summary>
    private readonly object listLock = new object();

    // Each list is guaranteed to either be empty OR contain one side or the
    // other of a "batch on a stick".
    private List<Command> listPending = new List<Command>();
    /// <summary>
    /// The two lists are double-buffered. Commands are appended to the pending list on the queue
    /// thread and executed from the handling list on the service thread.
    /// </summary>
    private List<Command> listHandling = new List<Command>();
    private bool batchMode = false;

    public IpcRtdMessageHandler(
      string fromServerQueue,
      ITopicDataFlush[] dataCache,
      ITopicDataProvider dataProvider,
      ITopicDataReceiver dataReceiver,
      object requestIndicator)
    {
      this.fromServerQueue = fromServerQueue;
      this.dataCache = dataCache;
      this.dataProvider = dataProvider;
      this.dataReceiver = dataReceiver;
      this.requestIndicator = requestIndicator;
    }

    // NOTE: this runs on the MESSAGE QUEUE thread.
    public void BatchDetected()
    {
      // batchMode is set on the queue thread and cleared on the service thread without the lock,
      // and it routes replies in Reply.
      this.batchMode = true;
    }

    // NOTE: this runs on the MESSAGE QUEUE thread.
    public void Subscribe(int topicId, string[] args, bool keepExistingValue)
    {
      lock (this.listLock)
      {
        this.listPending.Add(
          delegate
          {
            this.SubscribeHandler(topicId, args, keepExistingValue);
          });
      }
    }

    // NOTE: this runs on the MESSAGE QUEUE thread.
    public void Disconnect(int topicId)
    {
      lock (this.listLock)
      {
        this.listPending.Add(
          delegate
          {
            this.DisconnectHandler(topicId);
          });
      }
    }

    // NOTE: this runs on the MESSAGE QUEUE thread.
    public void Refresh(string[] refreshArgs)
    {
      lock (this.listLock)
      {
        this.listPending.Add(
          delegate
          {
            this.RefreshHandler(refreshArgs);
          });
      }
    }

    // NOTE: this runs on the MESSAGE QUEUE thread.
    public void Stop()
    {
      lock (this.listLock)
      {
        this.listPending.Add(
          delegate
          {
            this.StopHandler();
          });
      }
    }

    // NOTE: this runs on the SERVICE QUEUE thread.
    public void Handle()
    {
      lock (this.listLock)
      {
        // Swap the lists.
        List<Command> listTemp = this.listPending;
        // Only the swap happens under the lock, so the message queue thread can keep queuing
        // commands while this batch runs.
        this.listPending = this.listHandling;
        this.listHandling = listTemp;
      }

      try
      {
        // Loop through the handling list.
        foreach (Command cmd in this.listHandling)
        {
          cmd();
        }
      }
      finally
      {
        // Exception safety for swapping lists.
        this.listHandling.Clear();
        // Cleared even if a command throws, so the next Handle starts with an empty list and
        // replies go back to the cache path.
        this.batchMode = false;
      }
    }

    private delegate void Command();

    private void SubscribeHandler(
      int topicId, string[] args, bool keepExistingValue)
    {
      object result;

      try
      {
        result = this.dataProvider.Subscribe(
          topicId, new StringListAdapter(args), keepExistingValue);
      }
      catch (RtdException rtdException)
      {
        // ONLY RtdException is allowed to be thrown from ITopicDataProvider.
        result = rtdException;
      }
      catch (Exception exception)
      {
        // Do not allow any other exceptions to flow to the ITopicDataProvider.
        IpcRtdMessageHandler.LOGGER.ErrorException(
          "unexpected subscribe exception", exception);

        // Any other exception becomes an N/A result for this one topic instead of stopping the
        // batch.
        result = new RtdException.NaUnknown(exception);
      }

      this.Reply(topicId, result);
    }

    private void Reply(int topicId, object response)
    {
      if (this.batchMode)
      {
        // In batch mode, null and the request indicator are dropped rather than ticked, so pending
        // placeholders do not overwrite cells.
        if (response != null && response != requestIndicator)
        {
          dataReceiver.OnDataTick(topicId, response);
        }
      }
      else
      {
        // Flush response to all caches.
        for (int ix = 0; ix < this.dataCache.Length; ++ix)
        {
          // Caches are tried in order, and the first one that accepts the response ends the loop.
          if (this.dataCache[ix].Flush(this.fromServerQueue, response))
          {
            // Shortcut initial responses (e.g. "pending") to
            // all subsequent caches.
            break;
          }
        }
      }
    }

    private void DisconnectHandler(int topicId)
    {
      this.dataProvider.Disconnect(topicId);
    }

    private void RefreshHandler(string[] refreshArgs)
    {
      int topicCount = refreshArgs.Length;

      int[] topicIdList = new int[topicCount];

      for (int ix = 0; ix < topicCount; ++ix)
      {
        // No need to parse it any further than this. It's just an ID.
        // +1 cast exception means we're out of sync with Excel.
        topicIdList[ix] = int.Parse(refreshArgs[ix]);
      }

      // Commence Excel disaster recovery.
      this.dataProvider.Refresh(topicIdList);
    }

    public void StopHandler()
    {
      // The provider is stopped before the receiver, so no new data is produced into a receiver
      // that has already stopped.
      this.dataProvider.StopProvider();
      this.dataReceiver.StopReceiver();
    }
  }
}
