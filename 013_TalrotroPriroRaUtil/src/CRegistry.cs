using System;
using Microsoft.Win32;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Settings of the terminal and of the local communication agent, read from the registry
	/// under HKEY_LOCAL_MACHINE\Software\Talrotro L.P.: the user's identity ("User Info"), the MAC
	/// key, and the agent's port and folder ("BBComm\Parameters"). A missing value reads as its
	/// default.
	/// </summary>
	public static class CRegistry
	{
		internal const string RootKey = @"Software\Talrotro L.P.";
		private const string UserInfoKey = RootKey + @"\User Info";
		private const string BBCommKey = RootKey + @"\BBComm\Parameters";

		/// <summary>The agent's port when the registry names none.</summary>
		public const int DefaultBBCommPort = 8194;

		private static int _bbcommPortOverride;

		public static int UUID
		{
			get { return ReadInt(UserInfoKey, "USERUUID", -1); }
		}

		public static int UserNumber
		{
			get { return ReadInt(UserInfoKey, "User Number", 0); }
		}

		public static int SerialNumber
		{
			get { return ReadInt(UserInfoKey, "Serial Number", -1); }
		}

		public static int NodeId
		{
			get { return ReadInt(UserInfoKey, "Node ID", -1); }
		}

		/// <summary>
		/// True on a terminal machine, which has a serial number in its user info.
		/// </summary>
		public static bool SerialNumberIsAvailable
		{
			get { return Read(UserInfoKey, "Serial Number") != null; }
		}

		/// <summary>
		/// The key of the message authenticity check, or null when the machine has none.
		/// </summary>
		public static byte[] MACKey
		{
			get { return Read(UserInfoKey, "MAC Key") as byte[]; }
		}

		/// <summary>
		/// True in a remote (terminal services) session, where the agent's port can be remapped.
		/// </summary>
		public static bool IsThisPossiblyACitrixEnvironment
		{
			get
			{
				string session = Environment.GetEnvironmentVariable("SESSIONNAME");
				return session != null && (session.StartsWith("ICA", StringComparison.OrdinalIgnoreCase) ||
				                           session.StartsWith("RDP", StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>
		/// The agent's TCP port. A value set here (the port a remapped agent reports) holds for
		/// this process and is not written to the registry.
		/// </summary>
		public static int BBCommPort
		{
			get { return _bbcommPortOverride > 0 ? _bbcommPortOverride : ReadInt(BBCommKey, "Port", DefaultBBCommPort); }
			set { _bbcommPortOverride = value; }
		}

		/// <summary>
		/// The folder that holds the agent's executable.
		/// </summary>
		public static string BBCommPath
		{
			get { return Read(BBCommKey, "Path") as string ?? AppDomain.CurrentDomain.BaseDirectory; }
		}

		private static object Read(string keyName, string valueName)
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName, false))
				{
					return key == null ? null : key.GetValue(valueName);
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning, "CRegistry: cannot read {0}\\{1}: {2}", keyName, valueName, ex.Message);
				return null;
			}
		}

		private static int ReadInt(string keyName, string valueName, int defaultValue)
		{
			object value = Read(keyName, valueName);
			try
			{
				return value == null ? defaultValue : Convert.ToInt32(value);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
		}
	}
}
