// Stand-in for TELDANEX.Raku2.Communication.Entities.ClientInfo (the maker's communication service, not in this repository).
using System;

namespace TELDANEX.Raku2.Communication.Entities
{
    /// <summary>
    /// A registered communication client.
    /// </summary>
    [Serializable]
    public class ClientInfo
    {
        public Rk2ComClientType Type { get; set; }
    }
}
