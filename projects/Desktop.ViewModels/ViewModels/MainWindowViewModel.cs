/*
 * View model behind the main desktop window. The constructor wires event listeners through one
 * EventSweep and builds the observable window-container lists with a sorted view over them. It
 * also publishes startup values into the shared GlobalVariableManager store: the minimum window
 * size, an idle countdown indicator, the mobile link flag, an empty user-manager target list and
 * the system font list. Closing goes through CloseCancel, which checks the global store in a fixed
 * order, asks for material data to be saved and then shuts down. If saving is in progress, it
 * first polls until saving finishes. ForceShutdownHandler ends the app when the ForceShutdown
 * message arrives, which the fatal-save dialogs post.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Desktop.Models;
using _selmeTro.Common.Wpf.Manager;
using Common.Library;
using Common.Library.AutoResort;
using Common.Library.Entity;
using Desktop.ViewModels.Windows;
using log4net;
using Livet.Commands;
using System.IO;
using System.Windows;
using TELDANEX.Raku2.Core.WaitDataFileEdit;
using selmeTro.Common.Wpf.Extension;
using System.Windows.Media;
using System.Windows.Data;
using _selmeTro.Common.Wpf.Utility;
using System.Windows.Media.Animation;
using Point = System.Windows.Point;
using Desktop.ViewModels.WindowsListSort;
using System.Windows.Controls;
using TELDANEX.Raku2.CloudMobileLib;
using _selmeTro.Common.Wpf.DragAndDrop;
using Desktop.ViewModels.StackFile;

namespace Desktop.ViewModels
{
	public partial class MainWindowViewModel :
        Common.Library.Mvvm.ViewModelBase,
        _selmeTro.Common.Wpf.DragAndDrop.IDropDataReceivable,
        _selmeTro.Common.Wpf.DragAndDrop.IDropListReceivable,
        IDropStackFileDataReceivable,
        _selmeTro.Common.Wpf.DragAndDrop.IDragPositionChangedReceivable
    {
        DesktopModel model = new DesktopModel();
        // EventSweepインスタンス
        private EventSweep esweep;

        /// <summary>
        /// Backing field for IsShowDisplayLockLayer. The close path sets it to true while polling
        /// for saving to finish, and clears it when a fatal save error or a No answer ends that
        /// wait.
        /// </summary>
        private bool isShowDisplayLockLayer;
        /// <summary>
        /// Backing state for the busy countdown indicator. Separately, the constructor publishes an
        /// indicator entity with these same four values zeroed to the global store.
        /// </summary>
        private bool isBusyCountdownIndicator;
        private double countdownIndicatorMaximum;
        private double countdownIndicatorValue;
        private string countdownIndicatorMessage = string.Empty;

        /// <summary>
        /// The loaded and close-cancel commands are created lazily by their property getters. The
        /// dialog close command is built eagerly in the constructor instead.
        /// </summary>
        private ListenerCommand<string> loadedCommand;
        private ViewModelCommand dialogCloseCommand;
        private ViewModelCommand closeCancelCommand;

        private MaterialWindowFactory materialWindowfactory;
        private string messageString;
        private string scannerMessageString;
        private string memoFilepathString;
        private string messageID;
        private object layoutRoot;
        private bool isWindowActive;
        private WindowsListEditSortMiniDialogViewModel windowsListEditSortMiniDialogViewModel;
        private Common.Library.Ios.IosReceiver iosReceiver;

        private ViewModelCommand selectAllCommand;
        private ViewModelCommand unselectAllCommand;
        private ViewModelCommand minimizeAllCommand;
        private bool isAllMinimized;

        private ScrollViewerInfo windowsListPanelScrollViewerInfo;

        /// <summary>
        /// デスクトップに表示しているウインドウの数が最大値を超えているかを保持
        /// </summary>
        private bool isDisplayedContainerExceedMaximum = false;
        private int coordCount = 0;

        /// <summary>
        /// W00037 トーストメッセージ表示済みフラグ
        /// </summary>
        private bool isDisplayW00037Toast = false;

        private IDashboardSNSPlugin dashboard;

        private ListenerCommand<bool> openGroupLayerCommand;
        private ListenerCommand<bool> openWindowsListLayerCommand;
        private ListenerCommand<bool> closeWindowsListLayerCommand;
        private ListenerCommand<bool> openMenuLayerCommand;
        private ListenerCommand<string> dashboardTestCommand;

        private bool IsOpenApplicationDialog;

        /// <summary>
        /// default(Point) is (0,0) until a drag position is received.
        /// </summary>
        private Point dragItemPosition = default(Point);

        /// <summary>
        /// Dashboard情報取得
        /// </summary>
        private DashboardSNSPluginFactory addinFactory = new DashboardSNSPluginFactory();

        /// <summary>
        /// Construction order matters: esweep must exist before anything that is handed it, and the
        /// material list must exist before the view source and the event listener refer to it.
        /// </summary>
        public MainWindowViewModel()
        {
            // Created first because both attribute constructions, CleanupConstruction and the
            // CollectionChanged registration receive this instance.
            this.esweep = new EventSweep();

            //↓いままでMainWindowViewModelに記述してあったコンストラクタの処理↓
            CommunicationProxyAttribute.Construction(this, this.esweep);
            // Passes this view model and the shared esweep to the attribute-driven setup for the
            // communication proxy and the global variable manager.
            GlobalVariableManagerAttribute.Construction(this, this.esweep);

            // Runs before addinFactory.Addins is read in the next block.
            InitSNSPlugin();

            try
            {
                // FirstOrDefault yields null when there are no add-ins. Any exception raised while
                // reading them is swallowed so that construction continues.
                Dashboard = addinFactory.Addins.FirstOrDefault();
            }
            catch
            {
            }

            this.WindowsListPanelScrollViewerInfo = new ScrollViewerInfo();

            //素材Window一覧
            this.MaterialWindowViewModelList = new ObservableCollection<WindowContainerViewModel>();
            //素材Window表示中一覧
            this.MaterialWindowShowingViewModelList = new ObservableCollection<WindowContainerViewModel>();

            //素材Window一覧 CollectionViewSource
            this.MaterialCollectionViewSource = new AutoResortCollectionViewSource();
            // The view source wraps this exact list instance, so Add and Remove on
            // MaterialWindowViewModelList show through the view. Source is assigned only here, so
            // replacing the list later would leave the view on the old list.
            this.MaterialCollectionViewSource.Source = this.MaterialWindowViewModelList;

            this.materialWindowfactory = new MaterialWindowFactory();
            // Called only after the list has been created, since it receives that list together
            // with esweep.
            this.CleanupConstruction(this.MaterialWindowViewModelList, this.esweep);


            // コレクション変更確認のためのイベントを登録
            this.esweep.EntryEventListener(this.MaterialWindowViewModelList, "CollectionChanged", new NotifyCollectionChangedEventHandler(MaterialWindowCollectionChangedHandler));

            // Executing this command stores a new dialog with the CloseCancel action under the
            // CommonDialog global key.
            this.dialogCloseCommand = new ViewModelCommand(() => GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CommonDialog, new Common.Library.MDDialog.MDCommonDialog(Common.Library.MDDialog.DialogAction.CloseCancel)));

            //ドラッグアンドドロップ仕様変更のための追加
            _selmeTro.Common.Wpf.DragAndDrop.DragPositionReceiver.AddReceivable(this);

            // 設定ファイルの最小ウィンドウサイズを設定
            EntityConfig entityConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.EntityConfig) as EntityConfig;
            // Requires the EntityConfig global to be set before construction: the as-cast gives
            // null otherwise, and reading MinWindowSize would throw. The size is square, so a
            // MinWindowSize of 200 becomes Size(200, 200).
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MinimumWindowSize, new Size(entityConfig.MinWindowSize, entityConfig.MinWindowSize));

            // Publishes the countdown indicator in its idle state (hidden, empty message, zero
            // maximum and value) so readers of this key find an entity from startup on.
            BusyCountdownIndicatorEntity busyCountdownIndicator = new BusyCountdownIndicatorEntity();
            busyCountdownIndicator.IsBusyCountdownIndicator = false;
            busyCountdownIndicator.CountdownIndicatorMessage = string.Empty;
            busyCountdownIndicator.CountdownIndicatorMaximum = 0.0;
            busyCountdownIndicator.CountdownIndicatorValue = 0.0;
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.BusyCountdownIndicator, busyCountdownIndicator);

            //モバイル連携機能を常時有効のため初期化
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsEnableLinkToMobile, 0);

            //アプリケーション内の全てのユーザーマネージャが使用するグローバルウィンドウ構成の作成よう、リストを作る
            List<string> targetList = new List<string>();
            // The list is stored empty; anyone who later reads this key gets this same List
            // instance.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.GlobalWindowUserManagerInitTarget, targetList);

            // フォント取得処理
            GetFontList();
        }

        /// <summary>
        /// フォント一覧を取得
        /// </summary>
        private void GetFontList()
        {
            // 現在のUIカルチャの言語名を取得する
            var currentLang = System.Globalization.CultureInfo.CurrentUICulture.Name;

            // 言語名から、言語情報を取得する
            var xmlLanguaue = System.Windows.Markup.XmlLanguage.GetLanguage(currentLang);
            // The en-us name is the fallback when a family has no name in the current UI language.
            var xmlLanguaueEnUs = System.Windows.Markup.XmlLanguage.GetLanguage("en-us");

            // システムフォント一覧よりフォント情報を作成
            var fontLst = new List<FontEntity>();
            // Each system family adds at most one entry. Under a ja-JP UI culture, a family with
            // both ja-jp and en-us names adds its Japanese name. A family with only an en-us name
            // adds that name. A family with neither is skipped.
            foreach (var ff in Fonts.SystemFontFamilies)
            {
                var dict = ff.FamilyNames;
                // FamilyNames is keyed by XmlLanguage, which is why the culture name is converted
                // before the lookup.
                if (dict.ContainsKey(xmlLanguaue))
                {
                    // カレント言語のフォント名を追加する
                    AddFont(ref fontLst, dict[xmlLanguaue], ff);
                }
                else if (dict.ContainsKey(xmlLanguaueEnUs))
                {
                    // 英語のフォント名を追加する
                    AddFont(ref fontLst, dict[xmlLanguaueEnUs], ff);
                }
            }

            // フォント名ソート(昇順)
            fontLst.Sort((fe1, fe2) =>
            {
                // AddFont rejects null and empty names, so Name is never null here.
                // string.CompareTo orders by the current culture. List.Sort is not stable, so
                // fonts with equal names may end up in either order.
                return fe1.Name.CompareTo(fe2.Name);
            });

            // Stores the sorted list under FontList, replacing any earlier value.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.FontList, fontLst);
        }

        /// <summary>
        /// フォント情報を追加する
        /// </summary>
        /// <param name="fontList">追加先</param>
        /// <param name="fontName">フォント名</param>
        /// <param name="family">フォントファミリー</param>
        private void AddFont(ref List<FontEntity> fontList, string fontName, FontFamily family)
        {
            // Null and empty names are dropped, but a name made only of spaces is still added.
            if (fontName != null && fontName.Length > 0)
            {
                var fontItem = new FontEntity()
                {
                    Name = fontName,
                    Family = family,
                };
                fontList.Add(fontItem);
            }
        }

        /// <summary>
        /// ソートプロパティ名（アイコン）
        /// </summary>
        public String SortPropertyNameForIcon
        {
            get { return this.sortPropertyNameForIcon; }
            private set
            {
                // Same pattern as the other properties here: an assignment that leaves the value
                // unchanged raises no PropertyChanged. The private setter means only this class
                // can change it.
                if (this.sortPropertyNameForIcon != value)
                {
                    this.sortPropertyNameForIcon = value;
                    RaisePropertyChanged(() => SortPropertyNameForIcon);
                }
            }
        }

        private string sortPropertyNameForIcon;

        /// <summary>
        /// MaterialWindowViewModelListのCallectionViewSource
        /// </summary>
        public System.Windows.Data.CollectionViewSource MaterialCollectionViewSource
        {
            get { return this.materialCollectionViewSource; }
            private set
            {
                if (this.materialCollectionViewSource != value)
                {
                    this.materialCollectionViewSource = value;
                    RaisePropertyChanged(() => MaterialCollectionViewSource);
                }
            }
        }
        private System.Windows.Data.CollectionViewSource materialCollectionViewSource;

        /// <summary>
        /// 全ての素材Windowコンテナ民リスト
        /// </summary>
        public ObservableCollection<WindowContainerViewModel> MaterialWindowViewModelList
        {
            get { return this.materialWindowViewModelList; }
            private set
            {
                if (this.materialWindowViewModelList != value)
                {
                    this.materialWindowViewModelList = value;
                    RaisePropertyChanged(() => MaterialWindowViewModelList);
                }
            }
        }
        private ObservableCollection<WindowContainerViewModel> materialWindowViewModelList;

        /// <summary>
        /// 表示中の素材Windowコンテナ民リスト
        /// </summary>
        public ObservableCollection<WindowContainerViewModel> MaterialWindowShowingViewModelList
        {
            get { return this.materialWindowShowingViewModelList; }
            private set
            {
                if (this.materialWindowShowingViewModelList != value)
                {
                    this.materialWindowShowingViewModelList = value;
                    RaisePropertyChanged(() => MaterialWindowShowingViewModelList);
                }
            }
        }
        private ObservableCollection<WindowContainerViewModel> materialWindowShowingViewModelList;

        public bool IsContainerExist
        {
            get { return this.isContainerExist; }
            private set
            {
                // Setting the same value again raises no notification, so bindings see a change
                // only on a real transition between false and true.
                if (value != this.isContainerExist)
                {
                    this.isContainerExist = value;

                    RaisePropertyChanged(() => IsContainerExist);
                }
            }
        }
        private bool isContainerExist = false;

        /// <summary>
        /// パネルにあるWindowのポジションをもったコンテナの数
        /// </summary>
        public int ContainerCount
        {
            get { return this.containerCount; }
            private set
            {
                if (this.containerCount != value)
                {
                    this.containerCount = value;
                    RaisePropertyChanged(() => ContainerCount);
                }
            }
        }
        private int containerCount = 0;

        /// <summary>
        /// パネルにあるWindowのポジションをもったコンテナの中で、ShowFlag.TrueのWindowの数
        /// </summary>
        #region VisibleContainerCount
        public int VisibleContainerCount
        {
            get { return visibleContainerCount; }
            set
            {
                // Unlike the neighboring counts, this setter is public, so code outside the class
                // can change the visible count.
                if (visibleContainerCount != value)
                {
                    visibleContainerCount = value;
                    RaisePropertyChanged(() => VisibleContainerCount);
                }
            }
        }
        private int visibleContainerCount = 0;
        #endregion

        /// <summary>
        /// 背景色
        /// </summary>
        public SolidColorBrush BackgroundColor
        {
            get { return this.backgroundColor; }
            private set
            {
                if (this.backgroundColor != value)
                {
                    this.backgroundColor = value;
                    RaisePropertyChanged(() => BackgroundColor);
                }
            }
        }
        private SolidColorBrush backgroundColor;

        /// <summary>
        /// Loadedコマンド
        /// </summary>
        public ListenerCommand<string> LoadedCommand
        {
            get
            {
                // Built on the first get and cached. Every later read returns the same command,
                // bound to Loaded.
                if (this.loadedCommand == null)
                {
                    this.loadedCommand = new ListenerCommand<string>(Loaded);
                }
                return this.loadedCommand;
            }
        }

        /// <summary>
        /// 終了コマンド
        /// </summary>
        public ViewModelCommand CloseCancelCommand
        {
            get
            {
                if (this.closeCancelCommand == null)
                {
                    this.closeCancelCommand = new ViewModelCommand(CloseCancel);
                }
                return this.closeCancelCommand;
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public void CloseCancel()
        {
            // Once the IsCloseCancelEnd flag is true, further close requests return immediately
            // and cannot start a second shutdown.
            if (GetIsCloseCancelEnd())
            {
                return;
            }

            // ファイル操作中の場合は操作中のファイルを通知して終了しない
            if (ExistsFileOperating() && GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.OperatingFileList))
            {
                // Each dictionary value is a file name, added one per line. For example, values
                // a.txt and b.txt become "a.txt\r\nb.txt\r\n", passed as the single dialog
                // argument. If the dictionary is empty or null, the method moves on to the next
                // check.
                var operatingFiles = (Dictionary<string, string>)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.OperatingFileList);
                if (operatingFiles != null && operatingFiles.Count > 0)
                {
                    var fileNames = new StringBuilder();
                    foreach (var fileName in operatingFiles.Values.ToList())
                    {
                        fileNames.AppendLine(fileName);
                    }

                    Common.Library.MDCommonDialog.ShowDialog("W00024", Common.Library.MDCommonDialog.DialogButtonType.OK,
                        (result) =>
                        {
                            logger.Info("OP:OKボタン押下 [W00024]");
                        }, new string[] { fileNames.ToString() });
                    return;
                }
            }

            // 終了禁止処理が実行中の場合は終了しない
            var prohibitProcessList = (List<string>)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.ProhibitCloseProcessList);
            // Assumes this key always holds a List<string>. When any entry exists, the method only
            // logs each one and returns without showing a dialog.
            if (prohibitProcessList.Count > 0)
            {
                logger.InfoFormat("終了禁止処理実行中");
                foreach (var process in prohibitProcessList)
                {
                    logger.InfoFormat("禁止処理:{0}", process);
                }
                return;
            }

            // 保存に致命的な失敗がある場合は通知する
            if (GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.SerializeError))
            {
                var serializeError = (SerializeErrorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SerializeError);
                // A fatal save error stops the close and shows the W00020 dialog. Pressing OK
                // posts ForceShutdown, which ForceShutdownHandler in this class receives. A
                // non-fatal error falls through to the normal save path.
                if (serializeError.IsFatalSerialize())
                {
                    Common.Library.MDCommonDialog.ShowDialog("W00020", Common.Library.MDCommonDialog.DialogButtonType.OK,
                        (result) =>
                        {
                            logger.Info("OP:OKボタン押下 [W00020]");
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ForceShutdown);
                        }, serializeError.errorPath);
                    return;
                }
            }

            // 素材情報を保存し、保存の終了を待ってから終了する
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);

            // The count stays 0 when the SerializingCount key is missing, which leads into the
            // immediate branch below.
            int count = 0;
            if (GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.SerializingCount))
            {
                count = (int)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SerializingCount);
            }

            // Zero means no serialization is counted when this line runs, so the end-of-app check
            // happens at once. Otherwise the else branch waits for the count to drop.
            if (count == 0)
            {
                try
                {
                    logger.Info("アプリ終了時チェック開始");
                    // The image, memo and files folders all sit under the roaming ApplicationData
                    // folder.
                    var imageFolder = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELDANEX",
                        "MagicDesktop", "image");
                    var memoFolder = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELDANEX",
                        "MagicDesktop", "memo");
                    var filesFolder = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELDANEX",
                        "MagicDesktop", "files");

                    // Each folder's file list goes to its own check. The three results are only
                    // tested for Count and then handed to CheckLostFiles.
                    var lostImages = CheckMaterialImagePath(Common.Library.IOHelper.GetFilePathList(imageFolder));
                    var lostMemos = CheckMaterialMemoImagePath(Common.Library.IOHelper.GetFilePathList(memoFolder));
                    var lostFiles = CheckMaterialFilePath(Common.Library.IOHelper.GetFilePathList(filesFolder));

                    // If any of the three results is non-empty, the user must confirm before
                    // closing. If all are empty, the app shuts down right away.
                    if (lostImages.Count != 0 || lostMemos.Count != 0 || lostFiles.Count != 0)
                    {
                        var lostContents = CheckLostFiles(lostImages, lostMemos, lostFiles);
                        logger.Info("アプリ終了時チェック完了");
                        // Only the first element is logged, but the whole array is passed as the
                        // dialog's arguments.
                        logger.Info("画像ロストしているコンテンツ：" + lostContents[0]);

                        Common.Library.MDCommonDialog.ShowDialog("E00035", Common.Library.MDCommonDialog.DialogButtonType.YesNo,
                            (result) =>
                            {
                                if (result == DialogButtonEnum.Yes)
                                {
                                    // Setting IsCloseCancelEnd after Shutdown makes later
                                    // CloseCancel calls return at the first guard.
                                    Application.Current.Shutdown();
                                    GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsCloseCancelEnd, true);
                                }
                                else if (result == DialogButtonEnum.No)
                                {
                                    // No keeps the app running and leaves IsCloseCancelEnd unset,
                                    // so closing can be tried again. In this branch the lock layer
                                    // was never shown, so there is nothing to clear.
                                    logger.Info("OP:いいえボタン押下");
                                }
                            }, lostContents);
                    }
                    else
                    {
                        logger.Info("アプリ終了時チェック完了");
                        Application.Current.Shutdown();
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsCloseCancelEnd, true);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during the lost-file check is only logged, and the app still
                    // shuts down and marks the close as ended.
                    logger.Error("アプリ終了時チェックに失敗しました。チェックを中止しアプリを終了します。" + ex.Message);
                    Application.Current.Shutdown();
                    GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsCloseCancelEnd, true);
                }
            }
            else
            {
                // Shows the lock layer for the whole wait so the user cannot change anything while
                // saving finishes.
                IsShowDisplayLockLayer = true;

                // 保存処理が終わるまで待機してから終了時チェックを行う
                TimerUtility.IntervalAction(100d, () =>
                {
                    // Read here without ContainsKey, since this branch is reached only when the
                    // key held a nonzero count.
                    count = (int)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SerializingCount);
                    if (count != 0)
                    {
                        return true;
                    }

                    // The fatal check is repeated here because a save that has just finished may
                    // have recorded a fatal error after the first check ran.
                    var serializeError = (SerializeErrorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SerializeError);
                    if (serializeError.IsFatalSerialize())
                    {
                        Common.Library.MDCommonDialog.ShowDialog("W00020", Common.Library.MDCommonDialog.DialogButtonType.OK,
                            (result) =>
                            {
                                logger.Info("OP:OKボタン押下 [W00020]");
                                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ForceShutdown);
                            }, serializeError.errorPath);
                        // The dialog is already showing, so the lock layer is removed and polling
                        // stops. Closing then depends on the user pressing OK.
                        IsShowDisplayLockLayer = false;
                        return false;
                    }

                    try
                    {
                        logger.Info("アプリ終了時チェック開始");
                        var imageFolder = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELDANEX",
                            "MagicDesktop", "image");
                        var memoFolder = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELDANEX",
                            "MagicDesktop", "memo");
                        var filesFolder = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELDANEX",
                            "MagicDesktop", "files");

                        var lostImages = CheckMaterialImagePath(Common.Library.IOHelper.GetFilePathList(imageFolder));
                        var lostMemos = CheckMaterialMemoImagePath(Common.Library.IOHelper.GetFilePathList(memoFolder));
                        var lostFiles = CheckMaterialFilePath(Common.Library.IOHelper.GetFilePathList(filesFolder));

                        // Same decision as the immediate branch: any lost content needs
                        // confirmation, none shuts down directly.
                        if (lostImages.Count != 0 || lostMemos.Count != 0 || lostFiles.Count != 0)
                        {
                            var lostContents = CheckLostFiles(lostImages, lostMemos, lostFiles);
                            logger.Info("アプリ終了時チェック完了");
                            logger.Info("画像ロストしているコンテンツ：" + lostContents[0]);

                            Common.Library.MDCommonDialog.ShowDialog("E00035", Common.Library.MDCommonDialog.DialogButtonType.YesNo,
                                (result) =>
                                {
                                    if (result == DialogButtonEnum.Yes)
                                    {
                                        Application.Current.Shutdown();
                                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsCloseCancelEnd, true);
                                    }
                                    else if (result == DialogButtonEnum.No)
                                    {
                                        logger.Info("OP:いいえボタン押下");
                                        // Unlike the immediate branch, this one set the lock
                                        // layer, so declining must clear it to give the window
                                        // back to the user.
                                        IsShowDisplayLockLayer = false;
                                    }
                                }, lostContents);
                        }
                        else
                        {
                            logger.Info("アプリ終了時チェック完了");
                            Application.Current.Shutdown();
                            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsCloseCancelEnd, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // As in the immediate branch, a failed check is logged and the app shuts
                        // down regardless.
                        logger.Error("アプリ終了時チェックに失敗しました。チェックを中止しアプリを終了します。" + ex.Message);
                        Application.Current.Shutdown();
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsCloseCancelEnd, true);
                    }
                    // Stops the polling after the single end-of-app check, whatever the outcome
                    // was.
                    return false;
                });
            }
        }

        /// <summary>
        /// 終了処理が完了しているか
        /// </summary>
        public bool GetIsCloseCancelEnd()
        {
            // A missing key counts as not ended. When the key is present, its value is cast to
            // bool.
            return GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.IsCloseCancelEnd)
                && (bool)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.IsCloseCancelEnd);
        }

        /// <summary>
        /// 強制終了（保存に致命的な失敗があり、通知した後）
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.ForceShutdown)]
        public void ForceShutdownHandler(object sender, MessageReceiveEventArgs e)
        {
            // Reached only through the ForceShutdown message, which the OK buttons of both
            // fatal-save dialogs post.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.ForceShutdown受信");
            // Shuts down without any lost-file check, then sets the flag so that a later
            // CloseCancel returns at its first guard.
            Application.Current.Shutdown();
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsCloseCancelEnd, true);
        }
    }
}
