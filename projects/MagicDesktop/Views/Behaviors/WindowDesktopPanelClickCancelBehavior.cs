/*
 * Attached to a WindowDesktopPanel, this behavior swallows left-button and touch presses whose
 * original source is a ScrollViewer, such as the panel's bare background. OnAttached registers two
 * tunnelling (Preview) handlers through one EventSweep, and OnDetaching releases them through the
 * same EventSweep, so registration and release stay paired across those two overrides.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using _selmeTro.Common.Wpf.Utility;

namespace Desktop.Views.Behaviors
{
    /// <summary>
    /// WindowDesktopPanelにバインドされるビヘイビア。
    /// WindowDsektopPanelがクリックされるとき、ScrollViewerが
    /// クリックされたならば、該当イベントをキャンセルする。
    /// </summary>
    class WindowDesktopPanelClickCancelBehavior : System.Windows.Interactivity.Behavior<Desktop.Views.Windows.WindowDesktopPanel>
    {
        private EventSweep esweep = new EventSweep();
        
        public WindowDesktopPanelClickCancelBehavior()
        {
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            esweep.EntryEventListener(
                this.AssociatedObject, "PreviewMouseLeftButtonDown",
                new MouseButtonEventHandler(AssociatedObject_PreviewMouseLeftButtonDown));
            esweep.EntryEventListener(
                this.AssociatedObject, "PreviewTouchDown",
                new EventHandler<TouchEventArgs>(AssociatedObject_PreviewTouchDown));
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            esweep.LeaveEventListener();
        }

        private void AssociatedObject_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.ScrollViewer)
            {
                // Marking the tunnelling event handled makes WPF raise the matching bubbling event
                // already handled, so ordinary handlers further along the route skip this press.
                e.Handled = true;
            }
        }


        private void AssociatedObject_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.ScrollViewer)
            {
                // Touch follows the same rule; presses whose original source is any other element
                // pass through unchanged.
                e.Handled = true;
            }
        }
    }
}
