using Talrotro.Api.Metadata;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Tells which fields can override a field.
    /// </summary>
    public interface IOverrideMetadata
    {
        IField[] LookupOverridableFields(IField field);
    }
}
