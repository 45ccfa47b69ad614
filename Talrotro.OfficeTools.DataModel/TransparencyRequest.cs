/*
 * Fetches transparency data for one field by building a GetTransparency request for the version 3
 * Ard service and calling GetReportGenData synchronously. The reply is unpacked into out
 * parameters plus a numeric result. Each call builds a new proxy through
 * ArdServiceFactory.Factory3, whose Url comes from SCPortFactory.Factory().
 */
using Talrotro.Api.DataTypes;
using Talrotro.OfficeTools.DataModel.ArdService3;

namespace Talrotro.OfficeTools.DataModel
{
    public class TransparencyRequest : ITransparencyRequest
    {
        public int Execute(Security security,
            TemplateLevelEnum templateLevel,
            int templateId,
            string currency,
            FilingStatusEnum filingStatus,
            ConsolidationLevelEnum consolidationLevel,
            string fieldId,
            string fiscalYear,
            string fiscalPeriod,
            out string baseUrl,
            out string[] fieldLabel,
            out string[] formula,
            out string[] transparencyText)
        {
            // The correlation id is a fresh GUID with its dashes removed, giving 32 hex digits,
            // for example 3f2504e04f8911d39a0c0305e82c3301.
            System.Guid guid = System.Guid.NewGuid();
            string correlationId = guid.ToString();
            correlationId = correlationId.Replace("-", "");

            // The proxy is kept in the ard field and replaced on every call.
            ard = ArdServiceFactory.Factory3();

            global::Talrotro.OfficeTools.DataModel.ArdService3.ClientGenRequest request = new ArdService3.ClientGenRequest();
            request.ServerGenData = new ArdService3.ServerGenData();
            request.ServerGenData.RequestType = GenRequestTypeEnum.GetTransparency;
            request.ServerGenData.ReportGenCommonParams = new ReportGenCommonParams();
            request.ServerGenData.ReportGenCommonParams.CorrelationId = correlationId;
            request.ServerGenData.ReportGenCommonParams.Security = security.DisplayName;
            request.ServerGenData.ReportGenCommonParams.TemplateId = templateId;
            // The template is passed by templateId, and TemplateName is sent as an empty string.
            request.ServerGenData.ReportGenCommonParams.TemplateName = string.Empty;
            request.ServerGenData.ReportGenCommonParams.TemplateLevel = templateLevel;
            request.ServerGenData.ReportGenCommonParams.Currency = currency;
            request.ServerGenData.ReportGenCommonParams.FilingStatus = new FilingStatus();
            request.ServerGenData.ReportGenCommonParams.FilingStatus.Value = filingStatus;
            // The consolidationLevel argument is copied into the request as given.
            request.ServerGenData.ReportGenCommonParams.ApplicableConsolidationLevel = consolidationLevel;
            request.ServerGenData.FieldId = fieldId;
            request.ServerGenData.FiscalYear = fiscalYear;
            request.ServerGenData.FiscalPeriod = fiscalPeriod;
            
            ClientReportGenReply clientReply = ard.GetReportGenData(request);

            // The three lists are filled in step from each ResponseText, so index i of fieldLabel,
            // formula and transparencyText all come from the same reply entry.
            System.Collections.Generic.List<string> fieldLabelListTemp = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> formulaListTemp = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> transparencyTextListTemp = new System.Collections.Generic.List<string>();

            if (clientReply.ReportGenReply != null)
            {
                baseUrl = clientReply.ReportGenReply.BaseURL;
                foreach (ResponseText responseText in clientReply.ReportGenReply.ResponseText) 
                {
                    fieldLabelListTemp.Add(responseText.FieldLabel);
                    formulaListTemp.Add(responseText.Formula);
                    transparencyTextListTemp.Add(responseText.Text);
                }
            }
            else
            {
                // Without a ReportGenReply the base URL is empty and all three out arrays are
                // empty, not null.
                baseUrl = string.Empty;
            }

            fieldLabel = fieldLabelListTemp.ToArray();
            formula = formulaListTemp.ToArray();
            transparencyText = transparencyTextListTemp.ToArray();

            int exitCode = 0;
            // The return value is the header's ErrorCode only when ErrorCodeSpecified is true.
            // Otherwise the method returns 0, so 0 can also mean that no code was sent.
            if (clientReply.Header.ErrorCodeSpecified)
            {
                exitCode = clientReply.Header.ErrorCode;
            }
            return exitCode;            
        }

        private ArdServiceV3SoapInterface ard;
    }
}
