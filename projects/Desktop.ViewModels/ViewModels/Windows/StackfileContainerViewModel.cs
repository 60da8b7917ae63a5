/*
 * Manages a container that stacks other desktop material containers, such as image viewers, memo
 * pads, files and PDF viewers, and shows them either one page at a time or as a list. StackFiles
 * is the master list. It always ends with a dummy entry, so every count and page index is measured
 * against Count - 1. ShowingStackFiles mirrors StackFiles through a CollectionChanged handler
 * while the view is loaded, and the Loaded and UnLoaded commands rebuild or empty it. Drops come
 * in through RecieveDroppedList, which inserts at the current page or at a drop index computed
 * from the drag position. Removals arrive as STACKFILE_DELETE_REQUEST messages. After each change,
 * the commands' CanExecute state, page activation and list thumbnails are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Imaging;

using _selmeTro.Common.Library.DragAndDrop;
using _selmeTro.Common.Wpf.DragAndDrop;
using selmeTro.Common.Wpf.Extension;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;

using Common.Library;
using static Common.Library.EntityMaterial;
using Common.Library.Utility;
using Infrastracture.Library.Collections;
using Livet.Commands;
using log4net;
using Desktop.Models.StackFile;
using Desktop.ViewModels.StackFile;
using _Application.Resource.Properties;

namespace Desktop.ViewModels.Windows
{
    /// <summary>
    /// スタックファイルコンテナViewModel
    /// </summary>
    [Serializable]
    public class StackfileContainerViewModel : WindowContainerViewModel, ISerializable, 
        IDragDropDataItem, IInsertDataIntoSerializableList, IDragPositionChangedReceivable,IDropListReceivable
    {
        // 寛大なイベントリスナの削除を提供する
        private EventSweep esweep;

        /// <summary>
        /// スタックファイル一覧
        /// </summary>
        private ObservableCollection<WindowContainerViewModel> stackFiles;

        /// <summary>
        /// 表示対象のスタックファイル一覧
        /// </summary>
        private ObservableCollection<WindowContainerViewModel> showingStackFiles;

        /// <summary>
        /// 選択中のスタックファイル情報
        /// </summary> 
        private WindowContainerViewModel selectedItem;

        /// <summary>
        /// ScrollViewer情報
        /// </summary>
        private ScrollViewerInfo scrollViewerInfo;
        /// <summary>
        /// Holds the last ScrollViewerInfo seen. UnLoaded copies it here so the view can restore
        /// the scroll state the next time it loads.
        /// </summary>
        private ScrollViewerInfo scrollViewerInfoSetter;

        /// <summary>
        /// ScrollViewer情報(ListViewPart)
        /// </summary>
        private ScrollViewerInfo scrollViewerInfo_ListViewPart;
        /// <summary>
        /// Same as scrollViewerInfoSetter, but for the list view part. UnLoaded copies
        /// scrollViewerInfo_ListViewPart into it.
        /// </summary>
        private ScrollViewerInfo scrollViewerInfo_ListViewPartSetter;

        /// <summary>
        /// ページスクロール操作
        /// </summary>
        private PageScrollControl pageScroll;

        /// <summary>
        /// 処理ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 表示モード操作
        /// </summary>
        private DisplayStyleControl displayStyle;

        /// <summary>
        /// 使い方を見るチェックボックス
        /// </summary>
        private bool isCheckShowHelp;

        /// <summary>
        /// ページ数操作
        /// </summary>
        private int pageIndex = 0;

        /// <summary>
        /// ドロップ時の表示位置
        /// </summary>
        int droppedIndex = 0;

        /// <summary>
        /// ページ切替有効
        /// </summary>
        private bool isPageTransition = false;

        /// <summary>
        /// ページ切替時間
        /// </summary>
        private Duration pageDuration = new Duration();

        /// <summary>
        /// スタックファイルシリアライズ用モデル
        /// </summary>
        private StackfileContainerModel stackfilesContainerModel = new StackfileContainerModel();

        /// <summary>
        /// スタックファイル項目の高さ・間隔
        /// </summary>
        private double stackfileitemHeight = 85;
        /// <summary>
        /// Vertical gap between list items. DragItemPoint adds it to the item height to get the row
        /// pitch, which is 85 + 2 = 87 by default.
        /// </summary>
        private double stackfileitemMargin = 2;

        /// <summary>
        /// 表示設定：ListView
        /// </summary>
        private Visibility isListViewStyleVisible = Visibility.Hidden;

        /// <summary>
        /// 表示設定：OneView
        /// </summary>
        private Visibility isOneViewStyleVisible;

        /// <summary>
        /// 前ページコマンド
        /// </summary>
        private ViewModelCommand forePageCommand;

        /// <summary>
        /// キャビネット送信コマンド
        /// </summary>
        private ListenerCommand<string> binderSendCommand;

        /// <summary>
        /// 次ページコマンド
        /// </summary>
        private ViewModelCommand nextPageCommand;

        /// <summary>
        /// 表示切替コマンド
        /// </summary>
        private ViewModelCommand displayStyleCangeCommand;

        /// <summary>
        /// キャビネット操作説明リンク
        /// </summary>
        private ViewModelCommand cabinetLinkCommand;

        /// <summary>
        /// 初期化イベントコマンド
        /// </summary>
        private ListenerCommand<object> loadedCommand;

        /// <summary>
        /// 後始末イベントコマンド
        /// </summary>
        private ListenerCommand<object> unloadedCommand;

        /// <summary>
        /// ドラッグイベントコマンド
        /// </summary>
        private ListenerCommand<object> dragCommand;

        /// <summary>
        /// ジャンプイベントコマンド
        /// </summary> 
        private ListenerCommand<object> jumpCommand;

        /// <summary>
        /// ドラッグ中インジケータ
        /// </summary>
        private bool isDragEnter;

        /// <summary>
        /// ドラッグ時表示位置座標
        /// </summary>
        private Point dragItemPoint;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StackfileContainerViewModel()
        {
            // アイテムのタイプを初期化
            ItemType = MDDragItemType.STACKFILE;
            // Marks this container as a drop target. RecieveDroppedList is where drops are
            // actually accepted or refused.
            CanDrop = true;

            // Page transitions are on from the start with a 500 ms duration. OnUninitialize
            // switches them off again.
            IsPageTransition = true;
            PageDuration = new Duration(TimeSpan.FromMilliseconds(500));
            esweep = new EventSweep();
            // Registers this instance with the global-variable and messaging mechanisms using the
            // shared EventSweep. This is what routes CommunicationProxy-attributed methods such as
            // MessageReceive_StackFileDeleteRequest to this object. LeaveEventListener in
            // OnUninitialize undoes the esweep registrations.
            GlobalVariableManagerAttribute.Construction(this, esweep);
            CommunicationProxyAttribute.Construction(this, esweep);
            // Subscribes to drag position updates, which arrive through UpdatePosition and feed
            // the drop index calculation.
            DragPositionReceiver.AddReceivable(this);
            // The handler is attached before the dummy is added, so the dummy also lands in
            // ShowingStackFiles through the Add branch.
            this.esweep.EntryEventListener(this.StackFiles, "CollectionChanged", new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.StackFilesCollectionChangedHandler));

            // ダミーコンテナをstackFilesに追加
            StackfileDummyContainerViewModel dummy = new StackfileDummyContainerViewModel();
            // The STACKDUMMY type is how EntityExport tells the dummy apart from real materials,
            // so it can leave the dummy out of the saved material list.
            dummy.Entity.MaterialType = MaterialTypes.STACKDUMMY;
            // The dummy is inserted while the list is empty, so it starts at index 0. Later
            // inserts use an index no greater than StackFileCount, which is Count - 1. Each insert
            // therefore goes in front of the dummy, and the dummy stays last. Example: with two
            // files and the dummy at index 2, inserting at index 2 puts the new file at 2 and
            // pushes the dummy to 3.
            this.StackFiles.Add(dummy);
        }

        /// <summary>
        /// スタックファイル増減時処理
        /// ファイル一覧の変更をshowingStackFilesに反映する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">イベント引数</param>
        private void StackFilesCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are mirrored. Reset, which StackFiles.Clear in OnUninitialize
            // raises, and also Move and Replace leave ShowingStackFiles as it is. Loaded rebuilds
            // it from scratch in those cases.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    System.Collections.IList newItem = e.NewItems;
                    foreach (WindowContainerViewModel item in newItem)
                    {
                        // The StackFiles index is reused as the position in ShowingStackFiles.
                        // This assumes the two lists have the same order, which Loaded sets up by
                        // copying StackFiles in sequence.
                        this.ShowingStackFiles.Insert(e.NewStartingIndex, item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    System.Collections.IList oldItem = e.OldItems;
                    foreach (WindowContainerViewModel item in oldItem)
                    {
                        // Removes by reference. If the item is not in ShowingStackFiles, for
                        // example after UnLoaded has cleared it, nothing happens.
                        this.ShowingStackFiles.Remove(item);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// スタックファイル一覧
        /// </summary>
        public ObservableCollection<WindowContainerViewModel> StackFiles
        {
            get
            {
                // The collection is created lazily on first access. Because the constructor reads
                // StackFiles, the field is never null after construction.
                if (stackFiles == null)
                {
                    stackFiles = new ObservableCollection<WindowContainerViewModel>();
                }
                return stackFiles;
            }
        }

        /// <summary>
        /// 表示対象のスタックファイル一覧
        /// </summary>
        public ObservableCollection<WindowContainerViewModel> ShowingStackFiles
        {
            get
            {
                if (showingStackFiles == null)
                {
                    showingStackFiles = new ObservableCollection<WindowContainerViewModel>();
                }
                return showingStackFiles;
            }
            private set
            {
                // Assigning the same instance does not raise a notification. The private setter is
                // never used here; the collection is normally changed in place.
                if (this.showingStackFiles != value)
                {
                    this.showingStackFiles = value;
                    this.RaisePropertyChanged(() => this.ShowingStackFiles);
                }
            }
        }

        /// <summary>
        /// 選択されたスタックファイル操作
        /// </summary>
        public WindowContainerViewModel SelectedItem
        {
            get { return selectedItem; }
            set
            {
                // No change notification is raised. JumpPage reads this value to find the page to
                // jump to, and UnLoaded resets it to null.
                selectedItem = value;
            }
        }

        /// <summary>
        /// ファイル件数(表示数 - 1)
        /// </summary>
        public int StackFileCount
        {
            // Subtracts the dummy entry. Example: the dummy plus three materials gives Count 4 and
            // StackFileCount 3. With only the dummy the result is 0.
            get { return StackFiles.Count - 1; }
        }

        /// <summary>
        /// スタックファイル有無
        /// </summary>
        public bool HasStackFile
        {
            get
            {
                return (StackFileCount) > 0;
            }
        }

        /// <summary>
        /// ScrollViewer操作
        /// </summary>
        public ScrollViewerInfo ScrollViewerInfo
        {
            get
            {
                return this.scrollViewerInfo;
            }
            set
            {
                // Null and unchanged values are ignored, so the last valid size survives even when
                // the view sends null.
                if (this.scrollViewerInfo == value ||
                    value == null)
                {
                    return;
                }
                this.scrollViewerInfo = value;
                this.RaisePropertyChanged(() => this.ScrollViewerInfo);
                // Pushes the new viewport size to every child, including the dummy, so each one
                // can lay itself out at the full page size.
                foreach (WindowContainerViewModel item in StackFiles)
                {
                    item.ItemContainerWidth = value.Width;
                    item.ItemContainerHeight = value.Height;
                }
            }
        }
        public ScrollViewerInfo ScrollViewerInfoSetter
        {
            get
            {
                return this.scrollViewerInfoSetter;
            }
            set
            {
                // Only stores and notifies. Nothing in this class reads it back except the getter.
                if (this.scrollViewerInfoSetter == value ||
                    value == null)
                {
                    return;
                }
                this.scrollViewerInfoSetter = value;
                this.RaisePropertyChanged(() => this.ScrollViewerInfoSetter);
            }
        }

        /// <summary>
        /// ScrollViewer情報(ListViewPart)
        /// </summary>
        public ScrollViewerInfo ScrollViewerInfo_ListViewPart
        {
            get
            {
                return this.scrollViewerInfo_ListViewPart;
            }
            set
            {
                // Null and unchanged values are ignored. A new value resizes all list children
                // through SetListContainerSize.
                if (this.scrollViewerInfo_ListViewPart == value ||
                    value == null)
                {
                    return;
                }
                this.scrollViewerInfo_ListViewPart = value;
                this.RaisePropertyChanged(() => this.ScrollViewerInfo_ListViewPart);
                if (this.scrollViewerInfo_ListViewPart != null)
                {
                    this.SetListContainerSize();
                }
            }
        }
        public ScrollViewerInfo ScrollViewerInfo_ListViewPartSetter
        {
            get
            {
                return this.scrollViewerInfo_ListViewPartSetter;
            }
            set
            {
                if (this.scrollViewerInfo_ListViewPartSetter == value ||
                    value == null)
                {
                    return;
                }
                this.scrollViewerInfo_ListViewPartSetter = value;
                this.RaisePropertyChanged(() => this.ScrollViewerInfo_ListViewPartSetter);
            }
        }

        /// <summary>
        /// ページスクロール操作
        /// </summary>
        public PageScrollControl PageScroll
        {
            get { return pageScroll; }
            set
            {
                // There is no equality check, so assigning the same value notifies again. ForePage
                // and NextPage rely on this to send a Left or Right pulse followed by None.
                pageScroll = value;
                this.RaisePropertyChanged(() => this.PageScroll);
            }
        }
                /// <summary>
        /// 表示モード操作
        /// </summary>
        public DisplayStyleControl DisplayStyle
        {
            get
            {
                return displayStyle;
            }
            set
            {
                // Returning early on an unchanged value means SetDisplayStyle and the command
                // refresh only run on a real change. Any code that needs them forced must call
                // SetDisplayStyle directly, as Loaded does.
                if (displayStyle == value)
                {
                    return;
                }
                displayStyle = value;
				// 念のため DisplayStyle プロパティが変更する毎に状態更新
                // setter内の再度fieldへの代入は発生しないので無限ループは起こらないはず
				SetDisplayStyle(value);
                // 前・次ページコマンドの更新
                ForePageCommand.RaiseCanExecuteChanged();
                // CanForePage and CanNextPage both return false while the list view is visible, so
                // both commands must be re-evaluated whenever the mode changes.
                NextPageCommand.RaiseCanExecuteChanged();
                this.RaisePropertyChanged(() => this.DisplayStyle);
                // Entering list view recomputes child widths from the list part's viewport. This
                // uses scrollViewerInfo_ListViewPart, which only exists after the view has
                // reported it.
                if (displayStyle == DisplayStyleControl.ListView)
                {
                    this.SetListContainerSize();
                }
            }
        }

        /// <summary>
        /// 表示設定：ListView
        /// </summary>
        public Visibility IsListViewStyleVisible
        {
            get { return isListViewStyleVisible; }
            set
            {
                // No equality check, so every assignment notifies. CanForePage and CanNextPage
                // read this value to detect list view.
                isListViewStyleVisible = value;
                this.RaisePropertyChanged(() => this.IsListViewStyleVisible);
            }
        }

        /// <summary>
        /// 表示設定：OneView
        /// </summary>
        public Visibility IsOneViewStyleVisible
        {
            get { return isOneViewStyleVisible; }
            set
            {
                isOneViewStyleVisible = value;
                this.RaisePropertyChanged(() => this.IsOneViewStyleVisible);
            }
        }

        /// <summary>
        /// 使い方を見るチェックボックス
        /// </summary>
        public bool IsCheckShowHelp
        {
            get { return isCheckShowHelp; }
            set
            {
                // Unchanged values do not notify. The value is only stored here for the binding.
                if (isCheckShowHelp == value)
                {
                    return;
                }
                isCheckShowHelp = value;
                this.RaisePropertyChanged(() => this.IsCheckShowHelp);
            }
        }

        /// <summary>
        /// ページ数操作
        /// </summary>
        public int PageIndex
        {
            get
            {
                // The getter also clamps, because the stored value can go out of range when files
                // are removed without assigning PageIndex. Example: the field is 3 and a delete
                // leaves StackFileCount at 2, so the getter corrects the field to 2. The upper
                // bound StackFileCount is the dummy's index, so the dummy page itself is
                // reachable.
                if (pageIndex > StackFileCount)
                {
                    pageIndex = StackFileCount;
                }
                if (pageIndex < 0)
                {
                    pageIndex = 0;
                }
                return pageIndex;
            }
            set
            {
                // The comparison uses the raw requested value before clamping. Setting 5 when the
                // field is already clamped to 3 still runs the clamp and notifies again.
                if (pageIndex == value)
                {
                    // 値が変更されていない場合は何もしない
                    return;
                }
                pageIndex = value;

                if(pageIndex > StackFileCount)
                {
                    pageIndex = StackFileCount;
                }

                if (pageIndex < 0)
                {
                    pageIndex = 0;
                }
                this.RaisePropertyChanged(() => this.PageIndex);
                // 前・次ページコマンドの更新
                ForePageCommand.RaiseCanExecuteChanged();
                NextPageCommand.RaiseCanExecuteChanged();
                // Marks only the item at the new page as active. It runs after the clamp so it
                // never targets a missing index.
                PageActiveControl();
                DisplayStyleChangeCommand.RaiseCanExecuteChanged();
            }
        }

	/// <summary>
        /// ドロップ時の表示位置
        /// </summary>
        public int DroppedIndex
        {
            get
            {
                // Clamped the same way as PageIndex, to the range 0 to StackFileCount.
                // DragItemPoint writes the field directly, so the clamp here is what limits that
                // raw row number when it is read.
                if (droppedIndex > StackFileCount)
                {
                    droppedIndex = StackFileCount;
                }
                if (droppedIndex < 0)
                {
                    droppedIndex = 0;
                }
                return droppedIndex;
            }
            set
            {
                if (droppedIndex == value)
                {
                    // 値が変更されていない場合は何もしない
                    return;
                }
                droppedIndex = value;

                // Clamping to StackFileCount allows an insert position just in front of the dummy,
                // which appends after the last real file.
                if (droppedIndex > StackFileCount)
                {
                    droppedIndex = StackFileCount;
                }

                if (droppedIndex < 0)
                {
                    droppedIndex = 0;
                }
                this.RaisePropertyChanged(() => this.DroppedIndex);
                // 前・次ページコマンドの更新
                ForePageCommand.RaiseCanExecuteChanged();
                NextPageCommand.RaiseCanExecuteChanged();
                DisplayStyleChangeCommand.RaiseCanExecuteChanged();
            }
        }
	
        /// <summary>
        /// ページ切替有効
        /// </summary>
        public bool IsPageTransition
        {
            get { return isPageTransition; }
            set
            {
                if (isPageTransition == value)
                {
                    return;
                }
                isPageTransition = value;
                this.RaisePropertyChanged(() => this.IsPageTransition);
            }
        }

        /// <summary>
        /// ページ切替時間
        /// </summary>
        public Duration PageDuration
        {
            get { return pageDuration; }
            set
            {
                if (pageDuration == value)
                {
                    return;
                }
                pageDuration = value;
                this.RaisePropertyChanged(() => this.PageDuration);
            }
        }

        /// <summary>
        /// PageDown
        /// </summary>
        public ViewModelCommand ForePageCommand
        {
            get
            {
                if (forePageCommand == null)
                {
                    // Commands are created lazily and bound to their CanExecute methods. UnLoaded
                    // sets the fields back to null, so the next access after reloading builds
                    // fresh command instances.
                    forePageCommand = new ViewModelCommand(ForePage, CanForePage);
                }
                return forePageCommand;
            }
        }

        /// <summary>
        /// キャビネット送信
        /// </summary>
        public ListenerCommand<string> BinderSendCommand
        {
            get
            {
                if (binderSendCommand == null)
                {
                    binderSendCommand = new ListenerCommand<string>(BinderSend, CanBinderSend);
                }
                return binderSendCommand;
            }
        }

        /// <summary>
        /// PageUp
        /// </summary>
        public ViewModelCommand NextPageCommand
        {
            get
            {
                if (nextPageCommand == null)
                {
                    nextPageCommand = new ViewModelCommand(NextPage, CanNextPage);
                }
                return nextPageCommand;
            }
        }

        /// <summary>
        /// 表示モード切替
        /// </summary>
        public ViewModelCommand DisplayStyleChangeCommand
        {
            get
            {
                if (displayStyleCangeCommand == null)
                {
                    displayStyleCangeCommand = new ViewModelCommand(DisplayChange, CanDisplayChange);
                }
                return displayStyleCangeCommand;
            }
        }

        /// <summary>
        /// キャビネットリンク
        /// </summary>
        public ViewModelCommand CabinetLinkCommand
        {
            get
            {
                if (cabinetLinkCommand == null)
                {
                    cabinetLinkCommand = new ViewModelCommand(CabinetLink);
                }
                return cabinetLinkCommand;
            }
        }

        /// <summary>
        /// D&D押下イベント取得
        /// </summary>
        public ListenerCommand<object> DragCommand 
        {
            get
            {
                if (dragCommand == null)
                {
                    // DragCommand has no CanExecute check. Drag accepts only bool parameters.
                    dragCommand = new ListenerCommand<object>(Drag);
                }
                return dragCommand;
            }
        }

        /// <summary>
        /// D&D押下イベント
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        public void Drag(object parameter)
        {
            // Non-bool parameters are ignored, so the drag indicator changes only when the view
            // passes an explicit true or false.
            if (parameter is bool)
            {
                this.IsDragEnter = (bool)parameter;
            }
        }
        /// <summary>
        /// ジャンプボタン押下コマンド
        /// </summary>
        public ListenerCommand<object> JumpCommand
        {
            get
            {
                if (jumpCommand == null)
                {
                    // JumpCommand has no CanExecute check. JumpPage itself returns early when
                    // nothing valid is selected.
                    jumpCommand = new ListenerCommand<object>(JumpPage);
                }
                return jumpCommand;
            }
        }

        /// <summary>
        /// スタックファイルの表示／非表示データ一覧
        /// Unloaded時にShowingStackFilesをclearにする
        /// </summary>
        public ListenerCommand<object> UnloadedCommand
        {
            get
            {
                if (unloadedCommand == null)
                {
                    // UnLoaded clears ShowingStackFiles and drops the cached commands.
                    // LoadedCommand's Loaded reverses the first part.
                    unloadedCommand = new ListenerCommand<object>(UnLoaded);

                }
                return unloadedCommand;
            }
        }
        /// <summary>
        /// スタックファイルの表示／非表示データ一覧
        /// Loaded時にShowingStackFilesに反映する
        /// </summary>
        public ListenerCommand<object> LoadedCommand
        {
            get
            {
                if (loadedCommand == null)
                {
                    loadedCommand = new ListenerCommand<object>(Loaded);
                }
                return loadedCommand;
            }
        }

        /// <summary>
        /// Walks every entry, including the dummy, and sets StackfilePageActive to true only where
        /// the index equals PageIndex. Example: with PageIndex 1 and Count 3, the flags become
        /// false, true, false. The PageIndex getter clamps first, so at most one entry is active.
        /// </summary>
        public void PageActiveControl()
        {
            for (int i = 0; i < StackFiles.Count; i++)
            {
                if (this.PageIndex == i)
                {
                    this.StackFiles[i].StackfilePageActive = true;
                }
                else
                {
                    this.StackFiles[i].StackfilePageActive = false;
                }
            }
        }

        /// <summary>
        /// スタックファイル削除通知受信
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント引数</param>
        [CommunicationProxy(CommunicationKeyEnum.STACKFILE_DELETE_REQUEST)]
        public void MessageReceive_StackFileDeleteRequest(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：" +"CommunicationKeyEnum.STACKFILE_DELETE_REQUEST受信");

            // Matches on the message text compared with each entry's GUID. An unknown GUID finds
            // nothing, and the whole refresh below is skipped.
            WindowContainerViewModel delItem = StackFiles.Where(o => o.Entity.GUID == e.Message).FirstOrDefault();

            if (delItem != null)
            {
                // The GUID logged is the stack container's own, not the removed item's.
                logger.Info("スタックファイル内素材削除処理:[" + Entity.GUID + "]");

                // Removing from StackFiles also removes the item from ShowingStackFiles through
                // the collection changed handler. The count and command notifications below then
                // reflect the new StackFileCount.
                StackFiles.Remove(delItem);
                this.RaisePropertyChanged(() => this.StackFileCount);
                this.RaisePropertyChanged(() => this.HasStackFile);
                BinderSendCommand.RaiseCanExecuteChanged();

                // 編集日付を更新する
                ChangeEditDate();

                // ボタンの状態を更新
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_BUTTON_UPDATE_REQUEST);

                // ListViewの情報を作成
                CreateListViewData();
                BinderSendCommand.RaiseCanExecuteChanged();
                // 前ページへコマンド
                ForePageCommand.RaiseCanExecuteChanged();
                // 次ページへコマンド
                NextPageCommand.RaiseCanExecuteChanged();
                // PageIndex is clamped inside PageActiveControl. If the last file was on the
                // current page, the page moves back onto the remaining range.
                PageActiveControl();
                // 表示モード切替
                if (StackFileCount < 1)
                {
                    SetDefaultDisplayStyle();
                }
                DisplayStyleChangeCommand.RaiseCanExecuteChanged();

            }
        }

        /// <summary>
        /// スタックファイル更新通知受信
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント引数</param>
        [CommunicationProxy(CommunicationKeyEnum.STACKFILE_UPDATE_REQUEST)]
        public void StackFileUpdateRequest(object sender, MessageReceiveEventArgs e)
        {
            // Makes no change to the list itself. It only re-raises the counts and command states
            // and reapplies page activation, for changes made to the shared StackFiles from
            // elsewhere.
            logger.Info(this.ToString() + "：" + "CommunicationKeyEnum.STACKFILE_UPDATE_REQUEST受信");
            this.RaisePropertyChanged(() => this.StackFileCount);
            this.RaisePropertyChanged(() => this.HasStackFile);
            BinderSendCommand.RaiseCanExecuteChanged();

            // 前ページ
            ForePageCommand.RaiseCanExecuteChanged();
            // 次ページ
            NextPageCommand.RaiseCanExecuteChanged();
            // 表示モード切替
            DisplayStyleChangeCommand.RaiseCanExecuteChanged();

            // ページのアクティブ化
            PageActiveControl();
        }

        #region シリアライズ処理
        /// <summary>
        /// シリアライズ処理
        /// </summary>
        /// <param name="info">シリアライズ対象</param>
        /// <param name="context">コンテキスト情報</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only a small XML fragment holding this container's GUID is written, under the key
            // "item". The stacked children are not written into the SerializationInfo.
            string itemXml = "<item type=\"stackfile\">" + this.Entity.GUID + "</item>";
            info.AddValue("item", itemXml);
        }
        #endregion


        /// <summary>
        /// 前ページに戻る最終調整
        /// </summary>
        /// <returns></returns>
        public bool CanForePage()
        {
            // Page navigation is disabled while the list view is shown, whatever the page index
            // is.
            if (this.IsListViewStyleVisible == Visibility.Visible)
            {
                return false;
            }
            // PageIndex is clamped, so this is true from the second page onward. Example:
            // PageIndex 0 gives false, and PageIndex 1 gives true.
            return this.PageIndex > 0 ? true : false;
        }

        /// <summary>
        /// 前ページに戻る処理
        /// </summary>
        public void ForePage()
        {
            logger.Info("OP:前ページボタン押下");

            // The view is expected to react to the Left value. The immediate reset to None means
            // the next press notifies a change from None to Left again.
            PageScroll = PageScrollControl.Left;
            PageScroll = PageScrollControl.None;
        }

        /// <summary>
        /// キャビネットに送る処理
        /// </summary>
        /// <param name="parameter">コマンドパラメータ</param>
        public void BinderSend(string parameter)
        {
            logger.Info("OP:キャビネット送信ボタン押下");

            // 送信先フォルダ指定
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.TARGET_BINDER_SAVE, this.Entity.GUID);
        }

        /// <summary>
        /// 次ページに進む最終調整
        /// </summary>
        /// <returns></returns>
        public bool CanNextPage()
        {
            if (this.IsListViewStyleVisible == Visibility.Visible)
            {
                return false;
            }
            // CheckAddMaterial(false) reports whether another material would still fit, without
            // showing a dialog. If it fits, the dummy page at index StackFileCount is reachable,
            // apparently as the place to add more. If not, navigation stops at the last real file.
            // Example: 3 files with a maximum of 5 lets PageIndex go up to 3. With a maximum of 3,
            // it stops at 2.
            if (CheckAddMaterial(false))
            {
                if (this.StackFileCount > 0 && this.PageIndex < this.StackFileCount)
                {
                    return true;
                }
            }
            else
            {
                if (this.StackFileCount > 0 && this.PageIndex < this.StackFileCount - 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 次ページに進む処理
        /// </summary>
        public void NextPage()
        {
            logger.Info("OP:次ページボタン押下");
            PageScroll = PageScrollControl.Right;
            PageScroll = PageScrollControl.None;
        }
        /// <summary>
        /// 表示モード切替最終調整
        /// </summary>
        /// <returns></returns>
        public bool CanDisplayChange()
        {
            // Switching modes needs at least one real file. The dummy alone does not count.
            return this.StackFileCount > 0;
        }

        /// <summary>
        /// ページジャンプ処理
        /// </summary>
        /// <param name="parameter">コマンドパラメータ</param>
        public void JumpPage(object parameter)
        {
            logger.Info("OP:ジャンプページ");
            int indexRow = this.PageIndex;
            // Uses the raw stackFiles field and selectedItem. A null or foreign selection gives -1
            // and the jump is abandoned.
            var sindex = stackFiles.IndexOf(selectedItem);
            if (sindex < 0 || sindex > stackFiles.Count - 1) return;
            // Sets the page before toggling the mode, so returning from list view lands on the
            // chosen item.
            this.PageIndex = sindex;
            DisplayChange();
        }

        /// <summary>
        /// 表示モード切替処理
        /// </summary>
        public void DisplayChange()
        {
            logger.Info("OP:表示モード切替ボタン押下");
            // Toggles between the two modes. Any value other than OneView, including the initial
            // default, is switched to OneView.
            this.DisplayStyle = this.DisplayStyle == DisplayStyleControl.OneView ? DisplayStyleControl.ListView : DisplayStyleControl.OneView;
        }

        /// <summary>
        /// 表示モードを適用
        /// </summary>
        /// <param name="displayStyle">表示モード</param>
        public void SetDisplayStyle(DisplayStyleControl displayStyle)
        {
            logger.Info(this.ToString() + "：" + "SetDisplayStyle()");
            // OneView shows the paged view and hides the list. It also re-notifies PageIndex and
            // reapplies activation, so the visible page matches the index after returning from
            // list view.
            if (displayStyle == DisplayStyleControl.OneView)
            {
                this.IsOneViewStyleVisible = Visibility.Visible;
                this.IsListViewStyleVisible = Visibility.Hidden;

                // 表示中ページを再通知する
                this.RaisePropertyChanged(() => this.PageIndex);
                this.PageActiveControl();
            }
            else if (displayStyle == DisplayStyleControl.ListView)
            {
                this.IsOneViewStyleVisible = Visibility.Hidden;
                this.IsListViewStyleVisible = Visibility.Visible;
            }
            // 表示モード変更（子素材に渡す）
            ChangeStackfileParentDisplayStyle();
        }

        /// <summary>
        /// オブジェクトが生成された時に表示モードを設定
        /// </summary>
        public void SetDefaultDisplayStyle()
        {
            logger.Info(this.ToString() + "：" + "SetDefaultDisplayStyle()");
            // Goes through the property, so if the mode was ListView, the setter applies
            // visibility, refreshes commands and informs children.
            DisplayStyle = DisplayStyleControl.OneView;
        }

        /// <summary>
        /// 表示状態変更時処理（子素材に伝達する）
        /// </summary>
        public override void ChangeVisibility()
        {
            foreach (WindowContainerViewModel child in StackFiles)
            {
                // Every child, including the dummy, receives the container's desktop visibility
                // before the base visibility check runs.
                child.StackfileParentVisibility = DesktopContainerVisibility;
            }
            base.ChangeVisibilityCheck();
        }

        /// <summary>
        /// アクティブ状態変更時処理（スタックファイルでは何もしない）
        /// </summary>
        protected override void ChangeIsActivated()
        {
        }

        /// <summary>
        /// 子素材に表示モードを伝達する
        /// </summary>
        public override void ChangeStackfileParentDisplayStyle()
        {
            foreach (WindowContainerViewModel child in StackFiles)
            {
                // Assigns only on a difference, so children that already have the mode do not get
                // a redundant update.
                if (child.StackfileParentDisplayStyle != displayStyle)
                {
                    child.StackfileParentDisplayStyle = displayStyle;
                }
            }
        }

        /// <summary>
        /// ListView表示用データを破棄する
        /// </summary>
        protected override void DisposeListViewData()
        {
            // Closes the stream behind the previous thumbnail before dropping the reference. This
            // releases the stream before a new image replaces it.
            if (ListViewThumbnailImage != null && ListViewThumbnailImage.StreamSource != null)
            {
                ListViewThumbnailImage.StreamSource.Close();
            }
            ListViewThumbnailImage = null;
            ListViewThumbnailText = null;
        }

        /// <summary>
        /// ListView表示用データを設定する
        /// </summary>
        public void SetListViewData()
        {
            CreateListViewData();
        }

        /// <summary>
        /// ListView表示用データを作成する
        /// </summary>
        protected override void CreateListViewData()
        {
            DisposeListViewData();
            IsLoadingError = false;
            string thumbnailText = null;
            BitmapImage thumbnailImage = null;
            // Stops after disposing when there are no real files or the list container is
            // collapsed. The thumbnail then stays null and IsLoadingError stays false.
            if (StackFileCount == 0 || ListContainerVisibility == Visibility.Collapsed)
            {
                return;
            }
            foreach (WindowContainerViewModel child in StackFiles)
            {
                // Each child is asked for text and an image only until one of them produces a
                // value. The first non-null text and the first non-null image are kept, even when
                // they come from different children.
                if (thumbnailText == null)
                {
                    thumbnailText = child.CreateListViewThumbnailText();
                }
                if (thumbnailImage == null)
                {
                    thumbnailImage = child.CreateListViewThumbnailImage();
                }
                // A loading error in any child visited before both thumbnails are found discards
                // what was collected and marks the whole stack as failed.
                if (child.IsLoadingError)
                {
                    DisposeListViewData();
                    IsLoadingError = true;
                    return;
                }
                if (ListViewThumbnailText == null && thumbnailText != null)
                {
                    ListViewThumbnailText = thumbnailText;
                }
                if (ListViewThumbnailImage == null && thumbnailImage != null)
                {
                    ListViewThumbnailImage = thumbnailImage;
                }
                // Iteration ends as soon as both parts are set. Later children are never asked, so
                // their loading errors do not affect the result.
                if (ListViewThumbnailImage != null && ListViewThumbnailText != null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// 生成時の初期化処理
        /// </summary>
        public override void InitializeWhenCreating()
        {
            base.InitializeWhenCreating();
        }

        /// <summary>
        /// 素材削除を通知する
        /// </summary>
        /// <param name="id">素材ID</param>
        private void DeleteMaterial(string id)
        {
            // Wraps a single ID in a MaterialDeleteNotificationData list and posts it with
            // MATERIAL_DELETE_REQUEST and an empty string parameter.
            MaterialDeleteNotificationData data = new MaterialDeleteNotificationData()
            {
                MaterialIdList = new List<string>() { id }
            };
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MATERIAL_DELETE_REQUEST, string.Empty, data);
        }

        /// <summary>
        /// スタックファイルをキャビネットに送れるか判定
        /// </summary>
        /// <returns>true:送れる / false:送れない</returns>
        private bool CanBinderSend()
        {
            return HasStackFile;
        }

        /// <summary>
        /// キャビネット操作説明リンククリック
        /// </summary>
        public void CabinetLink()
        {
            try
            {
                logger.Info("製品URLをクリック");
                // Opens the URL from the Resource file with the shell. Any failure is caught
                // below, so a missing or unreachable handler only produces a log entry and the
                // E00028 dialog.
                Process.Start(Resource.UrlRk2SmartHP);
            }
            catch (Exception ex)
            {
                // エラーログを出力する
                LogUtility.OutputErrorVerboseLog(logger, ex);
                // 例外発生時はエラーメッセージを表示し、アプリケーションの続行を可能にする。
                MDCommonDialog.ShowDialog("E00028", MDCommonDialog.DialogButtonType.OK, result =>
                {
                    logger.Info("OP:OKボタン押下 [E00028]");
                });
            }
        }

        /// <summary>
        /// ListViewのスタックフォルダコンテンツ一覧のサイズ変更
        /// </summary>
        private void SetListContainerSize()
        {
            // Every child, including the dummy, gets the list part's viewport size and a title
            // width from GetListTitleWidth. Each child is then asked to resize itself.
            foreach (WindowContainerViewModel child in StackFiles)
            {
                child.ItemContainerWidth = this.scrollViewerInfo_ListViewPart.Width;
                child.ItemContainerHeight = this.ScrollViewerInfo_ListViewPart.Height;
                child.ListTitleWidth = this.GetListTitleWidth(child);
                child.ChangeStackfileListSize();
            }
        }
		
        /// <summary> 
        /// 一覧から開く画面可変時に画面サイズを設定する
        /// </summary>
        /// <param name="child">子素材</param>
        /// <returns>子素材サイズ</returns>
        private double GetListTitleWidth(WindowContainerViewModel child)
        {
            double returnWidth;
            int titleMarginWidth = 10;
            int visibleMarginWidth = 10;
            int visibleWidth = 80;

            // The title takes the full width minus 20 of margins when no thumbnail is shown. When
            // a thumbnail is shown, the 80-wide image area is also subtracted. Example: a list
            // width of 400 gives 380 without a thumbnail and 300 with one.
            if (child.IsLoadingError || child.ListViewThumbnailImage == null)
            {
                returnWidth = (this.scrollViewerInfo_ListViewPart.Width) - (titleMarginWidth + visibleMarginWidth);
            }
            else
            {
                returnWidth = (this.scrollViewerInfo_ListViewPart.Width) - (titleMarginWidth + visibleMarginWidth + visibleWidth);
            }

            return returnWidth;
        }
        /// <summary>
        /// スタックファイルをキャビネットから消す処理
        /// :UnLoadedメソッド
        /// </summary>
        public void UnLoaded(object parameter)
        {
            // Titles are disabled before the list is emptied, while the items can still be reached
            // through ShowingStackFiles.
            foreach (WindowContainerViewModel item in ShowingStackFiles)
            {
                item.IsEnabledDisplayContentTitle = false;
            }

            this.ShowingStackFiles.Clear();
            this.SelectedItem = null;
            // Saves the current scroll information into the Setter properties so the view can
            // restore it. Both setters ignore null, so a view that never reported sizes keeps the
            // older values.
            this.ScrollViewerInfoSetter = this.ScrollViewerInfo;
            this.ScrollViewerInfo_ListViewPartSetter = this.ScrollViewerInfo_ListViewPart;

            // Drops the cached commands. The lazy getters recreate them on the next access, bound
            // to the same methods.
            this.forePageCommand = null;
            this.nextPageCommand = null;
            this.displayStyleCangeCommand = null;
            this.binderSendCommand = null;
        }

        /// <summary>
        /// スタックファイルをキャビネットに表示する処理
        /// :Loadedメソッド
        /// </summary>
        public void Loaded(object parameter)
        {
            // Rebuilds the mirror in StackFiles order. This restores the order that the collection
            // changed handler's index-based inserts depend on.
            ShowingStackFiles.Clear();
            foreach (WindowContainerViewModel item in StackFiles)
            {
                ShowingStackFiles.Add(item);
            }

            // Calls SetDisplayStyle directly instead of the property, because the setter would do
            // nothing for an unchanged mode. Visibility and the children's mode are reapplied on
            // every load.
            this.SetDisplayStyle(this.displayStyle);
            
        }

        /// <summary>
        /// ViewModel終了処理
        /// </summary>
        protected override void OnUninitialize()
        {
            // ViewModel終了処理
            base.OnUninitialize();
            // Clearing StackFiles raises a Reset, which the handler ignores. The event listeners
            // registered through esweep are only released afterwards.
            this.IsPageTransition = false;
            this.StackFiles.Clear();
            esweep.LeaveEventListener();
        }

        /// <summary>
        /// XMLから読み込みを行う
        /// </summary>
        public override void EntityImport()
        {
            // XMLから読み込みを行う
            base.EntityImport();
        }

        /// <summary>
        /// XML出力を行う
        /// </summary>
        protected override void EntityExport()
        {
            // XML出力を行う
            base.EntityExport();

            // The material ID list is rebuilt from scratch in StackFiles order. Only GUIDs of
            // non-dummy entries are saved, so the saved order is the page order.
            Entity.MaterialList.MaterialID.Clear();
            foreach (WindowContainerViewModel stackFile in this.StackFiles)
            {
                // ダミー以外処理
                if (stackFile.Entity.MaterialType != MaterialTypes.STACKDUMMY)
                {
                    Entity.MaterialList.MaterialID.Add(stackFile.Entity.GUID);
                }
            }
        }

        /// <summary>
        /// ドロップされたファイルの情報を取得する
        /// </summary>
        /// <param name="droppedList">ドロップされたデータ一覧</param>
        /// <param name="sender"></param>
        /// <param name="e">ドロップイベント引数</param>
        public void RecieveDroppedList(List<DataObject> droppedList, object sender, DragEventArgs e)
        {
            // The mode is captured once at the start. Every item in this drop is inserted and told
            // about the mode that was active when the drop began.
            var displayStyle = this.DisplayStyle;
            int count = 0;
            foreach (DataObject data in droppedList)
            {
                string[] formats = data.GetFormats();
                // Only the data for the last format reported by each DataObject is used.
                object dropData = data.GetData(formats[formats.Length - 1]);
                // ドロップデータあった場合
                if (dropData != null && dropData is WindowContainerViewModel && !(dropData is StackfileContainerViewModel))
                {
                    // ドロップデータがスタックファイルの場合は何もしない
                    // 通常ファイルの場合はPDFは格納しない
                    if (dropData is FileContainerViewModel && ((FileContainerViewModel)dropData).Entity.IsSupportPDF)
                    {
                        // ドロップデータがpdfのFilecontainer
                        continue;
                    }

                    var vm = dropData as WindowContainerViewModel;

                    // Index値リセット
                    if (this.IsListViewStyleVisible == Visibility.Visible)
                    {
                        // In list view, each entry, including the dummy, is renumbered to its
                        // current position. The Index comparison below can then detect whether a
                        // moved item sat before the drop row.
                        int toSortIndex = 0;
                        foreach (WindowContainerViewModel item in this.StackFiles)
                        {
                            item.Index = toSortIndex;
                            toSortIndex++;
                        }
                    }


                    //ドロップデータにGUIDがない場合、処理実行しない
                    if (vm.Entity != null)
                    {
                        // The dropped item is already in this stack, so this is a reorder. In
                        // single-page mode a reorder is not supported, and the break also stops
                        // processing of any remaining dropped items.
                        if (this.StackFiles.Where(o => o.Entity.GUID == vm.Entity.GUID).Count() > 0)
                        {
                            if (this.IsListViewStyleVisible != Visibility.Visible)
                            {
                                break;
                            }
                            // Removing the item shifts every later row up by one, so a drop row
                            // after the item's old position is reduced by one. Example: an item at
                            // 1 dropped at row 3 is reinserted at 2. Dropped at row 0, it stays at
                            // 0.
                            DroppedIndex = (vm.Index < droppedIndex) ? droppedIndex - 1 : droppedIndex;
                        }
                        else
                        {
                            // New materials are refused once the maximum is reached, and a warning
                            // dialog is shown. The break also skips the rest of the dropped items.
                            if (!CheckAddMaterial(true))
                            {
                                break;
                            }
                        }
                        // Posts the delete request for the item's GUID.
                        // MessageReceive_StackFileDeleteRequest in this class handles that key by
                        // removing a matching entry from StackFiles.
                        CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_DELETE_REQUEST, vm.Entity.GUID);

                        if (vm != null)
                        {
                            ((IDropStackFileWindow)vm).IsDrop = true;
                        }

                        // Only these four container types are actually stacked. Other window
                        // containers get the messages and flags above but are not inserted or
                        // counted.
                        if (vm is ImageviewerContainerViewModel
                            || vm is MemopadContainerViewModel
                            || vm is FileContainerViewModel
                            || vm is PDFViewerViewModel
                            )
                        {
                            // Prepares the item to live inside the stack. It is flagged as
                            // stacked, removed from its groups, made draggable, and given the
                            // stack's visibility and display mode.
                            vm.Entity.Stackin = true;
                            vm.GroupListViewModelList.Clear();
                            vm.ForceCanDrag = true;
                            vm.StackfileParentVisibility = this.DesktopContainerVisibility;
                            // コンテナに表示スタイルを伝達
                            vm.StackfileParentDisplayStyle = displayStyle;
                            logger.Info("StackfileInsert Start");

                            if (displayStyle == DisplayStyleControl.ListView)
                            {
                                // DroppedIndex comes from the drag position and is clamped to
                                // StackFileCount. PageIndex is clamped the same way. Either way
                                // the new item goes in front of the dummy.
                                this.StackFiles.Insert(DroppedIndex, vm);
                            }
                            else
                            {
                                this.StackFiles.Insert(this.PageIndex, vm);
                            }

                            // The mode is the one captured at the start of the drop, so this
                            // assignment normally changes nothing, because the setter ignores an
                            // equal value.
                            this.DisplayStyle = displayStyle;

                            PageActiveControl();

                            // 編集日付を更新する
                            ChangeEditDate();
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SCROLL_TOP_CABINET);
                            count++;
                        }
                    }
                }
            }
            // The container is activated even when nothing was inserted. Only the refresh below
            // depends on at least one successful insert.
            IsActivated = true;
            if (count == 0)
            {
                return;
            }
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ADD_MATERIAL_REQUEST);
            // After one or more inserts, the thumbnail, counts and command states are refreshed
            // once for the whole drop, not once per item.
            this.CreateListViewData();
            this.RaisePropertyChanged(() => this.StackFileCount);
            this.RaisePropertyChanged(() => this.HasStackFile);
            BinderSendCommand.RaiseCanExecuteChanged();
            // 前ページへコマンド
            ForePageCommand.RaiseCanExecuteChanged();
            // 次ページへコマンド
            NextPageCommand.RaiseCanExecuteChanged();
            DisplayStyleChangeCommand.RaiseCanExecuteChanged();
            // 回転ボタン判定
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.HAS_STACKIN_REQUEST);

        }

        /// <summary>
        /// スタックファイルへ追加ができるかチェック
        /// </summary>
        /// <param name="IsShowDialog">ダイアログ表示有無</param>
        /// <returns>true:スタックできる / false:スタックできない</returns>
        private bool CheckAddMaterial(bool IsShowDialog)
        {
            bool result = true;
            // Reads the stack limit from the shared configuration.
            EntityConfig Config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;
            // 最大値+ダミーの数を比較
            if (this.StackFileCount + 0 + 1 > Config.StackMaterialMax)
            {
                // Callers that only query the state, such as CanNextPage, pass false so no dialog
                // appears while the command state is evaluated.
                if (IsShowDialog)
                {
                    string messageId = "W00005";
                    string traceMessage = string.Format(Resource.W00005, Config.StackMaterialMax.ToString());
                    // スタックできる最大数を超えています
                    MDCommonDialog.ShowDialog(messageId, MDCommonDialog.DialogButtonType.OK, result1 =>
                    {
                        return;
                    }, Config.StackMaterialMax.ToString());
                    logger.WarnFormat("{0}({1})", traceMessage, messageId);
                }

                result = false;
            }
            return result;
        }

        /// <summary>
        /// ドロップ位置の取得をするために追加データをシリアライズして配置を行う
        /// </summary>
        /// <param name="serializableList">配置リスト</param>
        public void InsertData(SerializableList<DataObject> serializableList)
        {
            if (this.StackFileCount > 0)
            {
                // A temporary XML folder is prepared only when there are files to carry along. An
                // empty stack leaves Filepath unset.
                serializableList.Filepath = this.stackfilesContainerModel.PrepareXmlFolder();
            }       
        }

        /// <summary>
        /// ドロップスタックファイル処理実行
        /// </summary>
        /// <param name="obj">引数</param>
        public void ExecuteDropping(object obj)
        {
            logger.Info("ドロップ処理開始---- StackFileContainerViewModel");
            // Any parameter that is not a DragDropEffects value is treated as None.
            DragDropEffects effects = obj is DragDropEffects ? (DragDropEffects)obj : DragDropEffects.None;
            if (effects == DragDropEffects.Copy)
            {
                // 非同期でスタックファイルをドラッグ＆ドロップでコピーした場合のみ処理実行
                if (!string.IsNullOrEmpty(this.stackfilesContainerModel.GetXmlPath())
                         && !File.Exists(this.stackfilesContainerModel.GetXmlPath())
                         && StackFileCount != 0)
                {
                    // Carries this container's GUID and the prepared XML path with
                    // DRAG_TO_CABINET, which is posted below.
                    DraggingStackfileInfo draggingData = new DraggingStackfileInfo()
                    {
                        Guid = this.Entity.GUID,
                        XmlPath = this.stackfilesContainerModel.GetXmlPath()
                    };
                    logger.Debug("CALL　CommunicationProxyDRAG_TO_CABINET Start");
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.DRAG_TO_CABINET, draggingData);
                    logger.Debug("CALL　CommunicationProxyDRAG_TO_CABINET END");
                }
            }

            base.ExecuteDropping(obj);
        }

        /// <summary>
        /// ドロップスタックファイル終了処理を実行する
        /// </summary>
        public void ExecuteDoDragDropped()
        {
            // テンポラリファイルを物理削除する
            this.stackfilesContainerModel.DeleteGarbage();
        }

        /// <summary>
        ///  ドラッグ中インジケータ
        /// </summary>
        public bool IsDragEnter
        {
            get { return isDragEnter; }
            set
            {
                // Unchanged values do not notify. DragItemPoint computes a drop row only while
                // this flag is true.
                if (isDragEnter == value)
                {
                    return;
                }
                isDragEnter = value;
                this.RaisePropertyChanged(() => this.IsDragEnter);
            }
        }

        /// <summary>
        /// スタックファイルの高さ取得・設定を行う
        /// </summary>
        public double StackfileItemHeight
        {
            get { return stackfileitemHeight; }
            set
            {
                // Changing the item height also changes the row pitch used by DragItemPoint for
                // future drop positions.
                if (stackfileitemHeight == value)
                {
                    return;
                }
                stackfileitemHeight = value;
                this.RaisePropertyChanged(() => this.StackfileItemHeight);
            }
        }

        /// <summary>
        /// ドラッグ時表示位置座標押下コマンド
        /// </summary>
        public Point DragItemPoint
        {
            get { return dragItemPoint; }
            set
            {
                if (dragItemPoint == value)
                {
                    return;
                }
                dragItemPoint = value;
                this.RaisePropertyChanged(() => this.DragItemPoint);

                #region ドロップ表示位置リスト
                // The drop row is computed only while a drag is over the container.
                if (IsDragEnter)
                {
                    // ツールバー60 bottom2　listviwe項目 top2
                    int ToolHeaderHeight = 62;
                    int ItemMargin_top = 2;
                    ToolHeaderHeight += ItemMargin_top;

                    // 追加候補index演算 : 間隔はitemとitemが挟まる場所を考慮して算出
                    int Index = (int)Math.Round((value.Y - this.Y - ToolHeaderHeight + (ScrollViewerInfo_ListViewPart.VerticalOffset))
                                                       / (StackfileItemHeight + this.stackfileitemMargin));
                    // Written straight to the field, with no clamp or notification. The
                    // DroppedIndex getter clamps the value when RecieveDroppedList reads it.
                    droppedIndex = Index;
                }
                #endregion
            }
        }

        /// <summary>
        /// Receives drag positions from DragPositionReceiver. Only image viewer, memo pad and file
        /// container drags update DragItemPoint, and only cursorPosition is used. Other drag items
        /// and non-IMDDragItem objects are ignored.
        /// </summary>
        public void UpdatePosition(Point cursorPosition, Point dragItemPosition, object dragItem)
        {
            if (! (dragItem is IMDDragItem)) { return; }
            if ((dragItem as IMDDragItem).ItemType == MDDragItemType.IMAGE_VIEWER_CONTAINER
                || (dragItem as IMDDragItem).ItemType == MDDragItemType.MEMO_PAD_CONTAINER 
                || (dragItem as IMDDragItem).ItemType == MDDragItemType.FILE_CONTAINER
                )
            {
                this.DragItemPoint = cursorPosition;
            }
        }

        /// <summary>
        /// ページスクロール操作の種類
        /// </summary>
        public enum PageScrollControl
        {
            /// <summary>
            /// The lowercase members are aliases with the same numeric values, so they compare
            /// equal to None, Left and Right.
            /// </summary>
            None = 0,
            Left = 1,
            Right = 2,
            First = 3,
            Last = 4,
            none = None,
            prev = Left,
            next = Right,
        }
    }
}
