using System;
using System.IO;
using System.Reflection;

namespace Talrotro.OfficeTools.BuildInfo
{
	/// <summary>
	/// This class reads and writes the "apiv" file which holds the current version of the API on this machine.
	/// </summary>
	public class APIVersionInfo
	{
		/// <summary>
		/// Gets or sets a string representing the version of APIL V3 installed on the machine.
		/// </summary>
		/// <value>A string representing the version of APIL V3 installed on the machine.</value>
		/// <remarks>The API version is stored in a text file: "apiv" in the same directory as the executing assembly.</remarks>
		public static string APIVersion
		{
			get
			{
				// Returned when the file is absent or any read fails, so callers always get a
				// string and never an exception.
				var apiVersion = " n/a";
				try
				{
					var file = VersionFile;
					if (File.Exists(file))
					{
						using (var verfile = new StreamReader(file))
						{
							// Only the first line counts; an empty file yields null here.
							apiVersion = verfile.ReadLine();
						}
					}
				}
				catch (Exception)
				{
				}
				return apiVersion;
			}
			set
			{
				// Write failures, such as no write access to the library's folder, are silently
				// ignored.
				try
				{
					var file = VersionFile;
					// StreamWriter truncates any existing file, so the file holds only the latest
					// value.
					using (var verfile = new StreamWriter(file))
					{
						verfile.WriteLine(value);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Gets the name and path of the file that contains the API version number: "apiv" in the same
		/// directory as the executing assembly.
		/// </summary>
		/// <value>The name and path of the file that contains the API version number on this machine.</value>
		private static string VersionFile
		{
			get
			{
				var asm = Assembly.GetExecutingAssembly();
				// Location is the file path this library was loaded from, so the file sits beside
				// it.
				var dir = Path.GetDirectoryName(asm.Location);
				var verfile = Path.Combine(dir, "apiv");
				return verfile;
			}
		}
	}
}
