using System;
using Microsoft.Win32;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// An open registry key that is closed on dispose.
	/// </summary>
	public interface IRegistryKey : IDisposable
	{
		/// <summary>The key itself; null when it doesn't exist.</summary>
		RegistryKey Key { get; }

		/// <summary>Opens a sub key of this key; null when either doesn't exist.</summary>
		RegistryKey OpenKey(string name, bool writable);
	}

	/// <summary>
	/// A key under the product's registry root, HKEY_LOCAL_MACHINE\Software\Talrotro L.P.
	/// </summary>
	public class BaseRegistryKey : IRegistryKey
	{
		public const string RootKeyName = @"Software\Talrotro L.P.";

		private readonly RegistryKey _key;

		protected BaseRegistryKey(RegistryKey key)
		{
			_key = key;
		}

		/// <summary>
		/// Opens the product's registry root for reading.
		/// </summary>
		public static IRegistryKey GetBlpRegistryRoot()
		{
			return new BaseRegistryKey(Registry.LocalMachine.OpenSubKey(RootKeyName, false));
		}

		public RegistryKey Key
		{
			get { return _key; }
		}

		public RegistryKey OpenKey(string name, bool writable)
		{
			return _key == null ? null : _key.OpenSubKey(name, writable);
		}

		public void Dispose()
		{
			if (_key != null)
			{
				_key.Close();
			}
		}
	}

	/// <summary>
	/// Marks the hive of a <see cref="TalrotroRegistryKey{THive}"/>: HKEY_LOCAL_MACHINE.
	/// </summary>
	public sealed class HKeyLocalMachine
	{
		internal static RegistryKey Hive
		{
			get { return Registry.LocalMachine; }
		}
	}

	/// <summary>
	/// A key below the product's registry root in the hive THive names. Key is null when the key
	/// doesn't exist.
	/// </summary>
	public class TalrotroRegistryKey<THive> : BaseRegistryKey where THive : class
	{
		public TalrotroRegistryKey(string subKey, bool writable)
			: base(Open(subKey, writable))
		{
		}

		private static RegistryKey Open(string subKey, bool writable)
		{
			string path = RootKeyName + @"\" + subKey;
			RegistryKey hive = HKeyLocalMachine.Hive;
			return writable ? hive.CreateSubKey(path) : hive.OpenSubKey(path, false);
		}
	}
}
