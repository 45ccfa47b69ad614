/*
 * Schedules update checks for a host menu plug-in and installs the waiting version on request.
 * Timer ticks arrive in CheckForUpdate, which re-invokes itself on the parent form's thread. It
 * then announces a differing waiting version through NotifyForm tray messages and reschedules
 * itself one day ahead. Each scheduled time is saved in checkForUpdateTime, so a restart resumes
 * it. Clicking an 'update available' message runs DoUpdate, which swaps add-ins through
 * InstallUtilityInvoker, records the new version and exits the application. Start must run before
 * Stop and before any check, because both use checkTimer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Windows.Forms;
using Talrotro.OfficeTools.UIProcess;
using Talrotro.OfficeTools.VersionManager.Properties;
using Talrotro.Util;
using Microsoft.Win32;
using NLog;
using Thread=System.Threading.Thread;
using Timer=System.Timers.Timer;

namespace Talrotro.OfficeTools.VersionManager
{
	public class BrivelorVersionCheck : IUIServerMenuPlugIn
	{
		/// <summary>
		/// Sent with each tray message; the label-click handler casts notifyForm.Context to this
		/// type, and only Available starts an update.
		/// </summary>
		private enum NotifyType
		{
			Available = 0,
			Other = 1
		}

		private const String BXLACHECK_TAG = "BrivelorVersionCheck:";
		private const String BXLACHECK_LOG = "BrivelorVersionCheck:{0}";
		private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

		private readonly NotifyForm notifyForm;
		private readonly Form parent;
		private readonly EventHandler trigger;
		private readonly ISetting<bool> checkForUpdateSetting;
		private readonly ISetting<String> checkForUpdateTime;
		private readonly BrivelorVersionComparer comparer;
		private readonly IBrivelorVersionRetriever pathRetriever;
		/// <summary>
		/// In seconds: 10 is the fallback delay when there is no usable stored time, and 86400 is
		/// one day.
		/// </summary>
		private readonly int defaultCheckTime = 10;
		private readonly int oneDayCheckTime = 60*60*24;
		private Timer checkTimer;

		public BrivelorVersionCheck(
			Form parent, ISetting<bool> checkForUpdateSetting, ISetting<String> checkForUpdateTime,
			IBrivelorVersionRetriever versionRetriever, IBrivelorVersionRetriever pathRetriever)
		{
			notifyForm = new NotifyForm();
			notifyForm.labelClicked += notifyForm_labelClicked;
			this.parent = parent;
			trigger = CheckForUpdate;
			this.checkForUpdateSetting = checkForUpdateSetting;
			this.checkForUpdateTime = checkForUpdateTime;
			comparer = new BrivelorVersionComparer(versionRetriever);
			this.pathRetriever = pathRetriever;
		}

		/// <summary>
		/// Disposes any earlier timer first, so repeated calls don't leave the old one running.
		/// </summary>
		public void Start()
		{
			if (checkTimer != null)
			{
				checkTimer.Dispose();
			}

			checkTimer = new Timer();
			checkTimer.Elapsed += CheckForUpdate;

			TimerStart();
		}

		public void Stop()
		{
			checkTimer.Stop();
			checkTimer.Dispose();
		}

		/// <summary>
		/// True when checks are enabled or an update is waiting; in the second case it also
		/// switches the setting on, so reading this property can persist a change.
		/// </summary>
		public bool DisplayAsMenu
		{
			get
			{
				bool checkForUpdateValue = checkForUpdateSetting.Value;
				bool displayAsMenu = checkForUpdateValue || comparer.IsUpdateWaiting;

				if (displayAsMenu && !checkForUpdateValue)
				{
					checkForUpdateSetting.Value = true;
				}

				return displayAsMenu;
			}
		}

		public String TriggerText
		{
			get { return Resources.CheckForUpdate; }
		}

		public EventHandler Trigger
		{
			get { return trigger; }
		}

		public void CheckForUpdate(Object sender, EventArgs args)
		{
			// Timer callbacks come from a thread-pool thread, so the same handler is re-entered on
			// the UI thread with this object as sender, which marks it as the timer's check; any
			// other sender is the host's menu, a user's request.
			if (sender == checkTimer)
			{
				parent.Invoke(Trigger, new Object[] { this, args });
				return;
			}

			// Only the re-entered timer path passes this object as sender.
			bool userAction = (sender != this);
			bool alreadyActive = notifyForm.Visible;

			// A user request while a message is showing does nothing. Otherwise a showing message
			// is replaced, a waiting update is announced, and 'no updates' is shown only to a
			// user.
			if (!userAction || !alreadyActive)
			{
				if (alreadyActive)
				{
					notifyForm.Dismiss();
				}

				if (comparer.IsUpdateWaiting)
				{
					LOGGER.Trace(BXLACHECK_LOG, "Waiting version detected " + comparer.Waiting);
					notifyForm.DisplayTrayMessage(Resources.UpdateAvailable, NotifyType.Available);
				}
				else if (userAction)
				{
					notifyForm.DisplayTrayMessage(Resources.NoUpdates, NotifyType.Other);
				}
			}

			// Runs on every path, including an ignored user request, so the next scheduled check
			// moves to one day from now.
			TimerReset(oneDayCheckTime);
		}

		/// <summary>
		/// An unparsable stored time gives a 10-second delay; the three caught failures are logged
		/// and leave the timer stopped and disposed.
		/// </summary>
		private void TimerStart()
		{
			try
			{
				var time = DateTime.Parse(checkForUpdateTime.Value, DateTimeFormatInfo.InvariantInfo);
				TimerInterval(time);

				checkTimer.Start();
			}
			catch (FormatException)
			{
				TimerInterval(defaultCheckTime);

				checkTimer.Start();
			}
			catch (UnauthorizedAccessException ex)
			{
				LOGGER.TraceException(BXLACHECK_LOG, ex);
				Stop();
			}
			catch (ArgumentOutOfRangeException ex)
			{
				LOGGER.TraceException(BXLACHECK_LOG, ex);
				Stop();
			}
			catch (SecurityException ex)
			{
				LOGGER.TraceException(BXLACHECK_LOG, ex);
				Stop();
			}
		}

		private void TimerInterval(int seconds)
		{
			DateTime next = DateTime.Now + TimeSpan.FromSeconds(seconds);
			checkForUpdateTime.Value = next.ToString(DateTimeFormatInfo.InvariantInfo);
			checkTimer.Interval = seconds*1000;
		}

		/// <summary>
		/// A time that is now or already past becomes now plus 10 seconds; a stored time two hours
		/// ahead gives an Interval of 7,200,000 ms.
		/// </summary>
		private void TimerInterval(DateTime next)
		{
			DateTime current = DateTime.Now;
			if (next <= current)
			{
				next = current + TimeSpan.FromSeconds(defaultCheckTime);
			}

			TimeSpan interval = next - current;
			checkForUpdateTime.Value = next.ToString(DateTimeFormatInfo.InvariantInfo);
			checkTimer.Interval = interval.TotalSeconds*1000;
		}

		private void TimerReset(int seconds)
		{
			checkTimer.Stop();
			TimerInterval(seconds);
			checkTimer.Start();
		}

		private void notifyForm_labelClicked(Object sender, EventArgs e)
		{
			var type = (NotifyType) notifyForm.Context;

			if (type == NotifyType.Available)
			{
				DoUpdate();
			}
			else
			{
				notifyForm.Dismiss();
			}
		}

		/// <summary>
		/// Any failed step reports failure and returns before anything is recorded; a load failure
		/// in the InstallUtilityInvoker constructor throws out of this method.
		/// </summary>
		private void DoUpdate()
		{
			LOGGER.Trace(BXLACHECK_LOG, "Version Update Started");

			String waitingStr = pathRetriever.Waiting();

			if (waitingStr == String.Empty)
			{
				LOGGER.Error(BXLACHECK_LOG, "Invalid waiting path detected");
				UpdateFailed();
				return;
			}

			var installUtility = new InstallUtilityInvoker(IntPtr.Zero, waitingStr);

			if (installUtility.IsBLPControlsInUse(true))
			{
				LOGGER.Error(BXLACHECK_LOG, "User did not terminate environment");
				UpdateFailed();
				return;
			}

			installUtility.KillRtdServer();

			if (installUtility.IsControlInUse(true, "talrotro.rtd.ipc.interop"))
			{
				LOGGER.Error(BXLACHECK_LOG, "User did not terminate rtd server");
				UpdateFailed();
				return;
			}

			String xla = Path.Combine(waitingStr, "talrotroui.xla");

			// Two uninstall passes, then an install whose exit code alone decides success.
			installUtility.InstallAddIn(xla, false);

			installUtility.InstallAddIn(xla, false);

			if (!installUtility.InstallAddIn(xla, true))
			{
				LOGGER.Error(BXLACHECK_LOG, "Failed to register new addin");
				UpdateFailed();
				return;
			}

			// Points the per-user Run entry at the new folder's executable, so Windows starts it
			// at the next logon.
			RegistryKey shellKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
			
			shellKey.SetValue("CLRHost", Path.Combine(waitingStr, "bbxlcmd.exe"));

			// Both retrievers copy waiting into current, so the next comparison finds no update.
			pathRetriever.Updated();
			comparer.Updated();
			notifyForm.Dismiss();
			LOGGER.Trace(BXLACHECK_LOG, "Version Update Completed");

			notifyForm.DisplayTrayMessage(Resources.UpdateSuccess, NotifyType.Other);

			Thread.Sleep(5000); // Wait for message

			Application.Exit();
		}

		private void UpdateFailed()
		{
			notifyForm.DisplayTrayMessage(Resources.UpdateFailed, NotifyType.Other);
			LOGGER.Trace(BXLACHECK_LOG, "Version Update Failed");
		}
	}
}
