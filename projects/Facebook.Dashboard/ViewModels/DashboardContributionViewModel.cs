/*
 * Presents one dashboard post, either a feed entry or a file, with its author, text, links, like
 * and comment counts and its list of comment view models. Most properties are plain notifying
 * values, but a few setters cascade: IsShowComments resizes the comment area and every comment,
 * IsLikeEnable picks the like button caption, and UpdateTime regenerates its text.
 * GetCommentSummary, GetLikeSummary and GetLikeExistence hide an indicator and ask
 * DashboardContributionModel about ContributionId. ModelPropertyChanged copies the result back and
 * shows the indicator again once the model reports the matching property. The like and send
 * buttons log the press and post a request through CommunicationProxy carrying this instance; the
 * view-comments button toggles visibility locally.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Mvvm;
using Common.Library.Utility;
using Facebook.Models;
using Facebook.Resource;
using Livet;
using Livet.Commands;
using log4net;

namespace Facebook.ViewModels
{
    public class DashboardContributionViewModel : ViewModelBase
    {
        #region Field

        /// <summary>
        /// Kind of post held by Type: Feed is 0 and File is 1, so a new instance starts as Feed.
        /// </summary>
        public enum ContributionType
        {
            Feed = 0,
            File = 1
        };

        /// <summary>
        /// Created in the constructor and handed to CommunicationProxyAttribute.Construction
        /// together with this instance.
        /// </summary>
        private EventSweep eventSweep;

        /// <summary>
        /// Initialized with the field, before the constructor body runs, so the constructor can
        /// bind to its change notifications; the Get methods send requests through it and
        /// ModelPropertyChanged reads its totals.
        /// </summary>
        private DashboardContributionModel contributionModel = new DashboardContributionModel();

        private ContributionType type;

        private bool isShowComments;

        /// <summary>
        /// Height of the whole comment area: NaN while comments are shown and 0 while hidden, as
        /// set by IsShowComments.
        /// </summary>
        private double commentHeight;

        private double buttonWidth;

        private double fileWidth;

        private string contributionId;

        private string userName;

        private string message;

        private string picturePath;

        /// <summary>
        /// Default icon is the img_default.png component resource of the Facebook.Resource
        /// assembly, shown until a real path is assigned.
        /// </summary>
        private string userIconPath = "/Facebook.Resource;component/Image/img_default.png";

        private string columTitle;

        private string columContent;

        private string columLinkPath;

        private string fileTitle;

        private string fileDownloadPath;

        private int likeCount;

        private int commentCount;

        /// <summary>
        /// Starts true with the LIKE caption below, which matches the caption the IsLikeEnable
        /// setter would choose for true.
        /// </summary>
        private bool isLikeEnable = true;

        private string likeButtonCaption = DashboardInnerResources.DB_LITERAL_LIKE;

        /// <summary>
        /// False until the first like-existence result arrives, while the two count flags below
        /// start true so counts are visible before any refresh.
        /// </summary>
        private bool isShowLikesState;

        private bool isShowCommentsCount = true;

        private bool isShowLikesCount = true;

        private DateTime updateTime = new DateTime();

        private string updateTimeString;

        private string postLinkPath;
        #endregion
        #region EventCommand

        /// <summary>
        /// Starts as an empty collection, so the height loops run zero times before any comment is
        /// added.
        /// </summary>
        private ObservableCollection<DashboardCommentViewModel> commentList = new ObservableCollection<DashboardCommentViewModel>();

        private string sendCommentText;

        private string txtViewAllComments;

        /// <summary>
        /// Zero by default; ModelPropertyChanged sets it to NaN when the reported comment total
        /// differs from the loaded comments, and nothing in this class sets it back to 0.
        /// </summary>
        private double txtViewAllCommentsHeight;

        private bool isShowLikeButton;

        private bool isShowCommentButton;

        /// <summary>
        /// Each command field stays null until its property is first read, then holds the same
        /// command instance for later reads.
        /// </summary>
        private ViewModelCommand pushLikeButtonCommand;

        private ViewModelCommand pushViewCommentButtonCommand;

        private ViewModelCommand pushSendCommentButtonCommand;
        #endregion
        #region Property

        /// <summary>
        /// 種別
        /// </summary>
        public ContributionType Type
        {
            get { return this.type; }
            set
            {
                if (this.type == value)
                    return;
                this.type = value;
                RaisePropertyChanged(() => Type);
            }
        }

        /// <summary>
        /// コメント表示有無
        /// </summary>
        public bool IsShowComments
        {
            get { return this.isShowComments; }
            set
            {
                if (this.isShowComments == value)
                    return;
                this.isShowComments = value;

                // Shown means NaN for the area and each comment, hidden means 0; because NaN never
                // equals NaN, re-applying NaN notifies every time, while 0 on a 0 height is
                // skipped.
                if (isShowComments)
                {
                    this.CommentHeight = Double.NaN;
                    foreach (var comment in this.CommentList)
                    {
                        comment.Height = Double.NaN;
                    }
                }
                else
                {
                    this.CommentHeight = 0;
                    foreach (var comment in this.CommentList)
                    {
                        comment.Height = 0;
                    }
                }
                // Raised after the heights change, so listeners of IsShowComments find the area
                // already resized.
                RaisePropertyChanged(() => IsShowComments);
            }
        }

        /// <summary>
        /// コメント表示の高さ
        /// </summary>
        public double CommentHeight
        {
            get { return this.commentHeight; }
            set
            {
                if (this.commentHeight == value)
                    return;
                this.commentHeight = value;
                RaisePropertyChanged(() => CommentHeight);
            }
        }

        /// <summary>
        /// ボタンの幅
        /// </summary>
        public double ButtonWidth
        {
            get { return this.buttonWidth; }
            set
            {
                if (this.buttonWidth == value)
                    return;
                this.buttonWidth = value;
                RaisePropertyChanged(() => ButtonWidth);
            }
        }

        /// <summary>
        /// ファイル横幅
        /// </summary>
        public double FileWidth
        {
            get { return this.fileWidth; }
            set
            {
                if (this.fileWidth == value)
                    return;
                this.fileWidth = value;
                RaisePropertyChanged(() => FileWidth);
            }
        }

        /// <summary>
        /// 投稿ID
        /// </summary>
        public string ContributionId
        {
            get { return this.contributionId; }
            set
            {
                if (this.contributionId == value)
                    return;
                this.contributionId = value;
                RaisePropertyChanged(() => ContributionId);
            }
        }

        /// <summary>
        /// ユーザ名
        /// </summary>
        public string UserName
        {
            get { return this.userName; }
            set
            {
                if (this.userName == value)
                    return;
                this.userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        /// <summary>
        /// 投稿メッセージ
        /// </summary>
        public string Message
        {
            get { return this.message; }
            set
            {
                if (this.message == value)
                    return;
                this.message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// 投稿写真ファイルパス
        /// </summary>
        public string PicturePath
        {
            get { return this.picturePath; }
            set
            {
                if (this.picturePath == value)
                    return;
                this.picturePath = value;
                RaisePropertyChanged(() => PicturePath);
            }
        }

        /// <summary>
        /// コラム投稿のタイトル
        /// </summary>
        public string ColumTitle
        {
            get { return this.columTitle; }
            set
            {
                if (this.columTitle == value)
                    return;
                this.columTitle = value;
                RaisePropertyChanged(() => ColumTitle);
            }
        }
        /// <summary>
        /// コラム投稿の本文
        /// </summary>
        public string ColumContent
        {
            get { return this.columContent; }
            set
            {
                if (this.columContent == value)
                    return;
                this.columContent = value;
                RaisePropertyChanged(() => ColumContent);
            }
        }
        /// <summary>
        /// コラム投稿のリンクパス
        /// </summary>
        public string ColumLinkPath
        {
            get { return this.columLinkPath; }
            set
            {
                if (this.columLinkPath == value)
                    return;
                this.columLinkPath = value;
                RaisePropertyChanged(() => ColumLinkPath);
            }
        }
        /// <summary>
        /// ファイル投稿のタイトル
        /// </summary>
        public string FileTitle
        {
            get { return this.fileTitle; }
            set
            {
                if (this.fileTitle == value)
                    return;
                this.fileTitle = value;
                RaisePropertyChanged(() => FileTitle);
            }
        }

        /// <summary>
        /// ファイル投稿のダウンロードパス
        /// </summary>
        public string FileDownloadPath
        {
            get { return this.fileDownloadPath; }
            set
            {
                if (this.fileDownloadPath == value)
                    return;
                this.fileDownloadPath = value;
                RaisePropertyChanged(() => FileDownloadPath);
            }
        }

        /// <summary>
        /// ユーザアイコンファイルパス
        /// </summary>
        public string UserIconPath
        {
            get { return this.userIconPath; }
            set
            {
                if (this.userIconPath == value)
                    return;
                this.userIconPath = value;
                RaisePropertyChanged(() => UserIconPath);
            }
        }

        /// <summary>
        /// 「いいね！」数
        /// </summary>
        public int LikeCount
        {
            get { return this.likeCount; }
            set
            {
                if (this.likeCount == value)
                    return;
                this.likeCount = value;
                RaisePropertyChanged(() => LikeCount);
            }
        }

        /// <summary>
        /// 「いいね！」有効
        /// </summary>
        public bool IsLikeEnable
        {
            get { return this.isLikeEnable; }
            set
            {
                if (this.isLikeEnable == value)
                    return;
                this.isLikeEnable = value;

                // A false value means the post is already liked, so the button offers to unlike;
                // ModelPropertyChanged sets this to the negation of the model's IsThereLike.
                if (isLikeEnable == true)
                {
                    //「いいね！」有効の場合
                    LikeButtonCaption = DashboardInnerResources.DB_LITERAL_LIKE;
                }
                else
                {
                    //「いいね！」無効の場合、「いいね解除」有効になる
                    LikeButtonCaption = DashboardInnerResources.DB_LITERAL_UNLIKE;
                }

                RaisePropertyChanged(() => IsLikeEnable);
            }
        }
        /// <summary>
        /// 「いいね」ボタンのキャプション
        /// </summary>
        public string LikeButtonCaption
        {
            get { return this.likeButtonCaption; }
            set
            {
                if (this.likeButtonCaption == value)
                    return;
                this.likeButtonCaption = value;
                RaisePropertyChanged(() => LikeButtonCaption);
            }
        }

        /// <summary>
        /// 「コメント」数
        /// </summary>
        public int CommentCount
        {
            get { return this.commentCount; }
            set
            {
                if (this.commentCount == value)
                    return;
                this.commentCount = value;
                RaisePropertyChanged(() => CommentCount);
            }
        }

        /// <summary>
        /// 更新状態の表示有無
        /// </summary>
        public bool IsShowCommentsCount
        {
            get
            { return isShowCommentsCount; }
            set
            {
                if (this.isShowCommentsCount == value)
                    return;
                this.isShowCommentsCount = value;
                RaisePropertyChanged(() => IsShowCommentsCount);
            }
        }

        /// <summary>
        /// 更新状態の表示有無
        /// </summary>
        public bool IsShowLikesCount
        {
            get { return isShowLikesCount; }
            set
            {
                if (this.isShowLikesCount == value)
                    return;
                this.isShowLikesCount = value;
                RaisePropertyChanged(() => IsShowLikesCount);
            }
        }

        /// <summary>
        /// 「いいね！」状態の表示有無
        /// </summary>
        public bool IsShowLikesState
        {
            get { return this.isShowLikesState; }
            set
            {
                if (this.isShowLikesState == value)
                    return;
                this.isShowLikesState = value;
                RaisePropertyChanged(() => IsShowLikesState);
            }
        }

        /// <summary>
        /// 更新時刻
        /// </summary>
        public DateTime UpdateTime
        {
            get { return this.updateTime; }
            set
            {
                if (this.updateTime == value)
                    return;
                this.updateTime = value;
                // The text is refreshed before UpdateTime's own notification; setting DateTime's
                // default value is ignored, leaving the text null.
                UpdateTimeString = DateTimeUtility.ToTitleString(updateTime);
                RaisePropertyChanged(() => UpdateTime);
            }
        }

        /// <summary>
        /// 更新時刻テキスト
        /// </summary>
        public string UpdateTimeString
        {
            get { return this.updateTimeString; }
            set
            {
                if (this.updateTimeString == value)
                    return;
                this.updateTimeString = value;
                RaisePropertyChanged(() => UpdateTimeString);
            }
        }

        /// <summary>
        /// 投稿の外部URL
        /// </summary>
        public string PostLinkPath
        {
            get { return this.postLinkPath; }
            set
            {
                if (this.postLinkPath == value)
                    return;
                this.postLinkPath = value;
                RaisePropertyChanged(() => PostLinkPath);
            }
        }

        /// <summary>
        /// コメント一覧
        /// </summary>
        public ObservableCollection<DashboardCommentViewModel> CommentList
        {
            get { return this.commentList; }
            set
            {
                // Replacing the collection does not touch item heights, so items in a newly
                // assigned list keep their own Height until IsShowComments changes.
                if (this.commentList == value)
                    return;
                this.commentList = value;
                RaisePropertyChanged(() => CommentList);
            }
        }

        /// <summary>
        /// 送信テキスト
        /// </summary>
        public string SendCommentText
        {
            get { return this.sendCommentText; }
            set
            {
                if (this.sendCommentText == value)
                    return;
                this.sendCommentText = value;
                RaisePropertyChanged(() => SendCommentText);
            }
        }


        /// <summary>
        /// 「コメントをすべて見る」テキスト
        /// </summary>
        public string TxtViewAllComments
        {
            get { return this.txtViewAllComments; }
            set
            {
                if (this.txtViewAllComments == value)
                    return;
                this.txtViewAllComments = value;
                RaisePropertyChanged(() => TxtViewAllComments);
            }
        }

        /// <summary>
        /// 「コメントをすべて見る」の表示高さ
        /// </summary>
        public double TxtViewAllCommentsHeight
        {
            get { return this.txtViewAllCommentsHeight; }
            set
            {
                if (this.txtViewAllCommentsHeight == value)
                    return;
                this.txtViewAllCommentsHeight = value;
                RaisePropertyChanged(() => TxtViewAllCommentsHeight);
            }
        }

        /// <summary>
        /// 「いいね」ボタンの表示有無
        /// </summary>
        public bool IsShowLikeButton
        {
            get { return this.isShowLikeButton; }
            set
            {
                if (this.isShowLikeButton == value)
                    return;
                this.isShowLikeButton = value;
                RaisePropertyChanged(() => IsShowLikeButton);
            }
        }

        /// <summary>
        /// 「コメント」ボタンの表示有無
        /// </summary>
        public bool IsShowCommentButton
        {
            get { return this.isShowCommentButton; }
            set
            {
                if (this.isShowCommentButton == value)
                    return;
                this.isShowCommentButton = value;
                RaisePropertyChanged(() => IsShowCommentButton);
            }
        }

        /// <summary>
        /// 「いいね」ボタンを押した時の処理
        /// </summary>
        public ViewModelCommand PushLikeButtonCommand
        {
            get
            {
                // Created on first read and cached, so bindings that read the property repeatedly
                // get the same command.
                if (this.pushLikeButtonCommand == null)
                {
                    this.pushLikeButtonCommand = new ViewModelCommand(PushLikeButton);
                }
                return this.pushLikeButtonCommand;
            }
        }

        /// <summary>
        /// 「コメント表示」ボタンを押した時の処理
        /// </summary>
        public ViewModelCommand PushViewCommentButtonCommand
        {
            get
            {
                if (this.pushViewCommentButtonCommand == null)
                {
                    this.pushViewCommentButtonCommand = new ViewModelCommand(PushViewCommentButton);
                }
                return this.pushViewCommentButtonCommand;
            }
        }

        /// <summary>
        /// 「コメント」送信ボタンを押した時の処理
        /// </summary>
        public ViewModelCommand PushSendCommentButtonCommand
        {
            get
            {
                if (this.pushSendCommentButtonCommand == null)
                {
                    this.pushSendCommentButtonCommand = new ViewModelCommand(PushSendCommentButton);
                }
                return this.pushSendCommentButtonCommand;
            }
        }

        #endregion

        /// <summary>
        /// One static logger is shared by every instance of this class.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region Public Method
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DashboardContributionViewModel() : base()
        {
            // イベント設定
            this.eventSweep = new EventSweep();

            // 通信アトリビュートを処理するオブジェクトの構築
            CommunicationProxyAttribute.Construction(this, this.eventSweep);

            // Routes each change notification of contributionModel to ModelPropertyChanged, which
            // uses only the event args because the source is always this model.
            ViewModelHelper.BindNotifyChanged(this.contributionModel, this, (sender, e) => ModelPropertyChanged(e));
        }

        #region EventHandler
        /// <summary>
        /// いいねボタンを押下した時に走る処理です。
        /// </summary>
        private void PushLikeButton()
        {
            // Only the request is posted here; LikeCount and IsLikeEnable change only through
            // their setters, which ModelPropertyChanged calls when the model reports new values.
            logger.Info("[ダッシュボード]：いいねボタン押下");
            // Likeボタンの更新
            CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_LIKE_REQUEST, string.Empty, this);
        }

        /// <summary>
        /// コメント表示ボタン押下した時に走る処理
        /// </summary>
        private void PushViewCommentButton()
        {
            logger.Info("[ダッシュボード]：コメント表示ボタン押下");
            // Toggles between shown and hidden based on the current state, so each press flips the
            // visibility.
            if (this.IsShowComments == false)
            {
                IsShowComments = true;
                // The setter has already applied NaN, but since NaN never equals NaN, each of
                // these assignments notifies again.
                foreach (DashboardCommentViewModel comment in CommentList)
                {
                    comment.Height = Double.NaN;
                }
                logger.Info("[ダッシュボード]：コメント表示");
            }
            else
            {
                IsShowComments = false;
                // Heights are already 0 after the setter, so these assignments raise no
                // notification.
                foreach (DashboardCommentViewModel comment in CommentList)
                {
                    comment.Height = 0;
                }
                logger.Info("[ダッシュボード]：コメント非表示");
            }
        }

        /// <summary>
        /// コメント送信ボタンを押下したときに走る処理
        /// </summary>
        private void PushSendCommentButton()
        {
            logger.Info("[ダッシュボード]：コメント送信ボタン押下");
            // Posts with an empty string and this instance; SendCommentText is not cleared here.
            CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_COMMENT_REQUEST, string.Empty, this);
        }

        /// <summary>
        /// 「コメント」表示数のみ更新
        /// </summary>
        public void GetCommentSummary()
        {
            // Hides the comment count until ModelPropertyChanged sets IsShowCommentsCount back to
            // true on a CommentsTotalCount change from the model.
            this.IsShowCommentsCount = false;
            contributionModel.GetCommentsSummary(this.ContributionId);
        }
        /// <summary>
        /// 「いいね！」表示数のみ更新
        /// </summary>
        public void GetLikeSummary()
        {
            // Hides the like count until the model reports LikesTotalCount.
            this.IsShowLikesCount = false;
            contributionModel.GetLikesSummary(this.ContributionId);
        }

        /// <summary>
        /// 「いいね！」表示状態のみ更新
        /// </summary>
        public void GetLikeExistence()
        {
            // Hides the like state until the model reports IsThereLike, which also decides the
            // button caption.
            this.IsShowLikesState = false;
            contributionModel.GetLikesExistence(this.ContributionId);
        }
        #endregion

        /// <summary>
        /// Matches the model's property name: CommentsTotalCount, LikesTotalCount and IsThereLike
        /// each copy the model value and re-show their indicator; any other name is ignored.
        /// </summary>
        private void ModelPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CommentsTotalCount"))
            {
                CommentCount = this.contributionModel.CommentsTotalCount;
                IsShowCommentsCount = true;
                // Example: a total of 5 with 2 loaded comments shows the view-all text formatted
                // with 5 and lets it size to content; when both are 2, the text and height keep
                // whatever values they had before.
                if (CommentCount != CommentList.Count)
                {
                    TxtViewAllCommentsHeight = Double.NaN;
                    TxtViewAllComments = String.Format(DashboardInnerResources.DB_LITERAL_VIEW_ALL_COMMENTS, this.CommentCount.ToString());
                }
            }

            else if (e.PropertyName.Equals("LikesTotalCount"))
            {
                this.LikeCount = this.contributionModel.LikesTotalCount;
                IsShowLikesCount = true;
            }

            else if (e.PropertyName.Equals("IsThereLike"))
            {
                // IsThereLike true gives IsLikeEnable false and so the UNLIKE caption; false gives
                // the LIKE caption.
                this.IsLikeEnable = !this.contributionModel.IsThereLike;
                IsShowLikesState = true;
            }
        }

        #endregion
    }
}
