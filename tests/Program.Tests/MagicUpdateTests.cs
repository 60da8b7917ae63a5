/*
 * Checks how App.ReadArguments sets the static Mode and DownloadFilePath from the command line. It
 * also checks that the two resource classes return non-empty strings, and that the download-start
 * message can be formatted from them.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using TELDANEX.MagicUpdate.Update;
using Xunit;

namespace Program.Tests
{
    // MagicUpdate's logic lives in MainWindow (a WPF window Mono cannot load); these tests cover its start's
    // argument reading and the update resources it reads.
    public class MagicUpdateTests
    {
        /// <summary>
        /// Each case gives the expected results: /splashMode with a folder gives mode 2 and that
        /// folder, /silentMode alone gives mode 0 and no folder, and no arguments give mode 1 and
        /// no folder.
        /// </summary>
        [Theory]
        [InlineData(new[] { "/splashMode", @"C:\Temp\TELDANEX\MagicDesktop\MagicUpdate" }, 2, @"C:\Temp\TELDANEX\MagicDesktop\MagicUpdate")]
        [InlineData(new[] { "/silentMode" }, 0, null)]
        [InlineData(new string[0], 1, null)]
        public void ReadArguments_ChoosesTheModeMainWindowRuns(string[] args, int mode, string folder)
        {
            App.ReadArguments(args);

            Assert.Equal(mode, App.Mode);
            Assert.Equal(folder, App.DownloadFilePath);
        }

        [Fact]
        public void UpdateResources_AreEmbeddedUnderTheDesignerBaseNames()
        {
            foreach (var type in new[] { typeof(TELDANEX.Raku2.Resources.Resources), typeof(TELDANEX.Raku2.Resources.TopicIdResources) })
            {
                // Reflection picks every public static string property of the resource class; each
                // must return a non-empty value, and the property name is the failure message.
                var keys = type.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string));
                Assert.All(keys, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
            }

            // Literal two-character \r\n sequences in the resource text become real line breaks
            // before formatting; the placeholders take the product name and 35.
            var text = string.Format(TELDANEX.Raku2.Resources.Resources.UPD_MB_DOWNLOAD_START.Replace("\\r\\n", "\r\n"), "MagicDesktop 2.0", "35");
            Assert.Contains("MagicDesktop 2.0", text);
            Assert.Contains("35", text);
        }
    }
}
