// Stand-in for the local communication agent (the program the market-data API connects to over
// TCP) and for the data service behind it. Neither can be had here. It is built on the project's
// own server-side transport (TcpAcceptor, BBServerConnection) and message classes, answers what
// the API sends in desktop mode with values computed from each request, and refuses every
// server-API application-id and licence request.
using System;
using System.Threading;
using Talrotro.PriroRa.Util;

namespace Talrotro.Stubs.CommAgent
{
    public static class Program
    {
        /// <summary>
        /// bbcomm [--port N]: listens on 127.0.0.1, on port N or the agent port of the registry
        /// (BBComm\Parameters, Port; 8194 when unset), until the process is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = CRegistry.BBCommPort;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
            }

            Agent agent = new Agent(port);
            agent.Start();
            Console.WriteLine("Communication agent stand-in listening on 127.0.0.1:{0}", port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
