using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Settings of the terminal and of the local communication agent, read from the registry
	/// under HKEY_LOCAL_MACHINE\Software\Talrotro L.P.: the user's identity ("User Info"), the MAC
	/// key, the agent's port and folder ("BBComm\Parameters") and the field tables ("Field Table").
	/// A missing value reads as its default.
	/// </summary>
	public static class CRegistry
	{
		private const string UserInfoKey = BaseRegistryKey.RootKeyName + @"\User Info";
		private const string BBCommKey = BaseRegistryKey.RootKeyName + @"\BBComm\Parameters";
		private const string FieldTableKey = BaseRegistryKey.RootKeyName + @"\Field Table";
		private const string ProductVersionsKey = BaseRegistryKey.RootKeyName + @"\Product Versions";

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

		/// <summary>
		/// The field table file (bbfields.tbl) the registry names; else the one in the api folder
		/// beside the program, when there is one; else null.
		/// </summary>
		public static string BBFieldsTbl
		{
			get
			{
				string shipped = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "api"), "bbfields.tbl");
				return Read(FieldTableKey, "Path Name") as string ?? (File.Exists(shipped) ? shipped : null);
			}
		}

		/// <summary>
		/// The field overrides file, beside the field table.
		/// </summary>
		public static string BBFieldsOvr
		{
			get { return BesideFieldTable("bbfields.ovr"); }
		}

		/// <summary>
		/// The extended field descriptions file, beside the field table.
		/// </summary>
		public static string BBFieldsExt
		{
			get { return BesideFieldTable("bbfields.ext"); }
		}

		/// <summary>
		/// The versions of the installed products, one <see cref="ProductInfo"/> each, from the
		/// registry key "Product Versions": each value is named by its product id and reads
		/// "date,version". Null when the registry holds none.
		/// </summary>
		public static ArrayList ProductVersions
		{
			get
			{
				try
				{
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductVersionsKey, false))
					{
						if (key == null)
							return null;
						ArrayList versions = new ArrayList();
						foreach (string name in key.GetValueNames())
						{
							string[] parts = Convert.ToString(key.GetValue(name)).Split(',');
							int id, date, version;
							if (parts.Length == 2 && int.TryParse(name, out id) && int.TryParse(parts[0], out date) && int.TryParse(parts[1], out version))
								versions.Add(new ProductInfo((ProductInfo.AvailableTalrotroProductIds)id, date, version));
						}
						return versions;
					}
				}
				catch (Exception ex)
				{
					Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning, "CRegistry: cannot read {0}: {1}", ProductVersionsKey, ex.Message);
					return null;
				}
			}
		}

		private static string BesideFieldTable(string fileName)
		{
			string table = BBFieldsTbl;
			return table == null ? null : Path.Combine(Path.GetDirectoryName(table), fileName);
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
