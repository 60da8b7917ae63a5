using Common.Library;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The start and what the user makes surviving a restart: a whole value set on the global store reaching
    /// the handler that saves it, the saved paths under the data folder, the update address.
    /// </summary>
    public class StartAndSaveTests
    {
        /// <summary>The handlers read e.Parent, as MainWindowViewModel's ChangeUserConfig does to save the user config.</summary>
        [Fact]
        public void WholeValueSetReachesItsHandlerAsTheEntityToSave()
        {
            var sweep = new EventSweep();
            var receiver = new FrameworkTests.Receiver(sweep);
            var entity = new BusyCountdownIndicatorEntity();

            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR, entity);
            sweep.LeaveEventListener();

            // Other changes may be recorded as well; pick the one carrying this entity.
            var change = Assert.Single(receiver.Changes, c => c.Latest == entity);
            Assert.Same(entity, change.Parent as BusyCountdownIndicatorEntity);
            Assert.Same(entity, change.Latest);
            // A whole-value set names no single property, so a property check is false.
            Assert.False(change.IsCheckProperty(() => entity.IsBusyCountdownIndicator));
        }

        [Fact]
        public void SavedPathIsRelativeToTheDataFolderAndComesBackWhole()
        {
            // AppTempPath must end with a separator for this sum to give a valid path.
            string absolute = EntityUtility.AppTempPath + @"image\picture.png";

            string relative = EntityUtility.ConvertRelativePath(absolute);

            // The relative form starts with ".\" and turns back into exactly the same absolute
            // path.
            Assert.Equal(@".\image\picture.png", relative);
            Assert.Equal(absolute, EntityUtility.ConvertAbsolutePath(relative));
        }

        [Fact]
        public void StartChecksForUpdatesAtTheAddressMagicUpdateReads()
        {
            // Both resource copies must hold the same address, or the start and MagicUpdate would
            // check different places.
            Assert.Equal(TELDANEX.Raku2.Resources.Resources.MagicDesktopUpdateXml, _Application.Resource.Properties.Resource.MagicDesktopUpdateXml);
        }
    }
}
