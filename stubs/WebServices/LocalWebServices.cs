// Stand-in for the web services that the office tools reach through the terminal's local HTTP
// proxy (services of the terminal's infrastructure, which can't be had here). It listens on one
// loopback port, as the proxy does, and answers each SOAP call by the namespace of its body:
// - application data persistence: keeps each application's keyed data blocks in memory for as long
//   as it runs: GetData returns them, UpdateData sets them (a block without data removes its key),
//   GetUserInformation tells the user the process runs as;
// - the report service (ReportService.cs);
// - the template service (TemplateService.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Talrotro.Stubs.WebServices
{
    public sealed class LocalWebServices : IDisposable
    {
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string ServiceNamespace = "http://talrotro.com/SmartClient/AppDataPersistence/2004/09/29";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, SortedDictionary<string, byte[]>> _store = new Dictionary<string, SortedDictionary<string, byte[]>>();

        private readonly int _port;

        public LocalWebServices(int port)
        {
            _port = port;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "LocalWebServices" }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    byte[] reply = Encoding.UTF8.GetBytes(Answer(request));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.ContentLength64 = reply.Length;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    byte[] fault = Encoding.UTF8.GetBytes(Envelope("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + Escape(ex.Message) + "</faultstring></soap:Fault>"));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(fault, 0, fault.Length);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private string Answer(XmlDocument request)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("soap", SoapNamespace);
            ns.AddNamespace("s", ServiceNamespace);
            XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
            if (call.NamespaceURI == ReportService.Namespace)
                return Envelope(ReportService.Answer(call, _port));
            if (call.NamespaceURI == TemplateService.Namespace)
                return Envelope(TemplateService.Answer(call));
            string appDataId = call.SelectSingleNode("s:appDataId", ns) == null ? null : call.SelectSingleNode("s:appDataId", ns).InnerText;
            StringBuilder body = new StringBuilder();
            lock (_store)
            {
                switch (call.LocalName)
                {
                    case "GetData":
                        body.Append("<GetDataResponse xmlns=\"" + ServiceNamespace + "\"><GetDataResult>");
                        SortedDictionary<string, byte[]> blocks;
                        if (_store.TryGetValue(appDataId, out blocks))
                        {
                            foreach (KeyValuePair<string, byte[]> block in blocks)
                                body.Append("<KeyDataPair><Key>" + Escape(block.Key) + "</Key><Data>" + Convert.ToBase64String(block.Value) + "</Data></KeyDataPair>");
                        }
                        body.Append("</GetDataResult></GetDataResponse>");
                        break;
                    case "UpdateData":
                        if (!_store.TryGetValue(appDataId, out blocks))
                            _store[appDataId] = blocks = new SortedDictionary<string, byte[]>();
                        foreach (XmlElement pair in call.SelectNodes("s:data/s:KeyDataPair", ns))
                        {
                            string key = pair.SelectSingleNode("s:Key", ns).InnerText;
                            XmlElement data = (XmlElement)pair.SelectSingleNode("s:Data", ns);
                            if (data == null || data.GetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance") == "true")
                                blocks.Remove(key);
                            else
                                blocks[key] = Convert.FromBase64String(data.InnerText);
                        }
                        body.Append("<UpdateDataResponse xmlns=\"" + ServiceNamespace + "\" />");
                        break;
                    case "GetUserInformation":
                        body.Append("<GetUserInformationResponse xmlns=\"" + ServiceNamespace + "\"><GetUserInformationResult><Info>"
                            + "<KeyValuePair><Key>UserName</Key><Value>" + Escape(Environment.UserName) + "</Value></KeyValuePair>"
                            + "</Info></GetUserInformationResult></GetUserInformationResponse>");
                        break;
                    default:
                        throw new InvalidOperationException("Unknown operation " + call.LocalName);
                }
            }
            return Envelope(body.ToString());
        }

        private static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNamespace + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";
        }

        internal static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }
    }

    public static class Program
    {
        /// <summary>web-services [--port N]: serves on 127.0.0.1, port N or 8290, until stopped.</summary>
        public static int Main(string[] args)
        {
            int port = 8290;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
            }
            LocalWebServices server = new LocalWebServices(port);
            server.Start();
            Console.WriteLine("Web services stand-in listening on 127.0.0.1:{0}", port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
