// Stand-in for TELDANEX.Raku2.CloudMobileLib.Rk2CloudMobileException (the maker's cloud/Wi-Fi mobile settings
// library, not in this repository).
using System;

namespace TELDANEX.Raku2.CloudMobileLib
{
    /// <summary>
    /// Error of the link settings.
    /// </summary>
    public class Rk2CloudMobileException : Exception
    {
        public enum Rk2CloudMobileError
        {
            /// <summary>The port is in use.</summary>
            OPEN,
            /// <summary>The port is out of range.</summary>
            RANGE,
        }

        public Rk2CloudMobileException(Rk2CloudMobileError errorDetail, string message)
            : base(message)
        {
            this.ErrorDetail = errorDetail;
        }

        public Rk2CloudMobileError ErrorDetail { get; private set; }
    }
}
