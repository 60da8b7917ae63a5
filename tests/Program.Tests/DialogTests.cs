using System;
using System.IO;
using TELDANEX.Raku2.CloudMobileLib;
using Xunit;

namespace Program.Tests
{
    // The settings dialog's view model and the other dialogs hold WPF types (Color, Visibility, BitmapImage) that
    // Mono cannot load; what runs here is the iPhone link's settings the dialog saves and reads at its next opening.
    public class DialogTests : TempFolderTests
    {
        // Mono's application data folder is XDG_CONFIG_HOME: the test's own folder.
        private readonly string previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public DialogTests()
        {
            // Set before any Open, so both saving and reading go under the test's folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        }

        public override void Dispose()
        {
            // When the variable was unset before, the saved value is null, and setting null
            // removes the variable again.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfigHome);
            base.Dispose();
        }

        private static Rk2CloudMobile Open(Rk2CloudMobile.Rk2CloudMobileSettingsKind settingsKind)
        {
            return new Rk2CloudMobile(IntPtr.Zero, Rk2CloudMobile.Rk2CloudMobileKind.CloudIOS, null, settingsKind);
        }

        // ApplicationDialogViewModel.SetPasswordAndPort saves with a new instance, LoadPasswordAndPort and the next start
        // read with another: the settings live in the user's application data, not in the process.
        [Fact]
        public void CloudMobile_SavedPasswordAndPort_AreReadByTheNextInstance_FromTheUsersApplicationData()
        {
            var saved = Open(Rk2CloudMobile.Rk2CloudMobileSettingsKind.User);
            saved.Password = "pass1234";
            saved.Port = 50123;
            saved.SaveInfomation = true;
            saved.SaveInitialSetting();

            var read = Open(Rk2CloudMobile.Rk2CloudMobileSettingsKind.User);
            Assert.Equal("pass1234", read.Password);
            Assert.Equal(50123, read.Port);
            // The settings file is named after the CloudIOS kind, under TELDANEX/Rk2CloudMobile.
            Assert.True(File.Exists(Path.Combine(dir, "TELDANEX", "Rk2CloudMobile", "CloudIOS.txt")));
            // The Initial kind ignores the user's saved file and gives the default port 50000.
            Assert.Equal(50000, Open(Rk2CloudMobile.Rk2CloudMobileSettingsKind.Initial).Port);
        }
    }
}
