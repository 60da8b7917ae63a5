/*
 * Backs the dashboard's group-member screen. The constructor creates a DashboardGroupMemberModel
 * and subscribes to its change notifications. On each notification, every JSON object in the
 * model's Member collection is turned into a DashboardGroupMemberViewModel by
 * CreateGroupViewModel, and the results are published as a brand-new GroupMemberViewModelList. The
 * group id, name and color properties are set from outside and only raise PropertyChanged, except
 * that setting GroupColor also rebuilds GroupColorBrush from the color index. The return command
 * logs the click and posts a message asking for the group screen to be shown again.
 */
namespace Facebook.ViewModels
{
    #region using

    using Common.Library.Mvvm;
    using Facebook.Models;
    using Livet;
    using Livet.Commands;

    using log4net;

    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Reflection;

    using _selmeTro.Common.Wpf.Manager;

    #endregion

    /// <summary>
    /// ダッシュボード画面(グループメンバー)のBaseViewModel
    /// </summary>
    public class DashboardGroupMemberBaseViewModel : ViewModelBase
    {
        #region インスタンス変数

        /// <summary>
        /// 戻るボタンのコマンド
        /// </summary>
        private ViewModelCommand pushReturnButtonCommand;

        #region プロパティ

        /// <summary>
        /// グループメンバーモデル
        /// </summary>
        public DashboardGroupMemberModel dashboardGroupMemberModel;

        /// <summary>
        /// Each string property below checks with == before assigning, which compares strings by
        /// value, so setting the same text again raises no PropertyChanged.
        /// </summary>
        private string facebookGroupId;
        /// <summary>
        /// FacebookグループID
        /// </summary>
        public string FacebookGroupId
        {
            get
            {
                return this.facebookGroupId;
            }

            set
            {
                if (this.facebookGroupId == value)
                {
                    return;
                }

                this.facebookGroupId = value;
                this.RaisePropertyChanged(() => this.FacebookGroupId);
            }
        }

        private string magicDesktopGroupId;
        /// <summary>
        /// マジックデスクトップグループID
        /// </summary>
        public string MagicDesktopGroupId
        {
            get
            {
                return this.magicDesktopGroupId;
            }

            set
            {
                if (this.magicDesktopGroupId == value)
                {
                    return;
                }

                this.magicDesktopGroupId = value;
                this.RaisePropertyChanged(() => this.MagicDesktopGroupId);
            }
        }

        private string facebookGroupName;
        /// <summary>
        /// facebookグループ名
        /// </summary>
        public string FacebookGroupName
        {
            get
            {
                return this.facebookGroupName;
            }

            set
            {
                if (this.facebookGroupName == value)
                {
                    return;
                }

                this.facebookGroupName = value;
                this.RaisePropertyChanged(() => this.FacebookGroupName);
            }
        }

        private string magicDesktopGroupName;
        /// <summary>
        /// マジックデスクトップグループ名
        /// </summary>
        public string MagicDesktopGroupName
        {
            get
            {
                return this.magicDesktopGroupName;
            }

            set
            {
                if (this.magicDesktopGroupName == value)
                {
                    return;
                }

                this.magicDesktopGroupName = value;
                this.RaisePropertyChanged(() => this.MagicDesktopGroupName);
            }
        }

        /// <summary>
        /// Holds the index that FacebookCommonModel.ConvertColorFromIndex turns into a color, not a
        /// color value itself.
        /// </summary>
        private int groupColor;
        /// <summary>
        /// グループカラープロパティ
        /// </summary>
        public int GroupColor
        {
            get
            {
                return this.groupColor;
            }

            set
            {
                // This setter has no equality check, so assigning the same index still raises
                // GroupColor and builds a new SolidColorBrush; because that brush is a new
                // instance, it passes the reference check in GroupColorBrush and raises that
                // change too.
                this.groupColor = value;
                this.RaisePropertyChanged(() => this.GroupColor);
                this.GroupColorBrush = new System.Windows.Media.SolidColorBrush(FacebookCommonModel.ConvertColorFromIndex(value));
            }
        }

        private System.Windows.Media.Brush groupColorBrush;
        /// <summary>
        /// グループカラーブラシープロパティ
        /// </summary>
        public System.Windows.Media.Brush GroupColorBrush
        {
            get
            {
                return this.groupColorBrush;
            }

            set
            {
                // Brushes are compared by reference here, so a different brush object with the
                // same color still counts as a change.
                if (this.groupColorBrush == value)
                {
                    return;
                }

                this.groupColorBrush = value;
                this.RaisePropertyChanged(() => this.GroupColorBrush);
            }
        }

