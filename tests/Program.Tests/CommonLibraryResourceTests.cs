/*
 * Exercises Common.Library helpers against files in the per-test folder dir from TempFolderTests.
 * The helpers covered are ini reading and writing through ScannerFileUtility, WinIniFileUtility
 * and IniFileIO, file and folder copying and disposal through IOHelper, the dialog request
 * MDCommonDialog posts on the communication bus, and resource strings. Each ini test writes its
 * text with Ini and then reads it back through a new reader, so the assertions see what reached
 * the file on disk rather than what a reader holds in memory.
 */
using System;
using System.IO;
using System.Text;
using Common.Library;
using Common.Library.Utility;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Xunit;

namespace Program.Tests
{
    public class CommonLibraryResourceTests : TempFolderTests
    {

        /// <summary>
        /// Writes the text to scan.ini in dir, replacing any earlier file of that name, and returns
        /// the path the readers are built on.
        /// </summary>
        private string Ini(string text)
        {
            string path = Path.Combine(dir, "scan.ini");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ScannerFileUtility_Normalize_KeepsAOneSidedPageImage_WhoseFolderHoldsAnUnderscore()
        {
            // The folder a_Ss holds an underscore. The test expects GetRawPageImg(1, 1) to return
            // this path unchanged after Normalize, although the key is Page0002_Img under a
            // PageCount of 1.
            string image = Path.Combine("image", "a_Ss", "Raws", "0002.jpg");
            var scanner = new ScannerFileUtility(Ini("[Book]\r\nInfoCount=1\r\n[Raw0001]\r\nPageCount=1\r\nPage0002_Img=" + image + "\r\n"), Encoding.UTF8);
            scanner.Normalize();
            Assert.Equal(image, scanner.GetRawPageImg(1, 1));
        }

        [Fact]
        public void WinIniFileUtility_SetValue_WritesTheFile_AndANewReaderSeesIt()
        {
            string path = Ini("[Raw1]\r\nPage=1\r\n[Raw2]\r\nPage=5\r\n");
            var ini = new WinIniFileUtility(path, Encoding.UTF8);
            // These three calls update an existing key, add a key to an existing section, and add
            // a section Raw3 that the file lacks. The second reader expects all three on disk,
            // Raw2 left as it was, and an absent section read as null.
            ini.SetValue("Raw1", "Page", "2");
            ini.SetValue("Raw1", "Modify", "1");
            ini.SetValue("Raw3", "Page", "7");

            var reread = new WinIniFileUtility(path, Encoding.UTF8);
            Assert.Equal("2", reread.GetValue("Raw1", "Page"));
            Assert.Equal("1", reread.GetValue("Raw1", "Modify"));
            Assert.Equal("5", reread.GetValue("Raw2", "Page"));
            Assert.Equal("7", reread.GetValue("Raw3", "Page"));
            Assert.Null(reread.GetValue("Raw4", "Page"));
        }

        [Fact]
        public void WinIniFileUtility_SetValueOnMemory_NullDeletesTheKey_OnlyOnSave()
        {
            string path = Ini("[Raw1]\r\nPage=1\r\nModify=1\r\n");
            var ini = new WinIniFileUtility(path, Encoding.UTF8);
            // Null given to SetValueOnMemory only changes this reader's copy. The new reader on
            // the next line still finds Modify=1, because nothing is written until Save.
            ini.SetValueOnMemory("Raw1", "Modify", null);
            Assert.Equal("1", new WinIniFileUtility(path, Encoding.UTF8).GetValue("Raw1", "Modify"));

            ini.Save();
            var reread = new WinIniFileUtility(path, Encoding.UTF8);
            Assert.Null(reread.GetValue("Raw1", "Modify"));
            // After Save the section lists only Page, so the null removed the key rather than
            // writing an empty value.
            Assert.Equal(new[] { "Page" }, reread.GetKeys("Raw1"));
        }

        [Fact]
        public void IniFileIO_GetValue_FallsBackToTheDefault()
        {
            string path = Ini("[Setting]\r\nPort=5000\r\nName=\r\n");
            // IniFileIO is reached by reflection through the assembly of WinIniFileUtility. This
            // binds the test to that full type name and to a constructor taking a path and an
            // encoding. With throwOnError true, a renamed type fails here.
            Type type = typeof(WinIniFileUtility).Assembly.GetType("Common.Library.Utility.IniFileIO", true);
            object io = Activator.CreateInstance(type, path, Encoding.UTF8);
            Func<string, string> get = key => (string)type.GetMethod("GetValue").Invoke(io, new object[] { "Setting", key, "0" });

            Assert.Equal("5000", get("Port"));
            // Name= has an empty value, and the test expects it to give the default "0" just as
            // the missing key does.
            Assert.Equal("0", get("Name"));
            Assert.Equal("0", get("Missing"));
        }

        [Fact]
        public void IOHelper_CopyFile_RefusesToOverwriteUnlessAsked()
        {
            // The copy tests work in a new folder with a random name under dir, so a.txt and b.txt
            // start from nothing.
            DirectoryInfo work = IOHelper.CreateFolderOfRandomName(dir, null);
            Assert.True(Directory.Exists(work.FullName));
            string src = Path.Combine(work.FullName, "a.txt");
            string dst = Path.Combine(work.FullName, "b.txt");
            File.WriteAllText(src, "new");
            File.WriteAllText(dst, "old");

            // Without the overwrite flag, CopyFile must throw IOException when b.txt exists and
            // must leave its text "old". The call with true then replaces it.
            Assert.Throws<IOException>(() => IOHelper.CopyFile(src, dst));
            Assert.Equal("old", File.ReadAllText(dst));
            IOHelper.CopyFile(src, dst, true);
            Assert.Equal("new", File.ReadAllText(dst));
        }

        [Fact]
        public void IOHelper_CopyDirectory_CopiesTheTree()
        {
            string src = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "sub", "x.txt"), "x");

