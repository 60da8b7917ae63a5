/*
 * A modal window hosting a WinForms browser. On load, the browser goes to the Facebook
 * authorization page built from the app id and the permission list. Every navigated URL is tried
 * as an OAuth result: a successful result closes the dialog with true, a failed one closes it with
 * false, and a URL that does not parse leaves it open. After ShowDialog returns, the caller reads
 * FacebookOAuthResult.
 */
using System;
using System.Windows;
using Facebook.ViewModels;
using Facebook;
using System.Reflection;
using log4net;
using Facebook.Resource;

namespace Facebook.Views.Dialog
{
    /// <summary>
    /// FacebookからTokenを取得するダイアログを表示するビュークラスです。
    /// </summary>
    public partial class LoginDialog : Window
    {
        /// <summary>
        /// The logger is named after this dialog type.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string appID = "YOUR_APP_ID";
        private const string snsName = "Facebook";
        /// <summary>
        /// A comma-separated scope list, passed as-is to GetLoginUrl.
        /// </summary>
        private const string ExtendedPermissions = "user_about_me,publish_stream,read_stream,user_groups,publish_actions,user_likes";// アクセスを許可する権限

        /// <summary>
        /// Holds the result from the last URL that parsed, or null if the last navigated URL did
        /// not parse.
        /// </summary>
        public FacebookOAuthResult FacebookOAuthResult { get; private set; }

        public LoginDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ダイアログが表示された際の処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FacebookLoginDialog_Load(object sender, EventArgs e)
        {
            logger.Info("ログイン画面が表示されました。");

            // 認可画面表示URLを取得
            var loginUrl = DashboardBaseViewModel.GetLoginUrl(appID, ExtendedPermissions);
            // ブラウザにFacebookの認可画面を表示する
            this.webBrowser1.Navigate(loginUrl.AbsoluteUri);
        }

        /// <summary>
        /// ブラウザの遷移時の処理です。
        /// Facebook認可画面以外へ遷移した場合に、Access Tokenの発行チェックを行います。
        /// </summary>
        private void webBrowser1_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            FacebookOAuthResult outResult;
            // TryParse returns false for URLs that carry no OAuth result, such as the intermediate
            // pages of the login flow.
            if (FacebookOAuthResult.TryParse(e.Url, out outResult))
            {
                this.FacebookOAuthResult = outResult;
                // In WPF, setting DialogResult on a window opened with ShowDialog closes it and
                // makes ShowDialog return that value.
                if (this.FacebookOAuthResult.IsSuccess)
                {
                    // ステータスが200の時(AccessToken取得成功時)はダイアログ正常終了
                    this.DialogResult = true;
                }
                else
                {
                    // A parsed but failed result is logged as a warning, using the resource
                    // message.
                    logger.Warn(DashboardMessageResources.DB_ERROR_OAUTH);
                    // ステータスが200以外の時はキャンセル終了
                    this.DialogResult = false;
                }
            }
            else
            {
                // Cleared so that a result from an earlier page does not remain once a later URL
                // fails to parse.
                this.FacebookOAuthResult = null;
                return; // Tokenが取得できない場合はそのまま表示を継続する
            }
        }
    }
}
