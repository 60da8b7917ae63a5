/*
 * A dashboard view, published to MEF as an IDashboardSNSPlugin, that lets the user log in to
 * Facebook in one of two ways: through the modal LoginDialog or through an embedded browser whose
 * navigations are checked for a token. Either way, the access token goes to the
 * DashboardBaseViewModel held in DataContext, and then the static LoadNewsFeed is called. When the
 * control loads, it runs the view model's LoadedCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Facebook.ViewModels;
using Facebook.Views.Dialog;
using Common.Library;
using System.Reflection;
using log4net;
using System.ComponentModel.Composition;

namespace Facebook.Views
{
    /// <summary>
    /// 「Home」ダッシュボードを表示するビュークラスです。
    /// </summary>
    [Export(typeof(IDashboardSNSPlugin))]
    public partial class DashboardBaseView : UserControl, IDashboardSNSPlugin
    {
        /// <summary>
        /// The logger takes the declaring type's name, so log lines show this view as their source.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Uri loginUrl;

        public DashboardBaseView()
        {
            // Builds the XAML tree, which creates named elements such as button_Newsfeed that the
            // handlers below use.
            this.InitializeComponent();
        }
        #region Event
        /// <summary>
        /// ボタンclick時に、Newsfeed表示処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.Info("[ダッシュボード]：ログインボタン押下");
            // Focus moves to the newsfeed button before the modal dialog takes over input.
            button_Newsfeed.Focus();
            LoginDialog dlg = new LoginDialog();
            // The main window is set as the owner so the dialog stays tied to it.
            dlg.Owner = Application.Current.MainWindow;
            // ShowDialog blocks until the dialog sets DialogResult; LoginDialog sets it to true
            // only when the parsed OAuth result reports success.
            dlg.ShowDialog();
            if (dlg.DialogResult.Value)
            {
                (this.DataContext as DashboardBaseViewModel).SaveAccessToken(dlg.FacebookOAuthResult.AccessToken);
                // The token is saved first and the feed is loaded afterwards, in the same order as
                // the browser path below.
                DashboardBaseViewModel.LoadNewsFeed();
            }
        }
        /// <summary>
        /// The DataContext must already be a DashboardBaseViewModel when Loaded fires; the command
        /// runs with a null parameter.
        /// </summary>
        private void userControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.DataContext as DashboardBaseViewModel).LoadedCommand.Execute(null);
        }
        private void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            // The WinForms browser event is handled by queuing the work on this control's WPF
            // Dispatcher, and the handler returns at once.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    string tempAccessToken = DashboardBaseViewModel.CheckLogin(e.Url);

                    // CheckLogin gives null when the navigated URL carries no token; then nothing
                    // happens and the browser keeps its page.
                    if (tempAccessToken != null)
                    {
                        (this.DataContext as DashboardBaseViewModel).SaveAccessToken(tempAccessToken);
                        DashboardBaseViewModel.LoadNewsFeed();
                    }
                }));
        }
        #endregion
    }
}
