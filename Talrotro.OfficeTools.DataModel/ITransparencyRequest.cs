using Talrotro.Api.DataTypes;
using Talrotro.OfficeTools.DataModel.ArdService3;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// How a report field's value was built: the base address, and for each row of the answer its
    /// label, formula and text. Returns the service error code, or 0.
    /// </summary>
    public interface ITransparencyRequest
    {
        int Execute(Security security,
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
            out string[] transparencyText);
    }

    /// <summary>
    /// The description text of one report field. Returns the service error code, or 0.
    /// </summary>
    public interface IFieldDescriptionRequest
    {
        int Execute(Security security,
            TemplateLevelEnum templateLevel,
            int templateId,
            string currency,
            FilingStatusEnum filingStatus,
            ConsolidationLevelEnum consolidationLevel,
            string fieldId,
            string fiscalYear,
            string fiscalPeriod,
            out string fieldDescription);
    }
}
