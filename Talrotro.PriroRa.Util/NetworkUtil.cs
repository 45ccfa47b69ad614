using System;
using System.Net;
using System.Net.Sockets;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Provides utility functions related to worker computer networking configuration.
	/// </summary> 
	public sealed class NetworkUtil
	{
		private NetworkUtil()
		{
		}

		#region properties

		/// <summary>
		/// Returns a string representation of all IP address assigned to the current machine.
		/// </summary>
		/// <returns>An array of IP addresses represented as strings.</returns>
		public static string[] MachineIPAddresses
		{
			get
			{
				return CHardware.IpAddresses;
    		}
		}

		/// <summary>
		/// Returns an array of local IP addresses.
		/// </summary>
		public static IPAddress[] LocalIPAddresses
		{
			get
			{
				string strHostName = Dns.GetHostName();
                // Does a DNS lookup each time the property is read.
                IPHostEntry hp = Dns.GetHostEntry(strHostName);
				return hp.AddressList;
			}
		}

		/// <summary>
		/// Gets the 32 bit Ipv4 address.
		/// </summary>
		/// <param name="address">The address.</param>
		/// <returns></returns>
		public static Int32 GetIPv4Address(IPAddress address)
		{
			IPAddress ip = address != null ? address : Array.Find(LocalIPAddresses, a => a.AddressFamily == AddressFamily.InterNetwork);
			if (ip.IsIPv4MappedToIPv6)
				ip = ip.MapToIPv4();
			byte[] bytearraay_IP = ip.GetAddressBytes();
			int IntegerValue32bit = BitConverter.ToInt32(bytearraay_IP, 0);
			return IntegerValue32bit;
		}
		#endregion
	}
}
