/*
 * Reads one ASN.1 tag-length-value element from a byte array. The tag byte at the offset is
 * stored, then the length is decoded in short or long form, then the value bytes are copied out.
 * The ref overload leaves the offset just past the element, so callers can read consecutive
 * elements.
 */
using System;

namespace Talrotro.Api
{
    internal sealed class Asn1
    {
        private byte _tag;
        private byte[] _value;

        private Asn1()
        {
        }

        public byte Tag
        {
            get { return _tag; }
        }

        public byte[] Value
        {
            get { return _value; }
        }

        public static Asn1 Parse(byte[] data)
        {
            int ofs = 0;
            return Parse(data, ref ofs);
        }

        public static Asn1 Parse(byte[] data, ref int ofs)
        {
            Asn1 asn = new Asn1();
            asn._tag = data[ofs];
            asn._value = GetAsn1Value(data, ref ofs);

            ofs += asn.Value.Length;

            return asn;
        }

        private static byte[] GetAsn1Value(byte[] data, ref int ofs)
        {
            int len = GetAsn1Len(data, ref ofs);
            // Rejects a value that would run past the end of the array.
            if (len < 0 || len > data.Length - ofs)
                throw new ArgumentException("ASN.1 value length exceeds the available data.");
            byte[] val = new byte[len];
            System.Array.Copy(data, ofs, val, 0, len);

            return val;
        }

        private static int GetAsn1Len(byte[] data, ref int ofs)
        {
            // The byte after the tag is the length. Above 128 it counts the big-endian length
            // bytes that follow. For example, 30 82 01 F4 gives n=2 and length 0x01F4=500, and the
            // offset moves 4 to the value start.
            int len = (int)data[ofs + 1];
            int n = 0;
            if (len > 128)
            {
                n = len - 128;
                long longLen = 0;
                for (int i = 0; i < n; ++i)
                {
                    longLen *= 256;
                    longLen += (int)data[ofs + i + 2];
                    if (longLen > data.Length)
                        throw new ArgumentException("ASN.1 value length exceeds the available data.");
                }
                len = (int)longLen;

                ofs += n;
            }

            ofs += 2;
            return len;
        }
    }
}
