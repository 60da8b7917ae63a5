using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;

using Common.Library;
using Group.Views.Controls;

namespace Group.Views
{
    public partial class GroupMainWindow : UserControl
    {
        public GroupMainWindow()
        {
            this.InitializeComponent();
        }
    }

    public class NamespaceDoc
    {
    }
}
