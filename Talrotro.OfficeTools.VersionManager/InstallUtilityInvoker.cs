/*
 * Drives install-time helpers for a version folder: native functions in bbxlinst.dll that check or
 * end processes using given controls, and instadd.exe for add-in registration. The constructor
 * loads the DLL by full path from appLocation, so later DllImport calls by bare name bind to that
 * loaded copy. Every native call gets a WiseDllCallParams built by InitParam with the stored
 * window handle and a method-specific lpszParam.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Talrotro.OfficeTools.VersionManager
{
	public class InstallUtilityInvoker
	{
		private readonly IntPtr parent;
		private readonly String appLocation;

		public InstallUtilityInvoker(IntPtr parent, String appLocation)
		{
			this.parent = parent;
			this.appLocation = appLocation;

			var libLocation = Path.Combine(this.appLocation, "bbxlinst.dll");
			// A zero handle means the load failed; the constructor throws at once rather than let
			// later native calls fail on a missing module.
			int result = LoadLibrary(libLocation);
			if (result == 0)
			{
				throw new InvalidOperationException("Failed to load bbxlinst.dll at: " + this.appLocation);
			}
		}

		[DllImport("kernel32", CharSet = CharSet.Ansi)]
		private static extern int LoadLibrary(string librayName);

		[DllImport("bbxlinst", CharSet = CharSet.Ansi)]
		private static extern bool CheckBLPControlsUse(ref WiseDllCallParams wiseParams);

		[DllImport("bbxlinst", CharSet = CharSet.Ansi)]
		private static extern bool CheckControlsUse(ref WiseDllCallParams wiseParams);

		[DllImport("bbxlinst", CharSet = CharSet.Ansi)]
		private static extern bool Kill(ref WiseDllCallParams wiseParams);

		[DllImport("bbxlinst", CharSet = CharSet.Ansi)]
		private static extern bool KillRtdServer(ref WiseDllCallParams wiseParams);

		public bool IsBLPControlsInUse(bool showDialog)
		{
			var wiseParams = InitParam(parent);

			// The dialog flag travels as "1" or "0" in lpszParam.
			wiseParams.lpszParam = showDialog ? "1" : "0";

			return CheckBLPControlsUse(ref wiseParams);
		}

		public bool IsControlInUse(bool showDialog, params String[] modules)
		{
			var wiseParams = InitParam(parent);

			wiseParams.lpszParam = showDialog ? "1" : "0";

			// Module names are appended after the flag with "|" between names but not after the
			// flag: showDialog true with "a" and "b" gives "1a|b".
			bool first = true;

			foreach (var module in modules)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					wiseParams.lpszParam += "|";
				}

				wiseParams.lpszParam += module;
			}

			return CheckControlsUse(ref wiseParams);
		}

		public bool Kill(String name)
		{
			var wiseParams = InitParam(parent);

			wiseParams.lpszParam = name;

			return Kill(ref wiseParams);
		}

		public bool KillRtdServer()
		{
			var wiseParams = InitParam(parent);

			return KillRtdServer(ref wiseParams);
		}

		/// <summary>
		/// Runs instadd.exe hidden and waits for it to exit. The arguments are the quoted add-in
		/// path, then "all", then " U" when uninstalling, giving for example "\"x.xla\" all U".
		/// Success means exit code 0.
		/// </summary>
		public bool InstallAddIn(String addIn, bool install)
		{
			var processInfo = new ProcessStartInfo();
			processInfo.FileName = Path.Combine(appLocation, @"instadd.exe");
			processInfo.WindowStyle = ProcessWindowStyle.Hidden;

			var builder = new StringBuilder();
			builder.Append(String.Format("\"{0}\"", addIn));
			builder.Append(" all");

			if (!install)
			{
				builder.Append(" U");
			}

			processInfo.Arguments = builder.ToString();

			var process = Process.Start(processInfo);
			process.WaitForExit();

			return (process.ExitCode == 0);
		}

		/// <summary>
		/// Only hWnd carries caller data; lpszParam starts empty and is set by the methods that
		/// pass an argument.
		/// </summary>
		private static WiseDllCallParams InitParam(IntPtr parent)
		{
			return new WiseDllCallParams
			       	{
			       		wStructLen = 1,
			       		hWnd = parent,
			       		wMaxReplaces = 0,
			       		wRepNameWidth = 0,
			       		wRepStrWidth = 0,
			       		wCurrReps = 0,
			       		lpszRepName = String.Empty,
			       		lpszRepStr = String.Empty,
			       		bRunMode = 0,
			       		fLogFile = IntPtr.Zero,
			       		lpszParam = String.Empty
			       	};
		}

		/// <summary>
		/// Field order and the U4/LPStr marshalling fix the native layout: strings go as ANSI char
		/// pointers and counts as unsigned 32-bit values, so reordering or retyping fields changes
		/// what the DLL reads.
		/// </summary>
		private struct WiseDllCallParams
		{
			[MarshalAs(UnmanagedType.U4)]
			public Int32 wStructLen;
			public IntPtr hWnd;
			[MarshalAs(UnmanagedType.U4)]
			public Int32 wMaxReplaces;
			[MarshalAs(UnmanagedType.U4)]
			public Int32 wRepNameWidth;
			[MarshalAs(UnmanagedType.U4)]
			public Int32 wRepStrWidth;
			[MarshalAs(UnmanagedType.U4)]
			public Int32 wCurrReps;
			[MarshalAs(UnmanagedType.LPStr)]
			public String lpszRepName;
			[MarshalAs(UnmanagedType.LPStr)]
			public String lpszRepStr;
			[MarshalAs(UnmanagedType.U4)]
			public Int32 bRunMode;
			public IntPtr fLogFile;
			[MarshalAs(UnmanagedType.LPStr)]
			public String lpszParam;
		}
	}
}
