using System;
using System.Diagnostics;
using System.IO;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Process look-ups on the local machine.
	/// </summary>
	public static class Win32Import
	{
		/// <summary>
		/// True when a process runs whose name is this file name, with or without its extension.
		/// A program that a runtime host runs (as Mono runs a .exe, where the process is named
		/// after the host) is found by the program file on its command line.
		/// </summary>
		public static bool FindProcessByName(string fileName)
		{
			string name = Path.GetFileNameWithoutExtension(fileName);
			foreach (Process p in Process.GetProcesses())
			{
				try
				{
					if (string.Equals(p.ProcessName, name, StringComparison.OrdinalIgnoreCase) ||
					    string.Equals(p.ProcessName, fileName, StringComparison.OrdinalIgnoreCase) ||
					    RunsProgram(p.Id, fileName))
					{
						return true;
					}
				}
				catch (InvalidOperationException)
				{
					// the process ended while we looked
				}
				finally
				{
					p.Dispose();
				}
			}
			return false;
		}

		private static bool RunsProgram(int processId, string fileName)
		{
			string cmdline = "/proc/" + processId + "/cmdline";
			if (!File.Exists(cmdline))
				return false;
			try
			{
				string[] args = File.ReadAllText(cmdline).Split('\0');
				// The host itself is args[0]; the program it runs comes before the program's own
				// arguments, so only the first arguments that aren't options are looked at.
				for (int i = 1; i < args.Length && i < 4; i++)
				{
					if (args[i].StartsWith("-"))
						continue;
					return string.Equals(Path.GetFileName(args[i]), fileName, StringComparison.OrdinalIgnoreCase);
				}
			}
			catch (IOException)
			{
				// the process ended while we looked
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}
	}
}
