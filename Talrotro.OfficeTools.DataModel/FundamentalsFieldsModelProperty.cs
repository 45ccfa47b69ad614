/*
 * Names the two properties of a fundamentals fields model that can change.
 */
namespace Talrotro.OfficeTools.DataModel
{
    public enum FundamentalsFieldsModelProperty
    {
        TemplateHeirarchy,
        SelectedTemplates
    }
}
