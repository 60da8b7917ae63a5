// Stand-in for TELDANEX.Raku2.Communication.Events.RegisteredClientChangedEventHandle and its event args
// (the maker's communication service, not in this repository).
using System;

namespace TELDANEX.Raku2.Communication.Events
{
    /// <summary>
    /// Raised when a client registers or leaves.
    /// </summary>
    public delegate void RegisteredClientChangedEventHandle(RegisteredClientChangedEventArgs e);

    public class RegisteredClientChangedEventArgs : EventArgs
    {
    }
}
