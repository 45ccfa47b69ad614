using System;
using System.Reflection;

namespace Talrotro.OfficeTools.BuildInfo
{
	/// <summary>
	/// Utility class to get generic build information from the API assemblies.
	/// </summary>
	public static class BuildInfoUtil
	{
		/// <summary>
		/// Gets the version information for the current assembly, from the assembly's meta data
		/// </summary>
		/// <value>The version information for the current assembly.</value>
		public static Version Version
		{
			get
			{
				// GetExecutingAssembly is this library, not the calling add-in, so all values
				// describe this assembly.
				var asm = Assembly.GetExecutingAssembly();
				return asm.GetName().Version;
			}
		}

		/// <summary>
		/// Gets the description of the current assembly from assembly meta data.
		/// </summary>
		/// <value>The description of the current assembly.</value>
		public static string Description
		{
			get
			{
				var asm = Assembly.GetExecutingAssembly();
				// GetCustomAttribute returns null when the attribute is absent, which would throw
				// on the next line.
				var desc = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyDescriptionAttribute));
				return desc.Description;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this assembly denotes a Market Data API build.
		/// </summary>
		/// <value>
		///     <c>true</c> if this assembly is a Market Data assembly; otherwise, <c>false</c>.
		///   </value>
		/// <remarks>
		/// Use custom AssemblyTrademarkAttribute "MarketData" to
		/// mark the Market Data builds.
		/// </remarks>
		public static bool IsMarketDataBuild
		{
			get
			{
				var asm = Assembly.GetExecutingAssembly();
				// Null when the assembly has no trademark attribute, which throws here.
				var info = (AssemblyTrademarkAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTrademarkAttribute));
				// The string comparison is ordinal and case-sensitive, so "marketdata" does not
				// count.
				return info.Trademark == "MarketData";
			}
		}

	}
}
