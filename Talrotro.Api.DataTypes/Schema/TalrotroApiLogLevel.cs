using System;

namespace Talrotro.Api.DataTypes.Schema
{
	/// <summary>
	/// Enum to indicate the type of logging options available.
	/// </summary>
	[Serializable()]
	[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.3038")]
	[System.Xml.Serialization.XmlType(Namespace = "urn:talrotro.api.configuration")]
	public enum TalrotroApiLogLevel : int
	{
		/// <summary>
		/// The "higher-level" to set to Off state the logging capabilities
		/// </summary>
        Off = 0,
		/// <summary>
		/// The "lowest-level" which indicates an error has occurred
		/// </summary>
		Error = 1,
		/// <summary>
		/// The "higher-level" which indicates a warning has occurred
		/// </summary>
		Warning = 2,
		/// <summary>
		/// The "higher-level" which indicates messages are Informational in nature
		/// </summary>
		Info = 3,
		/// <summary>
		/// The "lowest-level" which indicates messages will include maximum stream of Informational messages
		/// </summary>
		Verbose = 4
	}
}
