/*
 * Wraps an EntityGroup record as a bindable item for a group panel. Most properties read and write
 * the wrapped entity's fields and raise change notifications, while layout and drag-state values
 * live only in the view model. Toggling selection goes out as CommunicationProxy messages, and the
 * settings button raises the EditMode event. Items dropped onto the group are filtered by drag
 * type, capped against a configured maximum and sent as a single add request.
 * UpdateBelongContentNum carries a CommunicationProxy attribute; the constructor passes this
 * object and its EventSweep to CommunicationProxyAttribute.Construction, and OnUninitialize has
 * the same EventSweep leave its listeners.
 */
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Mvvm;
using Livet.Commands;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;


namespace Group.ViewModels
{
    public class GroupItemViewModel: ViewModelBase, IMDDragItem, IDragDropDataItem, IDropListReceivable
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The same instance is handed to the proxy attribute setup in the constructor and told to
        /// leave its event listeners in OnUninitialize, so it must not be replaced in between.
        /// </summary>
        private _selmeTro.Common.Wpf.Utility.EventSweep esweep;

        public GroupItemViewModel()
        {
            // A placeholder entity is created so that the GroupItem-backed properties (GroupId,
            // GroupName, Index, IsSelected) can be read before a real entity is assigned.
            GroupItem = new EntityGroup();
            // Color is written straight to the entity rather than through GroupColor, so no colour
            // lookup in the configuration happens and GroupColorBrush stays null.
            GroupItem.Color = -1;
            CanDrag = false;
            esweep = new EventSweep();
            // This runs in both constructors, because the entity-taking constructor chains to this
            // one first.
            _selmeTro.Common.Wpf.Manager.CommunicationProxyAttribute.Construction(this, esweep);
        }

        public GroupItemViewModel(EntityGroup groupItem)
            : this()
        {
            // Only the entity is swapped here. GroupColorBrush is not rebuilt from the new
            // entity's colour; it is set only when GroupColor later changes to a different value.
            GroupItem = groupItem;
        }

        #region VMに展開する項目

        public event EventHandler<DroppedGroupItemArgs> DroppedGroupItem;
        protected virtual void OnDroppedGroupItem(object sender, DroppedGroupItemArgs e)
        {
            // The null check lets the event be raised safely when no handler has subscribed.
            if (this.DroppedGroupItem != null)
            {
                this.DroppedGroupItem(sender, e);
            }
        }

        public event EventHandler EditMode;
        protected virtual void OnEditMode(object sender, EventArgs e)
        {
            if (this.EditMode != null)
            {
                this.EditMode(sender, e);
            }
        }

        /// <summary>
        /// The setter compares by reference and raises a change only for GroupItem. Bindings to
        /// GroupName, GroupId and the other pass-through properties get no notification when the
        /// entity is replaced.
        /// </summary>
        public EntityGroup GroupItem
        {
            get
            {
                return groupItem;
            }
            set
            {
                if (groupItem == value) return;
                groupItem = value;
                RaisePropertyChanged(() => GroupItem);
            }
        }
        private EntityGroup groupItem;

        /// <summary>
        /// Passes through to the entity's GUID, so it requires GroupItem to be non-null.
        /// </summary>
        public string GroupId
        {
            get
            {
                return GroupItem.GUID;
            }
            set
            {
                if (GroupItem.GUID == value) return;
                GroupItem.GUID = value;
                RaisePropertyChanged(() => GroupId);
            }
        }

        /// <summary>
        /// The value is an index into the configured GroupColors array, not a colour value itself.
        /// </summary>
        public int GroupColor
        {
            get
            {
                return groupItem.Color;
            }
            set
            {
                if (groupItem.Color == value) return;
                // The entity's colour and its change notification are updated before the brush
                // lookup runs. If ConvertColorFromIndex throws, the new index is kept but the
                // brush keeps its previous value.
                groupItem.Color = value;
                RaisePropertyChanged(() => GroupColor);

                // For example, GroupColor = 2 with a five-entry GroupColors array gives a brush of
                // GroupColors[2].
                GroupColorBrush = new SolidColorBrush(ConvertColorFromIndex(value));
            }
        }

        public string GroupName
        {
            get
            {
                return GroupItem.Title;
            }
            set
            {
                if (GroupItem.Title != value)
                {
                    GroupItem.Title = value;
                    RaisePropertyChanged(() => GroupName);
                }
            }
        }

