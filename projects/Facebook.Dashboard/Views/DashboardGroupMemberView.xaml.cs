/*
 * Code-behind for the group member dashboard; it only builds the control's XAML content.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Facebook.Views
{
    /// <summary>
    /// グループメンバー ダッシュボード ビュー側のイベント処理を行います。
    /// </summary>
    public partial class DashboardGroupMemberView : UserControl
    {
        public DashboardGroupMemberView()
        {
            this.InitializeComponent();
        }
    }
}
