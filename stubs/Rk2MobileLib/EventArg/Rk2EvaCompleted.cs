// Stand-in for Rk2MobileLib.EventArg.Rk2EvaCompleted (the maker's iPhone link library, not in this repository).
using System;

namespace Rk2MobileLib.EventArg
{
    /// <summary>
    /// A file transfer ended; err is null on success.
    /// </summary>
    public class Rk2EvaCompleted : EventArgs
    {
        public Exception err;
    }
}