            // dst does not exist before the copy, so CopyDirectory is expected to create it
            // together with the nested sub folder.
            string dst = Path.Combine(dir, "dst");
            IOHelper.CopyDirectory(src, dst);
            Assert.Equal("x", File.ReadAllText(Path.Combine(dst, "sub", "x.txt")));
        }

        [Fact]
        public void IOHelper_DisposableDir_DeletesTheUpdateFolder_UnlessReleased()
        {
            var deleted = new DirectoryInfo(Path.Combine(dir, "update1"));
            var kept = new DirectoryInfo(Path.Combine(dir, "update2"));
            deleted.Create();
            kept.Create();

            // Disposing without Release removes update1, while update2 survives because Release
            // came before Dispose.
            new IOHelper.DisposableDir(deleted).Dispose();
            var released = new IOHelper.DisposableDir(kept);
            released.Release();
            released.Dispose();

            Assert.False(Directory.Exists(deleted.FullName));
            Assert.True(Directory.Exists(kept.FullName));
        }

        [Fact]
        public void MDCommonDialog_ShowDialog_PostsTheRequestOnTheBus()
        {
            // DialogRecorder listens through this sweep, and LeaveEventListener in the finally
            // block detaches it even if ShowDialog throws, so the listener does not outlive this
            // test.
            var sweep = new EventSweep();
            var listener = new DialogRecorder(sweep);
            DialogButtonEnum answer = default(DialogButtonEnum);
            try
            {
                MDCommonDialog.ShowDialog("E00014", MDCommonDialog.DialogButtonType.OK, r => answer = r, new[] { "a.pdf" });
            }
            finally
            {
                sweep.LeaveEventListener();
            }

            // Only the last message the recorder received is checked. It must carry "open" and a
            // DialogInfo holding the key, button type and parameters that were given to
            // ShowDialog.
            var received = listener.Received[listener.Received.Count - 1];
            Assert.Equal("open", received.Message);
            var info = (MDCommonDialog.DialogInfo)received.Parameter;
            Assert.Equal("E00014", info.MessageKey);
            Assert.Equal(MDCommonDialog.DialogButtonType.OK, info.Button);
            Assert.Equal(new[] { "a.pdf" }, info.MessageParameter);
            // Invoking the CallBack carried in the message must reach the lambda passed to
            // ShowDialog, which sets answer to OK.
            info.CallBack(DialogButtonEnum.OK);
            Assert.Equal(DialogButtonEnum.OK, answer);
        }

        [Fact]
        public void ResourceKeys_ResolveToText()
        {
            // These read generated resource properties. The product name is compared literally,
            // while the other strings are checked only for a placeholder or for non-empty text.
            Assert.Contains("{0}", _Application.Resource.Properties.Resource.E00014);
            Assert.Equal("Magic Desktop", _Application.Resource.Properties.Resource.magicdesktop);
            Assert.False(string.IsNullOrEmpty(Facebook.Resource.DashboardInnerResources.DB_LITERAL_NEWS_FEED));
            Assert.False(string.IsNullOrEmpty(Facebook.Resource.DashboardMessageResources.DB_ERROR_UNKNOWN));
        }
    }
}
