#region Using Directives

using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

#endregion

namespace Talrotro.Api
{
    /// <summary>
    /// Class that parses authenticode signature of a PE file.  This class does not validate the
    /// authenticode signature.
    /// 
    /// This class can parse authenticode signatures based on PKCS#7 signed data (Format 2 and 4)
    /// </summary>
    internal class AuthenticodeParser : IDisposable
    {
        /// <summary>
        /// OID for contents that are of SpcIndirectDataContext type
        /// </summary>
        private const string SpcIndirectDataContext = "1.3.6.1.4.1.311.2.1.4";

        /// <summary>
        /// OID for contents that are of PKCS7 signed data type
        /// </summary>
        private const string SignedData = "1.2.840.113549.1.7.2";

        /// <summary>
        /// The stream is closed on Dispose only when one of the file or byte-array constructors
        /// created it.
        /// </summary>
        private Stream _stream;
        private bool _ownStream;
        private byte[] _signature;
        private byte[] _hash;
        private string _digestAlgorithm;
        private ArrayList _certs;
        private X509Cert _signerCert;

        // raw bytes for authenticated attributes
        private byte[] _rawAuthAttrs;

        // PKCS7 signed data
        private Asn1 _signedData;

        // extracted SignerData values
        private Asn1 _sdVersion;
        private Asn1 _sdDigestAlgorithms;
        private Asn1 _sdContentInfo;
        private Asn1 _sdCertificates;
        private Asn1 _sdCrls;
        private Asn1 _sdSignerInfos;

        // extracted SignerInfo values
        private Asn1 _signerInfo;
        private Asn1 _siVersion;
        private Asn1 _siIssuerAndSerialNumber;
        private Asn1 _siDigestAlgorithm;
        private Asn1 _siAuthenticatedAttributes;
        private Asn1 _siDigestEncryptionAlgorithm;
        private Asn1 _siEncryptedDigest;
        private Asn1 _siUnauthenticatedAttributes;

        /// <summary>
        /// Initializes AuthenticodeParser class with the name of a Windows PE file.  The file
        /// must have a valid Authenticode signature in a PKCS#7 signed data format.
        /// </summary>
        /// <param name="file">The name of a PE file with an Authenticode signature.</param>
        public AuthenticodeParser(string file)
            : this(new FileStream(file, FileMode.Open, FileAccess.Read))
        {
            // This runs after the chained constructor, so ownership is marked only for the stream
            // that constructor opened.
            _ownStream = true;
        }

        /// <summary>
        /// Initializes AuthenticodeParser class with a byte array containing the contents of a Windows
        /// PE file.  The upacked array must contain a valid Authenticode signature in PKCS#7
        /// Signed data (Format 2 or Format 4) format.
        /// </summary>
        /// <param name="peData">A packed byte array containing the bytes of a Windows PE file</param>
        public AuthenticodeParser(byte[] peData)
            : this(new MemoryStream(peData))
        {
            _ownStream = true;
        }

        /// <summary>
        /// Initializes AuthenticodeParser class with a stream containing the contents of a Windows
        /// PE file.  The stream must contain a valid Authenticode signature in PKCS#7
        /// Signed data (Format 2 or Format 4) format.
        /// </summary>
        /// <param name="stream">
        /// The stream of a Windows PE file with an Authenticode signature.  The stream must support reading and seeking.
        /// </param>
        public AuthenticodeParser(Stream stream)
        {
            _stream = stream;
        }

        #region properties

        /// <summary>
        /// Verifies if the digital signature is valid.  This method does not check to see
        /// if the certificate is valid.
        /// </summary>
        /// <returns>true if Authenticode signed PE is valid, false otherwise</returns>
        public bool IsValidSignedPE()
        {
            // Parsing must succeed first. It fills _hash, the signer info and the digest fields
            // that HasValidSignature reads.
            return ParseAndHashPEData(_stream) && HasValidSignature();
        }

        /// <summary>
        /// Returns a list of X.509 certificates contained in the Authenticode signature.
        /// </summary>
        /// <returns>An IList of X509Cert objects.</returns>
        public System.Collections.IList GetCertificates()
        {
            if (_certs == null)
            {
                ExtractCertificates();
            }
            // A copy is returned so callers cannot change the cached list. If extraction failed
            // part way, the copy holds only the certificates parsed before the failure.
            return _certs == null ? new ArrayList() : new ArrayList(_certs);
        }

        /// <summary>
        /// Returns an X.509 certificates of signer of the Authenticode signature.
        /// </summary>
        /// <returns>The X509Cert of the signer.</returns>
        public X509Cert GetSignerCertificate()
        {
            // Extraction is skipped once _certs exists, even when no signer matched. A null result
            // is then final.
            if (_signerCert == null && _certs == null)
            {
                ExtractCertificates();
            }
            return _signerCert;
        }

