  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Threading;
  using System.ComponentModel;

  namespace Talrotro.Api
  {
    /// <summary>
    /// The base class for handling replies, updates and status messages that are received from the underlying API. The default <see cref="ProcessReply"/> implementation invokes the correct event handler.
    /// <para>
    /// All derived classes must call the event handlers to ensure the normal event raising sequence.  Otherwise, a client may never receive any events for 
    /// replies, updates or status messages.
    /// </para>
    /// </summary>
    /// <remarks>
    /// This base class does not guarantee thread synchronization.  Derived classes that utilize the underlying API do so at thier own risk.
    /// </remarks>
    public class ResponseInterceptor
    {
      /// <summary>
      /// The default implementation for handling a <see cref="Reply"/> event.
      /// </summary>
      /// <param name="reply">The <see cref="Reply"/>.</param>
      public virtual void ProcessReply(Reply reply)
      {
        // Client-wide handlers run first, then the per-request handler. A null adapter instance
        // only skips the client-wide step.
        MarketDataAdapter mdrecv = MarketDataAdapter.GetInstance();
        if (mdrecv != null)
          mdrecv.CallClientReplyEventHandlers(reply);

        // A null reply or a reply with no Request still reaches the client-wide handlers. Only the
        // per-request event is skipped.
        if (reply != null && reply.Request != null)
          reply.Request.CallReplyEvent(reply);
      }

      /// <summary>
      /// The default implementation for handling a <see cref="StatusEvent"/>.
      /// </summary>
      /// <param name="status">The <see cref="StatusCode">StatusCode</see>.</param>
      /// <param name="description">The description for the <see cref="StatusCode">StatusCode</see>.</param>
      public virtual void ProcessStatus(StatusCode status, string description)
      {
        MarketDataAdapter mdrecv = MarketDataAdapter.GetInstance();
        if (mdrecv != null)
          mdrecv.CallClientStatusEventHandlers(status, description);
      }
    }

    /// <summary>
    /// ThreadSafeResponseInterceptor synchronizes the calls to the client event handlers with the thread
    /// provided.  If the calling thread is the same as the synchronous thread, then the invocation is
    /// handled without synchronization.  If the calling thread is the different from the synchronous thread,
    /// the invocation is placed into the synchronous thread queue.
    /// </summary>
    public class ThreadSafeResponseInterceptor : ResponseInterceptor
    {
      private System.ComponentModel.ISynchronizeInvoke _syncInvoke;

      private ReplyEventHandler _replyHandler;
      private StatusEventHandler _statusHandler;

      /// <summary>
      /// Constructs a new instance of ThreadSafeEventHandlerInterceptor.
      /// </summary>
      /// <param name="syncInvoke">
      /// A class that implements the <see cref="System.ComponentModel.ISynchronizeInvoke"/> interface.
      /// </param>
      public ThreadSafeResponseInterceptor(ISynchronizeInvoke syncInvoke)
      {
        _syncInvoke = syncInvoke;

        // Bound to the base methods, not the overrides. Dispatching through the overrides from the
        // UI thread would call back into Invoke instead of running the handlers.
        _replyHandler  = new ReplyEventHandler(base.ProcessReply);
        _statusHandler = new StatusEventHandler(base.ProcessStatus);
      }

      /// <summary>
      /// Synchronously processes a Reply object.  See the base class documentation for more information.
      /// </summary>
      /// <param name="reply">The <see cref="Reply"/> to be processed.</param>
      public override void ProcessReply(Reply reply)
      {
        // Invoke blocks the calling API thread until the UI thread has run the handler. Replies
        // are thus delivered in order, one at a time, and a busy UI thread holds up the feed.
        if (_syncInvoke.InvokeRequired)
          _syncInvoke.Invoke(_replyHandler, new Object[] { reply });
        else
          base.ProcessReply(reply);
      }

      /// <summary>
      /// Synchronously processes a status code and its description. See the base class documentation for more information.
      /// </summary>
      /// <param name="status">The StatusCode to be handled.</param>
      /// <param name="description">A string describing the status.</param>
      public override void ProcessStatus(StatusCode status, string description)
      {
        if (_syncInvoke.InvokeRequired)
          _syncInvoke.Invoke(_statusHandler, new Object[] { status, description } );
        else
          base.ProcessStatus(status, description);
      }
    }

    /// <summary>
    /// TimerSyncResponseInterceptor synchronizes all incoming messages based on a Timer interval.  The Reply handling mechanism places the
    /// reply in a queue that is emptied when the Timer event occurs.  The default interval is 100msec.  This technique allows a client to 
    /// control the event handling with a single timer interval.
    /// </summary>
    public class TimerSyncResponseInterceptor : ResponseInterceptor, IDisposable
    {
      /// <summary>
      /// Constructs an instance of TimerSyncResponseInterceptor with a default interval of 100msec.
      /// </summary>
      public TimerSyncResponseInterceptor() : this(100) {}

      System.Threading.AutoResetEvent autoEvent = new System.Threading.AutoResetEvent(false);

      /// <summary>
      /// Constructs an instance of TimerSyncResponseInterceptor with the specified interval.
      /// </summary>
      /// <param name="interval">The intererval, in milliseconds, that the timer is set to.</param>
      public TimerSyncResponseInterceptor(int interval)
      {
        // Synchronized wrappers let reply threads enqueue while the timer thread dequeues.
        _replyQueue = Queue.Synchronized(new Queue());
        _statusQueue = Queue.Synchronized(new Queue());
        // A WinForms timer only ticks while the creating thread pumps messages. Delivery then
        // happens on that thread, which is the point of this mode.
        _timer = new System.Windows.Forms.Timer();
        _timer.Tick += new EventHandler(OnTimerTick);
        _timer.Interval = _interval = interval;
        _timer.Enabled = true;
        _useLastTickOnly = false;
      }

      /// <summary>
      /// Constructs an instance of TimerSyncResponseInterceptor with the specified interval and LastTickOnly enabled/disabled.
      /// </summary>
      /// <param name="interval">The interval, in milliseconds, that the timer is set to.</param>
      /// <param name="useLastTickOnly">Enable/disable LastTickOnly.</param>
      public TimerSyncResponseInterceptor(int interval, bool useLastTickOnly)
      {
        _replyQueue = Queue.Synchronized(new Queue());
        _statusQueue = Queue.Synchronized(new Queue());
        _timer = new System.Windows.Forms.Timer();
        _timer.Tick += new EventHandler(OnTimerTick);
        _timer.Interval = _interval = interval;
        _timer.Enabled = true;
        _useLastTickOnly = useLastTickOnly;
      }

      /// <summary>
      /// Constructs an instance of TimerSyncResponseInterceptor with the specified interval and LastTickOnly, optionally specifying a console application instead of the default WinForms application.
      /// It's possible to use the default timer and work with a console application, but there is a small risk that the application forms an event loop with no queue processing occurring, resulting in
      /// queueflow with no processing.  To mitigate this risk, use this constructor and enable consoleApp, so that queue processing occurs on a separate timer thread.
      /// </summary>
      /// <param name="interval">The interval, in milliseconds, that the timer is set to.</param>
      /// <param name="useLastTickOnly">Enable/disable LastTickOnly.</param>
      /// <param name="consoleApp">
      /// Console applications typically do not fire the Timer Tick() event since there is no window event loop that is
      /// waiting on window events.  ConsoleApplications would have to call ProcTimerTick() directly.  If this parameter is true,
      /// ProcTimerTick() will be called directly from a separate thread.  If this parameter is false, the Windows Forms Timer() will
      /// be used.</param>
      public TimerSyncResponseInterceptor(int interval, bool useLastTickOnly, bool consoleApp)
      {
        _replyQueue = Queue.Synchronized(new Queue());
        _statusQueue = Queue.Synchronized(new Queue());
        // Unlike the other constructors, this one does not set MarketDataAdapter.UseLastTickOnly.
        // The global setting only changes through the property.
        _useLastTickOnly = useLastTickOnly;
        _consoleApp = consoleApp;
        _interval = interval;

        if (consoleApp)
        {
          TimerCallback tcb = new TimerCallback(ProcTimerTick);
          // The threading timer calls ProcTimerTick on pool threads, not the UI thread. Client
          // handlers then run off the UI thread in console mode. autoEvent is passed as state but
          // ProcTimerTick ignores it.
          _timerThread = new System.Threading.Timer(tcb,autoEvent,interval,interval);
        }
        else
        {
          _timer = new System.Windows.Forms.Timer();
          _timer.Tick += new EventHandler(OnTimerTick);
          _timer.Interval = interval;
          _timer.Enabled = true;
      }
      }

      /// <summary>
      /// Set enable/disable useLastTickOnly.
      /// </summary>
      public bool UseLastTickOnly
      {
        get { return _useLastTickOnly; }
        set
        {
          bool lastTickOnly = _useLastTickOnly;
          _useLastTickOnly = value;
          // Mirrors the setting onto MarketDataAdapter, which is global. Every interceptor
          // instance therefore shares it.
          MarketDataAdapter.UseLastTickOnly = _useLastTickOnly;
          // Only a true-to-false change fires the held last tick once, so the latest value is not
          // lost when leaving last-tick-only mode. Setting the same value again fires nothing.
          if (_useLastTickOnly == false && lastTickOnly == true)
          {
            MarketDataAdapter.ConstructAndFireLastTick();
          }
        }
      }

      /// <summary>
      /// Set the interval for the timer that controls the handling of client reply events.
      /// </summary>
      public int Interval
      {
        get { return _interval; }
        set
        {
          _interval = value;
          // Exactly one of the two timers exists, chosen by the constructor. Changing the interval
          // must target the one in use.
          if (_consoleApp)
            _timerThread.Change(_interval,_interval);
          else
          _timer.Interval = _interval;
        }
      }

      /// <summary>
      /// Avoids calling the client directly from the Reply handling thread, and instead holds the Reply until the
      /// timer fires its tick event.  An internal queue is used to hold the replies until the Timer.Tick event occurs, 
      /// at which point the client reply handlers are called.
      /// </summary>
      /// <param name="reply">The <see cref="Reply"/>.</param>
      public override void ProcessReply(Reply reply)
      {
        _replyQueue.Enqueue(reply);
      }

      /// <summary>
      /// Avoids calling the client directly from the status handling thread, and instead holds the status event until the
      /// timer fires its tick event.  An internal queue is used to hold the status until the Timer.Tick event occur, 
      /// at which point the client status handlers are called.
      /// </summary>
      /// <param name="status">The <see cref="StatusCode">StatusCode</see>.</param>
      /// <param name="description">The description.</param>
      public override void ProcessStatus(StatusCode status, string description)
      {
        _statusQueue.Enqueue(new StatusMessage(status, description));
      }

      /// <summary>
      /// StartBatchReply/EndBatchReply events are called if ClientReplyEvents are being processed.  The idea is that events can be turned off
      /// in client OnStartBatchReply() and turned back on in OnEndBatchReply() to reduce the number of UI events that are being processed.
      /// Example:
      ///    private int _updateCount;
      ///    private void OnStartBatchReply(object source, EventArgs args)
      ///    {
      ///      _myListView.BeginUIUpdate();
      ///      _updateCount = 0;
      ///    }
      ///
      ///    private void OnEndBatchReply(object source, EventArgs args)
      ///    {
      ///      _myListView.EndUIUpdate();
      ///    }
      /// </summary>
      public event EventHandler StartBatchReply;

      /// <summary>
      /// StartBatchReply/EndBatchReply events are called if ClientReplyEvents are being processed.  The idea is that events can be turned off
      /// in client OnStartBatchReply() and turned back on in OnEndBatchReply() to reduce the number of UI events that are being processed.
      /// Example:
      ///    private int _updateCount;
      ///    private void OnStartBatchReply(object source, EventArgs args)
      ///    {
      ///      _myListView.BeginUIUpdate();
      ///      _updateCount = 0;
      ///    }
      ///
      ///    private void OnEndBatchReply(object source, EventArgs args)
      ///    {
      ///      _myListView.EndUIUpdate();
      ///    }
      /// </summary>
      public event EventHandler EndBatchReply;

      ///<summary>
      /// Dispose the timer object within the interceptor.
      /// </summary>
      public void Dispose()
      {
        // Disposing stops whichever timer is in use. Anything still queued is then never
        // delivered. Calling Dispose twice does nothing more.
        if (_timer != null)
        {
          _timer.Dispose();
          _timer = null;
        }
        if (_timerThread != null)
        {
          _timerThread.Dispose();
          _timerThread = null;
        }
      }

      protected void OnTimerTick(Object source, EventArgs args)
      {
        // Do not bother processing if it is currently being processed. Alternatively, could use a lock.
        ProcTimerTick(source);
      }

      private void ProcTimerTick(Object source)
      {
        // Non-reentrancy guard: if a tick is still draining the queues, the next tick returns at
        // once instead of waiting. This matters most with System.Threading.Timer, whose callbacks
        // can overlap on pool threads when one run takes longer than the interval. A WinForms tick
        // can also re-enter if a client handler pumps messages.
        if (System.Threading.Interlocked.CompareExchange(ref _processing, 1, 0) != 0)
          return;

        try
        {
          // In last-tick-only mode the latest tick is fired first, before the queued statuses and
          // replies for this tick.
          if (_useLastTickOnly == true)
            MarketDataAdapter.ConstructAndFireLastTick();
          // Statuses are delivered before replies within each tick.
          ProcessStatusMessages();
          ProcessReplyMessages();
        }
        catch (Exception e)
        {
          // Exceptions from client handlers are swallowed here so the timer keeps running. Any
          // replies or statuses still queued after the failing one are left for the next tick.
          Console.WriteLine("{0}", e.Message);
        }
        finally
        {
          // Reset in finally so a handler exception can never leave the flag at 1, which would
          // stop all later ticks from processing anything.
          System.Threading.Interlocked.Exchange(ref _processing, 0);
        }
      }

      protected virtual void OnStartBatchReply()
      {
        if (StartBatchReply != null)
          StartBatchReply(this, EventArgs.Empty);
      }

      protected virtual void OnEndBatchReply()
      {
        if (EndBatchReply != null)
          EndBatchReply(this, EventArgs.Empty);
      }

      private class StatusMessage
      {
        public StatusCode Status;
        public String Description;

        public StatusMessage(StatusCode status, String description)
        {
          this.Status = status;
          this.Description = description;
        }
      }

      private void ProcessStatusMessages()
      {
        int statusCount = 0;
        // Same snapshot rule as for replies: statuses that arrive during the drain are left for
        // the next tick.
        int numStatusMessages = _statusQueue.Count;
        while (statusCount++ < numStatusMessages)
        {
          StatusMessage statusMessage = (StatusMessage)_statusQueue.Dequeue();
          // Calls the base implementation directly. The override would only re-enqueue the
          // message.
          base.ProcessStatus(statusMessage.Status,statusMessage.Description);
        }
      }

      private void ProcessReplyMessages()
      {
        int replyCount = 0;
        // Snapshot the count before draining. Replies enqueued by other threads during this batch
        // wait for the next tick, so one tick cannot run forever under a steady feed. Example: 5
        // queued at snapshot, 3 arrive mid-loop, so 5 are handled now and 3 next tick.
        int numMessages = _replyQueue.Count;
        // An empty queue raises no StartBatchReply/EndBatchReply pair, so clients never see empty
        // batches.
        if (numMessages <= 0) 
          return;
        OnStartBatchReply();
        try
        {
        while (replyCount++ < numMessages)
        {
            Reply reply = (Reply)_replyQueue.Dequeue();
            // Uses the base implementation so the reply reaches the client handlers rather than
            // being queued again by this class's override.
            base.ProcessReply(reply);
          }
        }
        finally
        {
          // EndBatchReply always follows a StartBatchReply, even when a handler throws. A client
          // that suspended UI updates in StartBatchReply gets to resume them.
          OnEndBatchReply();
        }
      }

      Queue _replyQueue;
      Queue _statusQueue;
      System.Windows.Forms.Timer _timer;
      System.Threading.Timer _timerThread;
      int _interval;
      int _processing;
      bool _useLastTickOnly;
      bool _consoleApp;
    }
  }
