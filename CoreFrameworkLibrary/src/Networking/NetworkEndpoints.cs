namespace CoreFrameworkLibrary.Networking
{
    using System.Net.Sockets;

    /// <summary>
    /// Class to abstract Network Endpoints, such as listeners
    /// </summary>
    public static class NetworkEndPoints
    {
        public static ServerTCPEndPoint NewTcpListener(int PortNo)
        {
            // The listener is created on the port but not started; setting Active to true starts
            // it.
            return new ServerTCPEndPoint(null) { PortNo = PortNo }  ;
        }       
        
    }
}
