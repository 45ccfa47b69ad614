/*
 * Decodes a service-code 72 reply into an array of per-ticker entitlement lists.
 * DeserializeMessageBody reads a leading Int32 entry count. Each entry then holds a ticker Int32,
 * an item count Int32 and that many Int32 entitlement ids. Every read is subtracted from bodyLen,
 * so each count is checked against the bytes still left before anything is allocated. Bytes left
 * over at the end are logged, then read and discarded.
 */
using System;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    [ServiceCode(72)]
    internal class ServerApiSecurityEntitlementsReplyMessage : ServerResponse
    {
        /// <summary>
        /// Stays null when the entry count is zero or negative; otherwise it holds one element per
        /// ticker, in wire order.
        /// </summary>
        private ServerApiSecurityEntitlementsElement[] _securityEntitlements;

        public ServerApiSecurityEntitlementsElement[] SecurityEntitlements {
            get { return _securityEntitlements; }
        }

        public ServerApiSecurityEntitlementsReplyMessage()
        {
            this._securityEntitlements = null;
        }

        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            var entitlementCount = 0;
            if (bodyLen < sizeof(Int32)) {
                throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.ProtocolException(string.Format("ServerApiSecurityEntitlements body length {0} shorter than minimum {1} doesn't match item size received {1}", bodyLen, sizeof(Int32)));
            }
            entitlementCount = reader.ReadInt32();
            bodyLen -= sizeof(Int32);

            // Each entry needs at least 8 bytes for its ticker and item count, so with 16 bytes
            // left at most 2 entries pass. A negative count passes this check and yields no
            // entries.
            if (entitlementCount > bodyLen / (sizeof(Int32) * 2)) {
                throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.ProtocolException(string.Format("ServerApiSecurityEntitlements entitlement count {0} exceeds remaining body length {1}", entitlementCount, bodyLen));
            }
            
            if (entitlementCount > 0) {
                this._securityEntitlements = new ServerApiSecurityEntitlementsElement[entitlementCount];

                for (int tickerIndex = 0; tickerIndex < entitlementCount; tickerIndex++) {
                    if (bodyLen < sizeof(Int32) * 2) {
                        throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.ProtocolException(string.Format("ServerApiSecurityEntitlements remaining body length {0} too short for entry {1}", bodyLen, tickerIndex));
                    }
                    
                    var ticker = reader.ReadInt32();
                    bodyLen -= sizeof(Int32);
                    var count = reader.ReadInt32();
                    bodyLen -= sizeof(Int32);

                    // Items are 4 bytes each: with 12 bytes left, any count above 3 is rejected.
                    if (count > bodyLen / sizeof(Int32)) {
                        throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.ProtocolException(string.Format("ServerApiSecurityEntitlements item count {0} exceeds remaining body length {1}", count, bodyLen));
                    }
                    
                    // Stays null for an item count of zero or less, so an element may carry a null
                    // list.
                    int[] entitlements = null;
                    if (count > 0) {
                        entitlements = new int[count];

                        for (int item = 0; item < count; item++) {
                            entitlements[item] = reader.ReadInt32();
                            bodyLen -= sizeof(Int32);
                        }
                    }
                    _securityEntitlements[tickerIndex] = new ServerApiSecurityEntitlementsElement(ticker, entitlements);
                }
            }

            // Reading the leftover bytes leaves the reader at the end of the declared body even
            // when the body is longer than the entries need.
            if (bodyLen > 0) {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning, "{0} bytes remaining ServerApiSecurityEntitlements message - will consume", bodyLen);
                reader.ReadBytes(bodyLen);
            }
        }

        public override void Serialize(NetworkOrderWriter writer, bool mac)
        {
            throw new NotImplementedException();
        }
    }
}
