/*
 * Declares the contract that turns a service code and a HostOrderReader into a Message.
 */
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.BBCommProtocol
{
	public interface IMessageFactory 
	{
		Message CreateMessage(int serviceCode,HostOrderReader reader);
	}
}
