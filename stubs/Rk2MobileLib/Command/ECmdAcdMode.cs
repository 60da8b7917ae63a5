// Stand-in for Rk2MobileLib.Command.ECmdAcdMode (the maker's iPhone link library, not in this repository).
namespace Rk2MobileLib.Command
{
    /// <summary>
    /// How the link reaches the phone.
    /// </summary>
    public enum ECmdAcdMode
    {
        WiFi,
    }
}