        /// <summary>
        /// Returns a hash containing the PE image hash value that was stored in the
        /// Authenticode signature.
        /// </summary>
        /// <returns>A byte array containing the hash</returns>
        public byte[] GetPEHash()
        {
            if (_hash == null)
            {
                return null;
            }
            return (byte[])_hash.Clone();
        }

        /// <summary>
        /// This method returns the authenticated attributes that includes the content hash,
        /// the timestamp, the name of the developer.
        /// </summary>
        /// <returns>A hashtable of authenticated attributes</returns>
        public Hashtable GetAuthenticatedAttributes()
        {
            if (_siAuthenticatedAttributes == null)
            {
                return null;
            }
            return ParseAuthAttributes(_siAuthenticatedAttributes);
        }

        /// <summary>
        /// This mehtod returns the unauthenticated types that contains the counter signatured produced
        /// from the Timestamp Authority
        /// </summary>
        /// <returns>A hashtable of unauthenticated attributes</returns>

        public Hashtable GetUnauthenticatedAttributes()
        {
            if (_siUnauthenticatedAttributes == null)
            {
                return null;
            }
            return ParseAuthAttributes(_siUnauthenticatedAttributes);
        }

        /// <summary>
        /// This method returns the digest algorithm that was used for digesing the parts of PE image.
        /// </summary>
        /// <returns>A string containing the digest algorithm</returns>
        public string GetDigestAlgorithm()
        {
            try
            {

                if (_digestAlgorithm == null)
                {
                    // The first digest algorithm in the set is used. Any parse failure, including
                    // calling this before ParsePkcs7Data, yields null.
                    string digestOid = CryptUtil.ToOid(Asn1.Parse(Asn1.Parse(_sdDigestAlgorithms.Value).Value).Value);
                    _digestAlgorithm = CryptUtil.GetDigestAlgorithm(digestOid);
                }
                return _digestAlgorithm;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This method returns the encrypted digest value of the file.
        /// </summary>
        public byte[] GetSignature()
        {
            if (_signature == null)
            {
                return null;
            }
            return (byte[])_signature.Clone();
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Disposes this AuthenenticodeParser class.  This closes the backing stream.
        /// </summary>
        public void Dispose()
        {
            if (_ownStream && _stream != null)
            {
                _stream.Close();
            }
            _stream = null;
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Verifies the signature to make sure the data is intact.  This method
        /// does not validate that the certificate is trusted.
        /// </summary>
        /// <returns>true if signature is valid, false otherwise</returns>
        private bool HasValidSignature()
        {
            // Three checks must all pass: the embedded PE digest equals the recomputed hash, the
            // message-digest attribute equals the hash of the content, and the RSA signature
            // covers the authenticated attributes.
            HashAlgorithm ha = null;
            RSACryptoServiceProvider enc = null;
            try
            {
                int idx = 0;
                // ContentInfo holds the content-type OID followed by the explicit content wrapper,
                // read in that order from one index.
                Asn1 contentOID = Asn1.Parse(_sdContentInfo.Value, ref idx);
                Asn1 contentData = Asn1.Parse(_sdContentInfo.Value, ref idx);
                if (CryptUtil.ToOid(contentOID.Value) != SpcIndirectDataContext)
                {
                    return false;
                }
                Asn1 spcInfo = Asn1.Parse(contentData.Value);
                idx = 0;
                Asn1 spcIndirectAttrs = Asn1.Parse(spcInfo.Value, ref idx);
                Asn1 spcIndirectData = Asn1.Parse(spcInfo.Value, ref idx);
                idx = 0;
                Asn1 spcOid = Asn1.Parse(spcIndirectData.Value, ref idx);
                Asn1 spcDigest = Asn1.Parse(spcIndirectData.Value, ref idx);
                if (!CryptUtil.BytesEqual(spcDigest.Value, _hash))
                {
                    return false;
                }

                ha = HashAlgorithm.Create(GetDigestAlgorithm());
                // check that the SpcInfo has the same hash
                byte[] contentHash = ha.ComputeHash(spcInfo.Value);

                Hashtable authAttrs = this.GetAuthenticatedAttributes();
                // This OID is the PKCS#9 messageDigest attribute. If it is absent, the null
                // dereference is caught and the method returns false.
                Asn1 spcAttrHash = (Asn1)authAttrs["1.2.840.113549.1.9.4"];
                // The content is hashed without its outer tag and length, and the attribute value
                // is unwrapped from its SET before the two are compared.
                if (!CryptUtil.BytesEqual(contentHash, Asn1.Parse(spcAttrHash.Value).Value))
                {
                    return false;
                }

                // The authenticated attributes are hashed with a SET tag (0x31) in place of the
                // context tag, as ParsePkcs7Data arranged. The signature covers that form.
                byte[] attrsHash = ha.ComputeHash(_rawAuthAttrs);

                // check that rest of info is signed with developer cert
                string oid = CryptoConfig.MapNameToOID(GetDigestAlgorithm());
                X509Cert devCert = GetSignerCertificate();
                // The cast assumes an RSA signer. A DSA key throws, and the catch turns that into
                // false.
                enc = (RSACryptoServiceProvider)devCert.GetCryptoServiceProvider();
                return enc.VerifyHash(attrsHash, oid, _siEncryptedDigest.Value);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (ha != null)
                {
                    ha.Clear();
                }
                if (enc != null)
                {
                    enc.Clear();
                }
            }
        }

        private bool ParseAndHashPEData(Stream stream)
        {
            StreamHasher sh = null;
            try
            {
                // we're going to read the DOS header plus the 'MZ' signature
                byte[] data = new byte[176];

                // The first 64 bytes are the DOS header. The signature at offset 0 must be "MZ"
                // (0x5A4D), and the dword at offset 60 points to the PE signature.
                stream.Position = 0;
                stream.Read(data, 0, 64);
                if (BitConverter.ToUInt16(data, 0) != 0x5A4D)
                {
                    return false;
                }
                int peSigOffset = BitConverter.ToInt32(data, 60);
                // sanity check
                if (peSigOffset <= 0 || peSigOffset >= stream.Length)
                {
                    return false;
                }

                stream.Position = peSigOffset;
                // The 176 bytes read from the PE signature cover the checksum at +88 and the
                // certificate-table directory entry, at +152 for PE32 or +168 for PE32+.
                stream.Read(data, 0, 176);
                // verify this is a PE file
                if (BitConverter.ToUInt16(data, 0) != 0x4550)
                {
                    return false;
                }

                int certDirOffset = BitConverter.ToUInt16(data, 24) == 0x20b ? 168 : 152;
                int winCertOffset = BitConverter.ToInt32(data, certDirOffset);
                int winCertSize = BitConverter.ToInt32(data, certDirOffset + 4);

                // need to grab this before we parse/hash data
                if (winCertOffset <= 0 || winCertSize <= 0)
                {
                    return false;
                }
                // The first 8 bytes of the certificate entry are its length, revision and type, so
                // the PKCS#7 blob starts 8 bytes in. A size under 8 throws and gives false.
                _signature = new byte[winCertSize - 8];
                stream.Position = winCertOffset + 8;
                stream.Read(_signature, 0, _signature.Length);

                // The signature must be parsed before hashing, because the digest algorithm is
                // taken from the signed data.
                ParsePkcs7Data(_signature);

                string digestAlg = this.GetDigestAlgorithm();

                // verify the PE file hash
                sh = new StreamHasher(stream, digestAlg, 16384);
                sh.BeginHash();

                int peChecksumOffset = peSigOffset + 88;
                int afterChecksumOffset = peSigOffset + 92;
                // The 4-byte checksum field is skipped. For example, with the PE signature at 0x80
                // the file is hashed over 0 to 0xD8, and again from 0xDC.
                sh.HashRange(0, peChecksumOffset);
                // The bytes after the checksum run up to the certificate-table entry.
                // The 8-byte entry itself is then skipped.
                sh.HashRange(afterChecksumOffset, certDirOffset - 92);

                // hash the rest of the file up to the certificate table
                int stubOffset = peSigOffset + certDirOffset + 8;
                // Everything after the headers is hashed except winCertSize bytes at the end. This
                // assumes the certificate table is the last thing in the file.
                int stubSize = sh.Length - stubOffset - winCertSize;
                _hash = sh.EndHash(stubOffset, stubSize);
                return true;
            }
            catch
            {
            }
            finally
            {
                if (sh != null)
                {
                    sh.Dispose();
                }
            }

            return false;
        }

        private void ParsePkcs7Data(byte[] signature)
        {
            try
            {
                int idx = 0;
                // ContentInfo must be SignedData. Any failure below is rethrown as a single
                // generic format exception.
                Asn1 contentInfo = Asn1.Parse(signature);
                Asn1 contentType = Asn1.Parse(contentInfo.Value, ref idx);
                if (CryptUtil.ToOid(contentType.Value) != SignedData)
                {
                    throw new Exception("Invalid content type");
                }
                Asn1 content = Asn1.Parse(contentInfo.Value, ref idx);
                idx = 0;

                _signedData = Asn1.Parse(content.Value);
                _sdVersion = Asn1.Parse(_signedData.Value, ref idx);
                _sdDigestAlgorithms = Asn1.Parse(_signedData.Value, ref idx);
                _sdContentInfo = Asn1.Parse(_signedData.Value, ref idx);
                Asn1 ctx = Asn1.Parse(_signedData.Value, ref idx);
                // The certificates [0] and CRLs [1] are both optional, so the element tag decides
                // which field the next element fills.
                if (ctx.Tag == 0xA0)
                {
                    _sdCertificates = ctx;
                    ctx = Asn1.Parse(_signedData.Value, ref idx);
                    if (ctx.Tag == 0xA1)
                    {
                        _sdCrls = ctx;
                        _sdSignerInfos = Asn1.Parse(_signedData.Value, ref idx);
                    }
                    else
                    {
                        _sdSignerInfos = ctx;
                    }
                }
                else if (ctx.Tag == 0xA1)
                {
                    _sdCrls = ctx;
                    _sdSignerInfos = Asn1.Parse(_signedData.Value, ref idx);
                }
                else
                {
                    _sdSignerInfos = ctx;
                }

                idx = 0;
                // Only the first SignerInfo in the set is parsed. Any further signers are ignored.
                _signerInfo = Asn1.Parse(_sdSignerInfos.Value);
                _siVersion = Asn1.Parse(_signerInfo.Value, ref idx);
                _siIssuerAndSerialNumber = Asn1.Parse(_signerInfo.Value, ref idx);
                _siDigestAlgorithm = Asn1.Parse(_signerInfo.Value, ref idx);
                // The start is recorded so the raw encoded authenticated attributes, with their
                // tag and length, can be copied out for hashing.
                int start = idx;
                ctx = Asn1.Parse(_signerInfo.Value, ref idx);
                if (ctx.Tag == 0xA0)
                {
                    _siAuthenticatedAttributes = ctx;
                    _rawAuthAttrs = new byte[idx - start];
                    Array.Copy(_signerInfo.Value, start, _rawAuthAttrs, 0, idx - start);
                    // The implicit [0] tag is replaced with SET OF (0x31), because the signature
                    // is computed over the attributes encoded as a SET.
                    _rawAuthAttrs[0] = 0x31;
                    _siDigestEncryptionAlgorithm = Asn1.Parse(_signerInfo.Value, ref idx);
                }
                else
                {
                    _siDigestEncryptionAlgorithm = ctx;
                }
                _siEncryptedDigest = Asn1.Parse(_signerInfo.Value, ref idx);
                // Unauthenticated attributes, such as a countersignature, are optional trailing
                // data and are kept only when tagged [1].
                if (idx < _signerInfo.Value.Length)
                {
                    ctx = Asn1.Parse(_signerInfo.Value, ref idx);
                    if (ctx.Tag == 0xA1)
                    {
                        _siUnauthenticatedAttributes = ctx;
                    }
                }
            }
            catch
            {
                throw new Exception("Invalid PKCS#7 Format");
            }
        }

        private byte[] GetSignerSerialNumber()
        {
            int idx = 0;
            // The issuer is parsed only to advance past it. The serial number follows it.
            Asn1 issuer = Asn1.Parse(_siIssuerAndSerialNumber.Value, ref idx);
            Asn1 serialNumber = Asn1.Parse(_siIssuerAndSerialNumber.Value, ref idx);
            return serialNumber.Value;
        }

        private void ExtractCertificates()
        {
            try
            {
                // _certs is set before anything that can throw, so a failed extraction is never
                // retried. An extraction before the signature is parsed is not kept.
                _certs = new ArrayList();
                _signerCert = null;

                if (_sdCertificates == null || _sdCertificates.Value == null)
                {
                    if (_signedData == null)
                    {
                        _certs = null;
                    }
                    return;
                }
                int idx = 0;
                while (idx < _sdCertificates.Value.Length)
                {
                    Asn1 cert = Asn1.Parse(_sdCertificates.Value, ref idx);
                    _certs.Add(new X509Cert(cert));
                }
                byte[] signerSerialNumber = GetSignerSerialNumber();
                foreach (X509Cert item in _certs)
                {
                    // The signer is matched by serial number alone, without the issuer. The first
                    // certificate that matches wins.
                    if (CryptUtil.BytesEqual(item.GetSerialNumber(), signerSerialNumber))
                    {
                        _signerCert = item;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        private Hashtable ParseAuthAttributes(Asn1 attrs)
        {
            try
            {
                int idx = 0;
                Hashtable parsedAttrs = new Hashtable();
                while (idx < attrs.Value.Length)
                {
                    int tmpIdx = 0;
                    Asn1 attrContainer = Asn1.Parse(attrs.Value, ref idx);
                    Asn1 attrObjID = Asn1.Parse(attrContainer.Value, ref tmpIdx);
                    Asn1 attrVals = Asn1.Parse(attrContainer.Value, ref tmpIdx);
                    // A repeated OID overwrites the earlier one, so only the last value set is
                    // kept.
                    parsedAttrs[CryptUtil.ToOid(attrObjID.Value)] = attrVals;
                }
                return parsedAttrs;
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
