// Stand-in for TELDANEX.Raku2.Communication.Entities.Rk2ComResult (the maker's communication service, not in this repository).
using System;

namespace TELDANEX.Raku2.Communication.Entities
{
    /// <summary>
    /// Answer of one receiving client: the value its handler returned, or the error of the delivery.
    /// </summary>
    [Serializable]
    public class Rk2ComResult
    {
        public object Value { get; set; }

        public Exception Error { get; set; }
    }
}
