namespace Talrotro.Api.DataTypes.Schema
{
  using System;
  using System.Xml;
  using System.Text;
  using System.Configuration;
  using System.Xml.Serialization;
  using System.IO;

  /// <summary>
  /// This sealed class contains the methods to read from, write to, and convert your
  /// configuration from one format to the other.
  /// </summary>
  public sealed class ApiConfigurationPersist
  {
    /// <summary>
    /// Prefix for every SchemaException message built in this class, so all configuration failures
    /// share one recognisable lead-in.
    /// </summary>
    private const string ExceptionMessage =
      "An exception occurred while processing the Api Configuration.";

    /// <summary>
    /// Reads the xml document at the given file name and returns a concrete class
    /// of your specified type.
    /// </summary>
    /// <param name="fileName">The path to the configuration file.</param>
    /// <returns>A non-null concrete class that derives from the base config type.</returns>
    public static Talrotro.Api.DataTypes.Schema.TalrotroApi Read(string fileName)
    {
      // Opened outside the try, so a missing or locked file surfaces as the FileStream exception
      // itself, not as a SchemaException.
      FileStream file = new FileStream(fileName, FileMode.Open);
      Talrotro.Api.DataTypes.Schema.TalrotroApi config = null;
      try
      {
        XmlSerializer serial = new XmlSerializer(typeof(Talrotro.Api.DataTypes.Schema.TalrotroApi));
        // The "as" cast yields null rather than throwing if the root type does not match, so
        // despite the summary the result can be null.
        config = serial.Deserialize(file) as Talrotro.Api.DataTypes.Schema.TalrotroApi;
      }
      catch (Exception e)
      {
        string error =
          string.Format("{0} Failed to Read Config file: {1}.", 
            ExceptionMessage, fileName);
        throw new SchemaException(error, e);
      }
      finally
      {
        // Runs on both success and failure so the file handle is released even when
        // deserialization throws.
        file.Close();
      }

      return config;
    }

    /// <summary>
    /// Given a configuration section that has one or more top-level config
    /// groups for the Talrotro Api, this will extract the proper node.
    /// 
    /// <para>
    /// The config section can at any of the following levels:
    /// <ul>
    /// <li><configuration><TalrotroApi></TalrotroApi></configuration>.</li>
    /// <li><TalrotroApi></TalrotroApi>.</li>
    /// <li>the document node.</li>
    /// </ul>
    /// </para>
    /// </summary>
    /// <param name="configNode">one of the following: a document: a config node,
    /// or the TalrotroApi node.</param>
    public static XmlNode ExtractApiConfigurationNode( XmlNode configNode)
    {
      if( null == configNode )
      {
        return null;
      }

      XmlNode childNode = null;

      try
      {
        // Caller passed the configuration node directly.
       if( 0 == configNode.Name.CompareTo("TalrotroApi") )
        {
          childNode = configNode;
        }
        else
        {
          // Otherwise, if it has a configuration node, look for TalrotroApi underneath,
          // and if not -- look at top-level.
          string ns = ApiConfigurationSchema.Namespace;

          // The XPath query has no namespace manager, so it only finds a "configuration" element
          // in no namespace.
          XmlNode changeNode = configNode.SelectSingleNode("configuration");
          if( null != changeNode )
          {
            // The namespaced lookup is tried first, then the unqualified one, so either form of
            // the file is accepted.
            childNode = changeNode["TalrotroApi", ns];
            if( null == childNode )
            {
              childNode = changeNode["TalrotroApi"];
            }
          }
          else
          {
            // XPath without a namespace manager misses a namespaced TalrotroApi, which is why the
            // indexer lookups follow as fallbacks.
            childNode = configNode.SelectSingleNode("TalrotroApi");
            if(null == childNode)
            {
              childNode = configNode["TalrotroApi", ns];
              if( null == childNode )
              {
                childNode = configNode["TalrotroApi"];
              }
            }
          }
        }
      }
      catch( Exception err )
      {
        string message =
          string.Format("{0}{1}Failed to Extract <TalrotroApi> node from:{2}{3}{4}Reason:{5}",
          ExceptionMessage, Environment.NewLine,
          Environment.NewLine,
          (null != configNode && null != configNode.OuterXml) 
               ? configNode.OuterXml : "NO Xml Content",
          Environment.NewLine, 
          err.Message);

        throw new SchemaException(message, err);
      }
      // Null when no TalrotroApi element is found at any of the accepted levels; callers receive
      // null rather than an exception.
      return childNode;
    }

