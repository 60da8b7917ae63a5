/*
 * Tests how the menu panel's commands reach the message bus and the dialog channel, and how the
 * stack-file hand-off XML is written. A Listener registers attribute-wired handlers through an
 * EventSweep and records every message in arrival order. Each test detaches it with
 * LeaveEventListener in a finally block, so later tests do not receive its messages. Tests that
 * change the global store put the earlier value back in finally. The last-directory singleton is
 * captured at construction and written back in Dispose. The XML tests write into the base class's
 * dir folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Library;
using Dorbetra.Common.Library;
using Menu.ViewModels;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The desktop's menu as the program joins it, and the Cabinet hand-off XML of a stack file.
    /// Not run under Mono (no PresentationCore/PresentationFramework): MainWindowViewModel (field
    /// materialCollectionViewSource is a CollectionViewSource), every WindowContainerViewModel and so
    /// MaterialWindowFactory.Create (field visibilityStackFileItem is a Visibility), EntityMaterial (FlowDocument),
    /// DesktopModel, GroupModel and the stack-file export (EntityConfig's Color[]).
    /// </summary>
    public class DesktopViewModelsTests : TempFolderTests
    {
        /// <summary>
        /// The last-directory singleton lives for the whole process, so its path and its kind are
        /// captured before any test runs, letting Dispose restore both.
        /// </summary>
        private readonly string lastPath = LastDirectoryFile.Instance().LastPath();
        private readonly bool lastWasDirectory = LastDirectoryFile.Instance().IsDirectory;

        /// <summary>
        /// Restores the path with the setter that matches the captured kind (directory or file),
        /// and only then runs the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (lastWasDirectory)
            {
                LastDirectoryFile.Instance().SetDirectory(lastPath);
            }
            else
            {
                LastDirectoryFile.Instance().SetFile(lastPath);
            }
            base.Dispose();
        }

        /// <summary>Listens as MainWindowViewModel does, under the keys its handlers name.</summary>
        public class Listener
        {
            /// <summary>
            /// One sweep holds the registrations made by Construction and by DialogRecorder, so a
            /// single LeaveEventListener removes all of them.
            /// </summary>
            public readonly EventSweep Sweep = new EventSweep();
            public readonly List<MessageReceiveEventArgs> Received = new List<MessageReceiveEventArgs>();
            public readonly DialogRecorder Dialogs;

            public Listener()
            {
                // Registers this object's methods marked with CommunicationProxy under their keys,
                // tied to Sweep.
                CommunicationProxyAttribute.Construction(this, this.Sweep);
                this.Dialogs = new DialogRecorder(this.Sweep);
            }

            /// <summary>
            /// Both handlers append to the same list, so a test can check the order across keys:
            /// the create-window request first, the close-menu message second.
            /// </summary>
            [CommunicationProxy(CommunicationKeyEnum.CREATE_MATERIAL_WINDOW_COMMON)]
            public void CreateWindowMessageHandler(object sender, MessageReceiveEventArgs e) => this.Received.Add(e);

            [CommunicationProxy(CommunicationKeyEnum.CloseOperateMenuPanel)]
            public void CloseMenuHandler(object sender, MessageReceiveEventArgs e) => this.Received.Add(e);
        }

        [Fact]
        public void MemoCommand_PostsAMemoWindowRequestToTheCreateWindowHandler_ThenClosesTheMenu()
        {
            var listener = new Listener();
            try
            {
                // The assertions follow without pumping a dispatcher, so both posts must have
                // arrived by the time Execute returns.
                new MenuPanelViewModel().MenuMemoCommand.Execute();
            }
            finally
            {
                // Detaching in finally keeps this listener from catching later tests' messages,
                // even when Execute throws.
                listener.Sweep.LeaveEventListener();
            }

            // Index 0 carries a MaterialWindowCreateData of type MEMO, and index 1 is the
            // close-menu message with a null parameter.
            Assert.Equal(2, listener.Received.Count);
            var request = Assert.IsType<MaterialWindowCreateData>(listener.Received[0].Parameter);
            Assert.Equal(EntityMaterial.MaterialTypes.MEMO, request.Type);
            Assert.Null(listener.Received[1].Parameter);
        }

        [Fact]
        public void CreatingCommands_AreDisabledWhileTheDisplayIsUpdating()
        {
            var menu = new MenuPanelViewModel();
            // Reads the flag only if the key exists and otherwise defaults to false, so the
            // finally can put the store back as it was found.
            object started = GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.IS_DISPLAY_UPDATING)
                ? GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.IS_DISPLAY_UPDATING)
                : false;
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_DISPLAY_UPDATING, true);
            try
            {
                // While the flag is true, the memo, image and stack-file commands are disabled,
                // but MenuCabinetCommand stays enabled.
                Assert.False(menu.MenuMemoCommand.CanExecute);
                Assert.False(menu.MenuImageCommand.CanExecute);
                Assert.False(menu.MenuStackfileCommand.CanExecute);
                Assert.True(menu.MenuCabinetCommand.CanExecute);
                // Clearing the flag re-enables the same instance's memo command, so CanExecute is
                // read from the global store on each call.
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_DISPLAY_UPDATING, false);
                Assert.True(menu.MenuMemoCommand.CanExecute);
            }
            finally
            {
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_DISPLAY_UPDATING, started);
            }
        }

        [Fact]
        public void CabinetCommand_WithoutTheCabinetInstalled_ShowsM00001_WithButtonsHiddenForIB()
        {
            var listener = new Listener();
            // A fresh RegistryEntity replaces the global registry so ProductType can be switched
            // between the two executes; the finally restores the old registry.
            var registry = new RegistryEntity();
            object started = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Registry);
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.Registry, registry);
            try
            {
                var menu = new MenuPanelViewModel();
                // The same menu runs twice, first as Domestic and then as IB, which gives two
                // dialogs in that order.
                registry.MagicDestkop.ProductType = ProductType.Domestic;
                menu.MenuCabinetCommand.Execute();
                registry.MagicDestkop.ProductType = ProductType.IB;
                menu.MenuCabinetCommand.Execute();
            }
            finally
            {
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.Registry, started);
                listener.Sweep.LeaveEventListener();
            }

            // Each dialog message's Parameter is a DialogInfo. Both carry key M00001; the first
            // uses OKOnly and the second HideAllButton.
            var shown = listener.Dialogs.Received.ConvertAll(e => (MDCommonDialog.DialogInfo)e.Parameter);
            Assert.Equal(2, shown.Count);
            Assert.All(shown, info => Assert.Equal("M00001", info.MessageKey));
            Assert.Equal(MDCommonDialog.DialogButtonType.OKOnly, shown[0].Button);
            Assert.Equal(MDCommonDialog.DialogButtonType.HideAllButton, shown[1].Button);
        }

        /// <summary>
        /// The files and file elements are looked up in this namespace, while the title and the ss*
        /// attributes are read unqualified.
        /// </summary>
        private static readonly XNamespace Raku2 = "http://www.teldanex.co.jp/raku2/";

        // The stack file's hand-off to the Cabinet, as MainWindowViewModel.CreateRk2SmartXmlFile joins it:
        // the stack file's files, their extra info and title, written into the stack folder.
        [Fact]
        public void CreateRk2SmartXml_WritesOutputFilesXml_WithTheTitleAndTheFilesInOrder()
        {
            var files = new List<string> { @"image\a.jpg", @"memo\b.rtf" };
            var info = new List<EntityOutputStackfile.MaterialExInfo>
            {
                new EntityOutputStackfile.MaterialExInfo { title = "A" },
                new EntityOutputStackfile.MaterialExInfo(),
            };

            // Returns the path it wrote, OutputFiles.xml inside the given folder.
            string path = EntityUtility.CreateRk2SmartXml(files, info, "Stack 1", dir);

            Assert.Equal(Path.Combine(dir, "OutputFiles.xml"), path);
            // Expected layout: root, then files, which holds impinfo/idx with the title and one
            // file element per path, in list order.
            XElement list = XDocument.Load(path).Root.Element(Raku2 + "files");
            Assert.Equal("Stack 1", (string)list.Element(Raku2 + "impinfo").Element(Raku2 + "idx"));
            var written = list.Elements(Raku2 + "file").ToList();
            Assert.Equal(files, written.Select(f => f.Value));
            Assert.Equal("A", (string)written[0].Attribute("title"));
            // A MaterialExInfo with no title set yields a file element with no attributes at all.
            Assert.Empty(written[1].Attributes());
        }

        [Fact]
        public void CreateRk2SmartXml_PointsScanSnapInfoIntoTheFilesFolderForPdfs_AndTheImageFolderOtherwise()
        {
            // The uppercase .PDF still takes the files-folder branch, so the extension match
            // ignores case.
            var files = new List<string> { @"files\scan.PDF", @"image\scan.jpg" };
            var info = new List<EntityOutputStackfile.MaterialExInfo>
            {
                new EntityOutputStackfile.MaterialExInfo { hasScanSnapKeywordData = true, resultIniDir = "Ss1" },
                new EntityOutputStackfile.MaterialExInfo { hasScanSnapRawData = true, resultIniDir = "Ss2" },
            };

            var written = XDocument.Load(EntityUtility.CreateRk2SmartXml(files, info, "t", dir))
                .Descendants(Raku2 + "file").ToList();

            // ssinfopath joins the file's top folder, resultIniDir and ScanResult.ini:
            // files\Ss1\ScanResult.ini for the PDF and image\Ss2\ScanResult.ini for the jpg.
            // Keyword data sets only sskeywordinfo, and raw data sets ssbookinfo.
            Assert.Equal(@"files\Ss1\ScanResult.ini", (string)written[0].Attribute("ssinfopath"));
            Assert.Equal("true", (string)written[0].Attribute("sskeywordinfo"));
            Assert.Null(written[0].Attribute("ssbookinfo"));
            Assert.Equal(@"image\Ss2\ScanResult.ini", (string)written[1].Attribute("ssinfopath"));
            Assert.Equal("true", (string)written[1].Attribute("ssbookinfo"));
        }
    }
}
