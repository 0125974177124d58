/*
 * Callback signatures for the TCP and async connection code; the data callbacks pass the byte
 * count apart from the buffer.
 */
namespace CoreFrameworkLibrary.Networking
{
    public delegate void OnData(byte[] Data, uint Length, TcpClientContext Context);
    public delegate void ClientConnectEvent(TcpClientContext Context);
    public delegate void OnAsyncDataCallback(AsyncConnectionContext Context, byte[] Data, int Length);
    public delegate void OnAsyncConnectionEvent(AsyncConnectionContext Context);
}
