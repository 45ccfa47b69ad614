using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Office.Interop.Excel;

namespace Talrotro.Util
{
	/// <summary>
	/// Finds the spreadsheet instances registered in the system's running object table by the
	/// display name they are registered under (a workbook's path, or a name holding an instance's
	/// cookie).
	/// </summary>
	public static class RunningTableUtil
	{
		[DllImport("ole32.dll")]
		private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable rot);

		[DllImport("ole32.dll")]
		private static extern int CreateBindCtx(int reserved, out IBindCtx bindContext);

		/// <summary>The first spreadsheet whose registered name passes the test, or null.</summary>
		public static Application Find(Predicate<string> displayName)
		{
			IRunningObjectTable rot;
			IBindCtx bindContext;
			IEnumMoniker monikers;
			try
			{
				Marshal.ThrowExceptionForHR(GetRunningObjectTable(0, out rot));
				Marshal.ThrowExceptionForHR(CreateBindCtx(0, out bindContext));
			}
			catch (DllNotFoundException ex)
			{
				throw new InvalidOperationException("This machine has no running object table", ex);
			}
			rot.EnumRunning(out monikers);
			IMoniker[] moniker = new IMoniker[1];
			while (monikers.Next(1, moniker, IntPtr.Zero) == 0)
			{
				string name;
				moniker[0].GetDisplayName(bindContext, null, out name);
				if (name != null && displayName(name))
				{
					object instance;
					rot.GetObject(moniker[0], out instance);
					Application application = instance as Application;
					if (application != null)
						return application;
				}
			}
			return null;
		}

		/// <summary>
		/// Runs an action on the spreadsheet registered under a workbook's path, then lets it go.
		/// </summary>
		public static void RentExcelInstance(string excelPath, Action<Application> action)
		{
			Application application = Find(name => string.Equals(name, excelPath, StringComparison.OrdinalIgnoreCase));
			if (application == null)
				throw new InvalidOperationException("No spreadsheet is registered for " + excelPath);
			try
			{
				action(application);
			}
			finally
			{
				if (Marshal.IsComObject(application))
					Marshal.ReleaseComObject(application);
			}
		}
	}

	/// <summary>
	/// Calls to the macros of the office tools' spreadsheet add-in.
	/// </summary>
	public static class ExcelUtilVba
	{
		/// <summary>Rebuilds the add-in's menus.</summary>
		public static void RefreshMenu(Application application)
		{
			application.Run("RefreshMenu");
		}

		/// <summary>Activates the active cell again, so that the spreadsheet looks at it anew.</summary>
		public static void ActivateActiveCell(Application application)
		{
			application.Run("ActivateActiveCell");
		}

		/// <summary>Turns the spreadsheet's recognition of smart tags on or off.</summary>
		public static void SetSTRecognize(Application application, bool recognize)
		{
			application.Run("SetSTRecognize", recognize);
		}

		/// <summary>Whether the spreadsheet recognizes smart tags; false where it can't tell.</summary>
		public static bool GetSTRecognize(Application application)
		{
			return Convert.ToBoolean(application.Run("GetSTRecognize"));
		}
	}
}
