// Stand-in for the smart-client host (Talrotro.SmartClient.RemoteServices), the desktop program
// that hosts the office tools and runs the local web proxy. It can't be had here, and no such host
// runs on this machine: asking for its proxy addresses fails, as it does on a desktop without the
// host, so callers fall back to their configured port.
using System;

namespace Talrotro.SmartClient.RemoteServices
{
    public class ProxyUrls
    {
        public ProxyUrls(Uri secure)
        {
            Secure = secure;
        }

        public Uri Secure { get; private set; }
    }

    public static class SmartHost
    {
        public static ProxyUrls ProxyUrls
        {
            get { throw new InvalidOperationException("No smart-client host runs on this machine."); }
        }
    }
}
