/*
 * Runs Transport against a TcpListener that plays the server on a free loopback port. It covers
 * connecting and closing, the XML written for requests, documents sent whole, batched or split,
 * Dispose, keep-alive, reconnecting after the server drops the link, and errors. Event handlers
 * queue messages and errors in a blocking collection. Next waits for them one at a time, so
 * assertions must follow the order the events are raised. Keep-alive and reconnect depend on
 * settings saved to the stored file.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIRORIO.DS.NetworkSolutions.CTI.BWHosted;
using Xunit;

namespace PRIRORIO.DS.NetworkSolutions.CTI.Tests
{
    /// <summary>
    /// Each test runs a TcpListener on 127.0.0.1 as the CTI server.
    /// </summary>
    public class TransportTests : IDisposable
    {
        /// <summary>
        /// Head and Tail wrap a command. The test supplies its type, the closing quote and the
        /// commandData body.
        /// </summary>
        const string Head = "<?xml version='1.0' encoding='UTF-8'?><BroadsoftDocument><command commandType='";
        const string Tail = "</commandData></command></BroadsoftDocument>";

        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back after Start.
        /// </summary>
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        Transport transport = new Transport();
        BlockingCollection<object> events = new BlockingCollection<object>();
        BWConfig config = new BWConfig();
        /// <summary>
        /// The accepted server side of the connection, null until Connect is called.
        /// </summary>
        Socket server;

        public TransportTests()
        {
            config.Load();
            listener.Start();
            transport.OnMessageReceived += delegate(object m) { events.Add(m); };
            transport.OnCommError += delegate(object m) { events.Add("error: " + m); };
        }

        public void Dispose()
        {
            transport.Close();
            transport.Dispose();
            listener.Stop();
            // server stays null in tests that never connect.
            if (server != null) server.Close();
        }

        int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        void Connect()
        {
            transport.Connect("127.0.0.1", Port);
            // AcceptSocket blocks until the transport's connection arrives.
            server = listener.AcceptSocket();
        }

        string Receive(int documents)
        {
            StringBuilder text = new StringBuilder();
            byte[] buffer = new byte[4096];
            server.ReceiveTimeout = 10000;
            // Splitting on the closing tag gives documents + 1 pieces once that many documents
            // have ended. For one document it reads until the split gives 2. The 10-second timeout
            // makes Receive throw if nothing comes.
            while (text.ToString().Split(new[] { "</BroadsoftDocument>" }, StringSplitOptions.None).Length <= documents)
                text.Append(Encoding.UTF8.GetString(buffer, 0, server.Receive(buffer)));
            return text.ToString();
        }

        /// <summary>
        /// Reads exactly length bytes, for raw text that has no closing tag to wait for.
        /// </summary>
        string ReadRaw(int length)
        {
            byte[] buffer = new byte[length];
            int read = 0;
            while (read < length)
                read += server.Receive(buffer, read, length - read, SocketFlags.None);
            return Encoding.ASCII.GetString(buffer);
        }

        object Next()
        {
            object e;
            // Waits up to 30 seconds and fails with "no event" if nothing has been queued.
            Assert.True(events.TryTake(out e, 30000), "no event");
            return e;
        }

        static BroadsoftDocument Request(string commandType, string id)
        {
            BroadsoftDocument r = new BroadsoftDocument();
            r.command.commandType = commandType;
            r.command.commandData.user.userType = "CallClient";
            r.command.commandData.user.id = id;
            return r;
        }

        [Fact]
        public void ConnectSendAndCloseRaiseTheirEventsAndWriteTheIdAsElementOrAttribute()
        {
            transport.OnConnected += delegate(object ti) { events.Add("connected"); };
            transport.OnDisconnected += delegate(object ti) { events.Add("disconnected"); };
            Connect();
            Assert.Equal("connected", Next());
            Assert.True(transport.Connected);

            transport.SendData(Request("registerAuthentication", "ann"));
            // A registerAuthentication request writes the id as an element. The unset userUid is
            // left out, and each document ends with a newline.
            Assert.Contains("<command commandType=\"registerAuthentication\"><commandData><user userType=\"CallClient\"><id>ann</id></user></commandData></command></BroadsoftDocument>\n", Receive(1));
            transport.SendData(Request("acknowledgement", "ann"));
            // An acknowledgement writes the id as an attribute of a self-closing user element.
            Assert.Contains("<BroadsoftDocument><command commandType=\"acknowledgement\"><commandData><user userType=\"CallClient\" id=\"ann\" /></commandData></command></BroadsoftDocument>\n", Receive(1));
            transport.SendData("raw text");
            // A string is sent as it stands, 8 bytes with no XML wrapper and no newline.
            Assert.Equal("raw text", ReadRaw(8));

            transport.Close();
            Assert.False(transport.Connected);
            // Close reports the disconnection through OnDisconnected.
            Assert.Equal("disconnected", Next());
        }

        [Fact]
        public void DocumentsInOneWriteAreRaisedInOrderWithTheirFields()
        {
            Connect();
            // Two newline-ended documents in a single write must be raised as two messages, in
            // order.
            server.Send(Encoding.UTF8.GetBytes(
                Head + "responseAuthentication'><commandData><user><id>ann</id><nonce>n-1</nonce></user>" + Tail + "\n"
                + Head + "callUpdate'><commandData><user userUid='u-7'><id>ann</id><call callId='c-1'><remoteName>José</remoteName>"
                + "<state>1</state><appearance>2</appearance></call></user>" + Tail + "\n"));

            BWMessage first = (BWMessage)Next();
            Assert.Equal(MessageTypeEnum.responseAuthentication, first.MessageType);
            Assert.Equal("n-1", first.nonce);
            BWMessage second = (BWMessage)Next();
            Assert.Equal(MessageTypeEnum.callUpdate, second.MessageType);
            Assert.Equal("u-7", second.userUid);
            Assert.Equal("c-1", second.CallID);
            // "José" checks that multi-byte UTF-8 text is decoded.
            Assert.Equal("José", second.RemoteName);
            // State and appearance arrive as integers, and state is given as the matching
            // CallStateEnum value.
            Assert.Equal((CallStateEnum)1, second.State);
            Assert.Equal(2, second.Appearance);
        }

        [Fact]
        public void ADocumentLongerThanOneReadArrivesWhole()
        {
            Connect();
            // Ten thousand characters with no trailing newline, so the document must be gathered
            // across reads and recognised by its closing tag alone.
            string name = new string('x', 10000);
            server.Send(Encoding.UTF8.GetBytes(Head + "callUpdate'><commandData><user><call><remoteName>" + name + "</remoteName></call></user>" + Tail));
            BWMessage m = (BWMessage)Next();
            Assert.Equal(name, m.RemoteName);
        }

        [Fact]
        public void ADocumentSplitOverTwoShortWritesArrivesWhole()
        {
            Connect();
            server.Send(Encoding.UTF8.GetBytes(Head + "callUpdate'><commandData><user><call><remoteName>Ann"));
            // The pause makes the two halves arrive as separate reads.
            Thread.Sleep(300);
            server.Send(Encoding.UTF8.GetBytes(" Lee</remoteName></call></user>" + Tail + "\n"));
            BWMessage m = (BWMessage)Next();
            Assert.Equal(MessageTypeEnum.callUpdate, m.MessageType);
            Assert.Equal("Ann Lee", m.RemoteName);
        }

        [Fact]
        public void DisposeClosesTheConnectionAndRaisesOnDisconnected()
        {
            transport.OnDisconnected += delegate(object ti) { events.Add("disconnected"); };
            Connect();
            transport.Dispose();
            server.ReceiveTimeout = 10000;
            // Receive returning 0 means the transport has closed its end.
            Assert.Equal(0, server.Receive(new byte[16]));
            Assert.Equal("disconnected", Next());
        }

        [Fact]
        public void KeepAliveRequestsAreRaisedAndSendAServerStatusRequest()
        {
            // A short interval is saved before Connect so a keep-alive request comes quickly. The
            // longer value is saved right after, so later tests do not start with the short one.
            config.Keepalive = 100;
            config.Save();
            transport.OnKeepAliveRequest += delegate() { events.Add("keepalive"); };
            Connect();
            config.Keepalive = 30000;
            config.Save();
            Assert.Equal("keepalive", Next());
            transport.SendKeepAlive("u-7");
            // SendKeepAlive writes a serverStatusRequest whose user element carries the given
            // userUid as an attribute.
            Assert.Contains("<command commandType=\"serverStatusRequest\"><commandData><user userType=\"CallClient\" userUid=\"u-7\" />", Receive(1));
        }

        [Fact]
        public void WhenTheServerClosesTheConnectionItReconnectsToTheConfiguredServer()
        {
            // Reconnecting uses the saved Host and Port, so they are set to this listener first.
            config.Host = "127.0.0.1";
            config.Port = Port;
            config.Save();
            transport.OnCommReconnect += delegate() { events.Add("reconnected"); };
            Connect();
            // Dropping the server side makes the transport connect again, and that new connection
            // is then accepted.
            server.Close();
            Assert.Equal("reconnected", Next());
            server = listener.AcceptSocket();
            Assert.True(transport.Connected);
        }

        [Fact]
        public void ConnectToAClosedPortAndSendWhileDisconnectedReportErrors()
        {
            int port = Port;
            // With the listener stopped, the port refuses connections. Connect both throws and
            // raises OnCommError with a text starting "Connection failed".
            listener.Stop();
            Assert.ThrowsAny<SocketException>(() => transport.Connect("127.0.0.1", port));
            Assert.StartsWith("error: Connection failed", (string)Next());

            // Sending while disconnected raises OnCommError instead of throwing.
            transport.SendData("lost\n");
            Assert.Equal("error: Client socket not connected or null", Next());
        }
    }
}
