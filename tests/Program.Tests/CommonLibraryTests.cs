using System.Collections.Generic;
using System.IO;
using Common.Library;
using TELDANEX.Raku2.Communication;
using TELDANEX.Raku2.Communication.Entities;
using Xunit;

namespace Program.Tests
{
    // ApplicationCommunicator over the communication stand-in, whose clients register in a folder of this test only
    // (TELDANEX_RAKU2_COMMUNICATION_DIR). EntitySerializer is not tested here: under Mono no EntitySerializer<T> can be
    // made, its constructor names EntityConfig, whose Color[] field needs PresentationCore.
    [Collection("Raku2Communication")]
    public class CommonLibraryTests : CommunicationFolderTests
    {
        // MagicDesktop's receiving side as Rk2CommunicationBehavior and StartCommunicationBehavior join it:
        // communicator made first, then ClientOpen hands its ReceivedMessageAction to the client.
        [Fact]
        public void ClientOpen_DeliversAMessageForItsTypeToTheReceivedMessageAction()
        {
            ClientInfo from = null;
            object received = null;
            var communicator = new ApplicationCommunicator(new ApplicationCommunicatorInfo
            {
                user = Rk2ComClientType.MobileApp,
                target = Rk2ComClientType.Magic,
                ReceivedMessageAction = (sender, message) =>
                {
                    from = sender;
                    received = message;
                    return new Rk2ComResult { Value = true };
                }
            });
            ApplicationCommunicator.ClientOpen();

            Rk2ComClient scanToDesktop = new Rk2ComClient(Rk2ComClientType.ScanToDesktop);
            scanToDesktop.Open(-1);
            try
            {
                // Request with -1 returns one result per receiving client. Assert.Single expects
                // exactly one, and its Value true is what the ReceivedMessageAction returned.
                Rk2ComResult result = Assert.Single(scanToDesktop.Request(Rk2ComClientType.MagicDesktop, "ScanResult.ini", -1));
                Assert.Equal(true, result.Value);
            }
            finally
            {
                scanToDesktop.Close(-1);
            }
            Assert.Equal("ScanResult.ini", received);
            // The request was addressed to MagicDesktop by a ScanToDesktop client, yet the action
            // is expected to see a sender whose Type is Magic, the communicator's target.
            Assert.Equal(Rk2ComClientType.Magic, from.Type);
            // KeepAlive keeps the communicator reachable until the asserts are done, since nothing
            // later in the test refers to it.
            System.GC.KeepAlive(communicator);
        }

        [Fact]
        public void TranslateExceptionAndThrow_TurnsAnUnreachableTargetIntoLostTarget()
        {
            Rk2ComClient magicDesktop = new Rk2ComClient(Rk2ComClientType.MagicDesktop);
            magicDesktop.Open(-1);
            // Assert.Single also checks that dir held no registration other than the one
            // MagicDesktop's Open made.
            string registration = Assert.Single(Directory.GetFiles(dir));
            magicDesktop.Close(-1);
            File.WriteAllBytes(registration, new byte[0]); // still registered, as after a crash, but nobody listens

            ApplicationCommunicator communicator = OpenSender();
            // SendMessage returns results rather than throwing here. The failed delivery lies in
            // results[0].Error, which TranslateExceptionAndThrow must wrap as the inner exception
            // of ApplicationCommunicatorLostTargetException.
            List<Rk2ComResult> results = communicator.SendMessage("ScanResult.ini");

            var lost = Assert.Throws<ApplicationCommunicatorLostTargetException>(() => communicator.TranslateExceptionAndThrow(results));
            Assert.Same(results[0].Error, lost.InnerException);
        }

        [Fact]
        public void TranslateExceptionAndThrow_RethrowsTheTargetsOwnError()
        {
            Rk2ComClient magicDesktop = new Rk2ComClient(Rk2ComClientType.MagicDesktop);
            // The handler returns an error result instead of throwing. TranslateExceptionAndThrow
            // is expected to rethrow that same IOException unwrapped, unlike in the unreachable
            // case.
            magicDesktop.ReceivedMessage += (sender, message) => new Rk2ComResult { Error = new IOException("receiving failed") };
            magicDesktop.Open(-1);
            try
            {
                ApplicationCommunicator communicator = OpenSender();
                List<Rk2ComResult> results = communicator.SendMessage("ScanResult.ini");

                var error = Assert.Throws<IOException>(() => communicator.TranslateExceptionAndThrow(results));
                Assert.Equal("receiving failed", error.Message);
            }
            finally
            {
                magicDesktop.Close(-1);
            }
        }

        [Fact]
        public void SendMessage_WithoutTargetPath_FailsWhenOnlyAnotherTypeIsRegistered()
        {
            Rk2ComClient magicDesktop = new Rk2ComClient(Rk2ComClientType.MagicDesktop);
            magicDesktop.Open(-1);
            try
            {
                // The sender targets ScanToDesktop while only MagicDesktop is registered. So
                // IsApplicationRunning is false and SendMessage itself throws, before any result
                // exists to translate.
                ApplicationCommunicator communicator = OpenSender(Rk2ComClientType.MagicDesktop, Rk2ComClientType.ScanToDesktop);
                Assert.False(communicator.IsApplicationRunning());
                Assert.Throws<ApplicationCommunicatorTargetExecutionFailedException>(() => communicator.SendMessage("a.pdf"));
            }
            finally
            {
                magicDesktop.Close(-1);
            }
        }

        /// <summary>
        /// By default ScanToDesktop sends to MagicDesktop. ClientOpen follows the constructor as in
        /// the first test, and the caller keeps the returned communicator.
        /// </summary>
        private static ApplicationCommunicator OpenSender(Rk2ComClientType user = Rk2ComClientType.ScanToDesktop, Rk2ComClientType target = Rk2ComClientType.MagicDesktop)
        {
            ApplicationCommunicator communicator = new ApplicationCommunicator(new ApplicationCommunicatorInfo { user = user, target = target });
            ApplicationCommunicator.ClientOpen();
            return communicator;
        }
    }
}
