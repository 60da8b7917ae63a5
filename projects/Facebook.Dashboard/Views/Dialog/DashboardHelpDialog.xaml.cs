/*
 * Code-behind for the help dialog ChildWindow; ChildWindowInteractionMessageAction shows it with a
 * DashboardHelpDialogViewModel expected as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Windows.Controls;

namespace Facebook.Views.Dialog
{
    /// <summary>
    /// ダッシュボード ヘルプダイアログの ビューサイドのオブジェクトです。
    /// </summary>
    public partial class DashboardHelpDialog : ChildWindow
    {
        public DashboardHelpDialog()
        {
            this.InitializeComponent();
        }
    }
}
