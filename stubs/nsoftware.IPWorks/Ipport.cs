// Stand-in for the Ipport TCP component of the commercial nsoftware.IPWorks library, which no
// registry serves. Written from the client's calls alone: a plain TCP connection that sends bytes
// and reads the server's line-oriented answers. The vendor's licensing is not reproduced;
// RuntimeLicense is only kept.
using System.IO;
using System.Net.Sockets;

namespace nsoftware.IPWorks
{
    public class Ipport
    {
        private TcpClient f_Client;

        public string RuntimeLicense { get; set; }

        public bool Connected
        {
            get { return f_Client != null && f_Client.Connected; }
        }

        public void Connect(string Host, int Port)
        {
            TcpClient Client = new TcpClient();
            Client.Connect(Host, Port);
            f_Client = Client;
        }

        public void Disconnect()
        {
            if (f_Client != null) f_Client.Close();
            f_Client = null;
        }

        public void Send(byte[] Data)
        {
            f_Client.GetStream().Write(Data, 0, Data.Length);
        }

        /// <summary>
        /// Reads one incoming line, without its end of line. The connection is dropped and an
        /// IOException thrown when the server closes it first.
        /// </summary>
        public byte[] ReceiveLine()
        {
            MemoryStream Line = new MemoryStream();
            NetworkStream Stream = f_Client.GetStream();
            int B;
            while ((B = Stream.ReadByte()) != '\n')
            {
                if (B < 0)
                {
                    Disconnect();
                    throw new IOException("The server closed the connection.");
                }
                if (B != '\r') Line.WriteByte((byte)B);
            }
            return Line.ToArray();
        }
    }
}