        public int Index
        {
            get
            {
                return GroupItem.Index;
            }
            set
            {
                if (GroupItem.Index == value) return;
                GroupItem.Index = value;
                RaisePropertyChanged(() => Index);
            }
        }

        public bool IsSelected
        {
            get
            {
                // Selection is stored on the entity's Select flag, so it travels with the
                // EntityGroup rather than with this view model.
                return GroupItem.Select;
            }
            set
            {
                if (GroupItem.Select != value)
                {
                    GroupItem.Select = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }
        
        private System.Windows.Media.Brush groupColorBrush;
        public System.Windows.Media.Brush GroupColorBrush
        {
            get
            {
                return groupColorBrush;
            }
            set
            {
                if (groupColorBrush == value) return;
                groupColorBrush = value;
                RaisePropertyChanged(() => GroupColorBrush);
            }
        }

        /// <summary>
        /// Position, scale, z-order and height are held only in this view model and are never
        /// written to the entity.
        /// </summary>
        private System.Windows.Point itemPoint = new System.Windows.Point();
        public System.Windows.Point ItemPoint
        {
            get
            {
                return itemPoint;
            }
            set
            {
                if (itemPoint == value) return;
                itemPoint = value;
                RaisePropertyChanged(() => ItemPoint);
            }
        }

        private double itemScale;
        public double ItemScale
        {
            get
            {
                return itemScale;
            }
            set
            {
                if (itemScale == value) return;
                itemScale = value;
                RaisePropertyChanged(() => ItemScale);
            }
        }

        private double itemZIndex;
        public double ItemZIndex
        {
            get
            {
                return itemZIndex;
            }
            set
            {
                if (itemZIndex == value) return;
                itemZIndex = value;
                RaisePropertyChanged(() => ItemZIndex);
            }
        }

        private double itemHeight;
        public double ItemHeight
        {
            get
            {
                return itemHeight;
            }
            set
            {
                if (itemHeight == value) return;
                itemHeight = value;
                RaisePropertyChanged(() => ItemHeight);
            }
        }

        private bool isDragItem;

        public bool IsDragItem
        {
            get
            {
                return isDragItem;
            }
            set
            {
                if (isDragItem == value) return;
                isDragItem = value;
                RaisePropertyChanged(() => IsDragItem);
            }
        }

        private bool isEdit;
        public bool IsEdit
        {
            get
            {
                return isEdit;
            }
            set
            {
                if (isEdit == value)
                {
                    return;
                }
                isEdit = value;
                RaisePropertyChanged(() => IsEdit);
            }
        }

        private bool isEditing;
        public bool IsEditing
        {
            get
            {
                return isEditing;
            }
            set
            {
                if (isEditing == value) return;
                isEditing = value;
                RaisePropertyChanged(() => IsEditing);
            }
        }

        private bool isNewItem;
        public bool IsNewItem
        {
            get
            {
                return isNewItem;
            }
            set
            {
                if (isNewItem == value) return;
                isNewItem = value;
                RaisePropertyChanged(() => IsNewItem);
            }
        }

        /// <summary>
        /// The command is created lazily on first read and then reused, so every binding gets the
        /// same instance.
        /// </summary>
        private ViewModelCommand selectedCommand;

        public ViewModelCommand SelectedCommand
        {
            get
            {
                if (selectedCommand == null)
                {
                    selectedCommand = new ViewModelCommand(Selected);
                }
                return selectedCommand;
            }
        }

        /// <summary>
        /// Flips the selection before either message is posted. It then posts a close request for
        /// the group list window, followed by an update notification whose payload carries only
        /// this group's GroupId.
        /// </summary>
        public void Selected()
        {
            logger.Info("OP:グループパネル グループ表示切り替えボタン押下");
            IsSelected = !IsSelected;

            // グループ一覧を開いている場合は画面を閉じる
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GROUP_WINDOW_CLOSE_REQUEST, string.Empty);
            
            GroupUpdateNotificationData data = new GroupUpdateNotificationData();
            data.GroupId = GroupId;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GROUPID_UPDATE_NOTPFY, string.Empty, data);

        }

        private ViewModelCommand settingCommand;

        public ViewModelCommand SettingCommand
        {
            get
            {
                if (settingCommand == null)
                {
                    settingCommand = new ViewModelCommand(Setting);
                }
                return settingCommand;
            }
        }

        /// <summary>
        /// Raises EditMode with this item as the sender and does not change any edit flags itself.
        /// </summary>
        public void Setting()
        {
            logger.Info("OP:グループパネル グループ設定ボタン押下");
            OnEditMode(this, new EventArgs());
        }

