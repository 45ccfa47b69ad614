/*
 * Runs a background client that finds the local diagnostics agent's TCP port through a named
 * Windows semaphore, connects on the loopback address, registers, and then answers each incoming
 * XML packet. getRAPIDiagnostics hands out one instance at a time. Init stores the name and
 * callback and starts the thread, and Exit stops it and allows a new instance. For each received
 * packet the thread parses it, raises the callback with the XML and sequence number, and sends the
 * XML back with sender and receiver swapped, using the sequence number the callback left.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
namespace Talrotro.Api.RemoteAPIDiagnosticsLib
{
    /// <summary>
    /// Handlers may change MessageSequenceNo to set the reply's sequence number. Edits to the
    /// XmlDoc document itself go into the reply, but assigning a new document to the field does
    /// not.
    /// </summary>
    public class ApidEventArg :EventArgs
    {
        public XmlDocument XmlDoc;
        public int MessageSequenceNo;
        /// <summary>
        /// Holds the receiver id from the incoming header.
        /// </summary>
        public int ComponentId;
        public ApidEventArg(XmlDocument xml_msg, int MessageSeqNo, int ComponentID)
        {
            XmlDoc = xml_msg;
            MessageSequenceNo = MessageSeqNo;
            ComponentId = ComponentID;
        }
    }

    public delegate void ApidCallBack(object sender, ApidEventArg e);
    public sealed class RAPIDiagnostics
    {
		[DllImport("Kernel32.dll", SetLastError = true)]
		public static extern IntPtr OpenSemaphore(
				UInt32 dwDesiredAccess,
  				bool InheritedHandle,
  				string lpName);

		[DllImport("Kernel32.dll", SetLastError = true)]
		public static extern bool ReleaseSemaphore( IntPtr hSemaphore, int lReleaseCount, out IntPtr lpPreviousCount);

        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", SetLastError=true)]
        public static extern int CloseHandle(IntPtr hObject);

		[DllImport("Kernel32.dll", SetLastError = true)]
		public static extern uint WaitForSingleObject( IntPtr hSemaphore, uint TimeOut);

		[DllImport("Kernel32.dll")]
		public static extern uint GetLastError();

        const UInt32 SYNCHRONIZE = 0x00100000;
        const UInt32 SEMAPHORE_MODIFY_STATE = 0x00000002;
        const UInt32 STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        const UInt32 SEMAPHORE_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED|SYNCHRONIZE|0x3);

        const UInt32 WAIT_ABANDONED = 0x00000080;
        const UInt32 WAIT_OBJECT_0 = 0x00000000;
        const UInt32 WAIT_TIMEOUT = 0x00000102;
        const UInt32 WAIT_FAILED = 0xFFFFFFFF;     

        # region Data Members
        private ApidSocketClass _ApidSocket;
        private Thread _apidThread;
        private bool _terminateApidThread;
        private object _threadTerminateSynchObj = new object();
        private object _objThis;
        private int _componentId;
        private string _componentName;
        /// <summary>
        /// Static, so a process gets only one instance until Exit clears this.
        /// </summary>
        private static bool _instanceFlag;
        /// <summary>
        /// The largest packet ReadData accepts, prefix included; a longer one makes it return 0,
        /// and the thread then drops and rebuilds the connection.
        /// </summary>
        const int MaxBufferSize = 4096;
        public enum ApiDiagThreadState
        {
            StartingUp = 0,
            Running
        }
        # endregion

        # region Construction
        event ApidCallBack ApidEvent;

        private RAPIDiagnostics()
        {
            _objThis = (object) this;
        }

        /// <summary>
        /// Returns null while an earlier instance has not yet called Exit.
        /// </summary>
        public static RAPIDiagnostics getRAPIDiagnostics()
        {
            if (_instanceFlag == true)
                return null;

            _instanceFlag = true;

            return new RAPIDiagnostics();   
        }
        /// <summary>
        /// Always returns 0. The component id is Environment.TickCount at call time; it is sent in
        /// the registration and as the sender id of every reply.
        /// </summary>
        public int Init(string ComponentName, ApidCallBack dlgOnApidData, out int ComponentId)
        {   
            _componentName = ComponentName;

            _componentId = System.Environment.TickCount;
            ComponentId = _componentId;
            ApidEvent += dlgOnApidData;

            ThreadStart tsDelegate = new ThreadStart(ApiDiagLibThread);
            _apidThread = new Thread(tsDelegate);
            _apidThread.IsBackground = true; 
            _apidThread.Start();   

            return 0;
        }
        /// <summary>
        /// Join waits up to 3 seconds, and the loop checks the flag only between its blocking
        /// waits. The instance flag is cleared even if the thread has not ended by then.
        /// </summary>
        public void Exit()
        {
            SetTerminateThreadFlag(true);
            _apidThread.Join(3000); 
            _instanceFlag = false;
        }
        # endregion 
        
        /// <summary>
        /// Locked because Exit sets the flag from another thread while the loop reads it.
        /// </summary>
        private bool GetTerminateThreadFlag()
        {
            lock( this._threadTerminateSynchObj)
            {
                return _terminateApidThread;
            }
        }
        private void SetTerminateThreadFlag(bool flag)
        {
            lock( this._threadTerminateSynchObj)
            {
                _terminateApidThread = flag;
            }
        }
        /// <summary>
        /// StartingUp retries every 2 seconds until a port is found and the connect succeeds, then
        /// registers and moves to Running. Running polls up to 2 seconds at a time; when ReadData
        /// returns 0, it closes the socket and goes back to StartingUp to reconnect.
        /// </summary>
        private void ApiDiagLibThread()
        {
            int TcpPort = 0; 
            // Microseconds for Socket.Poll, so 2 seconds.
            int timeout = 2000000;
            ApiDiagThreadState _state =  ApiDiagThreadState.StartingUp;
            _ApidSocket = new ApidSocketClass();
            while (this.GetTerminateThreadFlag() == false)
            {
                switch ( _state )
                {
                    case ApiDiagThreadState.StartingUp:
                        TcpPort = GetPortFromSemaphore();
                        if ( TcpPort > 0 )
                        {
                            try
                            {
                                _ApidSocket.ConnectToRemote("127.0.0.1", TcpPort);
                            }
                            catch (SocketException)
                            {
                                Thread.Sleep(2000); // wait 2 seconds before checking again
                                // The break leaves the state at StartingUp, so the next pass reads
                                // the port again.
                                break;
                            }
                            if (_ApidSocket.Connected)
                            {
                                SendRegistrationMessage();
                                _state = ApiDiagThreadState.Running;
                            }
                        }
                        else
                        {
                            Thread.Sleep(2000); // wait 2 seconds before checking again
                        }
                        break;
                    case ApiDiagThreadState.Running:
                        if (_ApidSocket.Connected)
                        {
                            if (_ApidSocket.CheckForData(timeout))
                            {
                                byte[] buffer = new byte[RAPIDiagnostics.MaxBufferSize];
                                int Len = _ApidSocket.ReadData(buffer);
                                if (Len == 0)
                                {
                                    _ApidSocket.Close();
                                    _state = ApiDiagThreadState.StartingUp;
                                }
                                else
                                {
                                    ProcessMessage(buffer, Len);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            if ( _ApidSocket != null )
            {
                if ( _ApidSocket.Connected )
                    _ApidSocket.Close();
            }
        } 
		/// <summary>
		/// The agent publishes its port as the semaphore's count. Waiting takes one unit and
		/// releasing returns it, and the release reports the count from before it, so adding 1
		/// gives the original count. Example: count 5000, the wait leaves 4999, the release reports
		/// 4999, and the port is 5000. Returns 0 when the semaphore cannot be opened and -1 when
		/// the wait or release fails; the caller treats both as not ready.
		/// </summary>
		private int GetPortFromSemaphore()
		{
			int TcpPort=0;
			string semName = "TalrotroRemoteApiDiagnosticsAgentSemaphore";
			IntPtr  previousState;
			previousState = new IntPtr();
            IntPtr semHandle = OpenSemaphore(SYNCHRONIZE | SEMAPHORE_MODIFY_STATE, false, semName);
            uint timeout = 1000;
            // OpenSemaphore returns a zero handle when the named semaphore cannot be opened.
            if (semHandle.ToInt32() > 0)
            {
                UInt32 rc2 = WaitForSingleObject(semHandle, timeout);
				switch (rc2)
				{
					case WAIT_ABANDONED:
						TcpPort = -1;
						break;
					case WAIT_OBJECT_0:
					{
						if ( !ReleaseSemaphore(semHandle, 1, out previousState) )
						{
							TcpPort = -1;
							break;
						}
						else
						{
							TcpPort = previousState.ToInt32() + 1;
							break;
						}
					}
					case WAIT_TIMEOUT:
					{
						TcpPort = -1;
						break;
					}
					case WAIT_FAILED:
					{
						TcpPort = -1;
						break;
					}
					default:
						break;
				}
			}

            CloseHandle(semHandle);
			return TcpPort;
		}
        /// <summary>
        /// Uses serial and sequence 0 and addresses the server by name with id 0. The component
        /// name is escaped so characters such as &lt; or &amp; keep the XML loadable.
        /// </summary>
        private void SendRegistrationMessage()
        {
            ApidXmlRegisterMessage regMsg = new ApidXmlRegisterMessage();

            regMsg.SerialNumber = 0;
            
            regMsg.SequenceNumber = 0;
            regMsg.FromComponentName = this._componentName;
            regMsg.FromComponentId = (uint) this._componentId;
            regMsg.ToComponentName = "ApidServer";
            regMsg.ToComponentId = 0;
            

            XmlDocument xmlRegCommand = new XmlDocument();

            string xmlString = "<APID_MSG_DATA><COMMAND>Register</COMMAND>";
            xmlString += "<NAME>";
            xmlString += System.Security.SecurityElement.Escape(regMsg.FromComponentName);
            xmlString += "</NAME>";
            xmlString += "<ID>";
            xmlString += System.Convert.ToString(regMsg.FromComponentId);
            xmlString += "</ID>";
            xmlString += "</APID_MSG_DATA>";
            xmlRegCommand.LoadXml(xmlString);
            regMsg.SerailizeMessage(xmlRegCommand);

            ApidSocketClass.SendData(regMsg.MessageBuffer, (int) regMsg.MessageLength);
        }
        /// <summary>
        /// The ref parameter returns the sequence number as the handlers left it, and
        /// SendApidResponse puts that number in the reply; with no handler it stays unchanged.
        /// </summary>
        private void FireEvent(object objSource,System.Xml.XmlDocument XmlDoc, ref int SequenceNo, int ToComponentId)
        {
            ApidEventArg e = new ApidEventArg(XmlDoc, SequenceNo, ToComponentId);
            if ( ApidEvent != null )
            	ApidEvent(objSource, e);
            SequenceNo = e.MessageSequenceNo;
        }

        /// <summary>
        /// Every received packet is answered, including one whose XML failed to load. That reply's
        /// XmlDoc is empty, so it carries only the header and terminator.
        /// </summary>
        private void ProcessMessage(byte[] Buffer, int Length)
        {
            ApidXmlInquiryResponseMessage msg = new ApidXmlInquiryResponseMessage( Buffer, Length);
            int msgSeqNo = msg.SequenceNumber;
            FireEvent(_objThis, msg.XmlDoc, ref msgSeqNo, (int)msg.ToComponentId);
            SendApidResponse(msg, msgSeqNo);
        }
        /// <summary>
        /// Reuses the parsed message: the reply goes to the original sender's name and id, takes
        /// the incoming receiver name as its sender name, and uses this component's id.
        /// PacketLength is reset to 100 first because SerailizeMessage adds the payload size to
        /// whatever it holds.
        /// </summary>
        private void SendApidResponse(ApidXmlInquiryResponseMessage msg, int MessageSequenceNumber)
        {
            string tempString = msg.FromComponentName;
            uint tempFromComponentId = msg.FromComponentId;
            msg.SerialNumber = 0;
            msg.SequenceNumber = MessageSequenceNumber;
            msg.FromComponentName = msg.ToComponentName;
            msg.FromComponentId = (uint) _componentId;
            msg.ToComponentName = tempString;
            msg.ToComponentId = tempFromComponentId;
            msg.PacketLength = msg.HeaderSize;
            msg.SerailizeMessage(msg.XmlDoc);
            ApidSocketClass.SendData(msg.MessageBuffer, (int) msg.MessageLength);
        }
    }
}
