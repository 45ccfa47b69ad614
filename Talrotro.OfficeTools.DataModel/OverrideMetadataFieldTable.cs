/*
 * Answers override lookups by finding the field's entry in an IFieldFactory by its Mnemonic and
 * returning that entry's overrides.
 */
using Talrotro.Api.Metadata;


namespace Talrotro.OfficeTools.DataModel
{
    public class OverrideMetadataFieldTable : IOverrideMetadata
    {
        private static readonly IField[] EMPTY = new IField[0];
        private readonly IFieldFactory fieldTable;

        public OverrideMetadataFieldTable(IFieldFactory fieldTable)
        {
            this.fieldTable = fieldTable;
        }
        
        #region IOverrideMetadata Members

        public IField[] LookupOverridableFields(IField field)
        {
            IField[] overrides = fieldTable[field.Mnemonic].GetOverrides();
            // A null from GetOverrides becomes the shared zero-length EMPTY array, so callers get
            // an array rather than null.
            return overrides != null ? overrides : EMPTY;            
        }
        #endregion
    }
}
