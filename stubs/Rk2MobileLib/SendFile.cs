// Stand-in for the file entry Rk2MobileLib.Rk2MobileLink.PutFileAsync takes (the maker's iPhone link library,
// not in this repository).
namespace Rk2MobileLib
{
    /// <summary>
    /// A file to send to the phone.
    /// </summary>
    public class SendFile
    {
        public string filePath;
    }
}
