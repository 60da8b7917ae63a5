/*
 * Shows the update description from the resources and waits for the user to confirm. The install
 * button returns true so MainWindow checks for running instances and starts the installer. The
 * info button opens MainWindow.Html, taken from the update XML, through the shell.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using TELDANEX.Raku2.Setting;

namespace TELDANEX.MagicUpdate.Update
{
    /// <summary>
    /// Rk2InstallDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class Rk2InstallDialog : Window
    {
        public Rk2InstallDialog()
        {
            InitializeComponent();
        }

        #region "Window_Loaded"
        /// <summary>
        /// 更新内容テキスト表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AppSetting.InfoLogStart(MethodBase.GetCurrentMethod());
            string updateString = TELDANEX.Raku2.Resources.Resources.UPD_INS_INFO;
            // The resource stores a literal backslash-r-backslash-n, which is converted to a real
            // line break for display.
            updateString = updateString.Replace("\\r\\n", "\r\n");

            textBlockInfo.Text = updateString;
            AppSetting.InfoLogEnd(MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// OKボタンクリック時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonInstall_Click(object sender, RoutedEventArgs e)
        {
            AppSetting.InfoLogStart(MethodBase.GetCurrentMethod());
            // The true result is the only one that makes MainWindow continue to ActiveCheck.
            this.DialogResult = true;
            this.Close();
            AppSetting.InfoLogEnd(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// 詳細情報ボタンクリック時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonInfo_Click(object sender, RoutedEventArgs e)
        {
            AppSetting.InfoLogStart(MethodBase.GetCurrentMethod());
            // Leaves the dialog open, so the user can still install afterwards.
            System.Diagnostics.Process.Start(MainWindow.Html);
            AppSetting.InfoLogEnd(MethodBase.GetCurrentMethod());
        }
    }
}
