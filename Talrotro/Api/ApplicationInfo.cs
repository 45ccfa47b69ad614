/*
 * Builds a short XML document (an XML declaration followed by an empty ApplicationInfo root
 * element with a fixed default namespace) and caches it after the first build. ToString,
 * CreateDocText and BeginCreateDocText all go through InternalCreateDocText. BeginCreateDocText
 * runs it on a thread-pool thread and passes the text to the caller's delegate on that thread.
 */
#pragma warning disable 1591

namespace Talrotro.Api
{
    using System;
    using System.IO.IsolatedStorage;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Text;


    internal class ApplicationInfo
    {
        public delegate void CreateDocTextComplete(string newDoc);

        private object      _csplock    = null;
        private string      _xmlString  = null;

        public
        ApplicationInfo()
        {
            _csplock = new object();
            _xmlString = null;
        }

        public override string
        ToString()
        {
            return InternalCreateDocText();
        }

        public void
        BeginCreateDocText(CreateDocTextComplete del)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(
                new System.Threading.WaitCallback(AsyncCreateDocText), del);
        }

        public string 
        CreateDocText()
        {
            return InternalCreateDocText();
        }

        private void
        AsyncCreateDocText(Object state)
        {
            CreateDocTextComplete del = (CreateDocTextComplete)state;
            del(InternalCreateDocText());
        }

        private string
        InternalCreateDocText()
        {
            // The first call builds the text, and later calls return the cached string without
            // rebuilding it.
            if (_xmlString == null) {
                StringBuilder sb = null;
                System.IO.StringWriter sw = null;
                XmlTextWriter writer = null;

                try {
                    // The declaration is put into the builder by hand because the writer never
                    // calls WriteStartDocument, so the writer emits none.
                    sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    sw = new System.IO.StringWriter(sb);
                    writer = new System.Xml.XmlTextWriter(sw);
                    writer.Formatting = System.Xml.Formatting.None;

                    writer.WriteStartElement("ApplicationInfo");
                    
                    // Writing xmlns with no prefix makes the namespace the root element's default
                    // namespace.
                    writer.WriteAttributeString("xmlns", null, null, "http://www.talrotro.com/API/ApplicationInfo.xsd");

                    writer.WriteEndElement();
                    writer.Flush();
                } catch (System.Exception) {
                } finally {
                    if (sw != null) {
                        sw.Flush();
                    }
                    if (writer != null) {
                        writer.Close();
                    }
                }

                // Exceptions are swallowed above, so whatever reached the builder, even just the
                // declaration, is cached as the result.
                _xmlString = sb.ToString();
            }
            return _xmlString;
        }
    };
};
