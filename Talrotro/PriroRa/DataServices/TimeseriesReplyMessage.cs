/*
 * Decodes a history-data reply into either bar ticks or raw ticks. DeserializeMessageBody reads a
 * fixed header and picks the bar or raw layout from the series type bits. When the compression
 * type is 1, the rest of the body is expanded through CDEHelper. Each tick is then decoded from
 * either the base reader or the expanded stream. Raw ticks are further classified by the high
 * nibble of their flags into typed price and size values.
 */
using System;
using System.IO;
using System.Net;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.DataServices.MetaData;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.DataServices.Replies;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire;

namespace Talrotro.PriroRa.DataServices
{

    [Talrotro.PriroRa.BBCommProtocol.ServiceCode((Byte)DataServiceProtocolServiceCodes.DataServiceHistoryData)]
    internal sealed class TimeseriesReplyMessage : ServerResponse
    {
        /// <summary>
        /// Starts as the count sent in the header; after decompression it is replaced or capped
        /// according to the expanded length.
        /// </summary>
        private int _numberOfTicks;
        private int _compressionType;
        private int _timeSeriesType;
        private RawTick[] _rawTicks;
        private BarTick[] _barTicks;
        private ReplyHeaderBase _headerReply;
        private bool _isIncomplete;

        public TimeseriesReplyMessage()
        {
            this._rawTicks = new RawTick[0];
            this._barTicks = new BarTick[0];
        }

        protected override void DeserializeMessageBody(HostOrderReader readerBase, int bodyLen)
        {
            // Holds the start position at first. Once the series type has been read, it becomes
            // the number of header bytes consumed, so the tick data length is bodyLen minus it.
            long headEnd = readerBase.BaseStream.Position;

            this._numberOfTicks = readerBase.ReadInt32();
            byte[] reserved1 = readerBase.ReadBytes(8);

            // First read out the header reply into a separate memory stream to avoid having worry about the variable length array that is _possibly_ coming back
            byte[] dataBlock = readerBase.ReadBytes(256);
            // Parsing the block from its own stream lets the base reader advance exactly 256
            // bytes, however much ReplyHeaderBase.Deserialize consumes.
            MemoryStream dataBlockStream = new MemoryStream(dataBlock);
            HostOrderReader headerReader = new HostOrderReader(dataBlockStream);
            // True only when PacketMisc equals the incomplete flag exactly, not when that flag is
            // one bit among others.
            this.IsIncomplete = this.PacketMisc == (int)DataServiceProtocol.DataServiceProtocolFlags.IS_INCOMPLETE;

            // The first two Int32 values of the block go to the ReplyHeaderBase constructor;
            // Deserialize then reads on from the same reader.
            int headerReplyStatus = headerReader.ReadInt32();
            int reserved2 = headerReader.ReadInt32();
            this._headerReply = new ReplyHeaderBase((eREPLY_XHEADERX_STATUSES)headerReplyStatus, reserved2);
            this._headerReply.Deserialize(headerReader);

            // This isn't documented but there are extra bytes for the security.  Just skip it
            byte[] securityBytes = readerBase.ReadBytes(8);

            this._compressionType = readerBase.ReadInt32();
            this._timeSeriesType = readerBase.ReadInt32();

            // Bit 0x100 or 0x2 means raw, and 0x2 without 0x100 means bar. For type 0x2 both are
            // true, and the bar branches win because they are tested first; 0x100 and 0x102 give
            // raw only.
            bool rawTickType = ((this._timeSeriesType & 0x102) != 0);
            bool barTickType = ((this._timeSeriesType & 0x2) != 0 && (this._timeSeriesType & 0x100) == 0);

            // With neither bit set, the error is logged and the method returns, leaving both tick
            // arrays empty.
            if (!rawTickType && !barTickType) {
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Error, "Invalid time series type received (Type:{0})", this._timeSeriesType);
                return;
            }

            // With the fields read above this is 4 + 8 + 256 + 8 + 4 + 4 = 284 bytes.
            headEnd = readerBase.BaseStream.Position - headEnd;

            HostOrderReader readerForTicks = readerBase;

