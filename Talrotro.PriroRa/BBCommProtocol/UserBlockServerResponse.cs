#region Using directives

using Talrotro.PriroRa.Util;

#endregion

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// Response to request to a ServiceUserBlocks service.
  /// </summary>   
  public class UserBlockServerResponse : ServerResponse
  {
    #region Member data

    /// <summary>
    /// Collection of UserBlocks for the server
    /// </summary>
    private UserBlock _userBlock;

    #endregion
    
    #region Constructors

    /// <summary>
    /// The parameterless form starts with an empty block so that DeserializeMessageBody has an
    /// instance to fill.
    /// </summary>
    protected internal UserBlockServerResponse() : base()
    {
      _userBlock = new UserBlock();
    }
    
    /// <summary>
    /// The given block is kept as passed; SerializeMessageBody dereferences it, so a null block
    /// fails when the response is sent.
    /// </summary>
    public UserBlockServerResponse(uint correlationID, int serviceCode, UserBlock userBlock) : base(correlationID, serviceCode)
    {
      _userBlock = userBlock;      
    }
    
    #endregion

    #region Public Properties

    /// <summary>
    /// Collection of UserBlocks for the server
    /// </summary>
    public UserBlock UserBlocks
    {
      get {return _userBlock;}
    }

    #endregion
    
    #region Public Methods

    /// <summary>
    /// Serialize the body into the memory stream prior to send.
    /// </summary>
    public override void SerializeMessageBody()
    {
      // The body is written in network byte order into MessageBody; Flush must run before the
      // header sends the body's length.
      NetworkOrderWriter myNOWriter = new NetworkOrderWriter(MessageBody, false);
      _userBlock.Serialize(myNOWriter);
      myNOWriter.Flush();
    }

    #endregion
    
    #region Protected Methods
    
    /// <summary>
    /// Deserializes the user block from the message body.
    /// </summary>
    protected override void DeserializeMessageBody(Talrotro.PriroRa.Util.HostOrderReader reader, int bodyLen)
    {      
      // bodyLen is not checked here; the block's own Deserialize decides how many bytes it
      // consumes.
      _userBlock.Deserialize(reader);      
    }
    #endregion

  }
}
