using System.Windows;
using System.Windows.Controls;

namespace Desktop.Views.SplashWindow
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
	public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
