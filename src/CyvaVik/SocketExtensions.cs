using System;
using System.Net.Sockets;

namespace CyvaVik
{
    /// <summary>
    /// Socket checks that probe the live socket.
    /// </summary>
    public static class SocketExtensions
    {
        /// <summary>
        /// Whether the peer still holds the connection: a socket readable with nothing to read has
        /// been closed or reset by the peer. A closed or failed socket counts as not connected.
        /// </summary>
        public static bool CheckConnection(this Socket socket)
        {
            try
            {
                return socket.Connected && !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch (SocketException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
