// Stand-in for the template service behind the local HTTP proxy: GetDbgTemplates gives the
// template list file it is asked for by name, from the lists this program holds (DbgTemplates2.xml,
// a plain sample); a name it doesn't hold, such as another language's list, is a fault.
using System;
using System.IO;
using System.Xml;

namespace Talrotro.Stubs.WebServices
{
    internal static class TemplateService
    {
        public const string Namespace = "urn:talrotro.apiservices.dbg";

        public static string Answer(XmlElement call)
        {
            if (call.LocalName != "GetDbgTemplates")
                throw new InvalidOperationException("Unknown operation " + call.LocalName);
            string fileName = call["fileName", Namespace] == null ? "" : call["fileName", Namespace].InnerText;
            Stream file = typeof(TemplateService).Assembly.GetManifestResourceStream("Templates." + fileName);
            if (file == null)
                throw new FileNotFoundException("No template list " + fileName);
            using (StreamReader reader = new StreamReader(file))
            {
                return "<GetDbgTemplatesResponse xmlns=\"" + Namespace + "\"><GetDbgTemplatesResult>" + LocalWebServices.Escape(reader.ReadToEnd())
                    + "</GetDbgTemplatesResult></GetDbgTemplatesResponse>";
            }
        }
    }
}
