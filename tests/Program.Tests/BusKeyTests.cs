using System.IO;
using System.Threading;
using Common.Library;
using ScanToDesktop;
using TELDANEX.Raku2.Communication;
using TELDANEX.Raku2.Communication.Entities;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Bus keys whose sender and receiver use two names. Both ends are WPF classes that cannot load under Mono
    /// (MainWindowViewModel, Rk2CommunicationBehavior, IosReceiveBehavior, GroupItemViewModel), so a listener here
    /// takes the receiver's key and reading, and the test posts under the sender's name with the sender's arguments.
    /// </summary>
    [Collection("Raku2Communication")]
    public class BusKeyTests : CommunicationFolderTests
    {
        /// <summary>Listens as Rk2CommunicationBehavior.ImageLoaded and GroupItemViewModel.UpdateBelongContentNum do.</summary>
        public class Receivers
        {
            public readonly EventSweep Sweep = new EventSweep();
            public readonly AutoResetEvent Loaded = new AutoResetEvent(false);
            public string LoadedPath;
            public int CountRequests;

            public Receivers(string path)
            {
                LoadedPath = path;
                // Joins the methods below to the bus through Sweep. Every test leaves the sweep in
                // its finally, so a later test's posts never reach this instance.
                CommunicationProxyAttribute.Construction(this, this.Sweep);
            }

            [CommunicationProxy(CommunicationKeyEnum.RTF_DOCUMENT_LOADED_NOTIFICATION)]
            public void ImageLoaded(object sender, MessageReceiveEventArgs e)
            {
                // Only the load of this test's own path counts. A load of any other file must not
                // release the waiting receive.
                if (e.Message == LoadedPath)
                {
                    Loaded.Set();
                }
            }

            [CommunicationProxy(CommunicationKeyEnum.GROUP_BELONG_CONTENT_NUM_UPDATE_REQUEST)]
            public void UpdateBelongContentNum(object sender, MessageReceiveEventArgs e) => CountRequests++;
        }

        // Job 23: MagicDesktop's receive waits until the scanned file's window is made; the end of
        // CreateWindowMessageHandler ("FileDeleteAfter") posts DELETE_FILE_DEPENDENT_DIALOG_PROC with its path.
        [Fact]
        public void ScanSendReturnsOnceTheScannedFilesWindowIsMade()
        {
            string scanned = Path.Combine(dir, "scan_1.jpg");
            var receivers = new Receivers(scanned);
            bool signalled = false;
            Rk2ComClient magicDesktop = new Rk2ComClient(Rk2ComClientType.MagicDesktop);
            magicDesktop.ReceivedMessage += (sender, message) =>
            {
                // Posted from a pool thread, so the receive below blocks the way MagicDesktop's
                // does. The receive waits for the window's notice rather than making the window
                // itself.
                ThreadPool.QueueUserWorkItem(state => CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.DELETE_FILE_DEPENDENT_DIALOG_PROC, scanned));
                // Bounded at 5000 ms. If the notice never comes, false goes back to the sender and
                // signalled fails the test.
                signalled = receivers.Loaded.WaitOne(5000);
                return new Rk2ComResult { Value = signalled };
            };
            magicDesktop.Open(-1);
            try
            {
                Assert.Equal(0, ScanToDesktopTests.Send(Path.Combine(dir, "ScanResult.ini")).exitCode);
                // Checked after Send returns. This proves the reply waited for the window rather
                // than coming back first.
                Assert.True(signalled);
            }
            finally
            {
                magicDesktop.Close(-1);
                receivers.Sweep.LeaveEventListener();
            }
        }

        // Jobs 33, 34: after a tag is set or released the handlers ask each group item to recount its materials.
        [Fact]
        public void GroupDisplayUpdateAsksTheGroupItemsForTheirCount()
        {
            var receivers = new Receivers(null);
            try
            {
                // Posted under the sender's key, while the listener sits under
                // GROUP_BELONG_CONTENT_NUM_UPDATE_REQUEST. A count of one shows the bus turns the
                // one key into the other.
                CommunicationProxy.Instance.PostMessage((CommunicationKeyEnum)CommunicationKeyEnum.UPDATE_GROUP_DISPLAY_TEXTBOX);
            }
            finally
            {
                receivers.Sweep.LeaveEventListener();
            }
            // Asserted after the listener has left the bus, so the request must have been handled
            // within PostMessage itself.
            Assert.Equal(1, receivers.CountRequests);
        }
    }
}
