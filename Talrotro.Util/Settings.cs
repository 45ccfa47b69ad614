using System;
using System.Globalization;
using Microsoft.Win32;

namespace Talrotro.Util
{
	/// <summary>
	/// A setting that can be read.
	/// </summary>
	public interface ISettingReader<T>
	{
		T Value { get; }
	}

	/// <summary>
	/// A setting that can be read and changed; <see cref="Updated"/> tells of each change.
	/// </summary>
	public interface ISetting<T> : ISettingReader<T>
	{
		new T Value { get; set; }

		event Action<T> Updated;
	}

	/// <summary>
	/// A setting with the value it reads as when nothing is stored.
	/// </summary>
	public interface ISettingDefault<T> : ISetting<T>
	{
		T DefaultValue { get; }
	}

	/// <summary>
	/// A setting stored as one registry value. A missing key or value reads as the default. A stored
	/// value is converted to T through the load function when one is given, else by the default
	/// conversion, which throws FormatException (or ArgumentException for an enum) when the stored
	/// text doesn't fit T.
	/// </summary>
	public class PersistentSettingRegistry<T> : ISettingDefault<T>
	{
		private readonly RegistryKey _hive;
		private readonly string _subKey;
		private readonly string _valueName;
		private readonly T _defaultValue;
		private readonly Func<T, object> _store;
		private readonly Func<object, T> _load;

		public PersistentSettingRegistry(RegistryKey hive, string subKey, string valueName, T defaultValue)
			: this(hive, subKey, valueName, defaultValue, null, null)
		{
		}

		public PersistentSettingRegistry(RegistryKey hive, string subKey, string valueName, T defaultValue,
			Func<T, object> store, Func<object, T> load)
		{
			_hive = hive;
			_subKey = subKey;
			_valueName = valueName;
			_defaultValue = defaultValue;
			_store = store ?? StoreDefault;
			_load = load ?? LoadDefault;
		}

		public event Action<T> Updated;

		public T DefaultValue
		{
			get { return _defaultValue; }
		}

		public T Value
		{
			get
			{
				object stored;
				using (RegistryKey key = _hive.OpenSubKey(_subKey, false))
				{
					stored = key == null ? null : key.GetValue(_valueName);
				}
				return stored == null ? _defaultValue : _load(stored);
			}
			set
			{
				using (RegistryKey key = _hive.CreateSubKey(_subKey))
				{
					key.SetValue(_valueName, _store(value));
				}
				Action<T> updated = Updated;
				if (updated != null)
				{
					updated(value);
				}
			}
		}

		private static object StoreDefault(T value)
		{
			if (value is int || value is string)
			{
				return value;
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static T LoadDefault(object stored)
		{
			if (typeof(T).IsEnum)
			{
				return (T)Enum.Parse(typeof(T), stored.ToString(), true);
			}
			return (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A setting that reads as a default where reading the setting it wraps fails with an
	/// exception of one type, such as a stored text that doesn't parse.
	/// </summary>
	public class SettingSafe<T, TException> : ISetting<T> where TException : System.Exception
	{
		private readonly ISetting<T> _setting;
		private readonly T _defaultValue;

		public SettingSafe(ISetting<T> setting, T defaultValue)
		{
			_setting = setting;
			_defaultValue = defaultValue;
		}

		public event Action<T> Updated
		{
			add { _setting.Updated += value; }
			remove { _setting.Updated -= value; }
		}

		public T Value
		{
			get
			{
				try
				{
					return _setting.Value;
				}
				catch (TException)
				{
					return _defaultValue;
				}
			}
			set { _setting.Value = value; }
		}
	}
}
