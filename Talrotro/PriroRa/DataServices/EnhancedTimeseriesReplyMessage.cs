using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.DataServices.MetaData;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
  /// <summary>
  /// The message container for an EnhancedTimeseriesReply message from the server.
  /// </summary>
  [ServiceCode((int) BBCommProtocol.eServiceCodes.SC_TIMESERIES_ENHANCED_REPLY)]
  sealed class EnhancedTimeseriesReplyMessage : ServerResponse
  {
    /// <summary>
    /// Values 1 to 10 match the high nibble of the type byte; any other code falls to the default
    /// case.
    /// </summary>
    private enum TimeSeriesRawTickTypes : int
    {
      Ask = 1,
        Bid,
        Mid,
        Trade,
        Take,
        Hit,
        AtTrade,
        Settle,
        AskBest,
        BidBest
    }

    private int _numberOfTicks;
    private int _compressionType;
    private int _timeSeriesType;
    private ExtendedRawTick[] _extendedRawTicks;
    private ReplyHeaderBase _headerReply;
    private bool _isIncomplete;
    private int _reserved;
    private int _headerLength;

    /// <summary>
    /// Contains both a RawTick and a SmartTick which are related.
    /// Helps to ensure that related raw ticks and smart ticks are handled
    /// appropriately when they are decoded together
    /// </summary>
    public class ExtendedRawTick
    {
      ///<summary/>
      public ExtendedRawTick()
      {}

      ///<summary/>
      public ExtendedRawTick(RawTick rawTick, SmartTick smartTick)
      {
        _rawTick = rawTick;
        _smartTick = smartTick;
      }

      private RawTick _rawTick;
      /// <summary>
      /// Gets or sets the raw tick.
      /// </summary>
      /// <value>The raw tick.</value>
      public RawTick RawTick
      {
        get { return _rawTick; }
        set { _rawTick = value; }
      }

      private SmartTick _smartTick;
      /// <summary>
      /// Gets or sets the smart tick.
      /// </summary>
      /// <value>The smart tick.</value>
      public SmartTick SmartTick
      {
        get { return _smartTick; }
        set { _smartTick = value; }
      }
    }

    /// <summary>
    /// Records all of the intraday ticks into an array for later retrieval by the user.
    /// </summary>
    public EnhancedTimeseriesReplyMessage()
    {
      // Starts empty so ExtendedRawTicks is never null when deserialization returns early.
      _extendedRawTicks = new ExtendedRawTick[0];
    }

    /// <summary>
    /// Deserializes the message body.  This method should be overloaded by all of
    /// the messages that have a non-empty message body.
    /// </summary>
    /// <param name="readerBase">The byte oriented reader, already set to the beginning of the 
    /// message body, which can be wrapped to make deserialization easier
    /// based on the message body's defined type.</param>
    /// <param name="bodyLen">The length of the body.</param>
    protected override void DeserializeMessageBody(HostOrderReader readerBase, int bodyLen)
    {
      // The start position is kept so the prefix length can be subtracted from bodyLen before
      // decompression.
      long pos = readerBase.BaseStream.Position;
      _headerLength = readerBase.ReadInt16();
      _reserved = readerBase.ReadInt16();
      _timeSeriesType = readerBase.ReadInt32();
      // The reply header lives in a fixed 256-byte block parsed from its own stream, so header
      // parsing cannot run past it into the tick data.
      Byte[] header = readerBase.ReadBytes(256);
      MemoryStream ms = new MemoryStream(header);
      HostOrderReader reader = new HostOrderReader(ms);

      // Set before any early return, so it reflects PacketMisc even for replies that are rejected
      // below.
      IsIncomplete = (PacketMisc == (int) BBCommProtocol.eSERVERPERSISTENCECODE.PRIORITY_PARTIAL_RESP);
      int replyType = reader.ReadInt32();
      int exceptionCode = reader.ReadInt32();
      _headerReply = new ReplyHeaderBase((eREPLY_XHEADERX_STATUSES)replyType, exceptionCode);
      _headerReply.Deserialize(reader);

      _compressionType = readerBase.ReadInt32();
      // An unexpected type leaves the tick array empty and the rest of the body unread.
      if (_timeSeriesType != (int) IntraDayType.ENHANCED_EVENTS)
      {
        Logger.WriteLineIf(TraceLevel.Error, "Invalid time series type received (Type:{0})", _timeSeriesType);
        return;
      }


      _numberOfTicks = readerBase.ReadInt32();
      // The prefix is 2 + 2 + 4 + 256 + 4 + 4 = 272 bytes, so the compressed data is bodyLen - 272
      // bytes.
      pos = readerBase.BaseStream.Position - pos;
      // Read into MessageBody
      HostOrderReader localReader = readerBase;

      if (_compressionType == (int) CompressionType.CODING_DIFF_EXPONENTIAL)
      {
        // The argument is 32 bytes per tick, e.g. 100 ticks give 3200.
        CDEHelper cdeHelper = new CDEHelper(_numberOfTicks*32);

        MemoryStream decompressedData = cdeHelper.GetDecompressedStream(localReader.BaseStream,
                                                                        bodyLen - (int) pos);
        // MessageBody is overwritten from its start with the decompressed bytes; GetBuffer exposes
        // spare capacity, so only Length bytes are copied.
        MessageBody.Position = 0;
        MessageBody.Write(decompressedData.GetBuffer(), 0, (int) decompressedData.Length);
        localReader = new HostOrderReader(decompressedData);
      }
      else if (_compressionType != (int) CompressionType.COMPRESSION_NONE)
      {
        Logger.WriteLineIf(TraceLevel.Error, "Unsupported compression returned from server for timeseries request (Type: {0}", _compressionType);
        return;
      }

      ArrayList ticks = new ArrayList();
      for (int i = 0; i < _numberOfTicks; i++)
      {
        bool tickHasExtensionFlag = false;
        RawTick rawTick;
        rawTick = new RawTick();

        byte numberOfTickFiltersBitField = 0x00;
        int tickFilterWord = 0x00;

        // Each tick is a 4-byte time, a 4-byte float price, 4 flag bytes and a 4-byte size, plus
        // one type byte when the first flag byte is 0xFF.
        rawTick.Time = TalrotroDateTime.ToLocalDateTime(localReader.ReadInt32());

        // Price
        rawTick.Value = FloatConv.bRound6(FloatConv.NetworkToHostFloat((localReader.ReadBytes(4))));

        // Read flags into temporary array
        // MSB - LSB, so the flags array is MSB at index 0, LSB at index 3
        rawTick.Flags = localReader.ReadBytes(4);

        // Size
        rawTick.Size = localReader.ReadInt32();


        // The type code is the high nibble of the first flag byte, e.g. 0x4A gives 4, Trade.
        int typeCode = rawTick.Flags[0] >> 4;

        // A first flag byte of 0xFF marks an extended tick; the type code is then taken from the
        // high nibble of the next byte.
        if (rawTick.Flags[0] == 0xFF)
        {
          // Extended tick type
          byte extendedType = localReader.ReadByte();
          typeCode = extendedType >> 4;
          tickHasExtensionFlag = true;
        }

        switch ((TimeSeriesRawTickTypes) typeCode)
        {
          case TimeSeriesRawTickTypes.Ask:
            // The flag bytes arrive most significant first; NetworkToHostOrder turns them into the
            // same integer on any host byte order.
            int askFeedFlags = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(rawTick.Flags, 0));

            // Extract extended market maker codes
            int asklsb = (askFeedFlags & 0x4000000) >> 26;
            // Bits 5 to 14 give a code from 0 to 1023, and bit 26 adds 1024. For example,
            // 0x04000040 gives 2 + 1024 = 1026.
            int askMktMaker = (askFeedFlags >> 5) & 0x3ff;

            if (asklsb != 0)
              askMktMaker += 1024;

            // A nonzero market maker code makes this a market maker quote; code 0 is a plain ask.
            if ((askMktMaker != 0))
            {
              rawTick.Type = TickType.bTickASK_MKT_MAKER;
              rawTick.TickValues.AskMktMaker.Price = rawTick.Value;
              // A size of 0 is stored as BBValMissing rather than zero; the other cases follow the
              // same rule.
              rawTick.TickValues.AskMktMaker.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
              rawTick.TickValues.AskMktMaker.MktMaker = askMktMaker;
              rawTick.TickValues.AskMktMaker.Value = FloatConv.BBValMissing; // not sent by quotserver
            }
            else
            {
              rawTick.Type = TickType.bTickASK;
              rawTick.TickValues.Ask.Price = rawTick.Value;
              rawTick.TickValues.Ask.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
            }
            break;

          case TimeSeriesRawTickTypes.Bid:
            int bidFeedFlags = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(rawTick.Flags, 0));

            // Extract extended market maker codes
            int bidlsb = (bidFeedFlags & 0x4000000) >> 26;
            int bidMktMaker = (bidFeedFlags >> 5) & 0x3ff;

            if (bidlsb != 0)
              bidMktMaker += 1024;

            if (bidMktMaker != 0)
            {
              rawTick.Type = TickType.bTickBID_MKT_MAKER;
              rawTick.TickValues.BidMktMaker.Price = rawTick.Value;
              rawTick.TickValues.BidMktMaker.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
              rawTick.TickValues.BidMktMaker.MktMaker = bidMktMaker;
              rawTick.TickValues.BidMktMaker.Value = FloatConv.BBValMissing; // not sent by quotserver
            }
            else
            {
              rawTick.Type = TickType.bTickBID;
              rawTick.TickValues.Bid.Price = rawTick.Value;
              rawTick.TickValues.Bid.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
            }
            break;

          case TimeSeriesRawTickTypes.Mid:
            rawTick.Type = TickType.bTickBT_MID_PRICE;
            rawTick.TickValues.BtMidPrice.Price = rawTick.Value;
            rawTick.TickValues.BtMidPrice.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
            break;

          case TimeSeriesRawTickTypes.Trade:
            rawTick.Type = TickType.bTickTRADE;
            rawTick.TickValues.Trade.Price = rawTick.Value;
            rawTick.TickValues.Trade.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
            break;

          case TimeSeriesRawTickTypes.Take:
            rawTick.Type = TickType.bTickTAKE;
            rawTick.TickValues.Take.Price = rawTick.Value;
            rawTick.TickValues.Take.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
            break;

          case TimeSeriesRawTickTypes.Hit:
            rawTick.Type = TickType.bTickHIT;
            rawTick.TickValues.Hit.Price = rawTick.Value;
            rawTick.TickValues.Hit.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
            break;

          case TimeSeriesRawTickTypes.AtTrade:
            rawTick.Type = TickType.bTickAT_TRADE;
            rawTick.TickValues.AtTrade.Price = rawTick.Value;
            rawTick.TickValues.AtTrade.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
            break;

          case TimeSeriesRawTickTypes.Settle:
            rawTick.Type = TickType.bTickSETTLE;
            rawTick.TickValues.Settle.Price = rawTick.Value;
            // Settle ticks carry only a price; the size is not copied.
            break;

          case TimeSeriesRawTickTypes.AskBest:
            rawTick.Type = TickType.bTickASK_BEST;
            rawTick.TickValues.AskBest.Price = rawTick.Value;
            rawTick.TickValues.AskBest.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
            break;

          case TimeSeriesRawTickTypes.BidBest:
            rawTick.Type = TickType.bTickBID_BEST;
            rawTick.TickValues.BidBest.Price = rawTick.Value;
            rawTick.TickValues.BidBest.Size = rawTick.Size != 0 ? rawTick.Size : FloatConv.BBValMissing;
            break;

          default:
            // Unknown codes still produce a tick with this out-of-range type and are added to the
            // list.
            rawTick.Type = (TickType) Int32.MaxValue; // invalid;
            break;
        }

        ExtendedRawTick extendedRawTick = new ExtendedRawTick();

        // A SmartTick is created for every tick but decoded only when the extension flag is set.
        SmartTick smartTick = new SmartTick(typeCode, true);

        extendedRawTick.RawTick = rawTick;
        extendedRawTick.SmartTick = smartTick;

        // Add it to the ExtendedRawTick to the array list		
        ticks.Add(extendedRawTick);

        // An extended tick carries a filter byte, a 2-byte filter word and the smart tick payload,
        // all of which must be read before the next tick starts.
        if (tickHasExtensionFlag)
        {
          //need to decode smarttick here.
          numberOfTickFiltersBitField = localReader.ReadByte();
          tickFilterWord = localReader.ReadInt16();

          smartTick.DecodeTick(localReader);

          extendedRawTick.SmartTick = smartTick;
        }
      }


      // The array keeps the wire order of the ticks.
      _extendedRawTicks = (ExtendedRawTick[]) ticks.ToArray(typeof (ExtendedRawTick));
    }

    /// <summary>
    /// Type of timeseries service requested
    /// </summary>
    public IntraDayType TimeSeriesType
    {
      // Returns the raw received value cast to the enum, even though only ENHANCED_EVENTS replies
      // are decoded.
      get { return (IntraDayType)_timeSeriesType; }
    }

    /// <summary>
    /// Gets the extended raw ticks.
    /// </summary>
    /// <value>The extended raw ticks.</value>
    public ExtendedRawTick[] ExtendedRawTicks
    {
      get { return _extendedRawTicks; }
    }

    /// <summary>
    /// Gets the header reply.
    /// </summary>
    /// <value>The header reply.</value>
    public ReplyHeaderBase HeaderReply
    {
      //returns the x header for further processing
      get { return _headerReply; }
    }

    /// <summary>
    /// A boolean flag, when set to true indicates the end of a intraday reply message
    /// </summary>
    public bool IsIncomplete
    {
      get { return _isIncomplete; }
      set { _isIncomplete = value; }
    }
  }
}
