/*
 * Builds client requests whose payload encoding is XML. The constructor records the correlation ID
 * and service code, and the two ConstructTopicString overloads compose subscription topics into
 * TopicString. AlignMessageBodyToWords pads the body written through _msgBodyWriter to a 4-byte
 * boundary and records the padding in ContextPaddingLength. It measures the stream's current
 * length, so it has to run after the body is written. Serialize writes the base header and then
 * only the used bytes of MessageBody.
 */
using System;
using Talrotro.PriroRa.Util;
using System.IO;
using System.Xml.Serialization;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Microsoft.Win32;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// V1ClientRequest is a request consisting of V1Header, a message body, and tails (optional extra data).
  /// </summary>
  public class V1ClientRequest : V1Header
  {
    public enum VWAPType : int
    {
      TalrotroVWAP = 0,
      MarketData = 1
    }
    private AtomicSubscriptionService _atomicSubscriptionService;

    #region Protected members

    protected NetworkOrderWriter _msgBodyWriter;
    protected StreamWriter _streamWriter;
	  #endregion
    #region Private members

    private string _topicString;
    #endregion

    /// <summary>
    /// This constructor is reached only through the public constructor's this() chaining.
    /// </summary>
    private V1ClientRequest()
    {
    }

    public V1ClientRequest(uint correlationID, int serviceCode) : this()
    {
      this.CorrelationID = correlationID;
      PacketServiceCode = serviceCode;
      //sets the payloadEncoding
      PayloadEncoding = PayloadEncodingType.Xml;
    }

    public string TopicString
    {
      get {return _topicString;}
      set{_topicString = value;}
    }    

    public AtomicSubscriptionService AtomicSubscriptionServiceSchema
    {
      get
      {
        return _atomicSubscriptionService;
      }

      set
      {
        _atomicSubscriptionService = value;
      }
    }

    public void AlignMessageBodyToWords()
    {
      int alignment=0;
      long MsgLen = _msgBodyWriter.BaseStream.Length;

      // Example: a 10-byte body gives alignment 3 and writes 12-10 = 2 zero chars. It then encodes
      // (2<<6)+1 = 129. At most 3 padding chars occur, giving 193, so Convert.ToByte cannot
      // overflow.
      if (MsgLen % 4 != 0)
      {
        alignment = (int)(_msgBodyWriter.BaseStream.Length / 4) + 1;
        char[] paddingArr = new char[alignment * 4 - MsgLen];		

        _msgBodyWriter.Write(paddingArr);		
       
        long paddingByteCount = alignment * 4 - MsgLen;		
        
        // The lowest bit is always set as a flag; the number of padding bytes
        // is encoded from bit 6 upwards.

        long numberToEncode = (paddingByteCount << 6) + 0x00000001;
							
        ContextPaddingLength = Convert.ToByte(numberToEncode);					
      }
      else
      {
        // An aligned body still sets the low flag bit, with zero as the padding count.
        ContextPaddingLength = 0x00000001;							
      }											
    }

    /// <summary>
    /// Serializes the header followed by the raw message body.
    /// </summary>
    /// <param name="writer"></param>
    public override void Serialize(NetworkOrderWriter writer)
    {
      base.Serialize (writer);      
      // GetBuffer can return more than the data, so only MessageBody.Length bytes are written.
      writer.Write(MessageBody.GetBuffer(), 0, (int)MessageBody.Length);			
			writer.Flush();
    }

    public bool IsEcho
    {
      get
      {
        // True for either session-return packet type.
        if (PacketType == PacketTypeCode.Return2ClientSessionMessage ||
					  PacketType == PacketTypeCode.Return2ServerSessionMessage)
          return true;
        else
          return false;
      }
    }

    public void ConstructTopicString(VWAPType vwapType, string security, string[] overrideFieldMnemonics, 
                                     string[] overrideValues)
    {
      string topicStr = "\\BB\\API.VWAP\\";

      // The two arrays are paired by index, so unequal lengths are rejected before any building.
      if (overrideValues.Length != overrideFieldMnemonics.Length)
      {
        throw new Exception("Exception constructing Topic String!\n overrideFieldMnemonics.Length != " +
          "overrideFieldValues");
      }

      // Example: security X, market type, mnemonic A with value 1 gives
      // \BB\API.VWAP\X\VWAP_TYPE=MARKET&A=1?.
      topicStr += security;
      topicStr += "\\";
      if (vwapType == VWAPType.TalrotroVWAP)
        topicStr += "VWAP_TYPE=TALROTRO";
      else
        topicStr += "VWAP_TYPE=MARKET";
      for (int i = 0; i < overrideFieldMnemonics.Length; i++)
      {
        topicStr += "&";
        topicStr += overrideFieldMnemonics[i];
        topicStr += "=";
        topicStr += overrideValues[i];
      }
      topicStr += "?";

      TopicString = topicStr;
    }
	  
    // Topic string used for the market data subscription service
    public void ConstructTopicString(string security, string[] fieldMnemonics)
      {
        // Example: security X with fields A and B gives //blp/mktdata/X?fields=A,B. An empty field
        // array ends the string at ?fields=.
        string topicStr = "//blp/mktdata/";

        topicStr += security;
        topicStr += "?fields=";

        for (int i = 0; i < fieldMnemonics.Length; i++)
      {

        topicStr += fieldMnemonics[i];
        if (i < fieldMnemonics.Length-1)
          topicStr += ",";
      }
        TopicString = topicStr;
      }
  }
}
