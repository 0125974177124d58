using System;
using System.Text;

namespace CoreFrameworkLibrary.Networking
{
    using System.IO;
    using System.Runtime;
    using System.Net.Sockets;
    using System.Threading;
    using CoreFrameworkLibrary.Interfaces;

    // one object has only one thread for reading, so don't start multiple read threads on the same object.
    public class TcpClientContext : CoreClass 
    {
        public TcpClientContext( TcpClient client):
            base(null,null)
        {
            _client = client;
        }


        public TcpClientContext(ICoreClass Owner = null)
            :base(Owner, null)
        {
            _client = null;
        }

        private TcpClient _client;

        public ClientConnectEvent OnConnect { get; set; }
        public ClientConnectEvent OnDisconnect { get; set; }
        public ConnectionIntercept Intercept { get; set; }
        public OnData OnRead { get; set; }
        
        Thread WorkerThread;

        public TcpClient InternalClient { get { return _client; } set { _client = value; } }
        // Before calling this method make sure the tcpclient object is connected.
        public void Start()
        {

            // we will dedicate a thread for reading to avoid overhead on wait-counters for a socket.
            // the below time limit can be set in seconds by client thread. 
            // we have to make sure that transmission void block the parent thread.
            
            
            if (WorkerThread != null) throw new NotSupportedException("Only one worker thread is allowed per socket. Call stop");

            WorkerThread = new Thread((obj) =>
            {
                // enable the keep alive

                _client.NoDelay = true;
                // The keep-alive structure is three 32-bit values: on/off, the idle time before
                // probing and the probe interval, in milliseconds. Here probing starts after 50 s
                // idle and repeats every 1 s.
                int keepinsize = sizeof(uint);
                uint keepaliveon = 1;
                uint keepalivetime = 50000;
                uint keepaliveinterval = 1000;
                byte[] keepaliveconfig = new byte[keepinsize * 3];
                Array.Copy(BitConverter.GetBytes(keepaliveon), 0, keepaliveconfig, 0, keepinsize);
                Array.Copy(BitConverter.GetBytes(keepalivetime), 0, keepaliveconfig, keepinsize, keepinsize);
                Array.Copy(BitConverter.GetBytes(keepaliveinterval), 0, keepaliveconfig, keepinsize*2, keepinsize);
                _client.Client.IOControl(IOControlCode.KeepAliveValues, keepaliveconfig, null);

                if (OnConnect != null) OnConnect(this);
                
                // The loop checks DataAvailable before reading, so Read only runs when bytes are
                // pending.
                _client.ReceiveTimeout = 1; //  since we already used select() to check for data
                _client.ReceiveBufferSize = 8192;
                Byte[] DataBuffer = new Byte[_client.ReceiveBufferSize];

                Byte[] DataToSend = null;
                NetworkStream stream = _client.GetStream();
                NetworkPacketSequencer Sequencer = null;

                if (Assertion.Assigned(Intercept, false))
                {
                    if(Intercept.UsePacketSequencer)
                    {
                        Sequencer = Intercept.PacketSequencer;
                        // The sequencer buffer is twice the read size, so a partial packet plus
                        // one full read of 8192 bytes can fit.
                        Sequencer.SetBufferSize(2 * _client.ReceiveBufferSize);
                    }
                }


                // Connected only reflects the last socket operation, so a silent peer drop is
                // noticed only when a read fails or keep-alive probes fail. A peer that closes
                // leaves the socket readable with no data, which ends the loop. A Stop called from
                // OnRead releases the client, which ends it too.
                while (_client != null && _client.Connected)
                {
                    try
                    {
                        if (!stream.DataAvailable)
                        {
                            if (_client.Client.Poll(0, SelectMode.SelectRead) && _client.Client.Available == 0) break;
                            Thread.Sleep(1);
                            continue;
                        }

                        uint Length;
                        int ReadLength = stream.Read(DataBuffer, 0, DataBuffer.Length); // non blocking read.
                        // Without a sequencer, the raw bytes are copied out because DataBuffer is
                        // reused on the next read.
                        if(Intercept == null || Intercept.UsePacketSequencer == false )
                        {
                            DataToSend =new byte[ReadLength];
                            Array.Copy(DataBuffer, DataToSend, ReadLength);
                        }

                        if (ReadLength > 0)
                        {
                            Length = (uint)ReadLength;
                            
                            if (Sequencer != null)
                            {
                                Sequencer.ProcessPacket(DataBuffer, (uint)ReadLength);
                                DataToSend = null;
                                // One read can complete several packets, so all ready packets are
                                // drained before reading again.
                                while (Sequencer.IsValidPacket)
                                {
                                    DataToSend = Sequencer.GetValidPacket(out Length);
                                    if (DataToSend != null)
                                    {
                                        if (Intercept != null && Intercept.UseInterceptReadAndWrite )
                                        {
                                            DataToSend = Intercept.ProcessRead(DataToSend, Length, out Length);
                                        }

                                        if (OnRead != null) OnRead(DataToSend, Length, this);
                                    }
                                }
                            }
                            else
                            {
                                if (Intercept != null && Intercept.UseInterceptReadAndWrite)
                                    DataToSend = Intercept.ProcessRead(DataToSend, Length, out Length);
                                if (OnRead != null) OnRead(DataToSend, Length, this);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        Logger.WriteLog("Exception while reading from socket: " + Ex.Message, LogType.General);
                    }
                }

                // The ended connection's client is closed and released, and OnDisconnect raised.
                Stop();
                
            });
            WorkerThread.Start();
        }

        public void Stop()
        {
            if (Assertion.Assigned(WorkerThread, false))
            {
                // Abort stops the reader without running its loop's end; the call below raises
                // OnDisconnect instead. A reader that stops itself, from OnRead or at its loop's
                // end, is not aborted and finishes by itself.
                if (WorkerThread != Thread.CurrentThread) WorkerThread.Abort();
                WorkerThread = null;
            }

            if (Assertion.Assigned(_client, false))
            {
                _client.Close();
                _client = null;
                if (OnDisconnect != null) OnDisconnect(this);
            }
        }

      
        public int Write(Byte[] Buffer, int Length)
        {
            // The lock serialises writes, so concurrent callers cannot interleave bytes on the
            // stream.
            lock (this)
            {
                try
                {
                    if (Assertion.Assigned(_client, false))
                    {
                        Byte[] DataToSend = Buffer;
                        UInt32 SendLength = (UInt32)Length;
                        if(Assertion.Assigned(Intercept, false) && Intercept.UseInterceptReadAndWrite)
                        {
                            DataToSend = Intercept.ProcessWrite(Buffer, (uint)Length, out SendLength);
                        }

                        NetworkStream S = _client.GetStream();
                        S.Write(DataToSend, 0, (int)SendLength);

                        return (int)SendLength;
                    }
                }
                catch (Exception Ex)
                {
                    // An IOException means the connection is gone, so the client is stopped and
                    // OnDisconnect is raised. The method returns -1 on every failure.
                    if (Ex is IOException) Stop();
                    Logger.WriteLog(this.ToString() + ": Exception while writing. " + Ex.StackTrace , Interfaces.LogType.General);
                }
            }
            return -1;
        }
    }
}
