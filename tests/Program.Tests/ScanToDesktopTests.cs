using System.IO;
using Common.Library;
using ScanToDesktop;
using TELDANEX.Raku2.Communication;
using TELDANEX.Raku2.Communication.Entities;
using Xunit;

namespace Program.Tests
{
    // ScanToDesktop's hand-off (MagicDesktopMediator over ApplicationCommunicator) as its Main joins it:
    // new mediator, ClientOpen, SendToMagicDestkop(ini), ClientClose. The communication stand-in registers the
    // clients in a folder of this test only (TELDANEX_RAKU2_COMMUNICATION_DIR).
    [Collection("Raku2Communication")]
    public class ScanToDesktopTests : CommunicationFolderTests
    {
        [Fact]
        public void SendsTheIniPathToMagicDesktopAndSucceeds()
        {
            string ini = Path.Combine(dir, "ScanResult.ini");
            object received = null;
            // Registering as MagicDesktop gives the mediator a running target, so it does not try
            // to start the exe.
            Rk2ComClient magicDesktop = new Rk2ComClient(Rk2ComClientType.MagicDesktop);
            magicDesktop.ReceivedMessage += (sender, message) =>
            {
                received = message;
                // The reply with Value true is what is expected to give exitCode 0 below.
                return new Rk2ComResult { Value = true };
            };
            magicDesktop.Open(-1);
            try
            {
                MagicDesktopMediator mediator = Send(ini);
                // The message is the ini path string itself; the file is never created.
                Assert.Equal(ini, received);
                Assert.Equal(0, mediator.exitCode);
            }
            finally
            {
                magicDesktop.Close(-1);
            }
        }

        [Fact]
        public void FailsToLaunchWhenNoMagicDesktopRegisters()
        {
            // no MagicDesktop.exe beside the assembly: starting it fails, nothing registers
            Assert.Throws<ApplicationCommunicatorTargetExecutionFailedException>(() => Send(Path.Combine(dir, "ScanResult.ini")));
        }

        internal static MagicDesktopMediator Send(string ini)
        {
            // Same order as Main: mediator first, then ClientOpen.
            MagicDesktopMediator mediator = new MagicDesktopMediator();
            ApplicationCommunicator.ClientOpen();
            try
            {
                mediator.SendToMagicDestkop(ini);
            }
            finally
            {
                // Closed in finally, so a throwing send leaves no open client for the next test.
                ApplicationCommunicator.ClientClose();
            }
            return mediator;
        }
    }
}
