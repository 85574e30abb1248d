/*
 * Runs a TCP client that sends XML request documents to a server and raises events for the
 * messages it reads back. Connect resolves the host and opens the socket under a lock shared by
 * every instance. It then starts the keep-alive timer, begins an asynchronous receive and raises
 * OnConnected. A second timer checks the connection every 15 seconds and reconnects to the
 * configured host and port whenever the socket is null or reports not connected. Received text
 * builds up until it ends with the closing document tag. It is then split into messages, and each
 * one is raised through OnMessageReceived before the next receive is started.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Text;

namespace PRIRORIO.DS.NetworkSolutions.CTI.BWHosted
{
    /// <summary>
    /// Hidden from COM clients even if the assembly itself is COM-visible.
    /// </summary>
    [ComVisible(false)]
    public class Transport : IDisposable
    {
        #region Constructor

        /// <summary>
        /// Both timers start disabled, with infinite due time and period, and only Connect arms
        /// them; their callbacks then run on thread-pool threads.
        /// </summary>
        public Transport()
        {
            m_timerDelegate = new TimerCallback(RequestKeepAlive);
            m_keepAliveTimer = new Timer(m_timerDelegate, null, Timeout.Infinite, Timeout.Infinite);

            m_connectionDelegate = new TimerCallback(CheckConnection);
            m_connectionCheckTimer = new Timer(m_connectionDelegate, null, Timeout.Infinite, Timeout.Infinite); 
        }

        #endregion Constructor
       

        #region Private variables and Classes

        
        /// <summary>
        /// The transport raises connected with a boxed true and disconnected with a boxed false as
        /// the argument.
        /// </summary>
        public delegate void ClientConnection(object ti);      
        private ClientConnection connected;     
        private ClientConnection disconnected;  


        public delegate void CommError(object message);      
        private CommError errorMessage;

        public delegate void MessageReceived(object message);      
        private MessageReceived newMessage;

        /// <summary>
        /// Raised only after a connect started by the connection-check timer succeeds, not after a
        /// caller's own Connect.
        /// </summary>
        public delegate void CommReconnect();
        private CommReconnect reconnect;

        public delegate void KeepAliveRequestDelegate();
        private KeepAliveRequestDelegate keepAliveRequest;

        private IAsyncResult m_result;
        private AsyncCallback m_pfnCallBack;
        private Socket m_clientSocket;
        /// <summary>
        /// Static, so the last host and port are shared by every Transport instance; Connect
        /// compares against them to decide whether an open socket can be kept.
        /// </summary>
        private static string m_host = String.Empty;
        private static int m_port = 0;
        /// <summary>
        /// Static lock shared by all instances; it serializes connecting and sending, so two
        /// instances never connect or send at the same moment.
        /// </summary>
        private static object _syncRoot = new Object();
        /// <summary>
        /// Built once in the static constructor and reused, because constructing an XmlSerializer
        /// with overrides is costly each time.
        /// </summary>
        private static XmlSerializer idAtribSerializer;
        private static XmlSerializer idElemSerializer;
        private string ClassName = "Transport";

        private TimerCallback m_timerDelegate;
        private Timer m_keepAliveTimer;
        private TimerCallback m_connectionDelegate;
        private Timer m_connectionCheckTimer;

        /// <summary>
        /// Period of the connection check in milliseconds: 15000 ms is 15 seconds.
        /// </summary>
        private long m_connectionTimerDelay = 15000;

        /// <summary>
        /// The first override marks SerializableUser's id member as an XML attribute; the second
        /// set of overrides is empty, so that serializer keeps the type's own mapping; SendData
        /// chooses between them by command type.
        /// </summary>
        static Transport()
        {
            XmlAttributes attr = new XmlAttributes();
            XmlAttributeOverrides xAtribOver = new XmlAttributeOverrides();
            XmlAttributeOverrides xElemOver = new XmlAttributeOverrides();
            attr.XmlAttribute = new XmlAttributeAttribute();
            xAtribOver.Add(typeof(SerializableUser), "id", attr);
            idAtribSerializer = new XmlSerializer(typeof(BroadsoftDocument), xAtribOver);
            idElemSerializer = new XmlSerializer(typeof(BroadsoftDocument), xElemOver);
       }

        /// <summary>
        /// Connected event
        /// </summary>
        public event ClientConnection OnConnected
        {
            // Combining onto a null delegate gives the same result as assigning, so both branches
            // just append; handlers run in subscription order.
            add { if (connected == null) { connected = value; } else { connected += value; } }
            remove { connected -= value; }
        }



        /// <summary>
        /// Disconnected event
        /// </summary>
        public event ClientConnection OnDisconnected
        {
            add { if (disconnected == null) { disconnected = value; } else { disconnected += value; } }
            remove { disconnected -= value; }
        }

        /// <summary>
        /// Error event
        /// </summary>
        public event CommError OnCommError
        {
            add { if (errorMessage == null) { errorMessage = value; } else { errorMessage += value; } }
            remove { errorMessage -= value; }
        }

        /// <summary>
        /// Message received event
        /// </summary>
        public event MessageReceived OnMessageReceived
        {
            add { if (newMessage == null) { newMessage = value; } else { newMessage += value; } }
            remove { newMessage -= value; }
        }

        public event CommReconnect OnCommReconnect
        {
            add { if (reconnect == null) { reconnect = value; } else { reconnect += value; } }
            remove { reconnect -= value; }
        }

        /// <summary>
        /// Raised on each keep-alive timer tick; the transport sends nothing by itself here, so a
        /// handler can call SendKeepAlive with the user uid it needs.
        /// </summary>
        public event KeepAliveRequestDelegate OnKeepAliveRequest
        {
            add { if (keepAliveRequest == null) { keepAliveRequest = value; } else { keepAliveRequest += value; } }
            remove { keepAliveRequest -= value; }
        }

        /// <summary>
        /// State for one receive chain: the StringBuilder gathers text across reads until a whole
        /// document has arrived, and WaitForData makes a fresh packet after each processed batch.
        /// </summary>
        private class SocketPacket
        {
            public System.Net.Sockets.Socket thisSocket;

            /// <summary>
            /// One receive reads at most 8192 bytes.
            /// </summary>
            public byte[] dataBuffer = new byte[8192];
            public StringBuilder sb = new StringBuilder();
        }
        #endregion Private variables and Classes

        #region Public Methods

        /// <summary>
        /// Close runs first so both timers are halted and the socket released before the timers are
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            Logging.Trace(ClassName, "Dispose", "Start", CtiTraceLevel.low);

            Close();
            m_connectionCheckTimer.Dispose();
            m_keepAliveTimer.Dispose();
        }

        /// <summary>
        /// Socket.Connected reflects the state as of the last send or receive, so a silently
        /// dropped peer can still read as connected here.
        /// </summary>
        public bool Connected
        {
            get { return (m_clientSocket != null && m_clientSocket.Connected); }
        }

        /// <summary>
        /// Connect to the specified address and port
        /// </summary>
        /// <param name="address">The Address of the service to connect to</param>
        /// <param name="port">The port to connect to</param>
        public void Connect(string address, int port)
        {
            // A caller-initiated connect: on failure OnCommError is raised and the exception is
            // rethrown.
            Connect(address, port, false);
        }
        /// <summary>
        /// isTimer is true only when CheckConnection calls this: failures are then only logged, not
        /// rethrown, and OnCommReconnect is raised on success.
        /// </summary>
        public void Connect(string address, int port, bool isTimer)
        {
            try
            {
                try
                {
                    //Halt the connection check timer
                    Logging.Trace(ClassName, "Connect", String.Format("Connecting to {0}:{1}", address, port), CtiTraceLevel.low);
                    // The check timer is paused so it cannot fire mid-connect; the outer finally
                    // rearms it whatever the outcome, including the early return below.
                    m_connectionCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    lock (_syncRoot)
                    {
                        //Close the socket if it is still open
                        if ((m_clientSocket != null) && (m_clientSocket.Connected))
                        {
                            Logging.Trace(ClassName, "Connect", String.Format("Last host and port =  {0}:{1}", m_host, m_port), CtiTraceLevel.medium);

                            // A live socket to the same host and port is kept and the method
                            // returns; a different target closes it, and since Close nulls the
                            // field a new socket is made below.
                            if ((address != m_host) || (port != m_port))
                            {
                                Close();
                            }
                            else
                            {
                                Logging.Trace(ClassName, "Connect", "Connection still valid, returning.", CtiTraceLevel.high);
                                return;
                            }
                        }
                        // Recorded before the connect attempt, so a failed attempt still updates
                        // the last host and port.
                        m_host = address;
                        m_port = port;

                        // A new socket is created only when none is held.
                        if (m_clientSocket == null)
                        {
                            Logging.Trace(ClassName, "Connect", "Creating new socket instance.", CtiTraceLevel.high);
                            m_clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        }

                        IPHostEntry ipHostInfo = Dns.GetHostEntry(address);
                        // The socket is IPv4-only, so the first IPv4 address DNS returns is tried.
                        IPAddress ipAddress = Array.Find(ipHostInfo.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork)
                            ?? ipHostInfo.AddressList[0];
                        IPEndPoint remoteEndPoint = new IPEndPoint(ipAddress, port);
                        // Blocking connect, performed while holding the shared lock.
                        m_clientSocket.Connect(remoteEndPoint);
                    }
                    if (m_clientSocket.Connected)
                    {
                        Logging.Trace(ClassName, "Connect", "Connected", CtiTraceLevel.medium);

                        // The keep-alive interval is reloaded from configuration on every connect
                        // and used as both due time and period, so the first request fires one
                        // interval after connecting.
                        BWConfig config = new BWConfig();
                        config.Load();
                        m_keepAliveTimer.Change(config.Keepalive, config.Keepalive);

                        // Receiving starts before OnConnected is raised, so data arriving during
                        // the handlers is not missed.
                        WaitForData();
                        if (connected != null)
                        {
                            connected(true);
                        }
                        if (reconnect != null)
                        {
                            if (isTimer)
                            {
                                reconnect();
                            }
                        }
                    }
                }
                catch (SocketException esocket)
                {
                    // A socket failure closes the socket; on the timer path nothing else happens
                    // and the next check retries.
                    Logging.LogError(String.Format("Connection to {0}:{1} failed", address, port), esocket);
                    Close();
                    if (!isTimer)
                    {
                        String error = "Connection failed, is the server running?\n" + esocket.Message;
                        if (errorMessage != null)
                        {
                            errorMessage(error);
                        }
                        // Only caller-initiated connects get the error event and the rethrow.
                        throw esocket;
                    }
                }
                catch (Exception e)
                {
                    // Unlike the socket case, other exceptions leave the socket as it is.
                    Logging.LogError(String.Format("Connection to {0}:{1} failed", address, port), e);
                    if (!isTimer)
                    {
                        if (errorMessage != null)
                        {
                            errorMessage("Connect error: " + e.Message);
                        }
                        throw e;
                    }
                }
            }
            finally
            {
                //Start the connection check timer
                m_connectionCheckTimer.Change(m_connectionTimerDelay, m_connectionTimerDelay);
            }
            
        }

        /// <summary>
        /// Close connection
        /// </summary>
        public void Close()
        {
            // A socket that already reports not connected is not closed here, only released by the
            // null assignment in finally.
            try
            {
                // Close the socket if it is still open
                if ((m_clientSocket != null) && (m_clientSocket.Connected))
                {
                    Logging.Trace(ClassName, "Close", String.Format("Closing connection to {0}", m_clientSocket.RemoteEndPoint.AddressFamily.ToString()), CtiTraceLevel.medium);
                    m_clientSocket.Close();
                }
                // Both timers stop, so anything that wants a reconnect after Close must rearm the
                // check timer, as SendData's error path does.
                m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                m_connectionCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);

            }
            catch (Exception e)
            {
                Logging.LogError("Socket Close Error.", e);
            }
            finally
            {
                // A null socket is what CheckConnection treats as a dropped connection to rebuild.
                m_clientSocket = null;
            }
        }

        public void SendData(BroadsoftDocument Request)
        {
            //Serializing Request Document
            Logging.Trace(ClassName, "SendData", "Serializing request " + Request.command.commandType + " for " + Request.command.commandData.user.id, CtiTraceLevel.low);
            string xml;
            // The whole serialize-and-read block is locked on the element serializer, so
            // concurrent callers serialize one at a time.
            lock (idElemSerializer)
            {
                XmlSerializer baseSerializer = null;
				// Only acknowledgement and callAction commands write the user id as an attribute;
				// every other command type uses the element serializer.
				if ((Request.command.commandType == "acknowledgement") || (Request.command.commandType == "callAction"))
                {
				    Logging.Trace(ClassName, "SendData", "convert Id to attribute for acknowlegement message type. - ", CtiTraceLevel.high);
                    baseSerializer = idAtribSerializer;
                }
                else
                {
                    baseSerializer = idElemSerializer;
                }
                
                MemoryStream ms = new MemoryStream();
                // The writer encodes the document as ISO-8859-1, and the XML declaration names
                // that encoding.
                XmlTextWriter Writer = new XmlTextWriter(ms, System.Text.Encoding.GetEncoding("iso-8859-1"));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Registering an empty prefix and namespace stops the serializer from adding the
                // default xsi and xsd namespace declarations to the root.
                ns.Add("", "");
                baseSerializer.Serialize(Writer, Request, ns);

                StreamReader sr = new StreamReader(ms, true);
                // Serializing leaves the stream at its end, so it is rewound before reading the
                // text back.
                sr.BaseStream.Position = 0;
                xml = sr.ReadToEnd();
                sr.Close();
            }
            // A trailing newline follows each document on the wire.
            xml += "\n";

            SendData(xml);
        }



        /// <summary>
        /// When no socket is connected this raises the error event and returns without throwing,
        /// whereas a failed send below rethrows.
        /// </summary>
        public void SendData(string data)
        {
            Logging.Trace(ClassName, "SendData", "Sending: " + data, CtiTraceLevel.medium);
            if (m_clientSocket == null || !m_clientSocket.Connected)
            {
                Logging.LogError("Socket not connected");
                if (errorMessage != null)
                {
                    errorMessage("Client socket not connected or null");
                }
                return;
            }

            try
            {
                lock (_syncRoot)
                {
                    // Encoding.ASCII turns any character above 127 into '?' before sending.
                    Byte[] bytesSent = Encoding.ASCII.GetBytes(data);
                    Logging.Trace(ClassName, "SendData", "TX: " + data, CtiTraceLevel.high);
                    // Sent under the shared lock so concurrent sends and connects do not
                    // interleave on the socket.
                    m_clientSocket.Send(bytesSent);
                }
            }
            catch(SocketException socketEx)
            {
                Logging.LogError("Socket Exception", socketEx);

                Close();
                // Close stopped the check timer; it is rearmed with a 10 ms due time so a
                // reconnect is tried almost at once, then every 15 seconds.
                m_connectionCheckTimer.Change(10L, m_connectionTimerDelay);
                
                if (errorMessage != null)
                {
                    errorMessage("SendData socket error: " + socketEx.Message);
                }

                throw;
            }
            catch (Exception e)
            {
                Logging.LogError("SendData Exception", e);
                if (errorMessage != null)
                {
                    errorMessage("SendData error: " + e.Message);
                }
                throw;
            }
        }

        #endregion Public Methods

        #region Timers

        /// <summary>
        /// When the socket is null nothing is sent and the timer is left running; when it reports
        /// not connected the keep-alive timer is stopped. Errors, including those SendData
        /// rethrows, are only logged. The serverStatusRequest type uses the element serializer.
        /// </summary>
        public void SendKeepAlive(String userUid)
        {
            try
            {
                // Check if connected and if not disable the keep alive timer
                if (m_clientSocket != null)
                {
                    if (!m_clientSocket.Connected)
                    {
                        m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        return;
                    }
                    else
                    {
                        Logging.Trace(ClassName, "SendKeepAlive", "Sending KeepAlive", CtiTraceLevel.high);
                        BroadsoftDocument r = new BroadsoftDocument();
                        r.command.commandType = "serverStatusRequest";
                        r.command.commandData.user.userType = "CallClient";
                        r.command.commandData.user.userUid = userUid;
                        SendData(r);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.LogError("SendKeepAlive error ", e);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread each keep-alive tick; with no subscriber a tick does
        /// nothing.
        /// </summary>
        private void RequestKeepAlive(object state)
        {
            if (keepAliveRequest != null)
            {
                keepAliveRequest();
            }
        }

        #endregion Timers

        #region CheckConnection
        /// <summary>
        /// CheckConnection is called by the timer that if the connection has dropped, to try and reconnect
        /// </summary>
        /// <param name="state">passed by the timer - not used</param>
        private void CheckConnection(object state)
        {
            Logging.Trace(ClassName, "CheckConnection", "Checking Connection", CtiTraceLevel.high);

            // The timer is paused first so a slow reconnect cannot overlap the next tick;
            // Connect's own finally rearms it, and this method's finally sets it again last.
            m_connectionCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);

            try
            {
                if (m_clientSocket == null)
                {
                    Logging.Trace(ClassName, "CheckConnection", "Dropped Connection Connection object null", CtiTraceLevel.Error);

                    BWConfig config = new BWConfig();
                    config.Load();
                    // The host and port come from configuration, not from the last Connect call;
                    // isTimer true keeps failures from being rethrown.
                    Connect(config.Host, config.Port, true);

                }
                else if (!m_clientSocket.Connected)
                {
                    Logging.Trace(ClassName, "CheckConnection", "Dropped Connection", CtiTraceLevel.Error);
                    // Close releases the stale socket so Connect builds a new one rather than
                    // reusing it.
                    Close();

                    BWConfig config = new BWConfig();
                    config.Load();
                    Connect(config.Host, config.Port, true);
                }

            }
            catch (Exception e)
            {
                // Clearing the field makes the next tick treat the connection as dropped and try
                // again.
                m_clientSocket = null;
                Logging.LogError("CheckConnection Exception.", e);
            }

            finally
            {
                m_connectionCheckTimer.Change(m_connectionTimerDelay, m_connectionTimerDelay);
            }
        }
        #endregion CheckConnection

        /// <summary>
        /// A new SocketPacket is made for each call, so accumulated text always starts empty. If no
        /// socket is held, the resulting exception is only logged and no receive is pending.
        /// </summary>
        private void WaitForData()
        {
            SocketPacket theSocPkg;
            try
            {
                Logging.Trace(ClassName, "WaitForData", "Start", CtiTraceLevel.medium);
                if (m_pfnCallBack == null)
                {
                    m_pfnCallBack = new AsyncCallback(OnDataReceived);
                }
                theSocPkg = new SocketPacket();
                theSocPkg.thisSocket = m_clientSocket;
                // Start listening to the data asynchronously
                m_result = m_clientSocket.BeginReceive(theSocPkg.dataBuffer, 0, 
                    theSocPkg.dataBuffer.Length, 
                    SocketFlags.None, m_pfnCallBack, theSocPkg);
            }
            catch (SocketException socketEx)
            {
                Logging.LogError("Socket Exception", socketEx);
                if (errorMessage != null)
                {
                    errorMessage("WaitForData socket error: " + socketEx.Message);
                }
            }
            catch (Exception e)
            {
                Logging.LogError("WaitForData Exception", e);
            }
               
        }

        /// <summary>
        /// Process data after its been recieved
        /// </summary>
        /// <param name="asyn"></param>
        private void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                Logging.Trace(ClassName, "OnDataReceived", "Start", CtiTraceLevel.medium);

                SocketPacket theSockId = (SocketPacket)asyn.AsyncState;
                int iRx = theSockId.thisSocket.EndReceive(asyn);

                // Length <= 0 is probably the socket being closed
                if (iRx < 1)
                {
                    // We expect this on restarting the broadworks server, the O/S will close the socket for us
                    // weather we like it or not. The socket still reports connected, so it is closed here
                    // and Check Connection sees no socket and reconnects.
                    Close();
                    // Called directly on the receive thread: with the socket now null it reloads
                    // configuration and reconnects at once instead of waiting for the next tick.
                    CheckConnection(null);
                    return;
                }

                // UTF-8 never yields more characters than bytes, so a char array sized to the byte
                // count is enough: a full read of 8192 bytes gives at most 8192 characters.
                char[] chars = new char[iRx];
                System.Text.Decoder d = System.Text.Encoding.UTF8.GetDecoder();
                int charLen = d.GetChars(theSockId.dataBuffer, 0, iRx, chars, 0);

                string bufferString = new string(chars, 0, charLen);
                theSockId.sb.Append(bufferString);
                Logging.Trace(ClassName, "OnDataReceived", string.Format("RX: {0} Chars: {1}", iRx, bufferString), CtiTraceLevel.medium);


                // Data that does not yet end with the closing document tag, short read or full, means
                // the message is split across reads, so the same packet and its StringBuilder are
                // reused for the next read.
                if (theSockId.sb.ToString().TrimEnd().EndsWith("</BroadsoftDocument>") == false)
                {
                    Logging.Trace(ClassName, "OnDataReceived", "More to receive so go get it", CtiTraceLevel.medium);
                    theSockId.thisSocket.BeginReceive(theSockId.dataBuffer, 0, theSockId.dataBuffer.Length, SocketFlags.None, new AsyncCallback(OnDataReceived), theSockId);
                 }
                else
                {

                    try
                    {
                        // The gathered text may hold several documents; MessageParser splits them
                        // and each is wrapped in a BWMessage.
                        MessageParser mp = new MessageParser(theSockId.sb.ToString());

                        Logging.Trace(ClassName, "OnDataReceived", "All the data has been received so process it", CtiTraceLevel.medium);
                        foreach (string msg in mp.Messages)
                        {
                            BWMessage bwMessage = new BWMessage(msg);
                            Logging.Trace(ClassName, "OnDataReceived", "Event for message " + bwMessage.MessageType, CtiTraceLevel.high);

                            if (newMessage != null)
                            {
                                // Handlers run on the receive callback thread; if one throws, the
                                // catch below logs it and the remaining messages of this batch are
                                // skipped.
                                newMessage(bwMessage);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logging.LogError("OnDataReceived: Exception Processing Message.", e);
                    }
                    finally
                    {
                        // Receiving restarts with a fresh packet even when parsing failed, so the
                        // processed text is discarded.
                        WaitForData();
                    }
                        
                 }
            }

            // Excepton Saying socket is closed,
            catch (ObjectDisposedException objDisEx)
            {
                // Receiving on a socket that Close has already disposed ends here. The
                // disconnected event is raised without a reconnect being started. After Dispose the
                // timer is gone too, and there is nothing left to stop.
                try
                {
                    // Timer.Change on a disposed timer throws ObjectDisposedException, which is
                    // caught and ignored here.
                    m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                catch (ObjectDisposedException) { }

                Logging.LogError("OnDataReceived: Socket has been closed", objDisEx);
                if (disconnected != null)
                {
                    disconnected(false);
                }
            }
            // Socket specific Exception, 10054 is the O/S closing the socket for us -probably because of a broadworks restart
            catch (SocketException socketEx)
            {
                Logging.LogError("OnDataReceived socket error [" + socketEx.ErrorCode + "] ", socketEx);
                // ConnectionReset is error 10054. Only that error closes and nulls the socket, so
                // the next check reconnects; other socket errors leave the socket held and just
                // raise the error event.
                if (socketEx.ErrorCode == (int)SocketError.ConnectionReset)
                {
                    m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    try
                    {
                        m_clientSocket.Close();
                    }
                    finally
                    {
                        m_clientSocket = null;
                    }
                    
                    if (disconnected != null)
                    {
                        disconnected(false);
                    }
                }
                if (errorMessage != null)
                {
                    errorMessage("OnDataReceived socket error: " + socketEx.Message);
                }
 
            }
            
            catch (Exception e)
            {
                // Any other exception is only logged; no new receive is started from here.
                Logging.LogError("OnDataReceived", e);
            }
        }
    }
}
