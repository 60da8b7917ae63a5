/*
 * Keeps the dashboard's list of SNS group view models in step with the model's Groups data and
 * with the saved links between SNS groups and MD groups. Whenever dashboardGroupModel raises a
 * change, the whole list is rebuilt. Each item gets its MD groups by matching
 * FacebookCommonModel.snsGroupXml entries against the global MD_GROUP list, and stale entries are
 * then pruned. Message handlers tagged with CommunicationProxyAttribute add, remove or restyle MD
 * group links. Each edits the items in place, posts DASHBOARD_CHANGE_FEED_REQUEST for the group it
 * touched, reassigns GroupViewModelList to refresh bindings and writes the static snsGroupXml back
 * to SNSGroup.XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Mvvm;
using Facebook.Models;
using Facebook.Resource;
using Livet;
using Livet.Commands;
using log4net;

namespace Facebook.ViewModels
{
    /// <summary>
    /// 「SNSグループ」ベースビュークラス
    /// </summary>
    public class DashboardGroupBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// dashboardGroupModelオブジェクト
        /// </summary>
        public DashboardGroupModel dashboardGroupModel;

        /// <summary>
        /// _eventSweepオブジェクト
        /// </summary>
        private EventSweep eventSweep;

        /// <summary>
        /// SNSグループの親レイアウトオブジェクト
        /// </summary>
        private Object layoutRoot;

        /// <summary>
        /// 削除ボタン表示フラグ
        /// </summary>
        private bool isShowDeleteButton;

        /// <summary>
        /// 削除ボタンY座標値
        /// </summary>
        private double deleteButtonY;

        /// <summary>
        /// 選択中のSNSグループID
        /// </summary>
        private string selectedSNSGroupID;

        /// <summary>
        /// 選択中のMDグループID
        /// </summary>
        private string selectedMDGroupID;

        /// <summary>
        /// グループ関連付け解除ボタンコマンド
        /// </summary>
        private ViewModelCommand deleteGroupCommand;

        /// <summary>
        /// SNSグループオブジェクト
        /// </summary>
        private ObservableCollection<DashboardGroupViewModel> groupViewModelList = new ObservableCollection<DashboardGroupViewModel>();
        /// <summary>
        /// Parent layout object of the SNS group area; the setter compares by reference, so
        /// assigning the same instance raises no notification.
        /// </summary>
        public Object LayoutRoot
        {
            get
            {
                return layoutRoot;
            }
            set
            {
                if (layoutRoot == value)
                    return;
                layoutRoot = value;
                RaisePropertyChanged(() => LayoutRoot);
            }
        }

        public ObservableCollection<DashboardGroupViewModel> GroupViewModelList
        {
            get { return groupViewModelList; }
            // This setter has no equality check, so assigning the same instance still raises
            // PropertyChanged. The message handlers rely on this: they edit the collection in
            // place and then assign it back to make bindings refresh.
            set
            {
                groupViewModelList = value;
                RaisePropertyChanged(() => GroupViewModelList);
                logger.Debug("[ダッシュボード]：SNSグループ一覧更新完了");
            }
        }
        /// <summary>
        /// 削除ボタン表示フラグ（取得・設定）
        /// </summary>
        public bool IsShowDeleteButton
        {
            get
            {
                return isShowDeleteButton;
            }
            set
            {
                if (isShowDeleteButton == value)
                    return;
                isShowDeleteButton = value;
                RaisePropertyChanged(() => IsShowDeleteButton);
            }
        }
        /// <summary>
        /// 削除ボタンY座標値（取得・設定）
        /// </summary>
        public double DeleteButtonY
        {
            get
            {
                return deleteButtonY;
            }
            set
            {
                // Exact double comparison, so any change in position, however small, raises a
                // notification.
                if (deleteButtonY == value)
                    return;
                deleteButtonY = value;
                RaisePropertyChanged(() => DeleteButtonY);
            }
        }

        /// <summary>
        /// 選択中のSNSグループID（取得・設定）
        /// </summary>
        public string SelectedSNSGroupID
        {
            get
            {
                return selectedSNSGroupID;
            }
            set
            {
                if (selectedSNSGroupID == value)
                    return;
                selectedSNSGroupID = value;
                RaisePropertyChanged(() => SelectedSNSGroupID);
            }
        }

        /// <summary>
        /// 選択中のMDグループID（取得・設定）
        /// </summary>
        public string SelectedMDGroupID
        {
            get
            {
                return selectedMDGroupID;
            }
            set
            {
                if (selectedMDGroupID == value)
                    return;
                selectedMDGroupID = value;
                RaisePropertyChanged(() => SelectedMDGroupID);
            }
        }

        /// <summary>
        /// グループ関連付け解除ボタンコマンド（取得）
        /// </summary>
        public ViewModelCommand DeleteGroupCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                if (deleteGroupCommand == null)
                {
                    deleteGroupCommand = new ViewModelCommand(DeleteGroup);
                }
                return deleteGroupCommand;
            }
        }

        /// <summary>
        /// ｸﾞﾙｰﾌﾟ関連付け解除ボタンの処理
        /// </summary>
        public void DeleteGroup()
        {
            logger.Info("[ダッシュボード]：グループ関連付け解除ボタンが押下されました。");

            // Uses whatever IDs are selected at the moment; if SelectedSNSGroupID or
            // SelectedMDGroupID was never set, the request carries null.
            DashboardReleaseGroupRequestData deleteData = new DashboardReleaseGroupRequestData
            {
                SNSGroupId = SelectedSNSGroupID,
                GroupId = SelectedMDGroupID
            };
            // The release is not done here. The request goes out on the communication proxy under
            // DASHBOARD_RELEASE_GROUP_REQUEST, the key that
            // MessageReceive_DashboardReleaseGroupRequest in this class is tagged with.
            CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_RELEASE_GROUP_REQUEST, string.Empty, deleteData);

            // The button is hidden right after posting, whether or not the release later succeeds.
            IsShowDeleteButton = false;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DashboardGroupBaseViewModel()
        {
            // The model must exist before the ConnectionFailed subscription and the change binding
            // that follow.
            dashboardGroupModel = new DashboardGroupModel();      /*dashboardGroupModelオブジェクトの生成*/
            dashboardGroupModel.ConnectionFailed += dashboardGroupModel_ConnectionFailed;
            // The callback ignores which property changed. Any change notification from the model
            // rebuilds every item into a new collection, so GroupViewModelList gets a fresh
            // instance rather than being edited.
            ViewModelHelper.BindNotifyChanged(dashboardGroupModel, this, (sender, e) =>
            {
                ObservableCollection<DashboardGroupViewModel> _list = new ObservableCollection<DashboardGroupViewModel>();
                DashboardGroupViewModel item;
                foreach (JsonObject jsonModel in dashboardGroupModel.Groups)
                {
                    item = CreateGroupViewModel(jsonModel);   /*ViewModel生成処理*/
                    // Items that come back null are left out of the list.
                    if (item == null) continue;
                    _list.Add(item);
                }
                GroupViewModelList = _list;
                // Pruning runs after the list is built. CreateGroupViewModel only attaches MD
                // groups whose GUID is still in MD_GROUP, so stale entries never show up in the
                // view models.
                CheckAndUpdateSNSGroupXml();
            }
            );
            // The same eventSweep instance is passed, together with this view model, to both
            // Construction calls below.
            eventSweep = new EventSweep();
            _selmeTro.Common.Wpf.Manager.GlobalVariableManagerAttribute.Construction(this, eventSweep);
            _selmeTro.Common.Wpf.Manager.CommunicationProxyAttribute.Construction(this, eventSweep);    /*コミュニケーションプロクシー初期化*/
        }

        /// <summary>
        /// Builds one group item from a JSON object by walking its keys. "name" sets the display
        /// name, and "id" sets the ID and attaches linked MD groups; any other key is ignored.
        /// </summary>
        private DashboardGroupViewModel CreateGroupViewModel(JsonObject jsonModel)
        {
            DashboardGroupViewModel _viewModel = new DashboardGroupViewModel();

            foreach (KeyValuePair<string, object> kvp in jsonModel)
            {
                switch (kvp.Key)
                {
                    case "name":
                        _viewModel.FacebookGroupName = kvp.Value.ToString();
                        break;
                    case "id":
                        _viewModel.FacebookGroupId = kvp.Value.ToString();
                        XmlSNSGrouproot data = new XmlSNSGrouproot();
                        data = FacebookCommonModel.snsGroupXml;
                        // When no link data is loaded, the item keeps its default
                        // MDGroupViewModelList.
                        if (data != null)
                        {
                            foreach (EntitySNSGroup item in data.List)
                            {
                                // Each matching entry assigns a new list, so if several entries
                                // share this SNSID, only the last one's MD groups remain. Example:
                                // entries (A, g1) and (A, g2) leave item A showing only g2. The
                                // drop handler keeps at most one link per SNS group.
                                if (item.SNSID == _viewModel.FacebookGroupId)
                                {
                                    var mdGroupList = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MD_GROUP) as List<EntityGroup>;
                                    var list = new ObservableCollection<MDGroupViewModel>();
                                    for (int i = 0; i < mdGroupList.Count; i++)
                                    {
                                        // Only MD groups still in the global list are added, so an
                                        // entry pointing at a removed GUID gives an empty list.
                                        if (mdGroupList[i].GUID == item.GroupID)
                                        {
                                            MDGroupViewModel md = new MDGroupViewModel();
                                            md.SNSGroupId = item.SNSID;
                                            md.GroupId = item.GroupID;
                                            md.GroupColor = mdGroupList[i].Color;
                                            // Freeze is called so the object can no longer change;
                                            // for a WPF Freezable this also lets it be read from
                                            // threads other than the one that created it.
                                            md.GroupColorBrush.Freeze();
                                            md.GroupName = mdGroupList[i].Title;
                                            md.IsSelect = mdGroupList[i].Select;
                                            list.Add(md);
                                        }
                                    }
                                    _viewModel.MDGroupViewModelList = list;
                                }
                            }
                        }
                        break;
                }
            }

            return _viewModel;
        }

        /// <summary>
        /// 分類グループドロップ要求受信時の処理
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント</param>
        [_selmeTro.Common.Wpf.Manager.CommunicationProxyAttribute(Common.Library.CommunicationKeyEnum.GROUP_DROP_REQUEST)]
        public void MessageReceive_GroupDropRequest(object sender, _selmeTro.Common.Wpf.Manager.MessageReceiveEventArgs e)
        {
            try
            {
                logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_DROP_REQUEST受信");

                // Parameters of any other type are ignored without logging.
                if (e.Parameter is GroupDropRequestData)
                {
                    GroupDropRequestData requestData = e.Parameter as GroupDropRequestData;
                    // Only the first source ID is used, even if the drop carries several.
                    string fromId = requestData.GroupIdFrom.FirstOrDefault<string>();
                    DashboardGroupViewModel dashboard = groupViewModelList.Where(o => o.FacebookGroupId == fromId).FirstOrDefault<DashboardGroupViewModel>();
                    if (dashboard == null) return;
                    // An SNS group that already has an MD group is left unchanged, which keeps
                    // each SNS group to at most one link; the drop is only logged.
                    if (dashboard.MDGroupViewModelList.Count > 0)
                    {
                        logger.Info("[ダッシュボード]：分類済みのためキャンセル");
                        return;
                    }
                    if (dashboard.MDGroupViewModelList.Where(o => o.GroupId == requestData.GroupIdTo).Count() == 0)
                    {
                        var mdGroupList = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MD_GROUP)
                                                                                as List<EntityGroup>;
                        // A missing global list or an unknown target GUID ends the handler before
                        // anything changes.
                        if (mdGroupList == null) return;

                        var mdGroup = mdGroupList.Where(o => o.GUID == requestData.GroupIdTo).FirstOrDefault<EntityGroup>();
                        if (mdGroup == null) return;

                        ObservableCollection<DashboardGroupViewModel> list = GroupViewModelList;
                        dashboard.MDGroupViewModelList.Add(new MDGroupViewModel
                        {
                            SNSGroupId = requestData.GroupIdFrom.FirstOrDefault<string>(),
                            GroupId = requestData.GroupIdTo,
                            GroupColor = mdGroup.Color,
                            GroupName = mdGroup.Title,
                            IsSelect = mdGroup.Select
                        });
                        // Writing the same object back into its slot makes the
                        // ObservableCollection raise a Replace change, so item templates refresh,
                        // and the group's feed is requested again.
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].FacebookGroupId == dashboard.FacebookGroupId)
                            {
                                list[i] = dashboard;
                                CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_CHANGE_FEED_REQUEST, list[i]);
                            }
                        }
                        // list is the same instance as GroupViewModelList; assigning it raises
                        // PropertyChanged through the setter, which has no equality check.
                        GroupViewModelList = list;

                        XmlSNSGrouproot data = new XmlSNSGrouproot();
                        data = FacebookCommonModel.snsGroupXml;
                        List<EntitySNSGroup> snsList = new List<EntitySNSGroup>();
                        // With no loaded link data the handler returns here: the view already
                        // shows the new link, but nothing is written to the file.
                        if (data != null)
                        {
                            // snsList is the static object's own List, so the Add below also
                            // changes the current snsGroupXml before the new root replaces it.
                            snsList = data.List;
                        }
                        else { return; }
                        var entity = new EntitySNSGroup
                        {
                            SNSID = requestData.GroupIdFrom.FirstOrDefault<string>(),
                            GroupID = requestData.GroupIdTo
                        };
                        snsList.Add(entity);
                        XmlSNSGrouproot snsGroup = new XmlSNSGrouproot();
                        snsGroup.List = snsList;
                        FacebookCommonModel.snsGroupXml = snsGroup;
                        // The file write comes after the in-memory update, so an IOException here
                        // leaves the view and snsGroupXml changed and shows the write-error
                        // dialog.
                        dashboardGroupModel.snsSerializer.Serialize(snsGroup, "SNSGroup.XML");
                    }
                }
            }
            catch (IOException err)
            {
                logger.Error("[ダッシュボード]：ファイルの書き込みでエラーが発生しました。" + err.Message);
                // Only I/O failures reach the user as a dialog, whose OK callback just logs; every
                // other exception is only logged.
                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_IO_WRITE,
                    MDCommonDialog.DialogButtonType.OK,
                    result =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_IO_WRITE]");
                    });
            }
            catch (Exception ex)
            {
                logger.Error("[ダッシュボード]：グループ分類設定に失敗しました。" + ex.Message);
            }
        }

        /// <summary>
        /// 分類グループ削除通知受信時の処理
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント</param>
        [_selmeTro.Common.Wpf.Manager.CommunicationProxyAttribute(Common.Library.CommunicationKeyEnum.GROUP_DELETE_NOTIFICATION)]
        public void MessageReceive_GroupDeleteNotification(object sender, _selmeTro.Common.Wpf.Manager.MessageReceiveEventArgs e)
        {
            try
            {
                logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_DELETE_NOTIFICATION受信");
                if (e.Parameter is GroupDeleteNotificationData)
                {
                    GroupDeleteNotificationData deleteData = e.Parameter as GroupDeleteNotificationData;
                    ObservableCollection<DashboardGroupViewModel> list = GroupViewModelList;
                    // Runs backward over the group items, checking each one for MD links with the
                    // deleted GroupId.
                    for (int i = GroupViewModelList.Count - 1; i >= 0; i--)
                    {
                        List<MDGroupViewModel> mdList = new List<MDGroupViewModel>();
                        foreach (MDGroupViewModel item in GroupViewModelList[i].MDGroupViewModelList)
                        {
                            if (item.GroupId == deleteData.GroupId)
                            {
                                mdList.Add(item);
                            }
                        }
                        if (mdList != null)
                        {
                            // Each matched link is removed, its item's slot is refreshed, its feed
                            // request is posted and the file is rewritten without any entry for
                            // that GroupId. Example: if SNS groups A and B both link to g1, this
                            // runs twice. The first rewrite removes both file entries; the second
                            // finds nothing left but still writes the file.
                            for (int j = 0; j < mdList.Count; j++)
                            {
                                GroupViewModelList[i].MDGroupViewModelList.Remove(mdList[j]);

                                for (int k = 0; k < list.Count; k++)
                                {
                                    // list and GroupViewModelList are the same collection, so this
                                    // finds the item at its own index and writes it back to raise
                                    // a Replace change.
                                    if (list[k].FacebookGroupId == GroupViewModelList[i].FacebookGroupId)
                                    {
                                        list[k] = GroupViewModelList[i];
                                        CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_CHANGE_FEED_REQUEST, list[k]);
                                    }
                                }
                                //------------------------------------------
                                //SNSGroup.XMLの更新
                                //------------------------------------------
                                XmlSNSGrouproot data = new XmlSNSGrouproot();
                                data = FacebookCommonModel.snsGroupXml;
                                List<EntitySNSGroup> snsList = new List<EntitySNSGroup>();
                                // With no loaded link data the handler returns from here, which
                                // also skips the final GroupViewModelList assignment.
                                if (data != null)
                                {
                                    snsList = data.List;
                                }
                                else { return; }
                                // Iterating from the end keeps the indexes of entries not yet
                                // visited valid while entries are removed.
                                for (int k = snsList.Count - 1; k >= 0; k--)
                                {
                                    if (snsList[k].GroupID == deleteData.GroupId)
                                    {
                                        snsList.Remove(snsList[k]);
                                    }
                                }
                                XmlSNSGrouproot snsGroup = new XmlSNSGrouproot();
                                snsGroup.List = snsList;
                                FacebookCommonModel.snsGroupXml = snsGroup;
                                dashboardGroupModel.snsSerializer.Serialize(snsGroup, "SNSGroup.XML");
                                //------------------------------------------
                            }
                        }
                    }
                    GroupViewModelList = list;
                }
            }
            catch (IOException err)
            {
                logger.Error("[ダッシュボード]：ファイルの書き込みでエラーが発生しました。" + err.Message);
                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_IO_WRITE,
                    MDCommonDialog.DialogButtonType.OK,
                    result =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_IO_WRITE]");
                    });
            }
            catch (Exception ex)
            {
                logger.Error("[ダッシュボード]：グループ分類削除に失敗しました。" + ex.Message);
            }
        }

        /// <summary>
        /// 分類グループ関連付け解除要求受信時の処理
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント</param>
        [_selmeTro.Common.Wpf.Manager.CommunicationProxyAttribute(FacebookCommunicationKeyEnum.DASHBOARD_RELEASE_GROUP_REQUEST)]
        public void MessageReceive_DashboardReleaseGroupRequest(object sender, _selmeTro.Common.Wpf.Manager.MessageReceiveEventArgs e)
        {
            try
            {
                logger.Info(this.ToString() + "：CommunicationKeyEnum.DASHBOARD_RELEASE_GROUP_REQUEST受信");
                if (e.Parameter is DashboardReleaseGroupRequestData)
                {
                    DashboardReleaseGroupRequestData deleteData = e.Parameter as DashboardReleaseGroupRequestData;
                    // Finds the item for the SNS group in the request; an unknown ID leaves
                    // everything unchanged.
                    var dashboard = GroupViewModelList.Where(o => o.FacebookGroupId == deleteData.SNSGroupId).
                                                                FirstOrDefault<DashboardGroupViewModel>();
                    if (dashboard != null)
                    {
                        var list = GroupViewModelList;
                        // ToList takes a snapshot, so removing from MDGroupViewModelList inside
                        // the loop does not disturb the iteration.
                        List<MDGroupViewModel> mdList = dashboard.MDGroupViewModelList.Where(o => o.GroupId == deleteData.GroupId).
                            ToList();
                        for (int i = 0; i < mdList.Count; i++)
                        {
                            dashboard.MDGroupViewModelList.Remove(mdList[i]);
                            for (int j = 0; j < list.Count; j++)
                            {
                                if (list[j].FacebookGroupId == dashboard.FacebookGroupId)
                                {
                                    list[j] = dashboard;
                                    CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_CHANGE_FEED_REQUEST, list[j]);
                                }
                            }
                            //------------------------------------------
                            //SNSGroup.XMLの更新
                            //------------------------------------------
                            XmlSNSGrouproot data = new XmlSNSGrouproot();
                            data = FacebookCommonModel.snsGroupXml;
                            List<EntitySNSGroup> snsList = new List<EntitySNSGroup>();
                            if (data != null)
                            {
                                snsList = data.List;
                            }
                            else { return; }
                            // Only the first entry matching both SNSID and GroupID is removed. The
                            // break is required, because removing from a List while a foreach runs
                            // over it makes the next step throw InvalidOperationException. If
                            // nothing matches, the file is not rewritten.
                            foreach (EntitySNSGroup item in snsList)
                            {
                                if (item.GroupID == deleteData.GroupId && item.SNSID == deleteData.SNSGroupId)
                                {
                                    snsList.Remove(item);
                                    XmlSNSGrouproot snsGroup = new XmlSNSGrouproot();
                                    snsGroup.List = snsList;
                                    FacebookCommonModel.snsGroupXml = snsGroup;
                                    dashboardGroupModel.snsSerializer.Serialize(snsGroup, "SNSGroup.XML");
                                    break;
                                }
                            }
                            //------------------------------------------
                        }
                        GroupViewModelList = list;
                    }
                }
            }
            catch (IOException err)
            {
                logger.Error("[ダッシュボード]：ファイルの書き込みでエラーが発生しました。" + err.Message);
                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_IO_WRITE,
                    MDCommonDialog.DialogButtonType.OK,
                    result =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_IO_WRITE]");
                    });
            }
            catch (Exception ex)
            {
                logger.Error("[ダッシュボード]：グループ分類解除に失敗しました。" + ex.Message);
            }
        }
        /// <summary>
        /// 分類グループ更新通知受信時の処理
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント</param>
        [_selmeTro.Common.Wpf.Manager.CommunicationProxyAttribute(Common.Library.CommunicationKeyEnum.GROUP_UPDATE_NOTIFICATION)]
        public void MessageReceive_GroupUpdateNotification(object sender, _selmeTro.Common.Wpf.Manager.MessageReceiveEventArgs e)
        {
            try
            {
                logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_UPDATE_NOTIFICATION受信");
                if (e.Parameter is GroupUpdateNotificationData)
                {
                    GroupUpdateNotificationData updateData = e.Parameter as GroupUpdateNotificationData;
                    // The new colour, title and selection state come from the global MD_GROUP
                    // list; the notification is used only for its GroupId.
                    var mdGroupList = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MD_GROUP) as List<EntityGroup>;
                    if (mdGroupList == null) return;

                    var mdGroup = mdGroupList.Where(o => o.GUID == updateData.GroupId).FirstOrDefault<EntityGroup>();
                    if (mdGroup == null) return;

                    ObservableCollection<DashboardGroupViewModel> list = GroupViewModelList;

                    // Every link to the group, across all SNS group items, is updated in place.
                    // Example: if A and B both link to g1, both get the new values and two feed
                    // requests go out.
                    for (int i = 0; i < list.Count; i++)
                    {
                        for (int j = 0; j < list[i].MDGroupViewModelList.Count; j++)
                        {
                            MDGroupViewModel md = new MDGroupViewModel();
                            if (list[i].MDGroupViewModelList[j].GroupId == updateData.GroupId)
                            {
                                md = list[i].MDGroupViewModelList[j];
                                md.GroupColor = mdGroup.Color;
                                md.GroupName = mdGroup.Title;
                                md.IsSelect = mdGroup.Select;
                                // Assigning the same object back to its index raises a Replace
                                // change on that item's MD group collection.
                                list[i].MDGroupViewModelList[j] = md;
                                CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_CHANGE_FEED_REQUEST, list[i]);
                            }
                        }
                    }
                    // No file write follows; only the view models change here.
                    GroupViewModelList = list;
                }
            }
            catch (Exception ex)
            {
                logger.Error("[ダッシュボード]：グループ分類更新に失敗しました。" + ex.Message);
            }
        }

        /// <summary>
        /// Facebook接続に失敗した時のイベントハンドラ
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント</param>
        private void dashboardGroupModel_ConnectionFailed(object sender, EventArgs e)
        {
            // Turns the model's connection failure into a DASHBOARD_LOAD_CANCELED message with
            // this view model as the parameter.
            CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_LOAD_CANCELED, this);
        }

        /// <summary>
        ///　シリアライザー回復保存要求受信時の処理
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">イベント</param>
        [_selmeTro.Common.Wpf.Manager.CommunicationProxyAttribute(CommunicationKeyEnum.SERIALIZER_RESTORE_SAVE_REQUEST)]
        public void SerializeRestoreMessageHandler(object sender, _selmeTro.Common.Wpf.Manager.MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.SERIALIZER_RESTORE_SAVE_REQUEST受信");
            // Rewrites the current in-memory snsGroupXml only when the model reports a
            // serialization error. This handler has no try/catch, so a write failure propagates to
            // the caller.
            if (dashboardGroupModel.IsSerializeError() == true)
            {
                dashboardGroupModel.snsSerializer.Serialize(FacebookCommonModel.snsGroupXml, "SNSGroup.XML");
                logger.Debug("[ダッシュボード]：SNSGroupシリアライザーの回復保存処理");
            }
        }

        /// <summary>
        /// SNSグループの最新情報をチェックしてXMLを更新
        /// </summary>
        private void CheckAndUpdateSNSGroupXml()
        {
            // Removes link entries whose GroupID is no longer in the global MD_GROUP list, and
            // rewrites the file only when something was removed. Example: entries (A, g1) and (B,
            // g9) with MD groups {g1} leave only (A, g1), which is then written.
            var data = new XmlSNSGrouproot();
            data = FacebookCommonModel.snsGroupXml;
            var latestSnsGroupXmlList = new List<EntitySNSGroup>();
            if (data != null)
            {
                latestSnsGroupXmlList = data.List;
            }
            else { return; }
            // Without the global MD group list the method returns without pruning.
            var mdGroupList = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MD_GROUP) as List<EntityGroup>;
            if (mdGroupList == null) return;

            // Matches are gathered first and removed afterwards, because removing from
            // latestSnsGroupXmlList inside the foreach would throw; that list is the static
            // object's own List, so removal changes it in place.
            var deleteSnsRelationList = new List<EntitySNSGroup>();
            foreach (EntitySNSGroup ent in latestSnsGroupXmlList)
            {
                if (!mdGroupList.Exists(p => p.GUID == ent.GroupID))
                    deleteSnsRelationList.Add(ent);
            }

            if (deleteSnsRelationList.Count > 0)
            {
                // 紐付けが無いSNSグループを最新リストから削除
                deleteSnsRelationList.ForEach(p => latestSnsGroupXmlList.Remove(p));

                var snsGroup = new XmlSNSGrouproot();
                snsGroup.List = latestSnsGroupXmlList;
                FacebookCommonModel.snsGroupXml = snsGroup;
                dashboardGroupModel.snsSerializer.Serialize(snsGroup, "SNSGroup.XML");
            }
        }
    }
}
