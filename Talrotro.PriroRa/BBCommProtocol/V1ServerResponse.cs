using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// V1ServerResponse is a response consisting of V1Header, a message body, and tails (optional extra data).
  /// </summary>
  public class V1ServerResponse : V1Header
  {    

    private AtomicSubscriptionService _atomicSubscriptionService;
    #region Constructors

    /// <summary>
    /// Every public constructor chains here, so RequiresTails is false unless a subclass sets it
    /// afterwards.
    /// </summary>
    protected internal V1ServerResponse()
    {
      //Since V1ServerResponses are always 
      //extended from BN Classes this should always be false
      RequiresTails=false;

    }

    /// <summary>
    /// instantiates a service response with the specified correlation id and service code.
    /// </summary>
    /// <param name="correlationID">the ID of the request to which this is a response.</param>
    /// <param name="serviceCode">the service code for the service responding to the request.</param>
    /// <param name="packetType">the packet type to be set.  This is set in the constructor so that it
    /// takes us up the inheritance tree and does not reset the requiresTails (which would otherwise get set to
    /// false (careful!)</param>
    public V1ServerResponse(uint correlationID, int serviceCode, PacketTypeCode packetType) : this()
    {
      CorrelationID = correlationID;
      PacketServiceCode = serviceCode;
      // PacketType is set last, after the defaults from this(), as the parameter documentation
      // requires.
      PacketType = packetType;
    }
          

    #endregion
    
    #region Public Properties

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
    #endregion
    
    #region Public Methods

    /// <summary>
    /// Serializes the header followed by the raw message body into the writer.
    /// </summary>
    /// <param name="writer"></param>
    public override void Serialize(NetworkOrderWriter writer, bool useMasking)
    {
      base.Serialize (writer, useMasking);      
      // Only the first Length bytes of the body buffer are sent; GetBuffer can return a larger
      // array.
      writer.Write(MessageBody.GetBuffer(), 0, (int)MessageBody.Length);			
      writer.Flush();
    }

    public override void Deserialize(HostOrderReader reader)
    {      
      base.Deserialize (reader);      
    }

    public bool IsEcho
    {
      get
      {
        if (PacketType == PacketTypeCode.Return2ServerSessionMessage ||
					  PacketType == PacketTypeCode.Return2ClientSessionMessage)
          return true;
        else
          return false;
      }
    }

    
    #endregion
        
  }
}
