namespace Talrotro.OfficeTools.DataModel.ArdService
{
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client of the report service's version 2, which version 3 replaced: nothing here calls its
    /// operations, so it holds only its address (ArdServiceFactory.Factory2 sets the port) and the
    /// event arguments its delegates name.
    /// </summary>
    [WebServiceBinding(Name = "ArdServiceV2Soap", Namespace = "urn:talrotro.apiservices.ard")]
    [DesignerCategory("code")]
    public class ArdServiceV2SoapInterface : SoapHttpClientProtocol
    {
        public ArdServiceV2SoapInterface()
        {
            this.Url = "http://127.0.0.1:8290/webservices/ard/ArdServiceV2.asmx";
        }
    }

    public class GetMetadataV2CompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetMetadataV2CompletedEventArgs(System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
        }
    }

    public class GetMetadataV2CallCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetMetadataV2CallCompletedEventArgs(System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
        }
    }

    public class GetReportDataV2CompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetReportDataV2CompletedEventArgs(System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
        }
    }

    public class GetReportDataV2CallCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetReportDataV2CallCompletedEventArgs(System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
        }
    }
}
