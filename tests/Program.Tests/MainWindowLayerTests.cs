using System.Collections.Generic;
using Common.Library;
using Menu.ViewModels;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The main window's layers as the program joins them. MainWindowViewModel, GroupMainWindowViewModel (a Brush list)
    /// and the toast view models (Visibility) load WPF types and are not run under Mono.
    /// </summary>
    public class MainWindowLayerTests
    {
        /// <summary>Listens as MainWindowViewModel.MenuVisibilityStatusHandler does.</summary>
        public class MenuListener
        {
            public readonly EventSweep Sweep = new EventSweep();
            public readonly List<object> Values = new List<object>();

            public MenuListener()
            {
                // This registers the handler below. The sweep is left in finally so the listener
                // stops receiving even if the command throws.
                GlobalVariableManagerAttribute.Construction(this, this.Sweep);
            }

            [GlobalVariableManager(GlobalVariableKeyEnum.MENU_VISIBILITY_STATUS)]
            public void MenuVisibilityStatusHandler(object sender, PropertyChangeEventArgs e)
                => this.Values.Add(GlobalVariableManager.Instance.GetValue(e.Key));
        }

        [Fact]
        public void MenuCloseCommand_ClosesTheMenuThroughTheKeyTheMainWindowHears()
        {
            var listener = new MenuListener();
            try
            {
                new MenuPanelViewModel().MenuPanelCloseCommand.Execute();
            }
            finally
            {
                listener.Sweep.LeaveEventListener();
            }

            // Exactly one notification must arrive, with the stored value true.
            Assert.Equal(new object[] { true }, listener.Values);
        }
    }
}
