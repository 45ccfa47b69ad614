/*
 * Fetches a field's text description from the report service. Execute builds a GetDisplayOptions
 * request tagged with a fresh correlation id and sends it through the client returned by
 * ArdServiceFactory.Factory3. It joins the reply's response texts into the out string and returns
 * the reply header's error code, or 0 when the header has no code.
 */
using System;
using System.Text;
using Talrotro.Api.DataTypes;
using Talrotro.OfficeTools.DataModel.ArdService3;

namespace Talrotro.OfficeTools.DataModel
{
    public class FieldDescriptionRequest : IFieldDescriptionRequest
    {
        /// <summary>
        /// Set anew from the factory on every Execute call and read only inside that same call.
        /// </summary>
        private ArdServiceV3SoapInterface ard;

        public FieldDescriptionRequest()
        {
        }

        /// <summary>
        /// Requests the description of a field from the report service.
        /// </summary>
        /// <param name="security">The ticker.</param>
        /// <param name="templateLevel">Template level type.</param>
        /// <param name="templateId">Template id number</param>
        /// <param name="currency">The target currency</param>
        /// <param name="filingStatus">The filing status</param>
        /// <param name="consolidationLevel">The consolidation level</param>
        /// <param name="fieldId">Field for which to get the description.</param>
        /// <param name="fiscalYear">Fiscal year</param>
        /// <param name="fiscalPeriod">Fiscal period</param>
        /// <param name="fieldDescription">Field description out parameter.</param>
        /// <returns>Error code.</returns>
        public int Execute(Security security, TemplateLevelEnum templateLevel, int templateId, string currency, FilingStatusEnum filingStatus, 
            ConsolidationLevelEnum consolidationLevel, string fieldId, string fiscalYear, string fiscalPeriod, out string fieldDescription)
        {
            Guid id = Guid.NewGuid();
            string correlationId = id.ToString();
            // A new Guid per call. Its default string form is 32 hex digits in five
            // hyphen-separated groups, so dropping the hyphens leaves a 32-character id:
            // 1b4e28ba-2fa1-11d2-... becomes 1b4e28ba2fa111d2....
            correlationId = correlationId.Replace("-", "");

            ard = ArdServiceFactory.Factory3();

            ClientGenRequest request = new ClientGenRequest();
            request.ServerGenData = new ServerGenData();
            request.ServerGenData.RequestType = GenRequestTypeEnum.GetDisplayOptions;
            request.ServerGenData.ReportGenCommonParams = new ReportGenCommonParams();
            request.ServerGenData.ReportGenCommonParams.CorrelationId = correlationId;
            // The service receives the security as its display name, not as the Security object.
            request.ServerGenData.ReportGenCommonParams.Security = security.DisplayName;
            request.ServerGenData.ReportGenCommonParams.TemplateId = templateId;
            request.ServerGenData.ReportGenCommonParams.TemplateName = string.Empty;
            request.ServerGenData.ReportGenCommonParams.TemplateLevel = templateLevel;
            request.ServerGenData.ReportGenCommonParams.Currency = currency;
            request.ServerGenData.ReportGenCommonParams.FilingStatus = new FilingStatus();
            request.ServerGenData.ReportGenCommonParams.FilingStatus.Value = filingStatus;
            request.ServerGenData.ReportGenCommonParams.ApplicableConsolidationLevel = ConsolidationLevelEnum.Default;
            request.ServerGenData.FieldId = fieldId;
            request.ServerGenData.FiscalYear = string.Empty;
            request.ServerGenData.FiscalPeriod = string.Empty;

            // reply.Header is read below in every case, so each reply is expected to carry a
            // header.
            ClientReportGenReply reply = ard.GetReportGenData(request);

            StringBuilder sb = new StringBuilder();

            if (reply.ReportGenReply != null)
            {
                // Each text is followed by one space, so the texts "Net" and "income" give "Net
                // income " with a trailing space. An empty ResponseText array gives an empty
                // string.
                foreach (ResponseText responseText in reply.ReportGenReply.ResponseText)
                {
                    sb.Append(responseText.Text);
                    sb.Append(" ");
                }

                fieldDescription = sb.ToString();
            }
            else
            {
                // With no ReportGenReply the description is an empty string rather than null, so
                // the out value is non-null on both branches.
                fieldDescription = string.Empty;
            }

            // ErrorCodeSpecified follows the XmlSerializer pattern of flagging whether the
            // optional ErrorCode was present. When it is absent the method returns 0, and the
            // description is filled in either way.
            int errorCode = 0;
            if (reply.Header.ErrorCodeSpecified)
                errorCode = (int)reply.Header.ErrorCode;

            return errorCode;
        }
    }
}
