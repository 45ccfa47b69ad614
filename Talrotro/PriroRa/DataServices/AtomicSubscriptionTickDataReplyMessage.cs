using System;
using System.IO;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;


namespace Talrotro.PriroRa.DataServices
{
  /// <summary>
  /// The message container for an AtomicSubscriptionTickData message from the server.
  /// </summary>
  [ServiceCode((int) BBCommProtocol.eServiceCodes.SC_SUBSCRIPTION_ATOMIC_SUBSCRIPTION_TICK_DATA_REPLY)]
  internal sealed class AtomicSubscriptionTickDataReplyMessage : V1ServerResponse
  {
    /// <summary>
    /// Both values are read as 32-bit integers and widened.
    /// </summary>
    long _sequenceNumber;
    long _numberOfTicks;
    private AtomicBaseTick[] _atomicBaseTick;

    /// <summary>
    /// Creates a new instance of the AtomicSubscriptionTickDataReplyMessage.
    /// </summary>
    public AtomicSubscriptionTickDataReplyMessage()
    {}

    /// <summary>
    /// Subscription sequence number.
    /// </summary>
    /// <value>The sequence number.</value>
    public long SequenceNumber
    {
      get { return _sequenceNumber; }
    }

    /// <summary>
    /// The number of ticks contained in this reply.
    /// </summary>
    /// <value>The number of ticks.</value>
    public long NumberOfTicks
    {
      get { return _numberOfTicks; }
    }

    /// <summary>
    /// Array of ticks returned in this reply.
    /// The actual tick type will be AtomicBaseTick or any tick types derived from AtomicBaseTick.
    /// </summary>
    /// <value>Array of ticks returned in this reply.</value>
    public AtomicBaseTick[] Ticks
    {
      get { return _atomicBaseTick; }
    }

    //Checks if the LSB is on for the given byte
    private bool IsTickExtensionBitOn(byte rawByte)
    {
      // The least significant bit of the format type byte marks an extension tick, e.g. 0x05 is an
      // extension and 0x04 is not.
      if ((rawByte & 0x01) == 0x01)
        return true;

      return false;
    }

    /// <summary>
    /// Deserializes the message body.  This method should be overloaded by all of
    /// the messages that have a non-empty message body.
    /// </summary>
    /// <param name="reader">The byte oriented reader, already set to the beginning of the
    /// message body, which can be wrapped to make deserialization easier
    /// based on the message body's defined type.</param>
    /// <param name="bodyLen">The length of the body.</param>
    protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
    {
      try
      {
        //Reading subscription sequence number
        _sequenceNumber = reader.ReadInt32();	

        //Reading number of ticks
        _numberOfTicks = reader.ReadInt32(); 

        //Every tick carries at least a 16 byte header (time, microseconds,
        //format type, event length and event id), so the count can never
        //exceed what the remainder of the body is able to hold
        long maxTicks = Math.Max(0, bodyLen - 2*sizeof (int))/16;
        // With bodyLen 40 the limit is (40 - 8) / 16 = 2 ticks; a body shorter than 8 bytes gives
        // 0. Negative counts are rejected too, so a bad count cannot size the array below.
        if (_numberOfTicks < 0 || _numberOfTicks > maxTicks)
          throw new InvalidDataException(
            String.Format("Tick count {0} does not fit in a message body of {1} bytes",
                          _numberOfTicks, bodyLen));

        //Allocate memory for this sequence
        _atomicBaseTick = new AtomicBaseTick[_numberOfTicks];

        //Looping through all the ticks in response
        for (int i = 0; i < _numberOfTicks; i++)
        {
          //Refer to "AtomicBaseTick.cs" for header structure
          long timeInSeconds = reader.ReadInt64();
          int microSeconds = reader.ReadInt32();

          //Read the tickformat type byte. The LSB of this byte tells us if
          //this is a extension tick
          byte rawTickFormatType = reader.ReadByte();
          // The cast keeps the whole byte, extension bit included, so TickFactory receives the raw
          // value.
          AtomicBaseTick.TickFormatType tickType =
            (AtomicBaseTick.TickFormatType) rawTickFormatType;
          
          //Create a tick based on the fields above
          _atomicBaseTick[i] = TickFactory.CreateTick(timeInSeconds,
                                                      microSeconds, tickType);

          // The header is read in wire order: 8-byte time, 4-byte microseconds, 1-byte format,
          // 1-byte length and 2-byte event id, 16 bytes in all.
          _atomicBaseTick[i].EventLengthInWords = reader.ReadByte();
          _atomicBaseTick[i].EventId = reader.ReadUInt16();
          int totalTickLengthInBytes = 0;

          //Check if this is an extension event
          if (IsTickExtensionBitOn(rawTickFormatType))
          {
            //This is an extension event.
            _atomicBaseTick[i].IsExtensionEvent = true;
            // An extension tick adds a 2-byte length and a 2-byte event id, and its size comes
            // from ExtendedTickLengthInWords instead of EventLengthInWords.
            _atomicBaseTick[i].ExtendedTickLengthInWords = reader.ReadUInt16();
            _atomicBaseTick[i].ExtendedEventId = reader.ReadUInt16();
            // If ExtendedTickLengthInWords is 10 and the header is 20 bytes, the remaining length
            // is 40 - 20 = 20 bytes.
            totalTickLengthInBytes += _atomicBaseTick[i].ExtendedTickLengthInWords*4 -
                                      _atomicBaseTick[i].TickHeaderSizeInBytes;
          }
          else
          {
            _atomicBaseTick[i].IsExtensionEvent = false;
            // If EventLengthInWords is 6 and TickHeaderSizeInBytes is 16, the remaining length is
            // 24 - 16 = 8 bytes.
            totalTickLengthInBytes += Math.Abs(_atomicBaseTick[i].EventLengthInWords*4 -
                                      _atomicBaseTick[i].TickHeaderSizeInBytes);         
          }

          _atomicBaseTick[i].TotalTickLengthInBytes = totalTickLengthInBytes;

          // The next tick's header is read from wherever DecodeTick leaves the reader, so the
          // bytes taken here fix the alignment of every later tick.
          _atomicBaseTick[i].DecodeTick(reader);
        }
      }
      catch (Exception e)
      {
        // Every failure, including the count check and a short stream, becomes a TickException
        // carrying the original; ticks decoded before the failure stay in the array and the rest
        // are null.
        throw new Talrotro.PriroRa.BBCommProtocol.Exceptions.TickException
          (e,
            "Possible tick corruption in AtomicTickSubscriptionDataReplmessage has caused an exception to be thrown: <{0}>",
            e.Message);
      }
    }
  }
}
