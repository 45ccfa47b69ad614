// Stand-in for the remote API diagnostics agent, the program that the diagnostics library (016)
// of a server-API program reports to; it can't be had here. It listens on a loopback port,
// publishes the port as the library looks for it (the count of the named semaphore
// "TalrotroRemoteApiDiagnosticsAgentSemaphore", through stubs/Kernel32 under Mono), prints the
// registration of the first component that connects, sends it one XML inquiry in the library's
// message format, prints the answer, and ends when the component disconnects.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml;
using Talrotro.Api.RemoteAPIDiagnosticsLib;

namespace Talrotro.Stubs.ApiDiagAgent
{
    public static class Program
    {
        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateSemaphore(IntPtr attributes, int initialCount, int maximumCount, string name);

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public static int Main()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            IntPtr semaphore = CreateSemaphore(IntPtr.Zero, port, 65535, "TalrotroRemoteApiDiagnosticsAgentSemaphore");
            if (semaphore == IntPtr.Zero)
            {
                Console.Error.WriteLine("The agent's semaphore can't be created: error " + Marshal.GetLastWin32Error());
                return 1;
            }
            Console.WriteLine("listening on 127.0.0.1:" + port);
            try
            {
                using (Socket component = listener.AcceptSocket())
                {
                    ApidXmlInquiryResponseMessage registration = Read(component);
                    Console.WriteLine("registered: " + registration.XmlDoc.InnerXml);

                    ApidXmlInquiryResponseMessage message = new ApidXmlInquiryResponseMessage();
                    message.SequenceNumber = 1;
                    message.ToComponentName = registration.FromComponentName.TrimEnd('\0');
                    message.ToComponentId = registration.FromComponentId;
                    message.FromComponentName = "ApidServer";
                    XmlDocument document = new XmlDocument();
                    document.LoadXml("<APID_MSG_DATA><COMMAND>Status</COMMAND></APID_MSG_DATA>");
                    message.SerailizeMessage(document);
                    component.Send(message.MessageBuffer, (int)message.MessageLength, SocketFlags.None);
                    Console.WriteLine("inquiry: " + document.InnerXml);

                    ApidXmlInquiryResponseMessage answer = Read(component);
                    Console.WriteLine("answer: " + answer.XmlDoc.InnerXml);
                    while (component.Receive(new byte[256]) > 0)
                    {
                    }
                    Console.WriteLine("disconnected");
                }
            }
            finally
            {
                CloseHandle(semaphore);
                listener.Stop();
            }
            return 0;
        }

        /// <summary>One message: its type and length (network order), then the rest of it.</summary>
        private static ApidXmlInquiryResponseMessage Read(Socket component)
        {
            byte[] head = ReadExactly(component, new byte[8], 0, 8);
            int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, 4));
            byte[] buffer = new byte[length];
            Buffer.BlockCopy(head, 0, buffer, 0, 8);
            return new ApidXmlInquiryResponseMessage(ReadExactly(component, buffer, 8, length - 8), length);
        }

        private static byte[] ReadExactly(Socket component, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int read = component.Receive(buffer, offset, count, SocketFlags.None);
                if (read == 0)
                    throw new EndOfStreamException("The component disconnected");
                offset += read;
                count -= read;
            }
            return buffer;
        }
    }
}
