/*
 * Setting Active to true connects a TcpClient to a literal IP address and port, then either starts
 * the dedicated reading thread through Start or raises OnConnect. Setting Active to false calls
 * Stop. Read performs blocking reads from the client's stream for callers that do not use the
 * dedicated thread.
 */
using System;
using System.Net;
using System.Net.Sockets;

using CoreFrameworkLibrary;
using CoreFrameworkLibrary.Interfaces;

namespace CoreFrameworkLibrary.Networking
{
    public class TcpClientEndPoint : TcpClientContext
    {
        private string f_address;
        private int f_port;
        private bool f_dedicatedthread;
        public string Address
        {
            get => f_address;
            set => f_address = value;
        }

        public int Port
        {
            get => f_port;
            set => f_port = value;
        }

        public bool UseDedicatedThreadForReading
        {
            get => f_dedicatedthread;
            set => f_dedicatedthread = value;
        }

        public bool Active
        {
            get
            {
                return InternalClient != null && InternalClient.Connected;
            }
            set
            {
                if (value)
                {
                    if (!Active)
                    {
                        InitializeSocket();
                        // IPAddress.Parse accepts only a literal address, so a host name throws
                        // FormatException before any connect is tried.
                        IPEndPoint ep = new IPEndPoint(IPAddress.Parse(Address), Port);
                        // Connect blocks until the connection is made or fails; a failure throws
                        // out of the setter and leaves the new client unconnected.
                        InternalClient.Connect(ep);
                        if (UseDedicatedThreadForReading)
                            Start();
                        else if (Assertion.Assigned(OnConnect, false))
                            OnConnect(this);
                    }
                }
                else
                    Stop();
            }
        }

        public TcpClientEndPoint(ICoreClass Owner = null):base(Owner)
        {
            UseDedicatedThreadForReading = false;
        }

        private void InitializeSocket()
        {
            // A client left from a failed connect or a dropped connection is released first.
            if (InternalClient != null) InternalClient.Close();
            InternalClient = new TcpClient();
            // Read waits for data; the dedicated reader sets its own timeout.
            InternalClient.ReceiveTimeout = 0;
            // Each kernel buffer is 5 * 1024 * 1024 = 5,242,880 bytes; NoDelay sends small writes
            // at once instead of batching them.
            InternalClient.ReceiveBufferSize = 5 * 1024 * 1024;
            InternalClient.SendBufferSize = 5 * 1024 * 1024;
            InternalClient.NoDelay = true;
        }

        /// <summary>
        /// Returns the number of bytes read into Buffer from offset 0. It returns 0 when the peer
        /// has closed, and -1 when the client is not connected or the read throws, in which case
        /// the exception is logged.
        /// </summary>
        public virtual int Read(ref byte[] Buffer, int Length)
        {
            if (InternalClient.Connected)
            {
                NetworkStream ns = InternalClient.GetStream();
                try
                {
                    return ns.Read(Buffer, 0, Length);
                }
                catch (Exception exc)
                {
                    Logger.WriteLog("Exception while reading from endpoint: " + exc.Message, LogType.General);
                    return -1;
                }
            }
           return -1;
        }

    }
}
