// Stand-in for RemoteObjectClass of the maker's TELDANEX.Raku2.Mobile.Remote (not in this repository):
// the object Rk2MobileTrans publishes over .NET Remoting; only the members Rk2MSmart calls.
// No device link: the phone is a folder, and the files queued for it are copied there and wait.
using System;
using System.Collections;
using System.IO;

namespace TELDANEX.Raku2.Mobile.Remote
{
    public class RemoteObjectClass : MarshalByRefObject
    {
        private const int ACCEPT_OUT = 1;   // waiting for the device is impossible
        private const int ACCEPT_WAIT = 2;  // waiting for the device
        private const long TRANS_ERR = -1;

        // The folder standing for the phone.
        private static readonly string PhoneFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TELDANEX", "Raku2Smart", "Phone");

        private string lastErrorMessage = string.Empty;

        // The published object lives as long as the transfer program.
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public int GetStatus()
        {
            try
            {
                Directory.CreateDirectory(PhoneFolder);
                return ACCEPT_WAIT;
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
                return ACCEPT_OUT;
            }
        }

        public string GetLastErrorMessage()
        {
            return lastErrorMessage;
        }

        // Files queued and not yet taken by the phone.
        public int GetTotalFileNumber()
        {
            return Directory.Exists(PhoneFolder) ? Directory.GetFiles(PhoneFolder).Length : 0;
        }

        public long GetTotalFileSize()
        {
            try
            {
                long size = 0;
                foreach (string file in Directory.Exists(PhoneFolder) ? Directory.GetFiles(PhoneFolder) : new string[0])
                {
                    size += new FileInfo(file).Length;
                }
                return size;
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
                return TRANS_ERR;
            }
        }

        public bool AddFileList(ArrayList files)
        {
            try
            {
                Directory.CreateDirectory(PhoneFolder);
                foreach (SendFile file in files)
                {
                    File.Copy(file.filePath, Path.Combine(PhoneFolder, Path.GetFileName(file.filePath)), true);
                }
                return true;
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
                return false;
            }
        }
    }
}
