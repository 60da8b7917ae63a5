// Stand-in for Rk2MobileLib.EventArg.Rk2EvaDeviceConnected (the maker's iPhone link library, not in this repository).
using System;

namespace Rk2MobileLib.EventArg
{
    /// <summary>
    /// A phone connected. The stand-in never connects a phone, so it never raises this.
    /// </summary>
    public class Rk2EvaDeviceConnected : EventArgs
    {
        public Rk2MobDeviceInfo deviceInfo;
    }
}
