/*
 * Runs the dashboard panel. It owns three child view models (news feed, groups, group members),
 * four flags that choose which view is visible, and lazily built commands for the panel's buttons.
 * Handlers marked with message attributes are set up in the constructor with a shared EventSweep.
 * They switch views, pass like, comment and member requests to the child models, and turn help on
 * or off. Loaded fills FacebookCommonModel.dashboardXml, the cached Dashboard.XML root; until that
 * is set, SaveAccessToken and SetHelpDisplayConfig write nothing and GetHelpDisplay returns false.
 * Static helpers give callers without an instance the login URL, a login check and a way to
 * request the news feed.
 */
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Mvvm;
using Facebook.Models;
using Facebook.Resource;
using Facebook.ViewModels;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Facebook.ViewModels
{
    ///=========================================================================
    /// <summary>
    /// ダッシュボードのViewModelクラス
    /// </summary>	
    ///=========================================================================
    public class DashboardBaseViewModel : ViewModelBase, IDragPositionChangedReceivable
    {
        /// <summary>
        /// ロガーの取得
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        ///=========================================================================
        /// <summary>
        /// SNSごとに異なる情報
        /// </summary>	
        ///=========================================================================
        #region SNSごとに異なる情報
        // パーミッション情報　投稿するにはパブリッシュパーミッションが必要
        public const string appID = "YOUR_FACEBOOK_APP_ID";
        /// <summary>
        /// Key compared with EntityDashboard.SNSName whenever Dashboard.XML entries are searched,
        /// and written into the default entry that Loaded creates. The comparison is exact and
        /// case-sensitive, so only entries with this exact value are read or updated.
        /// </summary>
        public const string snsName = "Facebook";

        /// <summary>
        /// File name given to the news feed model's serializer for every load and save of the
        /// dashboard settings in this class.
        /// </summary>
        private const string DashBoardFileName = "Dashboard.XML";

        /// <summary>
        /// Comma-separated permission list with no spaces. GetLoginUrl() passes it, together with
        /// the app ID constant, to FacebookCommonModel.GetLoginUrl.
        /// </summary>
        public const string extendedPermissions = "user_about_me," +/* マイデータ */
                                                  "publish_stream," +
                                                  "read_stream," + /* ウォール */
                                                  "user_groups," + /* グループ */
                                                  "publish_actions," + /* いいね・コメント */
                                                  "user_likes";
        #endregion

        /// <summary>
        /// Passed, with this instance, to both attribute Construction calls in the constructor,
        /// which set up the attribute-marked handlers below.
        /// </summary>
        private EventSweep eventSweep;

        private string logInUserName;
        
        /// <summary>
        /// 初回起動時の表示はマイデータではないのでfalse
        /// </summary>
        private bool firstViewFlag = true;

        /// <summary>
        /// The three child view models are created with their fields. They are replaced only
        /// through their setters, which the constructor's change callbacks call with the sender.
        /// Unlike the flags below, these setters raise no PropertyChanged, so a binding sees a new
        /// instance only if something else notifies it.
        /// </summary>
        private DashboardNewsFeedViewModel newsFeedViewModel = new DashboardNewsFeedViewModel();
        public DashboardNewsFeedViewModel NewsFeedViewModel
        {
            get { return newsFeedViewModel; }
            set
            {
                if (newsFeedViewModel == value)
                    return;
                newsFeedViewModel = value;
            }
        }

        private DashboardGroupBaseViewModel groupBaseViewModel = new DashboardGroupBaseViewModel();
        public DashboardGroupBaseViewModel GroupBaseViewModel
        {
            get { return groupBaseViewModel; }
            set
            {
                if (groupBaseViewModel == value)
                    return;
                groupBaseViewModel = value;
            }
        }

        private DashboardGroupMemberBaseViewModel groupMemberBaseViewModel = new DashboardGroupMemberBaseViewModel();
        public DashboardGroupMemberBaseViewModel GroupMemberBaseViewModel
        {
            get { return groupMemberBaseViewModel; }
            set
            {
                if (groupMemberBaseViewModel == value)
                    return;
                groupMemberBaseViewModel = value;
            }
        }

        /// <summary>
        /// SNSユーザー名
        /// </summary>
        public string LogInUserName
        {
            get
            { return logInUserName; }
            set
            {
                // Equal strings return before PropertyChanged is raised, so a repeated user name
                // message with the same text causes no update.
                if (logInUserName == value)
                    return;
                logInUserName = value;
                RaisePropertyChanged(() => LogInUserName);
            }
        }

        /// <summary>
        /// These four flags choose the visible view. Most view-switching methods set all four so
        /// that exactly one is true. The member request is the exception: it turns on the member
        /// view and turns off only the group view. The account view shows first because this flag
        /// starts true.
        /// </summary>
        private bool isVisibleAssount = true;
        public bool IsVisibleAssount
        {
            get
            { return isVisibleAssount; }
            set
            {
                if (isVisibleAssount == value)
                    return;
                isVisibleAssount = value;
                RaisePropertyChanged(() => IsVisibleAssount);
            }
        }

        private bool isVisibleNewsfeed;
        public bool IsVisibleNewsfeed
        {
            get
            { return isVisibleNewsfeed; }
            set
            {
                if (isVisibleNewsfeed == value)
                    return;
                isVisibleNewsfeed = value;
                RaisePropertyChanged(() => IsVisibleNewsfeed);
            }
        }

        private bool isVisibleGroup;
        public bool IsVisibleGroup
        {
            get
            { return isVisibleGroup; }
            set
            {
                if (isVisibleGroup == value)
                    return;
                isVisibleGroup = value;
                RaisePropertyChanged(() => IsVisibleGroup);
            }
        }

        private bool isVisibleGroupMember;
        public bool IsVisibleGroupMember
        {
            get
            { return isVisibleGroupMember; }
            set
            {
                if (isVisibleGroupMember == value)
                    return;
                isVisibleGroupMember = value;
                RaisePropertyChanged(() => IsVisibleGroupMember);
            }
        }

        #region PushNewsFeedButtonCommand
        /// <summary>
        /// Each command is built on first read and then cached, so every binding gets the same
        /// instance, wired to the matching Push method.
        /// </summary>
        private ViewModelCommand pushNewsFeedButtonCommand;
        public ViewModelCommand PushNewsFeedButtonCommand
        {
            get
            {  
                if (pushNewsFeedButtonCommand == null)
                {
                    pushNewsFeedButtonCommand = new ViewModelCommand(PushNewsFeedButton);
                }
                return pushNewsFeedButtonCommand;
            }
        }
        #endregion

        #region PushGroupButtonCommand
        private ViewModelCommand pushGroupButtonCommand;
        public ViewModelCommand PushGroupButtonCommand
        {
            get
            {  
                if (pushGroupButtonCommand == null)
                {
                    pushGroupButtonCommand = new ViewModelCommand(PushGroupButton);
                }
                return pushGroupButtonCommand;
            }
        }
        #endregion

        #region PushAccountButtonCommand
        private ViewModelCommand pushAccountButtonCommand;
        public ViewModelCommand PushAccountButtonCommand
        {
            get
            {  
                if (pushAccountButtonCommand == null)
                {
                    pushAccountButtonCommand = new ViewModelCommand(PushAccountButton);
                }
                return pushAccountButtonCommand;
            }
        }
        #endregion

        #region PushLoginButtonCommand
        private ViewModelCommand pushLoginButtonCommand;
        public ViewModelCommand PushLoginButtonCommand
        {
            get
            {  
                if (pushLoginButtonCommand == null)
                {
                    pushLoginButtonCommand = new ViewModelCommand(PushLoginButton);
                }
                return pushLoginButtonCommand;
            }
        }
        #endregion

        #region LoadedCommand
        /// <summary>
        /// Takes a string parameter from the view and passes it to Loaded, which does not use it.
        /// </summary>
        private ListenerCommand<string> loadedCommand;
        public ListenerCommand<string> LoadedCommand
        {
            get
            {
                if (loadedCommand == null)
                {
                    loadedCommand = new ListenerCommand<string>(Loaded);
                }
                return loadedCommand;
            }
        }
        #endregion

        #region PanelClosedCommand
        /// <summary>
        /// Runs PanelClosed, which hides the panel through the IS_OPEN_DASHBOARD global.
        /// </summary>
        private ViewModelCommand panelClosedCommand;
        public ViewModelCommand PanelClosedCommand
        {
            get
            {
                if (panelClosedCommand == null)
                {
                    panelClosedCommand = new ViewModelCommand(PanelClosed);
                }
                return panelClosedCommand;
            }
        }
        #endregion

        ///=========================================================================
        /// <summary>
        /// コンストラクタ
        /// </summary>	
        ///=========================================================================
        public DashboardBaseViewModel()
        {
            // The EventSweep must exist before the two Construction calls receive it.
            eventSweep = new EventSweep();

            //Attribute属性によるメッセージ受信用オブジェクト生成、追加
            GlobalVariableManagerAttribute.Construction(this, eventSweep);
            //Attribute属性によるCommunicationProxyのメッセージ受信用オブジェクト生成、追加
            CommunicationProxyAttribute.Construction(this, eventSweep);
            // SOFTWARE_RESTING is reset before Loaded reads it. A fresh instance therefore takes
            // the create-or-read paths there, unless other code sets the value to true in between.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.SOFTWARE_RESTING, false);

            // Registers this instance for drag updates, which arrive at UpdatePosition.
            DragPositionReceiver.AddReceivable(this);

            // バインド用
            NewsFeedViewModel.BindNotifyChanged(this, (sender, e) => NewsFeedViewModel = sender as DashboardNewsFeedViewModel);
            // When the group list model reports a change, the property is reassigned and the news
            // feed's group selector is rebuilt from the current groups. The setter's same-instance
            // check makes the reassignment do nothing when the sender is already the held
            // instance.
            GroupBaseViewModel.BindNotifyChanged(this, (sender, e) =>
                {
                    GroupBaseViewModel = sender as DashboardGroupBaseViewModel;
                    CreateGroupSelecter(GroupBaseViewModel);
                });
            // For the member view model the callback only reassigns the property; nothing else is
            // rebuilt.
            GroupMemberBaseViewModel.BindNotifyChanged(this, (sender, e) => GroupMemberBaseViewModel = sender as DashboardGroupMemberBaseViewModel);
        }

        ///=========================================================================
        /// <summary>
        /// 初期化
        /// </summary>
        ///=========================================================================
        public void Loaded(string parameter)
        {
            // Loads SNSGroup.XML and Dashboard.XML into the shared static fields on
            // FacebookCommonModel. While SOFTWARE_RESTING is false, a file that fails to load is
            // replaced at once by a new root, which is saved immediately. A Dashboard.XML that
            // does load instead sets the help global from its entry. When SOFTWARE_RESTING is
            // true, neither file is recreated and the help global is left alone.
            try
            {
                // SNSグループ一覧のインスタンスを生成
                if (GroupBaseViewModel.dashboardGroupModel.snsSerializer.Deserialize(out FacebookCommonModel.snsGroupXml, "SNSGroup.XML") == false && (bool)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SOFTWARE_RESTING) == false)
                {
                    EntitySNSGroup entitySNSGroup = new EntitySNSGroup();
                    XmlSNSGrouproot xmlSNSGroup = new XmlSNSGrouproot();
                    FacebookCommonModel.snsGroupXml = xmlSNSGroup;
                    // XMLの保存が指定時間後に実行されるのでその間に反映を行う
                    GroupBaseViewModel.dashboardGroupModel.snsSerializer.SerializeWithoutDelay(xmlSNSGroup, "SNSGroup.XML");
                }

                // The out argument writes FacebookCommonModel.dashboardXml directly. The return
                // value alone decides which branch runs below.
                bool isDeserialized = newsFeedViewModel.dashboardNewsFeedModel.serializer.Deserialize(out FacebookCommonModel.dashboardXml, DashBoardFileName);
                if (isDeserialized == false && (bool)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SOFTWARE_RESTING) == false)
                {
                    # region ダッシュボード用XMLがない時に生成
                    // Default settings: one entry keyed by snsName, with help turned on and an
                    // empty token. With help on, GetHelpDisplay returns true, so the first group
                    // button press of this instance shows the help dialog.
                    EntityDashboard dashboard = new EntityDashboard();
                    List<EntityDashboard> dashboardList = new List<EntityDashboard>();
                    dashboard.SNSName = DashboardBaseViewModel.snsName;
                    dashboard.Help_Display = true;
                    dashboard.AC_Token = "";
                    dashboardList.Add(dashboard);
                    XmlDashboardroot dashboardXml = new XmlDashboardroot();
                    dashboardXml.List = dashboardList;
                    FacebookCommonModel.dashboardXml = dashboardXml;
                    newsFeedViewModel.dashboardNewsFeedModel.serializer.SerializeWithoutDelay(dashboardXml, DashBoardFileName);
                    # endregion
                }
                else if (isDeserialized == true && (bool)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SOFTWARE_RESTING) == false)
                {
                    # region ダッシュボードのヘルプ表示チェック
                    XmlDashboardroot data = new XmlDashboardroot();
                    // Dashboard.XMLの情報読み込み
                    data = FacebookCommonModel.dashboardXml;
                    // Dashboard.XMLのデータがなければ処理なし
                    if (data == null)
                    {
                        // If the file loaded but the cached root is null, IS_DISPLAY_HELP_SENARI
                        // is left untouched.
                        return;
                    }

                    // Only the first entry whose SNSName equals snsName is used. If none matches,
                    // the global keeps the value it already had.
                    foreach (var item in data.List)
                    { // SNSごとにヘルプの表示確認
                        if (item.SNSName.Equals(DashboardBaseViewModel.snsName))
                        {
                            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_DISPLAY_HELP_SENARI, item.Help_Display);
                            break;
                        }
                    }
                    # endregion
                }
            }
            catch (System.IO.IOException ex)
            {
                // An IOException from either file logs its message and opens the read-error
                // dialog, whose OK callback only logs. If SNSGroup.XML throws, Dashboard.XML is
                // not loaded on this call. Any other exception is only logged.
                logger.Error("[ダッシュボード]：ファイルの読み込みでエラーが発生しました。" + ex.Message);

                #region ダイアログオープン(ファイルの読み込みでエラーが発生しました。)
                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_IO_READ, MDCommonDialog.DialogButtonType.OK, (DialogButtonEnum result) =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_IO_READ]");
                    });
                #endregion
            }
            catch (System.Exception ex)
            {
                logger.Error("[ダッシュボード]：XMLの読み込みに失敗しました。" + ex.Message);
            }
        }

        ///=========================================================================
        /// <summary>
        /// パネルを閉じた場合
        /// </summary>	
        ///=========================================================================
        public void PanelClosed()
        {
            logger.Info("[ダッシュボード]：閉じるボタン押下");
            // Only changes the shared IS_OPEN_DASHBOARD value. UpdateDashboardVisibilityStatus
            // carries the attribute for that key and raises ClosePanel when it receives false.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_OPEN_DASHBOARD, false);
        }

        ///=========================================================================
        /// <summary>
        /// アクセストークンを保存する
        /// </summary>
        /// <param name="accessToken">アクセストークン</param>
        ///=========================================================================
        public void SaveAccessToken(string accessToken)
        {
            // Writes the token into every cached entry whose SNSName equals snsName. For each such
            // entry it stores a new root wrapping the same list and saves it with Serialize. With
            // no cached root, nothing is written or logged. With a root but no matching entry, no
            // file is written, yet the save message is still logged.
            try
            {
                XmlDashboardroot data = new XmlDashboardroot();
                // Dashboard.XMLの情報読み込み
                data = FacebookCommonModel.dashboardXml;
                List<EntityDashboard> list = new List<EntityDashboard>();
                if (data != null)
                {
                    list = data.List;
                    foreach (EntityDashboard item in list)
                    {
                        if (item.SNSName.Equals(DashboardBaseViewModel.snsName))
                        { // SNSごとに環境設定を更新
                            // The entry is changed in place inside the shared list, so the
                            // previous root object sees the new token as well.
                            item.AC_Token = accessToken;
                            XmlDashboardroot dashboardXml = new XmlDashboardroot();
                            dashboardXml.List = list;
                            FacebookCommonModel.dashboardXml = dashboardXml;
                            // Uses Serialize here, not the SerializeWithoutDelay that Loaded uses
                            // when it creates the file.
                            newsFeedViewModel.dashboardNewsFeedModel.serializer.Serialize(dashboardXml, DashBoardFileName);
                        }
                    }
                    logger.Info("[ダッシュボード]：アクセストークン保存");
                }
            }
            catch (System.IO.IOException ex)
            {
                // Write errors open the write-error dialog. Other failures are logged with the
                // exception attached.
                logger.Error("[ダッシュボード]：ファイルの書き込みでエラーが発生しました。" + ex.Message);

                #region ダイアログオープン(ファイルの書き込みでエラーが発生しました。)
                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_IO_WRITE, MDCommonDialog.DialogButtonType.OK, (DialogButtonEnum result) =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_IO_WRITE]");
                    });
                #endregion
            }
            catch (System.Exception ex)
            {
                logger.Error("[ダッシュボード]：アクセストークン保存失敗：" + ex.Message, ex);
            }
        }

        #region ヘルプの表示をクリア
        ///=========================================================================
        /// <summary>
        /// ヘルプの表示をクリア
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(CommunicationKeyEnum.HELP_CLEAR_REQUEST)]
        public void MessageReceive_HelpClear(object sender, MessageReceiveEventArgs e)
        {
            // Turns help back on in two places: in Dashboard.XML through SetHelpDisplayConfig, and
            // for the running session through IS_DISPLAY_HELP_SENARI. If the group button has
            // already shown help once, firstViewFlag stays false, so that button will not show it
            // again in this instance.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.HELP_CLEAR_REQUEST受信");

            SetHelpDisplayConfig(true);
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_DISPLAY_HELP_SENARI, true);
        }
        #endregion

        #region ヘルプの表示を非表示にする
        ///=========================================================================
        /// <summary>
        /// ヘルプの表示を非表示にする
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_HELP_HIDDEN_REQUEST)]
        public void MessageReceive_HelpHidden(object sender, MessageReceiveEventArgs e)
        {
            // The same as MessageReceive_HelpClear, but with false. The file entry and the session
            // global both stop requesting help, so later group button presses skip the dialog,
            // because GetHelpDisplay reads the file setting.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.DASHBOARD_HELP_HIDDEN_REQUEST受信");

            SetHelpDisplayConfig(false);
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_DISPLAY_HELP_SENARI, false);
        }

        ///=========================================================================
        /// <summary>
        /// Dashboard.XMLのHelp_Display項を更新する
        /// </summary>
        ///=========================================================================
        private void SetHelpDisplayConfig(bool isShow)
        {
            // The same read-modify-save pattern as SaveAccessToken, applied to Help_Display.
            // Nothing happens when no Dashboard.XML root is cached, and nothing is written when no
            // entry matches snsName.
            try
            {
                XmlDashboardroot data = new XmlDashboardroot();
                // Dashboard.XMLの情報読み込み
                data = FacebookCommonModel.dashboardXml;
                List<EntityDashboard> list = new List<EntityDashboard>();
                if (data != null)
                {
                    list = data.List;
                    foreach (EntityDashboard item in list)
                    { // SNSごとにヘルプの表示を出すか出さないかの設定を更新
                        if (item.SNSName.Equals(DashboardBaseViewModel.snsName))
                        {
                            // The cached entry changes before the save, so if Serialize throws,
                            // the in-memory value already holds isShow.
                            item.Help_Display = isShow;
                            XmlDashboardroot dashboardXml = new XmlDashboardroot();
                            dashboardXml.List = list;
                            FacebookCommonModel.dashboardXml = dashboardXml;
                            newsFeedViewModel.dashboardNewsFeedModel.serializer.Serialize(dashboardXml, DashBoardFileName);
                        }
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                // Write errors open the write-error dialog; anything else is only logged.
                logger.Error("[ダッシュボード]：ファイルの書き込みでエラーが発生しました。" + ex.Message);

                #region ダイアログオープン(ファイルの書き込みでエラーが発生しました。)
                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_IO_WRITE, MDCommonDialog.DialogButtonType.OK, (DialogButtonEnum result) =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_IO_WRITE]");
                    });
                #endregion
            }
            catch (System.Exception ex)
            {
                logger.Error("[ダッシュボード]：環境設定の変更に失敗しました。" + ex.Message);
            }
        }
        #endregion

        #region ユーザー名セット
        ///=========================================================================
        /// <summary>
        /// ユーザー名セット
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_SET_LOGIN_USER_NAME)]
        public void MessageReceive_DashboardSetLogInUserNameRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.DASHBOARD_SET_LOGIN_USER_NAME受信");

            // The text is the DB_LITERAL_LOGIN_USER format resource filled with the user name held
            // by the news feed model. The message parameter is not read.
            LogInUserName = string.Format(DashboardInnerResources.DB_LITERAL_LOGIN_USER, NewsFeedViewModel.dashboardNewsFeedModel.SNSUserName);
        }

        ///=========================================================================
        /// <summary>
        /// ログイン用URLを生成
        /// </summary>
        /// <param name="appID">APPID</param>
        /// <param name="extendedPermissions">遷移先webページへ渡すアクセス許可</param>
        ///=========================================================================
        public static Uri GetLoginUrl(string appID, string extendedPermissions)
        {
            // Static pass-through that lets callers supply their own app ID and permissions.
            // GetLoginUrl() below uses this class's constants instead.
            return FacebookCommonModel.GetLoginUrl(appID, extendedPermissions);
        }
        #endregion

        #region スタート
        ///=========================================================================
        /// <summary>
        /// スタート
        /// </summary>	
        ///=========================================================================
        private void FirstContact()
        {
            // Switches to the news feed view first, so the view changes even when the early return
            // below is taken.
            IsVisibleAssount = false;
            IsVisibleNewsfeed = true;
            IsVisibleGroup = false;
            IsVisibleGroupMember = false;

            // 起動時はこちらが走る
            if (NewsFeedViewModel.ContributionViewModelList == null)
            {
                // A null list means the news feed model has no list yet, so nothing is fetched.
                return;
            }

            logger.Info("[ダッシュボード]：初回接続");
            // The indicator is turned on here and is not turned off anywhere in this class. Then
            // the model's first fetch starts, followed by a group list fetch.
            NewsFeedViewModel.IsShowIndicator = true;
            NewsFeedViewModel.dashboardNewsFeedModel.FirstContact();

            GroupBaseViewModel.dashboardGroupModel.GetGroupData();
        }
        #endregion

        # region ニュースフィードボタン押下
        ///=========================================================================
        /// <summary>
        /// ニュースフィードボタン押下
        /// </summary>
        ///=========================================================================
        public void PushNewsFeedButton()
        {
            // Switches to the news feed view and starts a fetch only when the list exists and is
            // empty. For example, a null list fetches nothing; a list with 0 items fetches posts
            // and groups; a list with 5 items just shows what is there.
            logger.Info("[ダッシュボード]：ニュースフィードボタン押下");
            IsVisibleAssount = false;
            IsVisibleNewsfeed = true;
            IsVisibleGroup = false;
            IsVisibleGroupMember = false;

            // 起動時はこちらが走る
            if (NewsFeedViewModel.ContributionViewModelList == null)
            {
                return;
            }

            // A count of 0 means the list exists but holds no posts, so posts and groups are both
            // requested again.
            if (NewsFeedViewModel.ContributionViewModelList.Count == 0)
            {
                NewsFeedViewModel.IsShowIndicator = true;
                NewsFeedViewModel.dashboardNewsFeedModel.GetContributionData();

                GroupBaseViewModel.dashboardGroupModel.GetGroupData();
            }
        }
        #endregion

        #region グループボタンクリック
        ///=========================================================================
        /// <summary>
        /// グループボタン押下
        /// </summary>	
        ///=========================================================================
        public void PushGroupButton()
        {
            // Shows the group view. The help dialog appears at most once per instance: on the
            // first press where GetHelpDisplay finds Help_Display true, after which firstViewFlag
            // is cleared. If help is off on a press, the flag stays true, so a later press can
            // still show help once it is turned back on.
            logger.Info("[ダッシュボード]：グループボタン押下");
            IsVisibleAssount = false;
            IsVisibleNewsfeed = false;
            IsVisibleGroup = true;
            IsVisibleGroupMember = false;

            // グループページを押下した際にヘルプ表示要求あれば出す
            if (firstViewFlag && GetHelpDisplay() == true)
            {
                DashboardShowHelp();
                firstViewFlag = false;
            }

            // The group list is fetched on every press, whether or not the help dialog opened.
            GroupBaseViewModel.dashboardGroupModel.GetGroupData();
        }
        #endregion

        #region ヘルプ表示
        ///=========================================================================
        /// <summary>
        /// ヘルプ表示
        /// </summary>	
        ///=========================================================================
        public void DashboardShowHelp()
        {
            logger.Info("[ダッシュボード]：ヘルプ画面表示");
            // Opens the dialog through the messenger key DashboardHelpDialog. The callback raises
            // a Closed message with the same key only when the result is OK; for other results
            // nothing is raised.
            this.Messenger.Raise(new DashboardHelpDialogActionMessage
            {
                MessageKey = "DashboardHelpDialog",
                WindowState = Microsoft.Windows.Controls.WindowState.Open,
                CallBack = (DialogButtonEnum result) =>
                {
                    if (result == DialogButtonEnum.OK)
                    {
                        logger.Info("OP:OKボタン押下 [DashboardHelpDialog]");
                        this.Messenger.Raise(new DashboardHelpDialogActionMessage
                        {
                            MessageKey = "DashboardHelpDialog",
                            WindowState = Microsoft.Windows.Controls.WindowState.Closed
                        });
                    }
                }
            });
        }
        #endregion

        ///=========================================================================
        /// <summary>
        /// SNSグループ一覧に戻る
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_RETRUN_GROUP)]
        public void MessageReceive_DashboardReturnGroupRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info("[ダッシュボード]：SNSグループ一覧に戻るボタン押下");

            // Returns from the member view to the group list without fetching anything.
            IsVisibleAssount = false;
            IsVisibleNewsfeed = false;
            IsVisibleGroup = true;
            IsVisibleGroupMember = false;
        }

        #region アカウント画面表示
        ///=========================================================================
        /// <summary>
        /// アカウント画面表示
        /// </summary>	
        ///=========================================================================
        public void PushAccountButton()
        {
            logger.Info("[ダッシュボード]：アカウントボタン押下");
            // Only switches to the account view; no data is loaded.
            IsVisibleAssount = true;
            IsVisibleNewsfeed = false;
            IsVisibleGroup = false;
            IsVisibleGroupMember = false;
        }
        #endregion

        #region ログインボタン
        ///=========================================================================
        /// <summary>
        /// ログインボタン押下
        /// </summary>	
        ///=========================================================================
        public void PushLoginButton()
        {
            // Only logs the press; no state changes.
            logger.Info("[ダッシュボード]：ログインボタン押下");
        }
        #endregion

        #region Dashboard.XMLのヘルプ表示させるか確認
        ///=========================================================================
        /// <summary>
        /// Dashboard.XMLのヘルプ表示させるか確認
        /// </summary>
        /// <returns>true:ヘルプ表示,false:ヘルプ非表示</returns>	
        ///=========================================================================
        private bool GetHelpDisplay()
        {
            // Reads the setting from the cached Dashboard.XML root, not from
            // IS_DISPLAY_HELP_SENARI. Returns true if any entry matching snsName has Help_Display
            // true. Returns false when nothing is cached, when no entry matches, or when every
            // matching entry is false.
            List<EntityDashboard> data = new List<EntityDashboard>();

            if (FacebookCommonModel.dashboardXml != null)
            {
                data = FacebookCommonModel.dashboardXml.List;

                //Help_Display_Senariにtrueが入れば表示
                foreach (var item in data)
                {
                    if (item.SNSName.Equals(DashboardBaseViewModel.snsName) && item.Help_Display == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
        
        #region ダッシュボードの出し入れを行う
        ///=========================================================================
        /// <summary>
        /// ダッシュボードの出し入れを行う
        /// </summary>
        ///=========================================================================
        [GlobalVariableManagerAttribute(GlobalVariableKeyEnum.IS_OPEN_DASHBOARD)]
        public void UpdateDashboardVisibilityStatus(object sender, PropertyChangeEventArgs e)
        {
            logger.Info(this.ToString() + "：GlobalVariableKeyEnum.DASHBOARD_VISIBILITY_STATUS受信");
            // e.Latest is cast to bool, so the IS_OPEN_DASHBOARD value must be a bool. Both
            // messages are raised asynchronously, with the keys OpenPanel and ClosePanel.
            if ((bool)e.Latest)
            {
                this.Messenger.RaiseAsync(new InteractionMessage("OpenPanel"));
            }
            else
            {
                this.Messenger.RaiseAsync(new InteractionMessage("ClosePanel"));
            }
        }
        #endregion

        #region メンバー一覧画面表示
        ///=========================================================================
        /// <summary>
        /// メンバー一覧画面表示
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_SHOW_GROUP_MEMBER_REQUEST)]
        public void MessageReceive_DashboardShowGroupMemberRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.DASHBOARD_SHOW_GROUP_MEMBER_REQUEST受信");

            // The message parameter is read as a DashboardGroupViewModel. Its id, name and first
            // MDGroupViewModelList entry fill the member view model.
            string selectFacebookGroupId = (e.Parameter as DashboardGroupViewModel).FacebookGroupId;
            // The previous member list is cleared before the new group id is set, so the list
            // holds no members of the previous group while GetMemberData runs.
            GroupMemberBaseViewModel.GroupMemberViewModelList = null;
            GroupMemberBaseViewModel.FacebookGroupId = selectFacebookGroupId;
            GroupMemberBaseViewModel.FacebookGroupName = (e.Parameter as DashboardGroupViewModel).FacebookGroupName;

            // With a linked entry, the first one supplies the name and color, and the color is
            // shown. Without one, the name is cleared and the color hidden, while GroupColor keeps
            // its previous value.
            if ((e.Parameter as DashboardGroupViewModel).MDGroupViewModelList.Count > 0)
            {
                GroupMemberBaseViewModel.MagicDesktopGroupName = (e.Parameter as DashboardGroupViewModel).MDGroupViewModelList[0].GroupName;
                GroupMemberBaseViewModel.IsShowGroupColor = true;
                GroupMemberBaseViewModel.GroupColor = (e.Parameter as DashboardGroupViewModel).MDGroupViewModelList[0].GroupColor;
            }
            else
            {
                GroupMemberBaseViewModel.MagicDesktopGroupName = null;
                GroupMemberBaseViewModel.IsShowGroupColor = false;
            }

            // The member fetch starts before the view changes. Only the member and group flags
            // change here; the other two keep their values.
            GroupMemberBaseViewModel.dashboardGroupMemberModel.GetMemberData(selectFacebookGroupId);
            IsVisibleGroupMember = true;
            IsVisibleGroup = false;
        }
        #endregion

        #region いいね登録
        ///=========================================================================
        /// <summary>
        /// いいね登録
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_LIKE_REQUEST)]
        public void MessageReceive_DashboardSendLikeRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.DASHBOARD_LIKE_REQUEST受信");

            DashboardContributionViewModel contribution = e.Parameter as DashboardContributionViewModel;
            // The indicator is turned on first in both cases. IsLikeEnable then picks the call:
            // true sends a like for ContributionId, false deletes it.
            NewsFeedViewModel.IsShowIndicator = true;

            if (contribution.IsLikeEnable == true)
            {
                NewsFeedViewModel.dashboardNewsFeedModel.SendLike(contribution.ContributionId);
            }
            else
            {
                NewsFeedViewModel.dashboardNewsFeedModel.DeleteLike(contribution.ContributionId);
            }
        }
        #endregion

        #region コメント送信
        ///=========================================================================
        /// <summary>
        /// コメント送信
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_COMMENT_REQUEST)]
        public void MessageReceive_DashboardSendCommentRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.DASHBOARD_COMMENT_REQUEST受信");

            // Sends SendCommentText exactly as typed to the post identified by ContributionId. The
            // text is not checked here.
            DashboardContributionViewModel comment = e.Parameter as DashboardContributionViewModel;
            String contribution_id = comment.ContributionId;
            String userMessage = comment.SendCommentText;
            NewsFeedViewModel.IsShowIndicator = true;

            NewsFeedViewModel.dashboardNewsFeedModel.SendComment(contribution_id, userMessage);
        }
        #endregion

        #region ニュースフィードタブ表示
        ///=========================================================================
        /// <summary>
        /// ニュースフィードタブ表示
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_SHOW_GROUP_FEED_REQUEST)]
        public void MessageReceive_DashboardShowGroupFeedRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.DASHBOARD_SHOW_GROUP_FEED_REQUEST受信");

            // Only switches to the news feed view. Unlike PushNewsFeedButton, it starts no fetch.
            IsVisibleAssount = false;
            IsVisibleNewsfeed = true;
            IsVisibleGroup = false;
            IsVisibleGroupMember = false;
        }
        #endregion

        #region ニュースフィード読み込み・ログイン

        ///=========================================================================
        /// <summary>
        /// ニュースフィード表示要求を送信
        /// </summary>	
        ///=========================================================================
        public static void LoadNewsFeed()
        {
            // Static entry point. Posts DASHBOARD_SHOW_NEWS_FEED_REQUEST, which
            // MessageReceive_DashboardShowNewsFeedRequest handles by calling FirstContact. Code
            // without a reference to this view model can use it to start the first fetch.
            CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_SHOW_NEWS_FEED_REQUEST);
        }

        public static Uri GetLoginUrl()
        {
            // Uses this class's appID and extendedPermissions constants.
            return FacebookCommonModel.GetLoginUrl(appID, extendedPermissions);
        }

        public static string CheckLogin(Uri url)
        {
            // Passes the URL to FacebookCommonModel.CheckLogin and returns its string result
            // unchanged.
            return FacebookCommonModel.CheckLogin(url);
        }
        #endregion

        #region ニュースフィード表示
        ///=========================================================================
        /// <summary>
        /// ニュースフィード表示
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_SHOW_NEWS_FEED_REQUEST)]
        public void MessageReceive_DashboardShowNewsFeedRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.DASHBOARD_SHOW_NEWS_FEED_REQUEST受信");

            // FirstContact is private and is called only from this handler.
            FirstContact();
        }
        #endregion

        #region Dashbord表示のSNSシリアライザー復元用イベントハンドラ
        ///==============================================================
        /// <summary>
        /// Dashbord表示のSNSシリアライザー復元用イベントハンドラ
        /// </summary>
        ///==============================================================
        [CommunicationProxyAttribute(CommunicationKeyEnum.SERIALIZER_RESTORE_SAVE_REQUEST)]
        public void SerializeRestoreMessageHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.SERIALIZER_RESTORE_SAVE_REQUEST受信");
            // Saves again only when the news feed model reports a serialize error, writing the
            // cached dashboardXml as it is now. Otherwise the request is ignored.
            if (newsFeedViewModel.dashboardNewsFeedModel.IsSerializeError())
            {
                newsFeedViewModel.dashboardNewsFeedModel.serializer.Serialize(FacebookCommonModel.dashboardXml, DashBoardFileName);
                logger.Info("[ダッシュボード]：Dashboardシリアライザーの回復保存処理");
            }
        }
        #endregion

        #region グループボタン切り替え
        ///=========================================================================
        /// <summary>
        /// 通常とマイコンの切り替え
        /// </summary>
        ///=========================================================================
        [CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_CHANGE_FEED_REQUEST)]
        public void MessageReceive_DashboardChangeMemberBaseRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.DASHBOARD_CHANGE_FEED_REQUEST受信");

            // An exact type comparison: any other parameter type is ignored, and so is a subclass
            // of DashboardGroupViewModel.
            if (e.Parameter.GetType() != typeof(DashboardGroupViewModel))
            {
                return;
            }

            DashboardGroupViewModel data = e.Parameter as DashboardGroupViewModel;

            // With a linked entry, its id, name and color are copied and the brush is frozen.
            // Without one, the id and name are cleared and the brush is replaced by a frozen
            // transparent one. A frozen WPF brush cannot be changed afterwards and can be used
            // from other threads.
            if (data.MDGroupViewModelList.Count > 0)
            {
                GroupMemberBaseViewModel.MagicDesktopGroupId = data.MDGroupViewModelList[0].GroupId;
                GroupMemberBaseViewModel.MagicDesktopGroupName = data.MDGroupViewModelList[0].GroupName;
                GroupMemberBaseViewModel.GroupColor = data.MDGroupViewModelList[0].GroupColor;
                GroupMemberBaseViewModel.GroupColorBrush.Freeze();
            }
            else
            {
                GroupMemberBaseViewModel.MagicDesktopGroupId = null;
                GroupMemberBaseViewModel.MagicDesktopGroupName = null;
                // 色は透明に設定
                GroupMemberBaseViewModel.GroupColorBrush = new SolidColorBrush(Colors.Transparent);
                GroupMemberBaseViewModel.GroupColorBrush.Freeze();
            }
        }
        #endregion

        #region セレクターを作る
        ///=========================================================================
        /// <summary>
        /// グループセレクターを作る
        /// </summary>
        ///=========================================================================
        private void CreateGroupSelecter(DashboardGroupBaseViewModel groupBaseViewModel)
        {
            // Builds a new selector list on each call, from the groups whose first
            // MDGroupViewModelList entry is marked IsSelect. Groups with an empty list are skipped
            // before indexing. For example, groups A (no linked entry), B (selected) and C (not
            // selected) give a list holding only B.
            List<GroupSelecterItem> selecterList = new List<GroupSelecterItem>();

            foreach (DashboardGroupViewModel groupBase in groupBaseViewModel.GroupViewModelList)
            {
                if (groupBase.MDGroupViewModelList.Count != 0 && groupBase.MDGroupViewModelList[0].IsSelect == true)
                {
                    GroupSelecterItem selectSNS = new GroupSelecterItem();
                    selectSNS.SNSGroupId = groupBase.FacebookGroupId;
                    selectSNS.SNSGroupName = groupBase.FacebookGroupName;
                    selectSNS.GroupColor = groupBase.MDGroupViewModelList[0].GroupColor;
                    // The brush is frozen after the color is copied, as in the member color
                    // handler above.
                    selectSNS.GroupColorBrush.Freeze();
                    selecterList.Add(selectSNS);
                }
            }
            // Replaces the whole list, so the news feed receives a new list object rather than an
            // edited one.
            NewsFeedViewModel.GroupSelecterList = selecterList;
        } 
        #endregion

        #region ドラッグ関連
        public void UpdatePosition(Point cursorPosition, Point dragItemPosition, object dragItem)
        {
            // Called for drag updates after the constructor's AddReceivable; both positions are
            // ignored. For a dragged DashboardGroupViewModel, Id is set to its FacebookGroupId;
            // other drag items are left unchanged.
            if (dragItem is DashboardGroupViewModel)
            {
                DashboardGroupViewModel targetDashboardGroupModel = dragItem as DashboardGroupViewModel;
                //ドラッグ中のDashboardGroupViewModelにグループIDを設定
                targetDashboardGroupModel.Id = targetDashboardGroupModel.FacebookGroupId;
            }
        }
        #endregion
    }
}
