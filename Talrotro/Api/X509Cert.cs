/*
 * Parses a DER-encoded X.509 certificate, given as bytes, a file or an Asn1 element, into its
 * top-level and tbsCertificate fields, and offers typed reads of those fields. Parse runs in every
 * constructor and throws on bad input; after that, the getters catch their own failures and return
 * null, 0, false or DateTime.MinValue instead of throwing. The encoded tbsCertificate bytes are
 * kept so GetComputedHash can hash exactly what was signed. IsSignedBy compares issuer and subject
 * names, loads the candidate's RSA key and checks the PKCS#1 signature. BuildChain and
 * IsValidChain use IsSignedBy to link certificates, listed root first.
 */
namespace Talrotro.Api
{
    using System;
    using System.Collections;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    internal sealed class X509Cert
    {
        public const string CountryOID = "2.5.4.6";
        public const string OrganizationOID = "2.5.4.10";
        public const string OrganizationalUnitOID = "2.5.4.11";
        public const string CommonNameOID = "2.5.4.3";
        public const string LocalityOID = "2.5.4.7";
        public const string StateOrProvinceOID = "2.5.4.8";
        public const string StreetOID = "2.5.4.9";
        public const string EmailOID = "1.2.840.113549.1.9.1";
        public const string DomainComponentOID = "0.9.2342.19200300.100.1.25";

        /// <summary>
        /// Holds the whole certificate SEQUENCE; its Value holds tbsCertificate, signatureAlgorithm
        /// and signatureValue, in that order.
        /// </summary>
        private Asn1 _cert;
        private Asn1 _tbsCertificate;
        private Asn1 _signatureAlgorithm;
        private Asn1 _signatureValue;

        /// <summary>
        /// The tbsCertificate children in DER order; _version stays null when the explicit [0]
        /// version element is absent.
        /// </summary>
        private Asn1 _version;
        private Asn1 _serialNumber;
        private Asn1 _signature;
        private Asn1 _issuer;
        private Asn1 _validity;
        private Asn1 _subject;
        private Asn1 _subjectPublicKeyInfo;

        /// <summary>
        /// The optional context-tagged fields [1], [2] and [3]; each stays null when absent.
        /// </summary>
        private Asn1 _issuerUniqueID;
        private Asn1 _subjectUniqueID;
        private Asn1 _extensions;

        /// <summary>
        /// Filled on first request; callers get shallow clones, so adding or removing keys does not
        /// change the cached table.
        /// </summary>
        private Hashtable _subjectAttrs;
        private Hashtable _issuerAttrs;

        /// <summary>
        /// Stays null when the object is built from an Asn1, so GetRawData then returns null.
        /// </summary>
        private byte[] _rawData;
        /// <summary>
        /// The full tag-length-value bytes of tbsCertificate, which is the input the signature
        /// covers.
        /// </summary>
        private byte[] _encodedCertData;

        #region Constructors

        /// <summary>
        /// The file's bytes are read through CryptUtil and then handled by the byte-array
        /// constructor.
        /// </summary>
        public X509Cert(string certFile)
            : this(CryptUtil.GetFileData(certFile))
        {
        }

        public X509Cert(byte[] certData)
        {
            _rawData = certData;
            Parse();
        }

        /// <summary>
        /// _rawData stays null on this path; the explicit conversion to X509Certificate rebuilds
        /// the bytes from _cert instead.
        /// </summary>
        public X509Cert(Asn1 cert)
        {
            _cert = cert;
            Parse();
        }

        #endregion

        #region Public Members

        public byte[] GetRawData()
        {
            if (_rawData == null)
            {
                return null;
            }

            // Returns a copy, so changing the result does not change the stored bytes.
            return (byte[])_rawData.Clone();
        }

        public int GetVersion()
        {
            try
            {
                int version = _version.Value[0];

                // Maps encoded values 0..2 to versions 1..3 and any other byte to 0; when _version
                // is null, the exception is caught and 0 is returned.
                return (version >= 0 && version <= 2) ? version + 1 : 0;
            }
            catch
            {
                return 0;
            }
        }

        public byte[] GetSerialNumber()
        {
            try
            {
                // Returns a clone, so the caller cannot change the parsed serial bytes.
                byte[] value = (byte[])_serialNumber.Value.Clone();
                return value;
            }
            catch
            {
                return null;
            }
        }
 
        public string GetSignatureAlgorithm()
        {
            try
            {
                // The AlgorithmIdentifier content begins with the OID element; CryptUtil turns it
                // into dotted text and maps it to a digest name, which GetComputedHash and
                // IsSignedBy then pass to the crypto classes.
                string oid = CryptUtil.ToOid(Asn1.Parse(_signatureAlgorithm.Value).Value);
                string hashAlgorithm = CryptUtil.GetDigestAlgorithm(oid);
                return hashAlgorithm;
            }
            catch 
            {
                return null;
            }
        }

        public byte[] GetPublicKey()
        {
            try
            {
                // SubjectPublicKeyInfo is SEQUENCE { algorithm, subjectPublicKey BIT STRING }; the
                // first parse skips algorithm, and TrimFirstZero drops the BIT STRING's zero
                // unused-bits byte, leaving the encoded key.
                int offset = 0;
                Asn1.Parse(_subjectPublicKeyInfo.Value, ref offset);
                Asn1 publicKey = Asn1.Parse(_subjectPublicKeyInfo.Value, ref offset);
                return TrimFirstZero(publicKey.Value);
            }
            catch
            {
                return null;
            }
        }

        public byte[] GetSignature()
        {
            try
            {
                // The signature is a BIT STRING too, so its leading zero unused-bits byte is
                // removed before the signature is verified.
                return TrimFirstZero(_signatureValue.Value);
            }
            catch
            {
                return null;
            }
        }

        public Hashtable GetSubjectAttributes()
        {
            try
            {
                if (_subjectAttrs == null)
                {
                    _subjectAttrs = CryptUtil.ParseAttributes(_subject);
                }

                return (Hashtable)_subjectAttrs.Clone();
            }
            catch
            {
                return null;
            }
        }

        public Hashtable GetIssuerAttributes()
        {
            try
            {
                if (_issuerAttrs == null)
                {
                    _issuerAttrs = CryptUtil.ParseAttributes(_issuer);
                }

                return (Hashtable)_issuerAttrs.Clone();
            }
            catch
            {
                return null;
            }
        }

        public byte[] GetComputedHash()
        {
            HashAlgorithm hashAlgorithm = null;
            try
            {
                // Hashes the tbsCertificate bytes with the digest named by the signature
                // algorithm; an unknown or null name makes Create or ComputeHash throw, which is
                // caught and returns null.
                hashAlgorithm = HashAlgorithm.Create(GetSignatureAlgorithm());
                hashAlgorithm.ComputeHash(_encodedCertData, 0, _encodedCertData.Length);
                return hashAlgorithm.Hash;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (hashAlgorithm != null)
                {
                    // Runs on every path, including early returns and failures, so the hash object
                    // is always cleared.
                    hashAlgorithm.Clear();
                }
            }
        }

        public DateTime GetValidFromDate()
        {
            try
            {
                int offset = 0;
                // Validity is SEQUENCE { notBefore, notAfter }; the first element is notBefore.
                Asn1 validFrom = Asn1.Parse(_validity.Value, ref offset);
                Asn1.Parse(_validity.Value, ref offset);
                return CryptUtil.ToDateTime(validFrom.Value);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        public DateTime GetValidToDate()
        {
            try
            {
                int offset = 0;
                // Skips notBefore so the next parse reads notAfter.
                Asn1.Parse(_validity.Value, ref offset);
                Asn1 validTo = Asn1.Parse(_validity.Value, ref offset);
                return CryptUtil.ToDateTime(validTo.Value);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        public Hashtable GetExtensions()
        {
            try
            {
                Hashtable extensions = new Hashtable();
                // _extensions is the [3] wrapper, and parsing its content gives the Extensions
                // SEQUENCE; offset then steps through each Extension inside it.
                Asn1 extSeq = Asn1.Parse(_extensions.Value);
                int offset = 0;
                int extSeqLength = extSeq.Value.Length;
                while (offset < extSeqLength)
                {
                    int pos = 0;
                    Asn1 extVar = Asn1.Parse(extSeq.Value, ref offset);
                    // An Extension is SEQUENCE { extnID, critical BOOLEAN DEFAULT FALSE, extnValue
                    // }; after two reads, pos at the end means critical was omitted. With two
                    // elements, second is the value; with three, second is the critical flag.
                    Asn1 extOid = Asn1.Parse(extVar.Value, ref pos);
                    Asn1 second = Asn1.Parse(extVar.Value, ref pos);
                    Asn1 extValue = null;
                    Asn1 critical = null;
                    if (pos >= extVar.Value.Length)
                    {
                        extValue = second;
                    }
                    else
                    {
                        critical = second;
                        extValue = Asn1.Parse(extVar.Value, ref pos);
                    }

                    string oid = CryptUtil.ToOid(extOid.Value);
                    // The first value for an OID is stored as an Asn1; a repeat OID turns the
                    // entry into an ArrayList, so callers must handle both types.
                    object value = extensions[oid];
                    if (value == null)
                    {
                        // oid doesn't exist, just store it
                        extensions[oid] = extValue;
                    }
                    else
                    {
                        IList list = value as IList;
                        if (list != null)
                        {
                            // already a list of values
                            list.Add(extValue);
                        }
                        else
                        {
                            // create a list of values
                            list = new ArrayList();
                            list.Add(value);
                            list.Add(extValue);
                            extensions[oid] = list;
                        }
                    }
                }

                return extensions;
            }
            catch
            {
                return null;
            }
        }

        public AsymmetricAlgorithm GetCryptoServiceProvider()
        {
            try
            {
                int offset = 0;
                // GetPublicKey yields an RSAPublicKey SEQUENCE { modulus, publicExponent }; a key
                // that does not parse this way returns null.
                Asn1 publicKeyInfo = Asn1.Parse(GetPublicKey());
                Asn1 modulus = Asn1.Parse(publicKeyInfo.Value, ref offset);
                Asn1 publicExponent = Asn1.Parse(publicKeyInfo.Value, ref offset);

                RSAParameters parameters = new RSAParameters();
                // The modulus INTEGER may carry a leading zero sign byte, which RSAParameters'
                // unsigned big-endian form must not include; the exponent is used as read.
                parameters.Modulus = TrimFirstZero(modulus.Value);
                parameters.Exponent = publicExponent.Value;

                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(parameters);
                return rsa;
            }
            catch
            {
                return null;
            }
        }

        public bool IsSignedBy(X509Cert cert)
        {
            RSACryptoServiceProvider rsa = null;
            try
            {
                // Comparing names first rejects a wrong candidate without any RSA work.
                if (!AttributesEqual(GetIssuerAttributes(), cert.GetSubjectAttributes()))
                {
                    return false;
                }

                // When the candidate has no usable key, rsa is null and creating the deformatter
                // throws; the catch then returns false.
                rsa = cert.GetCryptoServiceProvider() as RSACryptoServiceProvider;
                RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(rsa);
                deformatter.SetHashAlgorithm(GetSignatureAlgorithm());
                // Checks this certificate's signature against the hash of its own tbsCertificate,
                // using the candidate's public key.
                return deformatter.VerifySignature(GetComputedHash(), GetSignature());
            }
            catch
            {
                return false;
            }
            finally
            {
                if (rsa != null)
                {
                    rsa.Clear();
                }
            }
        }

        public bool IsSelfSigned()
        {
            // Self-signed means the issuer matches this certificate's own subject and its own key
            // verifies its signature.
            return IsSignedBy(this);
        }

        public static IList BuildChain(IList certificates, X509Cert leaf)
        {
            Stack chain = new Stack();
            // Returns null when there is no leaf or no candidate list.
            if ((certificates == null) || (certificates.Count < 1) || (leaf == null))
            {
                return null;
            }

            chain.Push(leaf);
            X509Cert top = leaf;
            // Stops when the top certificate is self-signed or when no unused candidate signed it;
            // the Contains check keeps a loop among candidates from repeating forever.
            while (top != null && !top.IsSelfSigned())
            {
                bool topPushed = false;
                foreach (X509Cert cert in certificates)
                {
                    if (!chain.Contains(cert) && top.IsSignedBy(cert))
                    {
                        chain.Push(cert);
                        top = cert;
                        topPushed = true;
                        break;
                    }
                }

                if (!topPushed)
                {
                    break;    // didn't find a valid link
                }
            }

            return chain.ToArray();
        }

        public static bool IsValidChain(IList chain)
        {
            // chain is signed from the bottom up, e.g. chain = [self-signed, ..., leaf]
            if ((chain == null) || (chain.Count < 1))
            {
                return false;
            }

            X509Cert topCert = chain[0] as X509Cert;
            if (topCert == null || !topCert.IsSelfSigned())
            {
                return false;
            }

            // every cert on the chain must be within its validity dates (UTC)
            DateTime now = DateTime.UtcNow;
            foreach (X509Cert cert in chain)
            {
                // The bounds are inclusive; a date that failed to parse is MinValue, which passes
                // as a start date but fails as an end date.
                if (now < cert.GetValidFromDate() || now > cert.GetValidToDate())
                {
                    return false;
                }
            }

            // verify each cert on the chain; each issuer must be a CA
            for (int i = 0; i < chain.Count - 1; i++)
            {
                // Checks each adjacent pair, so a one-certificate chain needs only a self-signed
                // root that is in date; the last entry is never required to be a CA.
                X509Cert upper = (X509Cert)chain[i];
                X509Cert lower = (X509Cert)chain[i + 1];

                if (!lower.IsSignedBy(upper) || !upper.IsCA())
                {
                    return false;   // invalid link
                }
            }

            return true;
        }

        /// <summary>
        /// True when the basic constraints extension (2.5.29.19) has its cA flag set:
        /// SEQUENCE { cA BOOLEAN DEFAULT FALSE, pathLenConstraint INTEGER OPTIONAL }.
        /// </summary>
        private bool IsCA()
        {
            try
            {
                // A missing extension, a null table, or a duplicated entry held as a list all
                // throw here, and the catch reads them as false.
                Asn1 constraints = Asn1.Parse(((Asn1)GetExtensions()["2.5.29.19"]).Value);
                // An empty sequence (cA left at its default) fails to parse and reads as false.
                Asn1 cA = Asn1.Parse(constraints.Value);
                // Tag 0x01 is BOOLEAN, and any nonzero content byte counts as true.
                return cA.Tag == 0x01 && cA.Value[0] != 0;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Public Operators

        public static explicit operator X509Certificate(X509Cert certificate)
        {
            // Uses bytes re-encoded from _cert, so this also works for objects built from an Asn1,
            // which have no raw data.
            return new X509Certificate(certificate.GetEncodedCert());
        }

        #endregion

        #region Private Methods

        private void Parse()
        {
            try
            {
                if (_cert == null)
                {
                    _cert = Asn1.Parse(_rawData);
                }

                int offset = 0;
                // tbsCertificate is the first element, so after parsing it the offset equals its
                // full encoded length. For example, a 4-byte header plus 1000 content bytes gives
                // 1004, and the copy takes exactly those bytes.
                _tbsCertificate = Asn1.Parse(_cert.Value, ref offset);
                _encodedCertData = new byte[offset];
                Array.Copy(_cert.Value, 0, _encodedCertData, 0, offset);

                _signatureAlgorithm = Asn1.Parse(_cert.Value, ref offset);
                _signatureValue = Asn1.Parse(_cert.Value, ref offset);
 
                // parse tbsCertificate
                offset = 0;
                Asn1 item = Asn1.Parse(_tbsCertificate.Value, ref offset);
                // An explicit [0] tag (0xa0) holds the version; any other tag means the first
                // element is the serialNumber, so the offset is rewound and it is read again.
                if (item.Tag == 0xa0)
                {
                    // version
                    _version = item;
                }
                else
                {
                    // no version means V1
                    offset = 0;
                }

                // serialNumber
                _serialNumber = Asn1.Parse(_tbsCertificate.Value, ref offset);

                // signature
                _signature = Asn1.Parse(_tbsCertificate.Value, ref offset);

                // issuer
                _issuer = Asn1.Parse(_tbsCertificate.Value, ref offset);

                // validity
                _validity = Asn1.Parse(_tbsCertificate.Value, ref offset);

                // subject
                _subject = Asn1.Parse(_tbsCertificate.Value, ref offset);

                // subjectPublicKeyInfo
                _subjectPublicKeyInfo = Asn1.Parse(_tbsCertificate.Value, ref offset);

                // A certificate with nothing after subjectPublicKeyInfo ends here.
                if (offset >= _tbsCertificate.Value.Length)
                {
                    return;
                }

                // optional fields
                item = Asn1.Parse(_tbsCertificate.Value, ref offset);
                // The optional fields can only appear in the order [1], [2], [3]. Each later step
                // reads one more element only while bytes remain and extensions have not been
                // found, and an unknown tag is ignored.
                if (item.Tag == 0xa1)
                {
                    // issuerUniqueID
                    _issuerUniqueID = item;
                }
                else if (item.Tag == 0xa2)
                {
                    // subjectUniqueID
                    _subjectUniqueID = item;
                }
                else if (item.Tag == 0xa3)
                {
                    // extensions
                    _extensions = item;
                }

                if (offset >= _tbsCertificate.Value.Length || _extensions != null)
                {
                    return;
                }

                item = Asn1.Parse(_tbsCertificate.Value, ref offset);
                if (item.Tag == 0xa2)
                {
                    // subjectUniqueID
                    _subjectUniqueID = item;
                }
                else if (item.Tag == 0xa3)
                {
                    // extensions
                    _extensions = item;
                }

                if (offset >= _tbsCertificate.Value.Length || _extensions != null)
                {
                    return;
                }

                item = Asn1.Parse(_tbsCertificate.Value, ref offset);
                if (item.Tag == 0xa3)
                {
                    // extensions
                    _extensions = item;
                }
            }
            catch (Exception e)
            {
                // Wraps any parse failure, so every constructor throws for malformed input.
                throw new Exception("Invalid X.509 Format", e);
            }
        }

        private byte[] GetEncodedCert()
        {
            // Rebuilds the DER tag-length-value from _cert: short form below 0x80 bytes, otherwise
            // 0x80 plus the count of length bytes. For example, len 0x1234 gives lenBytes 2,
            // header 4 and the bytes tag, 0x82, 0x12, 0x34.
            byte[] content = _cert.Value;
            int len = content.Length;
            int lenBytes = 0;
            for (int n = len; n > 0; n >>= 8)
            {
                lenBytes++;
            }

            int header = len < 0x80 ? 2 : 2 + lenBytes;
            byte[] encoded = new byte[header + len];
            encoded[0] = (byte)_cert.Tag;
            if (len < 0x80)
            {
                encoded[1] = (byte)len;
            }
            else
            {
                encoded[1] = (byte)(0x80 | lenBytes);
                for (int i = 0; i < lenBytes; i++)
                {
                    // Fills the length bytes backward from the end of the header, lowest byte
                    // last, which gives big-endian order.
                    encoded[header - 1 - i] = (byte)(len >> (8 * i));
                }
            }

            Array.Copy(content, 0, encoded, header, len);
            return encoded;
        }

        private byte[] TrimFirstZero(byte[] data)
        {
            // Removes at most one leading zero byte; an empty array throws here, and the calling
            // getters catch that.
            if (data[0] != 0)
            {
                return data;
            }

            byte[] value = new byte[data.Length - 1];
            Array.Copy(data, 1, value, 0, value.Length);
            return value;
        }

        private bool AttributesEqual(Hashtable attrs1, Hashtable attrs2)
        {
            // Two null tables count as equal, and exactly one null counts as unequal.
            if (attrs1 == null && attrs2 == null)
            {
                return true;
            }
            if ((attrs1 == null && attrs2 != null) || (attrs2 == null && attrs1 != null))
            {
                return false;
            }

            if (attrs1.Count != attrs2.Count)
            {
                return false;
            }

            // After the counts match, the same instance needs no entry-by-entry check.
            if (attrs1 == attrs2)
            {
                return true;
            }

            foreach (DictionaryEntry attr in attrs1)
            {
                object value1 = attr.Value;
                // A key missing from attrs2 reads as null, so a string value in attrs1 then fails
                // the comparison.
                object value2 = attrs2[attr.Key];
                if (value1 is IList && value2 is IList)
                {
                    IList list1 = (IList)value1;
                    IList list2 = (IList)value2;
                    if (list1.Count != list2.Count)
                    {
                        return false;
                    }

                    for (int i = 0; i < list1.Count; i++)
                    {
                        // List values must match in length and order, string by string, using the
                        // culture-sensitive, case-sensitive String.Compare.
                        if (String.Compare(list1[i] as string, list2[i] as string) != 0)
                        {
                            return false;
                        }
                    }
                }
                else if (String.Compare(value1 as string, value2 as string) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
