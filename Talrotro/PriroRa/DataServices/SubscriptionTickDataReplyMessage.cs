using System;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
    [ServiceCode((Byte)DataServiceProtocolServiceCodes.DataServiceMarketData)]
    internal sealed class SubscriptionTickDataReplyMessage : ServerResponse
    {
        private BaseTick[] _ticks;

        public SubscriptionTickDataReplyMessage()
        {
            this._ticks = new BaseTick[0];
        }

        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            try {
                int numberOfTicks = reader.ReadInt32();
                // Each tick takes at least 4 bytes, so a 40-byte body allows at most 10 ticks. A
                // negative count is rejected before the array is allocated.
                if (numberOfTicks < 0 || numberOfTicks > bodyLen / sizeof(Int32)) {
                    throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.ProtocolException(string.Format("Tick count {0} exceeds body length {1}", numberOfTicks, bodyLen));
                }
                _ticks = new BaseTick[numberOfTicks];

                for (int tickIndex = 0; tickIndex < _ticks.Length; tickIndex++) {
                    int flags = reader.ReadInt32();
                    // skip time ticks
                    reader.ReadInt32();
                    // device bits
                    reader.ReadInt32();

                    byte[] mktsecflags = reader.ReadBytes(4);
                    // The third byte of the market/security flags is passed to the factory as the
                    // lost/gain flags.
                    byte lostGainFlags = mktsecflags[2];

                    // Is device open? Is device closed?
                    bool closedDevice = false;
                    // This bit means two more ints follow. Bit 0x80 of the third byte of the
                    // second int marks a closed device.
                    if ((flags & 134217728) != 0) {
                        // skip over attribute bit - there might be an extra 12 bytes with mkt value since this seems to be present
                        reader.ReadInt32();
                        byte[] attribbytes = reader.ReadBytes(4);
                        if ((attribbytes[2] & 128) != 0) {
                            closedDevice = true;
                        }
                        // rewind 20 bytes to be the start of the tick
                        reader.BaseStream.Position -= 20;
                    }
                    else {
                        // rewind both the string length and the flags bytes
                        reader.BaseStream.Position -= 12;
                    }

                    // find out what we have received using TickFactory and have it decode the additional bytes if any
                    _ticks[tickIndex] = TickFactory.CreateTick(flags, lostGainFlags, closedDevice);
                    // Both branches leave the reader 4 bytes past the start of this iteration: 24
                    // bytes read less 20, or 16 read less 12. DecodeTick therefore always starts
                    // just after the flags word.
                    _ticks[tickIndex].DecodeTick(reader);

                    // Monitor ID handling is a little convoluted.  Originally there existed a client screening bit
                    // in the ID.  At some point that bit became unused and the server began masking it off on the
                    // returning SubscribeResponse, failing to mask the ID on the tick.
                    uint maskSubscribeResponse = (uint)_ticks[tickIndex].MonitorID;
                    // Only 0x08000000 is cleared, so a raw ID of 0x08000005 becomes 5. MonitorID
                    // keeps the raw value.
                    maskSubscribeResponse &= 0xF7FFFFFF;
                    _ticks[tickIndex].InternalMonitorID = (int)maskSubscribeResponse;

                    // warn about unknown tick types if required
                    if ((_ticks[tickIndex] is UnknownTick) && (Util.Logger.Level >= System.Diagnostics.TraceLevel.Info)) {
                        // Unknown ticks are kept in the array; they are only logged at Info level
                        // or more verbose.
                        Logger.WriteLine(String.Format("SubscriptionTickDataReplyMessage.DeserializeMessageBody: Unknown tick type received. MonId: {0} Type: {1}", _ticks[tickIndex].MonitorID, _ticks[tickIndex].TickType));
                    }
                }
            }
            catch (Exception e) {

                // Any failure, including a rejected count, surfaces as a TickException with the
                // cause as its inner exception. _ticks may already hold a partly filled array.
                throw new TickException(e, "Possible tick corruption in SubscripitionTickDataReply message has caused an exception to be thrown: <{0}>", e.Message);
            }
        }

        public BaseTick[] Ticks { get { return _ticks; } }

        public override void Serialize(NetworkOrderWriter writer, bool mac)
        {
            throw new NotImplementedException();
        }
    }
}