    /// <summary>
    /// This method parses an entire configuration document given the path to it. The file can
    /// be either:
    /// <ul>
    /// <li><configuration></configuration> node with <TalrotroApi> under it</li>
    /// <li><TalrotroApi></TalrotroApi> top-level node -- no <configuration> superset node.</li>
    /// </ul>
    /// </summary>
    /// <param name="fileName">The fully-qualified name of the xml
    /// configuration document.</param>
    /// <exception cref="SchemaException">If an exception occurs.</exception>
    public static void Parse( TalrotroApi targetConfigClass, string fileName )
    {
      XmlDocument configDocument = new XmlDocument();
      // With no resolver, external DTDs and entities are not fetched while loading the file.
      configDocument.XmlResolver = null;
      try
      {
        configDocument.Load(fileName);
      }
      catch( Exception err )
      {
        string message =
          string.Format( "{0} Failed to Load Config file: {1}.",
          ExceptionMessage, null != fileName ? fileName : "NULL FILENAME" );

        throw new SchemaException(message, err);
      }

      // May be null; the overload below then returns without changing the target.
      XmlNode configNode = ExtractApiConfigurationNode( configDocument );

      Parse(targetConfigClass, configNode);
    }

    public static void Parse( TalrotroApi targetConfigClass, XmlNode configNode )
    {
      // A null node or target is treated as nothing to parse rather than as an error.
      if( null == configNode || null == targetConfigClass )
      {
        return;
      }

      if( null != configNode.Attributes && configNode.Attributes.Count > 0 )
      {
        XmlNode subNode = configNode.Attributes["file"];
        if( null != subNode )
        {
          targetConfigClass.@file = subNode.Value;
        }
        subNode = configNode.Attributes["CustomerAlias"];
        if( null != subNode )
        {
          targetConfigClass.CustomerAlias = subNode.Value;
        }
      }

      // Child names are compared case-insensitively; unknown children are skipped. A repeated
      // section is parsed again into the same object, so later values overwrite earlier ones.
      foreach(XmlNode configItem in configNode)
      {
        if( 0 == string.Compare("Connection", configItem.Name, true) )
        {
          ParseConnectionNode(targetConfigClass, configItem);
        }
        else if( 0 == string.Compare("Metadata", configItem.Name, true) )
        {
          ParseMetadataNode(targetConfigClass, configItem);
        }
        else if( 0 == string.Compare("MarketDataAdapter", configItem.Name, true) )
        {
          ParseMarketDataAdapterNode(targetConfigClass, configItem);
        }
        else if( 0 == string.Compare("ServerApiLicense", configItem.Name, true) )
        {
          ParseServerApiLicenseNode(targetConfigClass, configItem);
        }
        else if (0 == string.Compare("Log", configItem.Name, true))
        {
          ParseLogNode(targetConfigClass, configItem);
        }
      }

      return;
    }

    /// <summary>
    /// Throws SchemaException wrapping a NullReferenceException when configNode is null, because
    /// InnerXml is read inside the try.
    /// </summary>
    public static Talrotro.Api.DataTypes.Schema.TalrotroApi Read( XmlNode configNode )
    {
      Talrotro.Api.DataTypes.Schema.TalrotroApi config = null;
      string ns = ApiConfigurationSchema.Namespace;

      StringWriter writer = new StringWriter();
      XmlTextWriter xmlWriter = null;
      XmlTextReader reader = null;
      try
      {
        // We have to write it out as xml then read it in again because
        // the config read only works off of files for ease of use.
        xmlWriter = new XmlTextWriter(writer);
        // The outer element is rewritten under the schema namespace, so the input node's own name
        // and namespace are ignored; its children and its file and CustomerAlias attributes are kept.
        xmlWriter.WriteStartElement("TalrotroApi",ns);
        if (null != configNode.Attributes)
        {
          foreach (string attrName in new string[] { "file", "CustomerAlias" })
          {
            XmlAttribute attr = configNode.Attributes[attrName];
            if (null != attr)
            {
              xmlWriter.WriteAttributeString(attrName, attr.Value);
            }
          }
        }
        // Inner XML is copied verbatim with no escaping, so it must already be well-formed for the
        // reader below.
        xmlWriter.WriteRaw(configNode.InnerXml);
        xmlWriter.WriteEndElement();

        // Parses the text as an element fragment, which allows the root to be read without an XML
        // declaration.
        reader = new XmlTextReader(writer.ToString(), XmlNodeType.Element, null);
        XmlSerializer serial =
          new XmlSerializer(typeof(Talrotro.Api.DataTypes.Schema.TalrotroApi));
        config = serial.Deserialize(reader) as Talrotro.Api.DataTypes.Schema.TalrotroApi;
      }
      catch (Exception err)
      {
        string error =
          string.Format(
            "{0}{1}Failed to Read the <TalrotroApi> node from:{2}{3}{4}Reason:{5}",
            ExceptionMessage, Environment.NewLine,
            Environment.NewLine,
            (null != configNode && null != configNode.OuterXml) 
                ? configNode.OuterXml : "NULL Xml Content",
            Environment.NewLine,
            err.Message);
        throw new SchemaException(error, err);
      }
      finally
      {
        if (null != xmlWriter)
        {
          xmlWriter.Close();
        }
        if (null != reader)
        {
          reader.Close();
        }
      }

      return config;
    }

