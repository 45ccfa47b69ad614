namespace Talrotro.OfficeTools.DataModel.ArdService3
{
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of the report service (version 3): fundamentals reports laid out by template, and the
    /// texts that describe how a report's field is built. The default address is the local HTTP
    /// proxy's, whose port ArdServiceFactory sets from the configured one.
    /// </summary>
    [WebServiceBinding(Name = "ArdServiceV3Soap", Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    [DesignerCategory("code")]
    public class ArdServiceV3SoapInterface : SoapHttpClientProtocol
    {
        public const string ServiceNamespace = "urn:talrotro.apiservices.ard";

        public ArdServiceV3SoapInterface()
        {
            this.Url = "http://127.0.0.1:8290/webservices/ard/ArdServiceV3.asmx";
        }

        [SoapDocumentMethod(ServiceNamespace + "/GetReportDataV2", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ClientReportReplyV2 GetReportDataV2(ClientReportRequestV2 request)
        {
            object[] results = this.Invoke("GetReportDataV2", new object[] { request });
            return (ClientReportReplyV2)results[0];
        }

        [SoapDocumentMethod(ServiceNamespace + "/GetReportGenData", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ClientReportGenReply GetReportGenData(ClientGenRequest request)
        {
            object[] results = this.Invoke("GetReportGenData", new object[] { request });
            return (ClientReportGenReply)results[0];
        }
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ClientReportRequestV2
    {
        public ReportRequestV2 ReportRequestV2;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ReportRequestV2
    {
        public string CorrelationId;
        public string Security;
        public string TemplateName;
        public TemplateLevelEnum TemplateLevel;
        public int TemplateId;
        public DisplayOrderEnum DisplayOrder;
        public Periodicity Periodicity;
        public string Currency;
        public FilingStatusMode FilingStatusMode;
        public FilingStatus FilingStatus;
        public CalendarTypeEnum CalendarType;
        [XmlIgnore]
        public bool CalendarTypeSpecified;
        public string BeginDate;
        public string EndDate;
        public ConsolidationLevelEnum ConsolidationLevel;
        [XmlIgnore]
        public bool ConsolidationLevelSpecified;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class Periodicity
    {
        public PeriodicityEnum Value;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class FilingStatusMode
    {
        public FilingStatusModeEnum Value;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class FilingStatus
    {
        public FilingStatusEnum Value;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ClientReplyHeader
    {
        public int ErrorCode;
        [XmlIgnore]
        public bool ErrorCodeSpecified;
        public string Message;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ClientReportReplyV2
    {
        public ClientReplyHeader Header;
        public Report Report;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class Report
    {
        public ReportLayout ReportLayout;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ReportLayout
    {
        public string CompanyName;
        public ColumnHeading[] ColumnHeadings;
        public Row[] Rows;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ColumnHeading
    {
        public string FiscalYear;
        public string FiscalPeriod;
        public string Text;
        public FilingStatusEnum FilingStatus;
        [XmlIgnore]
        public bool FilingStatusSpecified;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class Row
    {
        public string FieldId;
        public string FieldMnemonic;
        public string FieldLabel;
        [XmlElement("Cell")]
        public Cell[] Cell;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class Cell
    {
        public string Value;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public enum GenRequestTypeEnum
    {
        GetDisplayOptions,
        GetTransparency,
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ClientGenRequest
    {
        public ServerGenData ServerGenData;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ServerGenData
    {
        public GenRequestTypeEnum RequestType;
        public ReportGenCommonParams ReportGenCommonParams;
        public string FieldId;
        public string FiscalYear;
        public string FiscalPeriod;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ReportGenCommonParams
    {
        public string CorrelationId;
        public string Security;
        public int TemplateId;
        public string TemplateName;
        public TemplateLevelEnum TemplateLevel;
        public string Currency;
        public FilingStatus FilingStatus;
        public ConsolidationLevelEnum ApplicableConsolidationLevel;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ClientReportGenReply
    {
        public ClientReplyHeader Header;
        public ReportGenReply ReportGenReply;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ReportGenReply
    {
        public string BaseURL;
        [XmlElement("ResponseText")]
        public ResponseText[] ResponseText;
    }

    [XmlType(Namespace = ArdServiceV3SoapInterface.ServiceNamespace)]
    public class ResponseText
    {
        public string Text;
        public string FieldLabel;
        public string Formula;
    }

    public class GetReportDataV2CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetReportDataV2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ClientReportReplyV2 Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (ClientReportReplyV2)this.results[0];
            }
        }
    }

    public class GetReportDataV2CallCompletedEventArgs : GetReportDataV2CompletedEventArgs
    {
        internal GetReportDataV2CallCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState)
        {
        }
    }

    public class GetReportGenDataCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetReportGenDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ClientReportGenReply Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (ClientReportGenReply)this.results[0];
            }
        }
    }

    public class GetReportGenDataCallCompletedEventArgs : GetReportGenDataCompletedEventArgs
    {
        internal GetReportGenDataCallCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState)
        {
        }
    }
}
