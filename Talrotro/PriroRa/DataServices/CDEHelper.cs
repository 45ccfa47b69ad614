using System;
using System.IO;
using System.IO.Compression;

namespace Talrotro.PriroRa.DataServices
{
    /// <summary>
    /// Compression of the history and time series bodies. The requests ask for ZLIB, and a reply
    /// sends its body compressed that way under the same code.
    /// </summary>
    internal enum CompressionType
    {
        COMPRESSION_NONE = 0,
        ZLIB = 1,
        CODING_DIFF_EXPONENTIAL = ZLIB,
    }

    /// <summary>
    /// Decodes a compressed reply body: a zlib stream (RFC 1950: a two-byte header, deflate data
    /// and an Adler-32 checksum).
    /// </summary>
    internal sealed class CDEHelper
    {
        private readonly int _expectedBytes;

        /// <param name="expectedBytes">The size the decoded data is expected to have.</param>
        public CDEHelper(int expectedBytes)
        {
            _expectedBytes = expectedBytes;
        }

        /// <summary>
        /// Decodes the next <paramref name="length"/> bytes of <paramref name="source"/>; the
        /// result is positioned at its start.
        /// </summary>
        public MemoryStream GetDecompressedStream(Stream source, int length)
        {
            byte[] compressed = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = source.Read(compressed, read, length - read);
                if (n <= 0)
                    throw new InvalidDataException("Compressed data ends early");
                read += n;
            }
            if (length < 6 || (compressed[0] & 0x0F) != 8 || ((compressed[0] << 8) | compressed[1]) % 31 != 0)
                throw new InvalidDataException("Compressed data has no zlib header");

            MemoryStream result = new MemoryStream(Math.Max(_expectedBytes, 0));
            using (DeflateStream inflater = new DeflateStream(new MemoryStream(compressed, 2, length - 6), CompressionMode.Decompress))
            {
                inflater.CopyTo(result);
            }
            if (Adler32(result.GetBuffer(), (int)result.Length) != ReadBigEndian(compressed, length - 4))
                throw new InvalidDataException("Compressed data fails its checksum");
            result.Position = 0;
            return result;
        }

        internal static uint Adler32(byte[] data, int count)
        {
            uint a = 1, b = 0;
            for (int i = 0; i < count; i++)
            {
                a = (a + data[i]) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        private static uint ReadBigEndian(byte[] data, int offset)
        {
            return (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
        }
    }
}
