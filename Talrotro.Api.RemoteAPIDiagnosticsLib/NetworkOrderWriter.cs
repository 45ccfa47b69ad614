/*
 * A BinaryWriter that writes 32-bit integers big-endian, so packet headers are in network order on
 * any host. Int arrays go through the converting Write(int). Byte and char arrays are written
 * element by element, and strings use the base length-prefixed form.
 */
using System.IO;
using System.Net;
namespace Talrotro.Api.RemoteAPIDiagnosticsLib
{
    sealed internal class NetworkOrderWriter : BinaryWriter
    {
        public NetworkOrderWriter() : base()
        {
        }

        public NetworkOrderWriter(Stream stm) : base(stm)
        {
        }

        public override void Write(int value)
        {
            base.Write(IPAddress.HostToNetworkOrder(value));
        }
        public override void Write(uint value)
        {
            base.Write((uint) IPAddress.HostToNetworkOrder((int) value));
        }
        public void Write(int[] value)
        {
            for ( int i = 0 ; i < value.Length ; i++)
            {
                Write(value[i]);
            }
        }
        /// <summary>
        /// Each char passes through the writer's encoding, so it is not written as a fixed two-byte
        /// value.
        /// </summary>
        public override void Write(char[] value)
        {
            for ( int i = 0 ; i < value.Length ; i++)
            {
                base.Write(value[i]);
            }
        }
        public override void Write(byte[] value)
        {
            for ( int i = 0 ; i < value.Length ; i++)
            {
                base.Write(value[i]);
            }
        }
        public override void Write(string value)
        {
            base.Write(value);
        }
    }
}
