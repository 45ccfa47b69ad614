namespace Talrotro.Api.DataTypes.Schema
{
  using System.Xml;
  using System.IO;
  using System.Reflection;

  /// <summary>
  /// This sealed class displays the xml-schema format, and
  /// name space information for your configuration class.
  /// </summary>
  public sealed class ApiConfigurationSchema 
  {
    /// <summary>
    /// Obtains a TextReader accessor for the xml schema for the
    /// talrotro api configuration file.
    /// </summary>
    public static TextReader SchemaTextReader
    {
      get 
      {
        // The caller owns the returned reader and must dispose it; if the resource is missing the
        // stream is null and the StreamReader constructor throws.
        StreamReader reader =
          new StreamReader(GetResourceStream());

        return reader;
      }
    }

    /// <summary>
    /// This property obtains the string value of the schema.
    /// </summary>
    public static string SchemaString
    {
      get
      {
        string schemaString=null;
        Stream schemaStream=GetResourceStream();

        using (StreamReader reader = 
          new StreamReader(schemaStream))
        {
          schemaString = reader.ReadToEnd();
        }

        return schemaString;
      }
    }

    /// <summary>
    /// Takes the embedded xsd schema and extracts the target name space
    /// so that we can write out the xml properly.
    /// </summary>
    public static string Namespace
    {
      get
      {
        string ns=null;

        // Disposing the TextReader closes the resource stream; the XmlTextReader wrapping it is
        // not closed separately.
        using( TextReader reader = SchemaTextReader)
        {
          XmlTextReader tReader = new XmlTextReader( reader );
          XmlNodeType nodeType = tReader.MoveToContent();

          // Only the attributes of the schema's root element are scanned; the first default
          // "xmlns" declaration wins.
          bool atts = tReader.MoveToFirstAttribute();
          while( atts )
          {
            string attName = tReader.Name;
            if( attName == "xmlns" )
            {
              ns = tReader.Value;
              break;
            }
            atts = tReader.MoveToNextAttribute();
          }
        }
        // Null when the root element has no default namespace declaration.
        return ns;
      }
    }

    private static Stream GetResourceStream()
    {
      Assembly configAssem =
        System.Reflection.Assembly.GetExecutingAssembly();

      // The resource name is this class's namespace plus the file name, so moving the class or the
      // .xsd file between namespaces breaks the lookup.
      string configAssemEmbeddedname =
        typeof(ApiConfigurationSchema).Namespace.ToString() + "." +
        "ApiConfiguration.xsd";

      System.IO.Stream schemaStream=
           configAssem.GetManifestResourceStream(configAssemEmbeddedname);

      // Null when no resource of that name is embedded.
      return schemaStream;
    }
  }
}
