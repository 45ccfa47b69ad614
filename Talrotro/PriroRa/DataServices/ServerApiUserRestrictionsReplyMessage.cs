/*
 * Parses the body of a service-code-70 reply into restriction rows. The body starts with a 12-byte
 * header of three int32 values: a total count, the row count for this message and the row size.
 * After that come the rows, each made of ten int32 values. DeserializeMessageBody checks the row
 * size and the row count against the remaining body length before it reads anything. It then
 * discards any leftover bytes with a warning, and the properties expose what was parsed.
 */
using System.Diagnostics;

using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.PriroRa.DataServices
{
    [ServiceCode(70)]
    sealed class ServerApiUserRestrictionsReplyMessage : ServerResponse
    {
        /// <summary>
        /// Ten 4-byte integers per row, one for each RawRestrictionInfo field.
        /// </summary>
        public const int ExpectedItemSize = 40;

        /// <summary>
        /// One row, with its fields filled in the same order they appear on the wire.
        /// </summary>
        internal class RawRestrictionInfo
        {
            public int _entitlementId;  //  ENTITLEMENT_ID  
            public int _reasonCode;  //  REASON_CODE
            public int _showPcsClass;  //  SHOW_PCS_CLASS
            public int _pcs;  //  PCS
            public int _pcsClass;  //  PCS_CLASS
            public int _showMop;  //  SHOW_MOP
            public int _asidShowInsidePrice;  //  ASID_SHOW_INSIDE_PRICE
            public int _asidMopLevel;  //  ASID_MOP_LEVEL
            public int _userShowInsidePrice;  //  USER_SHOW_INSIDE_PRICE
            public int _userMopLevel;  //  USER_MOP_LEVEL
        }

        /// <summary>
        /// Taken from the header as read; only _numItems decides how many rows are parsed.
        /// </summary>
        private int _totalNumItems;
        private int _numItems;
        private int _itemSize;

        private RawRestrictionInfo[] _rawRestrictionInfo;

        public int TotalRestrictions
        {
            get
            {
                return _totalNumItems;
            }
        }

        public int TotalRestrictionsThisMessage
        {
            get
            {
                return _numItems;
            }
        }

        /// <summary>
        /// Stays null when the second header count is zero or negative.
        /// </summary>
        public RawRestrictionInfo[] RestrictionInfo
        {
            get
            {
                return _rawRestrictionInfo;
            }
        }

        public ServerApiUserRestrictionsReplyMessage()
            : base()
        { }

        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            // Cleared first so that a header rejected below leaves no totals or rows from an
            // earlier parse.
            _totalNumItems = 0;
            _rawRestrictionInfo = null;

            // Expect at least 12 Bytes: total count, count in this message, row size

            if (bodyLen < 12)
            {
                throw new BBCommProtocol.Exceptions.ProtocolException(string.Format("ServerApiRestriction body length {0} shorter than minimum {1} doesn't match item size received {1}", bodyLen, 12));
            }

            _totalNumItems = reader.ReadInt32();
            _numItems = reader.ReadInt32();
            _itemSize = reader.ReadInt32();

            // From here on, bodyLen counts the bytes not yet read.
            bodyLen -= 12;

            // If numerous rows returned per this message, read each row
            if (_numItems > 0)
            {
                if (_itemSize != ExpectedItemSize)
                {
                    throw new BBCommProtocol.Exceptions.ProtocolException(
                            string.Format("Expected item size {0} doesn't match item size received {1}", ExpectedItemSize, _itemSize));
                }

                // The long cast keeps a huge count from overflowing. For example, 3 rows need 120
                // bytes, so a remaining length of 100 throws here before any row is read.
                if ((long)_numItems * ExpectedItemSize > bodyLen)
                {
                    throw new BBCommProtocol.Exceptions.ProtocolException(
                            string.Format("Item count {0} exceeds remaining body length {1}", _numItems, bodyLen));
                }

                _rawRestrictionInfo = new RawRestrictionInfo[_numItems];

                for (int i = 0; i < _numItems; ++i)
                {
                    _rawRestrictionInfo[i] = new RawRestrictionInfo();
                    _rawRestrictionInfo[i]._entitlementId = reader.ReadInt32();
                    _rawRestrictionInfo[i]._reasonCode = reader.ReadInt32();
                    _rawRestrictionInfo[i]._showPcsClass = reader.ReadInt32();
                    _rawRestrictionInfo[i]._pcs = reader.ReadInt32();
                    _rawRestrictionInfo[i]._pcsClass = reader.ReadInt32();
                    _rawRestrictionInfo[i]._showMop = reader.ReadInt32();
                    _rawRestrictionInfo[i]._asidShowInsidePrice = reader.ReadInt32();
                    _rawRestrictionInfo[i]._asidMopLevel = reader.ReadInt32();
                    _rawRestrictionInfo[i]._userShowInsidePrice = reader.ReadInt32();
                    _rawRestrictionInfo[i]._userMopLevel = reader.ReadInt32();

                    // Keeps bodyLen in step with what has been read, so that only surplus bytes
                    // remain after the loop.
                    bodyLen -= ExpectedItemSize;
                }
            }

            // Consumes any trailing bytes so the reader ends at the end of the body, whether or
            // not rows were present.
            if (bodyLen > 0)
            {
                Logger.WriteLineIf(TraceLevel.Warning, "{0} bytes remaining ServerApiRestrictions method - will consume", bodyLen);
                reader.ReadBytes(bodyLen);
            }
        }
    }
}
