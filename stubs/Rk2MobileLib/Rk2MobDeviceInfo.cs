// Stand-in for Rk2MobileLib.Rk2MobDeviceInfo (the maker's iPhone link library, not in this repository).
namespace Rk2MobileLib
{
    /// <summary>
    /// A connected phone; the product only hands it back to the link.
    /// </summary>
    public class Rk2MobDeviceInfo
    {
    }
}
