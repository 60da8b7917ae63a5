/*
 * WPF user control whose content comes wholly from its XAML markup.
 */
using System.Windows.Controls;

namespace Menu.Views
{
    public partial class MenuPanelView : UserControl
    {
        public MenuPanelView()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }
    }
}
