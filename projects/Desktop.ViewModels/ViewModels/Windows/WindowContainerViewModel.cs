/*
 * Holds the bound state of one material window (position, size, title, dates, selection,
 * activation, minimizing and several visibilities) and keeps it in step with an EntityMaterial
 * model. Import pulls model values into the properties through EntityImport, and Export pushes
 * them back through EntityExport. Several setters call virtual hooks such as ChangeVisibility and
 * ChangeIsActivated, and ChangeVisibilityCheck chooses which desktop or list view data to create
 * or dispose, so subclasses supply the actual content. Title editing starts with the preview mouse
 * or touch handlers, goes through ClickTitleTextBox and ends in EditMaterialInfoDialogHandler.
 * Changes that other parts must see are broadcast as MaterialStateChange through
 * CommunicationProxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.Library.Utility;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using _selmeTro.Common.Library.DragAndDrop;
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Mvvm;
using Common.Library.Resize;
using Desktop.ViewModels.EditMaterialInfo;
using Desktop.ViewModels.StackFile;
using log4net;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using TELDANEX.Raku2.Communication;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing.Imaging;

namespace Desktop.ViewModels.Windows
{
    /// <summary>
    /// フレーム以下の画面を作るViewModel（お絵かきバーの下）
    /// </summary>
    [Serializable]
    public class WindowContainerViewModel : ViewModelBase, IDragDropMultiDataItem, IResizable, IResizeCompleted, IMDDragItem, ISerializable, IDropStackFileWindow, IDragDropItemActiveControl, ICompositionAwareDragDropDataItem
    {
        #region イベントリスナー関係
        /// <summary>
        /// The static initializer resolves the declaring type to WindowContainerViewModel, so
        /// base-class log lines appear under this class's name even when a subclass instance writes
        /// them.
        /// </summary>
        private readonly static ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The constructor passes this object to CommunicationProxyAttribute.Construction together
        /// with this instance, and OnUninitialize calls its LeaveEventListener, so listener setup
        /// and teardown follow this view model's lifetime.
        /// </summary>
        private EventSweep esweep = new EventSweep();
        #endregion

        #region フィールド定義

        /// <summary>
        /// EntityImport fills this list from the global group list, and EntityExport reads it back
        /// into the entity's GroupID list.
        /// </summary>
        private ObservableCollection<GroupListContainerViewModel> groupListViewModelList;
        private ViewModelCommand groupReleaseButtonCommand;
        private ViewModelCommand minimizeCommand;
        
        /// <summary>
        /// The constructor creates a fresh model, the Import setter replaces it and OnUninitialize
        /// sets it to null. Several properties (Title, ZIndex, Id, IsStackIn) read or write through
        /// it.
        /// </summary>
        private EntityMaterial entity;

        /// <summary>
        /// DesktopView is declared equal to OneView, so both names have the value 0 and ListView is
        /// 1. Any comparison with OneView therefore also matches DesktopView.
        /// </summary>
        public enum DisplayStyleControl
        {
            OneView = 0, // 一覧上のサムネイルの表示切替え用
            ListView,
            DesktopView = OneView
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 素材モデルプロパティ
        /// </summary>
        public EntityMaterial Entity
        {
            get
            {
                return entity;
            }
            set
            {
                // Unlike Import, assigning here does not run EntityImport, so the bound properties
                // keep their old values until something copies them from the new model.
                entity = value;
            }
        }

        /// <summary>
        /// 所属グループ一覧プロパティ
        /// </summary>
        public ObservableCollection<GroupListContainerViewModel> GroupListViewModelList
        {
            get
            {
                return groupListViewModelList;
            }
            private set
            {
                // A notification is raised only when a different collection instance is assigned.
                // Adding or removing items is reported by the ObservableCollection itself.
                if (groupListViewModelList != value)
                {
                    groupListViewModelList = value;
                    RaisePropertyChanged(() => GroupListViewModelList);
                }
            }
        }

        private System.Windows.Visibility visibilityStackFileItem;
        /// <summary>
        /// スタックファイル内アイテムの可視性
        /// </summary>
        public System.Windows.Visibility VisibilityStackFileItem
        {
            get
            {
                return visibilityStackFileItem;
            }
            set
            {
                if (visibilityStackFileItem == value)
                    return;
                visibilityStackFileItem = value;
                RaisePropertyChanged(() => VisibilityStackFileItem);
            }
        }

        private DateTime createDate = default(DateTime);
        /// <summary>
        /// 作成日付プロパティ
        /// </summary>
        public DateTime CreateDate
        {
            get
            {
                return createDate;
            }
            set
            {
                if (createDate == value)
                    return;
                createDate = value;
                RaisePropertyChanged(() => CreateDate);
            }
        }

        private DateTime editDate = default(DateTime);
        /// <summary>
        /// 編集日付プロパティ
        /// </summary>
        public DateTime EditDate
        {
            get
            {
                return editDate;
            }
            set
            {
                if (editDate == value)
                    return;
                editDate = value;
                RaisePropertyChanged(() => EditDate);
            }
        }

        private string title;
        /// <summary>
        /// タイトルプロパティ
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // The static String.Equals also treats two nulls as equal, so assigning null when
                // the title is already null does nothing.
                if (String.Equals(title, value))
                    return;
                title = value;
                // The new title is written straight into Entity.TitleString, so the model's title
                // stays current without Export. An Entity must be present at this point.
                this.Entity.TitleString = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private double x;
        /// <summary>
        /// Xプロパティ
        /// </summary>
        public double X
        {
            get { return this.x; }
            set
            {
                // The setter notifies only on a real change. Because NaN never equals itself,
                // assigning NaN raises a notification every time.
                if (this.x != value)
                {
                    this.x = value;
                    RaisePropertyChanged(() => X);
                }
            }
        }

        private double y;
        /// <summary>
        /// Yプロパティ
        /// </summary>
        public double Y
        {
            get { return this.y; }
            set
            {
                if (this.y != value)
                {
                    this.y = value;
                    RaisePropertyChanged(() => Y);
                }
            }
        }

        private double width;
        /// <summary>
        /// 画面の横幅
        /// </summary>
        public double Width
        {
            get { return this.width; }
            set
            {
                if (this.width != value)
                {
                    this.width = value;
                    RaisePropertyChanged(() => Width);
                }
            }
        }

        private double listTitleWidth;
        /// <summary>
        /// リスト表示用枠タイトルの横幅
        /// </summary>
        public double ListTitleWidth
        {
            get { return this.listTitleWidth; }
            set
            {
                if (this.listTitleWidth != value)
                {
                    this.listTitleWidth = value;
                    RaisePropertyChanged(() => ListTitleWidth);
                }
            }
        }

        private double height;
        /// <summary>
        /// 画面の高さ
        /// </summary>
        public double Height
        {
            get { return this.height; }
            set
            {
                if (this.height != value)
                {
                    this.height = value;
                    RaisePropertyChanged(() => Height);
                }
            }
        }

        private System.Windows.Visibility desktopContainerVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// 画面要素に対する可視性
        /// </summary>
        public System.Windows.Visibility DesktopContainerVisibility
        {
            get { return this.desktopContainerVisibility; }
            set
            {
                if (this.desktopContainerVisibility != value)
                {
                    this.desktopContainerVisibility = value;
                    RaisePropertyChanged(() => DesktopContainerVisibility);
                    // Collapsing the desktop container also clears the selection, but only when
                    // the item was selected, and then broadcasts MaterialStateChange so listeners
                    // can recount selected items.
                    if (desktopContainerVisibility == System.Windows.Visibility.Collapsed)
                    {
                        if (isSelected == true)
                        {
                            this.IsSelected = false;
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MaterialStateChange);
                        }
                    }
                    // The visibility hook runs after the notification on every real change,
                    // whether the container was shown or collapsed.
                    ChangeVisibility();
                }
            }
        }

        private System.Windows.Visibility listContainerVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// リスト要素に対する可視性
        /// </summary>
        public System.Windows.Visibility ListContainerVisibility
        {
            get
            {
                return this.listContainerVisibility;
            }
            set
            {
                // While the entity is stacked in, any requested value is coerced to Collapsed. For
                // example, assigning Visible to a stacked item stores Collapsed and raises a
                // notification only if the stored value was not already Collapsed.
                var v = this.IsStackIn == true ? System.Windows.Visibility.Collapsed : value;
                if (this.listContainerVisibility != v)
                {
                    this.listContainerVisibility = v;
                    RaisePropertyChanged(() => ListContainerVisibility);
                }
            }
        }

        private System.Windows.Visibility stackfileParentVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// スタックファイル枠要素に対する可視性
        /// </summary>
        public System.Windows.Visibility StackfileParentVisibility
        {
            get
            {
                return stackfileParentVisibility;
            }
            set
            {
                if (this.stackfileParentVisibility != value)
                {
                    this.stackfileParentVisibility = value;
                    // No PropertyChanged is raised here. The change reaches subclasses only
                    // through the ChangeStackfileParentVisibility hook.
                    ChangeStackfileParentVisibility();
                }
            }
        }

        private DisplayStyleControl stackfileParentDisplayStyle;
        /// <summary>
        /// スタックファイルの枠の表示スタイルプロパティ
        /// </summary>
        public DisplayStyleControl StackfileParentDisplayStyle
        {
            get
            {
                return stackfileParentDisplayStyle;
            }
            set
            {
                if (this.stackfileParentDisplayStyle != value)
                {
                    this.stackfileParentDisplayStyle = value;
                    // As with the parent visibility, a style change is passed only to the
                    // ChangeStackfileParentDisplayStyle hook and raises no notification.
                    ChangeStackfileParentDisplayStyle();
                }
            }
        }

        private bool stackfilePageActive = false;
        /// <summary>
        /// スタックファイル用DHOの Active状態プロパティ
        /// </summary>
        public bool StackfilePageActive
        {
            get
            {
                return this.stackfilePageActive;
            }
            set
            {
                // There is no equality check, so ChangeStackfilePageActive runs on every
                // assignment, even when the value is unchanged, and no notification is raised.
                this.stackfilePageActive = value;
                ChangeStackfilePageActive();
            }
        }

        /// <summary>
        /// The value stays -1 until ZIndex is assigned, which also copies the value into
        /// Entity.ZIndex. EntityExport reads this field directly.
        /// </summary>
        private int zindex = -1;

        private bool isFocus;
        /// <summary>
        /// フォーカスプロパティ
        /// </summary>
        public bool IsFocus
        {
            get
            {
                return isFocus;
            }
            set
            {
                if (isFocus != value)
                {
                    isFocus = value;
                    RaisePropertyChanged(() => IsFocus);
                }
            }
        }

        private bool isMinimized = false;
        /// <summary>
        /// 折りたたみ表示プロパティ
        /// </summary>
        public bool IsMinimized
        {
            get
            {
                return this.isMinimized;
            }
            set
            {
                if (this.isMinimized != value)
                {
                    // Minimizing first clears activation. Together with the IsActivated setter,
                    // which refuses true while minimized, this keeps the two flags from both being
                    // true.
                    if (value && this.IsActivated)
                    {
                        this.IsActivated = false;
                    }
                    this.isMinimized = value;
                    RaisePropertyChanged(() => IsMinimized);
                }
            }
        }

        /// <summary>
        /// ドラッグ＆ドロップ処理で使用しているアイテムタイプ（バインドしません）
        /// </summary>
        public MDDragItemType ItemType { get; set; }

        /// <summary>
        /// ドラッグ＆ドロップする時のID
        /// </summary>
        public string Id
        {
            get
            {
                // The drag identity is the entity GUID. EditMaterialInfoDialogHandler also
                // compares dialog message parameters against it, and assigning Id throws
                // NotImplementedException.
                return this.Entity.GUID;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsStackIn
        {
            get
            {
                // The stacked state is read from Entity.Stackin, and assigning this property
                // throws NotImplementedException.
                return this.Entity.Stackin;
            }
            set
            {
                // スタックファイル以外では実装しない
                throw new NotImplementedException();
            }
        }

        private bool isActivated;
        /// <summary>
        /// アクティブ状態プロパティ
        /// </summary>
        public bool IsActivated
        {
            get
            {
                return isActivated;
            }
            set
            {
                if (isActivated != value)
                {
                    // Activating a minimized window returns silently, without a notification and
                    // without calling ChangeIsActivated.
                    if (value && this.IsMinimized)
                    {
                        return;
                    }
                    isActivated = value;
                    RaisePropertyChanged(() => IsActivated);
                    // The hook runs after the notification and only when the stored value actually
                    // changed.
                    ChangeIsActivated();
                }
            }
        }

        private bool isSelected;
        /// <summary>
        /// 選択状態プロパティ
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        /// <summary>
        /// ドラッグ＆ドロップ処理でドラッグ可能化不可能化（バインドしません）
        /// アクティブ状態か選択状態の時可能
        /// </summary>
        public bool CanDrag 
        {
            get {
                // Checks run in priority order: an active title edit always blocks dragging,
                // ForceCanDrag allows it even under the mouse, mouse-over blocks it, and otherwise
                // activation or selection allows it. For example, an activated item under the
                // mouse without ForceCanDrag returns false.
                if (isEdittingMaterialInfo)
                {
                    return false;
                }
                if (ForceCanDrag)
                {
                    return true;
                }
                if (this.IsMouseOver)
                {
                    return false;
                }
                if (this.IsActivated)
                {
                    return true;
                }
                if (this.IsSelected)
                {
                    return true;
                }
                return false;
            }
            // The setter ignores its value, so CanDrag is always computed from the flags above.
            set
            {
                //Do nothing
            }
        }

        /// <summary>
        /// （バインドしません。自分のドラッグドロップエリアで、かつ、
        ///   ドラッグで持ってきたアイテムの位置決め処理の時のconcatenate処理において、自分の要素を
        ///   除外するために利用する）
        /// </summary>
        public bool ActiveCanceller { get; set; }

        /// <summary>
        /// ドラッグ＆ドロップ処理でドロップ可能化不可能化（バインドしません。常時ドロップ可能）
        /// </summary>
        public bool CanDrop { get; set; }

        private bool forceCanDrag;
        /// <summary>
        /// ドラッグ強制可能プロパティ
        /// </summary>
        public bool ForceCanDrag
        {
            get
            {
                return forceCanDrag;
            }
            set
            {
                if (forceCanDrag == value)
                    return;
                forceCanDrag = value;
                RaisePropertyChanged(() => ForceCanDrag);
            }
        }

        private bool isDraging;
        /// <summary>
        /// ドラッギング中プロパティ
        /// </summary>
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
                this.RaisePropertyChanged(() => IsDraging);
                // After the notification, the new value is mirrored into the global IsDraging
                // variable, so code without a reference to this instance can read the drag state.
                // The global value is written only when the value changes.
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsDraging, value);
            }
        }

        private bool canSizeChange = true;
        public bool CanSizeChange
        {
            get
            {
                return canSizeChange;
            }
            set
            {
                if (canSizeChange == value)
                    return;
                this.canSizeChange = value;
                RaisePropertyChanged(() => CanSizeChange);
            }
        }

        private bool canOperation = true;
        /// <summary>
        /// 操作が可能かどうかを示すプロパティ
        /// </summary>
        public bool CanOperation
        {
            get
            {
                return canOperation;
            }
            set
            {
                if (canOperation == value)
                    return;

                this.canOperation = value;
                RaisePropertyChanged(() => CanOperation);
            }
        }

        /// <summary>
        /// 最大化したときのサイズプロパティ
        /// return Size.Empty：無制限
        /// </summary>
        public System.Windows.Size MaxSize
        {
            get
            {
                // Size.Empty is returned unconditionally, which the summary defines as no size
                // limit.
                return System.Windows.Size.Empty;
            }
        }

        private ListenerCommand<bool> checkBoxCommand;
        public ListenerCommand<bool> CheckBoxCommand
        {
            get
            {
                if (checkBoxCommand == null)
                {
                    // The command is created on first access and routes its bool argument to
                    // CheckBox.
                    checkBoxCommand = new ListenerCommand<bool>(CheckBox);
                }
                return checkBoxCommand;
            }
        }

        private bool isMouseOver;
        /// <summary>
        /// マウスオーバー判定プロパティ
        /// </summary>
        public bool IsMouseOver
        {
            get
            {
                return this.isMouseOver;
            }
            set
            {
                if (this.isMouseOver != value)
                {
                    this.isMouseOver = value;
                    RaisePropertyChanged(() => IsMouseOver);
                }
            }
        }

        /// <summary>
        /// モデルをインポートするプロパティ
        /// </summary>
        public EntityMaterial Import
        {
            set
            {
                // The field is assigned directly, without a notification, and EntityImport then
                // copies the model's values into the bound properties.
                this.entity = value;
                EntityImport();
            }
        }

        /// <summary>
        /// モデルをエクスポートするプロパティ
        /// </summary>
        public EntityMaterial Export
        {
            get
            {
                // Every read first runs EntityExport, so reading Export updates the stored entity
                // in place before returning it.
                EntityExport();
                return entity;
            }
        }

        /// <summary>
        /// プロパティバインドによる初期化フラグ
        /// </summary>
        protected bool IsImporting { get; set; }

        private double itemContainerWidth;
        /// <summary>
        /// 横幅プロパティ
        /// </summary>
        public double ItemContainerWidth
        {
            get
            {
                return itemContainerWidth;
            }
            set
            {
                if (itemContainerWidth == value)
                    return;
                itemContainerWidth = value;
                RaisePropertyChanged(() => ItemContainerWidth);
            }
        }

        private double itemContainerHeight;
        /// <summary>
        /// 縦幅プロパティ
        /// </summary>
        public double ItemContainerHeight
        {
            get
            {
                return itemContainerHeight;
            }
            set
            {
                if (itemContainerHeight == value)
                    return;
                itemContainerHeight = value;
                RaisePropertyChanged(() => ItemContainerHeight);
            }
        }

        private object layoutRoot;
        /// <summary>
        /// レイアウトルートプロパティ
        /// </summary>
        public object LayoutRoot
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
                RaisePropertyChanged(()=>LayoutRoot);
            }
        }

        /// <summary>
        /// 素材一覧表示におけるz-indexプロパティ
        /// </summary>
        public int ZIndex
        {
            get
            {
                return zindex;
            }
            set
            {
                if (zindex == value)
                    return;
                zindex = value;
                Entity.ZIndex = value;
                RaisePropertyChanged(() => ZIndex);
            }
        }

        private bool isEnableContainerDTmplt = true;
        /// <summary>
        /// 本体のデータテンプレートを有効化するプロパティ
        /// </summary>
        public bool IsEnableContainerDTmplt
        {
            get
            {
                return isEnableContainerDTmplt;
            }
            set
            {
                if (isEnableContainerDTmplt == value)
                    return;
                isEnableContainerDTmplt = value;
                RaisePropertyChanged(() => IsEnableContainerDTmplt);
            }
        }

        private bool isLoadingError;
        /// <summary>
        /// 素材データ読み込みエラー判定プロパティ
        /// </summary>
        public bool IsLoadingError
        {
            get
            {
                return this.isLoadingError;
            }
            set
            {
                if (isLoadingError == value)
                    return;

                this.isLoadingError = value;
                RaisePropertyChanged(() => IsLoadingError);
            }
        }

        public BitmapImage listViewThumbnailImage;
        public BitmapImage ListViewThumbnailImage
        {
            get
            {
                return this.listViewThumbnailImage;
            }
            set
            {
                // The default equality for BitmapSource is used, so assigning the same image again
                // raises no notification.
                if (EqualityComparer<BitmapSource>.Default.Equals(this.listViewThumbnailImage, value))
                {
                    return;
                }
                this.listViewThumbnailImage = value;
                RaisePropertyChanged("ListViewThumbnailImage");
            }
        }

        private string listViewThumbnailText;
        public string ListViewThumbnailText
        {
            get { return this.listViewThumbnailText; }
            set
            {
                if (this.listViewThumbnailText == value)
                {
                    return;
                }
                this.listViewThumbnailText = value;
                RaisePropertyChanged("ListViewThumbnailText");
            }
        }

        /// <summary>
        /// 初回画面表示時かどうか
        /// </summary>
        public bool IsFirstShowing { get; set; }

        /// <summary>
        /// スキャンスナップ生データを保持されているかどうか（なんちゃってスキャンスナップバインド用）
        /// </summary>
        private bool hasScanSnapRawData = false;
        /// <summary>
        /// Subclasses may override this flag. The base setter only raises a notification when the
        /// value changes.
        /// </summary>
        public virtual bool HasScanSnapRawData
        {
            get
            {
                return this.hasScanSnapRawData;
            }
            set
            {
                if (this.hasScanSnapRawData == value)
                {
                    return;
                }
                this.hasScanSnapRawData = value;
                RaisePropertyChanged("HasScanSnapRawData");
            }
        }

        /// <summary>
        /// 元ファイルのディレクトリとファイル名を提供（継承クラスからアクセスされる）
        /// </summary>
        private Raws rawid;
        /// <summary>
        /// A subclass may override this to supply its own source reference. The base implementation
        /// only stores the value and notifies on change.
        /// </summary>
        public virtual Raws RawID
        {
            get
            {
                return this.rawid;
            }
            set
            {
                if (this.rawid == value)
                {
                    return;
                }
                this.rawid = value;
                RaisePropertyChanged("RawID");
            }
        }

        private bool canBookCorrect;
        public virtual bool CanBookCorrect
        {
            get
            {
                return this.canBookCorrect;
            }
            set
            {
                if (this.canBookCorrect == value)
                {
                    return;
                }

                this.canBookCorrect = value;
                RaisePropertyChanged("CanBookCorrect");
            }
        }

        private bool isViewLoaded;
        /// <summary>
        /// ビューのLoadedイベント完了後に通知する（継承クラスで実装する）
        /// </summary>
        public bool IsViewLoaded
        {
            get
            {
                return this.isViewLoaded;
            }
            set 
            {
                if (isViewLoaded == value)
                    return;

                isViewLoaded = value;

                // A change to true calls ViewLoaded and a change to false calls ViewUnloaded.
                // Assigning the same value again calls neither, and this property raises no
                // notification.
                if (isViewLoaded)
                {
                    //素材表示
                    ViewLoaded();
                }
                else
                {
                    //素材終了及びリソース削除
                    ViewUnloaded();
                }
            }
        }

        /// <summary>
        /// ビューロード終了通知（継承クラスで実装する）
        /// </summary>
        protected virtual void ViewLoaded()
        {
        }

        /// <summary>
        /// ビューロード通知（継承クラスで実装する）
        /// </summary>
        protected virtual void ViewUnloaded()
        {
            // Any title edit still open in the edit view model is cancelled when the view unloads.
            // A subclass override needs to call the base method to keep this behavior.
            if (EditMaterialInfoViewModel != null)
            {
                EditMaterialInfoViewModel.ForceEditCancel();
            }
        }

        private EditMaterialInfoViewModel editMaterialInfoViewModel;
        public EditMaterialInfoViewModel EditMaterialInfoViewModel
        {
            get
            {
                return this.editMaterialInfoViewModel;
            }
            set
            {
                if (editMaterialInfoViewModel == value)
                    return;

                editMaterialInfoViewModel = value;
                RaisePropertyChanged(() => EditMaterialInfoViewModel);
            }
        }

        /// <summary>
        /// Stores whether the window was already active when the title box received its preview
        /// mouse or touch down. ClickTitleTextBox opens editing only when this is true, so a click
        /// that first activates the window does not start an edit.
        /// </summary>
        private bool isAcivatedEditMaterialInfo;
        /// <summary>
        /// True from ClickTitleTextBox until the dialog handler sees OK or Cancel. While it is set,
        /// CanDrag returns false.
        /// </summary>
        private bool isEdittingMaterialInfo;

        /// <summary>
        /// Set by the touch preview handler so that the mouse preview event following the touch
        /// skips once and does not overwrite the state recorded from the touch.
        /// </summary>
        private bool isHandledPreviewTouchDownTitleTextBox;

        /// <summary>
        /// Holds CanSizeChange as it was when editing started, so OK or Cancel can restore it after
        /// editing forced it to false.
        /// </summary>
        private bool canSizeChangeOldVal;

        public bool IsEnabledDisplayContentTitle
        {
            get
            {
                return isEnabledDisplayContentTitle;
            }
            set
            {
                if (isEnabledDisplayContentTitle == value)
                    return;
                isEnabledDisplayContentTitle = value;
                RaisePropertyChanged("IsEnabledDisplayContentTitle");
            }
        }
        private bool isEnabledDisplayContentTitle = false;

        #endregion

        #region ドラッグドロップ対応
        /// <summary>
        /// ドロップ時の駆動
        /// </summary>
        public void ExecuteDropping(object obj)
        {
            // Dropping on this item only writes a log entry.
            logger.Info("ドラッグ処理開始");
        }

        /// <summary>
        /// ドロップ処理終了を知らせる
        /// </summary>
        public void ExecuteDropped()
        {
            // After the log entry, completion is broadcast as MaterialStateChange so listeners
            // refresh their state after a drop.
            logger.Info("ドロップ処理完了");

            // 以下、応急措置的に変更通知
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MaterialStateChange);
        }

        public void ExecuteDoDragDropped()
        {
        }

        public void ClickThumbnail(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Each thumbnail click flips whether the content title is displayed.
            this.IsEnabledDisplayContentTitle = !this.IsEnabledDisplayContentTitle;
        }

        public bool IsDrop { get; set; }

        #endregion

        #region プロパティ
        private int index;
        public int Index
        {
            get
            {
                return this.index;
            }
            set
            {
                if (this.index == value)
                {
                    return;
                }
                this.index = value;
                RaisePropertyChanged(() => Index);
            }
        }
        #endregion

        #region IInteractiveMessenger

        /// <summary>
        /// The attribute ties this handler to the EditMaterialInfoDialogHandler key, and the
        /// constructor's call to CommunicationProxyAttribute.Construction receives this instance.
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.EditMaterialInfoDialogHandler)]
        public void EditMaterialInfoDialogHandler(object sender, MessageReceiveEventArgs e)
        {
            // The message is compared with the OK and Cancel constants of this window's own edit
            // view model. The parameter, cast to string, must equal this window's Id, so windows
            // that are not being edited ignore the message.
            if (e.Message == editMaterialInfoViewModel.constMessageDialogOk)
            {
                if ((string)e.Parameter == Id)
                {
                    // An empty or null edited title leaves the title unchanged, but the steps that
                    // end the edit still run.
                    if (!String.IsNullOrEmpty(EditMaterialInfoViewModel.EditedMaterialInfoTitleName))
                    {
                        // For a PDF viewer the rename goes through PDFViewerViewModel's Title and
                        // only when Entity.IsSupportPDF is true. Otherwise nothing is renamed, but
                        // editing still ends.
                        if (this is PDFViewerViewModel)
                        {
                            if (this.Entity.IsSupportPDF)
                            {
                                if (!((PDFViewerViewModel)this).Title.Equals(EditMaterialInfoViewModel.EditedMaterialInfoTitleName))
                                {
                                    ((PDFViewerViewModel)this).Title = EditMaterialInfoViewModel.EditedMaterialInfoTitleName;
                                    // The edit date is stamped and MaterialStateChange is posted
                                    // only when the title actually differs from the current one.
                                    ChangeEditDate();
                                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MaterialStateChange);
                                }
                            }
                        }
                        else
                        {
                            if (!Title.Equals(EditMaterialInfoViewModel.EditedMaterialInfoTitleName))
                            {
                                Title = EditMaterialInfoViewModel.EditedMaterialInfoTitleName;
                                ChangeEditDate();
                                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MaterialStateChange);
                            }
                        }
                    }
                    // Ending the edit restores the state that ClickTitleTextBox changed: the
                    // activation record is cleared, the container data template is enabled again,
                    // the saved CanSizeChange is restored and the editing flag is dropped. Cancel
                    // repeats the same four steps.
                    isAcivatedEditMaterialInfo = false;
                    IsEnableContainerDTmplt = true;
                    CanSizeChange = canSizeChangeOldVal;
                    isEdittingMaterialInfo = false;
                }
            }
            else if (e.Message == editMaterialInfoViewModel.constMessageDialogCancel)
            {
                if ((string)e.Parameter == Id)
                {
                    isAcivatedEditMaterialInfo = false;
                    IsEnableContainerDTmplt = true;
                    CanSizeChange = canSizeChangeOldVal;
                    isEdittingMaterialInfo = false;
                }
            }
        }

        #endregion

        #region アクティブ制御


        public bool IsInViewer
        {
            // This is a plain flag and raises no change notification.
            get { return this.isInViewer; }
            set
            {
                if (this.isInViewer == value)
                {
                    return;
                }
                this.isInViewer = value;
            }
        }
        private bool isInViewer;

        #endregion

        #region コンストラクタ
        public WindowContainerViewModel()
        {
            ActiveCanceller = false;

            IsImporting = false;
            IsFirstShowing = false;

            // Both dates start at the construction time. EntityImport later replaces them with the
            // model's dates.
            CreateDate = DateTime.Now;
            EditDate = DateTime.Now;
            CanSizeChange = true;

            // A model exists from construction onward, so the Title setter and other Entity
            // accesses have a target before Import supplies the real model.
            entity = new EntityMaterial();

            // イベントリスナー関係
            CommunicationProxyAttribute.Construction(this, esweep);

            // 編集画面
            EntityConfig entityConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.EntityConfig) as EntityConfig;
            // The constructor reads EntityConfig from the global variables, so that value has to
            // be registered before any instance is created. Otherwise the cast yields null and
            // reading MaterialInfoTitleNameMaxLength throws.
            this.EditMaterialInfoViewModel = new EditMaterialInfoViewModel();
            this.EditMaterialInfoViewModel.MaterialInfoTitleNameMaxLength = entityConfig.MaterialInfoTitleNameMaxLength;

            // GroupListView要素の生成
            groupListViewModelList = new ObservableCollection<GroupListContainerViewModel>();
        }
        #endregion

        #region Serialize, Deserialize
        /// <summary>
        /// シリアライズ処理
        /// WindowContainerViewModelの処理では不許可のドロップ処理
        /// Serializeのルールの再定義が必須の操作
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only one string is serialized: the GUID wrapped in an item element marked base. For
            // example, GUID abc becomes <item type="base">abc</item>, so a receiver gets the
            // identity but no position, size or title.
            string xmlstr = "<item type=\"base\">" + this.Entity.GUID + "</item>";
            info.AddValue("item", xmlstr);
        }

        #endregion

        #region Livetライフサイクル
        public override void OnInitialize()
        {
        }

        /// <summary>
        /// ライフサイクル終端
        /// </summary>
        protected override void OnUninitialize()
        {
            // The GUID is logged before the entity is cleared, because it cannot be read
            // afterwards.
            logger.DebugFormat("素材破棄({0})", this.Entity.GUID);

            this.entity = null;
            this.layoutRoot = null;
            // The group list is emptied and released, and the listeners set up in the constructor
            // are released through the same esweep object.
            this.groupListViewModelList.Clear();
            this.groupListViewModelList = null;
            esweep.LeaveEventListener();
        }
        #endregion

        #region コマンド関係

        #region ページを作成ハンドラ

        #region マウスステート制御

        /// <summary>
        /// グループ分類解除リスト表示ボタンハンドラ
        /// </summary>
        private void GroupReleaseButton()
        {
            logger.Info("OP:グループ分類解除リスト表示ボタン押下");
            // Mouse lock is posted at once, and Forcecollapse follows from TimerUtility one second
            // (1000 ms) later.
            TimerUtility.DelayAction(1000d, () =>
            {
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.Forcecollapse);
            });
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.StartMouseLock);
            return;
        }

        public ViewModelCommand GroupReleaseButtonCommand
        {
            get
            {
                if (groupReleaseButtonCommand == null)
                    groupReleaseButtonCommand = new ViewModelCommand(GroupReleaseButton);
                return groupReleaseButtonCommand;
            }
        }

        /// <summary>
        /// タイトルエリア最小化ボタンハンドラ
        /// </summary>
        public void Minimize()
        {
            // The minimized state is toggled and the desktop container visibility follows it.
            // Minimizing therefore also deactivates the window, and through the visibility setter
            // it deselects a selected item and broadcasts the state change.
            IsMinimized = !IsMinimized;
            this.DesktopContainerVisibility = IsMinimized ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }
        public ViewModelCommand MinimizeCommand
        {
            get
            {
                if (minimizeCommand == null)
                    minimizeCommand = new ViewModelCommand(Minimize, () =>
                        {
                            // The command can execute only while CommandEnableConditions reports
                            // no display update in progress.
                            return !CommandEnableConditions.IsDisplayUpdating();
                        });
                return minimizeCommand;
            }
        }

        #endregion

        /// <summary>
        /// 昇順、降順切替ボタンのハンドラ
        /// </summary>
        public void DoResortManually()
        {
            // Raises a change notification under the name DoZindexSort for any listener that
            // reacts to that name. Nothing in this class itself is re-sorted.
            RaisePropertyChanged("DoZindexSort");
            return;
        }

        /// <summary>
        /// チェックボックス制御
        /// </summary>
        private void CheckBox(bool parameter)
        {
            // The log records the current IsSelected value, and then MaterialStateChange is
            // broadcast so group counts can be refreshed.
            logger.Info("OP:グループチェックボックス変更(" + IsSelected + ")");
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MaterialStateChange);
            return;
        }

        /// <summary>
        /// 編集日付を変更するメソッド
        /// </summary>
        protected void ChangeEditDate() {
            // Stamps the current time.
            ChangeEditDate(DateTime.Now);
        }

        /// <summary>
        /// 編集日付を変更するメソッド
        /// </summary>
        /// <param name="datetime">日付</param>
        protected void ChangeEditDate(DateTime datetime) {
            // The date is written to both the bound property and the entity, so the model does not
            // depend on Export to receive it.
            this.EditDate = datetime;
            this.Entity.EditDate = datetime;
        }

        public void ClickTitleTextBox(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            logger.Info("OP:タイトルボックスクリック");
            // Editing starts only if the preview handler recorded the window as already active,
            // the window is still active and the dialog is not already editing. Failing any of
            // these checks leaves every state unchanged.
            if (!isAcivatedEditMaterialInfo)
                return;
            if (!IsActivated)
                return;
            if (EditMaterialInfoViewModel.IsEdittingMaterialInfo)
                return;
            isEdittingMaterialInfo = true;
            // CanSizeChange is saved before being forced to false so the dialog handler can
            // restore it. The item is deselected and the container data template is disabled
            // during the edit.
            canSizeChangeOldVal  = this.CanSizeChange;
            CanSizeChange = false;
            IsSelected = false;
            this.IsEnableContainerDTmplt = false;
            // The dialog is seeded with the current title and this window's Id. The Id is what the
            // dialog handler later matches against the message parameter.
            EditMaterialInfoViewModel.EditedMaterialInfoTitleName = Title;
            EditMaterialInfoViewModel.EdittingMaterialInfoId = Id;
            EditMaterialInfoViewModel.IsEdittingMaterialInfo = true;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.StartMouseLock);
        }

        /// <summary>
        /// タイトルのテキストボックスのフォーカス制御イベント
        /// </summary>
        public void PreviewMouseLeftButtonDownTitleTextBox(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            logger.Debug("PreviewMouseLeftButtonDown:タイトルボックス " + this.isActivated);
            // A mouse preview that follows a touch preview clears the flag and returns, keeping
            // the activation state recorded from the touch.
            if (isHandledPreviewTouchDownTitleTextBox)
            {
                isHandledPreviewTouchDownTitleTextBox = false;
                return;
            }
            // Records whether the window was active before this press, so the click handler can
            // tell an already active window from one being activated now.
            isAcivatedEditMaterialInfo = this.isActivated;
        }

        /// <summary>
        /// タイトルのテキストボックスのフォーカス制御イベント
        /// </summary>
        public void PreviewTouchDownTitleTextBox(object sender, System.Windows.Input.TouchEventArgs e)
        {
            logger.Debug("PreviewTouchDownTitleTextBox:タイトルボックス " + this.isActivated);
            isAcivatedEditMaterialInfo = this.isActivated;
            // The flag makes the next mouse preview handler skip once.
            isHandledPreviewTouchDownTitleTextBox = true;
        }

        #endregion

        #endregion コマンド関係

        #region 各種のプロパティ取得通知群

        /// <summary>
        /// プロパティをモデルに紐付けて取得するメソッド
        /// </summary>
        public virtual void EntityImport()
        {
            this.EditDate = this.entity.EditDate;
            this.CreateDate = this.entity.CreateDate;
            // Values are assigned through the property setters, so each change raises a
            // notification. When TitleString is empty, the title is built from CreateDate, and
            // because the Title setter writes back to Entity.TitleString, the generated title is
            // also stored in the model.
            this.Title = String.IsNullOrEmpty(this.entity.TitleString) ? DateTimeUtility.ToTitleString(this.entity.CreateDate) : this.entity.TitleString;
            this.X = this.entity.DisplayArrange.X;
            this.Y = this.entity.DisplayArrange.Y;
            this.Width = this.entity.DisplayArrange.Width;
            this.Height = this.entity.DisplayArrange.Height;
            this.IsSelected = this.entity.Select;
            this.ZIndex = this.entity.ZIndex;

            EntityConfig entityConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.EntityConfig) as EntityConfig;
            List<EntityGroup> list = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.GroupList) as List<EntityGroup>;
            // Each group id in the entity is looked up in the global group list. Ids with no match
            // are skipped, and a found group's Color is used as an index into
            // entityConfig.GroupColors.
            foreach (string groupid in this.entity.GroupList.GroupID)
            {
                EntityGroup group = list.Where(o => o.GUID == groupid).FirstOrDefault();
                if (group != null)
                {
                    GroupListContainerViewModel model = new GroupListContainerViewModel()
                    {
                        GroupId = group.GUID,
                        MaterialId = this.entity.GUID,
                        Name = group.Title,
                        Color = new System.Windows.Media.SolidColorBrush(entityConfig.GroupColors[group.Color])
                    };
                    // Items are appended to the existing list without clearing it first, so the
                    // list reflects every import made into this instance.
                    this.GroupListViewModelList.Add(model);
                }
            }

            // The desktop container ends collapsed. Its field already starts as Collapsed, so on a
            // first import the setter sees no change and neither deselection nor ChangeVisibility
            // runs.
            this.DesktopContainerVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// プロパティを変更する通知を行い、モデルを最新にするメソッド
        /// </summary>
        protected virtual void EntityExport()
        {
            entity.Select = this.IsSelected;
            // The double coordinates are cast to int, which truncates toward zero. For example, X
            // = 10.7 becomes 10 and Y = -3.9 becomes -3.
            entity.DisplayArrange = new System.Drawing.Rectangle((int)X, (int)Y, (int)Width, (int)Height);
            // The entity's group ids are replaced with a new list built, in order, from the group
            // view models.
            entity.GroupList.GroupID = GroupListViewModelList.Select(o => o.GroupId).ToList();
            entity.ZIndex = this.zindex;
        }
        #endregion

        #region virtual
        /// <summary>
        /// ビジビリティ全般をチェック（素材とビジビリティの連携）
        /// </summary>
        public virtual void ChangeVisibility()
        {
        }

        /// <summary>
        /// スタックファイル枠のビジビリティ（スタックファイルの枠で実装）
        /// </summary>
        public virtual void ChangeStackfileParentVisibility()
        {
        }

        /// <summary>
        /// スタックファイルの枠の表示スタイルの切替え
        /// </summary>
        public virtual void ChangeStackfileParentDisplayStyle()
        {
        }

        /// <summary>
        /// スタックファイルのリスト表示用枠リストボックスサイズ変更
        /// </summary>
        public virtual void ChangeStackfileListSize()
        {
        }

        /// <summary>
        /// スタックファイル用DHO Activeプロパティ変更通知
        /// </summary>
        protected virtual void ChangeStackfilePageActive()
        {
        }

        protected virtual void ChangeIsActivated()
        {
        }

        protected virtual void DisposeDesktopViewData()
        {
        }

        protected virtual void DisposeListViewData()
        {
        }

        protected virtual void CreateDesktopViewData()
        {
        }

        protected virtual void CreateListViewData()
        {
        }

        protected virtual void ChangeVisibilityCheck()
        {
            // For an item that is not stacked, list data and desktop data each follow their own
            // visibility. For example, a collapsed list with a visible desktop disposes the list
            // data and creates the desktop data.
            if (this.IsStackIn == false)
            {
                if (this.ListContainerVisibility == System.Windows.Visibility.Collapsed)
                {
                    DisposeListViewData();
                }
                else
                {
                    CreateListViewData();
                }

                if (this.DesktopContainerVisibility == System.Windows.Visibility.Collapsed)
                {
                    DisposeDesktopViewData();
                }
                else
                {
                    CreateDesktopViewData();
                }
            }
            else
            {
                // For a stacked item, a collapsed stack frame disposes both kinds of data. A
                // ListView style keeps only list data. The OneView style keeps desktop data only
                // while StackfilePageActive is true and always disposes list data.
                if (this.StackfileParentVisibility == System.Windows.Visibility.Collapsed)
                {
                    DisposeDesktopViewData();
                    DisposeListViewData();
                }
                else
                {
                    if (this.StackfileParentDisplayStyle == DisplayStyleControl.ListView)
                    {
                        DisposeDesktopViewData();
                        CreateListViewData();
                    }
                    else if(this.StackfileParentDisplayStyle == DisplayStyleControl.OneView)
                    {
                        if (this.StackfilePageActive)
                        {
                            CreateDesktopViewData();
                        }
                        else
                        {
                            DisposeDesktopViewData();
                        }
                        DisposeListViewData();
                    }
                }
            }
        }

        public virtual BitmapImage CreateListViewThumbnailImage()
        {
            // The base class provides no thumbnail image, and subclasses may override this to
            // supply one.
            return null;
        }

        public virtual string CreateListViewThumbnailText()
        {
            // The base class provides no thumbnail text, and subclasses may override this to
            // supply one.
            return null;
        }

        public virtual void InitializeWhenCreating()
        {
            // Sets only the width and height, from the user configuration's base size. X and Y
            // keep their current values, and EntityUserConfig must already be registered in the
            // global variables.
            EntityUserConfig entityUserConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.EntityUserConfig) as EntityUserConfig;
            this.Width = entityUserConfig.MaterialWindowBaseWidth;
            this.Height = entityUserConfig.MaterialWindowBaseHeight;
        }
        #endregion

        #region IResizable
        public void ResizeCompleted()
        {
            // When a resize finishes, MaterialStateChange is broadcast. The start of a resize does
            // nothing.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MaterialStateChange);
        }

        public void ResizeStarted()
        {
        }
        #endregion
    }
}