    /// <summary>
    /// This method writes an entire configuration document.
    /// </summary>
    /// <param name="fileName">The name of the config file, including path.</param>
    /// <param name="config">The generated TalrotroApi that represents the configuration
    /// settings.</param>
    public static void Write( string fileName,
      Talrotro.Api.DataTypes.Schema.TalrotroApi config )
    {
      // FileMode.Create truncates an existing file before serialization, so a failed write leaves
      // it empty or partial.
      FileStream file = new FileStream(fileName, FileMode.Create);
      
      try
      {
        XmlSerializer serial = new XmlSerializer(typeof(Talrotro.Api.DataTypes.Schema.TalrotroApi));
        serial.Serialize(file, config );
      }
      catch( Exception err)
      {
        string error = string.Format(
          "{0} Failed to Write to file: {1}{2}Reason:{3}.",
          ExceptionMessage, fileName, Environment.NewLine, err.Message);
        throw new SchemaException(error, err);
      }
      finally
      {
        file.Close();
      }
      return;
    }

    /// <summary>
    /// This method will convert a given configClass and convert it to a string.
    /// </summary>
    /// <param name="config">An arbitrary configuration class.</param>
    public static string ToString( Talrotro.Api.DataTypes.Schema.TalrotroApi config )
    {
      MemoryStream memStream = new MemoryStream();

      try
      {
        XmlSerializer serial = new XmlSerializer(typeof(Talrotro.Api.DataTypes.Schema.TalrotroApi));
        serial.Serialize(memStream, config );
        // XmlSerializer writes UTF-8 by default, so the bytes are decoded as UTF-8; any byte order
        // mark in the stream ends up as a leading character in the string.
        return UTF8Encoding.UTF8.GetString(memStream.ToArray());
      }
      catch( Exception err )
      {
        string error = string.Format("{0} Failed conversion: ToString.",
          ExceptionMessage);
        throw new SchemaException( error, err );
      }
      finally
      {
        memStream.Close();
      }
    }

    /// <summary>
    /// This method converts the given configClass to an Xml Node. It
    /// creates a new document containing the config.
    /// </summary>
    /// <param name="configClass">An arbitrary configuration class.</param>
    /// <returns>An XmlNode with the expected configNode contents.</returns>
    public static XmlNode ToXmlNode( Talrotro.Api.DataTypes.Schema.TalrotroApi configClass )
    {
      try
      {
        XmlDocument doc = new XmlDocument();
        
        // Round-trips through the serialized text rather than building nodes directly;
        // ExtractApiConfigurationNode then finds the root because its name is TalrotroApi.
        doc.LoadXml( ToString(configClass) );

        return ExtractApiConfigurationNode(doc);
      }
      catch (Exception err)
      {
        string error = string.Format("{0} Failed conversion: ToXmlNode.",
          ExceptionMessage);
        throw new SchemaException(error, err);
      }
    }


