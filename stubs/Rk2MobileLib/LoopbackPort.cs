// Part of the stand-in for the maker's iPhone link libraries (not in this repository): the port check they share.
using System.Net;
using System.Net.Sockets;

namespace Rk2MobileLib
{
    internal static class LoopbackPort
    {
        /// <summary>
        /// Whether another program listens on the port (tried on the loopback address).
        /// </summary>
        internal static bool IsInUse(int port)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, port);
            try
            {
                probe.Start();
                return false;
            }
            catch (SocketException)
            {
                return true;
            }
            finally
            {
                probe.Stop();
            }
        }
    }
}
