#region Using Directives

using System;
using System.Collections;
using System.IO;
using System.Globalization;

#endregion

namespace Talrotro.Api
{
    /// <summary>
    /// Class with utility cryptographic functions
    /// </summary>
    internal sealed class CryptUtil
    {
        private CryptUtil()
        {
        }

        /// <summary>
        /// Returns the bytes of a file packed into an array.
        /// </summary>
        /// <param name="fileName">The name of the file whose bytes needs to be returned.</param>
        /// <returns>The contents of the file packed into an array</returns>
        public static byte[] GetFileData(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] data = new Byte[fs.Length];
                // A single Read may return fewer bytes than requested, and the count is not
                // checked.
                fs.Read(data, 0, data.Length);
                return data;
            }
        }

        /// <summary>
        /// Converts binary encoding of ASN.1 OID to a string representation.
        /// </summary>
        /// <param name="aOID">Byte array containing the binary encoding of ASN.X OID.</param>
        /// <returns>A string representation of an ASN.1 OID.</returns>
        public static string ToOid(byte[] aOID)
        {
            System.Text.StringBuilder OID = new System.Text.StringBuilder();
            // The first byte packs the first two arcs as 40*X+Y. For example, 0x2A = 42 gives
            // "1.2". Values of 80 and above all fall under arc 2.
            byte n = (byte)(aOID[0] / 40);
            byte o = (byte)(aOID[0] % 40);
            if (n > 2)
            {
                // The byte-typed second arc wraps once the first byte reaches 216. Such OIDs are
                // truncated.
                o += (byte)((n - 2) * 40);
                n = 2;
            }
            OID.Append(n.ToString(CultureInfo.InvariantCulture));
            OID.Append(".");
            OID.Append(o.ToString(CultureInfo.InvariantCulture));
            ulong tempValue = 0;
            for (n = 1; n < aOID.Length; n++)
            {
                // Each arc uses base-128 bytes, and a set high bit means more bytes follow. For
                // example, 0x86 0x48 gives 6*128+72 = 840.
                tempValue = (tempValue << 7) | (byte)(aOID[n] & 0x7f);
                if ((aOID[n] & 0x80) != 0x80)
                {
                    OID.Append(".");
                    OID.Append(tempValue.ToString(CultureInfo.InvariantCulture));
                    tempValue = 0;
                }
            }
            return OID.ToString();
        }

        /// <summary>
        /// Converts raw date time string to .NET DateTime class.
        /// </summary>
        /// <param name="aDate">A byte array containing the date-time in ASN.1 octet format.</param>
        /// <returns>The date-time</returns>
        public static DateTime ToDateTime(byte[] aDate)
        {
            string rawDate = System.Text.Encoding.ASCII.GetString(aDate);
            string dateFormat = null;
            switch (rawDate.Length)
            {
                // An 11-character UTCTime has no seconds.
                case 11:
                    dateFormat = "yyMMddHHmmZ";
                    break;
                case 13:
                    Int16 year = Convert.ToInt16(rawDate.Substring(0, 2), CultureInfo.InvariantCulture);
                    // A two-digit year of 50 or more falls in the 1900s, and one below 50 falls in
                    // the 2000s. For example, "49" gives 2049 and "50" gives 1950.
                    if (year >= 50)
                    {
                        rawDate = "19" + rawDate;
                    }
                    else
                    {
                        rawDate = "20" + rawDate;
                    }
                    dateFormat = "yyyyMMddHHmmssZ";
                    break;
                case 15:
                    dateFormat = "yyyyMMddHHmmssZ";
                    break;
            }
            // Any other length leaves the format null, and ParseExact throws.
            return DateTime.ParseExact(rawDate, dateFormat, null);
        }

        /// <summary>
        /// Returns the digest algorithm associated with an OID.
        /// </summary>
        /// <param name="oid">The OID whose mapped friendly name is to be returned.</param>
        /// <returns>The friendly name of the OID.</returns>
        public static string GetDigestAlgorithm(string oid)
        {
            switch (oid)
            {
                case "1.2.840.113549.1.1.2":
                case "1.2.840.113549.2.2":
                    return "MD2";
                case "1.2.840.113549.1.1.3":
                    return "MD4";
                case "1.2.840.113549.1.1.4":
                case "1.2.840.113549.2.5":
                    return "MD5";
                case "1.2.840.113549.1.1.5":
                case "1.2.840.10040.4.3":
                case "1.3.14.3.2.26":
                case "1.3.14.3.2.29":
                    return "SHA1";
                case "1.2.840.113549.1.1.11":
                case "2.16.840.1.101.3.4.2.1":
                    return "SHA256";
                case "1.2.840.113549.1.1.12":
                case "2.16.840.1.101.3.4.2.2":
                    return "SHA384";
                case "1.2.840.113549.1.1.13":
                case "2.16.840.1.101.3.4.2.3":
                    return "SHA512";
                default:
                    // An unknown OID gives an empty string. HashAlgorithm.Create then gets no
                    // usable name, and the caller's catch handles the result.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Compares two byte arrays equally.
        /// </summary>
        /// <param name="b1">The byte array to compare.</param>
        /// <param name="b2">The byte array to compare against.</param>
        /// <returns>true if the two byte arrays are equal</returns>
        public static bool BytesEqual(byte[] b1, byte[] b2)
        {
            // handle nulls
            if (b1 == null && b2 == null)
            {
                return true;
            }
            else if (b1 == null && b2 != null || b2 == null && b1 != null)
            {
                return false;
            }

            // handle lengths
            if (b1.Length != b2.Length)
            {
                return false;
            }

            // handle reference of same array
            if (b1 == b2)
            {
                return true;
            }
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses the set of ASN.1 attributes encoded in DER format into the corresponding
        /// .NET Framework type.  Because there might be multiple attribute values contained in
        /// a single attribute type, values are stored a ArrayList.
        /// </summary>
        /// <param name="attrs">The Asn1 object representing the encoded attributes.</param>
        /// <returns>A Hashtable containing the parsed attributes and values.</returns>
        public static Hashtable ParseAttributes(Asn1 attrs)
        {
            IDictionary parsedAttrs = new System.Collections.Hashtable();
            // A value of two bytes or fewer is treated as holding no attributes, and an empty
            // table is returned.
            if (attrs == null || attrs.Value == null || attrs.Value.Length <= 2)
            {
                return parsedAttrs as Hashtable;
            }
            int idx = 0;
            int count = attrs.Value.Length;
            while (idx < count)
            {
                int tmpIdx = 0;
                // Each element is an RDN SET wrapping one attribute SEQUENCE. The outer parse
                // advances idx, and the inner parse unwraps the SET.
                Asn1 attrContainer = Asn1.Parse(Asn1.Parse(attrs.Value, ref idx).Value);
                Asn1 attrObjID = Asn1.Parse(attrContainer.Value, ref tmpIdx);
                Asn1 attrVals = Asn1.Parse(attrContainer.Value, ref tmpIdx);
                string oid = CryptUtil.ToOid(attrObjID.Value);
                string parsedValue = string.Empty;
                if (attrVals.Tag == 0x1E)
                {
                    // looks to be a unicode string
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // For BMPString (0x1E), only the low byte of each big-endian UTF-16 unit is
                    // kept. Characters above U+00FF lose their high byte.
                    for (int j = 1; j < attrVals.Value.Length; j += 2)
                    {
                        sb.Append((char)attrVals.Value[j]);
                    }
                    parsedValue = sb.ToString();
                }
                else
                {
                    // looks to be a UTF-8 string
                    parsedValue = System.Text.Encoding.UTF8.GetString(attrVals.Value);
                }
                object existingValue = parsedAttrs[oid];
                if (existingValue == null)
                {
                    parsedAttrs[oid] = parsedValue;
                }
                else
                {
                    // A repeated OID is turned into a list, so a name such as one with two OU
                    // values keeps both in order.
                    IList list = existingValue as IList;
                    if (list != null)
                    {
                        list.Add(parsedValue);
                    }
                    else
                    {
                        list = new ArrayList();
                        list.Add(existingValue);
                        list.Add(parsedValue);
                        parsedAttrs[oid] = list;
                    }
                }
            }
            return parsedAttrs as Hashtable;
        }

        /// <summary>
        /// Creates a distinguished name from name/value pairs in <c>Hashtable</c>.
        /// </summary>
        /// <param name="attrs"><c>Hashtable</c> containing name/value pairs.</param>
        /// <returns>The created distinguished name</returns>
        public static string ToDistinguishedName(Hashtable attrs)
        {
            if (attrs == null || attrs.Count < 1)
            {
                return string.Empty;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Hashtable enumeration order is not insertion order, so the order of components in
            // the name is not guaranteed.
            foreach (System.Collections.DictionaryEntry kvp in attrs)
            {
                if (kvp.Value is IList)
                {
                    // Each value in a list repeats its key, which gives "OU=a,OU=b".
                    foreach (string s in (IList)kvp.Value)
                    {
                        OutputDN((string)kvp.Key, sb);
                        sb.Append(s);
                    }
                    continue;
                }
                OutputDN((string)kvp.Key, sb);
                sb.Append(kvp.Value.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// A utility method to create a hex string for a byte array.
        /// 
        /// If <param name="prefix">true</param> is passed, the hex string is prefix with "0x"
        /// </summary>
        /// <param name="bytes">The bytes whose hex string value needs to be returned</param>
        /// <param name="prefix">If true, hex string is prefixed by "0x"</param>
        public static string ToHexString(byte[] bytes, bool prefix)
        {
            if (bytes == null || bytes.Length < 1)
            {
                return string.Empty;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (prefix)
            {
                sb.Append("0x");
            }
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.AppendFormat("{0:x2}", bytes[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Strips non-ASCII characters from string.
        /// </summary>
        /// <returns>The string with non-ASCII characters removed.</returns>
        public static string StripNonAsciiChars(string s)
        {

            // the cost of not being able to use regex is non-trivial
            // so go through and inspect string for anything in bad range
            // and return cleaned string (if not bad, just return original string w/o new allocs)
            if (s == null || s.Length < 1)
            {
                return string.Empty;
            }
            System.Text.StringBuilder sb = null;
            for (int i = 0; i < s.Length; i++)
            {
                // Control characters below 32 and everything above 127 are dropped. DEL (127) is
                // kept.
                if (s[i] < 32 || s[i] > 127)
                {
                    // test against null to make sure first accumulation of data is quick
                    if (sb == null)
                    {
                        // The builder is seeded with the clean prefix before the first bad
                        // character. A string with no bad characters is returned as is, with no
                        // new allocation.
                        sb = new System.Text.StringBuilder(s, 0, i, s.Length);
                    }
                    continue;
                }
                if (sb != null)
                {
                    sb.Append(s[i]);
                }
            }
            if (sb == null)
            {
                return s;
            }
            return sb.ToString();
        }

        private static void OutputDN(string oid, System.Text.StringBuilder sb)
        {
            // emulate behavior of .NET 2.0 and above by outputting the short names of known OIDs
            // http://msdn2.microsoft.com/en-us/library/system.security.cryptography.x509certificates.x500distinguishedname.aspx
            if (sb.Length > 0)
            {
                sb.Append(',');
            }
            if (oid == "2.5.4.3")
            {
                sb.Append("CN=");
            }
            else if (oid == "2.5.4.6")
            {
                sb.Append("C=");
            }
            else if (oid == "1.2.840.113549.1.9.1")
            {
                sb.Append("E=");
            }
            else if (oid == "2.5.4.10")
            {
                sb.Append("O=");
            }
            else if (oid == "2.5.4.11")
            {
                sb.Append("OU=");
            }
            else if (oid == "2.5.4.8")
            {
                sb.Append("ST=");
            }
            else if (oid == "2.5.4.7")
            {
                sb.Append("L=");
            }
            else if (oid == "2.5.4.9")
            {
                sb.Append("STREET=");
            }
            else if (oid == "0.9.2342.19200300.100.1.25")
            {
                sb.Append("DC=");
            }
            else
            {
                // An unknown OID is written in dotted form as its own key.
                sb.Append(oid);
                sb.Append('=');
            }
        }
    }
}
