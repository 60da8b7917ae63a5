using Microsoft.Windows.Controls;

namespace Desktop.Views.Dialog
{
    /// <summary>
    /// 共通ダイアログ（CommonDialogViewModel を DataContext に持つ）
    /// </summary>
    public partial class CommonDialogView : ChildWindow
    {
        public CommonDialogView()
        {
            this.InitializeComponent();
        }
    }
}
