// Stand-in for the Extended WPF Toolkit 1.x ChildWindow (not served by NuGet): only the members Program calls.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    /// <summary>Whether a ChildWindow is to be shown (the state the product's dialog messages carry).</summary>
    public enum WindowState
    {
        Closed,
        Open
    }

    /// <summary>Where a ChildWindow is placed inside its parent when shown.</summary>
    public enum WindowStartupLocation
    {
        Center,
        Manual
    }

    /// <summary>A window shown inside its parent element: visible from Show to Close.</summary>
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty WindowStartupLocationProperty =
            DependencyProperty.Register("WindowStartupLocation", typeof(WindowStartupLocation), typeof(ChildWindow),
            new FrameworkPropertyMetadata(WindowStartupLocation.Manual));

        static ChildWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(typeof(ChildWindow)));
            VisibilityProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(Visibility.Collapsed));
        }

        public WindowStartupLocation WindowStartupLocation
        {
            get { return (WindowStartupLocation)GetValue(WindowStartupLocationProperty); }
            set { SetValue(WindowStartupLocationProperty, value); }
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
            Focus();
        }

        public void Close()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
