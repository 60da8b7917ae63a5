/*
 * Holds the main window's bindable state and connects its commands, the shared
 * GlobalVariableManager store and the view. Commands write panel and menu visibility flags into
 * the store. Handlers marked with those keys pick named animations and raise them through the
 * Livet Messenger; a true flag leads to the close animation. Scanner and memo file paths arrive
 * through property setters that defer the import with timers, and the scanner import waits while
 * the busy countdown indicator is set. Common dialog requests pass through a shared queue whose
 * head is the dialog on screen, so duplicates are dropped and the next one shows when the current
 * one ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using selmeTro.Common.Wpf.Extension;
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Mvvm;
using Common.Library.AutoResort;
using Desktop.ViewModels.Windows;
using Desktop.ViewModels.StackFile;
using Desktop.ViewModels.WindowsListSort;
using Dorbetra.Common.Library;
using TELDANEX.Raku2.Communication;
using _Application.Resource.Properties;
using Common.Library.Utility;

namespace Desktop.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase, IDropDataReceivable, IDropListReceivable, IDropStackFileDataReceivable, IDragPositionChangedReceivable
    {
        #region WindowsListPanelScrollViewerInfo変更通知プロパティ
        /// <summary>
        /// 作業履歴にスクロールバーが表示されているかどうかの状態保持プロパティ。
        /// </summary>
        public ScrollViewerInfo WindowsListPanelScrollViewerInfo
        {
            get
            {
                return this.windowsListPanelScrollViewerInfo;
            }

            set
            {
                // Returning on an equal value keeps bindings from getting a change notification
                // when nothing changed; the same guard is used by most properties below.
                if (this.windowsListPanelScrollViewerInfo == value)
                {
                    return;
                }

                this.windowsListPanelScrollViewerInfo = value;
                this.RaisePropertyChanged(() => this.WindowsListPanelScrollViewerInfo);
            }
        }
        #endregion

        #region IsWindowActive変更通知プロパティ
        public bool IsWindowActive
        {
            get
            {
                return this.isWindowActive;
            }

            set
            {
                // EqualityComparer<bool>.Default gives the same result as ==. The property name is
                // raised as a string, so it has to be changed by hand if the property is renamed.
                if (EqualityComparer<bool>.Default.Equals(this.isWindowActive, value))
                {
                    return;
                }

                this.isWindowActive = value;
                this.RaisePropertyChanged("IsWindowActive");
            }
        }
        #endregion

        #region SelectAllCommand
        /// <summary>
        /// すべて選択コマンドを取得します。
        /// </summary>
        public ViewModelCommand SelectAllCommand
        {
            get
            {
                // Built on first access and cached in the field, so every binding gets the same
                // command instance.
                if (this.selectAllCommand == null)
                {
                    this.selectAllCommand = new ViewModelCommand(this.SelectAll);
                }

                return this.selectAllCommand;
            }
        }
        #endregion

        #region UnselectAllCommand
        /// <summary>
        /// すべて解除コマンドを取得します。
        /// </summary>
        public ViewModelCommand UnselectAllCommand
        {
            get
            {
                if (this.unselectAllCommand == null)
                {
                    this.unselectAllCommand = new ViewModelCommand(this.UnselectAll);
                }

                return this.unselectAllCommand;
            }
        }
        #endregion

        #region MinimizeAllCommand
        /// <summary>
        /// すべて最小化コマンドを取得します。
        /// </summary>
        public ViewModelCommand MinimizeAllCommand
        {
            get
            {
                if (this.minimizeAllCommand == null)
                {
                    // The second delegate is the can-execute condition, so minimizing all is
                    // refused while CommandEnableConditions reports a display update in progress.
                    this.minimizeAllCommand = new ViewModelCommand(this.MinimizeAll,
                        () => !CommandEnableConditions.IsDisplayUpdating());
                }

                return this.minimizeAllCommand;
            }
        }
        #endregion

        #region IsAllMinimized変更通知プロパティ
        /// <summary>
        /// すべて最小化フラグを取得または設定します。
        /// </summary>
        public bool IsAllMinimized
        {
            get
            {
                return this.isAllMinimized;
            }

            set
            {
                if (this.isAllMinimized == value)
                {
                    return;
                }

                this.isAllMinimized = value;
                this.RaisePropertyChanged(() => this.IsAllMinimized);
            }
        }
        #endregion

        #region Dashboard変更通知プロパティ
        /// <summary>
        /// ヘルプのRSS取得プラグインのビューを取得または設定します。
        /// </summary>
        public IDashboardSNSPlugin Dashboard
        {
            get
            {
                return this.dashboard;
            }

            set
            {
                if (EqualityComparer<IDashboardSNSPlugin>.Default.Equals(this.dashboard, value))
                {
                    return;
                }

                this.dashboard = value;
                this.RaisePropertyChanged(() => this.Dashboard);
            }
        }
        #endregion

        #region LayoutRoot変更通知プロパティ
        public object LayoutRoot
        {
            get
            {
                return this.layoutRoot;
            }

            set
            {
                // The property type is object, so == compares references and a different instance
                // with equal content still raises a notification.
                if (this.layoutRoot == value) return;
                this.layoutRoot = value;
                this.RaisePropertyChanged(() => this.LayoutRoot);
            }
        }
        #endregion

        #region WindowsSortMiniDialogViewModel変更通知プロパティ
        /// <summary>
        /// 作業履歴のソートのMiniDialogを表示制御するViewModelを取得または設定します。
        /// </summary>
        public WindowsListEditSortMiniDialogViewModel WindowsListEditSortMiniDialogViewModel
        {
            get
            {
                return this.windowsListEditSortMiniDialogViewModel;
            }

            set
            {
                if (this.windowsListEditSortMiniDialogViewModel == value)
                {
                    return;
                }

                this.windowsListEditSortMiniDialogViewModel = value;
                this.RaisePropertyChanged(() => this.WindowsListEditSortMiniDialogViewModel);
            }
        }
        #endregion

        #region OpenGroupLayerCommand

        /// <summary>
        /// グループレイヤーを開くコマンドを取得します。
        /// </summary>
        public ListenerCommand<bool> OpenGroupLayerCommand
        {
            get
            {
                if (this.openGroupLayerCommand == null)
                {
                    this.openGroupLayerCommand = new ListenerCommand<bool>(this.OpenGroupLayer);
                }

                return this.openGroupLayerCommand;
            }
        }

        /// <summary>
        /// パラメータ付きの動的生成コマンドイベントハンドラ
        /// </summary>
        /// <param name="parameter">
        /// Parameter that specialized which type user selected.
        /// </param> 
        public void OpenGroupLayer(bool parameter)
        {
            // The bool bound as the command parameter is written as-is.
            // GroupVisibilityStatusHandler then rebuilds the left panel through ControlLeftPanel,
            // where true leads to CloseGroupLayer.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.GROUP_VISIBILITY_STATUS, parameter);
        }
        #endregion

        #region OpenWindowsListLayerCommand

        /// <summary>
        /// ウィンドウリストレイヤーを開くコマンドを取得します。
        /// </summary>
        public ListenerCommand<bool> OpenWindowsListLayerCommand
        {
            get
            {
                if (this.openWindowsListLayerCommand == null)
                {
                    this.openWindowsListLayerCommand = new ListenerCommand<bool>(this.OpenWindowsListLayer);
                }

                return this.openWindowsListLayerCommand;
            }
        }

        /// <summary>
        /// パラメータ付きの動的生成コマンドイベントハンドラ
        /// </summary>
        /// <param name="parameter">
        /// Parameter that specialized which type user selected.
        /// </param> 
        public void OpenWindowsListLayer(bool parameter)
        {
            // Writes the same key as CloseWindowsListLayer, so opening and closing differ only in
            // the parameter value and the log line written on close.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WINDOWLIST_VISIBILITY_STATUS, parameter);
        }
        #endregion
        #region CloseWindowsListLayerCommand

        /// <summary>
        /// ウィンドウリストレイヤーを閉じるコマンドを取得します。
        /// </summary>
        public ListenerCommand<bool> CloseWindowsListLayerCommand
        {
            get
            {
                // Same lazy caching as the other commands, written with ??: the field is assigned
                // only while it is still null.
                return this.closeWindowsListLayerCommand ?? (this.closeWindowsListLayerCommand = new ListenerCommand<bool>(this.CloseWindowsListLayer));
            }
        }

        /// <summary>
        /// パラメータ付きの動的生成コマンドイベントハンドラ
        /// </summary>
        /// <param name="parameter">
        /// Parameter that specialized which type user selected.
        /// </param> 
        public void CloseWindowsListLayer(bool parameter)
        {
            logger.Info("OP:ウィンドウリストパネル 閉じるボタン押下");
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WINDOWLIST_VISIBILITY_STATUS, parameter);
        }
        #endregion

        #region OpenMenuLayerCommand

        
        /// <summary>
        /// メニューレイヤーを開くコマンドを取得します。
        /// </summary>
        public ListenerCommand<bool> OpenMenuLayerCommand
        {
            get
            {
                if (this.openMenuLayerCommand == null)
                {
                    this.openMenuLayerCommand = new ListenerCommand<bool>(this.OpenMenuLayer);
                }

                return this.openMenuLayerCommand;
            }
        }
        /// <summary>
        /// パラメータ付きの動的生成コマンドイベントハンドラ
        /// </summary>
        /// <param name="parameter">
        /// Parameter that specialized which type user selected.
        /// </param> 
        public void OpenMenuLayer(bool parameter)
        {
            // MenuVisibilityStatusHandler reads this key back: true plays CloseMenuLayer and false
            // plays OpenMenuLayer.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MENU_VISIBILITY_STATUS, parameter);
        }

        #endregion

        #region DashboardTestCommand


        
        public ListenerCommand<string> DashboardTestCommand
        {
            get
            {
                if (this.dashboardTestCommand == null)
                {
                    this.dashboardTestCommand = new ListenerCommand<string>(this.DashboardTest);
                }

                return this.dashboardTestCommand;
            }
        }

        public void DashboardTest(string parameter)
        {
            // Nothing is posted while no dashboard plugin is set, even for a recognised parameter.
            if (this.Dashboard == null)
            {
                return;
            }

            // Only this exact parameter string posts HELP_CLEAR_REQUEST; any other string,
            // including null, is ignored.
            if (parameter == "ヘルプクリア要求")
            {
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.HELP_CLEAR_REQUEST);
            }
        }

        #endregion

        #region IsShowDisplayLockLayer変更通知プロパティ
        /// <summary>
        /// 表示制御処理中のためUIを無効・透過状態にするレイヤーを表示するかを示す値を取得または設定します。
        /// </summary>
        public bool IsShowDisplayLockLayer
        {
            get
            {
                return this.isShowDisplayLockLayer;
            }

            set
            {
                if (this.isShowDisplayLockLayer == value)
                {
                    return;
                }

                this.isShowDisplayLockLayer = value;
                this.RaisePropertyChanged(() => this.IsShowDisplayLockLayer);
            }
        }
        #endregion

        #region IsBusyCountdownIndicator変更通知プロパティ
        /// <summary>
        /// インジケーター 表示/非表示を取得または設定します。
        /// </summary>
        public bool IsBusyCountdownIndicator
        {
            get
            {
                return this.isBusyCountdownIndicator;
            }

            set
            {
                if (this.isBusyCountdownIndicator == value)
                {
                    return;
                }

                this.isBusyCountdownIndicator = value;
                this.RaisePropertyChanged(() => this.IsBusyCountdownIndicator);
            }
        }

        /// <summary>
        /// インジケーターのテキストを取得または設定します。
        /// </summary>
        public string CountdownIndicatorMessage
        {
            get
            {
                return this.countdownIndicatorMessage;
            }

            set
            {
                if (this.countdownIndicatorMessage == value)
                {
                    return;
                }

                this.countdownIndicatorMessage = value;
                this.RaisePropertyChanged(() => this.CountdownIndicatorMessage);
            }
        }

        /// <summary>
        /// インジケータ 最大値を取得または設定します。
        /// </summary>
        public double CountdownIndicatorMaximum
        {
            get
            {
                return this.countdownIndicatorMaximum;
            }

            set
            {
                // Compared with ==, so a NaN value never counts as equal and raises a notification
                // on every assignment.
                if (this.countdownIndicatorMaximum == value)
                {
                    return;
                }

                this.countdownIndicatorMaximum = value;
                this.RaisePropertyChanged(() => this.CountdownIndicatorMaximum);
            }
        }

        /// <summary>
        /// インジケーター 進捗 現在値を取得または設定します。
        /// </summary>
        public double CountdownIndicatorValue
        {
            get
            {
                return this.countdownIndicatorValue;
            }

            set
            {
                if (this.countdownIndicatorValue == value)
                {
                    return;
                }

                this.countdownIndicatorValue = value;
                this.RaisePropertyChanged(() => this.CountdownIndicatorValue);
            }
        }
        #endregion

        #region MessageString変更通知プロパティ
        /// <summary>
        /// ユーザーに通知するためのメッセージ文字列
        /// (×ボタンなど表示高速化の必要性からすぐにでも参照したいもの)
        /// </summary>
        public string MessageString
        {
            get
            {
                return this.messageString;
            }

            // There is no equality check, and the field is assigned only inside the timer
            // callback. The getter therefore returns the old text for about 500 ms after a set,
            // and every set raises a notification, even with the same text. Returning false makes
            // the callback run once.
            set
            {
                // 文字列表示を無名関数で0.5秒遅延
                TimerUtility.IntervalAction(500, () =>
                {
                    messageString = value;
                    this.RaisePropertyChanged(() => this.MessageString);
                    return false;
                });
            }
        }
        #endregion

        #region ScannerMessageString変更通知プロパティ
        /// <summary>
        /// スキャナ読み込みファイルパス
        /// </summary>
        public string ScannerMessageString
        {
            get
            {
                return this.scannerMessageString;
            }

            set
            {
                // USER_CONFIG must hold an EntityUserConfig. The same instance is changed and
                // written back below, including from the dialog callback.
                EntityUserConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG) as EntityUserConfig;

                bool isImportRawData = this.IsImportRawData(value);
                // IsImportedRawData is only ever raised here, never cleared, and the config is
                // written back only when the flag actually changes.
                if (isImportRawData && !config.IsImportedRawData)
                {
                    config.IsImportedRawData = true;
                    GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.USER_CONFIG, config);
                }

                // The confirmation dialog appears only when the config asks for it and the file
                // qualifies as a raw import; every other case starts the import at once.
                if (config.HelpBookCorrectionDisplay)
                {
                    if (isImportRawData)
                    {
                        string message = "M00011";
                        var button = MDCommonDialog.DialogButtonType.OK__CANCEL;
                        // The import starts whichever button is pressed. OK also turns off
                        // HelpBookCorrectionDisplay, so later scans skip the dialog.
                        Action<DialogButtonEnum> action = delegate(DialogButtonEnum o)
                        {
                            if (o == DialogButtonEnum.OK)
                            {
                                config.HelpBookCorrectionDisplay = false;
                                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.USER_CONFIG, config);
                            }
                            this.StartImportScannedFiles(value);
                        };
                        MDCommonDialog.ShowDialog(message, button, action);
                        // Returning here leaves the import to the dialog callback, so it starts
                        // only after the user answers.
                        return;
                    }
                }

                // 実行命令受信後、500ms後に実行
                // ビジー状態でないか
                this.StartImportScannedFiles(value);
            }
        }

        /// <summary>
        /// RAWファイルのスキャナファイルであるかを判定する
        /// (PDFのパスワード判定もあり)
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>真:RAWファイルのスキャナファイル</returns>
        private bool IsImportRawData(string filePath)
        {            
            // The initial true is always overwritten: by the combined test on success, or by false
            // on any exception. A file that cannot be inspected is therefore treated as not raw.
            bool result = true;
            try
            {
                bool isPasswordPdf = false;

                var utility = new ScannerFileUtility(filePath);
                // Only entry 1 of the scanner file set is inspected, both for a raw file path and
                // for the file whose extension is checked.
                bool isRaw = (utility.GetRawFilePath(1) != null);

                string ext = IOHelper.GetExtensionString(utility.GetFilePath(1));
                // The comparison ignores case, so ".PDF" also matches. Only PDF files are checked
                // for a password.
                if (string.Compare(ext, ".pdf", true) == 0)
                {
                    isPasswordPdf = PDFUtility.IsPasswordPdf(utility.GetFilePath(1));
                }

                EntityUserConfig userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG) as EntityUserConfig;
                // Example: a raw path exists, the first file is report.PDF with a password, and
                // the user enabled raw import. isRaw is true and isPasswordPdf is true, so the
                // result is false.
                result = isRaw && !isPasswordPdf && userConfig.IsImportRawData == true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// スキャンファイル取り込みを開始
        /// </summary>
        /// <param name="value"></param>
        private void StartImportScannedFiles(string value)
        {
            // The callback runs every 500 ms. While the shared busy indicator is set, it logs
            // progress and returns true to wait another round; once not busy, it starts the import
            // and returns false to stop.
            TimerUtility.IntervalAction(500, () =>
            {
                BusyCountdownIndicatorEntity indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR);
                // ビジー状態
                if (indicator.IsBusyCountdownIndicator)
                {
                    logger.Info(String.Format(
                        "[MainWindowViewModel]ファイル読み込み実行待ち合わせ中({0}/{1}), path={2}",
                        indicator.CountdownIndicatorValue,
                        indicator.CountdownIndicatorMaximum,
                        value));
                    return true;
                }

                // The backing field is set here rather than in the setter, so ScannerMessageString
                // reports the new path only from the moment the import begins. The notification
                // names the property as a string.
                this.scannerMessageString = value;
                logger.Info("[MainWindowViewModel]Scanner読み込みファイル取込み実行開始");
                this.RaisePropertyChanged("ScannerMessageString");
                this.ImportScannedFiles(this.scannerMessageString);
                return false;
            });
        }

        /// <summary>
        /// メモのファイルパスを受け取り、指定ファイルの取り込み処理を呼び出す。
        /// </summary>
        public string MemoFilepathString
        {
            get
            {
                return this.memoFilepathString;
            }

            // The field is assigned inside the 100 ms callback even when the value is empty, so
            // setting null or an empty string clears the stored path without importing anything.
            set
            {
                // 無名関数で0.1秒遅延
                TimerUtility.IntervalAction(100, () =>
                {
                    this.memoFilepathString = value;

                    if (string.IsNullOrEmpty(this.memoFilepathString))
                    {
                        return false;
                    }

                    // The path is stored as a one-element array under SPECIFIED_FILE_PATHS before
                    // ImportSpecifiedFile is called, so it is in place when that import runs.
                    GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.SPECIFIED_FILE_PATHS, new string[] { this.memoFilepathString });
                    this.ImportSpecifiedFile();
                    return false;
                });
            }
        }
        #endregion

        /// <summary>
        /// メッセージID
        /// </summary>
        public string MessageID
        {
            get
            {
                return this.messageID;
            }
            // Unlike the other properties there is no equality check, so assigning the same ID
            // raises a change notification again.
            set
            {
                this.messageID = value;
                this.RaisePropertyChanged(() => this.MessageID);
            }
        }

        #region 紛失ファイルの詳細メッセージ作成

        /// <summary>
        /// 見つからないファイルの詳細メッセージを作成する。
        /// </summary>
        /// <param name="lostedImageList">見つからない画像の一覧</param>
        /// <param name="lostedMemoImageList">見つからないメモの一覧</param>
        /// <param name="lostedFileList">見つからないファイルの一覧</param>
        /// <returns>詳細メッセージ</returns>
        private string[] CheckLostFiles(List<ImageviewerContainerViewModel> lostedImageList, List<MemopadContainerViewModel> lostedMemoImageList, List<WindowContainerViewModel> lostedFileList)
        {
            // details[0] starts as null. In C#, concatenating onto null yields just the appended
            // text, so the first entry needs no special case. If all three lists are empty, the
            // single element stays null.
            string[] details = new string[1];
            // Expected to hold a List<EntityGroup>; it is searched for each lost item that carries
            // a group ID.
            List<EntityGroup> groups = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.GROUP_LIST) as List<EntityGroup>;
            List<string[]> clipboardContents = this.CreateClipboardContentsList();

            if (lostedImageList.Count != 0)
            {
                foreach (ImageviewerContainerViewModel image in lostedImageList)
                {
                    // Each entry formats three items into Resource.E00035_Detail: the group title,
                    // a resource label for the item kind, and the item title. The group title is
                    // "-" when the item has no group or its group is not found, and only the
                    // item's first group ID is looked up.
                    string[] items = new string[3];
                    items[0] = "-";
                    if (image.Entity.GroupList.GroupID.Count > 0)
                    {
                        string groupID = image.Entity.GroupList.GroupID[0];
                        foreach (EntityGroup group in groups)
                        {
                            if (groupID == group.GUID)
                            {
                                items[0] = group.Title;
                                break;
                            }
                        }
                    }

                    // Only images are matched against the clipboard contents: content[2] against
                    // the image GUID, and content[0] against group GUIDs. A match appends the
                    // menu_stackfile label, and if content[0] names a known group, the text
                    // becomes that group's title plus the label. Example: image in group A,
                    // clipboard entry in group B gives "B(label)"; with an unknown content group
                    // it stays "A(label)".
                    foreach (string[] content in clipboardContents)
                    {
                        if (image.Entity.GUID == content[2])
                        {
                            items[0] = items[0] + "(" + Resource.menu_stackfile + ")";
                            foreach (EntityGroup group in groups)
                            {
                                if (content[0] == group.GUID)
                                {
                                    items[0] = group.Title + "(" + Resource.menu_stackfile + ")";
                                    break;
                                }
                            }
                        }
                    }

                    items[1] = Resource.menu_image2;
                    items[2] = image.Title;
                    details[0] = details[0] + string.Format(Resource.E00035_Detail, items);
                }
            }

            // Memos use the same group lookup as images but are not checked against the clipboard
            // contents.
            if (lostedMemoImageList.Count != 0)
            {
                foreach (MemopadContainerViewModel memo in lostedMemoImageList)
                {
                    string[] items = new string[3];
                    items[0] = "-";
                    if (memo.Entity.GroupList.GroupID.Count > 0)
                    {
                        string groupID = memo.Entity.GroupList.GroupID[0];
                        foreach (EntityGroup group in groups)
                        {
                            if (groupID == group.GUID)
                            {
                                items[0] = group.Title;
                                break;
                            }
                        }
                    }

                    items[1] = Resource.menu_memo;
                    items[2] = memo.Title;
                    details[0] = details[0] + string.Format(Resource.E00035_Detail, items);
                }
            }

            if (lostedFileList.Count != 0)
            {
                foreach (WindowContainerViewModel file in lostedFileList)
                {
                    string[] items = new string[3];
                    items[0] = "-";
                    if (file.Entity.GroupList.GroupID.Count > 0)
                    {
                        string groupID = file.Entity.GroupList.GroupID[0];
                        // List.Find returns null when no group matches, which leaves the "-"
                        // placeholder; it is the same lookup as the loops above in shorter form.
                        EntityGroup foundGroup = groups.Find(grp => grp.GUID == groupID);
                        if (foundGroup != null)
                        {
                            items[0] = foundGroup.Title;
                        }
                    }

                    items[1] = Resource.menu_image;
                    items[2] = file.Title;
                    details[0] = details[0] + string.Format(Resource.E00035_Detail, items);
                }
            }

            return details;
        }
        #endregion

        #region ダッシュボード更新

        [GlobalVariableManager(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR)]
        public void BusyCountdownIndicatorHandler(object sender, PropertyChangeEventArgs e)
        {
            // e.Parent is expected to be the BusyCountdownIndicatorEntity stored under the key.
            // Each IsCheckProperty test below picks out the entity property the change concerns.
            var entity = e.Parent as BusyCountdownIndicatorEntity;

            if (e.IsCheckProperty(() => entity.IsBusyCountdownIndicator))
            {
                // Only the busy flag is copied straight into a property. Message, maximum and
                // value changes are each forwarded to UpdateCountdownIndicatorMessage with the
                // entity's three current values, whichever one changed.
                this.IsBusyCountdownIndicator = entity.IsBusyCountdownIndicator;
            }

            if (e.IsCheckProperty(() => entity.CountdownIndicatorMessage))
            {
                this.UpdateCountdownIndicatorMessage(
                    entity.CountdownIndicatorMessage,
                    entity.CountdownIndicatorMaximum,
                    entity.CountdownIndicatorValue);
            }

            if (e.IsCheckProperty(() => entity.CountdownIndicatorMaximum))
            {
                this.UpdateCountdownIndicatorMessage(
                    entity.CountdownIndicatorMessage,
                    entity.CountdownIndicatorMaximum,
                    entity.CountdownIndicatorValue);
            }

            if (e.IsCheckProperty(() => entity.CountdownIndicatorValue))
            {
                this.UpdateCountdownIndicatorMessage(
                    entity.CountdownIndicatorMessage,
                    entity.CountdownIndicatorMaximum,
                    entity.CountdownIndicatorValue);
            }
        }
        #endregion

        #region パネルのソート順を編集


        /// <summary>
        /// リストのソート方法を設定する。
        /// </summary>
        private void SetWindowsListSortDescription()
        {
            logger.Info("リストのソート方法を変更");

            // The descriptions come from WindowsListEditSortMiniDialogViewModel, which must be set
            // before this runs.
            List<SortDescriptionEntity> descriptions = this.WindowsListEditSortMiniDialogViewModel.GetAutoSortDescriptionsList();
            AutoResortCollectionViewSource view = this.MaterialCollectionViewSource as AutoResortCollectionViewSource;
            if (view != null)
            {
                // Existing descriptions are cleared first, so repeated calls replace the sort
                // rather than adding to it, and the new ones are added in list order. If the
                // collection view source is not an AutoResortCollectionViewSource, nothing
                // changes.
                view.ClearAutoSortDescriptions();
                foreach (SortDescriptionEntity description in descriptions)
                {
                    view.AddAutoSortDescriptions(description);
                }
            }
        }
        #endregion

        #region グループ、人物メニューの表示を制御

        /// <summary>
        /// グループウィンドウの可視状態ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [GlobalVariableManager(GlobalVariableKeyEnum.GROUP_VISIBILITY_STATUS)]
        public void GroupVisibilityStatusHandler(object sender, PropertyChangeEventArgs e)
        {
            logger.Info(this.ToString() + "：GlobalVariableKeyEnum.GROUP_VISIBILITY_STATUS受信");

            // Reacts the same way as WindowListVisibilityStatusHandler: a change to either flag
            // re-evaluates the whole left panel from both flags.
            this.ControlLeftPanel();
        }

        /// <summary>
        /// 作業履歴ウィンドウの可視状態ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [GlobalVariableManager(GlobalVariableKeyEnum.WINDOWLIST_VISIBILITY_STATUS)]
        public void WindowListVisibilityStatusHandler(object sender, PropertyChangeEventArgs e)
        {
            logger.Info(this.ToString() + "：GlobalVariableKeyEnum.WINDOWLIST_VISIBILITY_STATUS受信");

            this.ControlLeftPanel();
        }

        /// <summary>
        /// パネル系の状態を受けて左パネルを表示制御
        /// </summary>
        private void ControlLeftPanel()
        {
            // Both flags are read as bool?, so a missing or non-bool value becomes null, which the
            // tests below treat like true.
            var beforeShowWindowListStatus = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.WINDOWLIST_VISIBILITY_STATUS) as bool?;
            var showGroupStatus = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.GROUP_VISIBILITY_STATUS) as bool?;

            string windowsListAnimationName = string.Empty;
            string manageCurrentlyDisplayedWindowsButtonAnimationName = string.Empty;

            string groupLayerAnimationName = string.Empty;
            string groupButtonAnimationName = string.Empty;

            // MaterialCollectionViewSource must be an AutoResortCollectionViewSource here, because
            // every branch sets IsSortEnable on it.
            AutoResortCollectionViewSource view = this.MaterialCollectionViewSource as AutoResortCollectionViewSource;

            // A true or null group flag closes both the group layer and the windows list and
            // disables sorting, whatever the windows list flag holds.
            if ((showGroupStatus == true) || (showGroupStatus == null))
            {
                groupLayerAnimationName = "CloseGroupLayer";
                groupButtonAnimationName = "OpenGroupButton";

                windowsListAnimationName = "CloseWindowsListLayer";
                manageCurrentlyDisplayedWindowsButtonAnimationName = "CloseCurrentlyDisplayedWindowsButton";

                view.IsSortEnable = false;
            }
            else
            {
                groupLayerAnimationName = "OpenGroupLayer";  // グループを開くコマンドを送信
                groupButtonAnimationName = "CloseGroupButton";

                // With the group flag false, the group layer opens and the windows list flag
                // decides the rest. Example: group false and list false gives OpenGroupLayer,
                // CloseGroupButton, OpenWindowsListLayer, CloseCurrentlyDisplayedWindowsButton,
                // with sorting enabled. Group false and list true gives CloseWindowsListLayer and
                // OpenCurrentlyDisplayedWindowsButton, with sorting disabled.
                if ((beforeShowWindowListStatus == true) || (beforeShowWindowListStatus == null))
                {
                    windowsListAnimationName = "CloseWindowsListLayer";
                    manageCurrentlyDisplayedWindowsButtonAnimationName = "OpenCurrentlyDisplayedWindowsButton";

                    view.IsSortEnable = false;
                }
                else
                {
                    windowsListAnimationName = "OpenWindowsListLayer";
                    manageCurrentlyDisplayedWindowsButtonAnimationName = "CloseCurrentlyDisplayedWindowsButton";

                    view.IsSortEnable = true;
                }
            }

            // Every branch assigns all four names, so all four messages are always raised, in this
            // order: windows list, its button, group layer, group button.
            if (!string.IsNullOrEmpty(windowsListAnimationName))
            {
                this.Messenger.RaiseAsync(new InteractionMessage(windowsListAnimationName));
            }

            if (!string.IsNullOrEmpty(manageCurrentlyDisplayedWindowsButtonAnimationName))
            {
                this.Messenger.RaiseAsync(new InteractionMessage(manageCurrentlyDisplayedWindowsButtonAnimationName)); //ボタンを開く or 閉じる
            }

            if (!string.IsNullOrEmpty(groupLayerAnimationName))
            {
                this.Messenger.RaiseAsync(new InteractionMessage(groupLayerAnimationName));
            }

            if (!string.IsNullOrEmpty(groupButtonAnimationName))
            {
                this.Messenger.RaiseAsync(new InteractionMessage(groupButtonAnimationName)); //ボタンを開く or 閉じる
            }
        }
        #endregion

        #region メニューの表示を制御

        /// <summary>
        /// メニューウィンドウの可視状態ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [GlobalVariableManager(GlobalVariableKeyEnum.MENU_VISIBILITY_STATUS)]
        public void MenuVisibilityStatusHandler(object sender, PropertyChangeEventArgs e)
        {
            logger.Info(this.ToString() + "：GlobalVariableKeyEnum.MENU_VISIBILITY_STATUS受信");

            string animationName = string.Empty;

            // The value under e.Key is unboxed to bool, so this key must hold a bool whenever it
            // changes.
            bool isVisible = (bool)GlobalVariableManager.Instance.GetValue(e.Key);

            // True plays CloseMenuLayer and false plays OpenMenuLayer. One of them is always
            // chosen, so the empty-name check below always passes.
            if (isVisible)
            {
                animationName = "CloseMenuLayer";
            }
            else
            {
                animationName = "OpenMenuLayer";
            }

            if (!string.IsNullOrEmpty(animationName))
            {
                this.Messenger.RaiseAsync(new InteractionMessage(animationName));
            }
        }

        /// <summary>
        /// 操作後にメニューを閉じる要求（MenuPanelViewModel）
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.CloseOperateMenuPanel)]
        public void CloseOperateMenuPanelHandler(object sender, MessageReceiveEventArgs e)
        {
            // Setting MENU_VISIBILITY_STATUS to true is what MenuVisibilityStatusHandler maps to
            // the CloseMenuLayer animation.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MENU_VISIBILITY_STATUS, true);
        }
        #endregion

        #region 連絡先の表示を制御

        /// <summary>
        /// 連絡先ウィンドウの可視状態ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [GlobalVariableManager(GlobalVariableKeyEnum.PEOPLE_VISIBILITY_STATUS)]
        public void PeopleVisibilityStatusHandler(object sender, PropertyChangeEventArgs e)
        {
            logger.Info(this.ToString() + "：GlobalVariableKeyEnum.PEOPLE_VISIBILITY_STATUS受信");

            string animationName = string.Empty;

            // Same mapping as the menu handler: true plays ClosePeopleLayer, false plays
            // OpenPeopleLayer, and the stored value must be a bool.
            bool isVisible = (bool)GlobalVariableManager.Instance.GetValue(e.Key);

            if (isVisible)
            {
                animationName = "ClosePeopleLayer";
            }
            else
            {
                animationName = "OpenPeopleLayer";
            }

            if (!string.IsNullOrEmpty(animationName))
            {
                this.Messenger.RaiseAsync(new InteractionMessage(animationName));
            }
        }
        #endregion
                
        #region 共通ダイアログ表示

        /// <summary>
        /// 複数メッセージを受信しうる箇所でのメッセージハンドラ封じ込め
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">メッセージ受信したイベント引数(引き渡し専用)</param>
        [CommunicationProxy(CommunicationKeyEnum.COMMOM_DIALOG)]
        public void CommonDialogHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.COMMOM_DIALOG受信");

            // Only open, opentext and window requests are queued. Any other message goes straight
            // to CommonDialogItemHandler and then advances the queue below.
            if (e.Message == "open" || e.Message == "opentext" || e.Message == "window")
            {
                // 一意なメッセージをキューして
                // 上から表示してくで
                if (this.IsRedundantMessages(e))
                {
                    return;
                }
                // The head of dialogQueue is the dialog on screen. A request that joins a
                // non-empty queue waits its turn, and only a request that finds the queue empty is
                // shown at once.
                dialogQueue.Enqueue(e);

                if (dialogQueue.Count > 1)
                {
                    return;
                }

                this.CommonDialogItemHandler(sender, e);
                return;
            }

            // Example: the queue holds [open K1, open K2] and a non-queued message arrives. It is
            // handled, then the head K1 is removed together with any directly following K1
            // entries. K2 is shown and stays at the head.
            this.CommonDialogItemHandler(sender, e);

            // キューに残っていたら再表示
            if (dialogQueue.Count > 0)
            {
                this.DequeueRedundantMessages();

                if (dialogQueue.Count > 0)
                {
                    MessageReceiveEventArgs message = dialogQueue.Peek();
                    this.CommonDialogItemHandler(sender, message);
                }
            }
        }

        /// <summary>
        /// 冗長的なメッセージを弾く
        /// (open, opentextメッセージのみ)
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool IsRedundantMessages(MessageReceiveEventArgs e)
        {
            // Every queued Parameter, and the incoming one, must be an MDCommonDialog.DialogInfo,
            // since all are cast without checks. An open request is redundant when any queued
            // request shares its MessageKey, an opentext request when any shares its MessageText.
            // Window requests are never rejected.
            bool isCheck1 = (dialogQueue.Any(o => ((MDCommonDialog.DialogInfo)o.Parameter).MessageKey == ((MDCommonDialog.DialogInfo)e.Parameter).MessageKey));
            bool isCheck2 = (dialogQueue.Any(o => ((MDCommonDialog.DialogInfo)o.Parameter).MessageText == ((MDCommonDialog.DialogInfo)e.Parameter).MessageText));

            bool isCheck3 = (e.Message == "open") && isCheck1;
            bool isCheck4 = (e.Message == "opentext") && isCheck2;

            return isCheck3 || isCheck4;
        }

        /// <summary>
        /// メッセージ表示が必要ないメッセージをキューから破棄する
        /// (open, opentextメッセージのみ)
        /// </summary>
        private void DequeueRedundantMessages()
        {
            // Removes the head, which the caller has just finished showing. It then drops
            // following entries only while they match: the same key for open, the same text
            // otherwise, stopping at the first difference. The caller ensures the queue is not
            // empty.
            MessageReceiveEventArgs peekedMessage = dialogQueue.Dequeue();
            string index;
            if (peekedMessage.Message == "open")
            {
                index = ((MDCommonDialog.DialogInfo)peekedMessage.Parameter).MessageKey;
                while (dialogQueue.Count > 0)
                {
                    if (index != ((MDCommonDialog.DialogInfo)dialogQueue.Peek().Parameter).MessageKey)
                    {
                        break;
                    }
                    dialogQueue.Dequeue();
                }
                return;
            }

            index = ((MDCommonDialog.DialogInfo)peekedMessage.Parameter).MessageText;
            while (dialogQueue.Count > 0)
            {
                if (index != ((MDCommonDialog.DialogInfo)dialogQueue.Peek().Parameter).MessageText)
                {
                    break;
                }
                dialogQueue.Dequeue();
            }
        }
        #endregion

    }
}
