/*
 * Runs a TCP server that accepts connections on PortNo and reads from each of them asynchronously.
 * Setting Active to true binds, listens and starts an accept loop that reuses one
 * SocketAsyncEventArgs. Each accepted socket gets a context with an 8192-byte buffer, an optional
 * intercept and sequencer, an entry in f_ConnectedContexts, an OnConnect call and its own receive
 * loop. Each completed receive either ends the connection, raising OnDisconnect, or passes the
 * bytes to OnReadData, raw or split by the sequencer, and then receives again. TcpServerAsyncSSL
 * reads through a TLS 1.2 SslStream instead. Setting Active to false closes every connection and
 * the listener.
 */
using System.Net.Sockets;
using System;
using System.IO;
using System.Net;
using CoreFrameworkLibrary;
using CoreFrameworkLibrary.Interfaces;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace CoreFrameworkLibrary.Networking
{
    /// <summary>
    /// Carries the per-connection state that the server's callbacks share: the accepted socket, its
    /// receive event args, the receive buffer, and the optional intercept and sequencer.
    /// </summary>
    public class AsyncConnectionContext : CoreClass
    {
        private Socket f_socket;
        private SocketAsyncEventArgs f_RecvEventArgs;
        private byte[] f_buffer;
        private ConnectionIntercept f_intercept;
        private NetworkPacketSequencer f_sequencer;

        public Socket ConnectedSocket
        {
            get => f_socket;
            set => f_socket = value;
        }

        public SocketAsyncEventArgs ReceiveEventArgs
        {
            get => f_RecvEventArgs;
            set => f_RecvEventArgs = value;
        }

        public byte[] Buffer
        {
            get => f_buffer;
            set => f_buffer = value;
        }

        public ConnectionIntercept Intercept
        {
            get => f_intercept;
            set => f_intercept = value;
        }

        public NetworkPacketSequencer Sequencer
        {
            get => f_sequencer;
            private set => f_sequencer = value;
        }

        /// <summary>
        /// Takes the intercept's sequencer only once. It stays null when no intercept is set or
        /// UsePacketSequencer is false, and a null sequencer sends received bytes to OnReadData
        /// unsplit.
        /// </summary>
        public void FetchSequencer()
        {
            if (Sequencer != null) return;
            if (Intercept != null && Intercept.UsePacketSequencer)
            {
                Sequencer = Intercept.PacketSequencer;
            }
        }

        public AsyncConnectionContext() : base(null, null)
        {
        }
    }
    /// <summary>
    /// Adds the SslStream that TcpServerAsyncSSL creates after accepting, and an optional WsWrapper
    /// that makes Send frame data for WebSocket.
    /// </summary>
    public class AsyncConnectionContextSSL : AsyncConnectionContext
    {
        internal SslStream sslStream;
        public WebSocketWrapper.RFC_6455 WsWrapper;
        /// <summary>
        /// Returns the number of bytes written, or 0 when nothing was sent. That happens for null
        /// data, a missing or disconnected socket, or no SslStream yet, as during OnConnect, which
        /// runs before the stream is made. It also happens when the write throws.
        /// </summary>
        public int Send(byte[] Data)
        {
            int _ret = 0;
            if (Data == null) return _ret;
            if (ConnectedSocket == null) return _ret;
            if (!ConnectedSocket.Connected) return _ret;
            if (sslStream == null) return _ret;
            if (WsWrapper != null)
            {
                Data = WebSocketWrapper.RFC_6455.GetWrappedData(Data, WebSocketWrapper.OPCODE_DType.BINARY_FRAME);
            }
            // The count is taken after wrapping, so with WsWrapper set it is the wrapped length
            // rather than the caller's.
            _ret = Data.Length;
            try
            {
                sslStream.Write(Data);
            }
            catch { _ret = 0; }
            return _ret;
        }
    }

    public class TcpServerAsync : CoreClass
    {
        protected Socket f_Listenersocket;
        private SocketAsyncEventArgs f_ConnectEventArgs;
        /// <summary>
        /// Keyed by each connection's socket. Accept and receive completions run on pool threads
        /// and update it concurrently, and TotalConnections and the indexer read it.
        /// </summary>
        protected ConcurrentDictionary<Socket, AsyncConnectionContext> f_ConnectedContexts;
        private int f_PortNo;
        protected bool f_active;
        /// <summary>
        /// Instantiated with Activator.CreateInstance for every connection, so the type needs a
        /// public parameterless constructor and must derive from ConnectionIntercept, or the cast
        /// in SetIntercept throws.
        /// </summary>
        private Type f_InterceptType;
        private OnAsyncDataCallback f_OnRead;
        private OnAsyncConnectionEvent f_OnConnect;
        private OnAsyncConnectionEvent f_OnDisconnect;
        public TcpServerAsync(int PortNo) : base(null, null)
        {
            f_PortNo = PortNo;
            InitializeListener();
        }
        /// <summary>
        /// With this constructor PortNo stays 0 until it is set; setting Active = true before then
        /// throws into the setter's own catch, is logged, and leaves Active false.
        /// </summary>
        public TcpServerAsync() : base(null, null)
        {
            InitializeListener();
        }
        private void InitializeListener()
        {
            f_Listenersocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            f_ConnectedContexts = new ConcurrentDictionary<Socket, AsyncConnectionContext>();
            // One event args object serves every accept in turn and is handed back to AcceptNext
            // after each completion.
            f_ConnectEventArgs = new SocketAsyncEventArgs();
        }

        public int PortNo
        {
            get
            {
                return f_PortNo;
            }
            set
            {
                f_PortNo = value;
            }
        }
        public bool Active
        {
            get
            {
                return f_active;
            }
            set
            {
                if (value && !f_active)
                {
                    try
                    {
                        // Any failure here, whether the port check, bind or listen, is logged and
                        // forces value to false, which the last line of the setter then stores.
                        if (PortNo == 0) throw new ArgumentOutOfRangeException("Port should not be 0 and less than 65535");
                        f_Listenersocket.Bind(new IPEndPoint(IPAddress.Any, PortNo));
                        // Up to 100 connections may wait in the queue before they are accepted.
                        f_Listenersocket.Listen(100);
                        f_ConnectEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(ConnectEventArgs_Completed);
                        f_ConnectEventArgs.UserToken = f_Listenersocket;
                        // Active before the first accept, so its completion accepts again.
                        f_active = true;
                        AcceptNext(f_ConnectEventArgs);
                    }
                    catch (Exception exc)
                    { value = false; Logger.WriteLog(ToString() + ": Exception while setting the Server active. " + exc.Message, LogType.General); }
                }
                else if (!value)
                {
                    // Cleared first, so the accept that closing the listener completes is not
                    // started again on the closed socket.
                    f_active = false;
                    FinalizeServer();
                }
                // Stores the outcome: true after a successful start, false after a failure or a
                // deactivation, and true again when the server was already active.
                f_active = value;
            }
        }

        /// <summary>
        /// Deactivates on finalization, which closes every connection and the listener through
        /// FinalizeServer.
        /// </summary>
        ~TcpServerAsync()
        {
            this.Active = false;
        }
        /// <summary>
        /// Closes each connection's socket, empties the map, disposes the accept event args and
        /// closes the listener. An exception at any step is logged and skips the steps after it.
        /// </summary>
        private void FinalizeServer()
        {
            try
            {
                foreach (AsyncConnectionContext cc in f_ConnectedContexts.Values)
                {
                    if (cc.ConnectedSocket != null)
                    {
                        cc.ConnectedSocket.Close();
                    }
                }
                f_ConnectedContexts.Clear();
                f_ConnectEventArgs.Completed += null;
                f_ConnectEventArgs.Dispose();
                f_Listenersocket.Close(2000);
            }
            catch (Exception exc)
            {
                Logger.WriteLog(ToString() + ": Exception while finalize server. " + exc.Message, LogType.General);
            }
        }
        /// <summary>
        /// Handles one finished accept. It builds the context with its own receive event args,
        /// registers it, raises OnConnect and starts the first receive. The finally clears
        /// AcceptSocket and accepts again while the server is active, even when this connection
        /// failed.
        /// </summary>
        protected virtual void ConnectEventArgs_Completed(object Sender, SocketAsyncEventArgs e)
        {
            try
            {
                if (e.SocketError != SocketError.Success)
                {
                    e.AcceptSocket.Close();
                    return;
                }
                // Giving each connection its own event args keeps its receives apart from the
                // shared accept event args, which goes straight back to accepting.
                SocketAsyncEventArgs sargs = new SocketAsyncEventArgs();
                sargs.AcceptSocket = e.AcceptSocket;
                AsyncConnectionContext cc = new AsyncConnectionContext();
                // Assigned before SetIntercept, which sizes the sequencer from this buffer: 8192 *
                // 2 = 16384 bytes.
                cc.Buffer = new byte[8192];
                cc.ReceiveEventArgs = sargs;
                SetIntercept(cc);

                sargs.SetBuffer(cc.Buffer, 0, cc.Buffer.Length);
                sargs.Completed += new EventHandler<SocketAsyncEventArgs>(receiveargs_Completed);
                cc.ConnectedSocket = sargs.AcceptSocket;
                // receiveargs_Completed recovers the context from UserToken.
                sargs.UserToken = cc;
                // Registered before OnConnect, so the handler already sees this connection in
                // TotalConnections and the indexer.
                f_ConnectedContexts[cc.ConnectedSocket] = cc;

                if (f_OnConnect != null)
                {
                    try
                    {
                        // A throwing handler is only logged; the connection still goes on to
                        // receive.
                        f_OnConnect(cc);
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteLog(ToString() + ": Exception in OnConnect: " + exc.Message, LogType.Exception);
                    }
                }
                ReceiveNext(cc, sargs);
            }
            catch(Exception exc)
            {
                Logger.WriteLog(ToString() + ": Exception in ConnectEventArgs_Completed: " + exc.Message, LogType.Exception);
            }
            finally
            {
                // A reused event args must have AcceptSocket null before the next AcceptAsync, or
                // that call would be handed the socket that is already connected and now owned by
                // the context.
                e.AcceptSocket = null;
                if (f_active)
                {
                    AcceptNext(e);
                }
            }
        }
        /// <summary>
        /// Starts the next accept. One that completes at once raises no Completed event, so it is
        /// handled on a pool thread; a listener that Active = false has closed meanwhile ends the
        /// accepting.
        /// </summary>
        protected void AcceptNext(SocketAsyncEventArgs e)
        {
            try
            {
                if (!f_Listenersocket.AcceptAsync(e))
                    ThreadPool.QueueUserWorkItem(obj => ConnectEventArgs_Completed(f_Listenersocket, e));
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Starts the next receive; one that completes at once is handled on a pool thread.
        /// </summary>
        private void ReceiveNext(AsyncConnectionContext cc, SocketAsyncEventArgs e)
        {
            if (!cc.ConnectedSocket.ReceiveAsync(e))
                ThreadPool.QueueUserWorkItem(obj => receiveargs_Completed(cc.ConnectedSocket, e));
        }

        /// <summary>
        /// Gives a new connection its own intercept of InterceptType, and the intercept's sequencer.
        /// </summary>
        protected void SetIntercept(AsyncConnectionContext cc)
        {
            if (f_InterceptType != null)
            {
                cc.Intercept = (ConnectionIntercept)Activator.CreateInstance(f_InterceptType);
                cc.FetchSequencer();
                cc.Sequencer.SetBufferSize(cc.Buffer.Length * 2);
            }
        }
        /// <summary>
        /// Handles one finished receive. A failure or a zero-byte read ends the connection;
        /// otherwise the data goes to OnReadData and, if the socket is still connected, the next
        /// receive is started.
        /// </summary>
        private void receiveargs_Completed(object sender, SocketAsyncEventArgs e)
        {
            AsyncConnectionContext cc = (AsyncConnectionContext)e.UserToken;
            try
            {
                // A failed receive and a peer that closed (0 bytes read) both end the connection;
                // only a socket that is still sound is shut down before it is closed.
                if (e.SocketError != SocketError.Success || e.BytesTransferred == 0)
                {
                    // e.AcceptSocket is the connection's own socket, the same key it was
                    // registered under.
                    f_ConnectedContexts.TryRemove(e.AcceptSocket, out _);
                    if (e.SocketError == SocketError.Success) e.AcceptSocket.Disconnect(false);
                    if (f_OnDisconnect != null)
                    {
                        try
                        {
                            f_OnDisconnect(cc);
                        }
                        catch (Exception exc)
                        {
                            Logger.WriteLog(ToString() + ": Exception in OnDisconnect. " + exc.Message, LogType.Exception);
                        }
                    }
                    // After the close, the event args is disposed and the method returns, so no
                    // further receive is started for this connection.
                    e.AcceptSocket.Close();
                    e.AcceptSocket = null;
                    e.Dispose();
                    return;
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLog(ToString() + ": Exception in receiveargs_Completed. " + exc.Message, LogType.Exception);
            }
            try
            {
                if (f_OnRead != null)
                {
                    try
                    {
                        if (cc.Sequencer != null)
                        {
                            uint _packetlength = 0;
                            // One receive can yield no packet, one packet or several, handed to
                            // OnReadData one after another while IsValidPacket holds; only the
                            // first BytesTransferred bytes of the buffer are passed in.
                            cc.Sequencer.ProcessPacket(e.Buffer, (uint)e.BytesTransferred);
                            while (cc.Sequencer.IsValidPacket)
                            {
                                byte[] _pkt = cc.Sequencer.GetValidPacket(out _packetlength);
                                f_OnRead(cc, _pkt, (int)_packetlength);
                            }
                        }
                        else
                        {
                            // e.Buffer is cc.Buffer, and only its first BytesTransferred bytes are
                            // new. The next receive reuses the same array after the handler
                            // returns, so a handler must copy any data it keeps.
                            f_OnRead(cc, e.Buffer, e.BytesTransferred);
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteLog(ToString() + ": receiveargs_Completed: Exception in OnReadData. " + exc.Message, LogType.General);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLog("Exception while reading from context. " + exc.Message, LogType.General);
                Logger.WriteLog("Error on context : " + cc.ConnectedSocket.RemoteEndPoint.ToString(), LogType.General);
            }
            finally
            {
                // Runs even when OnReadData threw, so one failing handler call does not stop the
                // receive loop.
                if (cc.ConnectedSocket != null)
                {
                    if (cc.ConnectedSocket.Connected)
                    {
                        ReceiveNext(cc, e);
                    }
                }
            }
        }

        public Type InterceptType
        {
            get => f_InterceptType;
            set => f_InterceptType = value;
        }

        public OnAsyncDataCallback OnReadData
        {
            get => f_OnRead;
            set => f_OnRead = value;
        }

        public OnAsyncConnectionEvent OnConnect
        {
            get => f_OnConnect;
            set => f_OnConnect = value;
        }

        public OnAsyncConnectionEvent OnDisconnect
        {
            get => f_OnDisconnect;
            set => f_OnDisconnect = value;
        }

        /// <summary>
        /// Copies the values to a new array on every access. The dictionary's order is not defined,
        /// so an index can name a different connection between calls, and an index of
        /// TotalConnections or more throws IndexOutOfRangeException.
        /// </summary>
        public AsyncConnectionContext this[int Index]
        {
            get
			{
                return f_ConnectedContexts.Values.ToArray()[Index];
            }
        }

        public int TotalConnections
		{
            get
			{
                return f_ConnectedContexts.Count;
            }
        }

    }

    /// <summary>
    /// Serves each connection over TLS with the given certificate. It uses the base parameterless
    /// constructor, so PortNo must be set before Active = true.
    /// </summary>
    public class TcpServerAsyncSSL : TcpServerAsync
    {
        private X509Certificate serverCertificate;
        public TcpServerAsyncSSL(X509Certificate Certificate)
        {
            serverCertificate = Certificate;
        }

        /// <summary>
        /// Replaces the per-connection path, and no receive event args are made. After OnConnect
        /// the accepted socket is wrapped in a TcpClient to get its NetworkStream, and an SslStream
        /// is layered on that stream. The TLS 1.2 server handshake then starts without asking for a
        /// client certificate and with revocation checking on. Reading begins in
        /// Authentication_Completed once the handshake ends.
        /// </summary>
        protected override void ConnectEventArgs_Completed(object Sender, SocketAsyncEventArgs e)
        {
            try
            {
                if (e.SocketError != SocketError.Success)
                {
                    e.AcceptSocket.Close();
                    return;
                }

                AsyncConnectionContextSSL cc = new AsyncConnectionContextSSL();
                cc.Buffer = new byte[8192];
                cc.ConnectedSocket = e.AcceptSocket;
                SetIntercept(cc);

                f_ConnectedContexts[cc.ConnectedSocket] = cc;

                if (OnConnect != null)
                {
                    try
                    {
                        OnConnect(cc);
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteLog(ToString() + ": Exception in OnConnect: " + exc.Message, LogType.Exception);
                    }
                }

                TcpClient tc = new TcpClient();
                tc.Client = cc.ConnectedSocket;
                // Passing false for leaveInnerStreamOpen means that closing the SslStream also
                // closes the network stream beneath it.
                cc.sslStream = new SslStream(tc.GetStream(), false);
                cc.sslStream.BeginAuthenticateAsServer(serverCertificate, false, SslProtocols.Tls12, true, Authentication_Completed, cc);
            }
            catch (Exception exc)
            {
                Logger.WriteLog(ToString() + ": Exception in ConnectEventArgs_Completed: " + exc.Message, LogType.Exception);
            }
            finally
            {
                e.AcceptSocket = null;
                if (f_active)
                {
                    AcceptNext(e);
                }
            }
        }

        /// <summary>
        /// Finishes the handshake on the callback thread. On success it starts the first read into
        /// cc.Buffer, with Receive_Completed as the callback and cc as the state.
        /// </summary>
        private void Authentication_Completed(IAsyncResult Result)
        {
            AsyncConnectionContextSSL cc = Result.AsyncState as AsyncConnectionContextSSL;
            try
            {
                // This throws when the handshake failed.
                cc.sslStream.EndAuthenticateAsServer(Result);
            }
            catch (Exception exc)
            {
                Logger.WriteLog(ToString() + ": Exception in Authentication_Completed: from " + cc.ConnectedSocket.RemoteEndPoint.ToString() + " " + exc.Message, LogType.Exception);
                // A connection that failed its handshake is closed and dropped.
                f_ConnectedContexts.TryRemove(cc.ConnectedSocket, out _);
                cc.sslStream.Close();
                cc.ConnectedSocket.Close();
                return;
            }
            try
            {
                if (cc.ConnectedSocket != null && cc.sslStream != null)
                {
                    if (cc.ConnectedSocket.Connected)
                    {
                        cc.sslStream.BeginRead(cc.Buffer, 0, cc.Buffer.Length, Receive_Completed, cc);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLog("Exception in BeginRead from Authentication_Completed Finally Block. " + exc.Message, LogType.Exception);
            }
        }
        /// <summary>
        /// Finishes one read and keeps the loop going. A socket that is no longer connected, or a
        /// zero-byte read, removes the connection, raises OnDisconnect and closes the socket and
        /// the stream. An exception removes and closes the connection without OnDisconnect.
        /// Otherwise the bytes go to OnReadData as in the base server, and the finally starts the
        /// next read.
        /// </summary>
        private void Receive_Completed(IAsyncResult Result)
        {
            int _recv = 0;
            AsyncConnectionContextSSL cc = Result.AsyncState as AsyncConnectionContextSSL;
            try
            {
                if (!cc.ConnectedSocket.Connected)
                {
                    f_ConnectedContexts.TryRemove(cc.ConnectedSocket, out _);
                    if (OnDisconnect != null)
                    {
                        try
                        {
                            OnDisconnect(cc);
                        }
                        catch (Exception exc)
                        {
                            Logger.WriteLog(ToString() + ": Exception in OnDisconnect. " + exc.Message, LogType.Exception);
                        }
                    }
                    cc.ConnectedSocket.Close();
                    cc.ConnectedSocket = null;
                    cc.sslStream.Close();
                    cc.sslStream.Dispose();
                    return;
                }
                // EndRead returns the decrypted byte count, which is 0 once the peer has closed.
                _recv = cc.sslStream.EndRead(Result);
                if (_recv == 0)
                {
                    f_ConnectedContexts.TryRemove(cc.ConnectedSocket, out _);
                    cc.ConnectedSocket.Disconnect(false);
                    if (OnDisconnect != null)
                    {
                        try
                        {
                            OnDisconnect(cc);
                        }
                        catch (Exception exc)
                        {
                            Logger.WriteLog(ToString() + ": Exception in OnDisconnect. " + exc.Message, LogType.Exception);
                        }
                    }
                    cc.ConnectedSocket.Close();
                    cc.ConnectedSocket = null;
                    cc.sslStream.Close();
                    cc.sslStream.Dispose();
                    return;
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLog(ToString() + ": Exception in receiveargs_Completed. " + exc.Message, LogType.Exception);
                // A broken stream is read no more: the connection is closed and dropped.
                if (cc.ConnectedSocket != null)
                {
                    f_ConnectedContexts.TryRemove(cc.ConnectedSocket, out _);
                    cc.ConnectedSocket.Close();
                    cc.sslStream.Close();
                }
                return;
            }
            try
            {
                if (OnReadData != null)
                {
                    try
                    {
                        if (cc.Sequencer != null)
                        {
                            uint _packetlength = 0;
                            // BeginRead filled cc.Buffer, so its first _recv bytes are what the
                            // sequencer splits into packets.
                            cc.Sequencer.ProcessPacket(cc.Buffer, (uint)_recv);
                            while (cc.Sequencer.IsValidPacket)
                            {
                                byte[] _pkt = cc.Sequencer.GetValidPacket(out _packetlength);
                                OnReadData(cc, _pkt, (int)_packetlength);
                            }
                        }
                        else
                        {
                            // The next BeginRead reuses cc.Buffer once this call returns, so a
                            // handler must copy any data it keeps.
                            OnReadData(cc, cc.Buffer, _recv);
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteLog(ToString() + ": receiveargs_Completed: Exception in OnReadData. " + exc.Message, LogType.General);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLog("Exception while reading from context. " + exc.Message, LogType.General);
                Logger.WriteLog("Error on context : " + cc.ConnectedSocket.RemoteEndPoint.ToString(), LogType.General);
            }
            finally
            {
                try
                {
                    // The disconnect and error paths above return before this try, so only a
                    // completed read that carried data reaches the next BeginRead.
                    if (cc.ConnectedSocket != null && cc.sslStream != null)
                    {
                        if (cc.ConnectedSocket.Connected)
                        {
                            cc.sslStream.BeginRead(cc.Buffer, 0, cc.Buffer.Length, Receive_Completed, cc);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.WriteLog("Exception in BeginRead from Receive_Completed Finally Block. " + exc.Message, LogType.Exception);
                }
            }
        }
    }
}
