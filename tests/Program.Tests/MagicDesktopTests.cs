using Common.Library;
using Desktop.ViewModels;
using TELDANEX.Raku2.Communication;
using TELDANEX.Raku2.Communication.Entities;
using Xunit;

namespace Program.Tests
{
    // MagicDesktop's start (projects/MagicDesktop/Program.cs): a second launch hands its files to the running instance
    // through SelfMediator over ApplicationCommunicator and the communication stand-in. The running instance
    // is played by a plain client of type MAGICDESKTOP: its receiver in the program, SelfCommunicationBehavior, is a WPF
    // behavior. The rest of the start (ResourceConfig, EntityConfig, the windows) needs PresentationCore, absent under Mono.
    [Collection("Raku2Communication")]
    public class MagicDesktopTests : CommunicationFolderTests
    {
        [Fact]
        public void SecondLaunch_HandsItsFilesToTheRunningInstance()
        {
            object received = null;
            // This client plays the running instance, with the client type the second launch hands
            // its files to.
            Rk2ComClient running = new Rk2ComClient(Rk2ComClientType.MAGICDESKTOP);
            running.ReceivedMessage += (sender, message) =>
            {
                received = message;
                return new Rk2ComResult { Value = true };
            };
            // It is opened before the second launch's client so there is an instance to receive
            // the files.
            running.Open(-1);
            try
            {
                SelfMediator selfMediator = new SelfMediator();
                ApplicationCommunicator.ClientOpen();
                selfMediator.DelegateToMagicDestkop(new[] { "a.mdrt", "b.mdrt" });
            }
            finally
            {
                // It is closed even on failure so later tests in this collection can open a client
                // of this type.
                running.Close(-1);
            }

            // The files are joined with "|", each followed by one, including the last.
            Assert.Equal("a.mdrt|b.mdrt|", received);
        }
    }
}
