using System.Collections.Generic;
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
        /// <summary>Listens as MainWindowViewModel's ChangeUserConfig / BusyCountdownIndicatorHandler do: reads e.Parent.</summary>
        public class Receiver
        {
            public readonly List<PropertyChangeEventArgs> Changes = new List<PropertyChangeEventArgs>();

            public Receiver(EventSweep sweep)
            {
                GlobalVariableManagerAttribute.Construction(this, sweep);
            }

            [GlobalVariableManager(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR)]
            public void BusyCountdownIndicatorHandler(object sender, PropertyChangeEventArgs e) => this.Changes.Add(e);
        }

        [Fact]
        public void WholeValueSetReachesItsHandlerAsTheEntityToSave()
        {
            var sweep = new EventSweep();
            var receiver = new Receiver(sweep);
            var entity = new BusyCountdownIndicatorEntity();

            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR, entity);
            sweep.LeaveEventListener();

            var change = Assert.Single(receiver.Changes);
            Assert.Same(entity, change.Parent as BusyCountdownIndicatorEntity);
            Assert.Same(entity, change.Latest);
            Assert.False(change.IsCheckProperty(() => entity.IsBusyCountdownIndicator));
        }

        [Fact]
        public void SavedPathIsRelativeToTheDataFolderAndComesBackWhole()
        {
            string absolute = EntityUtility.AppTempPath + @"image\picture.png";

            string relative = EntityUtility.ConvertRelativePath(absolute);

            Assert.Equal(@".\image\picture.png", relative);
            Assert.Equal(absolute, EntityUtility.ConvertAbsolutePath(relative));
        }

        [Fact]
        public void StartChecksForUpdatesAtTheAddressMagicUpdateReads()
        {
            Assert.Equal(TELDANEX.Raku2.Resources.Resources.MagicDesktopUpdateXml, _Application.Resource.Properties.Resource.MagicDesktopUpdateXml);
        }
    }
}
