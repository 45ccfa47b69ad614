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
		/// </summary>
		public static bool FindProcessByName(string fileName)
		{
			string name = Path.GetFileNameWithoutExtension(fileName);
			foreach (Process p in Process.GetProcesses())
			{
				try
				{
					if (string.Equals(p.ProcessName, name, StringComparison.OrdinalIgnoreCase) ||
					    string.Equals(p.ProcessName, fileName, StringComparison.OrdinalIgnoreCase))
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
	}
}
