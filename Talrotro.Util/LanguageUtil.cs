using System;
using System.Globalization;
using System.IO;

namespace Talrotro.Util
{
	/// <summary>
	/// The languages the program's texts are translated to.
	/// </summary>
	public static class LanguageUtil
	{
		/// <summary>
		/// The culture, of a culture name or its parent language, that has translated texts beside
		/// the program (a folder of satellite assemblies), or "" where the texts are the program's own.
		/// </summary>
		public static string GetCultureLanguage(string cultureName)
		{
			string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
			for (CultureInfo culture = CultureInfo.GetCultureInfo(cultureName ?? string.Empty); culture.Name.Length > 0; culture = culture.Parent)
			{
				if (Directory.Exists(Path.Combine(baseDirectory, culture.Name)))
					return culture.Name;
			}
			return string.Empty;
		}
	}
}
