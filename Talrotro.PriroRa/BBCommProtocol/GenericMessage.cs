using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;


namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Summary description for GenericMessage.
	/// </summary>
	public class GenericMessage : ShortHeaderMessage
	{
		/// <summary>
		/// Adds nothing to ShortHeaderMessage; the non-public constructor lets the factory create
		/// it through Activator.CreateInstance.
		/// </summary>
		internal GenericMessage() : base()
		{
		}
	}
}
