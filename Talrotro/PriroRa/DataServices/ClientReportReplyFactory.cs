using System;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
  /// <summary>
  /// Message factory that constructs the correct type of report message 
  /// based on the reply ID
  /// </summary>
  [ServiceCode((int) BBCommProtocol.eServiceCodes.SC_CLIENTREPORT)]
  class ClientReportReplyFactory : IMessageFactory
  {
    private static ClientReportReplyFactory _instance;

    private ClientReportReplyFactory()
    {}

    private static ClientReportReplyFactory Instance()
    {
      if (_instance == null)
      {
        _instance = new ClientReportReplyFactory();
      }

      return _instance;
    }

    /// <summary>
    /// Create the message instance based on the service code and reader.
    /// </summary>
    /// <param name="serviceCode">The service code.</param>
    /// <param name="reader">The reader.</param>
    /// <returns>Message instance.</returns>
    public Message CreateMessage(int serviceCode, HostOrderReader reader)
    {
      if ((int) BBCommProtocol.eServiceCodes.SC_CLIENTREPORT == serviceCode)
      {
        int bytesRead = reader.ReadInt32();
        int requestId = reader.ReadInt32();
        int isOnePhase = reader.ReadInt32();
        reader.BaseMemoryStream.Position = reader.BaseMemoryStream.Position - 3*sizeof(int);

        if (requestId == (int) ReportRequestIDs.ReportVersionInfo)
        {
          return new VersionReplyMessage();
        }
        else
          return new ApplicationInfoReplyMessage();
      }

      return null;
    }

    private enum ReportRequestIDs
    {
      ReportNotificationAck = 0,
      ReportAppSessIdInfo = Int32.MaxValue - 1,
      ReportVersionInfo = Int32.MaxValue,
    }
  }
}
