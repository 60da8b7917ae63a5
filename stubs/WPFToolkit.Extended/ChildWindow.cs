// Stand-in for the Extended WPF Toolkit 1.x ChildWindow (not served by NuGet): only the members Program calls.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    /// <summary>Whether a ChildWindow is shown.</summary>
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

    /// <summary>A window shown inside its parent element: visible while WindowState is Open.</summary>
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState", typeof(WindowState), typeof(ChildWindow),
            new FrameworkPropertyMetadata(WindowState.Closed, OnWindowStateChanged));

        public static readonly DependencyProperty WindowStartupLocationProperty =
            DependencyProperty.Register("WindowStartupLocation", typeof(WindowStartupLocation), typeof(ChildWindow),
            new FrameworkPropertyMetadata(WindowStartupLocation.Manual));

        static ChildWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(typeof(ChildWindow)));
            VisibilityProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(Visibility.Collapsed));
        }

        public WindowState WindowState
        {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        public WindowStartupLocation WindowStartupLocation
        {
            get { return (WindowStartupLocation)GetValue(WindowStartupLocationProperty); }
            set { SetValue(WindowStartupLocationProperty, value); }
        }

        public void Show()
        {
            WindowState = WindowState.Open;
        }

        public void Close()
        {
            WindowState = WindowState.Closed;
        }

        private static void OnWindowStateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var window = (ChildWindow)obj;
            if ((WindowState)e.NewValue == WindowState.Open)
            {
                window.Visibility = Visibility.Visible;
                window.Focus();
            }
            else
            {
                window.Visibility = Visibility.Collapsed;
            }
        }
    }
}
