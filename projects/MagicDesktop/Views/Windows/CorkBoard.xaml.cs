/*
 * Code-behind for the CorkBoard user control; it adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using selmeTro.Common.Library.Utility;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Desktop.ViewModels;
using Desktop.ViewModels.Windows;
using System.Windows.Interactivity;

namespace Desktop.Views.Windows
{
    /// <summary>
    /// Interaction logic for CorkBoard.xaml
    /// </summary>
	public partial class CorkBoard : UserControl
    {
        public CorkBoard()
        {
            // Loads the paired XAML, which supplies all layout, bindings and behaviors.
            InitializeComponent();
        }
    }
}
