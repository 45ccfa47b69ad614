/*
 * Owns one TCP connection to the local diagnostics agent and moves framed packets over it. The
 * socket is static, so the instance methods and the static SendData all act on the same
 * connection, and a new ConnectToRemote replaces it. ReadData frames each packet by reading the
 * 8-byte type and length prefix, checking the length, and then reading the rest with ReceiveAll.
 */
using System;
using System.Net.Sockets;
using System.Net;
namespace Talrotro.Api.RemoteAPIDiagnosticsLib
{
    sealed internal class ApidSocketClass
	{
        /// <summary>
        /// Shared by every instance; SendData relies on an earlier ConnectToRemote having set it.
        /// </summary>
        private static Socket _apidSocket;
		# region Construction
		public ApidSocketClass()
		{
		}
		# endregion
		/// <summary>
		/// Returns 0 on success; a bad address or a failed connect surfaces as an exception
		/// instead.
		/// </summary>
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

        /// <summary>
        /// Sends nothing when the socket reports it is not connected.
        /// </summary>
        public static void SendData(byte[] buffer, int length)
        {
            int rc = 0;
            if (_apidSocket.Connected)
            {
                rc = _apidSocket.Send(buffer, length, SocketFlags.None);
            }
        }
        /// <summary>
        /// The timeout is in microseconds. Poll returns true when data is readable and also when
        /// the peer has closed, and in that case ReadData then returns 0.
        /// </summary>
        public bool CheckForData(int timeout)
        {
            return _apidSocket.Poll(timeout, SelectMode.SelectRead);
        }
        /// <summary>
        /// Returns the total packet length including the 8-byte prefix. It returns 0 when the peer
        /// closes, when a socket error hits the header read, or when the length falls outside
        /// 8..buffer.Length. Example: a length field of 164 with a 4096-byte buffer reads 156 more
        /// bytes and returns 164.
        /// </summary>
        public int ReadData(byte[] buffer)
        {
            // read fixed header

            try
            {
                if (!ReceiveAll(buffer, 0, 8))
                    return 0;
            }
            catch (SocketException se)
            {
                int nRet = se.ErrorCode;
                return 0;
            }

            // Both prefix fields arrive as big-endian ints.
            int type = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
            int packetlength = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 4));
            if (packetlength < 8 || packetlength > buffer.Length)
            {
                return 0;
            }
            int len = packetlength - 8;
            if (!ReceiveAll(buffer, 8, len))
                return 0;
            return packetlength;
        }

        /// <summary>
        /// Receives exactly count bytes into buffer at offset; false if the peer closes first.
        /// </summary>
        private static bool ReceiveAll(byte[] buffer, int offset, int count)
        {
            int got = 0;
            while (got < count)
            {
                int rc = _apidSocket.Receive(buffer, offset + got, count - got, System.Net.Sockets.SocketFlags.None);
                // Receive returns 0 once the peer has shut down, so stopping here keeps the loop
                // from spinning forever.
                if (rc <= 0)
                    return false;
                got += rc;
            }
            return true;
        }
        public void Close()
        {
            _apidSocket.Close();
        }
    }
}
