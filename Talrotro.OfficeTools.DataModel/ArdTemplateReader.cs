/*
 * Loads the Ard template field definitions by XML-deserializing ArdTemplates.xml from the Schema
 * folder under the application base directory.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace Talrotro.OfficeTools.DataModel
{
	public class ArdTemplateReader
	{
	    
	    public static ArdTemplateFields DeserilializeTemplateFields ()
	    {
	        ArdTemplateFields ardTemplateFields = null;
	        try
			{
			    StreamReader s = new StreamReader(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema"), "ArdTemplates.xml"));
                XmlSerializer xmlSerializer2 = new XmlSerializer(typeof(ArdTemplateFields));
                ardTemplateFields = (ArdTemplateFields)xmlSerializer2.Deserialize(s);
			    s.Close();
			}catch(Exception x)
			{
				// Any failure, such as a missing file or XML that does not match
				// ArdTemplateFields, is only written to the console, and the method then returns
				// null.
				Console.WriteLine(x);
			}
		
			return ardTemplateFields;
	    }
	    
	}
}
