// Stand-in for Rk2MobileLib.Rk2MobileException and Rk2MobileError (the maker's iPhone link library, not in this repository).
using System;

namespace Rk2MobileLib
{
    public enum Rk2MobileError
    {
        PortUsed,
    }

    /// <summary>
    /// Error of the link configuration.
    /// </summary>
    public class Rk2MobileException : Exception
    {
        public Rk2MobileException(Rk2MobileError errorDetail, string message)
            : base(message)
        {
            this.ErrorDetail = errorDetail;
        }

        public Rk2MobileError ErrorDetail { get; private set; }
    }
}
