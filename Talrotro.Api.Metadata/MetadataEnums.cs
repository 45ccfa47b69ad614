namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Represents the type of Metadata operations/Service to use.
    /// </summary>
    public enum MetadataServiceType
    {
        LocalApiDatabase,
        RemoteFieldsService
    }

    /// <summary>
    /// Status of the metadata Service.
    /// </summary>
    public enum MetadataStatus
    {
        /// <summary>
        /// Unknown is zero, the default for an unset status.
        /// </summary>
        Unknown,
        Unavailable,
        Updating,
        Available
    }
}
