/*
 * Restores the saved material windows at startup, imports files from launch parameters, messages,
 * a scanner result file or a received-files folder, and handles drag-to-cabinet, unselect and
 * editing-on messages for the main window. MaterialLoaded gets the saved materials from
 * model.Deserialize and adds their container view models one per timer step. When it finishes, it
 * posts display, save and temp-folder messages, restores stack file contents, shows the initial
 * help and then runs ImportSpecifiedFile. Most imports end in model.ImportFile with a
 * FilesImportData. Long operations share the busy countdown indicator held by the global variable
 * manager: they set its value to 1, set its maximum to the item count, show it, and hide it when
 * done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

using log4net;

using Common.Library;
using Common.Library.Utility;
using _Application.Resource.Properties;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.DragAndDrop;
using Desktop.ViewModels.Dialog;
using Desktop.ViewModels.StackFile;
using Livet.Messaging;
using Desktop.ViewModels.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.Hosting;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Desktop.ViewModels
{
    public partial class MainWindowViewModel : Common.Library.Mvvm.ViewModelBase, IDropDataReceivable, IDropListReceivable, IDropStackFileDataReceivable,IDragPositionChangedReceivable
    {
        #region イベント処理

        /// <summary>
        /// マテリアル読み込み。
        /// </summary>
        private void  MaterialLoaded()
        {
            List<EntityMaterial> entityMaterialList = null;
            Raws rawData = null;

            // If Deserialize returns false, startup still shows the help and runs the
            // launch-parameter import. If it returns true with a null material list, neither of
            // those runs.
            if (model.Deserialize(out entityMaterialList, out rawData))
            {
                // 素材読み込み
                if (entityMaterialList != null)
                {
                    // Busyインジケータ設定・表示
                    var indicator = _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue<BusyCountdownIndicatorEntity>(GlobalVariableKeyEnum.BUSY_INDICATOR);
                    // Progress starts at 1 with the maximum equal to the number of saved
                    // materials; the step action below adds one for each window it adds.
                    indicator.CountdownIndicatorMessage = Resource.P00001;
                    indicator.CountdownIndicatorValue = 1;
                    indicator.CountdownIndicatorMaximum = entityMaterialList.Count;
                    indicator.IsBusyCountdownIndicator = true;

                    // 素材ウィンドウデータ作成
                    IEnumerable<WindowContainerViewModel> lo = entityMaterialList.Select(item =>
                        {
                            // Select is lazy, so each container is created from its MaterialType
                            // only when the timer loop advances the enumerator; creating and
                            // adding happen together, one item per step.
                            var c = materialWindowfactory.Create(item.MaterialType);
                            c.LayoutRoot = LayoutRoot;
                            c.Import = item;
                            return c;
                        });

                    // プログレスインジケータ表示
                    TimerUtility.IntervalListAction<WindowContainerViewModel>(
                        0,
                        lo.GetEnumerator(),
                        (item) =>
                        {
                            indicator.CountdownIndicatorValue += 1;

                            // PDFビューワ表示処理を渡す
                            if (item is FileContainerViewModel)
                            {
                                // File containers are fixed in size. When their entity supports
                                // PDF, a PDF viewer view model built from the file container goes
                                // into the list instead of the container itself.
                                var p = item as FileContainerViewModel;
                                item.CanSizeChange = false;
                                if (p.Entity.IsSupportPDF)
                                {
                                    var vr = materialWindowfactory.CreatePDFViewerViewModel(p);
                                    // The list then holds the viewer, so later lookups by GUID or
                                    // type find the viewer rather than the file container.
                                    MaterialWindowViewModelList.Add(vr);
                                }
                                else
                                {
                                    MaterialWindowViewModelList.Add(item);
                                }
                            }
                            else
                            {
                                MaterialWindowViewModelList.Add(item);
                            }
                            return true;
                        },
                        () =>
                        {
                            // 素材ウィンドウ全体更新通知（復元した素材ウィンドウを表示する）
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MATERIAL_WINDOW_UPDATE_DISPLAY);

                            // グループの所属素材数を更新
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UPDATE_GROUP_DISPLAY_TEXTBOX);

                            // レイアウトを保存
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_REQUEST);

                            // スタックファイル情報をレストアする
                            RestorationStackFile();

                            // クイックチュートリアル表示
                            ShowDesktopInitHelp();

                            // PDF化の容量制限確認
                            OverTotalRawDataSizeMessage();

                            // Busyインジケータ終了
                            indicator.IsBusyCountdownIndicator = false;

                            // 正常終了
                            Rectangle displayWHRectangle = (Rectangle)_selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Display_WH);
                            // The value stored under Display_WH must be a
                            // System.Drawing.Rectangle, because the cast above throws otherwise;
                            // it is sent with the temp-directory creation message, and a temp
                            // delete request follows.
                            _selmeTro.Common.Wpf.Manager.CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.EDIT_TEMP_DIR_CREATE, displayWHRectangle);
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.EDIT_TEMP_DELETE_REQUEST);

                            // 一時フォルダクリーニング
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.CLEAN_UP_TEMP_FILE);

                            // 連携ファイルのインポート
                            ImportSpecifiedFile();
                        },
                        null);
                }
            }
            else
            {
                // Reached only when Deserialize returns false; the help and the launch-parameter
                // import still run so startup continues with an empty desktop.
                logger.Info("素材ウインドウデータ無し");

                // クイックチュートリアル表示
                ShowDesktopInitHelp();

                // 連携ファイルのインポート
                ImportSpecifiedFile();
            }

        }

        /// <summary>
        /// セットアップで渡された起動パラメータ[filepath]によってインポートする
        /// </summary>
        private void ImportSpecifiedFile()
        {
            // 起動パラメータ[filepath]の値を取得
            string[] filepaths = _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue<string[]>(GlobalVariableKeyEnum.ImportFilepath);

            // 起動パラメータ[filepath]が空の場合は何もしない
            if (filepaths == null || filepaths.Length <= 0)
            {
                // A missing or empty launch parameter ends here, before the busy indicator is
                // touched.
                return;
            }

            // ファイルのインポート処理実行
            List<string> impPathList = new List<string>();
            // Paths and titles are filled in the same order, so index i of each list refers to the
            // same file.
            List<string> impTitleList = new List<string>();
            foreach (string filepath in filepaths)
            {
                if (IsImportableFile(filepath))
                {
                    impPathList.Add(filepath);
                    // The title is the file name without its extension, e.g. "C:\docs\Plan.MDRT"
                    // passes the filter and gets the title "Plan"; "notes.txt" is skipped.
                    impTitleList.Add(Path.GetFileNameWithoutExtension(filepath));
                }
            }
            // If no path has the accepted extension, the method returns without showing the
            // indicator.
            if (impPathList.Count == 0)
            {
                return;
            }

            // Busyインジケータ設定・表示
            var indicator = _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue<BusyCountdownIndicatorEntity>(GlobalVariableKeyEnum.BUSY_INDICATOR);
            indicator.CountdownIndicatorMessage = Resource.P00001;
            indicator.CountdownIndicatorValue = 1;
            // The maximum counts only the accepted files, not every launch parameter.
            indicator.CountdownIndicatorMaximum = impPathList.Count;
            indicator.IsBusyCountdownIndicator = true;

            // ファイルのインポート処理実行
            MessageReceiveEventArgs args = new MessageReceiveEventArgs();
            // No Message is assigned, so ImportFiles passes this FilesImportData straight to
            // model.ImportFile as long as Message is not "filePathImport".
            args.Parameter = new Common.Library.FilesImportData() { FilePaths = impPathList, ImportSourceType = ImportSourceTypeEnum.FileImport, Indicator = indicator, Titles = impTitleList };
            ImportFiles(null, args);
        }

        /// <summary>
        /// ファイルのインポートの対象かどうか
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private bool IsImportableFile(string filepath)
        {
            // The path is lower-cased first, so the check ignores case: "a.MDRT" passes and
            // "a.mdrt.bak" does not. A null path throws NullReferenceException.
            return filepath.ToLower().EndsWith(".mdrt");
        }

        /// <summary>
        /// ファイルインポートイベント受信 
        /// </summary>
        [CommunicationProxyAttribute(CommunicationKeyEnum.IMPORT_FILES)]
        public void ImportFiles(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.IMPORT_FILES受信");

            // Two input shapes are accepted. The "filePathImport" message carries a plain
            // List<string> of paths, and the titles and indicator are built here. Any other
            // message must carry a fully built FilesImportData.
            if (e.Message == "filePathImport")
            {
                // If the message is "filePathImport" but the parameter is not a List<string>,
                // nothing is imported and the method still returns.
                if (e.Parameter is List<string>)// 値リストであれば
                {
                    // 作成するウィンドウコンテナのタイトルリストを作る
                    var t = new List<string>();
                    foreach (string p in (e.Parameter as List<string>))
                    {
                        t.Add(Path.GetFileNameWithoutExtension(p));
                    }

                    // Busyインジケータ設定・表示
                    var indicator = _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue<BusyCountdownIndicatorEntity>(GlobalVariableKeyEnum.BUSY_INDICATOR);
                    indicator.CountdownIndicatorMessage = Resource.P00001;
                    indicator.CountdownIndicatorValue = 1;
                    // The progress maximum equals the number of paths, e.g. three dropped files
                    // give a range of 1 to 3.
                    indicator.CountdownIndicatorMaximum = (e.Parameter as List<string>).Count;
                    indicator.IsBusyCountdownIndicator = true;

                    model.ImportFile(new FilesImportData() { FilePaths = e.Parameter as List<string>, ImportSourceType = ImportSourceTypeEnum.FileImport, Indicator = indicator, Titles = t});

                }
                return;
            }

            // This is a direct cast, so a parameter of any other type throws InvalidCastException;
            // a null parameter reaches model.ImportFile as null.
            var param = (FilesImportData)e.Parameter;

            model.ImportFile(param);
        }
        
        #endregion

        #region override

        /// <summary>
        /// 画面の終了
        /// </summary>
        protected override void OnUninitialize()
        {
            // Base cleanup runs first; then the event listener is detached so this view model
            // stops receiving events after the window closes.
            base.OnUninitialize();

            // イベント運送屋リスナー削除
            if (esweep != null)
            {
                // Skipped when the field was never assigned.
                esweep.LeaveEventListener();
            }
        }

        #endregion

        #region 汎用

        /// <summary>
        /// フォルダ判定
        /// </summary>
        /// <param name="folderpath"></param>
        /// <returns></returns>
        private bool IsScanToDesktopPdf(string folderpath)
        {
            bool hasPdf = false;
            bool hasIni = false;

            // Directory.GetFiles without a search option lists only top-level files, and it throws
            // if the folder does not exist.
            string[] filepaths = Directory.GetFiles(folderpath);
            // GetFiles returns an empty array rather than null when the folder has no files, so
            // the loop simply does not run.
            if (filepaths != null)
            {
                string lowerPath;
                foreach (string filepath in filepaths)
                {
                    // Extensions are compared after lower-casing, so "SCAN.PDF" and "scan.ini"
                    // both count.
                    lowerPath = filepath.ToLower();
                    if (lowerPath.EndsWith(".pdf"))
                    {
                        hasPdf = true;
                    }
                    else if (lowerPath.EndsWith(".ini"))
                    {
                        hasIni = true;
                    }
                    // Scanning stops as soon as both extensions have been seen, since the result
                    // cannot change after that.
                    if (hasPdf && hasIni)
                    {
                        break;
                    }
                }
            }

            // True only when the folder holds at least one .pdf and at least one .ini file, e.g.
            // {a.pdf, a.ini} gives true, and {a.pdf} or {a.ini} gives false.
            if (hasPdf)
            {
                return hasIni;
            }
            return false;
        }

        /// <summary>
        /// テキストファイルデータを読み込む
        /// </summary>
        /// <param name="filePath">コンバートファイルパス</param>
        /// <param name="text">読み込んだテキスト</param>
        /// <returns>判定</returns>
        private bool ReadTextFile(string filePath, out string text)
        {
            bool ret = false;
            text = string.Empty;
            // StreamReader uses its default UTF-8 decoding with byte-order-mark detection. The
            // using block closes the file even if reading throws.
            using (var sr = new StreamReader(filePath))
            {
                // ファイルの終端まで一気に読み込んでtxtに格納
                text = sr.ReadToEnd();
            }
            // The result is true whenever reading completes; a missing or locked file surfaces as
            // an exception from StreamReader, not as false.
            ret = true;
            return ret;
        }

        /// <summary>
        /// スタックファイル情報をレストアする
        /// </summary>
        private void RestorationStackFile()
        {
            // すべてのStatckfileを処理
            var sfvmList = MaterialWindowViewModelList.Where(o => o.Entity.MaterialType == EntityMaterial.MaterialTypes.Stackfile);
            // Where on a non-null list never returns null, so this check passes; with no stack
            // files the loop below just does not run.
            if (sfvmList != null)
            {
                // The configuration supplies StackMaterialMax, which caps how many materials each
                // stack file gets back.
                var config = _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;
                foreach (var sfvm in sfvmList)
                {
                    // 素材IDの順番で素材XMLを探す
                    var materials = sfvm.Entity.MaterialList.MaterialID.Join(MaterialWindowViewModelList, x => x, y => y.Entity.GUID, (x, y) => y);

                    // Join walks the stack file's MaterialID list in its saved order. IDs with no
                    // matching window are dropped, and an ID matching several windows yields each
                    // of them.
                    if (materials != null)
                    {
                        // The counter counts every joined material, inserted or not. With
                        // StackMaterialMax 3 and five IDs, the first three are inserted and the
                        // last two are dropped.
                        int counter = 0;
                        var delImages = new List<String>();
                        foreach (var material in materials)
                        {
                            // できるたけ多く読み込みたいので、登録スタックファイルが最大数になったら切り捨てる
                            if (counter >= config.StackMaterialMax)
                            {
                                // 静止画像ファイルのみ削除対象
                                if (material.Entity.MaterialType == EntityMaterial.MaterialTypes.Image)
                                {
                                    // Among the dropped materials only images have their files
                                    // queued, and deletion waits until the stack file view has
                                    // been refreshed. Dropped non-image materials are neither
                                    // inserted nor deleted.
                                    delImages.Add(material.Entity.ImageFilename);
                                }
                            }
                            else
                            {
                                // 素材を挿入する
                                var c = ((StackfileContainerViewModel)sfvm).StackFiles;
                                // The material stays in MaterialWindowViewModelList as well; it is
                                // only added to the stack file's own collection, which takes the
                                // parent stack file's visibility.
                                material.ForceCanDrag = true;
                                material.StackfileParentVisibility = sfvm.DesktopContainerVisibility;
                                // Inserting at Count - 1 keeps the collection's last element at
                                // the end, e.g. [A, last] becomes [A, B, last]. An empty
                                // collection would make the index -1 and Insert would throw.
                                c.Insert(c.Count - 1, material);
                            }
                            counter++;
                        }

                        // 表示データ設定、ページを初期化する
                        ((StackfileContainerViewModel)sfvm).SetListViewData();
                        ((StackfileContainerViewModel)sfvm).PageActiveControl();

                        // 画像の削除
                        foreach (string delImage in delImages)
                        {
                            // 指定ファイルの削除
                            Common.Library.IOHelper.DeleteFile(delImage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// クイックチュートリアル表示
        /// </summary>
        private void ShowDesktopInitHelp()
        {
            var userConfigEntity = _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfig) as EntityUserConfig;
            // A missing user configuration, or a value of another type, means no help dialog is
            // shown.
            if (userConfigEntity == null)
            {
                return;
            }
            if (userConfigEntity.HelpDesktopDisplay == true)
            {
                // The dialog is opened by a messenger message keyed "InitHelpDialog"; the callback
                // receives the button the user chose.
                this.Messenger.Raise(new InitHelpDialogActionMessage()
                {
                    MessageKey = "InitHelpDialog",
                    WindowState = Microsoft.Windows.Controls.WindowState.Open,
                    CallBack = result =>
                    {
                        if (result == DialogButtonEnum.Ok)
                        {
                            logger.Info("OP:OKボタン押下 [InitHelpDialog]");

                            // Only Ok sends a second message with the same key and the Closed
                            // state. Other results do not close the dialog from here.
                            this.Messenger.Raise(new InitHelpDialogActionMessage()
                            {
                                MessageKey = "InitHelpDialog",
                                WindowState = Microsoft.Windows.Controls.WindowState.Closed
                            });
                        }
                    }
                });
            }
        }



        /// <summary>
        /// アドイン関連機能を初期化する
        /// </summary>
        private void InitSNSPlugin()
        {
            // The batch holds addinFactory as a part, so the Compose call at the end fills its
            // imports from the plugin exports.
            CompositionBatch batch = new CompositionBatch();
            AttributedModelServices.AddPart(batch, addinFactory);

            //プラグインの検索パスを作る
            var config = _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;
            // The plugin folder is resolved relative to the application's base directory using the
            // configured Plugin value; a missing configuration throws here.
            string pluginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config.Plugin);
            DirectoryInfo pluginDir = new DirectoryInfo(pluginPath);
            // Without a plugin folder the method returns before any composition, so addinFactory's
            // imports stay unset.
            if (!pluginDir.Exists == true)
            {
                //プラグインフォルダが無い
                return;
            }

            List<ExportProvider> providers = new List<ExportProvider>();
            DirectoryCatalog pluginDirCatalog = null;

            //プラグイン用フォルダの一処理
            pluginDirCatalog = new System.ComponentModel.Composition.Hosting.DirectoryCatalog(pluginDir.FullName + "\\", "*.dll");
            providers.Add(new CatalogExportProvider(pluginDirCatalog));

            //プラグインのコンポーネントを作成する
            CompositionContainer container = new CompositionContainer(providers.ToArray());

            //プラグインのパーツをバインドさせる
            foreach (ExportProvider provider in providers)
            {
                // A CatalogExportProvider must have a SourceProvider before it can be used.
                // Pointing it at itself lets plugin parts satisfy their own imports from the same
                // catalog.
                CatalogExportProvider catalog = (CatalogExportProvider)provider;
                catalog.SourceProvider = catalog;
            }

            // Compose satisfies addinFactory's imports; missing or conflicting plugin exports
            // surface as composition exceptions here.
            container.Compose(batch);
        }

        /// <summary>
        /// VisibleなWindowコンテナの数
        /// </summary>
        /// <returns>Visible</returns>
        private int VisibleWindowCount()
        {
            // Visibleなデスクトップ上のコンテナの数
            return MaterialWindowViewModelList.Count(d => d.DesktopContainerVisibility == Visibility.Visible);
        }

        /// <summary>
        /// 削除確認
        /// </summary>
        /// <param name="groupItemVM">グループ</param>
        private void ConfirmDeleteGroup(Group.ViewModels.GroupItemViewModel groupItemVM)
        {
            // The formatted text is used only for the log line; the dialog is given the message ID
            // and the group name as its argument.
            string displayText = String.Format(_Application.Resource.Properties.Resource.M00003, groupItemVM.GroupName);
            string messageID = "M00003";

            // Only Yes posts the group delete notification with the group's ID. After any answer
            // the dialog is closed through dialogCloseCommand if that command can execute.
            MDCommonDialog.ShowDialog(messageID, MDCommonDialog.DialogButtonType.YesNo, result =>
            {
                if (result == DialogButtonEnum.Yes)
                {
                    GroupDeleteNotificationData groupNotificationData = new GroupDeleteNotificationData() { GroupId = groupItemVM.GroupId };
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.GROUP_DELETE_NOTIFICATION, String.Empty, groupNotificationData);
                }
                if (dialogCloseCommand.CanExecute)
                {
                    dialogCloseCommand.Execute();
                }
            }, new string[] { groupItemVM.GroupName });

            // Logs the formatted message text together with its message ID.
            logger.InfoFormat("{0}({1})", displayText, messageID);
        }
        #endregion



        #region スキャナーからのインポートイベント処理

        /// <summary>
        /// SCANNER連携用ファイルインポート
        /// </summary>
        [CommunicationProxyAttribute(CommunicationKeyEnum.IMPORT_SCANNER_FILE)]
        public void ImportScannerFile(object sender, MessageReceiveEventArgs e)
        {
            // The parameter must be a string[] with at least two entries: the scanner result file
            // path, then the scanner temp directory. Anything else throws here.
            string result = (e.Parameter as string[])[0];
            string scannerTempDir = (e.Parameter as string[])[1];

            // Marks the main window active so the imported materials appear in front.
            if (!IsWindowActive)
            {
                IsWindowActive = true;
            }

            // スキャナー連携用ファイルのファイル数を取得する
            ScannerFileUtility scannerUtility = new ScannerFileUtility(result);
            scannerUtility.GetFileCount();
            // スキャナー連携用ファイルのからスキャナー保存先のファイル情報を取得
            FilesImportData importParam = new FilesImportData()
            {
                ResultFilePath = result,
                ImportSourceType = ImportSourceTypeEnum.FileImport,
                TempDirPath = scannerTempDir
            };

            // The scanner import passes the result file and temp directory instead of FilePaths
            // and Titles, and sets no busy indicator here.
            model.ImportFile(importParam);
        }

        /// <summary>
        /// Same import path as ImportScannerFile, taking the result file path directly and sending
        /// no temp directory.
        /// </summary>
        private void ImportScannedFiles(string inifilepath)
        {
            if (!IsWindowActive)
            {
                IsWindowActive = true;
            }

            // スキャナー連携用ファイルのファイル数を取得する
            ScannerFileUtility scannerUtility = new ScannerFileUtility(inifilepath);
            scannerUtility.GetFileCount();
            // スキャナー連携用ファイルのからスキャナー保存先のファイル情報を取得
            FilesImportData importParam = new FilesImportData()
            {
                ResultFilePath = inifilepath,
                ImportSourceType = ImportSourceTypeEnum.FileImport
            };
            // Like ImportScannerFile, no busy indicator is prepared before handing off to the
            // model.
            model.ImportFile(importParam);
        }

        #endregion

        #region 素材画像イメージ作成

        /// <summary>
        /// iOSから受信したファイルの出力先（IosReceiveBehavior.SendFilesDirectory）。設定されたフォルダーのファイルを素材にする
        /// </summary>
        public string SendFilesDirectory
        {
            get { return this.sendFilesDirectory; }
            // Setting the property imports the files in the given folder right away, even if the
            // value is unchanged.
            set
            {
                this.sendFilesDirectory = value;
                this.CreateImageList(value);
            }
        }
        private string sendFilesDirectory;

        /// <summary>
        /// 新規画像素材画像イメージ作成
        /// </summary>
        /// <param name="path">素材あるフォルダーのパス</param>
        private void CreateImageList(string path)
        {
            EntityUtility utility = new EntityUtility();

            List<string> fileList = new List<string>();
            // The helper receives the current window count along with the folder; a null result
            // would throw at the Count check below.
            fileList = utility.GetNewImageList(materialWindowViewModelList.Count, path);

            // 素材ファイルがあれば、
            if (fileList.Count > 0)
            {

                // Busyインジケータ表示・非表示
                var indicator = _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue<BusyCountdownIndicatorEntity>(GlobalVariableKeyEnum.BUSY_INDICATOR);
                indicator.CountdownIndicatorMessage = Resource.P00001;
                indicator.CountdownIndicatorValue = 1;
                // The progress maximum is the number of files found, so the indicator counts one
                // step per posted material.
                indicator.CountdownIndicatorMaximum = fileList.Count;
                indicator.IsBusyCountdownIndicator = true;

                if (!IsWindowActive)
                {
                    IsWindowActive = true;
                }

                // 一定数の時間でファイル情報の数Windowを表示する
                LoopExecutor le = new LoopExecutor();

                // キャンセルリストに登録
                var config = (EntityConfig)(_selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config));
                // The task name is added to the shared cancel list and written back, and the
                // completion handler removes it, so the entry exists only while the loop runs.
                var cancelList = (List<string>)_selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CancelList);
                string cancelTask = "[MainWindowViewModel]CreateImageList";
                cancelList.Add(cancelTask);
                _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CancelList, cancelList);

                // 20140523 表示データ数がMAXを超えたなら追加表示しないようにする
                int maxShowNum = config.MaterialMax - materialWindowViewModelList.Count;
                // shownum is the smaller of the file count and the remaining capacity, e.g.
                // MaterialMax 100, 95 existing windows and 8 files give maxShowNum 5 and shownum
                // 5.
                int shownum = fileList.Count > maxShowNum ? maxShowNum : fileList.Count;
                // 超えた数の素材を作成のが現在まで作成した数を超えたら、超えた素材を見えなくする。
                // ***例
                // 超えた数＝６として、現現在まで作成した数＝６まで、作成するの素材は、見えないＯＫです。
                // 現現在まで作成した数＝７から見るならＮＯです。
                int unShownNum = shownum - config.DisplayMaterialMax;

                // createdCount is shared by every delayed step and is incremented after each file
                // is posted.
                int createdCount = 0;

                // LoopExecutor hands over one file per entry; each entry posts its material after
                // a 10-unit delay and calls DoComplete to move to the next.
                le.EntryAction(fileList, host =>
                {
                    TimerUtility.DelayAction(10, () =>
                    {
                        string filepath = (string)host.GetData();
                        string ext = Common.Library.IOHelper.GetExtensionString(filepath);

                        // The first unShownNum files are created hidden. With shownum 5 and
                        // DisplayMaterialMax 3, unShownNum is 2, so counts 0 and 1 are hidden and
                        // counts from 2 on are shown; zero or less hides none.
                        bool IsNewUnshown = unShownNum > createdCount;

                        // The extension is compared lower-cased: .rk2t becomes a Text material,
                        // .pdf becomes a PDFViewer, and any other extension is treated as an
                        // Image.
                        if (ext.ToLower() == ".rk2t")
                        {
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.CREATE_MATERIAL_DESKTOP, new MaterialWindowCreateData()
                            {
                                Type = EntityMaterial.MaterialTypes.Text,
                                FilePath = filepath,
                                Title = Path.GetFileNameWithoutExtension(filepath),
                                IsUnshown = IsNewUnshown
                            });
                        }
                        else if (ext.ToLower() == ".pdf")
                        {
                            // PDF and image requests carry the "FileDeleteAfter" message, while
                            // text requests are posted without it.
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.CREATE_MATERIAL_DESKTOP, "FileDeleteAfter", new MaterialWindowCreateData()
                            {
                                Type = EntityMaterial.MaterialTypes.PDFViewer,
                                FilePath = filepath,
                                Title = Path.GetFileNameWithoutExtension(filepath),
                                IsUnshown = IsNewUnshown
                            });
                        }
                        else
                        {
                            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.CREATE_MATERIAL_DESKTOP, "FileDeleteAfter", new MaterialWindowCreateData()
                            {
                                Type = EntityMaterial.MaterialTypes.Image,
                                FilePath = filepath,
                                Title = Path.GetFileNameWithoutExtension(filepath),
                                IsUnshown = IsNewUnshown
                            });
                        }

                        // プログレスバー更新
                        indicator.CountdownIndicatorValue += 1;

                        // The increment happens only after the post, so the next file's hidden
                        // check sees the count of files already posted.
                        createdCount++;

                        // 次
                        host.DoComplete();
                    });
                });

                // 完了イベント処理
                CompleteEventHandler completeEventhandler = null;
                // The local variable is declared first so the lambda can refer to itself and
                // unsubscribe, which keeps it from running twice.
                completeEventhandler = (seSender, seEventArgs) =>
                {
                    // 終わるなら、レイアウトを保存
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_REQUEST);

                    // cancelListから削除
                    cancelList.Remove(cancelTask);
                    _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CancelList, cancelList);
                    
                    // マテリアル数同期
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MATERIAL_COUNT_SYNC);
                    
                    // Busyインジケータ終了
                    

                    le.Complete -= completeEventhandler;
                    // The indicator is hidden last, after the save, cancel-list and count-sync
                    // steps have been posted.
                    indicator.IsBusyCountdownIndicator = false;
                };
                le.Complete += completeEventhandler;
                // Complete is subscribed before Execution starts the loop.
                le.Execution();
            }


        }
        #endregion

        #region D&D
        #region IDragPositionChangedReceivable メンバ
        /// <summary>
        /// 複数アイテムの判断
        /// </summary>
        /// <param name="guid">GUID</param>
        /// <returns>判定</returns>
        private bool IsSingleDragging(string guid)
        {
            // Starts false, so an ID that matches no window refuses the drag.
            bool canAdd = false;

            // ドラッグパネル取得
            var target = MaterialWindowViewModelList.Where(windowContainerVM => guid.Equals(windowContainerVM.Id)).FirstOrDefault();

            // The window is looked up by its Id; the first match is used.
            if (target == null)
            {
                canAdd = false;
            }
            else if (!target.IsSelected)
            {
                // ドラッグされたパネルは、選択アイテムじゃない
                canAdd = true;
            }
            else if (target.IsSelected)
            {
                // ドラッグされたパネルは、選択アイテムである&選択アイテムが１つ
                if (MaterialWindowViewModelList.Where(windowContainerVM => windowContainerVM.IsSelected && windowContainerVM.DesktopContainerVisibility == Visibility.Visible).Count() == 1)
                {
                    // 処理が動く
                    canAdd = true;
                }
            }
            // An unselected target is always accepted. A selected target is accepted only when it
            // is the single selected, visible window; e.g. dragging one of two selected visible
            // panels gives false.
            return canAdd;
        }
        #endregion

        /// <summary>
        /// スタックファイル作成イベント受信
        /// </summary>
        /// <param name="sender">送信側(エディタコントロール)からのパフォーマンスビューデータを含む「パフォーマンスビューEntity」</param>
        [CommunicationProxyAttribute(CommunicationKeyEnum.DRAG_TO_CABINET)]
        public void CreateSendStackFile(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.DRAG_TO_CABINET受信");

            // The as cast yields null for any other parameter type, and the info.Guid access below
            // then throws.
            var info = e.Parameter as DraggingStackfileInfo;

            // The type is set to Rk2Smart, so the smart-application check runs and the switch
            // below selects the Rk2Smart actions.
            OutputXmlType outputXmlType = OutputXmlType.Rk2Smart;
            if (outputXmlType == OutputXmlType.Rk2Smart)
            {
                // スマート用UMのXmlの場合、スマートアプリケーションが見つからない場合は終了
                if (Common.Library.External.ExternalAppHelper.CanSendToSmart() == false)
                {
                    // Without a reachable smart application the handler returns without a dialog
                    // or an indicator change.
                    return;
                }
            }

            // ドラッグされたパネルは、選択アイテムである&選択アイテムが２つ以上の時 処理ループ
            if (!IsSingleDragging(info.Guid))
            {
                // Dragging several selected panels only shows an informational dialog; no stack
                // file is created.
                logger.Info("複数のコンテンツ、クリップボードがドロップされた");
                Common.Library.MDCommonDialog.ShowDialog("SF_INFO_MULTIPLE_WINDOWCONTAINER_DROPPED", Common.Library.MDCommonDialog.DialogButtonType.Ok, result =>
                {
                    logger.Info("OP:OKボタン押下 [SF_INFO_MULTIPLE_WINDOWCONTAINER_DROPPED]");
                });
                return;
            }

            // スタックファイルの作成設定
            ConfigurationInformationOfStackfileExport configInfo = new ConfigurationInformationOfStackfileExport();

            // The XML path from the drag info tells the export actions where to write.
            configInfo.xmlPath = info.XmlPath;

            switch (outputXmlType)
            {
                case OutputXmlType.Rk2Smart:
                    // The material action and the XML action are run by the export for the dragged
                    // item.
                    configInfo.CreateStackfileMaterialAction = CreateRk2SmartStackFile;
                    configInfo.CreateXmlFileAction = CreateRk2SmartXmlFile;
                    break;
                case OutputXmlType.MagicDesktop:
                default:
                    configInfo.CreateStackfileMaterialAction = CreateMagicDesktopStackFile;
                    configInfo.CreateXmlFileAction = CreateMagicDesktopXmlFile;
                    break;
            }
            
            // Busyインジケータ設定・表示
            var indicator = _selmeTro.Common.Wpf.Manager.GlobalVariableManager.Instance.GetValue<BusyCountdownIndicatorEntity>(GlobalVariableKeyEnum.BUSY_INDICATOR);


            // スタックファイル作成
            SerialExecutor se = new SerialExecutor();

            CompleteEventHandler completeEventhandler = null;
            // The handler unsubscribes itself, shows the error when the executor reports an abort,
            // and always hides the busy indicator.
            completeEventhandler = (seSender, seEventArgs) =>
            {
                // 終了メッセージを送る
                se.Complete -= completeEventhandler;

                if (seEventArgs.IsAbort)
                {
                    //処理中断
                    logger.Debug("処理中断");
                    ShowOutputStackfileError(seEventArgs.AbortException);
                }
                else
                {
                    // 正常終了 
                    logger.Info("D&Dにてスタックファイル作成処理 終了");
                }

                indicator.IsBusyCountdownIndicator = false;
            };

            se.Complete += completeEventhandler;

            // Queues the material and XML output for the dragged item on the serial executor,
            // which raises Complete when done.
            OutputStackFileMaterialAndXML(info.Guid, se, configInfo);

            // コピー終了まで処理をループ
            while (IsBusyCountdownIndicator)
            {
                // Polls this view model's IsBusyCountdownIndicator every 100 ms while pumping the
                // UI, so the handler returns only after it becomes false.
                DisplayUtility.UpdateView();
                System.Threading.Thread.Sleep(100);
            }

        }
        #endregion

        #region パネル選択解除要請イベント受信部

        /// <summary>
        /// パネル選択解除要請イベント受信 
        /// </summary>
        [CommunicationProxyAttribute(CommunicationKeyEnum.UNSELECT_MATERIALS)]
        public void UnselectAllMaterials(object sender, MessageReceiveEventArgs e)
        {
            // Message entry point that only forwards to UnselectAll.
            UnselectAll();
        }

        #endregion

        #region 編集モード開始通知受信

        /// <summary>
        /// 編集モード開始通知受信
        /// </summary>
        [CommunicationProxyAttribute(CommunicationKeyEnum.EDITING_ON)]
        public void EditingOnHandler(object sender, MessageReceiveEventArgs e)
        {
            // A direct cast, so any other parameter type throws InvalidCastException.
            var data = (MaterialEditingRequestData)e.Parameter;

            // パネルが[編集中].に対応
            var material = MaterialWindowViewModelList.Where(o => o.Entity.GUID == data.GUID).FirstOrDefault();
            // Only file, PDF viewer and image viewer containers can enter editing. Any other type,
            // or no window with that GUID, sets no flag and never calls the success callback.
            if (material is FileContainerViewModel)
            {
                (material as FileContainerViewModel).IsEditing = true;
                // The callback runs only after IsEditing is set, so the requester sees the
                // container already in editing mode.
                data.CallbackAction(); // 成功時のコールバック呼び出し
            }
            else if (material is PDFViewerViewModel)
            {
                (material as PDFViewerViewModel).IsEditing = true;
                data.CallbackAction(); // 成功時のコールバック呼び出し
            }
            else if (material is ImageviewerContainerViewModel)
            {
                (material as ImageviewerContainerViewModel).IsEditing = true;
                data.CallbackAction(); // 成功時のコールバック呼び出し
            }
        }

        #endregion
        
    }
}
