/*
 * Provides one shared TCP client socket from the IPWorks Ipport component, plus ASCII conversion
 * between messages and bytes. Connect leaves an already-connected socket alone.
 */
using nsoftware.IPWorks;
using System.Text;

namespace ClientChat.Core
{
    public class AlertBoxSoc
    {
        public static AlertBoxSoc Instance { get; } = new AlertBoxSoc();
        public Ipport ChatSoc { get; } = new Ipport();

        private AlertBoxSoc()
        {
            ChatSoc.RuntimeLicense = "YOUR_IPWORKS_RUNTIME_LICENSE";
        }
        public void Connect(string ip,int port)
        {
            if (!ChatSoc.Connected)
                ChatSoc.Connect(ip,port);
        }
        public byte[] GetBytes(string msg)
        {
            // ASCII encoding turns any character above 127 into '?', and decoding does the same
            // for bytes above 127.
            return Encoding.ASCII.GetBytes(msg);
        }
        public string GetString(byte[] msg)
        {
            return Encoding.ASCII.GetString(msg);
        }
    }
}
