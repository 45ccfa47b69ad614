using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// Request to a ServiceUserBlocks service: raw data blocks sent under the service's code; the
  /// answer is a <see cref="UserBlockServerResponse"/>.
  /// </summary>
  public class UserBlockClientRequest : ClientRequest
  {
    private UserBlock _userBlock;

    protected internal UserBlockClientRequest() : base()
    {
      _userBlock = new UserBlock();
    }

    public UserBlockClientRequest(uint correlationID, int serviceCode, UserBlock userBlock) : base(correlationID, serviceCode)
    {
      _userBlock = userBlock;
    }

    public UserBlock UserBlocks
    {
      get { return _userBlock; }
    }

    public override void SerializeMessageBody()
    {
      NetworkOrderWriter writer = new NetworkOrderWriter(MessageBody, false);
      _userBlock.Serialize(writer);
      writer.Flush();
    }

    protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
    {
      _userBlock.Deserialize(reader);
    }
  }
}
