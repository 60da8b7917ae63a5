/*
 * Holds the group list panel's state and behaviour: it loads stored groups through GroupModel,
 * wraps each one in a GroupItemViewModel and stacks them at fixed 70-unit rows, and it handles
 * adding, editing, cancelling, deleting and drag reordering. Handlers marked with
 * CommunicationProxy receive save, restore, delete, sort-mode and edit-dialog messages.
 * InitGroupItems is the shared layout pass: it renumbers Index, sets positions and, once Loaded
 * has run in Normal mode, posts GROUP_SAVE_REQUEST, whose handler publishes and serializes the
 * list. Loaded must run before editing or dragging, because it creates ScrollViewerInfo, registers
 * for drag positions and subscribes item events. During a drag, UpdatePosition feeds
 * DragItemPoint, which picks a hover slot, and RecieveDroppedData rewrites Index values at the
 * drop.
 */
using _selmeTro.Common.Wpf.DragAndDrop;
using selmeTro.Common.Wpf.Extension;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using _Application.Resource.Properties;
using Common.Library;
using Common.Library.Mvvm;
using Group.Models;
using Livet;
using Livet.Commands;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Group.ViewModels
{

    /// <summary>
    /// グループ一覧パネル用ViewModel
    /// </summary>
    public class GroupMainWindowViewModel : ViewModelBase, IDragPositionChangedReceivable
    {
        #region プロパティ請求データ格納領域

        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// グループアイテムの高さ
        /// </summary>
        private static double itemHeight = 70d;

        /// <summary>
        /// グループパネルの編集パネルの高さ
        /// </summary>
        private const double EditGroupPanelHeight = 220d;

        /// <summary>
        /// 初期化が完了したかのフラグ
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// レイアウトモードの種類
        /// </summary>
        private enum LayoutMode
        {
            /// <summary>
            /// Normal: InitGroupItems resets each item's drag flags, z-order and scale, and it
            /// posts a save request after each layout pass once loading is done.
            /// </summary>
            Normal, // 通常配置
            /// <summary>
            /// Free: entered through GROUP_SORT_MODE_REQUEST. InitGroupItems still repositions
            /// items but leaves their drag flags, z-order and scale alone, and it posts no save
            /// request.
            /// </summary>
            Free,   // 自由配置
        }

        /// <summary>
        /// レイアウトモード
        /// </summary>
        private LayoutMode groupLayoutMode = LayoutMode.Normal;

        /// <summary>
        /// ドラッグモード発火方法
        /// </summary>
        private ManualDragStartType dragMode;

        /// <summary>
        /// 編集モードの種類
        /// </summary>
        private enum ItemEditMode
        {
            /// <summary>
            /// Chooses which length warning EditOk shows: Add shows W00002, Edit shows W00003, and
            /// None shows no warning.
            /// </summary>
            None,   // なし
            Edit,   // 編集
            Add,    // 追加
        }

        /// <summary>
        /// 動かしていたアイテムのインデックス
        /// </summary>
        private int prevMoveItemIndex = -1;

        /// <summary>
        /// ドラッグアイテムの現在位置
        /// </summary>
        private Point dragItemPoint = new Point();

        /// <summary>
        /// 編集モード
        /// </summary>
        private ItemEditMode itemEditMode = ItemEditMode.None;

        /// <summary>
        /// グローバル変数操作用オブジェクト
        /// </summary>
        private EventSweep esweep;

        /// <summary>
        /// グループモデル
        /// </summary>
        private GroupModel groupModel;

        /// <summary>
        /// ダイアログクローズコマンド
        /// </summary>
        private ViewModelCommand dialogCloseCommand;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GroupMainWindowViewModel()
        {
            // EventSweepのインスタンスを生成
            this.esweep = new EventSweep();
            // OnUninitialize calls LeaveEventListener on this same EventSweep, so both
            // Construction calls must receive the instance stored in esweep.
            GlobalVariableManagerAttribute.Construction(this, this.esweep);
            CommunicationProxyAttribute.Construction(this, this.esweep);

            // The model handles persistence: Loaded reads through Deserialize, and the save and
            // restore handlers write through Serializer.
            this.groupModel = new GroupModel();
        }

        #region 引数許容コールバック
        /// <summary>
        /// グループ新規追加要求
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">受信データ</param>
        [CommunicationProxy(CommunicationKeyEnum.GROUP_SAVE_REQUEST)]
        public void MessageReceive_SaveGroupData(object sender, MessageReceiveEventArgs e)
        {
            // Builds the published list from GroupItems in collection order, not Index order.
            // After a drag these orders can differ until the collection itself is rearranged.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_SAVE_REQUEST受信");

            // グローバル変数に入っているグループ一覧を更新
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.GROUP_INFO_LIST, this.GroupItems.Select(o => { return o.GroupItem ; }).ToList());
            // Enumerates GroupItems a second time, separately from the global value above, and
            // serializes the same projection.
            this.groupModel.Serializer(this.GroupItems.Select(o => {return o.GroupItem;}).ToList());

        }


        /// <summary>
        /// 全設定情報のシリアライズ復旧メッセージ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [CommunicationProxy(CommunicationKeyEnum.SERIALIZER_RESTORE_SAVE_REQUEST)]
        public void SerializeRestoreMessageHandler(object sender, MessageReceiveEventArgs e)
        {
            // Re-saves only when GroupModel reports a failed earlier serialization. Otherwise the
            // message has no effect.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.SERIALIZER_RESTORE_SAVE_REQUEST受信");
            // シリアライズに失敗していた場合はグループ一覧を再保存
            if (this.groupModel.IsSerializeError())
            {
                this.groupModel.Serializer(this.GroupItems.Select(o => { return o.GroupItem ; }).ToList());
            }
        }

        /// <summary>
        /// グループ情報削除通知受信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [CommunicationProxy(CommunicationKeyEnum.GROUP_DELETE_NOTIFICATION)]
        public void MessageReceive_GroupDeleteNotification(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_DELETE_NOTIFICATION受信");
            // A parameter of any other type, or a GroupId not in the list, leaves the panel
            // unchanged.
            if (e.Parameter is GroupDeleteNotificationData)
            {
                // 受信したパラメータから情報抜き出し
                GroupDeleteNotificationData updateInfo = e.Parameter as GroupDeleteNotificationData;
                GroupItemViewModel item = this.groupItems.Where(o => o.GroupId == updateInfo.GroupId).FirstOrDefault();
                if (item != null)
                {
                    // Unsubscribes before removal so the removed view model can no longer call
                    // back into this panel.
                    item.DroppedGroupItem -= Item_DroppedGroupItem;
                    item.EditMode -= GroupItem_EditMode;
                    this.GroupItems.Remove(item);
                    // Closes the gap in the order. Example: deleting Index 1 of three items leaves
                    // Index 0 and 2, and this pass renumbers them to 0 and 1 at Y 0 and 70. In
                    // Normal mode after loading, it also posts the save request.
                    InitGroupItems();
                }
            }
        }

        /// <summary>
        /// グループ並び替え・サイズ変更通知受信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [CommunicationProxy(CommunicationKeyEnum.GROUP_SORT_MODE_REQUEST)]
        public void MessageReceive_GroupSortModeRequest(object sender, MessageReceiveEventArgs e)
        {
            // Either "FreeLayoutModeMouse" or "FreeLayoutModeTouch" enters Free mode. "NormalMode"
            // returns to Normal, and any other message changes nothing.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_SORT_MODE_REQUEST受信");
            // 自由配置モード(Android)
            if (e.Message == "FreeLayoutModeMouse" || e.Message == "FreeLayoutModeTouch")
            {
                // モードを変更
                this.groupLayoutMode = LayoutMode.Free;

                // ドラッグの発火方法を変更
                this.dragMode = ManualDragStartType.MouseMove;
                // The touch variant replaces the default MouseMove trigger. dragMode only takes
                // effect when ManualDragStartTimer_Tick runs.
                if (e.Message == "FreeLayoutModeTouch")
                {
                    this.dragMode = ManualDragStartType.TouchMove ;
                }

                // Looks up the dragged item by GroupId, so the comparison below uses the list's
                // own instance.
                GroupItemViewModel dragItem = e.Parameter as GroupItemViewModel;
                GroupItemViewModel di = GroupItems.Where(o => o.GroupId == dragItem.GroupId).FirstOrDefault();
                // Runs on the Livet UI dispatcher. Every item except the dragged one shrinks to
                // scale 0.9, and the dragged item keeps its current scale.
                DispatcherHelper.UIDispatcher.BeginInvoke(new Action(()  =>
                {
                    foreach (GroupItemViewModel ar in GroupItems)
                    {
                        if (di.GroupId != ar.GroupId)
                        {
                            ar.ItemScale = 0.9;
                        }
                    }
                }));
                // Starts a new 200 ms timer on each request. Its tick handler stops the timer, so
                // each timer fires once.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(200);
                timer.Tick += new EventHandler(this.ManualDragStartTimer_Tick);
                timer.Start();
            }
            // 通常配置モード
            else if (e.Message == "NormalMode")
            {
                // モードを変更
                this.groupLayoutMode = LayoutMode.Normal;
            }
        }

        /// <summary>
        /// グループのドロップイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_DroppedGroupItem(object sender, DroppedGroupItemArgs e)
        {
            // A drop event with both items null ends Free mode: the layout returns to Normal, and
            // the InitGroupItems pass also saves.
            if (e.DragItem == null && e.DropItem == null)
            {
                this.groupLayoutMode = LayoutMode.Normal;
                InitGroupItems();
            }
            else
            {
                // Only DragItem is forwarded. RecieveDroppedData acts on it only if it is a
                // DroppedGroupItemArgs or a GroupItemViewModel.
                this.RecieveDroppedData(e.DragItem);
            }
        }

        /// <summary>
        /// グループの編集イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupItem_EditMode(object sender, EventArgs e)
        {
            // Senders of any other type are ignored.
            if (sender is GroupItemViewModel)
            {
                // Defers the work by 10 ms. Add calls this method right after InitGroupItems has
                // repositioned items, so ItemPoint and the scroll state are read after that change
                // has been applied.
                DispatcherTimer timer = new DispatcherTimer();

                timer.Interval = TimeSpan.FromMilliseconds(10);
                timer.Tick += (ss, ee) =>
                    {
                        // Stops on the first tick, so the dialog is positioned once per edit
                        // request.
                        timer.Stop();
                        GroupItemViewModel item = sender as GroupItemViewModel;
                        // Turns the item's canvas Y into a viewport Y by subtracting the current
                        // vertical scroll offset.
                        double y = item.ItemPoint.Y - this.ScrollViewerInfo.VerticalOffset;

                        // Example: an item at canvas Y 140 with offset 70 gives 70, so the edit
                        // panel is placed at 77.
                        this.EditDialogY = y + 7d; 

                        // ダイアログがビューポートより下に出ないように、Y座標を補正する
                        if (this.EditDialogY + EditGroupPanelHeight >= this.ScrollViewerInfo.ViewportHeight)
                        {
                            // Clamps the panel to the bottom of the viewport. With a viewport
                            // height of 400, any Y of 180 or more becomes 180, so the 220-high
                            // panel fits. A viewport shorter than 220 gives a negative Y.
                            this.EditDialogY = this.ScrollViewerInfo.ViewportHeight - EditGroupPanelHeight;
                        }

                        // Copies the item's values into the edit fields. EditOk writes them back,
                        // and EditCancel simply discards them.
                        this.EditGroupName = item.GroupName;
                        this.EditGroupColorIndex = item.GroupColor;

                        // Marks the item that EditOk will update. Setting IsEdit also broadcasts
                        // EDIT_DIALOG to other dialogs.
                        item.IsEditing = true;
                        this.IsEdit = true;
                        timer = null;
                    };
                timer.Start();
            }
        }
        #endregion

        #region LoadedCommand
        /// <summary>
        /// ロード完了コマンド
        /// </summary>
        private ViewModelCommand loadedCommand;

        /// <summary>
        /// ロード完了コマンドのプロパティ公開用
        /// </summary>
        public ViewModelCommand LoadedCommand
        {
            get
            {
                if (this.loadedCommand == null)
                {
                    // Created on first access and reused afterwards. The other command properties
                    // in this class follow the same pattern.
                    this.loadedCommand = new ViewModelCommand(this.Loaded);
                }
                return this.loadedCommand;
            }
        }

        /// <summary>
        /// ロード完了処理
        /// </summary>
        public void Loaded()
        {
            // グループ一覧取得
            List<EntityGroup> entityGroups = null;
            // If Deserialize fails or yields null, the panel starts empty, but the rest of the
            // loading steps still run.
            if (this.groupModel.Deserialize(out entityGroups))
            {
                // グループ項目作成
                if (entityGroups != null)
                {
                    foreach (EntityGroup item in entityGroups)
                    {
                        // Items start at (0,0) with their stored Index. InitGroupItems later sorts
                        // by that Index and assigns the real positions.
                        this.GroupItems.Add(new GroupItemViewModel 
                        {
                            GroupId = item.GUID,

                            Index = item.Index,
                            GroupName = item.Title,
                            GroupColor = item.Color,
                            IsSelected = item.Select,
                            ItemPoint = new Point(0, 0),
                            ItemScale = 1.0,
                            ItemZIndex = 0,
                            ItemHeight = itemHeight,
                        });
                    }
                }
            }

            // グローバル変数に入っているグループ一覧を更新
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.GROUP_INFO_LIST, this.GroupItems.Select(o => { return o.GroupItem ; }).ToList());

            // グローバルバリュー設定
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.GROUP_PANEL_LOADED, true);
            // グループパネル色リストの更新
            EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;
            // Brushes are added in config.GroupColors order, so a GroupColor value can serve as an
            // index into GroupColorList.
            if (config != null)
            {
                foreach (var color in config.GroupColors)
                {
                    this.GroupColorList.Add(new SolidColorBrush(color));
                }
            }

            // ScrollInfo初期化
            this.ScrollViewerInfo = new ScrollViewerInfo();
            // Registers this panel so drag operations report to it through UpdatePosition.
            DragPositionReceiver.AddReceivable(this);
            // No manual drag trigger is active until a Free-mode request runs the timer.
            this.UseManualDragStart = ManualDragStartType.None;

            // すべてのアイテムを初期配置
            InitGroupItems();

            // 表示
            this.dialogCloseCommand = new ViewModelCommand(() =>
            {
                // The close command posts "close" under SHORTCUT_KEY.
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SHORTCUT_KEY,"close");
            });

            // イベント購読
            foreach (GroupItemViewModel item in GroupItems)
            {
                // Items loaded here subscribe to drop and edit events. Add subscribes the items it
                // creates, and deletion and cancel unsubscribe.
                item.DroppedGroupItem += Item_DroppedGroupItem;
                item.EditMode += GroupItem_EditMode;
            }

            // Set after the first InitGroupItems pass, so loading posts no save request. Later
            // Normal-mode passes do post one.
            this.isInitialized = true;

            EntityConfig conf = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;
            // Compares the loaded count with conf.GroupMax, read from the same CONFIG value that
            // Loaded read above.
            if (this.GroupItems.Count >= conf.GroupMax)
            {
                // Starts at the first position past the limit. With exactly GroupMax items, the
                // while condition is false at once and nothing is posted.
                int indexAdd = conf.GroupMax;
                while (indexAdd < this.groupItems.Count)
                {
                    GroupDeleteNotificationData updateInfo = new GroupDeleteNotificationData
                    {
                        GroupId = this.groupItems[indexAdd].GroupId
                    };
                    // Posts the same message the delete handler above receives. That handler
                    // matches the item by GroupId.
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GROUP_DELETE_NOTIFICATION, string.Empty, updateInfo);
                }
            }

            // Exposes GroupSettingMax as the name length limit, the same value EditOk checks.
            this.GroupNameMaxLength = conf.GroupSettingMax;
        }

        #endregion

        #region EditOkCommand

        /// <summary>
        /// 編集OKコマンド
        /// </summary>
        private ListenerCommand<object> editOkCommand;

        /// <summary>
        /// 編集OKコマンドのプロパティ公開用
        /// </summary>
        public ListenerCommand<object> EditOkCommand
        {
            get
            {
                if (this.editOkCommand == null)
                {
                    // CanEditOk gates the command. The EditGroupName setter raises
                    // CanExecuteChanged, so the OK button follows the name field.
                    this.editOkCommand = new ListenerCommand<object>(this.EditOk, this.CanEditOk);
                }
                return this.editOkCommand;
            }
        }

        /// <summary>
        /// グループ編集可能判定処理
        /// </summary>
        /// <returns></returns>
        private bool CanEditOk()
        {
            // A null or empty name disables OK. A whitespace-only name passes this check.
            return (this.EditGroupName != null && this.EditGroupName.Length > 0);
        }

        /// <summary>
        /// グループ編集OK処理
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        public void EditOk(object parameter)
        {
            logger.Info("OP:グループパネル 編集OKボタン押下");
            // 桁数チェック
            EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;
            // Compares the length in string characters with GroupSettingMax, and an equal length
            // is accepted. Example: with a limit of 20, a 20-character name is saved and a
            // 21-character name triggers the warning.
            if (this.EditGroupName.Length <= config.GroupSettingMax)
            {
                // Only the first item marked IsEditing is updated. If no item is marked, the edit
                // simply closes.
                GroupItemViewModel item = this.GroupItems.Where(o => o.IsEditing).FirstOrDefault();
                if (item != null)
                {
                    // Clears the new-item flag, so a later EditCancel no longer treats the list as
                    // having an unconfirmed addition.
                    item.IsNewItem = false;
                    item.GroupColor = this.EditGroupColorIndex;
                    item.GroupName = this.EditGroupName;
                    // 変更保留
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GROUP_SAVE_REQUEST, string.Empty, null);
                    // After the save request, the update notification carries only the GroupId of
                    // the changed item.
                    GroupUpdateNotificationData updateInfo = new GroupUpdateNotificationData
                    {
                        GroupId = item.GroupId
                    };
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GROUP_UPDATE_NOTIFICATION, string.Empty, updateInfo);
                }
                // Closes editing for every item, whether or not an item was updated.
                this.IsEdit = false;
                foreach (GroupItemViewModel ar in GroupItems)
                {
                    ar.IsEditing = false;
                }
            }
            else
            {
                // A name that is too long leaves the edit open, so the user can shorten it.
                string msg = string.Empty;
                string msgId = string.Empty;
                if (this.itemEditMode == ItemEditMode.Add)
                {
                    msg = string.Format(_Application.Resource.Properties.Resource.W00002, config.GroupSettingMax);
                    msgId = "W00002";
                }
                else if (this.itemEditMode == ItemEditMode.Edit)
                {
                    msg = string.Format(_Application.Resource.Properties.Resource.W00003, config.GroupSettingMax);
                    msgId = "W00003";
                }
                // In None mode neither a dialog nor a log entry is produced.
                if (this.itemEditMode != ItemEditMode.None)
                {
                    // The dialog gets the message id and the limit as its argument. The formatted
                    // msg is used only for the log entry.
                    MDCommonDialog.ShowDialog(msgId, MDCommonDialog.DialogButtonType.OK, (o) =>  { return;}, new[] { config.GroupSettingMax.ToString() });
                    logger.WarnFormat("{0}({1})", msg, msgId);
                }
            }
        }
        #endregion

        #region EditCancelCommand

        /// <summary>
        /// 編集Cancelコマンド
        /// </summary>
        private ListenerCommand<object> editCancelCommand;

        /// <summary>
        /// 編集Cancelコマンドのプロパティ公開用
        /// </summary>
        public ListenerCommand<object> EditCancelCommand
        {
            get
            {
                if (this.editCancelCommand == null)
                {
                    this.editCancelCommand = new ListenerCommand<object>(this.EditCancel);
                }
                return this.editCancelCommand;
            }
        }

        /// <summary>
        /// グループ編集Cancel処理
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        public void EditCancel(object parameter)
        {
            logger.Info("OP:グループパネル 編集Cancelボタン押下");
            // 新規追加した時Cancelが押されたら、新規追加したアイテムを消す
            if (this.GroupItems.Where(o => o.IsNewItem).Count() > 0)
            {
                // Removes whatever item is at collection position 0, which is where Add inserts
                // new items. It unsubscribes first, and the following InitGroupItems pass
                // renumbers and, after loading, posts a save.
                GroupItemViewModel item = this.GroupItems.ElementAt(0);
                item.DroppedGroupItem -= Item_DroppedGroupItem;
                item.EditMode -= GroupItem_EditMode;
                this.GroupItems.RemoveAt(0);
                InitGroupItems();
            }

            // Ends the edit and clears the editing mark on every item.
            this.IsEdit = false;
            foreach (GroupItemViewModel ar in GroupItems)
            {
                ar.IsEditing = false;
            }
        }
        #endregion

        #region DragCommand

        /// <summary>
        /// ドラッグコマンド
        /// </summary>
        private ListenerCommand<object> dragCommand;

        /// <summary>
        /// ドラッグコマンドのプロパティ公開用
        /// </summary>
        public ListenerCommand<object> DragCommand
        {
            get
            {
                if (this.dragCommand == null)
                {
                    this.dragCommand = new ListenerCommand<object>(this.Drag);
                }
                return this.dragCommand;
            }
        }

        /// <summary>
        /// ドラッグ処理
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        public void Drag(object parameter)
        {
            // Parameters that are not bool are ignored. IsDragEnter controls both the hover
            // calculation in DragItemPoint and the reordering in RecieveDroppedData.
            if (parameter is bool)
            {
                this.IsDragEnter = (bool)parameter;
            }
        }
        #endregion

        #region EditCommand

        /// <summary>
        /// 設定ボタン押下コマンド
        /// </summary>
        private ListenerCommand<object> editCommand;

        /// <summary>
        /// 設定ボタン押下コマンドのプロパティ公開用
        /// </summary>
        public ListenerCommand<object> EditCommand
        {
            get
            {
                if (this.editCommand == null)
                {
                    this.editCommand = new ListenerCommand<object>(this.Edit);
                }
                return this.editCommand;
            }
        }

        /// <summary>
        /// 設定ボタン押下処理
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        private void Edit(object parameter)
        {
            logger.Info("OP:グループパネル 設定ボタン押下");
            // Sets Edit mode so a length warning uses W00003.
            this.itemEditMode = ItemEditMode.Edit;
            GroupItemViewModel firstItem = this.GroupItems.FirstOrDefault();
            if (firstItem != null)
            {
                // The first item's IsEdit decides the new state for all items, which keeps them in
                // step. An empty list changes nothing.
                this.ShowEditMode(!firstItem.IsEdit);
            }
        }
        #endregion

        #region AddCommand

        /// <summary>
        /// 追加ボタン押下コマンド
        /// </summary>
        private ViewModelCommand addCommand;

        /// <summary>
        /// 追加ボタン押下コマンドのプロパティ公開用
        /// </summary>
        public ViewModelCommand AddCommand
        {
            get
            {
                if (this.addCommand == null)
                {
                    this.addCommand = new ViewModelCommand(this.Add);
                }
                return this.addCommand;
            }
        }

        /// <summary>
        /// 追加ボタン押下処理
        /// </summary>
        public void Add()
        {
            logger.Info("OP:グループパネル 追加ボタン押下");
            // Sets Add mode so a length warning uses W00002. Per-item edit controls are hidden
            // before the new item is inserted.
            this.itemEditMode = ItemEditMode.Add;
            // 追加とか前に削除とかをするので編集モードはなしで
            this.ShowEditMode(false);

            // グループ数制限
            int groupMax = 0;
            // A missing config leaves groupMax at 0, so the check below always succeeds and the
            // method returns before config is used again.
            EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;
            if (config != null)
            {
                groupMax = config.GroupMax;
            }
            // At or above the limit, a W00001 dialog shows the limit and no item is added.
            if (this.GroupItems.Count >= groupMax)
            {
                string msg = string.Format(_Application.Resource.Properties.Resource.W00001, groupMax);
                string msgId = "W00001";
                MDCommonDialog.ShowDialog(msgId, MDCommonDialog.DialogButtonType.OK, (o) =>  { return; }, new[] { groupMax.ToString() });
                logger.WarnFormat("{0}({1})", msg, msgId);
                return;
            }

            // 色リストを生成
            List<int> allColorIndexList = new List<int>(config.GroupColors.Length);

            // Builds the color indexes 0 to Length-1 that match the brushes in GroupColorList.
            for (int i = 0; i < config.GroupColors.Length; i++)
            {
                allColorIndexList.Add(i);
            }
            // Except keeps the first sequence's order, so this yields the unused indexes in
            // ascending order. Example: with four colors and 0 and 2 in use, it yields 1 and 3,
            // and the new group gets 1. If all colors are used, the new group gets 0.
            var set1 = allColorIndexList.Except(this.GroupItems.Select(o => { return o.GroupColor; }));

            // 使われてない色があればその色を初期色として使用する
            int groupColor = 0;
            if (set1.Count() > 0)
            {
                groupColor = set1.FirstOrDefault();
            }

            // Index -1 sorts below every existing Index, so InitGroupItems places the new item in
            // the top row and renumbers it to 0.
            GroupItemViewModel item = new GroupItemViewModel
            {
                Index = -1,
                GroupName = _Application.Resource.Properties.Resource.group_new_item_name,
                GroupColor = groupColor,
                IsSelected = true,
                ItemPoint = new Point(0, 0),
                ItemScale = 1.0,
                ItemZIndex = 0,
                ItemHeight = itemHeight,
                IsNewItem = true,
            };

            // Inserted at position 0, where EditCancel removes it. The layout pass after loading
            // also posts a save request, so the new item is included before OK is pressed.
            this.GroupItems.Insert(0, item);
            InitGroupItems();
            // Opens the edit panel for the new item through the same deferred path used for
            // existing items, then subscribes the item's events.
            GroupItem_EditMode(item, new EventArgs());
            item.DroppedGroupItem += Item_DroppedGroupItem;
            item.EditMode += GroupItem_EditMode;
        }
        #endregion

        #region CloseCommand

        /// <summary>
        /// 閉じるボタン押下コマンド
        /// </summary>
        private ListenerCommand<bool> closeCommand;

        /// <summary>
        /// 閉じるボタン押下コマンドのプロパティ公開用
        /// </summary>
        public ListenerCommand<bool> CloseCommand
        {
            get
            {
                if (this.closeCommand == null)
                {
                    this.closeCommand = new ListenerCommand<bool>(this.Close);
                }
                return this.closeCommand;
            }
        }

        /// <summary>
        /// 閉じるボタン押下処理
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        public void Close(bool parameter)
        {
            // Hides per-item edit controls and stores the parameter under IS_CLOSED.
            logger.Info("OP:グループパネル 閉じるボタン押下");
            this.ShowEditMode(false);
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IS_CLOSED, parameter);
        }
        #endregion

        #region ScrollViewerInfo
        /// <summary>
        /// スクロールビューア情報格納用
        /// </summary>
        private ScrollViewerInfo scrollViewerInfo;

        /// <summary>
        /// スクロールビューア情報格納用のプロパティ公開用
        /// </summary>
        public ScrollViewerInfo ScrollViewerInfo
        {
            get { return this.scrollViewerInfo; }
            set
            {
                // Returning early on an equal value avoids redundant change notifications. The
                // other simple properties below follow the same pattern.
                if (this.scrollViewerInfo == value)
                    return;
                this.scrollViewerInfo = value;
                this.RaisePropertyChanged(() => ScrollViewerInfo);
            }
        }
        #endregion

        #region UseManualDragStart
        /// <summary>
        /// 自前ドラッグ時の発火条件データ格納用
        /// </summary>
        private ManualDragStartType useManualDragStart;

        /// <summary>
        /// 自前ドラッグ時の発火条件データ格納用のプロパティ公開用
        /// </summary>
        public ManualDragStartType UseManualDragStart
        {
            get { return this.useManualDragStart; }
            set
            {
                if (this.useManualDragStart == value)
                    return;
                this.useManualDragStart = value;
                this.RaisePropertyChanged(() => UseManualDragStart);
            }
        }
        #endregion

        #region IsDragEnter
        /// <summary>
        /// ドラッグアンドドロップを受け取ったかのフラグ格納用
        /// </summary>
        private bool isDragEnter;

        /// <summary>
        /// ドラッグアンドドロップを受け取ったかのフラグ格納用のプロパティ公開用
        /// </summary>
        public bool IsDragEnter
        {
            get { return this.isDragEnter; }
            set
            {
                if (this.isDragEnter == value)
                    return;
                this.isDragEnter = value;
                this.RaisePropertyChanged(() => IsDragEnter);
            }
        }
        #endregion

        #region DragItemPoint
        /// <summary>
        /// ドラッグアンドドロップのアイテムの座標情報格納用のプロパティ公開用
        /// </summary>
        public Point DragItemPoint
        {
            get { return this.dragItemPoint; }
            set
            {
                if (this.dragItemPoint == value)
                    return;
                this.dragItemPoint = value;
                this.RaisePropertyChanged(() => DragItemPoint);
                // While the drag is outside the panel, every position change re-runs the layout.
                // prevMoveItemIndex keeps its last value.
                if (!this.isDragEnter)
                {
                    InitGroupItems();
                    return;
                }

                // アイテムの配置位置を計算して、近接アイテムを登録する
                int index = (int)Math.Round((value.Y + this.ScrollViewerInfo.VerticalOffset) / itemHeight) - 1;
                // The hover slot is round((Y + offset) / 70) - 1. Example: with offset 0, Y 100
                // gives round(1.43) - 1 = 0, Y 140 gives 1, and Y 20 gives -1, which shifts
                // nothing. Items are rearranged only when the slot changes.
                if (this.prevMoveItemIndex != index)
                {
                    this.prevMoveItemIndex = index;
                    // Resets all positions first, so at most two items are displaced at any time.
                    InitGroupItems();
                    // After InitGroupItems, Index equals the row number, so iteml[k] is the item
                    // in row k.
                    List<GroupItemViewModel> iteml = this.GroupItems.OrderBy(o => { return o.Index; }).ToList();
                    // An out-of-range slot shifts nothing, but prevMoveItemIndex still records it,
                    // and RecieveDroppedData later uses that value as the target.
                    if (index >= 0 && index < this.GroupItems.Count)
                    {
                        if (index > 0)
                        {
                            // 前
                            GroupItemViewModel pre1 = iteml[index - 1];
                            // Moves the item above the slot up by 21 (0.3 × 70) and the item below
                            // down by 21, opening a 42-unit gap. ZIndex 1 draws both over their
                            // neighbours.
                            pre1.ItemPoint = new Point(pre1.ItemPoint.X, pre1.ItemPoint.Y - (itemHeight * 0.3));
                            pre1.ItemZIndex = 1;
                        }

                        if (index < this.GroupItems.Count)
                        {
                            GroupItemViewModel next1 = iteml[index];
                            next1.ItemPoint = new Point(next1.ItemPoint.X, next1.ItemPoint.Y + (itemHeight * 0.3));
                            next1.ItemZIndex = 1;
                        }
                    }
                }
            }
        }
        #endregion

        #region GroupItems
        /// <summary>
        /// グループ情報リスト格納用
        /// </summary>
        private ObservableCollection<GroupItemViewModel> groupItems;

        /// <summary>
        /// グループ情報リスト格納用のプロパティ公開用
        /// </summary>
        public ObservableCollection<GroupItemViewModel> GroupItems
        {
            get
            {
                // Created once and never replaced, so bindings and event subscriptions on the
                // collection stay valid.
                if (this.groupItems == null)
                {
                    this.groupItems = new ObservableCollection<GroupItemViewModel>();
                }
                return this.groupItems;
            }
        }
        #endregion

        #region GroupColorList
        /// <summary>
        /// グループのカラーリスト格納用
        /// </summary>
        private ObservableCollection<Brush> groupColorList;

        /// <summary>
        /// グループのカラーリスト格納用のプロパティ公開用用
        /// </summary>
        public ObservableCollection<Brush> GroupColorList
        {
            get
            {
                if (this.groupColorList == null)
                {
                    this.groupColorList = new ObservableCollection<Brush>();
                }
                return this.groupColorList;
            }
            private set
            {
            }
        }
        #endregion

        #region GroupCanvasHeight
        /// <summary>
        /// グループのキャンバスの高さ格納用
        /// </summary>
        private double groupCanvasHeight;

        /// <summary>
        /// グループのキャンバスの高さ格納用のプロパティ公開用
        /// </summary>
        public double GroupCanvasHeight
        {
            get { return this.groupCanvasHeight; }
            set
            {
                if (this.groupCanvasHeight == value)
                    return;
                this.groupCanvasHeight = value;
                this.RaisePropertyChanged(() => GroupCanvasHeight);
            }
        }
        #endregion

        #region IsEdit
        /// <summary>
        /// 編集状態のフラグ
        /// </summary>
        private bool isEdit;

        /// <summary>
        /// 編集状態のフラグのプロパティ公開用
        /// </summary>
        public bool IsEdit
        {
            get { return this.isEdit; }
            set
            {
                if (this.isEdit == value)
                    return;
                // IsOperationEnable depends on isEdit, so both properties are notified.
                this.isEdit = value;
                this.RaisePropertyChanged(() => IsEdit);
                // The EDIT_DIALOG broadcast uses "editGroupDialog". CommonDialogHandler here
                // reacts only to "editSortDialog", so this panel ignores its own broadcast.
                this.RaisePropertyChanged(() => IsOperationEnable);

                // 同時に開いている他ダイアログの操作制御用
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.EDIT_DIALOG, "editGroupDialog", this.IsEdit);
            }
        }
        #endregion

        #region IsOperationEnable
        /// <summary>
        /// 編集状態のフラグのプロパティ公開用
        /// </summary>
        public bool IsOperationEnable
        {
            get
            {
                // Panel operations are disabled while this panel is editing or another dialog
                // reports that it is editing.
                return !this.isEdit && !this.isOtherDialogEdit;
            }
        }
        #endregion

        #region IsOtherDialogEdit
        /// <summary>
        /// 別のダイアログの編集状態のフラグ
        /// </summary>
        private bool isOtherDialogEdit;

        /// <summary>
        /// 別のダイアログの編集状態のフラグのプロパティ公開用
        /// </summary>
        public bool IsOtherDialogEdit
        {
            get { return this.isOtherDialogEdit; }
            set
            {
                if (this.isOtherDialogEdit == value)
                    return;
                this.isOtherDialogEdit = value;
                // Only IsOperationEnable is notified here, not IsOtherDialogEdit itself.
                this.RaisePropertyChanged(() => IsOperationEnable);
            }
        }
        #endregion

        #region EditGroupName
        /// <summary>
        /// グループ名格納用
        /// </summary>
        private string editGroupName;

        /// <summary>
        /// グループ名格納用のプロパティ公開用
        /// </summary>
        public string EditGroupName
        {
            get { return this.editGroupName; }
            set
            {
                if (this.editGroupName == value)
                    return;
                this.editGroupName = value;
                this.RaisePropertyChanged(() => EditGroupName);
                // Re-evaluates CanEditOk, so the OK button enables as soon as the name becomes
                // non-empty.
                EditOkCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region EditGroupColorIndex
        /// <summary>
        /// 色インデックス格納用
        /// </summary>
        private int editGroupColorIndex;

        /// <summary>
        /// 色インデックス格納用のプロパティ公開用
        /// </summary>
        public int EditGroupColorIndex
        {
            get { return this.editGroupColorIndex; }
            set
            {
                if (this.editGroupColorIndex == value)
                    return;
                this.editGroupColorIndex = value;
                this.RaisePropertyChanged(() => EditGroupColorIndex);
            }
        }
        #endregion

        #region EditDialogY
        /// <summary>
        /// 編集パネルのY座標格納用
        /// </summary>
        private double editDialogY;

        /// <summary>
        /// 編集パネルのY座標格納用のプロパティ公開用
        /// </summary>
        public double EditDialogY
        {
            get { return this.editDialogY; }
            set
            {
                if (this.editDialogY == value)
                    return;
                this.editDialogY = value;
                this.RaisePropertyChanged(() => EditDialogY);
            }
        }
        #endregion

        #region GroupNameMaxLength
        /// <summary>
        /// グループ名文字列の長さの最大格納用
        /// </summary>
        private int groupNameMaxLength;

        /// <summary>
        /// グループ名文字列の長さの最大格納用のプロパティ公開用
        /// </summary>
        public int GroupNameMaxLength
        {
            get { return this.groupNameMaxLength; }
            set
            {
                if (this.groupNameMaxLength == value)
                    return;
                this.groupNameMaxLength = value;
                this.RaisePropertyChanged(() => GroupNameMaxLength);
            }
        }
        #endregion

        /// <summary>
        /// グループアイテムの初期化
        /// </summary>
        public void InitGroupItems()
        {
            // OrderBy is stable, so items with equal Index keep their collection order. This
            // decides the result when a drop leaves two items sharing an Index.
            var query = this.GroupItems.OrderBy(o => { return o.Index; });

            int index = 0;
            double val = 0;
            foreach (GroupItemViewModel item in query)
            {
                // Stacks rows at 70-unit steps. Example: three items sit at Y 0, 70 and 140, and
                // the canvas height becomes 210.
                item.ItemPoint = new Point(0, val);
                // Overwrites Index with the row number, so after each pass the values run 0 to n-1
                // without gaps.
                item.Index = index++;

                // 自由配置モードの場合は初期化処理走らせない
                if (this.groupLayoutMode == LayoutMode.Normal)
                {
                    item.IsDragItem = false;
                    item.CanDrag = false;
                    item.ItemZIndex = 0;
                    item.ItemScale = 1;
                }

                val += itemHeight;
            }
            this.GroupCanvasHeight = val;
            // Posts a save request only in Normal mode and only after Loaded has finished.
            if (this.groupLayoutMode == LayoutMode.Normal && this.isInitialized)
            {
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GROUP_SAVE_REQUEST, string.Empty, null);
            }
        }

        /// <summary>
        /// すべてのアイテムの編集モードを切替
        /// </summary>
        /// <param name="isShow">trueの時は編集モードを表示</param>
        private void ShowEditMode(bool isShow)
        {
            foreach (GroupItemViewModel item in this.GroupItems)
            {
                item.IsEdit = isShow;
            }
        }

        /// <summary>
        /// フリーレイアウトモードのアイテム移動操作ため追加処理
        /// </summary>
        /// <param name="sender">DispatcherTimer</param>
        /// <param name="e">each event object</param>
        private void ManualDragStartTimer_Tick(object sender, EventArgs e)
        {
            // Stops the one-shot timer. Setting None and then dragMode raises change notifications
            // even when dragMode equals the previous value.
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            this.UseManualDragStart = ManualDragStartType.None;
            this.UseManualDragStart = dragMode;
        }

        /// <summary>
        /// ドラッグアンドドロップによるデータの受信
        /// </summary>
        /// <param name="droppedData">ドラッグアンドドロップデータ</param>
        public bool RecieveDroppedData(object droppedData)
        {
            // A null drop changes nothing. Every path of this method returns false.
            if (droppedData == null)
                return false;

            logger.Info("OP:グループパネル グループの並べ替え");

            // ドロップ後はモードを解除
            this.groupLayoutMode = LayoutMode.Normal;

            // Indexes are rewritten only while the drag is over the panel. The layout pass below
            // runs in every case, now in Normal mode.
            if (this.isDragEnter == true)
            {
                // In the args form, the dragged item takes the drop target's Index. The tie is
                // then settled by collection order during InitGroupItems.
                if (droppedData is DroppedGroupItemArgs)
                {
                    DroppedGroupItemArgs drop = droppedData as DroppedGroupItemArgs;
                    (drop.DragItem as GroupItemViewModel).Index = (drop.DropItem as GroupItemViewModel).Index;
                }
                else if (droppedData is GroupItemViewModel)
                {
                    GroupItemViewModel drop = droppedData as GroupItemViewModel;
                    // In the item form, every Index at or above the slot moves up by one, then the
                    // dragged item takes the slot. Example: moving Index 3 to slot 1 turns 1, 2, 3
                    // into 2, 3, 4, then sets the dragged item to 1, giving the order 0, dragged,
                    // old 1, old 2.
                    if (this.prevMoveItemIndex != -1)
                    {
                        foreach (GroupItemViewModel item in this.GroupItems)
                        {
                            if (item.Index >= this.prevMoveItemIndex)
                            {
                                item.Index = item.Index + 1;
                            }
                        }
                        drop.Index = this.prevMoveItemIndex;
                    }

                    // Clears the slot so the next drag starts without a target.
                    this.prevMoveItemIndex = -1;
                }
            }

            InitGroupItems();

            return false;
        }

        /// <summary>
        /// ドラッグ時の各子ビューからのポジション変更通知受信情報
        /// </summary>
        /// <param name="cursorPosition">cursorPosition </param>
        /// <param name="dragItemPosition">ドラッグアイテムの座標</param>
        /// <param name="dragItem">ドラッグアイテム</param>
        public void UpdatePosition(Point cursorPosition,Point dragItemPosition,object dragItem)
        {
            // Only IMDDragItem items of type J05_Typeナンバー move the hover slot. The cursor position
            // is used, not dragItemPosition.
            if (!(dragItem is IMDDragItem))
                return;

            if ((dragItem as IMDDragItem).ItemType == MDDragItemType.J05_Typeナンバー)
            this.DragItemPoint = cursorPosition;
        }

        /// <summary>
        /// 初回Activate時に呼ばれる
        /// </summary>
        public override void OnInitialize()
        {
            base.OnInitialize();
        }

        /// <summary>
        /// ViewModelの破棄
        /// </summary>
        protected override void OnUninitialize()
        {
            base.OnUninitialize();
            if (this.esweep != null)
            {
                // Detaches the EventSweep listeners when the view model is torn down.
                esweep.LeaveEventListener();
            }
        }

        /// <summary>
        /// 表示中の他ダイアログの編集状態制御モーダル制御用
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">受信データ</param>
        [CommunicationProxy(CommunicationKeyEnum.EDIT_DIALOG)]
        public void CommonDialogHandler(object sender, MessageReceiveEventArgs e)
        {
            if (e.Message == "editSortDialog")
            {
                // For "editSortDialog" the parameter is cast directly to bool. Other messages are
                // ignored.
                bool param = (bool)e.Parameter;
                this.IsOtherDialogEdit = param;
            }
        }
    }
}
