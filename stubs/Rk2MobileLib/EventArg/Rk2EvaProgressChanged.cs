// Stand-in for Rk2MobileLib.EventArg.Rk2EvaProgressChanged (the maker's iPhone link library, not in this repository).
using System;

namespace Rk2MobileLib.EventArg
{
    /// <summary>
    /// Progress of a file transfer. The stand-in transfers nothing, so it never raises this.
    /// </summary>
    public class Rk2EvaProgressChanged : EventArgs
    {
    }
}
