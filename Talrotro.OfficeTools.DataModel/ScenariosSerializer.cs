using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using NLog;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>
    /// Reads and writes the scenario XML, checking input against the embedded schema before it is
    /// deserialized.
    /// </summary>
    public class ScenariosSerializer
    {
        private const string SCHEMA_TARGET_NAMESPACE = "http://www.talrotro.com/api/excel/scenario";

        #region Public member properties
        /// <summary>
        /// Returns the sample scenarios embedded in this assembly
        /// </summary>
        public static Scenarios SampleScenarios
        {
            get
            {
                using (var stream = Talrotro.Util.EmbeddedResource.Open(typeof(ScenariosSerializer).Assembly, "Talrotro.OfficeTools.DataModel.ScenarioBuilder.SampleScenarios.xml"))
                {
                    return DeserilializeScenarios(stream);
                }
            }
        }
        #endregion

        #region Public Methods
        // Deserialize Scenario file
        public static Scenarios DeserilializeScenarios(Stream stream)
        {
            Scenarios scenarios = null;

            // Create the schema collection.
            XmlSchemaSet schemas = new XmlSchemaSet();

            // Add the schemas to the collection.
            using (var schemaStream = Talrotro.Util.EmbeddedResource.Open(typeof(ScenariosSerializer).Assembly, "Talrotro.OfficeTools.DataModel.ScenarioBuilder.ScenarioSchema.xsd"))
            using (XmlReader reader = XmlReader.Create(schemaStream))
            {
                // The schema is registered under the same namespace the Scenarios root element
                // carries, so a document in any other namespace fails validation.
                schemas.Add(SCHEMA_TARGET_NAMESPACE, reader);
            }
            // Set the validation settings.
            XmlReaderSettings settings = new XmlReaderSettings();
            // With schema validation on, an invalid document throws while being read, before a
            // partial object can be returned.
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas = schemas;
            // The caller's stream is closed when the validating reader is disposed, so it cannot
            // be reused after this call.
            settings.CloseInput = true;
            // Create the XmlReader object.
            using (XmlReader fileReader = XmlReader.Create(stream, settings))
            {

                // Used to deserialize the data file.
                XmlSerializer deSerializer = new XmlSerializer(typeof(Scenarios));

                // Invalid XML causes the deserializer to throw a exception.
                // The exception thrown from this method is handled by the caller.

                scenarios = (Scenarios)deSerializer.Deserialize(fileReader);
            }

            return scenarios;
        }

        // Serialize Scenario XML as a string
        public static String SerializedScenarios(Scenarios scenarios)
        {
            // Used to serialize the scenarios.
            XmlSerializer serializer = new XmlSerializer(typeof(Scenarios));

            // Output goes to a StringWriter, so the XML declaration names UTF-16 whatever encoding
            // the string is later saved in.
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, scenarios);
                return writer.ToString();
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// The resource name is the assembly name, a dot, then the file name, matching how embedded
        /// resources are named.
        /// </summary>
        private static Stream GetFileStream(Assembly assembly, string fileName)
        {
            return Talrotro.Util.EmbeddedResource.Open(assembly, assembly.GetName().Name + "." + fileName);
        }
        #endregion
    }
}
