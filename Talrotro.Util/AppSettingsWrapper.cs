using System;
using System.Collections.Specialized;
using System.Configuration;

namespace Talrotro.Util
{
	/// <summary>
	/// The application settings that code of this thread reads: the program's own, or for a while
	/// another set.
	/// </summary>
	public static class AppSettingsWrapper
	{
		[ThreadStatic]
		private static NameValueCollection _settings;

		public static NameValueCollection AppSettings
		{
			get { return _settings ?? ConfigurationManager.AppSettings; }
		}

		/// <summary>
		/// Reads these settings (null: the program's own) until the result is disposed, which
		/// brings back the ones read before.
		/// </summary>
		public static IDisposable Set(NameValueCollection settings)
		{
			NameValueCollection previous = _settings;
			_settings = settings;
			return new Restore(previous);
		}

		private sealed class Restore : IDisposable
		{
			private readonly NameValueCollection _previous;

			public Restore(NameValueCollection previous)
			{
				_previous = previous;
			}

			public void Dispose()
			{
				_settings = _previous;
			}
		}
	}
}
