using System.Windows.Controls;

namespace People.Views
{
    /// <summary>
    /// Interaction logic for PeoplePanelView.xaml
    /// </summary>
    public partial class PeoplePanelView : UserControl
    {
        public PeoplePanelView()
        {
            // Loads the XAML markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
