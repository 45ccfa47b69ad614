using System;
using System.Text;

namespace Talrotro.Api.Metadata
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// The binder class.
    /// </summary>
    internal sealed class MetadataDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Assembly name used by the new Desktop Services Metadata API library.
        /// </summary>
        private const string _newAssemblyName =
            "Talrotro.DesktopServices.Metadata, Version=1.0.0.0," + 
            " Culture=neutral, PublicKeyToken=65c07ea3148235aa";

        /// <summary>
        /// Type namespace as defined in the new Desktop Services Metadata API library.
        /// </summary>
        private const string _newTypeNamespace = "Talrotro.DesktopServices.Metadata";

        /// <summary>
        /// Type namespace as defined in this assembly.
        /// </summary>
        private const string _thisTypeNamespace = "Talrotro.Api.Metadata";

        /// <summary>
        /// Represents the FullName of the assembly currently executing.
        /// </summary>
        private readonly string _thisAssemblyName = Assembly.GetExecutingAssembly().FullName;
        
        /// <summary>
        /// Lets data serialized with the Desktop Services Metadata library deserialize into the
        /// matching types of this assembly.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            StringBuilder assemblyNameBuilder = new StringBuilder(assemblyName);
            // Only an exact match of the full name, including version and key token, is rewritten;
            // any other assembly name passes through unchanged.
            assemblyNameBuilder.Replace(
                _newAssemblyName, _thisAssemblyName);

            StringBuilder typeNameBuilder = new StringBuilder(typeName);
            // Generic type names embed their arguments' assembly-qualified names, so the type name
            // needs the same rewrite.
            typeNameBuilder.Replace(_newAssemblyName, _thisAssemblyName);
            typeNameBuilder.Replace(_newTypeNamespace, _thisTypeNamespace);
            // Type.GetType returns null rather than throwing when a well-formed name does not
            // resolve.
            return Type.GetType(string.Format("{0}, {1}", typeNameBuilder.ToString(), assemblyNameBuilder.ToString()));
        }
    }
}
