using System;

namespace Talrotro.Api.DataTypes.Schema
{
    /// <summary>
    /// The API configuration could not be read, parsed or written.
    /// </summary>
    [Serializable]
    public class SchemaException : ApplicationException
    {
        public SchemaException( string message, Exception innerException ) : base( message, innerException ) { }
    }
}