            // check for still compressed messages and if so expand them into a new reader
            if (this._compressionType == 0x1) {
                // The decompressor is given the header tick count times 16.
                CDEHelper cde = new CDEHelper(this._numberOfTicks * 16);
                // Only the bytes after the header, bodyLen minus headEnd, are handed to the
                // decompressor.
                MemoryStream expandedStream = cde.GetDecompressedStream(readerBase.BaseStream, bodyLen - (int)headEnd);
                // The expanded bytes overwrite MessageBody from its start.
                this.MessageBody.Position = 0;
                this.MessageBody.Write(((MemoryStream)expandedStream).GetBuffer(), 0, (int)expandedStream.Length);
                if (barTickType) {
                    // For bar ticks the header count is replaced by the expanded length divided by
                    // 8, so 800 bytes give 100 entries.
                    int sizeEstimate = (int)expandedStream.Length / 8;
                    this._numberOfTicks = sizeEstimate;
                }
                else {
                    // Raw ticks are 16 bytes, so the count is capped at length / 16: a header
                    // count of 50 with 640 expanded bytes gives 40.
                    int sizeEstimate = (int)expandedStream.Length / 16;
                    this._numberOfTicks = (_numberOfTicks > sizeEstimate) ? sizeEstimate : _numberOfTicks;
                }

                readerForTicks = new HostOrderReader(expandedStream);
            }
            else if (this._compressionType != 0x0) {
                // Any compression type other than 0 or 1 is logged, and the method returns with
                // empty tick arrays.
                Logger.WriteLineIf(System.Diagnostics.TraceLevel.Error, "Unsupported compression returned from seerver for timeseries request (Type: {0}", this._compressionType);
                return;
            }
            else {
                int remainingBody = bodyLen - (int)headEnd;
                // Bar entries are checked at 4 bytes, the type alone, and raw ticks at 16. With
                // 160 bytes after the header, up to 10 raw ticks are allowed.
                int minTickSize = barTickType ? sizeof(Int32) : 16;
                if (this._numberOfTicks > remainingBody / minTickSize) {
                    throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.ProtocolException(string.Format("Timeseries tick count {0} exceeds remaining body length {1}", this._numberOfTicks, remainingBody));
                }
            }

            // allocate arrays of either raw or bar ticks
            if (this._numberOfTicks > 0) {
                // A zero or negative count leaves the arrays empty, and the loop below does not
                // run.
                if (barTickType) {
                    this._barTicks = new BarTick[this._numberOfTicks];
                }
                else if (rawTickType) {
                    this._rawTicks = new RawTick[this._numberOfTicks];
                }
            }