        /// <summary>
        /// Elementのアイテム数
        /// </summary>
        private int belongContentNum;
        /// <summary>
        /// Besides being displayed, this count is the starting point that RecieveDroppedList checks
        /// against GroupLinkedMaterialMax.
        /// </summary>
        public int BelongContentNum
        {
            get
            {
                return belongContentNum;
            }
            set
            {
                if (belongContentNum == value) return;
                belongContentNum = value;
                RaisePropertyChanged(() => BelongContentNum);
            }
        }

        [CommunicationProxy(CommunicationKeyEnum.GROUP_BELONG_CONTENT_NUM_UPDATE_REQUEST)]
        public void UpdateBelongContentNum(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_BELONG_CONTENT_NUM_UPDATE_REQUEST受信");

            Action<int> countUpdate = count =>
            {
                if (BelongContentNum == count)
                {
                    return;
                }
                BelongContentNum = count;
            };
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GROUP_BELONG_CONTENT_NUM_UPDATE_NOTIFICATION, GroupId, countUpdate);
        }

        #endregion
        
        #region 業務siに展開する項目

        /// <summary>
        /// IDからColorオブジェクトを取得する
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private Color ConvertColorFromIndex(int index)
        {
            // Reads the configuration from the global variable store on every call. A missing
            // configuration throws NullReferenceException, and an index not below
            // GroupColors.Length throws IndexOutOfRangeException.
            EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;
            if (config == null)
            {
                throw new NullReferenceException();
            }
            // For example, with eight configured colours, indexes 0 to 7 return a colour and 8
            // throws.
            if(config.GroupColors.Length > index)
            {
                return config.GroupColors[index];
            }

            throw new IndexOutOfRangeException();
        }

        #endregion

        public override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnUninitialize()
        {
            // The base is uninitialized first, then the listeners set up through esweep during
            // construction are released.
            base.OnUninitialize();
            if (esweep != null)
            {
                esweep.LeaveEventListener();
            }
        }

        /// <summary>
        /// Starts false because the constructor sets it so.
        /// </summary>
        public bool CanDrag
        {
            get
            {
                return canDrag;
            }
            set
            {
                if (canDrag == value)
                {
                    return;
                }
                canDrag = value;
                RaisePropertyChanged(() => CanDrag);
            }
        }
        private bool canDrag;

        /// <summary>
        /// 自身にドロップできるか
        /// ドラッグ機能を持っていれば、基本的にドロップもできる想定（ドラッグ対象はドロップを受ける必要のない項目を想定）
        /// </summary>
        public bool CanDrop
        {
            // The getter returns true and the setter discards its value.
            get { return true; }
            set { }
        }
        
        public bool IsDraging
        {
            get
            {
                return isDraging;
            }
            set
            {
                if (isDraging == value)
                    return;
                isDraging = value;
                RaisePropertyChanged(() => IsDraging);
                // Mirrors the drag state into the global WINDOW_DRAGOWN_FLAG, but only when the
                // value actually changes.
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WINDOW_DRAGOWN_FLAG, value);
            }
        }
        private bool isDraging;

        /// <summary>
        /// ドロップ判定
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public void ExecuteDropping(object obj)
        {
            if (this != null)
            {
                IMDDragItem item = this;
                if (item.ItemType == MDDragItemType.Group && this != null)
                {
                    GroupItemViewModel gvm = this;
                    // Both DragItem and DropItem are set to this group view model.
                    OnDroppedGroupItem(this, new DroppedGroupItemArgs() { DragItem = gvm, DropItem = this });
                }
            }
        }

        public void ExecuteDropped()
        {
        }

        public void ExecuteDoDragDropped()
        {
        }
        
        /// <summary>
        /// Collects the Ids of the eligible dropped items into one GroupDropRequestData that
        /// targets this group. It posts the request if any eligible item was seen, and shows a
        /// warning dialog when the cap kept some items out.
        /// </summary>
        public void RecieveDroppedList(List<DataObject> droppedList, object sender, DragEventArgs e)
        {
            logger.InfoFormat("ドロップアイテムのラベル付けを開始");

            ///コンテンツアイテムにドロップを行うと「ドロップした」という判定が入る（EditeWindow表示）
            ///処理をキャンセルする
            if (droppedList.Count == 0)
            {
                return;
            }

            e.Data.GetFormats();

            // GroupIdFrom holds the Ids of the dragged items being added, and GroupIdTo is this
            // group's id.
            GroupDropRequestData updateRequest = new GroupDropRequestData();
            updateRequest.GroupIdFrom = new List<string>();
            updateRequest.GroupIdTo = GroupId;

            // targetCount counts every eligible item, and addedCount counts only those put into
            // the request. A difference between them means the cap rejected some items.
            int addedCount = 0;
            int targetCount = 0;
            // The configuration is read once per drop and is only dereferenced for capped item
            // types and for the overflow message.
            EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;

            foreach (DataObject obj in droppedList)
            {
            String[] allFormats = obj.GetFormats();
            // Uses the payload stored under the last format that GetFormats returns for each data
            // object.
            Object item = obj.GetData(allFormats[allFormats.Length - 1]);
            // Skips payloads that are not IMDDragItem and items whose IsStackIn is true.
            if (!((item is IMDDragItem) && (!((IMDDragItem)item).IsStackIn)))
                continue;
            IMDDragItem draggedItem = item as IMDDragItem;
            //指定型であるかを判定
            if (draggedItem.ItemType == MDDragItemType.Element
                || draggedItem.ItemType == MDDragItemType.MDGroup
                || draggedItem.ItemType == MDDragItemType.Pdf
                || draggedItem.ItemType == MDDragItemType.Img
                || draggedItem.ItemType == MDDragItemType.Movie
                || draggedItem.ItemType == MDDragItemType.Txt && !draggedItem.IsInViewer
                )
            {
                    targetCount++;
                    if (draggedItem.ItemType == MDDragItemType.Pdf
                        || draggedItem.ItemType == MDDragItemType.Img
                        || draggedItem.ItemType == MDDragItemType.Movie
                        || draggedItem.ItemType == MDDragItemType.Txt)
                    {
                        // For example, with BelongContentNum 8, a maximum of 10 and three PDFs
                        // dropped: the first two pass (8+0<10 and 8+1<10), and the third fails
                        // (8+2 is not below 10). That leaves addedCount 2 and targetCount 3.
                        if (BelongContentNum + addedCount < config.GroupLinkedMaterialMax)
                        {
                            updateRequest.GroupIdFrom.Add(draggedItem.Id);
                            addedCount++;
                        }
                    }
                    else if (draggedItem.ItemType == MDDragItemType.Element || draggedItem.ItemType == MDDragItemType.MDGroup)
                    {
                        // Element and MDGroup items bypass the cap but still raise addedCount.
                        // This lowers the room left for capped items that come later in the same
                        // drop.
                        updateRequest.GroupIdFrom.Add(draggedItem.Id);
                        addedCount++;
                    }
            }
            }

            // Nothing is posted when no dropped item had an eligible type.
            if (targetCount == 0)
            {
                return;
            }

            // データロジック層にアイテム追加
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GROUP_BELONG_CONTENT_ADD_REQUEST, string.Empty, updateRequest);

            // The dialog receives the configured maximum as its message argument. The early return
            // skips the completion log.
            if (addedCount != targetCount)
            {
                string[] messageArgs = new string[] { config.GroupLinkedMaterialMax.ToString() };
                logger.InfoFormat("最大数{0}をオーバーしているので追加させない {1}/{2}", messageArgs[0], addedCount, targetCount);
                MDCommonDialog.ShowDialog("W00021", MDCommonDialog.DialogButtonType.OK, result =>
                {
                    logger.Info("OP:OKボタン押下 [W00021]");
                }, messageArgs);
                return;
            }
            logger.InfoFormat("ドロップアイテムのラベル付けを完了");
        }

        public MDDragItemType ItemType
        {
            get
            {
                // The type is fixed at Group, and the setter ignores assignments.
                return MDDragItemType.Group;
            }
            set
            {
            }
        }

        private string id;
        public string Id 
        {
            get
            {
                return id;
            }
            set
            {
                if (id == value) return;
                id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        /// RecieveDroppedList checks this flag on dropped items to leave out those with it set.
        /// </summary>
        public bool IsStackIn { get; set; }
        public bool IsInViewer
        {
            get
            {
                // Reports false and ignores assignments.
                return false;
            }
            set
            {
            }
        }
    }

    /// <summary>
    /// Both members are typed as object. ExecuteDropping fills both with the group view model that
    /// raises the event.
    /// </summary>
    public class DroppedGroupItemArgs : EventArgs
    {
        public object DragItem { get; set; }
        public object DropItem { get; set; }
    }       
}
