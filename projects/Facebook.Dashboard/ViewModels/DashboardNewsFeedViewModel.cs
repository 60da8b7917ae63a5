/*
 * Shows a Facebook-style news feed for either the signed-in user or a selected group, posts new
 * messages with an optional image, and keeps the displayed list in step with a model that does the
 * fetching. Button commands and incoming app-wide messages set IsShowIndicator and ask the model
 * for data. The model then reports property changes, and ModelPropertyChanged queues the matching
 * UI-thread action that turns JSON objects into DashboardContributionViewModel items.
 * IsShowIndicator also acts as a gate: full, file, past and single-post results are handled only
 * while it is true, and new-arrival checks only while it is false. A group feed loads in two
 * stages, posts first and then files, which are merged into the posts by time. The list is capped
 * at 1000 items, and dropping an image material onto the view saves a composed copy to attach to
 * the next post.
 */
using Common.Library;
using Common.Library.Mvvm;
using Common.Library.Utility;
using Facebook;
using Facebook.Models;
using Facebook.Resource;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using _selmeTro.Common.Wpf.DragAndDrop;
using Desktop.ViewModels.Windows;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.Manager;

namespace Facebook.ViewModels
{
    /// <summary>
    /// Implements IDropDataReceivable so the drag-and-drop layer can hand dropped objects to
    /// RecieveDroppedData. It also reacts to the material-dragging global flag by showing or hiding
    /// a drop area.
    /// </summary>
    public class DashboardNewsFeedViewModel : ViewModelBase, IDropDataReceivable
    {
        /// <summary>ログ出力呼び出し元クラス名</summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>モデル参照</summary>
        public DashboardNewsFeedModel dashboardNewsFeedModel = new DashboardNewsFeedModel();

        /// <summary>イベント管理</summary>
        private EventSweep eventSweep;

        /// <summary>追加取得したフィードコントリビューション数</summary>
        private int addedFeedCount;

        #region プロパティ

        /// <summary>
        /// タイトルエリアの現在向いている観点を表示
        /// </summary>
        private string captionName;
        /// <summary>
        /// Title text: the user's name while the user feed is shown, or the group's name after a
        /// group is chosen.
        /// </summary>
        public string CaptionName
        {
            get
            {
                return this.captionName;
            }
            set
            {
                if (this.captionName == value)
                    return;

                this.captionName = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.CaptionName);
            }
        }

