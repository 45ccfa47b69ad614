namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>The kind of a template's file; the names are those of the template service's TemplateType.</summary>
    public enum DbgTemplateType
    {
        xls,
        doc,
        htm,
        dat
    }

    /// <summary>Where a template is filed: a main category and, if any, a sub-category.</summary>
    public struct Category
    {
        public string main;
        public string sub;
    }

    /// <summary>The template list could not be had from the template service.</summary>
    public class TemplateRequestException : System.Exception
    {
        public TemplateRequestException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
