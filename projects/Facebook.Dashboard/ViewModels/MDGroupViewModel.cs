/*
 * Represents one group entry inside a dashboard group, with its IDs, name, selection flag and
 * color, plus a toggle for showing a release button. Clicking the entry runs SelectedCommand,
 * which flips IsShowReleaseButton. The release command then posts DASHBOARD_RELEASE_GROUP_REQUEST
 * through CommunicationProxy, carrying SNSGroupId and GroupId. Setting GroupColor turns its index
 * into a SolidColorBrush through FacebookCommonModel.ConvertColorFromIndex and stores that brush
 * in GroupColorBrush. Views bind to the brush, while the index remains the stored value.
 */
using _selmeTro.Common.Wpf.Manager;
using Common.Library;
using Common.Library.Mvvm;
using Facebook.Models;
using Livet.Commands;
using Livet.Messaging;
using System.Windows.Threading;

using System.Windows;
using _selmeTro.Common.Wpf.DragAndDrop;
using System.Windows.Media;

namespace Facebook.ViewModels
{
    /// <summary>
    /// GroupViewモデル
    /// </summary>
    public class MDGroupViewModel : ViewModelBase
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region メンバ変数
        /// <summary>
        /// SNSグループID
        /// </summary>
        private string snsGroupId;
        /// <summary>
        /// グループID
        /// </summary>
        private string groupId;
        /// <summary>
        /// グループ名
        /// </summary>
        private string groupName;
        /// <summary>
        /// 選択状態
        /// </summary>
        private bool isSelect;
        /// <summary>
        /// グループ色
        /// </summary>
        private int groupColor;
        /// <summary>
        /// グループ色BRUSH
        /// </summary>
        private Brush groupColorBrush;
        /// <summary>
        /// 分類解除ボタン表示フラグ
        /// </summary>
        private bool isShowReleaseButton;

        /// <summary>
        /// SNSグループをクリック時処理コマンド
        /// </summary>
        private ViewModelCommand selectedCommand;
        /// <summary>
        /// 分類解除ボタンコマンド
        /// </summary>
        private ViewModelCommand releaseButtonCommand;
        #endregion

        /// <summary>
        /// MDグループ情報モデル クラスのデフォルトコンストラクタ。
        /// </summary>
        public MDGroupViewModel()
        {
        }

        #region プロパティ
        /// <summary>
        /// SNSグループIDを取得または設定する
        /// </summary>
        /// <value>SNSグループID</value>
        public string SNSGroupId
        {
            get { return this.snsGroupId; }
            set
            {
                // Strings compare by value, so re-assigning an equal ID raises no PropertyChanged.
                if (this.snsGroupId == value) return;
                this.snsGroupId = value;
               RaisePropertyChanged(() => SNSGroupId);
            }
        }

        /// <summary>
        /// グループIDを取得または設定する
        /// </summary>
        /// <value>グループID</value>
        public string GroupId
        {
            get { return this.groupId; }
            set
            {
                if (this.groupId == value) return;
                this.groupId = value;
               RaisePropertyChanged(() => GroupId);
            }
        }

        /// <summary>
        /// グループ名を取得または設定する
        /// </summary>
        /// <value>グループ名</value>
        public string GroupName
        {
            get { return this.groupName; }
            set
            {
                if (this.groupName == value) return;
                this.groupName = value;
               RaisePropertyChanged(() => GroupName);
            }
        }

        /// <summary>
        /// 選択状態を取得または設定する
        /// </summary>
        /// <value>選択状態</value>
        public bool IsSelect
        {
            get { return this.isSelect; }
            set
            {
                // IsSelect is only stored and notified here. Nothing in this class reads it, and
                // Selected toggles IsShowReleaseButton rather than this flag.
                if (this.isSelect == value) return;
                this.isSelect = value;
               RaisePropertyChanged(() => IsSelect);
            }
        }