        /// <summary>
        /// タイトルエリアの現在向いている観点の背景色
        /// </summary>
        private System.Windows.Media.Brush captionColor;
        /// <summary>
        /// Title background: a transparent brush for the user feed, or the group's brush for a
        /// group feed.
        /// </summary>
        public System.Windows.Media.Brush CaptionColor
        {
            get
            {
                return this.captionColor;
            }
            set
            {
                if (this.captionColor == value)
                    return;

                this.captionColor = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.CaptionColor);
            }
        }

        /// <summary>
        /// フィードビューモデルリスト
        /// </summary>
        private ObservableCollection<DashboardContributionViewModel> contributionViewModelList = new ObservableCollection<DashboardContributionViewModel>();
        /// <summary>
        /// The list the view binds to. It is often replaced as a whole (set to null when switching
        /// feeds, or swapped with the temporary list), rather than cleared.
        /// </summary>
        public ObservableCollection<DashboardContributionViewModel> ContributionViewModelList
        {
            get
            {
                return this.contributionViewModelList;
            }
            set
            {
                if (this.contributionViewModelList == value)
                    return;

                this.contributionViewModelList = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.ContributionViewModelList);
                // Every assignment, null included, turns the loading indicator off. Callers that
                // null the list and then start a fetch must therefore set IsShowIndicator to true
                // after the null assignment, or the result notifications gated on the indicator
                // would be ignored.
                this.IsShowIndicator = false;
                logger.Debug("[ダッシュボード]：フィード更新完了");
            }
        }

        /// <summary>
        /// 一時保持用フィードビューモデルリスト
        /// </summary>
        private ObservableCollection<DashboardContributionViewModel> tempViewModelList;

        /// <summary>
        /// 新着メッセージメッセージ数
        /// </summary>
        private int newArrivalsCount;
        /// <summary>
        /// Drives the new-arrivals button. A value from 1 to 20 shows the formatted count and
        /// reveals the badge, a value above 20 shows the over-20 text, and 0 or less restores the
        /// default text and hides the badge. For example, 5 gives the DB_LITERAL_NEW_ARRIVALS
        /// format filled with "5", and 21 gives DB_LITERAL_OVER20.
        /// </summary>
        public int NewArrivalsCount
        {
            get
            {
                return this.newArrivalsCount;
            }
            set
            {
                if (this.newArrivalsCount == value)
                    return;

                this.newArrivalsCount = value;
                // フィード数によって文字列を変更
                if (this.newArrivalsCount > 0)
                {
                    // The check is strictly greater than 20, so exactly 20 still shows the numeric
                    // text.
                    if (this.newArrivalsCount > 20)
                    {
                        this.NewestContributionButtonText = DashboardInnerResources.DB_LITERAL_OVER20;
                    }
                    else
                    {
                        this.NewestContributionButtonText = string.Format(DashboardInnerResources.DB_LITERAL_NEW_ARRIVALS, this.NewArrivalsCount.ToString());
                    }
                    this.IsShowNewArrival = true;
                }
                else
                {
                    this.NewestContributionButtonText = DashboardInnerResources.DB_LITERAL_NEWEST_CONTRIBUTION;
                    this.IsShowNewArrival = false;
                }
                //プロパティの変更通知
                RaisePropertyChanged(() => this.NewArrivalsCount);
            }
        }

        /// <summary>
        /// 新着メッセージボタンの表示テキスト
        /// </summary>
        private string newestContributionButtonText = DashboardInnerResources.DB_LITERAL_NEWEST_CONTRIBUTION;
        /// <summary>
        /// Starts with the same default text that the count setter restores at 0, so the button
        /// reads the same before any count is set.
        /// </summary>
        public string NewestContributionButtonText
        {
            get
            {
                return this.newestContributionButtonText;
            }
            set
            {
                if (this.newestContributionButtonText == value)
                    return;

                this.newestContributionButtonText = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.NewestContributionButtonText);
            }
        }

        /// <summary>
        /// フィードソースリスト
        /// </summary>
        private List<GroupSelecterItem> groupSelecterList;
        public List<GroupSelecterItem> GroupSelecterList
        {
            get
            {
                return this.groupSelecterList;
            }
            set
            {
                if (this.groupSelecterList == value)
                    return;

                this.groupSelecterList = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.GroupSelecterList);
            }
        }

        /// <summary>
        /// 送信する投稿文
        /// </summary>
        private string sendContributionText;
        public string SendContributionText
        {
            get
            {
                return this.sendContributionText;
            }
            set
            {
                if (this.sendContributionText == value)
                    return;

                this.sendContributionText = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.SendContributionText);
            }
        }

        /// <summary>
        /// 送信処理中か
        /// </summary>
        private bool isShowIndicator = false;
        /// <summary>
        /// Besides showing progress, this flag decides which model notifications
        /// ModelPropertyChanged acts on. It must be true while a full, file, past or single-post
        /// load is pending, and false for the background new-arrival check to be counted.
        /// </summary>
        public bool IsShowIndicator
        {
            get
            {
                return this.isShowIndicator;
            }
            set
            {
                if (this.isShowIndicator == value)
                    return;

                this.isShowIndicator = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.IsShowIndicator);
            }
        }

        /// <summary>
        /// フィードソースボタンの高さ
        /// </summary>
        private double deleteButtonHeight = 0d;
        /// <summary>
        /// Set to 25 when an image is attached by a drop and back to 0 when the attachment is
        /// cleared or the post is sent, so the delete button is hidden without an image.
        /// </summary>
        public double DeleteButtonHeight
        {
            get
            {
                return this.deleteButtonHeight;
            }
            set
            {
                if (this.deleteButtonHeight == value)
                    return;

                this.deleteButtonHeight = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.DeleteButtonHeight);
            }
        }

        /// <summary>
        /// 送信する画像のパス
        /// </summary>
        private string sendPicturePath;
        /// <summary>
        /// Full path of the composed image file under the dashboard temp folder. It is passed with
        /// the text to the model's send method, and null means no attachment.
        /// </summary>
        public string SendPicturePath
        {
            get
            {
                return this.sendPicturePath;
            }
            set
            {
                if (this.sendPicturePath == value)
                    return;

                this.sendPicturePath = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.SendPicturePath);
            }
        }

        /// <summary>送信ボタンコマンド</summary>
        private ViewModelCommand pushSendContributionButtonCommand = null;
        /// <summary>
        /// Each command below is created on the first read of its property and the same instance is
        /// returned afterwards.
        /// </summary>
        public ViewModelCommand PushSendContributionButtonCommand
        {
            get
            {
                if (this.pushSendContributionButtonCommand == null)
                {
                    this.pushSendContributionButtonCommand = new ViewModelCommand(this.PushSendContributionButton);
                }
                return this.pushSendContributionButtonCommand;
            }
        }

        /// <summary>更新ボタンコマンド</summary>
        private ViewModelCommand pushNewestContributionButtonCommand = null;
        public ViewModelCommand PushNewestContributionButtonCommand
        {
            get
            {
                if (this.pushNewestContributionButtonCommand == null)
                {
                    this.pushNewestContributionButtonCommand = new ViewModelCommand(this.PushNewestContributionButton);
                }
                return this.pushNewestContributionButtonCommand;
            }
        }

        /// <summary>過去の投稿ボタンコマンド</summary>
        private ViewModelCommand pushPastContributionButtonCommand = null;
        public ViewModelCommand PushPastContributionButtonCommand
        {
            get
            {
                if (this.pushPastContributionButtonCommand == null)
                {
                    this.pushPastContributionButtonCommand = new ViewModelCommand(this.PushPastContributionButton);
                }
                return this.pushPastContributionButtonCommand;
            }
        }

        /// <summary>セレクタボタンコマンド</summary>
        private ViewModelCommand pushSelectorButtonCommand = null;
        public ViewModelCommand PushSelectorButtonCommand
        {
            get
            {
                if (this.pushSelectorButtonCommand == null)
                {
                    this.pushSelectorButtonCommand = new ViewModelCommand(this.PushSelectorButton);
                }
                return this.pushSelectorButtonCommand;
            }
        }

        /// <summary>ユーザ切り替えボタンコマンド</summary>
        private ViewModelCommand pushUserFeedButtonCommand = null;
        public ViewModelCommand PushUserFeedButtonCommand
        {
            get
            {
                if (this.pushUserFeedButtonCommand == null)
                {
                    this.pushUserFeedButtonCommand = new ViewModelCommand(this.PushUserFeedButton);
                }
                return this.pushUserFeedButtonCommand;
            }
        }

        /// <summary>
        /// 送信する画像を削除するボタンコマンド
        /// </summary>
        private ViewModelCommand pushDeleteButtonCommand = null;
        public ViewModelCommand PushDeleteButtonCommand
        {
            get
            {
                if (this.pushDeleteButtonCommand == null)
                {
                    this.pushDeleteButtonCommand = new ViewModelCommand(this.PushDeleteButton);
                }
                return this.pushDeleteButtonCommand;
            }
        }

        /// <summary>
        /// 新着メッセージを表示するかどうかのフラグ
        /// </summary>
        private bool isShowNewArrival;
        /// <summary>
        /// Kept in step with NewArrivalsCount by its setter, and also cleared directly when the
        /// refresh button is pressed.
        /// </summary>
        public bool IsShowNewArrival
        {
            get
            {
                return this.isShowNewArrival;
            }
            set
            {
                if (this.isShowNewArrival == value)
                    return;

                this.isShowNewArrival = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.IsShowNewArrival);
            }
        }

        /// <summary>
        /// グループセレクタを表示しているか
        /// </summary>
        private bool isShowGroupSelecter;
        public bool IsShowGroupSelecter
        {
            get
            {
                return this.isShowGroupSelecter;
            }
            set
            {
                if (this.isShowGroupSelecter == value)
                    return;

                this.isShowGroupSelecter = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.IsShowGroupSelecter);
            }
        }

        /// <summary>
        /// ドロップ領域を表示にするかどうか
        /// </summary>
        private bool isShowDropArea;
        /// <summary>
        /// Set only by Messenger_Raised, which maps the "ShowDropLayer" message key to true and any
        /// other message key to false.
        /// </summary>
        public bool IsShowDropArea
        {
            get
            {
                return this.isShowDropArea;
            }
            set
            {
                if (this.isShowDropArea == value)
                    return;

                this.isShowDropArea = value;
                //プロパティの変更通知
                RaisePropertyChanged(() => this.IsShowDropArea);
            }
        }
        #endregion
        #region コンストラクタ
        /// <summary>
        /// The subscriptions below are the only way model results reach this view model, so they
        /// are wired before anything can trigger a fetch.
        /// </summary>
        public DashboardNewsFeedViewModel()
        {
            // Facebook.Models.DashboardNewsFeedModelのイベントとメソッドの紐づけ
            this.dashboardNewsFeedModel.SendContributionSuccessed += this.dashboardNewsFeedModel_SendSuccessed;
            this.dashboardNewsFeedModel.SendCommentSuccessed += this.dashboardNewsFeedModel_SendCommentSuccessed;
            this.dashboardNewsFeedModel.ConnectionFailed += this.dashboardNewsFeedModel_ConnectionFailed;

            // Catches the interaction messages this class raises itself in OpenDeleteLayer and
            // turns them into IsShowDropArea.
            this.Messenger.Raised += this.Messenger_Raised;

            // Modelのプロパティ変更通知の受け取り
            ViewModelHelper.BindNotifyChanged(this.dashboardNewsFeedModel, this, (sender, e) => ModelPropertyChanged(e));

            // The methods marked with CommunicationProxy and GlobalVariableManager attributes are
            // never subscribed directly in this class. They are reached through the two
            // Construction calls that receive this instance and the sweep.
            this.eventSweep = new EventSweep();
            GlobalVariableManagerAttribute.Construction(this, this.eventSweep);
            CommunicationProxyAttribute.Construction(this, this.eventSweep);

            // Clears the same temp folder under which RecieveDroppedData creates per-drop folders,
            // so composed attachment images from earlier sessions do not accumulate.
            IOHelper.DeleteLocalDirectory(Path.GetTempPath() + "TELDANEX\\MagicDesktop\\Dashboard\\");
        }
        #endregion
        #region 各イベント
        /// <summary>
        /// 投稿送信完了時の動作
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void dashboardNewsFeedModel_SendSuccessed(object sender, EventArgs e)
        {
            // On a successful post, the input box, the attached image path and the delete button
            // are reset together so the next post starts empty.
            this.SendContributionText = null;
            this.SendPicturePath = null;
            this.DeleteButtonHeight = 0d;
        }

        /// <summary>
        /// コメント送信完了時の動作
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void dashboardNewsFeedModel_SendCommentSuccessed(object sender, EventArgs e)
        {
            // The model passes the contribution id as the sender. A non-string sender is ignored,
            // and only the first item with that id has its comment box cleared.
            string contributionId = sender as string;
            if (contributionId != null)
            {
                for (int index = 0; index < this.ContributionViewModelList.Count; index++)
                {
                    if (this.ContributionViewModelList[index].ContributionId == contributionId)
                    {
                        this.ContributionViewModelList[index].SendCommentText = null;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 通信エラー
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void dashboardNewsFeedModel_ConnectionFailed(object sender, EventArgs e)
        {
            // A failed request never produces the result notification that would end loading, so
            // the indicator is turned off here instead.
            this.IsShowIndicator = false;
        }

        /// <summary>
        /// 読み込み中止
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        [CommunicationProxy(FacebookCommunicationKeyEnum.DASHBOARD_LOAD_CANCELED)]
        public void LoadCanceled(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.DASHBOARD_LOAD_CANCELED受信");
            // Turning the indicator off also means any late result for the cancelled load is
            // ignored by the gated branches of ModelPropertyChanged.
            this.IsShowIndicator = false;
        }
        #endregion

        /// <summary>
        /// モデルのプロパティ変更通知のイベントハンドラ
        /// </summary>
        /// <param name="e"></param>
        private void ModelPropertyChanged(PropertyChangedEventArgs e)
        {
            // Dispatches on the model property name. Full, file, past and single-post results are
            // queued onto the UI dispatcher with DispatcherHelper.BeginInvoke, so the list is
            // rebuilt on the UI thread. New-arrival results are counted inline.
            if (e.PropertyName.Equals("UserInfo"))
            {
                // ユーザ情報の更新
                foreach (KeyValuePair<string, object> info in dashboardNewsFeedModel.UserInfo)
                {
                    switch (info.Key)
                    {
                        case "name":
                            dashboardNewsFeedModel.SNSUserName = info.Value.ToString();
                            CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_SET_LOGIN_USER_NAME);
                            // The title switches to the user's name only while no group is
                            // selected, so a group caption chosen earlier is kept.
                            if (dashboardNewsFeedModel.SNSGroupID == null)
                            {
                                this.CaptionName = dashboardNewsFeedModel.SNSUserName;
                                this.CaptionColor = new SolidColorBrush(Colors.Transparent);
                                // The brush is frozen right after creation, which makes it
                                // read-only and usable from threads other than the one that made
                                // it.
                                this.CaptionColor.Freeze();
                            }
                            break;
                        case "id":
                            dashboardNewsFeedModel.SNSUserID = info.Value.ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (e.PropertyName.Equals("Contributions"))
            {
                // グループフィードの取得
                if (this.IsShowIndicator)
                {
                    // The action runs later on the UI thread, but the badge is reset right away,
                    // before the action executes.
                    Action action = this.LoadContributionsDispatchAction;
                    DispatcherHelper.BeginInvoke(action);
                    this.NewArrivalsCount = 0;
                }
            }
            else if (e.PropertyName.Equals("Files"))
            {
                // ファイルの取得
                if (this.IsShowIndicator)
                {
                    Action action = this.LoadFileDispatchAction;
                    DispatcherHelper.BeginInvoke(action);
                    this.NewArrivalsCount = 0;
                }
            }
            else if (e.PropertyName.Equals("PastContributions"))
            {
                // 過去のグループフィードの取得
                if (this.IsShowIndicator)
                {
                    // Unlike the other load branches, this one does not reset NewArrivalsCount.
                    // For a group feed LoadPastFileDispatchAction resets it, and for a user feed
                    // it stays as it was.
                    Action action = this.AddPastContributionsDispatchAction;
                    DispatcherHelper.BeginInvoke(action);
                }
            }
            else if (e.PropertyName.Equals("PastFiles"))
            {
                // 過去のファイルの取得
                if (this.IsShowIndicator)
                {
                    Action action = this.LoadPastFileDispatchAction;
                    DispatcherHelper.BeginInvoke(action);
                    this.NewArrivalsCount = 0;
                }
            }
            else if (e.PropertyName.Equals("NewestContributions"))
            {
                // 新着フィードの取得
                if (!this.IsShowIndicator)
                {
                    // Runs only when no load is pending, so a periodic newest-posts result cannot
                    // interfere with a rebuild in progress. The fetched posts go through the same
                    // filter as a full load before they are compared.
                    List<DashboardContributionViewModel> tempList = new List<DashboardContributionViewModel>();
                    foreach (JsonObject contributionJsonModel in dashboardNewsFeedModel.NewestContributions)
                    {
                        DashboardContributionViewModel newestViewModel = this.CreateContributionViewModel(contributionJsonModel);
                        if (newestViewModel != null && ContributionViewModelChecker(newestViewModel))
                        {
                            tempList.Add(newestViewModel);
                        }
                    }
                    this.NewArrivalsCount = 0;
                    // Counts the leading fetched posts that are newer than the first displayed
                    // feed item, and stops at the first one that is not. For example, with a first
                    // displayed feed at 10:00 and fetched posts at 10:05, 10:03 and 10:00, the
                    // count becomes 2. When the displayed list is empty nothing is counted, and
                    // when it holds only files every fetched post counts.
                    for (int index = 0; index < tempList.Count; index++)
                    {
                        if (this.ContributionViewModelList.Count <= 0)
                        {
                            break;
                        }
                        DashboardContributionViewModel newest = null;
                        for (int dbCount = 0; dbCount < this.ContributionViewModelList.Count; dbCount++)
                        {
                            if (this.ContributionViewModelList[dbCount].Type == DashboardContributionViewModel.ContributionType.Feed)
                            {
                                newest = this.ContributionViewModelList[dbCount];
                                break;
                            }
                        }
                        if (newest == null)
                        {
                            this.NewArrivalsCount++;
                        }
                        else
                        {
                            // A post with the same id as the current top feed, or one that is not
                            // strictly newer, ends the count. This relies on the fetched posts
                            // being ordered newest first.
                            if (newest.ContributionId != tempList[index].ContributionId && newest.UpdateTime < tempList[index].UpdateTime)
                            {
                                this.NewArrivalsCount++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else if (e.PropertyName.Equals("SpecifiedContributions"))
            {
                // いいね及びコメント通知を受けたとき
                if (this.IsShowIndicator)
                {
                    // Replaces one post (after a like or comment notification) in place. It is
                    // queued only while the indicator is on.
                    Action action = this.SetSpecifiedContributionsDispatchAction;
                    DispatcherHelper.BeginInvoke(action);
                }
            }
        }

        /// <summary>
        /// グループフィードの取得時に呼び出される表示更新Action
        /// </summary>
        private void LoadContributionsDispatchAction()
        {
            // A fresh temporary list collects the converted posts. For a user feed it becomes the
            // displayed list at the end. For a group feed it is held until LoadFileDispatchAction
            // merges the files into it.
            this.tempViewModelList = new ObservableCollection<DashboardContributionViewModel>();

            foreach (JsonObject contributionJsonModel in dashboardNewsFeedModel.Contributions)
            {
                DashboardContributionViewModel newViewModel = this.CreateContributionViewModel(contributionJsonModel);
                if (newViewModel != null && ContributionViewModelChecker(newViewModel))
                {
                    // IsCommentShowing looks up the same id in the list still on screen, so a
                    // refresh keeps each post's comments expanded or collapsed. After a feed
                    // switch the list was nulled, so every post starts collapsed.
                    newViewModel.IsShowComments = IsCommentShowing(contributionJsonModel);
                    // Assigning through the property turns the indicator off as a side effect. The
                    // group branch below turns it back on before requesting files.
                    if (this.ContributionViewModelList == null)
                    {
                        this.ContributionViewModelList = new ObservableCollection<DashboardContributionViewModel>();
                    }
                    // リストの件数が1000件未満の時のみ処理
                    if (this.tempViewModelList.Count < 1000)
                    {
                        this.tempViewModelList.Add(newViewModel);
                    }
                    else
                    {
                        logger.Error("[ダッシュボード]：フィード表示件数が1000件に達しました。");
                        MDCommonDialog.OpenDialog(DashboardMessageResources.DB_WARNING_OVER_1000, MDCommonDialog.DialogButtonType.Ok
                        ,new Action<DialogButtonEnum>((result) =>
                        {
                            logger.Info("OP:OKボタン押下 [DB_WARNING_OVER_1000]");
                        }));
                        // Once 1000 posts are collected, the dialog is shown once and the rest of
                        // this batch is dropped.
                        break;
                    }
                }
            }
            this.NewArrivalsCount = 0;

            // グループフィードの場合はファイルを取得
            if (dashboardNewsFeedModel.SNSGroupID != null)
            {
                // The indicator must be true before GetFilesData, because the "Files" notification
                // is handled only while it is on. The posts stay in the temporary list and are not
                // shown yet.
                this.IsShowIndicator = true;
                dashboardNewsFeedModel.GetFilesData();
            }
            else
            {
                // ユーザーフィードの場合はオブジェクトへ格納
                this.ContributionViewModelList = this.tempViewModelList;
                // A new empty temporary list replaces the one just published, so the displayed
                // collection and the temporary one are never the same object.
                this.tempViewModelList = new ObservableCollection<DashboardContributionViewModel>();
            }
        }

        /// <summary>
        /// ファイルの取得時に呼び出される表示更新Action
        /// </summary>
        private void LoadFileDispatchAction()
        {
            // Publishes the group's posts held since LoadContributionsDispatchAction, then merges
            // files into that same collection. The assignment also turns the indicator off.
            this.ContributionViewModelList = this.tempViewModelList;
            this.tempViewModelList = new ObservableCollection<DashboardContributionViewModel>();

            foreach (JsonObject fileJsonModel in dashboardNewsFeedModel.Files)
            {
                DashboardContributionViewModel newViewModel = this.CreateFileViewModel(fileJsonModel);
                if (newViewModel != null)
                {
                    newViewModel.IsShowComments = false;
                    if (this.ContributionViewModelList.Count < 1000)
                    {
                        // With no feed items on screen (for example, a group with no posts) files
                        // are simply appended in the order received, with no duplicate check.
                        if (CheckFeedCount(this.ContributionViewModelList) == 0)
                        {
                            this.ContributionViewModelList.Add(newViewModel);
                        }
                        else
                        {
                            for (int index = 0; index < this.ContributionViewModelList.Count; index++)
                            {
                                // フィードに対しそれぞれの更新時刻と同じか新しいかチェック
                                if (CheckNewestTime(this.ContributionViewModelList[index]) <= newViewModel.UpdateTime)
                                {
                                    // The file goes before the first item whose latest activity,
                                    // meaning the post itself or its newest comment, is not later
                                    // than the file's time. If its id is already listed it is
                                    // skipped. A file older than every item finds no position and
                                    // is not added.
                                    bool overlap = false;
                                    foreach (DashboardContributionViewModel vm in ContributionViewModelList) {
                                        if (vm.ContributionId == newViewModel.ContributionId) {
                                            overlap = true;
                                            break;
                                        }
                                    }
                                    if (overlap) {
                                        break;
                                    }
                                    // For example, with items whose latest activity is 10:30,
                                    // 10:10 and 09:50, a file at 10:20 is inserted at index 1,
                                    // between the first two.
                                    this.ContributionViewModelList.Insert(index, newViewModel);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        logger.Error("[ダッシュボード]：フィード表示件数が1000件に達しました。");
                        MDCommonDialog.OpenDialog(DashboardMessageResources.DB_WARNING_OVER_1000, MDCommonDialog.DialogButtonType.Ok
                        , new Action<DialogButtonEnum>((result) =>
                        {
                            logger.Info("OP:OKボタン押下 [DB_WARNING_OVER_1000]");
                        }));
                        break;
                    }
                } 
            }
            // The indicator is turned off explicitly here because the list assignment above
            // happened before the merge finished.
            this.IsShowIndicator = false;
            this.NewArrivalsCount = 0;
        }

        /// <summary>フィードの件数をチェック</summary>
        /// <param name="vmList">判定対象</param>
        /// <returns></returns>
        private int CheckFeedCount(ObservableCollection<DashboardContributionViewModel> vmList)
        {
            // Counts only Feed-type items. Files are excluded, so a list of 3 posts and 2 files
            // gives 3, and an empty list gives 0.
            int count = 0;
            foreach (DashboardContributionViewModel vm in vmList)
            {
                if (vm.Type == DashboardContributionViewModel.ContributionType.Feed)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>データの最新となっている時間を返す</summary>
        /// <param name="vm">判定対象のViewModel</param>
        /// <returns></returns>
        private DateTime CheckNewestTime(DashboardContributionViewModel vm)
        {
            // Returns the later of the post time and all its comment times. For example, a post at
            // 09:00 with comments at 09:30 and 09:10 gives 09:30, and a post with no comments
            // gives its own time.
            DateTime dt = vm.UpdateTime;

            foreach (DashboardCommentViewModel comment in vm.CommentList)
            {
                if (dt <= comment.UpdateTime)
                {
                    dt = comment.UpdateTime;
                }
            }

            return dt;
        }

        /// <summary>
        /// 過去のグループフィードの取得時に呼び出される表示更新Action
        /// </summary>
        private void AddPastContributionsDispatchAction()
        {
            // Reset before the loop so LoadPastFileDispatchAction sees only the posts added by
            // this request.
            this.addedFeedCount = 0;
            foreach (JsonObject contributionJsonModel in dashboardNewsFeedModel.PastContributions)
            {
                // Older posts are appended only when the list already has items. A post whose id
                // equals the current last item is skipped, because a request based on the last
                // item's time can return that item again.
                DashboardContributionViewModel pastViewModel = this.CreateContributionViewModel(contributionJsonModel);
                // 最後のフィードと同じものまで取得の可能性があるためその場合は削除
                if (pastViewModel != null && this.ContributionViewModelList != null && this.ContributionViewModelList.Count > 0 && this.ContributionViewModelList.Last().ContributionId != pastViewModel.ContributionId && ContributionViewModelChecker(pastViewModel))
                {
                    // Unlike the first load, the cap here is checked against the displayed list
                    // itself, since older posts are appended to it directly.
                    if (this.ContributionViewModelList.Count < 1000)
                    {
                        this.ContributionViewModelList.Add(pastViewModel);
                        this.addedFeedCount++;
                    }
                    else
                    {
                        logger.Error("[ダッシュボード]：フィード表示件数が1000件に達しました。");
                        MDCommonDialog.OpenDialog(DashboardMessageResources.DB_WARNING_OVER_1000, MDCommonDialog.DialogButtonType.Ok
                        , new Action<DialogButtonEnum>((result) =>
                        {
                            logger.Info("OP:OKボタン押下 [DB_WARNING_OVER_1000]");
                        }));
                        break;
                    }
                }
            }
            this.IsShowIndicator = false;
            // グループの場合はファイルを取得
            if (dashboardNewsFeedModel.SNSGroupID != null)
            {
                // The number of file items already shown is passed to the model. For example, 12
                // items of which 9 are posts gives 3. The indicator is turned back on first so the
                // "PastFiles" notification is handled.
                int count = this.ContributionViewModelList.Count - CheckFeedCount(this.ContributionViewModelList);
                this.IsShowIndicator = true;
                dashboardNewsFeedModel.GetPastFilesData(count);
            }
        }

        /// <summary>
        /// 過去のファイルの取得時に呼び出される表示更新Action
        /// </summary>
        private void LoadPastFileDispatchAction()
        {
            foreach (JsonObject fileJsonModel in dashboardNewsFeedModel.PastFiles)
            {
                DashboardContributionViewModel pastViewModel = this.CreateFileViewModel(fileJsonModel);
                if (pastViewModel != null)
                {
                    pastViewModel.IsShowComments = false;
                    if (this.ContributionViewModelList.Count < 1000)
                    {
                        // When no older posts were added, files are appended at the end, skipping
                        // ids already present. Otherwise they are merged by time using the same
                        // rule as LoadFileDispatchAction.
                        if (this.addedFeedCount == 0)
                        {
                            bool overlap = false;
                            foreach (DashboardContributionViewModel vm in ContributionViewModelList) {
                                if (vm.ContributionId == pastViewModel.ContributionId) {
                                    overlap = true;
                                    break;
                                }
                            }
                            if (!overlap) {
                                this.ContributionViewModelList.Add(pastViewModel);
                            }
                        }
                        else
                        {
                            // A file older than every item's latest activity finds no position in
                            // this loop and is not added.
                            for (int index = 0; index < this.ContributionViewModelList.Count; index++)
                            {
                                // フィードに対しそれぞれの更新時刻と同じか新しいかチェック
                                if (CheckNewestTime(this.ContributionViewModelList[index]) <= pastViewModel.UpdateTime)
                                {
                                    bool overlap = false;
                                    foreach (DashboardContributionViewModel vm in ContributionViewModelList) {
                                        if (vm.ContributionId == pastViewModel.ContributionId) {
                                            overlap = true;
                                            break;
                                        }
                                    }
                                    if (overlap) {
                                        break;
                                    }
                                    this.ContributionViewModelList.Insert(index, pastViewModel);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        logger.Error("[ダッシュボード]：フィード表示件数が1000件に達しました。");
                        MDCommonDialog.OpenDialog(DashboardMessageResources.DB_WARNING_OVER_1000, MDCommonDialog.DialogButtonType.Ok
                        , new Action<DialogButtonEnum>((result) =>
                        {
                            logger.Info("OP:OKボタン押下 [DB_WARNING_OVER_1000]");
                        }));
                        break;
                    }
                }
            }
            // Clears the per-request counter and ends loading, and the new-arrival badge is reset
            // as after a full load.
            this.addedFeedCount = 0;
            this.IsShowIndicator = false;
            this.NewArrivalsCount = 0;
        }

        /// <summary>
        /// 特定の投稿取得時に呼び出される表示更新Action
        /// </summary>
        private void SetSpecifiedContributionsDispatchAction()
        {
            // Builds a new item from the single refreshed post and replaces the item with the same
            // id, keeping its comment expansion state. If the id is no longer listed, nothing
            // changes except the indicator.
            DashboardContributionViewModel specifiedContributionViewModel = this.CreateContributionViewModel(dashboardNewsFeedModel.SpecifiedContributions);
            for (int index = 0; index < this.ContributionViewModelList.Count; index++)
            {
                if (this.ContributionViewModelList[index].ContributionId == specifiedContributionViewModel.ContributionId)
                {
                    specifiedContributionViewModel.IsShowComments = this.ContributionViewModelList[index].IsShowComments;
                    this.ContributionViewModelList[index] = specifiedContributionViewModel;
                    break;
                }
            }
            this.IsShowIndicator = false;
        }

        /// <summary>
        /// コントリビューション引数jasonデータと一致するViewModelのコメント表示プロパティを返す
        /// 未存在の場合はデフォルトの非表示を返す
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        private bool IsCommentShowing(JsonObject jsonData)
        {
            // Returns false when nothing is displayed, when the JSON has no "id" key, or when no
            // listed item has that id.
            if (this.ContributionViewModelList == null)
            {
                return false;
            }

            foreach (KeyValuePair<string, object> jsonPair in jsonData)
            {
                switch (jsonPair.Key)
                {
                    // Any number of keys are scanned, but the method returns on the first
                    // displayed item whose id matches the JSON "id" value.
                    case "id":
                        foreach (DashboardContributionViewModel viewModel in this.ContributionViewModelList)
                        {
                            if (jsonPair.Value.ToString() == viewModel.ContributionId)
                            {
                                return viewModel.IsShowComments;
                            }
                        }
                        break;
                }
            }
            return false;
        }

        #region ボタン
        /// <summary> 新しいメッセージを送信する動作</summary>
        private void PushSendContributionButton()
        {
            logger.Info("[ダッシュボード]：投稿送信ボタン押下");
            // The model reports the outcome through SendContributionSuccessed or ConnectionFailed,
            // which clear the inputs or turn the indicator off.
            dashboardNewsFeedModel.SendContribution(SendContributionText, SendPicturePath);
            this.IsShowIndicator = true;
        }

        /// <summary>最新情報を更新する動作</summary>
        private void PushNewestContributionButton()
        {
            logger.Info("[ダッシュボード]：フィード更新ボタン押下");
            this.IsShowNewArrival = false;
            // The indicator is set before the fetch so that the resulting "Contributions"
            // notification passes the gate in ModelPropertyChanged.
            this.IsShowIndicator = true;
            dashboardNewsFeedModel.GetContributionData();
        }

        /// <summary>過去の情報を更新する動作</summary>
        private void PushPastContributionButton()
        {
            logger.Info("[ダッシュボード]：もっと見るボタン押下");
            if (this.ContributionViewModelList != null && this.ContributionViewModelList.Count != 0)
            {
                // The time of the last displayed item, post or file, is the cursor for fetching
                // older posts. With an empty or null list the button does nothing.
                DateTime lastUpdateTime = this.ContributionViewModelList.Last().UpdateTime;
                this.IsShowIndicator = true;
                dashboardNewsFeedModel.GetPastContributionData(lastUpdateTime);
            }
        }

        /// <summary>コントリビューションビューモデルを作成する動作</summary>
        /// <param name="jsonModel"></param>
        /// <returns></returns>
        private DashboardContributionViewModel CreateContributionViewModel(JsonObject jsonModel)
        {
            // Posts use auto width (NaN) for the action buttons and zero width for the file area,
            // which is the reverse of CreateFileViewModel. Unknown JSON keys are ignored.
            DashboardContributionViewModel viewModel = new DashboardContributionViewModel();
            viewModel.Type = DashboardContributionViewModel.ContributionType.Feed;
            viewModel.ButtonWidth = double.NaN;
            viewModel.FileWidth = 0;

            foreach (KeyValuePair<string, object> contribution in jsonModel)
            {
                switch (contribution.Key)
                {
                    case "id":
                        viewModel.ContributionId = contribution.Value.ToString();
                        // The post link is built differently for the user feed and a group feed,
                        // based on the group id current when the item is created.
                        if (dashboardNewsFeedModel.SNSGroupID == null)
                        {
                            viewModel.PostLinkPath = dashboardNewsFeedModel.CreateUserFeedPostPath(viewModel.ContributionId);
                        }
                        else
                        {
                            viewModel.PostLinkPath = dashboardNewsFeedModel.CreateGroupFeedPostPath(viewModel.ContributionId);
                        }
                        break;
                    case "from":
                        JsonObject fromJsonModel = (JsonObject)contribution.Value;
                        foreach (KeyValuePair<string, object> fromPair in fromJsonModel)
                        {
                            if (fromPair.Key.Equals("name"))
                            {
                                viewModel.UserName = fromPair.Value.ToString();
                            }
                            else if (fromPair.Key.Equals("id"))
                            {
                                viewModel.UserIconPath = dashboardNewsFeedModel.CreateUserIconPath(fromPair.Value.ToString());
                            }
                        }
                        break;
                    case "message":
                        viewModel.Message = contribution.Value.ToString();
                        break;
                    case "picture":
                        viewModel.PicturePath = contribution.Value.ToString();
                        break;
                    case "name":
                        viewModel.ColumTitle = contribution.Value.ToString();
                        break;
                    case "description":
                        viewModel.ColumContent = contribution.Value.ToString();
                        break;
                    case "link":
                        viewModel.ColumLinkPath = contribution.Value.ToString();
                        break;
                    // Each entry of the "data" array becomes a comment item, in array order.
                    case "comments":
                        JsonObject commentsJsonModel = (JsonObject)contribution.Value;
                        foreach (KeyValuePair<string, object> commentsPair in commentsJsonModel)
                        {
                            if (commentsPair.Key.Equals("data"))
                            {
                                List<JsonObject> commentsJsonModelCache = new List<JsonObject>();
                                foreach (object commentJsonModelObj in (JsonArray)commentsPair.Value)
                                {
                                    commentsJsonModelCache.Add((JsonObject)commentJsonModelObj);
                                }

                                foreach (JsonObject commentJsonModel in commentsJsonModelCache)
                                {
                                    DashboardCommentViewModel comment = this.CreateCommentViewModel(commentJsonModel);
                                    if (comment != null)
                                    {
                                        viewModel.CommentList.Add(comment);
                                    }
                                }
                            }
                        }
                        break;
                    case "created_time":
                        viewModel.UpdateTime = this.dashboardNewsFeedModel.ConvertFromFacebookTime(contribution.Value.ToString());
                        break;
                    case "actions":
                        // Every value inside each action object is compared with "Comment" and
                        // "Like". A match enables that button, and other values are ignored.
                        JsonArray actionsJsonModel = (JsonArray)contribution.Value;
                        foreach (object action in (JsonArray)actionsJsonModel)
                        {
                            JsonObject actionData = action as JsonObject;
                            foreach (KeyValuePair<string, object> actionPair in actionData)
                            {
                                if (actionPair.Value.Equals("Comment"))
                                {
                                    viewModel.IsShowCommentButton = true;
                                    continue;
                                }
                                else if (actionPair.Value.Equals("Like"))
                                {
                                    viewModel.IsShowLikeButton = true;
                                    continue;
                                }
                            }
                        }
                        break;
                }
            }

            // Summaries are requested only after all keys are read, so they run just for posts
            // whose actions include comment or like.
            if (viewModel.IsShowCommentButton)
            {
                viewModel.GetCommentSummary();
            }

            if (viewModel.IsShowLikeButton)
            {
                viewModel.GetLikeSummary();
                viewModel.GetLikeExistence();
            }
            return viewModel;
        }

        /// <summary>ファイルビューモデルを作成する動作</summary>
        /// <param name="jsonModel"></param>
        /// <returns></returns>
        private DashboardContributionViewModel CreateFileViewModel(JsonObject jsonModel)
        {
            DashboardContributionViewModel viewModel = new DashboardContributionViewModel();
            viewModel.Type = DashboardContributionViewModel.ContributionType.File;
            // File items show the file area at auto width and hide the action buttons with zero
            // width. Their link always uses the group file path.
            viewModel.FileWidth = double.NaN;
            viewModel.ButtonWidth = 0;

            foreach (KeyValuePair<string, object> file in jsonModel)
            {
                switch (file.Key)
                {
                    case "id":
                        viewModel.ContributionId = file.Value.ToString();
                        viewModel.PostLinkPath = dashboardNewsFeedModel.CreateGroupFilePath(viewModel.ContributionId);
                        break;
                    case "from":
                        JsonObject fromJsonModel = (JsonObject)file.Value;
                        foreach (KeyValuePair<string, object> fromPair in fromJsonModel)
                        {
                            if (fromPair.Key.Equals("name"))
                            {
                                viewModel.UserName = fromPair.Value.ToString();
                            }
                            else if (fromPair.Key.Equals("id"))
                            {
                                viewModel.UserIconPath = dashboardNewsFeedModel.CreateUserIconPath(fromPair.Value.ToString());
                            }
                        }
                        break;
                    case "download_link":
                        viewModel.FileDownloadPath = file.Value.ToString();
                        // The title is the last path segment of the download link, URL-decoded.
                        // For example, a link ending in "report%20v2.pdf" gives "report v2.pdf".
                        viewModel.FileTitle = HttpUtility.UrlDecode(Path.GetFileName(viewModel.FileDownloadPath));
                        break;
                    case "message":
                        viewModel.Message = file.Value.ToString();
                        break;
                    case "updated_time":
                        viewModel.UpdateTime = this.dashboardNewsFeedModel.ConvertFromFacebookTime(file.Value.ToString());
                        break;
                }
            }
            return viewModel;
        }

        /// <summary>
        /// フィード単体についてのチェックを行う
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        private bool ContributionViewModelChecker(DashboardContributionViewModel vm)
        {
            // 投稿本文が空欄であるかどうか（全てのプロパティが空欄であるかどうか）
            if (vm.Message == null && vm.PicturePath == null && vm.ColumTitle == null
                && vm.ColumContent == null && vm.ColumLinkPath == null)
            {
                return false;
            }

            // ユーザーフィードの場合は自動的に投稿されるコメントを省く
            String[] splitWord = vm.ContributionId.Split('_');
            // Ids are split on underscores, and a first segment of "0" marks the post as filtered
            // out. For example, "0_123" is rejected and "123_456" is kept.
            if (splitWord.Length > 0 && splitWord[0].Equals("0"))
            {
                return false;
            }

            return true;
        }

        /// <summary>コメントビューモデルを作成する動作</summary>
        /// <param name="jsonModel"></param>
        /// <returns></returns>
        private DashboardCommentViewModel CreateCommentViewModel(JsonObject jsonModel)
        {
            // Maps the id, author name and icon, text and created time of one comment. Other keys
            // are ignored.
            DashboardCommentViewModel viewModel = new DashboardCommentViewModel();

            foreach (KeyValuePair<string, object> comment in jsonModel)
            {
                switch (comment.Key)
                {
                    case "id":
                        viewModel.CommentId = comment.Value.ToString();
                        break;
                    case "from":
                        JsonObject fromJsonModel = (JsonObject)comment.Value;
                        foreach (KeyValuePair<string, object> fromPair in fromJsonModel)
                        {
                            if (fromPair.Key.Equals("name"))
                            {
                                viewModel.UserName = fromPair.Value.ToString();
                            }
                            else if (fromPair.Key.Equals("id"))
                            {
                                viewModel.UserIconPath = dashboardNewsFeedModel.CreateUserIconPath(fromPair.Value.ToString());
                            }
                        }
                        break;
                    case "message":
                        viewModel.Comment = comment.Value.ToString();
                        break;
                    case "created_time":
                        viewModel.UpdateTime = this.dashboardNewsFeedModel.ConvertFromFacebookTime(comment.Value.ToString());
                        break;
                }
            }
            return viewModel;
        }

        /// <summary>投稿グループを選択する動作</summary>
        private void PushSelectorButton()
        {
            // Toggles the group selector panel open or closed on each press.
            if (this.IsShowGroupSelecter)
            {
                logger.Info("[ダッシュボード]：フィードセレクタ非表示");
                this.IsShowGroupSelecter = false;
            }
            else
            {
                logger.Info("[ダッシュボード]：フィードセレクタ表示");
                this.IsShowGroupSelecter = true;
            }
        }

        /// <summary>ユーザーフィードに切り替える動作</summary>
        private void PushUserFeedButton()
        {
            logger.Info("[ダッシュボード]：ユーザフィード切替ボタン押下");
            // The null assignment turns the indicator off through the list setter, so the
            // indicator is set to true afterwards, before GetContributionData. Clearing the group
            // id makes CreateContributionViewModel build user-feed links.
            this.ContributionViewModelList = null;
            dashboardNewsFeedModel.SNSGroupID = null;
            this.CaptionColor = new SolidColorBrush(Colors.Transparent);
            this.IsShowIndicator = true;

            if (dashboardNewsFeedModel.SNSUserName != null)
            {
                this.CaptionName = dashboardNewsFeedModel.SNSUserName;
            }

            dashboardNewsFeedModel.GetContributionData();
            this.IsShowGroupSelecter = false;
        }

        /// <summary>
        /// 送信する画像を解除する動作
        /// </summary>
        private void PushDeleteButton()
        {
            logger.Info("[ダッシュボード]：添付画像解除ボタン押下");
            this.SendPicturePath = null;
            this.DeleteButtonHeight = 0d;
        }

        /// <summary>フィードのリロード用の動作</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [CommunicationProxy(FacebookCommunicationKeyEnum.DASHBOARD_CHANGE_FEED_REQUEST)]
        public void MessageReceive_DashboardChangeFeedRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.DASHBOARD_CHANGE_FEED_REQUEST受信");
            // Feed change requests are ignored while a load is pending, so two fetches never race
            // over the same temporary list.
            if (!this.IsShowIndicator)
            {
                // The exact runtime type is compared, so only these two parameter types are
                // handled and other types are ignored.
                if (e.Parameter.GetType() == typeof(GroupSelecterItem))
                {
                    GroupSelecterItem groupSelecterItem = e.Parameter as GroupSelecterItem;
                    if (dashboardNewsFeedModel.SNSGroupID != groupSelecterItem.SNSGroupId)
                    {
                        dashboardNewsFeedModel.SNSGroupID = groupSelecterItem.SNSGroupId;
                        this.CaptionName = groupSelecterItem.SNSGroupName;
                        this.CaptionColor = groupSelecterItem.GroupColorBrush;
                        this.ContributionViewModelList = null;
                        this.IsShowIndicator = true;
                        dashboardNewsFeedModel.GetContributionData();
                        this.IsShowGroupSelecter = false;
                        logger.Info("[ダッシュボード]：" + groupSelecterItem.SNSGroupName + "グループフィード表示");
                    }
                }
                else if (e.Parameter.GetType() == typeof(DashboardGroupViewModel))
                {
                    DashboardGroupViewModel dashboardGroupViewModel = e.Parameter as DashboardGroupViewModel;
                    // When the first group entry is selected, the caption always updates, but
                    // posts are fetched again only if the group id actually changed.
                    if (dashboardGroupViewModel.MDGroupViewModelList.Count > 0 && dashboardGroupViewModel.MDGroupViewModelList[0].IsSelect)
                    {
                        String groupId = dashboardNewsFeedModel.SNSGroupID;
                        dashboardNewsFeedModel.SNSGroupID = dashboardGroupViewModel.FacebookGroupId;
                        this.CaptionName = dashboardGroupViewModel.FacebookGroupName;
                        this.CaptionColor = dashboardGroupViewModel.MDGroupViewModelList[0].GroupColorBrush;
                        // グループIDが変わるの場合、フィード取得
                        if (groupId != dashboardNewsFeedModel.SNSGroupID)
                        {
                            this.ContributionViewModelList = null;
                            this.IsShowIndicator = true;
                            dashboardNewsFeedModel.GetContributionData();
                            logger.Info("[ダッシュボード]：" + dashboardGroupViewModel.FacebookGroupName + "グループフィード表示");
                        }
                    }
                    else if (dashboardNewsFeedModel.SNSGroupID != null && dashboardNewsFeedModel.SNSGroupID == dashboardGroupViewModel.FacebookGroupId)
                    {
                        // Deselecting the group that is currently shown switches back to the user
                        // feed. The caption keeps the previous text if the user name is not yet
                        // known.
                        dashboardNewsFeedModel.SNSGroupID = null;
                        if (dashboardNewsFeedModel.SNSUserName != null)
                        {
                            this.CaptionName = dashboardNewsFeedModel.SNSUserName;
                        }
                        this.CaptionColor = new SolidColorBrush(Colors.Transparent);
                        this.ContributionViewModelList = null;
                        this.IsShowIndicator = true;
                        dashboardNewsFeedModel.GetContributionData();
                        logger.Info("[ダッシュボード]：ユーザフィード表示");
                    }
                }
            }
        }

        /// <summary>フィードの再表示用の動作</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [CommunicationProxy(FacebookCommunicationKeyEnum.DASHBOARD_SHOW_GROUP_FEED_REQUEST)]
        public void MessageReceive_DashboardShowGroupFeedRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.DASHBOARD_SHOW_GROUP_FEED_REQUEST受信");
            if (!this.IsShowIndicator)
            {
                // Similar to the selection branch above but with no selection check. It shows the
                // given group, and uses a transparent caption when the group list is empty.
                DashboardGroupViewModel dashboardGroupViewModel = e.Parameter as DashboardGroupViewModel;
                String groupId = dashboardNewsFeedModel.SNSGroupID;
                dashboardNewsFeedModel.SNSGroupID = dashboardGroupViewModel.FacebookGroupId;
                this.CaptionName = dashboardGroupViewModel.FacebookGroupName;
                if (dashboardGroupViewModel.MDGroupViewModelList.Count > 0)
                {
                    this.CaptionColor = dashboardGroupViewModel.MDGroupViewModelList[0].GroupColorBrush;
                }
                else
                {
                    this.CaptionColor = new SolidColorBrush(Colors.Transparent);
                }
                // グループIDが変わるの場合、フィード取得
                if (groupId != dashboardNewsFeedModel.SNSGroupID)
                {
                    this.ContributionViewModelList = null;
                    this.IsShowIndicator = true;
                    dashboardNewsFeedModel.GetContributionData();
                    logger.Info("[ダッシュボード]：" + dashboardGroupViewModel.FacebookGroupName + "グループフィード表示");
                }
            }
        }

        /// <summary>
        /// 署名ドラッグ時にドロップ領域を表示する
        /// </summary>
        /// <param name="sender">受け取った時にイベントを発生させたオブジェクト</param>
        /// <param name="e">送信するメッセージオブジェクト</param>
        [GlobalVariableManager(GlobalVariableKeyEnum.IS_MATERIAL_DRAGGING)]
        public void OpenDeleteLayer(object sender, PropertyChangeEventArgs e)
        {
            logger.Info(this.ToString() + "：FacebookCommunicationKeyEnum.IS_MATERIAL_DRAGGING受信");
            // Only a Boolean value is acted on. True raises "ShowDropLayer" and false raises
            // "HideDropLayer" through the Messenger, which Messenger_Raised turns into
            // IsShowDropArea.
            if(e.Latest is Boolean)
            {
                string interactionMessage = (bool)e.Latest ? "ShowDropLayer" : "HideDropLayer";
                this.Messenger.RaiseAsync(new InteractionMessage(interactionMessage));
            }
        }

        /// <summary>
        /// Messegerである処理を実行した際に表示を切り替える
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Messenger_Raised(object sender, InteractionMessageRaisedEventArgs e)
        {
            // Any message key other than "ShowDropLayer" hides the drop area.
            if(e.Message.MessageKey.Equals("ShowDropLayer"))
            {
                this.IsShowDropArea = true;
            }
            else
            {
                this.IsShowDropArea = false;
            }
        }

        /// <summary>
        /// IDropDataReceivableの実装
        /// 画像がドロップされた時にイベントを発行する
        /// </summary>
        /// <param name="droppedData">ドロップされたオブジェクト</param>
        /// <returns>ドロップ完了処理成功かどうか</returns>
        public bool RecieveDroppedData(object droppedData)
        {
            // Returns false only for a null drop. Handled drops, rejected non-image drops and
            // failed drops all return true.
            try
            {
                if (droppedData == null)
                {
                    return false;
                }
                if (droppedData is IMDDragItem)
                {
                    //受取ったオブジェクトがMDDragItemのメンバインスタンスか判断
                    IMDDragItem item = droppedData as IMDDragItem;
                    if (item.ItemType == MDDragItemType.Material)
                    {
                        logger.Info("[ダッシュボード]：画像がドロップされました");
                        // An image material is expected to be both a window container, which
                        // supplies the source file name, and an image viewer container, which
                        // supplies the strokes and the displayed size.
                        WindowContainerViewModel viewModel = droppedData as WindowContainerViewModel;
                        ImageviewerContainerViewModel imageModel = droppedData as ImageviewerContainerViewModel;
                        String imgPath = viewModel.Entity.ImageFilename;

                        // Each drop gets its own uniquely named folder under the dashboard temp
                        // folder, which the constructor clears on the next start.
                        DirectoryInfo folder = IOHelper.CreateUniqueFolderName(Path.GetTempPath() + "TELDANEX\\MagicDesktop\\Dashboard\\", null);
                        var dirPath = folder.FullName + "\\";
                        if (!File.Exists(dirPath))
                        {
                            Directory.CreateDirectory(dirPath);
                        }

                        string ext = Path.GetExtension(imgPath);

                        // 投稿用画像の保存
                        var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIGINSTANCE) as EntityConfig;
                        // The composed image keeps the displayed pixel width when an image is
                        // shown, and otherwise uses the configured maximum viewer size.
                        int desiredWidth = imageModel.ViewImage != null ? imageModel.ViewImage.PixelWidth : config.ImageViewerImageSizeMax;

                        // Writes the source image with its strokes drawn on as "<item id><source
                        // extension>" in the new folder, for example "<folder>\42.png" for item 42
                        // and a .png source.
                        ImageUtility.SaveComposeImage(imgPath, imageModel.ImageStrokes, desiredWidth, dirPath + item.Id + ext);

                        // フィード側に送信
                        this.SendPicturePath = dirPath + item.Id + ext;
                        // Attaching the path and showing the 25-high delete button together makes
                        // the image part of the next post.
                        this.DeleteButtonHeight = 25;
                    }
                    else
                    {
                        logger.Warn("[ダッシュボード]：画像ではないオブジェクトがドロップされました");
                        MDCommonDialog.OpenDialog(DashboardMessageResources.DB_WARNING_CANNOT_DROP, MDCommonDialog.DialogButtonType.Ok,
                        new Action<DialogButtonEnum>((result) =>
                        {
                            logger.Info("OP:OKボタン押下 [DB_WARNING_CANNOT_DROP]");
                        }));
                    }
                }

                // A drop of a non-material item shows the cannot-drop dialog but still returns
                // true.
                return true;
            }
            catch (Exception e)
            {
                logger.Error("[ダッシュボード]：添付画像の生成に失敗しました。" + e.Message);
                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_FAIL_ATTACH, MDCommonDialog.DialogButtonType.Ok,
                    new Action<DialogButtonEnum>((result) =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_FAIL_ATTACH]");
                        // After the user closes the error dialog, the dropped object is posted
                        // back with PUT_BACK_MATERIAL_IN_VIEWER.
                        CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.PUT_BACK_MATERIAL_IN_VIEWER, droppedData);
                    }));
            }
            // Reached only after an exception. The drop is still reported as handled, and the
            // recovery is left to the dialog callback above.
            return true;
        }
        #endregion
    }
}