    private static void ParseConnectionNode( Talrotro.Api.DataTypes.Schema.TalrotroApi targetConfigClass, XmlNode node)
    {
      if( null == node )
      {
        return;
      }

      // Existing settings are kept; only elements present in the node overwrite them.
      if (null == targetConfigClass.Connection)
      {
        targetConfigClass.Connection = new Connection();
      }

      // Each element has its own try, so one unparsable value is silently skipped without blocking
      // the rest.
      try
      {
        XmlElement subNode = node["Host"];
        if( null != subNode ) 
        {
          targetConfigClass.Connection.Host =
            subNode.InnerText;
        }
      }
      catch (Exception) {}

      try
      {
        XmlElement subNode = node["Port"];
        if (null != subNode)
        {
          targetConfigClass.Connection.Port =
            subNode.InnerText;
        }
      }
      catch (Exception) {}

      try
      {
        XmlElement subNode = node["ReconnectInterval"];
        if (null != subNode)
        {
          // int.Parse failure leaves the previous value in place.
          targetConfigClass.Connection.ReconnectInterval =
            int.Parse(subNode.InnerText);
        }
      }
      catch (Exception) {}

      try
      {
        XmlElement subNode = node["ConnectTimeout"];
        if (null != subNode)
        {
          targetConfigClass.Connection.ConnectTimeout =
            int.Parse(subNode.InnerText);
        }
      }
      catch (Exception) {}

      try
      {
        XmlElement subNode = node["BbcommLocation"];
        if (null != subNode)
        {
          string localBbcommLocation = subNode.InnerText;
          // An empty element does not replace an existing location.
          if ((null != localBbcommLocation) && (localBbcommLocation.Length > 0))
          {
            targetConfigClass.Connection.BbcommLocation =
              localBbcommLocation;
          }
        }
      }
      catch (Exception) {}

    } // end-method: ParseConnectionNode

    private static void ParseMetadataNode( 
      Talrotro.Api.DataTypes.Schema.TalrotroApi targetConfigClass, XmlNode node)
    {
      if( null == node )
      {
        return;
      }

      if (null == targetConfigClass.Metadata)
      {
        targetConfigClass.Metadata = new Metadata();
      }

      try
      {
        XmlElement subNode = node["FieldTable"];
        if (null != subNode)
        {
          string val = subNode.InnerText;
          // Empty text is ignored so a blank element keeps the current table path.
          if( val.Length > 0 )
          {
            targetConfigClass.Metadata.FieldTable = val;
          }
        }
      }
      catch (Exception) { }
      
      try
      {
        XmlElement subNode = node["FieldTableExtendedDescriptions"];
        if (null != subNode)
        {
          string val = subNode.InnerText;
          if (val.Length > 0)
          {
            targetConfigClass.Metadata.FieldTableExtendedDescriptions = val;
          }
        }
      }
      catch (Exception) { }

      try
      {
        XmlElement subNode = node["FieldTableOverrides"];
        if (null != subNode)
        {
          string val = subNode.InnerText;
          if (val.Length > 0)
          {
            targetConfigClass.Metadata.FieldTableOverrides = val;
          }
        }
      }
      catch (Exception) { }

      try
      {
        XmlElement subNode = node["CurrencyTable"];
        if (null != subNode)
        {
          string val = subNode.InnerText;
          if (val.Length > 0)
          {
            targetConfigClass.Metadata.CurrencyTable = val;
          }
        }
      }
      catch (Exception) { }

      try
      {
        // Reset before the lookup so a node lacking the element leaves the flag unspecified, and
        // XmlSerializer omits it on write.
        targetConfigClass.Metadata.DELAY_LOAD_FIELD_TABLESpecified = false;
        XmlElement subNode = node["DELAY_LOAD_FIELD_TABLE"];
        if (null != subNode)
        {
          // Marked specified as soon as the element exists, even if its text is empty or fails
          // bool.Parse, in which case the previous boolean value is written.
          targetConfigClass.Metadata.DELAY_LOAD_FIELD_TABLESpecified = true;
          string val = subNode.InnerText;
          if (val.Length > 0)
          {
            targetConfigClass.Metadata.DELAY_LOAD_FIELD_TABLE =
              bool.Parse(val);
          }
        }
      }
      catch (Exception) { }
    } // end-method: ParseMetadataNode

    private static void ParseServerApiLicenseNode(TalrotroApi targetConfigClass, 
      XmlNode node)
    {
      if( null == node )
      {
        return;
      }

      if (null == targetConfigClass.ServerApiLicense)
      {
        targetConfigClass.ServerApiLicense = new ServerApiLicense();
      }

      try
      {
        XmlElement subNode = node["Uuid"];
        if (null != subNode)
        {
          // A value outside the int range or non-numeric text leaves the field unchanged.
          targetConfigClass.ServerApiLicense.Uuid =
            int.Parse(subNode.InnerText);
        }
      }
      catch (Exception) {}

      try
      {
        XmlElement subNode = node["Sid"];
        if (null != subNode)
        {
          targetConfigClass.ServerApiLicense.Sid =
            int.Parse(subNode.InnerText);
        }
      }
      catch (Exception) {}

      try
      {
        XmlElement subNode = node["SidInstance"];
        if (null != subNode)
        {
          targetConfigClass.ServerApiLicense.SidInstance =
            int.Parse(subNode.InnerText);
        }
      }
      catch (Exception) {}

      try
      {
        XmlElement subNode = node["TerminalSid"];
        if (null != subNode)
        {
          targetConfigClass.ServerApiLicense.TerminalSid =
            int.Parse(subNode.InnerText);
        }
      }
      catch (Exception) { }

      try
      {
        XmlElement subNode = node["TerminalSidInstance"];
        if (null != subNode)
        {
          targetConfigClass.ServerApiLicense.TerminalSidInstance =
            int.Parse(subNode.InnerText);
        }
      }
      catch (Exception) { }

    } // end-method: ParseServerApiLicenseNode

