/*
 * Sends and receives UDP multicast datagrams over one IPv4 socket. Constructing it with a port, or
 * setting PortNo and then calling MakeActive, creates the socket and binds it to that port on
 * every local address. JoinMulticast must come before Send, because it sets the group endpoint
 * that Send targets. MakeInActive leaves the joined group, if there is one, and closes the socket;
 * the finalizer closes the socket if it is still open.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CoreFrameworkLibrary.Networking
{
    public class MCastSocket
    {
        private Socket f_mcastSocket;
        private EndPoint f_LocalEndPoint;
        private IPAddress f_McastAddress;
        private IPEndPoint f_MCastEndPoint;
        private int f_port;
        public bool JoinMulticast(IPAddress Address)
        {
            // Joins on the interface the system picks for IPAddress.Any; a TTL of 8 limits how
            // many router hops sent datagrams may take.
            f_mcastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(Address, IPAddress.Any));
            f_mcastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 8);
            f_MCastEndPoint = new IPEndPoint(Address, PortNo);
            f_McastAddress = Address;
            return true;
        }

        public bool UnJoinMulticast(IPAddress Address)
        {
            f_mcastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(Address, IPAddress.Any));
            // Clearing the endpoint makes a later Send throw until JoinMulticast is called again.
            f_MCastEndPoint = null;
            return true;
        }
        /// <summary>
        /// Leaves the socket uncreated, so PortNo must be set and MakeActive called before any
        /// other member is used.
        /// </summary>
        public MCastSocket(){ }
        public MCastSocket(int PortNo)
        {
            this.PortNo = PortNo;
            this.MakeActive();
        }

        ~MCastSocket()
        {
            if (f_mcastSocket != null)
                f_mcastSocket.Close();
        }
        public void MakeActive()
        {
            if (this.PortNo == 0) throw new ArgumentOutOfRangeException("Port should be specified.");
            InitializeSocket();
            this.f_LocalEndPoint = new IPEndPoint(IPAddress.Any, PortNo);
            this.f_mcastSocket.Bind(this.f_LocalEndPoint);
        }

        public void MakeInActive()
        {
            if (f_MCastEndPoint != null)
            {
                this.UnJoinMulticast(f_McastAddress);
            }
            this.f_mcastSocket.Close();
        }

        private void InitializeSocket()
        {
            f_mcastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            f_mcastSocket.DontFragment = true;
            f_mcastSocket.EnableBroadcast = true;
            // ReuseAddress is set before Bind so that other sockets can bind the same port.
            f_mcastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }
        public int PortNo
        {
            get => f_port;
            set => f_port = value;
        }

        public int Receive(byte[] Buffer)
        {
            // ReceiveFrom overwrites f_LocalEndPoint with the sender's endpoint and returns the
            // datagram length, which is at most Buffer.Length.
            return f_mcastSocket.ReceiveFrom(Buffer, ref f_LocalEndPoint);
        }

        public int Send(byte[] Buffer, int Length)
        {
            if (f_MCastEndPoint == null) throw new ArgumentException("Join multicast before sending.");
            return f_mcastSocket.SendTo(Buffer, 0, Length, SocketFlags.None, f_MCastEndPoint);
        }

        public bool MulticastLoopback
        {
            get
			{
                return f_mcastSocket.MulticastLoopback;
            }
            set
			{
                f_mcastSocket.MulticastLoopback = value;
            }
        }
    }
}
