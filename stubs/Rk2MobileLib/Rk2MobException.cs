// Stand-in for Rk2MobileLib.Rk2MobException (the maker's iPhone link library, not in this repository).
using System;

namespace Rk2MobileLib
{
    /// <summary>
    /// Error of a link operation.
    /// </summary>
    public class Rk2MobException : Exception
    {
        public enum EnumError
        {
            CmdFileError,
            CopyCancelled,
            CmdDisConnected,
            BusyDeviceExists,
        }

        public Rk2MobException(EnumError errorDetail, string message)
            : base(message)
        {
            this.ErrorDetail = errorDetail;
        }

        public EnumError ErrorDetail { get; private set; }
    }
}
