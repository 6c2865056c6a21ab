using System.Net.Sockets;

namespace QuaneVex
{
    /// <summary>
    /// State handed to the socket callbacks: the socket, the event slot it signals and the
    /// receive buffer.
    /// </summary>
    public class StateObject
    {
        public Socket workSocket = null;
        public int index = 0;
        public const int BufferSize = 256;
        public byte[] buffer = new byte[BufferSize];
    }
}