        /// <summary>
        /// Starts as an empty collection so bindings have something to show before the model first
        /// notifies; the constructor's handler later replaces it wholesale instead of editing it.
        /// </summary>
        private ObservableCollection<DashboardGroupMemberViewModel> groupMemberViewModelList = new ObservableCollection<DashboardGroupMemberViewModel>();
        /// <summary>
        /// ダッシュボードグループメンバー一覧プロパティ
        /// </summary>
        public ObservableCollection<DashboardGroupMemberViewModel> GroupMemberViewModelList
        {
            get
            {
                return this.groupMemberViewModelList;
            }

            set
            {
                // The constructor's handler always assigns a newly built collection, so each
                // rebuild passes this reference check and the view rebinds to the new list.
                if (this.groupMemberViewModelList == value)
                {
                    return;
                }

                this.groupMemberViewModelList = value;
                this.RaisePropertyChanged(() => this.GroupMemberViewModelList);
            }
        }

        private bool isShowGroupColor;
        /// <summary>
        /// グループカラーを表示するか
        /// </summary>
        public bool IsShowGroupColor
        {
            get
            {
                return this.isShowGroupColor;
            }

            set
            {
                if (this.isShowGroupColor == value)
                {
                    return;
                }

                this.isShowGroupColor = value;
                this.RaisePropertyChanged(() => this.IsShowGroupColor);
            }
        }

        /// <summary>
        /// 戻るボタンクリック時のコマンドプロパティ
        /// </summary>
        public ViewModelCommand PushReturnButtonCommand
        {
            get
            {
                // Created on first read and then cached, so every binding gets the same command
                // instance.
                if (this.pushReturnButtonCommand == null)
                {
                    this.pushReturnButtonCommand = new ViewModelCommand(this.PushReturnButton);
                }

                return this.pushReturnButtonCommand;
            }
        }
        #endregion

        #endregion

        #region インスタンスメソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DashboardGroupMemberBaseViewModel()
        {
            #region イベントバインディング
            // グループメンバーの変更をViewModel一覧に反映する
            dashboardGroupMemberModel = new DashboardGroupMemberModel();
            // The handler ignores its sender and event arguments and rebuilds the whole member
            // list from dashboardGroupMemberModel.Member on every notification.
            ViewModelHelper.BindNotifyChanged(
                this.dashboardGroupMemberModel,
                this,
                (sender, e) =>
                {
                    // Filling a separate collection and assigning it once means the view sees one
                    // property change rather than one collection notification per added member.
                    ObservableCollection<DashboardGroupMemberViewModel> list = new ObservableCollection<DashboardGroupMemberViewModel>();

                    foreach (JsonObject jsonModel in this.dashboardGroupMemberModel.Member)
                    {
                        DashboardGroupMemberViewModel viewModel = this.CreateGroupViewModel(jsonModel);

                        if (viewModel != null)
                        {
                            list.Add(viewModel);
                        }
                    }

                    this.GroupMemberViewModelList = list;
                });
            #endregion
        }

        /// <summary>
        /// グループ用のviewModelを作成する
        /// </summary>
        /// <param name="jsonModel">jsonModel</param>
        /// <returns>グループメンバーViewModel</returns>
        private DashboardGroupMemberViewModel CreateGroupViewModel(JsonObject jsonModel)
        {
            // Keys other than name and id are skipped, and an absent key leaves the matching
            // property null.
            DashboardGroupMemberViewModel returnViewModel = new DashboardGroupMemberViewModel();
            foreach (KeyValuePair<string, object> json in jsonModel)
            {
                switch (json.Key)
                {
                    case "name":
                        returnViewModel.UserName = json.Value.ToString();
                        break;
                    // The id drives two properties: for a member {"id": "123", "name": "A"} this
                    // yields UserId "123", UserName "A" and an icon path built by the model's
                    // CreateUserIconPath from "123".
                    case "id":
                        returnViewModel.UserId = json.Value.ToString();
                        returnViewModel.UserIconPath = this.dashboardGroupMemberModel.CreateUserIconPath(json.Value.ToString());

                        break;
                }
            }

            return returnViewModel;
        }

        /// <summary>
        /// 戻るボタンクリック時の処理
        /// </summary>
        private void PushReturnButton()
        {
            // After logging, a message with the DASHBOARD_RETRUN_GROUP key, an empty string and
            // this view model as sender goes out through the shared CommunicationProxy instance,
            // so whatever listens for that key can return to the group screen.
            logger.Info("[ダッシュボード]：戻るボタン押下");

            // グループ画面へ戻るよう通知する
            CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_RETRUN_GROUP, string.Empty, this);
        }

        #endregion

        #region static変数
        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
