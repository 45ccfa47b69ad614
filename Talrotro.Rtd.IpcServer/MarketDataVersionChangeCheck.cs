namespace Talrotro.Rtd.IpcServer
{
  using System;
  using System.Timers;
  using System.Windows.Forms;
  using System.Threading;

  /// <summary>
  /// This class periodically checks to see if the Talrotro Data Addin (BDA)
  /// needs upgrading or is missing.
  /// </summary>
  public class MarketDataVersionChangeCheck
  {
    /// <summary>
    /// The interface for checking if a BDA upgrade is required.
    /// </summary>
    private readonly IMarketDataVersionChange versionChange;

    /// <summary>
    /// A timer which fires off regularly to ask the versionChange object
    /// if an upgrade is required. 
    /// </summary>
    private readonly System.Timers.Timer checkTimer;

    /// <summary>
    /// An event which is used to notify the calling code that a BDA
    /// upgrade is required.
    /// </summary>
    private readonly AutoResetEvent changeEvent;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="versionChange">An interface to check if a BDA upgrade is
    /// required.</param>
    /// 
    /// <param name="checkInterval">Interval (in ms) between checking if a BDA
    /// upgrade is required.</param>
    public MarketDataVersionChangeCheck(IMarketDataVersionChange versionChange,
      double checkInterval)
    {
      // The timer is started below before changeEvent is assigned, so an elapsed tick on a very
      // short interval could in principle reach the handler first.
      this.versionChange = versionChange;

      this.checkTimer = new System.Timers.Timer(checkInterval);
      this.checkTimer.Elapsed +=
        new ElapsedEventHandler(this.CheckTimer_Elapsed);
      
      // AutoReset keeps the check repeating until a change is seen; the handler then disables the
      // timer so the prompt appears once.
      this.checkTimer.AutoReset = true;
      this.checkTimer.Enabled = true;

      this.changeEvent = new AutoResetEvent(false);
    }

    /// <summary>
    /// Accessor for the changeEvent.
    /// </summary>
    public AutoResetEvent ChangeEvent
    {
      get { return this.changeEvent; }
    }
    
    /// <summary>
    /// Event handler which is called when the checkTimer elapses.
    /// </summary>
    /// <param name="sender">Object calling this method.</param>
    /// <param name="e">Not used.</param>
    private void CheckTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      if (this.versionChange.VersionChanged)
      {
        // Disabled before the blocking message box, otherwise further ticks would run on pool
        // threads and stack up more prompts while the user has not yet pressed OK.
        this.checkTimer.Enabled = false;

        MessageBox.Show(
          "Please save your work and exit Excel. Press OK when finished.",
          "Excel shutdown required",
          MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        // Signalled only after the user presses OK, so a waiter proceeds only once the user has
        // been told to close the spreadsheet. AutoResetEvent releases a single waiter and then
        // resets.
        this.changeEvent.Set();
      }
    }
  }
}
