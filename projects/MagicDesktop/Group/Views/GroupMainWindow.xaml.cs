/*
 * Code-behind that passes the control's Loaded, DragEnter and DragLeave events to commands on its
 * GroupMainWindowViewModel. DragEnter sends true and DragLeave sends false to one DragCommand.
 */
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
            // Each handler below casts DataContext directly to GroupMainWindowViewModel, so a
            // DataContext of any other type makes the cast throw when the event fires.
            this.InitializeComponent();
        }

        /// <summary>
        /// 表示時にグループ一覧を読み込む（GroupMainWindowViewModel.LoadedCommand）
        /// </summary>
        private void userControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((Group.ViewModels.GroupMainWindowViewModel)this.DataContext).LoadedCommand.Execute();
        }

        /// <summary>
        /// グループの並べ替え中（GroupMainWindowViewModel.DragCommand）
        /// </summary>
        private void groupPanel_DragEnter(object sender, DragEventArgs e)
        {
            ((Group.ViewModels.GroupMainWindowViewModel)this.DataContext).DragCommand.Execute(true);
        }

        /// <summary>
        /// Sends false to the command that DragEnter sends true to, so the two calls bracket a drag
        /// over the panel.
        /// </summary>
        private void groupPanel_DragLeave(object sender, DragEventArgs e)
        {
            ((Group.ViewModels.GroupMainWindowViewModel)this.DataContext).DragCommand.Execute(false);
        }
    }

    public class NamespaceDoc
    {
    }
}
