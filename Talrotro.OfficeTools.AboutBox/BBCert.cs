/*
 * Derives a terminal serial number from a certificate kept as a binary registry value. The first
 * read loads and caches the certificate: it strips PEM markers and decodes the base64 body.
 * Missing keys raise InvalidOperationException, and a missing or non-binary value raises
 * ArgumentException.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32;

namespace Talrotro.OfficeTools.AboutBox
{
    public class BBCert
    {
        private X509Certificate bbCert;
        private bool init = false;

        public BBCert()
        {
        }

        public String TerminalSerialNumber
        {
            get
            {
                _loadCert();
                // GetSerialNumber returns the bytes little-endian, so reversing restores the
                // certificate's byte order.
                byte[] sn = bbCert.GetSerialNumber();
                // BB customizations... reversed order
                Array.Reverse(sn);
                string str = Encoding.ASCII.GetString(sn);
                // BB terminal serial number =
                // reversed-order serial number on cert up to first underscore
                int j = str.IndexOf('_');
                if (j>=0)
                {
                    str = str.Substring(0, j);
                }

                return str;
            }
        }

        private void _loadCert()
        {
            // init is set only after a successful build, so a failed load is retried on the next
            // read.
            if (init)
            {
                return;
            }

            byte[] reallyBinaryCert = _certBytesFromRegistry();

            string str = Encoding.ASCII.GetString(reallyBinaryCert);
            int i0 = str.IndexOf("-----BEGIN CERTIFICATE-----");
            if (i0>=0)
            {
                str = str.Substring(i0 + "-----BEGIN CERTIFICATE-----".Length);
            }
            int i1 = str.IndexOf("-----END CERTIFICATE-----");
            if (i1 >= 0)
            {
                str = str.Substring(0, i1);
            }
            bbCert = new X509Certificate(Convert.FromBase64String(str));
            init = true;
        }

        private static byte[] _certBytesFromRegistry()
        {
            RegistryKey baseKey;
            RegistryKey userInfoKey =
                Registry.LocalMachine.OpenSubKey(@"Software\Talrotro L.P.\User Info");
            if (userInfoKey == null)
            {
                throw new InvalidOperationException("BB user info not found");
            }
            object val = userInfoKey.GetValue("Use HKCU");
            // Only a DWORD equal to 1 selects the current-user hive; any other value, type or
            // absence uses the local-machine hive.
            if ((val is int) && ((int)val == 1))
            {
                baseKey = Registry.CurrentUser.OpenSubKey(
                    @"Software\Talrotro L.P.\User Data");
            }
            else
            {
                baseKey = Registry.LocalMachine.OpenSubKey(
                    @"Software\Talrotro L.P.\User Data");
            }
            return _certBytesFromRegistry(baseKey);
        }

        private static byte[] _certBytesFromRegistry(RegistryKey reg)
        {
            if (reg == null)
            {
                throw new InvalidOperationException("BB certificate not found");
            }

            // The as-cast turns a value of any other registry type into null, which is reported as
            // invalid data.
            byte[] bytes = reg.GetValue("BLP_CERT_1") as byte[];
            if (bytes == null)
            {
                throw new ArgumentException("BB certificate data is invalid");
            }
            return bytes;
        }
    }
}
