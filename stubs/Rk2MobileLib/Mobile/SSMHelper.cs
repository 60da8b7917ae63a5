// Stand-in for TELDANEX.Raku2.Mobile.SSMHelper, the maker's link to ScanSnap Manager (not in this repository).
// ScanSnap Manager is a separate program that is not on this machine: there is no one to notify.
namespace TELDANEX.Raku2.Mobile
{
    /// <summary>
    /// Tells ScanSnap Manager that a program that takes its scans has started or ended.
    /// </summary>
    public class SSMHelper
    {
        /// <param name="applicationName">name of the program shown by ScanSnap Manager</param>
        /// <param name="executableName">file name of the program</param>
        public SSMHelper(string applicationName, string executableName)
        {
        }

        /// <summary>
        /// Announces the start.
        /// </summary>
        public void SendStart()
        {
        }

        /// <summary>
        /// Announces the end.
        /// </summary>
        public void SendEnd()
        {
        }
    }
}
