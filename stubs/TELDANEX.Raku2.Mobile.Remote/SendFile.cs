// Stand-in for SendFile of the maker's TELDANEX.Raku2.Mobile.Remote (not in this repository):
// one file queued for the phone, passed by value over .NET Remoting; only the members Rk2MSmart uses.
using System;

namespace TELDANEX.Raku2.Mobile.Remote
{
    [Serializable]
    public class SendFile
    {
        public enum ActionFile
        {
            addNormal
        }

        public string filePath;
        public string fileURI;
        public ActionFile ActionFlag;
    }
}