    private static void ParseMarketDataAdapterNode(TalrotroApi targetConfigClass, 
      XmlNode node)
    {
      if( null == node )
      {
        return;
      }

      if (null == targetConfigClass.MarketDataAdapter)
      {
        targetConfigClass.MarketDataAdapter = new MarketDataAdapter();
      }

      try
      {
        XmlElement subNode = node["RequestProcessorQueueSize"];
        if (null != subNode)
        {
          targetConfigClass.MarketDataAdapter.RequestProcessorQueueSize =
            int.Parse(subNode.InnerText);
        }
      }
      catch { }

      try
      {
        XmlElement subNode = node["ReplyProcessorQueueSize"];
        if (null != subNode)
        {
          targetConfigClass.MarketDataAdapter.ReplyProcessorQueueSize =
            int.Parse(subNode.InnerText);
        }
      }
      catch { }

      try
      {
        XmlElement subNode = node["ApplicationIdTimeout"];
        if (null != subNode)
        {
          targetConfigClass.MarketDataAdapter.ApplicationIdTimeout =
            int.Parse(subNode.InnerText);
        }
      }
      catch { }

      try
      {
        XmlElement subNode = node["TickCacheDepth"];
        if (null != subNode)
        {
          targetConfigClass.MarketDataAdapter.TickCacheDepth =
            int.Parse(subNode.InnerText);
        }
      }
      catch (Exception) {}

      // <IsServerApi>
      try
      {
        XmlElement subNode = node["IsServerApi"];
        if (null != subNode)
        {
          targetConfigClass.MarketDataAdapter.IsServerApi =
            subNode.InnerText;
        }        
      }
      catch (Exception) {}

      // <DisableStaticCache>
      try
      {
        XmlElement subNode = node["DisableStaticCache"];
        if (null != subNode)
        {
          targetConfigClass.MarketDataAdapter.DisableStaticCache =
            subNode.InnerText;
        }
      }
      catch (Exception) { }

      // <DisableTickOptimization>
      try
      {
        XmlElement subNode = node["DisableTickOptimization"];
        if (null != subNode)
        {
          targetConfigClass.MarketDataAdapter.DisableTickOptimization =
            subNode.InnerText;
        }
      }
      catch (Exception) { }
    } // end-method: ParseMarketDataAdapterNode

    private static void ParseLogNode(Talrotro.Api.DataTypes.Schema.TalrotroApi targetConfigClass,
      XmlNode node)
    {
      if( null == node )
      {
        return;
      }

      if (null == targetConfigClass.Log)
      {
        targetConfigClass.Log = new Log();
      }

      // <Folder>
      try
      {
        XmlElement subNode = node["Folder"];
        if (null != subNode)
        {
          string val = subNode.InnerText;
          if( val.Length > 0 )
          {
            targetConfigClass.Log.Folder  = val;
          }
        }
      }
      catch (Exception) { }

      // <MaxSize>
      try
      {
        XmlElement subNode = node["MaxSize"];
        if (null != subNode)
        {
          // Non-numeric text leaves the constructor default of 2000000 or the earlier value.
          targetConfigClass.Log.MaxSize = int.Parse(subNode.InnerText);
        }
      }
      catch (Exception) { }

      // <LogLevel>
      try
      {
        XmlElement subNode = node["LogLevel"];
        if (null != subNode)
        {
          // Case-insensitive, so "warning" and "Warning" both parse; an unknown name throws and is
          // swallowed, keeping the previous level.
          targetConfigClass.Log.LogLevel =
            (TalrotroApiLogLevel)Enum.Parse(
              typeof(TalrotroApiLogLevel), subNode.InnerText, true);
        }
        else
        {
          // set default
          targetConfigClass.Log.LogLevel = TalrotroApiLogLevel.Warning;
        }
      }
      catch (Exception) { }
    } // ParseLogNode

  } // end-class: ApiConfigurationPersist

}
