namespace Talrotro.Rtd.IpcServer
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Threading;

  using NLog;

  using Talrotro.OfficeTools.BuildInfo;
  using Talrotro.OfficeTools.DataModel;
  using Talrotro.Rtd.Framework;
  using Talrotro.Rtd.Ipc;

  /// <summary>
  /// The IpcRtdServer class.
  /// </summary>
  ///
  /// <remarks>
  /// <para>
  /// Main entry point for the IpcRtdServer.
  /// </para>
  /// </remarks>
  internal class IpcRtdSessionServer
  {
    private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

    //string command line variable constants
    private const string _serverHeartbeat =
        "server.heartbeat.{E5431468-D140-4948-A30D-C6F8B5CBFB82}";

    private readonly string serverQueue;
    private readonly IDataSessionSetup dataSessionSetup;

    /// <summary>
    /// The main entry point.
    /// </summary>
    ///
    /// <param name="args">Command line arguments.</param>
    private static void Main(string[] args)
    {
      // We can receive no command line arguments here.
      AppDomain currentDomain = AppDomain.CurrentDomain;
      // Registered first so that failures during startup are logged as well. This handler only
      // logs; it does not keep the process alive.
      currentDomain.UnhandledException += new UnhandledExceptionEventHandler(RtdServerUnhandledExceptionDomainHandler);

      // Both queues are created only when no other process with the same module name is running,
      // so two servers never compete for the same queue names.
      if (CheckSingleInstance())
      {
        // initialize global hearbeat mutex object
        Mutex heartBeat = new Mutex(false, _serverHeartbeat);
        // The mutex is released in finally only when this process actually acquired it; releasing
        // an unowned mutex throws.
        bool heartOwner = false;

        try
        {
          // Hard-wire the API version at 2.
          APIVersionInfo.APIVersion = "2";

          IDataSessionSetup marketDataV2SessionSetup = new MarketDataV2SessionSetup();
          IpcRtdSessionServer marketDataV2Server = new IpcRtdSessionServer(
            "server.queue.{E5431468-D140-4948-A30D-C6F8B5CBFB82}",
            marketDataV2SessionSetup);

          // Each queue is created before any loop thread reads from it, and both exist before the
          // heartbeat mutex is taken.
          marketDataV2Server.CreateMessageQueue();

          IDataSessionSetup appDataSessionSetup = new AppDataSessionSetup();

          IpcRtdSessionServer appDataServer = new IpcRtdSessionServer(
            "server.queue.{8561AF99-5DE9-4D62-A65C-28AA670312D5}",
            appDataSessionSetup);

          appDataServer.CreateMessageQueue();

          // The named mutex is held for the whole life of the server, so other processes can use
          // it to tell whether the server is alive. It must be taken and released on this same
          // thread, which is why it stays in Main.
          heartOwner = StartHeartbeat(heartBeat);

          Thread marketDataV2ServerThread = new Thread(marketDataV2Server.StartupMessageQueueLoop);
          marketDataV2ServerThread.Start();

          Thread appDataServerThread = new Thread(appDataServer.StartupMessageQueueLoop);
          appDataServerThread.Start();

          LOGGER.Info("Talrotro Data Server version {0} - ready.",
            BuildInfoUtil.Version.ToString());

          // The loops never exit normally, so these joins block for the life of the process and
          // keep the heartbeat held.
          marketDataV2ServerThread.Join();
          appDataServerThread.Join();
        }
        catch (Exception e)
        {
          IpcRtdSessionServer.LOGGER.ErrorException("unexpected server exception", e);
        }
        finally
        {
          if (heartOwner)
          {
            heartBeat.ReleaseMutex();
          }
        }
      }
      else
      {
        IpcRtdSessionServer.LOGGER.Fatal("Failed to start: another instance is already running.");
      }
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="serverQueue">Message Queue name to use.</param>
    /// <param name="dataSessionSetup"></param>
    private IpcRtdSessionServer(string serverQueue,
      IDataSessionSetup dataSessionSetup)
    {
      this.dataSessionSetup = dataSessionSetup;
      this.serverQueue = serverQueue;
    }

    /// <summary>
    /// Creates the Message Queue.
    /// </summary>
    private void CreateMessageQueue()
    {
      MessageQueueInterop.CreateMessageQueue(this.serverQueue);
    }

    /// <summary>
    /// Send the session queue name back to the starter object.
    /// </summary>
    private void StartupMessageQueueLoop()
    {
      // The loop is endless on purpose: one failed startup message is logged and the next one is
      // read, so a single bad client cannot stop the server accepting sessions.
      for (;;)
      {
        try
        {
          this.ProcessStartupMessage();
        }
        catch (Exception e)
        {
          IpcRtdSessionServer.LOGGER.ErrorException(
            String.Format("{0}: unexpected startup message exception",
            this.serverQueue),
            e);
        }
      }
    }

    private void ProcessStartupMessage()
    {
      string instanceCookie;
      string fromServerQueue;
      string toServerQueue;
      string sharedMemoryName;

      MessageQueueInterop.ReadRtdStartupMessage(this.serverQueue,
        out instanceCookie, out fromServerQueue, out toServerQueue,
        out sharedMemoryName);

      // Every startup message gets its own session and its own thread. The thread is foreground,
      // so a running session keeps the process alive.
      IpcRtdSession session = new IpcRtdSession(instanceCookie, fromServerQueue,
        toServerQueue, sharedMemoryName,
        this.dataSessionSetup);

      Thread thread = new Thread(session.RunSessionQueue);

      thread.Start();
    }

    /// <summary>
    /// Start the heartbeat
    /// </summary>
    private static bool StartHeartbeat(Mutex heartbeat)
    {
      bool mutexResult;

      try
      {
        // An abandoned mutex means a previous owner exited without releasing it. Ownership still
        // passes to this thread, so it counts as acquired.
        mutexResult = heartbeat.WaitOne();
      }
      catch (AbandonedMutexException)
      {
        mutexResult = true;
      }

      return mutexResult;
    }

    /// <summary>
    /// Allows only one instance of Office-Jaltetra-RTD-Server to start; it returns true
    /// if no other instance is running; returns false otherwise.
    /// </summary>
    /// 
    /// <returns>Whether any other instance of Office-Jaltetra-RTD-Server is already running.
    /// </returns>
    private static bool CheckSingleInstance()
    {
      // check if another server instance is running
      string moduleName = Process.GetCurrentProcess().MainModule.ModuleName;
      string moduleNameWithoutExtension =
        Path.GetFileNameWithoutExtension(moduleName);
      Process[] otherProcesses = Process.GetProcessesByName(
        moduleNameWithoutExtension);

      // The count includes this process itself, so one match means no other instance is running.
      // The doc comment's wording is the reverse: true means this process is the only one.
      return otherProcesses.Length <= 1;
    }

    /// <summary>
    /// Handler for any unhandled exceptions that happen inside the RTD server.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private static void RtdServerUnhandledExceptionDomainHandler(
        object sender, UnhandledExceptionEventArgs args)
    {
      // The cast assumes a CLR exception. A non-Exception object would make the cast throw inside
      // this handler.
      Exception exception = (Exception)args.ExceptionObject;

      LOGGER.Fatal("Unhandled exception has occured (reported by domain's unhandled exception handler). Exception is: {0} StackTrace is: {1}",
        exception.Message, exception.StackTrace);
    }
  }
}