        /// <summary>
        /// グループ色を取得または設定する
        /// </summary>
        /// <value>グループ色</value>
        public int GroupColor
        {
            get { return this.groupColor; }
            set 
            { 
                // Unlike the other setters, this one has no equality check, so assigning the same
                // index still raises GroupColor and builds a new brush. GroupColor is notified
                // before the brush is replaced, so a handler reacting to GroupColor still sees the
                // old GroupColorBrush.
                this.groupColor = value;
                //通知
               RaisePropertyChanged(() => GroupColor);
                //グループ色を設定
                GroupColorBrush = new SolidColorBrush(FacebookCommonModel.ConvertColorFromIndex(value));
            }
        }

        /// <summary>
        /// グループ色BRUSHを取得または設定する
        /// </summary>
        /// <value>グループ色BRUSH</value>
        public Brush GroupColorBrush
        {
            get { return this.groupColorBrush; }
            set
            {
                // Brushes compare by reference, and the brush built in the GroupColor setter is
                // always a new object, so every GroupColor assignment also raises GroupColorBrush.
                // For example, assigning 3 twice creates two SolidColorBrush objects of the same
                // color and raises two notifications on each property.
                if (this.groupColorBrush == value) return;
                this.groupColorBrush = value;
               RaisePropertyChanged(() => GroupColorBrush);
            }
        }

        /// <summary>
        /// 分類解除ボタン表示フラグ
        /// </summary>
        /// <value>分類解除ボタン表示フラグ</value>
        public bool IsShowReleaseButton
        {
            get { return this.isShowReleaseButton; }
            set
            {
                // Notification is raised only when the visibility flag actually flips.
                if (this.isShowReleaseButton == value) return;
                this.isShowReleaseButton = value;
               RaisePropertyChanged(() => IsShowReleaseButton);
            }
        }
                
        #region Facebook.Views
        /// <summary>
        /// マジックデスクトップをクリックした場合の処理
        /// </summary>
        public ViewModelCommand SelectedCommand
        {
            get
            {
                // The command is created on first read and cached, so the click binding always
                // targets the same command calling Selected.
                if (this.selectedCommand == null)
                {
                    this.selectedCommand = new ViewModelCommand(this.Selected);
                }

                return this.selectedCommand;
            }
        }

        /// <summary>
        /// 分類解除ボタン
        /// </summary>
        public ViewModelCommand ReleaseButtonCommand
        {
            get
            {
                if (this.releaseButtonCommand == null)
                {
                    // Same lazy caching as SelectedCommand, bound to ReleaseButton.
                    this.releaseButtonCommand = new ViewModelCommand(this.ReleaseButton);
                }

                return this.releaseButtonCommand;
            }
        }
        #endregion
        #endregion

        #region 処理
        /// <summary>
        /// 選択時処理
        /// </summary>
        private void Selected()
        {
            //分類解除ボタンが表示されている場合
            if (IsShowReleaseButton)
            {
                // Each click inverts the flag, so repeated clicks alternate: the first click shows
                // the release button, the second hides it, and the third shows it again.
                logger.Debug("[ダッシュボード]：分類解除ボタン非表示");
                //非表示にする
                IsShowReleaseButton = false;
            }
            else
            {
                logger.Debug("[ダッシュボード]：分類解除ボタン表示");
                //表示にする
                IsShowReleaseButton = true;
            }
        }

        /// <summary>
        /// 分類解除ボタンコマンド
        /// </summary>
        public void ReleaseButton()
        {
            // This method only sends a request and does not remove, hide or deselect anything
            // itself. IsShowReleaseButton stays as it was after the post.
            logger.Info("[ダッシュボード]：分類解除ボタン押下");
            // SNSGroupId and GroupId are copied into the request when the button is pressed, so
            // later changes to this view model do not alter the posted data. Unlike the dashboard
            // group's commands, the payload holds only these two IDs and not the view model.
            DashboardReleaseGroupRequestData requestData = new DashboardReleaseGroupRequestData()
            {
                SNSGroupId = this.SNSGroupId,
                GroupId = this.GroupId
            };
            //通信プロキシに登録
            CommunicationProxy.Instance.PostMessage(
                FacebookCommunicationKeyEnum.DASHBOARD_RELEASE_GROUP_REQUEST,
                string.Empty,
                requestData);
        }
        #endregion
    }
}
