/*
 * A BinaryReader that reads 16- and 32-bit integers as big-endian and returns them in host order,
 * matching what NetworkOrderWriter produces; byte arrays and other reads pass through unchanged.
 */
using System;
using System.Net;
using System.IO;

namespace Talrotro.Api.RemoteAPIDiagnosticsLib
{
    sealed internal class HostOrderReader : BinaryReader
    {
        public HostOrderReader(MemoryStream stream) : base(stream)
        {

        }
        public override int ReadInt32()
        {
            return IPAddress.NetworkToHostOrder(base.ReadInt32());
        }
        public override uint ReadUInt32()
        {
            return (uint) IPAddress.NetworkToHostOrder((int) base.ReadUInt32());
        }
        public override Int16 ReadInt16()
        {
            return IPAddress.NetworkToHostOrder(base.ReadInt16());
        }
    }
}
