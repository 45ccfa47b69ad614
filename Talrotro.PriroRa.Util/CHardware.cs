using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Facts about the worker computer's hardware.
	/// </summary>
	public static class CHardware
	{
		/// <summary>
		/// Gets the IP addresses (IPv4 and IPv6) assigned to this machine's network interfaces, as strings.
		/// </summary>
		public static string[] IpAddresses
		{
			get
			{
				var addresses = new List<string>();
				foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
				{
					foreach (var unicast in nic.GetIPProperties().UnicastAddresses)
					{
						var family = unicast.Address.AddressFamily;
						if (family == AddressFamily.InterNetwork || family == AddressFamily.InterNetworkV6)
						{
							addresses.Add(unicast.Address.ToString());
						}
					}
				}
				return addresses.ToArray();
			}
		}
	}
}
