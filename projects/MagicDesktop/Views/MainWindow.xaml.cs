/*
 * Main window code-behind plus a template selector for the desktop's window containers. The window
 * intercepts Closing and routes the close request to the view model's CloseCancelCommand. It lets
 * the window actually close only after the view model reports that its close handling has ended.
 * The selector maps each container view model type to a DataTemplate resource looked up from the
 * container element.
 */
using System.Windows;
using System.Windows.Controls;
using Desktop.ViewModels.Windows;
using Artefact;

using _selmeTro.Common.Wpf.Manager;
using People.ViewModels;
using log4net;

namespace Desktop.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            this.Closing += this.MainWindow_Closing;
        }

        /// <summary>
        /// 閉じる操作は終了処理（CloseCancelCommand）に任せ、終了処理が完了するまでは閉じない
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var viewModel = this.DataContext as Desktop.ViewModels.MainWindowViewModel;
            // With no MainWindowViewModel as DataContext the close goes ahead; otherwise each
            // close attempt is cancelled and the command is run again, until GetIsCloseCancelEnd
            // returns true.
            if (viewModel != null && !viewModel.GetIsCloseCancelEnd())
            {
                e.Cancel = true;
                viewModel.CloseCancelCommand.Execute();
            }
        }
    }

    /// <summary>
    /// ウインドウコンテナのテンプレート選択
    /// </summary>
    public class WindowContainerDesktopStyleTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// 表示するアイテムに応じたテンプレートを返す
        /// </summary>
        /// <param name="item">アイテム</param>
        /// <param name="container">コンテナ</param>
        /// <returns>データテンプレート</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = null;
            FrameworkElement element = container as FrameworkElement;

            // The checks run in order, so an item matching several types gets the first template;
            // FindResource searches upward from the container and throws if the key is missing.
            if (item is ImageviewerContainerViewModel)
            {
                template = element.FindResource("ImageviewerContainerWindowTemplate") as DataTemplate;
            }
            else if (item is MemopadContainerViewModel)
            {
                template = element.FindResource("MemopadContainerWindowTemplate") as DataTemplate;
            }
            else if (item is StackfileContainerViewModel)
            {
                template = element.FindResource("StackfileContainerWindowTemplate") as DataTemplate;
            }
            else if (item is PDFViewerViewModel)
            {
                template = element.FindResource("PDFViewerWindowTemplate") as DataTemplate;
            }
            else if (item is FileContainerViewModel)
            {
                template = element.FindResource("FileContainerWindowTemplate") as DataTemplate;
            }

            // Null for any other item type, which leaves the choice of template to WPF.
            return template;
        }
    }
    
}
