/*
 * Represents one Facebook group on the dashboard as a bindable item that can be dragged but never
 * accepts drops. It holds the group's IDs, its name and a list of MDGroupViewModel children. The
 * constructor hooks the instance into the manager classes through one shared EventSweep and
 * registers it with DragPositionReceiver, so constructing an instance is enough to subscribe it.
 * Its two button commands are created lazily. When run, each posts a request through
 * CommunicationProxy with the whole view model as the payload, so the receiver reads
 * FacebookGroupId and the other properties from it. Several drag-and-drop members return fixed
 * values and ignore anything assigned to them.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows;
using System.Web;
using System.Windows.Threading;
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Mvvm;
using Facebook.Models;
using Livet.Commands;
using Livet.Messaging;

namespace Facebook.ViewModels
{
    /// <summary>
    /// ダッシュボードグループ情報モデル
    /// </summary>
    public class DashboardGroupViewModel : ViewModelBase, IMDDragItem, IDragDropDataItem, IDragPositionChangedReceivable
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region メンバ変数
        /// <summary>
        /// イベント・スイープ
        /// </summary>
        private EventSweep eventSweep;

        /// <summary>
        /// FacebookグループID
        /// </summary>
        private string facebookGroupId;
        /// <summary>
        /// マジックデスクトップグループID
        /// </summary>
        private string magicDesktopGroupId;
        /// <summary>
        /// Facebookグループ名
        /// </summary>
        private string facebookGroupName;
        /// <summary>
        /// MDグループViewモデルリスト
        /// </summary>
        private ObservableCollection<MDGroupViewModel> mdGroupViewModelList;

        /// <summary>
        /// メンバ一覧ボタンコマンド
        /// </summary>
        private ViewModelCommand showGroupMemberCommand;
        /// <summary>
        /// SNSグループボタンコマンド
        /// </summary>
        private ViewModelCommand snsGroupButtonCommand;
        #endregion
             
        #region プロパティ
        /// <summary>
        /// FacebookグループIDを取得または設定する
        /// </summary>
        /// <value>FacebookグループID</value>
        public string FacebookGroupId
        {
            get { return this.facebookGroupId; }
            set
            {
                // Strings compare by value here, so assigning an equal ID raises no
                // PropertyChanged and bindings are not refreshed needlessly.
                if (this.facebookGroupId == value) return;
                this.facebookGroupId = value;
               RaisePropertyChanged(() => FacebookGroupId);
            }
        }

        /// <summary>
        /// マジックデスクトップグループIDを取得または設定する
        /// </summary>
        /// <value>The magic desktop group identifier.</value>
        public string MagicDesktopGroupId
        {
            get { return this.magicDesktopGroupId; }
            set
            {
                if (this.magicDesktopGroupId == value) return;
                this.magicDesktopGroupId = value;
               RaisePropertyChanged(() => MagicDesktopGroupId);
            }
        }

        /// <summary>
        /// Facebookグループ名を取得または設定する
        /// </summary>
        /// <value>Facebookグループ名</value>
        public string FacebookGroupName
        {
            get { return this.facebookGroupName; }
            set
            {
                if (this.facebookGroupName == value) return;
                this.facebookGroupName = value;
               RaisePropertyChanged(() => FacebookGroupName);
            }
        }
                
        #region IMDDragItem メンバ

        /// <summary>
        /// ドラッグアイテムタイプ
        /// </summary>
        public Common.Library.MDDragItemType ItemType
        {
            get
            {
                // The value is fixed at MDDragItemType.MDGroup and the setter below discards
                // whatever is assigned, so drag handlers always see this item as an MD group.
                return MDDragItemType.MDGroup;
            }
            set
            {
            }
        }

        /// <summary>
        /// IDを取得または設定する
        /// </summary>
        /// <value>ID</value>
        private string id;
        /// <summary>
        /// Id is stored apart from FacebookGroupId and MagicDesktopGroupId, and nothing in this
        /// class copies either of them into it, so callers must set Id themselves.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                // Notification is raised only when the value actually changes.
                if (this.id == value)
                    return;
                this.id = value;
                this.RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        /// スタックインフラグを取得または設定する
        /// </summary>
        /// <value>スタックインフラグ</value>
        public bool IsStackIn
        {
            // This auto-property raises no change notification, so bindings do not see later
            // updates to IsStackIn.
            get;
            set;
        }
                
        /// <summary>
        /// MDグループViewモデルリストを取得または設定する
        /// </summary>
        /// <value>MDグループViewモデルリスト</value>
        public ObservableCollection<MDGroupViewModel> MDGroupViewModelList
        {
            get
            {
                // The collection is created empty on first read, so the getter never returns null.
                // If null is assigned, the next read creates a fresh collection without raising
                // PropertyChanged.
                if (this.mdGroupViewModelList == null)
                {
                    this.mdGroupViewModelList = new ObservableCollection<MDGroupViewModel>();
                }
                return this.mdGroupViewModelList;
            }
            set
            {
                // This compares references. Assigning the same collection instance is ignored,
                // while a different collection with equal contents still notifies.
                if (this.mdGroupViewModelList == value) return;
                this.mdGroupViewModelList = value;
               RaisePropertyChanged(() => MDGroupViewModelList);
            }
        }
        #endregion

        #region Facebook.Views
        /// <summary>
        /// メンバ一覧ボタンコマンド
        /// </summary>
        public ViewModelCommand ShowGroupMemberCommand
        {
            get
            {
                // The command is created on first read and cached, so bindings always receive the
                // same ViewModelCommand bound to ShowGroupMember.
                if (this.showGroupMemberCommand == null)
                {
                    this.showGroupMemberCommand = new ViewModelCommand(this.ShowGroupMember);
                }

                return this.showGroupMemberCommand;
            }
        }

        /// <summary>
        /// SNSグループボタンコマンド
        /// </summary>
        public ViewModelCommand SNSGroupButtonCommand
        {
            get
            {
                // Same lazy caching as ShowGroupMemberCommand, bound to SNSGroupButton.
                if (this.snsGroupButtonCommand == null)
                {
                    this.snsGroupButtonCommand = new ViewModelCommand(this.SNSGroupButton);
                }

                return this.snsGroupButtonCommand;
            }
        }

        #endregion
        #endregion

        #region public func
        #region コンストラクタ
        /// <summary>
        /// ダッシュボードモデル クラスのデフォルトコンストラクタ。
        /// </summary>
        public DashboardGroupViewModel()
        {
            // The EventSweep must exist before the two Construction calls that follow, since both
            // receive this same instance.
            this.eventSweep = new EventSweep();
            //マネージャークラスに必須な処理
            GlobalVariableManagerAttribute.Construction(this, this.eventSweep);
            // After the manager setup, the instance adds itself to DragPositionReceiver as an
            // IDragPositionChangedReceivable, so every constructed group is registered there.
            CommunicationProxyAttribute.Construction(this, this.eventSweep);

            //ドラッグ管理クラスのメソッドを呼び出す            
            DragPositionReceiver.AddReceivable(this);
        }
        #endregion

        #region コマンド

        #region ダッシュボードグループに関するコマンド
        /// <summary>
        /// メンバ一覧ボタン押下時処理
        /// </summary>
        public void ShowGroupMember()
        {
            logger.Info("[ダッシュボード]：メンバー一覧ボタン押下");
            // The payload is this view model itself, not just an ID, and the message text is
            // string.Empty. Handlers of DASHBOARD_SHOW_GROUP_MEMBER_REQUEST therefore get the
            // group's current property values.
            CommunicationProxy.Instance.PostMessage(
                FacebookCommunicationKeyEnum.DASHBOARD_SHOW_GROUP_MEMBER_REQUEST,
                string.Empty,
                this);
        }

        /// <summary>
        /// SNSグループボタン押下時処理
        /// </summary>
        public void SNSGroupButton()
        {
            logger.Info("[ダッシュボード]：SNSグループボタン押下");
            // Follows the same pattern as ShowGroupMember, but with the feed request key
            // DASHBOARD_SHOW_GROUP_FEED_REQUEST.
            CommunicationProxy.Instance.PostMessage(
                FacebookCommunicationKeyEnum.DASHBOARD_SHOW_GROUP_FEED_REQUEST,
                string.Empty,
                this);
        }
        #endregion
        #endregion
        #endregion

        #region IDropable メンバ

        /// <summary>
        /// ドラッグ位置通知処理
        /// </summary>
        /// <param name="cursorPosition">マウスカーソル位置</param>
        /// <param name="dragItemPosition">ドラッグ中のアイテム位置</param>
        /// <param name="dragItem">ドラッグされているアイテム</param>
        public void UpdatePosition(System.Windows.Point cursorPosition, System.Windows.Point dragItemPosition, object dragItem)
        {
        }
        
        /// <summary>
        /// ドラッグ中操作許可
        /// </summary>
        public bool CanDrag
        {
            get
            {
                // This always returns true and the setter ignores assignments, so every dashboard
                // group can be dragged.
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// ドロップ操作許可
        /// </summary>
        public bool CanDrop
        {
            get
            {
                // This always returns false whatever is assigned, so this item never reports
                // itself as a drop target.
                return false;
            }
            set
            {
            }
        }
        
        /// <summary>
        /// ドラッグ中かどうか
        /// </summary>
        private bool isDraging;
        public bool IsDraging
        {
            get
            {
                return this.isDraging;
            }
            set
            {
                // Notification is raised only on a real change of the dragging state.
                if (this.isDraging == value)
                    return;
                this.isDraging = value;
               RaisePropertyChanged(() => IsDraging);
            }
        }

        /// <summary>
        /// ドロップ中のアイテム追加
        /// </summary>
        /// <param name="obj">ドラッグ中アイテム</param>
        public void ExecuteDropping(object obj)
        {
        }

        /// <summary>
        /// ドロップ完了処理
        /// </summary>
        public void ExecuteDropped()
        {
        }

        /// <summary>
        /// ドロップ後のドラッグ終了
        /// </summary>
        public void ExecuteDoDragDropped()
        {
        }

        /// <summary>
        /// ビューワにいるかどうか
        /// </summary>
        public bool IsInViewer
        {
            get
            {
                // This always returns false and assignments are discarded.
                return false;
            }
            set
            {
            }
        }
        #endregion
    }
}
