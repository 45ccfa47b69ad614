/*
 * Decodes a service-code 71 reply holding a flat list of Int32 entitlement ids. The body is a
 * leading count followed by that many ids; leftover body bytes are logged and read past.
 */
using System;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    [ServiceCode(71)]
    internal sealed class ServerApiUserEntitlementsReplyMessage : ServerResponse
    {
        /// <summary>
        /// Null until a positive count is decoded, so a zero or negative count leaves it null.
        /// </summary>
        private int[] _eids;

        public ServerApiUserEntitlementsReplyMessage()
        {
        }

        public int[] Eids {
            get { return _eids; }
        }

        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            int entitlementCount = 0;
            if (bodyLen < sizeof(Int32)) {
                throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.ProtocolException(string.Format("ServerApiUserEntitlements body length {0} shorter than minimum {1} doesn't match item size received {1}", bodyLen, sizeof(Int32)));
            }
            entitlementCount = reader.ReadInt32();
            bodyLen -= sizeof(Int32);

            // Each id takes 4 bytes, so with 8 bytes left after the count at most 2 ids are
            // accepted.
            if (entitlementCount > bodyLen / sizeof(Int32)) {
                throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.ProtocolException(string.Format("ServerApiUserEntitlements entitlement count {0} exceeds remaining body length {1}", entitlementCount, bodyLen));
            }
            
            if (entitlementCount > 0) {
                _eids = new int[entitlementCount];

                for (int item = 0; item < entitlementCount; item++) {
                    _eids[item] = reader.ReadInt32();
                    bodyLen -= sizeof(Int32);
                }
            }

            // Reading the leftover bytes leaves the reader at the end of the declared body even
            // when that body is longer than the ids need.
            if (bodyLen > 0) {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Warning, "{0} bytes remaining ServerApiUserEntitlements method - will consume", bodyLen);
                reader.ReadBytes(bodyLen);
            }
        }

    }
}
