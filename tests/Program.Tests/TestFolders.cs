using System;
using System.IO;
using Common.Library;

namespace Program.Tests
{
    /// <summary>Base of the test classes that work in a folder of their own: made before each test, deleted after it.</summary>
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string dir;

        protected TempFolderTests()
        {
            // Type name plus a GUID without hyphens gives each test its own folder, e.g.
            // "Raku2Tests-" followed by 32 hex digits.
            dir = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public virtual void Dispose()
        {
            // Recursive: whatever the test left inside goes too.
            Directory.Delete(dir, true);
        }
    }

    /// <summary>Base of the tests over the communication stand-in: its clients register in the test's own folder
    /// (TELDANEX_RAKU2_COMMUNICATION_DIR), and ApplicationCommunicator's client is closed after each test.</summary>
    public abstract class CommunicationFolderTests : TempFolderTests
    {
        private const string RegistrationFolderVariable = "TELDANEX_RAKU2_COMMUNICATION_DIR";
        /// <summary>
        /// Field initializers run before the constructor body, so this is the value before the
        /// test's. A null restore removes the variable.
        /// </summary>
        private readonly string previousFolder = Environment.GetEnvironmentVariable(RegistrationFolderVariable);

        protected CommunicationFolderTests()
        {
            Environment.SetEnvironmentVariable(RegistrationFolderVariable, dir);
        }

        public override void Dispose()
        {
            // Closed first, so the finalizers below find nothing of this test still open.
            ApplicationCommunicator.ClientClose();
            // A communicator's finalizer closes the shared client: let this test's run now, not in the next test.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Environment.SetEnvironmentVariable(RegistrationFolderVariable, previousFolder);
            base.Dispose();
        }
    }
}
