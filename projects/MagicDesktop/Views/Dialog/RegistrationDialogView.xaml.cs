/*
 * Code-behind for the registration dialog, a ChildWindow whose constructor only loads its XAML
 * through InitializeComponent.
 */
using Microsoft.Windows.Controls;

namespace Desktop.Views.Dialog
{
    /// <summary>
    /// RegistrationDialogView.xaml の相互作用ロジック
    /// </summary>
    public partial class RegistrationDialogView : ChildWindow
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RegistrationDialogView()
        {
            this.InitializeComponent();
        }
    }
}
