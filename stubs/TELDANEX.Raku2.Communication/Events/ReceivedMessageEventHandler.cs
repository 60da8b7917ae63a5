// Stand-in for TELDANEX.Raku2.Communication.Events.ReceivedMessageEventHandler (the maker's communication service, not in this repository).
using TELDANEX.Raku2.Communication.Entities;

namespace TELDANEX.Raku2.Communication.Events
{
    /// <summary>
    /// Handles a message sent by another client; the returned result goes back to the sender.
    /// </summary>
    public delegate Rk2ComResult ReceivedMessageEventHandler(ClientInfo sender, object message);
}
