// Part of the communication agent stand-in (see Program.cs): compresses the history and time
// series bodies as the API's CDEHelper decodes them.
using System.IO;
using System.IO.Compression;
using Talrotro.PriroRa.DataServices;

namespace Talrotro.Stubs.CommAgent
{
    public static class Zlib
    {
        /// <summary>A zlib stream (RFC 1950): a two-byte header, deflate data and an Adler-32 checksum.</summary>
        public static byte[] Compress(byte[] data, int count)
        {
            MemoryStream result = new MemoryStream();
            result.WriteByte(0x78);
            result.WriteByte(0x9C);
            using (DeflateStream deflater = new DeflateStream(result, CompressionMode.Compress, true))
            {
                deflater.Write(data, 0, count);
            }
            uint adler = CDEHelper.Adler32(data, count);
            for (int shift = 24; shift >= 0; shift -= 8)
                result.WriteByte((byte)(adler >> shift));
            return result.ToArray();
        }
    }
}
