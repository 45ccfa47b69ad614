using System;
using System.Net.Sockets;
using System.Net;
namespace Talrotro.Api.RemoteAPIDiagnosticsLib
{
    sealed internal class ApidSocketClass
	{
        private static Socket _apidSocket;
		# region Construction
		public ApidSocketClass()
		{
		}
		# endregion
		public int ConnectToRemote(string IpAddress, int TcpPort)
		{   
            IPAddress ipodd = IPAddress.Parse(IpAddress);
            IPEndPoint ep = new IPEndPoint(ipodd, TcpPort);
            _apidSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            _apidSocket.Connect(ep);
            return 0;          
        }

        public bool Connected
        {
            get
            {
                if (_apidSocket != null)
                    return _apidSocket.Connected;

                return false;
            }
        }

        public static void SendData(byte[] buffer, int length)
        {
            int rc = 0;
            if (_apidSocket.Connected)
            {
                rc = _apidSocket.Send(buffer, length, SocketFlags.None);
            }
        }
        public bool CheckForData(int timeout)
        {
            return _apidSocket.Poll(timeout, SelectMode.SelectRead);
        }
        public int ReadData(byte[] buffer)
        {
            int rc = 0;

            // read fixed header

            try
            {
                int got = 0;
                while (got < 8)
                {
                    rc = _apidSocket.Receive(buffer, got, 8 - got, System.Net.Sockets.SocketFlags.None);
                    if (rc <= 0)
                        return 0;
                    got += rc;
                }
            }
            catch (SocketException se)
            {
                int nRet = se.ErrorCode;
                return 0;
            }

            int type = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
            int packetlength = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 4));
            if (packetlength < 8 || packetlength > buffer.Length)
            {
                return 0;
            }
            int len = packetlength - 8;
            int read = 0;
            while (read < len)
            {
                rc = _apidSocket.Receive(buffer, 8 + read, len - read, System.Net.Sockets.SocketFlags.None);
                if (rc <= 0)
                    return 0;
                read += rc;
            }
            return packetlength;
        }
        public void Close()
        {
            _apidSocket.Close();
        }
    }
}
