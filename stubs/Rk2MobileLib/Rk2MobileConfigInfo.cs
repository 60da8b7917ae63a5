// Stand-in for Rk2MobileLib.Rk2MobileConfigInfo (the maker's iPhone link library, not in this repository).
namespace Rk2MobileLib
{
    /// <summary>
    /// Configuration of the link.
    /// </summary>
    public class Rk2MobileConfigInfo
    {
        private int port;

        /// <summary>
        /// Port the link listens on.
        /// </summary>
        /// <exception cref="Rk2MobileException">PortUsed when another program holds the port</exception>
        public int Port
        {
            get { return this.port; }
            set
            {
                if (LoopbackPort.IsInUse(value))
                {
                    throw new Rk2MobileException(Rk2MobileError.PortUsed, string.Format("Port {0} is in use.", value));
                }
                this.port = value;
            }
        }
    }
}