            // dive into the ticks and parse put them shape of BarTick or RawTick
            for (int i = 0; i < this._numberOfTicks; i++) {
                if (barTickType) {
                    this._barTicks[i].Type = (TickType)readerForTicks.ReadInt32();
                    // Only time entries carry a timestamp; every other entry copies the previous
                    // entry's time. The series must therefore open with a time entry, since at
                    // index 0 the lookback would be -1 and throw.
                    if (this._barTicks[i].Type == TickType.bTickTIME) {
                        this._barTicks[i].Time = TalrotroDateTime.ToLocalDateTime(readerForTicks.ReadInt32());
                    }
                    else {
                        this._barTicks[i].Time = this._barTicks[i - 1].Time;
                        // Volume, open interest and tick number are read as UInt32, and the price
                        // types as a 4-byte network float rounded with bRound6. Any other type
                        // reads no value bytes, so the next entry starts right after its type.
                        switch (this._barTicks[i].Type) {
                            case TickType.bTickVOLUME:
                                this._barTicks[i].Value = readerForTicks.ReadUInt32();
                                break;
                            case TickType.bTickOPEN_INTEREST:
                                this._barTicks[i].Value = readerForTicks.ReadUInt32();
                                break;
                            case TickType.bTickHIGH:
                            case TickType.bTickLOW:
                            case TickType.bTickBT_LAST_RECAP:
                            case TickType.bTickOPEN:
                            case TickType.bTickBT_MKT_TURN:
                                byte[] convVal = readerForTicks.ReadBytes(4);
                                this._barTicks[i].Value = FloatConv.bRound6(FloatConv.NetworkToHostFloat(convVal));
                                break;
                            case TickType.bTickTICK_NUM:
                                this._barTicks[i].Value = readerForTicks.ReadUInt32();
                                break;
                        }
                    }
                }
                else if (rawTickType) {
                    // Each raw tick is 16 bytes: the time, the float value, 4 flag bytes and the
                    // size.
                    this._rawTicks[i].Time = TalrotroDateTime.ToLocalDateTime(readerForTicks.ReadInt32());
                    this._rawTicks[i].Value = FloatConv.bRound6(FloatConv.NetworkToHostFloat(readerForTicks.ReadBytes(4)));
                    this._rawTicks[i].Flags = readerForTicks.ReadBytes(4);
                    this._rawTicks[i].Size = (int)readerForTicks.ReadInt32();

                    // The tick kind is the high nibble of the first flag byte, so 0x41 gives 4,
                    // Trade; values outside TimeSeriesRawTickTypes become bTickUNKNOWN.
                    int tickType = (this._rawTicks[i].Flags[0] & 0xF0) >> 4;

                    switch ((TimeSeriesRawTickTypes)tickType) {
                        case TimeSeriesRawTickTypes.Ask:
                            // BitConverter followed by NetworkToHostOrder reads the flag bytes as
                            // a big-endian Int32 on any host, with Flags[0] as the top byte. The
                            // market maker number is bits 5 to 14, and bit 26 adds 1024: field 3
                            // with bit 26 set gives 1027.
                            int hostFlags = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(this._rawTicks[i].Flags, 0));
                            int bit1 = (hostFlags & 0x04000000) >> 26;
                            int mktMaker = (hostFlags >> 5) & 0x3FF;
                            
                            if (bit1 != 0) {
                                mktMaker += 0x3FF + 1;
                            }
                            
                            // A nonzero market maker selects the market-maker ask type, whose
                            // Value is set to BBValMissing; zero gives a plain ask.
                            if (mktMaker != 0) {
                                this._rawTicks[i].Type = MetaData.TickType.bTickASK_MKT_MAKER;
                                this._rawTicks[i].TickValues.AskMktMaker.Price = this._rawTicks[i].Value;
                                this._rawTicks[i].TickValues.AskMktMaker.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                                this._rawTicks[i].TickValues.AskMktMaker.MktMaker = mktMaker;
                                this._rawTicks[i].TickValues.AskMktMaker.Value = FloatConv.BBValMissing;
                            }
                            else {
                                this._rawTicks[i].Type = MetaData.TickType.bTickASK;
                                this._rawTicks[i].TickValues.Ask.Price = this._rawTicks[i].Value;
                                // A size of 0 is stored as BBValMissing, as in every branch that
                                // sets a size.
                                this._rawTicks[i].TickValues.Ask.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                            }

                            break;
                        case TimeSeriesRawTickTypes.Bid:
                            // Decoded the same way as the ask branch, choosing the bid
                            // market-maker type or the plain bid type.
                            hostFlags = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(this._rawTicks[i].Flags, 0));
                            bit1 = (hostFlags & 0x04000000) >> 26;
                            mktMaker = (hostFlags >> 5) & 0x3FF;

                            if (bit1 != 0) {
                                mktMaker += 0x3FF + 1;
                            }

                            if (mktMaker != 0) {
                                this._rawTicks[i].Type = MetaData.TickType.bTickBID_MKT_MAKER;
                                this._rawTicks[i].TickValues.BidMktMaker.Price = this._rawTicks[i].Value;
                                this._rawTicks[i].TickValues.BidMktMaker.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                                this._rawTicks[i].TickValues.BidMktMaker.MktMaker = mktMaker;
                                this._rawTicks[i].TickValues.BidMktMaker.Value = FloatConv.BBValMissing;
                            }
                            else {
                                this._rawTicks[i].Type = MetaData.TickType.bTickBID;
                                this._rawTicks[i].TickValues.Bid.Price = this._rawTicks[i].Value;
                                this._rawTicks[i].TickValues.Bid.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                            }
                            break;
                        case TimeSeriesRawTickTypes.Mid:
                            this._rawTicks[i].Type = MetaData.TickType.bTickBT_MID_PRICE;
                            this._rawTicks[i].TickValues.BtMidPrice.Price = this._rawTicks[i].Value;
                            this._rawTicks[i].TickValues.BtMidPrice.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                            break;
                        case TimeSeriesRawTickTypes.Trade:
                            this._rawTicks[i].Type = MetaData.TickType.bTickTRADE;
                            this._rawTicks[i].TickValues.Trade.Price = this._rawTicks[i].Value;
                            this._rawTicks[i].TickValues.Trade.Size = (_rawTicks[i].Size != 0 ? this._rawTicks[i].Size : FloatConv.BBValMissing);
                            break;
                        case TimeSeriesRawTickTypes.Take:
                            this._rawTicks[i].Type = MetaData.TickType.bTickTAKE;
                            this._rawTicks[i].TickValues.Take.Price = this._rawTicks[i].Value;
                            this._rawTicks[i].TickValues.Take.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                            break;
                        case TimeSeriesRawTickTypes.Hit:
                            this._rawTicks[i].Type = MetaData.TickType.bTickHIT;
                            this._rawTicks[i].TickValues.Hit.Price = this._rawTicks[i].Value;
                            this._rawTicks[i].TickValues.Hit.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                            break;
                        case TimeSeriesRawTickTypes.AtTrade:
                            this._rawTicks[i].Type = MetaData.TickType.bTickAT_TRADE;
                            this._rawTicks[i].TickValues.AtTrade.Price = this._rawTicks[i].Value;
                            this._rawTicks[i].TickValues.AtTrade.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                            break;
                        case TimeSeriesRawTickTypes.Settle:
                            this._rawTicks[i].Type = MetaData.TickType.bTickSETTLE;
                            // Settle ticks set only a price; no size is assigned.
                            this._rawTicks[i].TickValues.Settle.Price = this._rawTicks[i].Value;
                            break;
                        case TimeSeriesRawTickTypes.AskBest:
                            this._rawTicks[i].Type = MetaData.TickType.bTickASK_BEST;
                            this._rawTicks[i].TickValues.AskBest.Price = this._rawTicks[i].Value;
                            this._rawTicks[i].TickValues.AskBest.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                            break;
                        case TimeSeriesRawTickTypes.BidBest:
                            this._rawTicks[i].Type = MetaData.TickType.bTickBID_BEST;
                            this._rawTicks[i].TickValues.BidBest.Price = this._rawTicks[i].Value;
                            this._rawTicks[i].TickValues.BidBest.Size = (this._rawTicks[i].Size != 0) ? this._rawTicks[i].Size : FloatConv.BBValMissing;
                            break;
                        // Unmatched kinds get bTickUNKNOWN, and no TickValues are filled.
                        default:
                            this._rawTicks[i].Type = MetaData.TickType.bTickUNKNOWN;
                            break;
                    }
                }
            }
        }

        public override void Serialize(NetworkOrderWriter writer, bool mac)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Exposes the raw series type, including the bits tested during decoding, cast to
        /// IntraDayType.
        /// </summary>
        public IntraDayType TimeSeriesType { get { return (IntraDayType)this._timeSeriesType; } }
        public RawTick[] RawTicks { get { return this._rawTicks; } }
        public BarTick[] BarTicks { get { return this._barTicks; } }
        public ReplyHeaderBase HeaderReply { get { return _headerReply; } }
        /// <summary>
        /// Has a public setter; DeserializeMessageBody also assigns it from PacketMisc.
        /// </summary>
        public bool IsIncomplete { get { return _isIncomplete; } set { _isIncomplete = value; } }

        /// <summary>
        /// Values of the high flag nibble; 0 and 11 to 15 have no member and fall to the default
        /// case.
        /// </summary>
        private enum TimeSeriesRawTickTypes
        {
            Ask = 1,
            Bid = 2,
            Mid = 3,
            Trade = 4,
            Take = 5,
            Hit = 6,
            AtTrade = 7,
            Settle = 8,
            AskBest = 9,
            BidBest = 10
        }
    }
}
