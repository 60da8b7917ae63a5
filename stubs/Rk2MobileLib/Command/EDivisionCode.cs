// Stand-in for Rk2MobileLib.Command.EDivisionCode (the maker's iPhone link library, not in this repository).
namespace Rk2MobileLib.Command
{
    /// <summary>
    /// How received files are divided into folders.
    /// </summary>
    public enum EDivisionCode
    {
        cmEachDevice,
    }
}
