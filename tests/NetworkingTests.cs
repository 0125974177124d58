/*
 * Runs the networking classes over loopback. It covers a threaded TCP server and client, the async
 * TCP server, its TLS variant with WebSocket framing, the RFC 6455 frame builder, and a multicast
 * socket. LengthPrefixIntercept gives each connection a sequencer for packets of a two-byte
 * big-endian length and that many bytes, the format Packet builds and Body strips. Handlers
 * therefore see whole packets however TCP splits or joins the bytes. Tests take free ports from
 * TestSupport and poll with TestSupport.WaitFor for events from handler threads, guarding the
 * event lists with locks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using CoreFrameworkLibrary.Networking;
using Xunit;

namespace Tests
{
    /// <summary>Packets of a two-byte big-endian length followed by that many bytes.</summary>
    public class LengthPrefixIntercept : ConnectionIntercept
    {
        protected override NetworkPacketSequencer GetPacketSequencer()
        {
            NetworkPacketSequencer S = new NetworkPacketSequencer();
            // Two length bytes at offset 0, swapped to big-endian, with a 2-byte header that the
            // length does not count; the buffer keeps the sequencer's default size.
            S.SetLengthField(2, 0, true, 2);
            return S;
        }
    }

    public class NetworkingTests
    {
        public NetworkingTests() { TestSupport.Init(); }

        private static byte[] Packet(string Text)
        {
            byte[] Body = Encoding.ASCII.GetBytes(Text);
            // For "hello" this gives {0, 5, 'h', 'e', 'l', 'l', 'o'}.
            return new byte[] { (byte)(Body.Length >> 8), (byte)Body.Length }.Concat(Body).ToArray();
        }

        private static string Body(byte[] Data, uint Length)
        {
            // Length counts the two header bytes, so the text is Length - 2 bytes from offset 2.
            return Encoding.ASCII.GetString(Data, 2, (int)Length - 2);
        }

        [Fact]
        public void TcpServerAndClientExchangeLengthPrefixedPackets()
        {
            int Port = TestSupport.FreePort();
            // The server builds a LengthPrefixIntercept for each connection from InterceptType,
            // set before it goes active.
            ServerTCPEndPoint Server = NetworkEndPoints.NewTcpListener(Port);
            List<string> ServerEvents = new List<string>();
            Server.InterceptType = typeof(LengthPrefixIntercept);
            Server.OnConnect = c => { lock (ServerEvents) ServerEvents.Add("connect"); };
            Server.OnDisconnect = c => { lock (ServerEvents) ServerEvents.Add("disconnect"); };
            // The server answers each packet with its text upper-cased, after a short pause.
            Server.OnReadFromClient = (Data, Length, Context) =>
            {
                lock (ServerEvents) ServerEvents.Add(Body(Data, Length));
                System.Threading.Thread.Sleep(20);
                byte[] Answer = Packet(Body(Data, Length).ToUpper());
                // Context.Write sends on the connection the packet came from.
                Context.Write(Answer, Answer.Length);
            };
            Server.Active = true;

            List<string> Answers = new List<string>();
            // The reader thread delivers incoming packets to OnRead, cut by the client's own
            // intercept.
            TcpClientEndPoint Client = new TcpClientEndPoint { Address = "127.0.0.1", Port = Port, UseDedicatedThreadForReading = true };
            Client.Intercept = new LengthPrefixIntercept();
            Client.OnRead = (Data, Length, Context) => { lock (Answers) Answers.Add(Body(Data, Length)); };
            Client.Active = true;
            Assert.True(Client.Active);

            // Two packets in one write, then one split over two writes.
            byte[] Two = Packet("hello").Concat(Packet("world")).ToArray();
            // Write reports the number of bytes sent.
            Assert.Equal(Two.Length, Client.Write(Two, Two.Length));
            byte[] Split = Packet("split packet");
            // Five bytes are the length header plus "spl". The pause lets them arrive as a read of
            // their own, so the sequencer has to join the two parts.
            Client.Write(Split, 5);
            System.Threading.Thread.Sleep(100);
            Client.Write(Split.Skip(5).ToArray(), Split.Length - 5);

            Assert.True(TestSupport.WaitFor(() => Answers.Count == 3));
            Assert.Equal(new[] { "HELLO", "WORLD", "SPLIT PACKET" }, Answers);
            // Only this client is connected at this point.
            Assert.Single(Server.ConnectedClients);

            // A client that closes is noticed by the server, which drops it from its list.
            Client.Active = false;
            Assert.False(Client.Active);
            Assert.True(TestSupport.WaitFor(() => { lock (ServerEvents) return ServerEvents.Contains("disconnect"); }));
            Assert.True(TestSupport.WaitFor(() => Server.ConnectedClients.Count == 0));

            // Without a reader thread, Read waits for the answer.
            TcpClientEndPoint Reader = new TcpClientEndPoint { Address = "127.0.0.1", Port = Port };
            // This client has no intercept, so Read returns raw bytes, header included.
            Reader.Active = true;
            byte[] Question = Packet("read");
            Reader.Write(Question, Question.Length);
            byte[] Reply = new byte[6];
            // The answer is the 2-byte header plus "READ", 6 bytes.
            Assert.Equal(6, Reader.Read(ref Reply, 6));
            Assert.Equal("READ", Body(Reply, 6));

            // Stopping the server disconnects the clients it still has.
            Server.Active = false;
            Assert.True(TestSupport.WaitFor(() => { lock (ServerEvents) return ServerEvents.Count(e => e == "disconnect") == 2; }));
            // The second connection's events all follow the first's disconnect, and the order of
            // the whole list is fixed.
            Assert.Equal(new[] { "connect", "hello", "world", "split packet", "disconnect", "connect", "read", "disconnect" }, ServerEvents);
            Assert.Empty(Server.ConnectedClients);
            Reader.Active = false;
        }

        [Fact]
        public void AsyncServerReadsPerConnectionAndCountsConnections()
        {
            int Port = TestSupport.FreePort();
            // Each accepted connection gets its own sequencer built from InterceptType.
            TcpServerAsync Server = new TcpServerAsync(Port) { InterceptType = typeof(LengthPrefixIntercept) };
            List<string> Events = new List<string>();
            List<AsyncConnectionContext> Closed = new List<AsyncConnectionContext>();
            Server.OnConnect = c => { lock (Events) Events.Add("connect"); };
            Server.OnDisconnect = c => { lock (Events) { Events.Add("disconnect"); Closed.Add(c); } };
            Server.OnReadData = (c, Data, Length) => { lock (Events) Events.Add(Body(Data, (uint)Length)); };
            Server.Active = true;

            using (TcpClient First = new TcpClient("127.0.0.1", Port))
            using (TcpClient Second = new TcpClient("127.0.0.1", Port))
            {
                Assert.True(TestSupport.WaitFor(() => Server.TotalConnections == 2));
                // Index 1 is the second connection; it has a sequencer of its own even though it
                // sends nothing.
                Assert.NotNull(Server[1].Sequencer);
                byte[] Data = Packet("one").Concat(Packet("two")).ToArray();
                // Both packets go out in one write from the first client only.
                First.GetStream().Write(Data, 0, Data.Length);
                Assert.True(TestSupport.WaitFor(() => { lock (Events) return Events.Contains("two"); }));
            }
            Assert.True(TestSupport.WaitFor(() => { lock (Events) return Events.Count(e => e == "disconnect") == 2; }));
            // Only the first four events are checked in order; the two disconnects follow.
            Assert.Equal(new[] { "connect", "connect", "one", "two" }, Events.Take(4));
            Assert.True(TestSupport.WaitFor(() => Server.TotalConnections == 0));
            // The server closes its side of each connection that the peer closed.
            Assert.True(TestSupport.WaitFor(() => Closed.All(c => { try { return c.ConnectedSocket.Available < 0; } catch (ObjectDisposedException) { return true; } })));
            // A start on a port that is already in use fails, and the server stays inactive.
            TcpServerAsync Busy = new TcpServerAsync(Port);
            // The port is still held by Server, so the start fails and Busy stays inactive instead
            // of throwing.
            Busy.Active = true;
            Assert.False(Busy.Active);
            Server.Active = false;
            Assert.False(Server.Active);
        }

        [Fact]
        public void TlsServerSendsWebSocketFramedData()
        {
            int Port = TestSupport.FreePort();
            string Folder = TestSupport.NewFolder();
            // A self-signed certificate made for this test.
            Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -keyout key.pem -out cert.pem") { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            Process.Start(new ProcessStartInfo("openssl", "pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1") { WorkingDirectory = Folder, UseShellExecute = false }).WaitForExit();
            // The password matches the -passout given when the PFX was exported.
            X509Certificate2 Certificate = new X509Certificate2(Path.Combine(Folder, "cert.pfx"), "test");

            TcpServerAsyncSSL Server = new TcpServerAsyncSSL(Certificate) { PortNo = Port, InterceptType = typeof(LengthPrefixIntercept) };
            List<string> Reads = new List<string>();
            AsyncConnectionContextSSL Context = null;
            // Answers once both packets have been read.
            Server.OnReadData = (c, Data, Length) =>
            {
                lock (Reads) Reads.Add(Body(Data, (uint)Length));
                // The reply goes out once, after the second packet has been read.
                if (Reads.Count < 2) return;
                Context = (AsyncConnectionContextSSL)c;
                // Before WsWrapper is set, Send writes raw bytes; after it is set, the same call
                // wraps the data in a WebSocket frame.
                Context.Send(Encoding.ASCII.GetBytes("plain"));
                Context.WsWrapper = new WebSocketWrapper.RFC_6455();
                Context.Send(Encoding.ASCII.GetBytes("framed"));
            };
            Server.Active = true;

            using (TcpClient Client = new TcpClient("127.0.0.1", Port))
            using (SslStream Tls = new SslStream(Client.GetStream(), false, (s, c, ch, e) => true))
            {
                // A client that offers TLS 1.2 alone.
                Tls.AuthenticateAsClient("localhost", null, SslProtocols.Tls12, false);
                Tls.Write(Packet("ping").Concat(Packet("pong")).ToArray());
                // "plain" raw, then 0x82 (final frame, binary opcode), length 6 and "framed".
                byte[] Expected = Encoding.ASCII.GetBytes("plain").Concat(new byte[] { 0x82, 6 }).Concat(Encoding.ASCII.GetBytes("framed")).ToArray();
                byte[] Received = new byte[Expected.Length];
                int Total = 0;
                // The timeout makes a missing reply fail the read instead of hanging the loop.
                Client.ReceiveTimeout = 10000;
                while (Total < Received.Length) Total += Tls.Read(Received, Total, Received.Length - Total);
                Assert.Equal(Expected, Received);
                Assert.Equal(new[] { "ping", "pong" }, Reads);
                Assert.Equal(1, Server.TotalConnections);
            }
            // Disposing the client closes the connection, and the server's count drops back to
            // zero.
            Assert.True(TestSupport.WaitFor(() => Server.TotalConnections == 0));
            // The closed connection's socket is released.
            Assert.True(TestSupport.WaitFor(() => Context.ConnectedSocket == null));

            // A client that drops out during the handshake is dropped.
            using (TcpClient Plain = new TcpClient("127.0.0.1", Port))
                Assert.True(TestSupport.WaitFor(() => Server.TotalConnections == 1));
            // The plain client never starts TLS; it is counted on accept and dropped once it
            // closes.
            Assert.True(TestSupport.WaitFor(() => Server.TotalConnections == 0));
            Server.Active = false;
        }

        [Fact]
        public void WebSocketFramesCarryTheirLengthInSevenSixteenOrSixtyFourBits()
        {
            // 125 is the largest length that fits the 7-bit field; 0x81 is a final text frame.
            byte[] Short = WebSocketWrapper.RFC_6455.GetWrappedData(new byte[125], WebSocketWrapper.OPCODE_DType.TEXT_FRAME);
            Assert.Equal(new byte[] { 0x81, 125 }, Short.Take(2));
            byte[] Medium = WebSocketWrapper.RFC_6455.GetWrappedData(new byte[300], WebSocketWrapper.OPCODE_DType.BINARY_FRAME);
            // 300 needs the 126 marker and a 16-bit big-endian length, 1 * 256 + 44. The frame is
            // 4 header bytes plus 300 payload bytes, with no mask.
            Assert.Equal(new byte[] { 0x82, 126, 1, 44 }, Medium.Take(4));
            Assert.Equal(304, Medium.Length);
            byte[] Long = WebSocketWrapper.RFC_6455.GetWrappedData(new byte[70000], WebSocketWrapper.OPCODE_DType.BINARY_FRAME);
            // 70000 exceeds 65535, so 127 is followed by a 64-bit length: 70000 is 0x11170, giving
            // 0,0,0,0,0,1,0x11,0x70.
            Assert.Equal(new byte[] { 0x82, 127, 0, 0, 0, 0, 0, 1, 0x11, 0x70 }, Long.Take(10));
        }

        [Fact]
        public void MulticastJoinsSendsReceivesAndLeaves()
        {
            // The group's route must lead to the loopback device, so that nothing leaves this host
            // (README: ip route replace 239.255.42.0/24 dev lo).
            IPAddress Group = IPAddress.Parse("239.255.42.99");
            Process Route = Process.Start(new ProcessStartInfo("ip", "route get " + Group) { UseShellExecute = false, RedirectStandardOutput = true });
            // Fails the test early when the route for the group does not go to the loopback
            // device.
            Assert.Contains("dev lo", Route.StandardOutput.ReadToEnd());

            int Port = TestSupport.FreePort();
            // The sender binds its own free port but sends to Port, where the receiver listens.
            MCastSocket Sender = new MCastSocket(TestSupport.FreePort());
            MCastSocket Receiver = new MCastSocket(Port);
            Sender.PortNo = Port;
            Sender.JoinMulticast(Group);
            // Loopback lets a socket on the same host receive the sender's datagrams.
            Sender.MulticastLoopback = true;
            Receiver.JoinMulticast(Group);

            byte[] Buffer = Encoding.ASCII.GetBytes("multicast!");
            // Only the given length is sent.
            Assert.Equal(5, Sender.Send(Buffer, 5));
            byte[] Received = new byte[100];
            // Receive returns the byte count of the datagram, here the 5 bytes sent.
            Assert.Equal(5, Receiver.Receive(Received));
            Assert.Equal("multi", Encoding.ASCII.GetString(Received, 0, 5));

            // Every socket on the port gets the group's data while any of them is a member.
            Sender.UnJoinMulticast(Group);
            Receiver.UnJoinMulticast(Group);
            // Once it has left the group, the sender's Send throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Sender.Send(Buffer, 5));
            using (UdpClient Other = new UdpClient())
                Other.Send(Buffer, Buffer.Length, new IPEndPoint(Group, Port));
            Task<int> Late = Task.Run(() => Receiver.Receive(Received));
            // The receive is still waiting after 500 ms, so the datagram was not delivered.
            Assert.False(Late.Wait(500));
            Receiver.MakeInActive();
            Sender.MakeInActive();
        }
    }
}
