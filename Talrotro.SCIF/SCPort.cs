/*
 * Gets a port number from the port of the smart host's secure proxy URI. If that lookup throws or
 * gives zero, it uses a backup setting instead. The factory sets that backup to a registry setting
 * under the local machine hive.
 */
using Talrotro.SmartClient.RemoteServices;
using Talrotro.Util;
using System;
using Microsoft.Win32;

namespace Talrotro.SCIF
{
    public class SCPort : ISetting<int>
    {
        private readonly ISetting<int> backup;

        public SCPort(ISetting<int> backup)
        {
            this.backup = backup;
        }

        public int Value
        {
            get
            {
                // Zero means no port was found. An exception anywhere in the lookup chain leaves
                // it at zero, so the backup is used.
                int port = 0;
                try
                {
                    ProxyUrls proxyUrls = SmartHost.ProxyUrls;
                    Uri secureUri = proxyUrls.Secure;
                    port = secureUri.Port;
                }
                catch { }

                // For example, a null Secure URI throws inside the try, port stays 0, and
                // backup.Value is returned.
                if (port == 0)
                {
                    port = backup.Value;
                }
                return port;
            }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        public event Action<int> Updated;

    }

    public class SCPortFactory {

        public static ISetting<int> Factory()
        {
            return new SCPort(new PersistentSettingRegistry<int>(Registry.LocalMachine, @"SOFTWARE\Talrotro L.P.\Connection Wizard", "Local HTTP Proxy Port", 8290));
        }
    }
}
