/*
 * Handles the results of drag and drop on the main window: lists dropped onto the delete and
 * export areas, single dropped items such as groups, stack-file windows, PDF pages and file paths,
 * and the item position tracked during a drag. Multi-item drops arrive as DataObject lists whose
 * payload is read from the last format. The sender's element name chooses between two paths:
 * deletion, which is confirmed in a dialog and broadcast through CommunicationProxy, and export to
 * a user-chosen folder by copying files, writing RTF or composing images. UpdatePosition stores
 * dragItemPosition, which RecieveDroppedStackFileData later reads to place a window leaving a
 * stack. Several ICommandExecutor callbacks defer the writing of stack-file XML or file sets into
 * the entity's directory, end in DoComplete or DoAbort, and delete that directory on failure.
 * Loaded applies user settings and polls the MaterialLoaded flag until MaterialLoaded can run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Common.Library;
using Common.Library.Mvvm;
using Common.Library.Utility;
using Desktop.Models;
using Desktop.ViewModels.StackFile;
using Desktop.ViewModels.Windows;
using Desktop.ViewModels.WindowsListSort;
using Group.ViewModels;
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using _Application.Resource.Properties;
using Common.Library.External;
using log4net;
using TELDANEX.Raku2.Core.WaitDataFileEdit;
using Dorbetra.Common.Library;

namespace Desktop.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase, IDropDataReceivable, IDropListReceivable, IDropStackFileDataReceivable, IDragPositionChangedReceivable
    {
        #region 未使用メソッド

        /// <summary>
        /// マジックデスクトップ用XMLファイル作成
        /// </summary>
        /// <param name="host"></param>
        private void CreateMagicDesktopXmlFile(ICommandExecutor host)
        {
            // The serialization runs inside a TimerUtility.DelayAction callback with 100 as its
            // delay argument, so it happens after this method returns. The host learns the outcome
            // only through DoComplete or DoAbort inside the callback.
            TimerUtility.DelayAction(100, () =>
            {
                // Config and the StackfileEntity are read before the try block, so an invalid cast
                // of host.GetData() does not lead to DoAbort or to directory cleanup.
                EntityConfig config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config);
                StackfileEntity entity = (StackfileEntity)host.GetData();

                try
                {
                    string filename = config.OutputStackFilename;
                    // The serializer is bound to the entity's own working directory and the file
                    // name comes from config.OutputStackFilename, so the XML is written to
                    // entity.DirInfo plus OutputStackFilename.
                    EntityOutputStackfileSerializer serializer = new EntityOutputStackfileSerializer(entity.DirInfo.FullName);
                    List<EntityOutputStackfile> stacklist = new List<EntityOutputStackfile>();
                    // The root carries a one-element list that holds only this entity's Stackfile.
                    XmlOutputStackfileroot root = new XmlOutputStackfileroot();
                    stacklist.Add(entity.Stackfile);
                    root.List = stacklist;
                    // シリアライズ
                    serializer.SyncSerializer(root, filename);

                    host.DoComplete();
                }
                catch (Exception ex)
                {
                    // On any failure the entity's whole working directory is removed so no partial
                    // output remains. The error is then logged and the host is aborted with the
                    // exception.
                    IOHelper.DeleteLocalDirectory(entity.DirInfo.FullName);
                    logger.Error("シリアライズの失敗 [" + ex.Message + "]");
                    logger.Error(LastDirectoryFile.Instance().LastPath() + "ファイルを書き込めませんでした。処理を中断します。(CreateMagicDesktopXmlFile)");
                    LogUtility.OutputErrorVerboseLog(logger, ex);
                    host.DoAbort(ex);
                }
            });
        }

        /// <summary>
        /// マジックデスクトップ用XMLファイル作成とアプリ起動
        /// </summary>
        /// <param name="host"></param>
        private void CreateMagicDesktopXmlFileAndRunApp(ICommandExecutor host)
        {
            // Performs the same deferred serialization as CreateMagicDesktopXmlFile, then hands
            // the written file to SendStackFilesFinish.
            TimerUtility.DelayAction(100, () =>
            {
                EntityConfig config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config);
                string filename = config.OutputStackFilename;
                StackfileEntity entity = (StackfileEntity)host.GetData();

                try
                {
                    EntityOutputStackfileSerializer serializer = new EntityOutputStackfileSerializer(entity.DirInfo.FullName);
                    List<EntityOutputStackfile> stacklist = new List<EntityOutputStackfile>();
                    XmlOutputStackfileroot root = new XmlOutputStackfileroot();
                    stacklist.Add(entity.Stackfile);
                    root.List = stacklist;
                    // シリアライズ
                    serializer.SyncSerializer(root, filename);
                    // Rebuilds the full path of the file just written. It must match what
                    // SyncSerializer used, which is the entity directory plus OutputStackFilename.
                    string destFile = Path.Combine(entity.DirInfo.FullName, filename);
                    // SendStackFilesFinish runs before DoComplete, so if it throws, the host
                    // receives DoAbort and the directory is deleted instead.
                    SendStackFilesFinish(destFile);
                    host.DoComplete();
                }
                catch (Exception ex)
                {
                    IOHelper.DeleteLocalDirectory(entity.DirInfo.FullName);
                    logger.Error(LastDirectoryFile.Instance().LastPath() + "ファイルを書き込めませんでした。処理を中断します。(CreateMagicDesktopXmlFileAndRunApp)");
                    LogUtility.OutputErrorVerboseLog(logger, ex);
                    host.DoAbort(ex);
                }

                // Runs after both the success path and the failure path, so the view refreshes
                // either way.
                DisplayUtility.UpdateView();
            });
        }

        /// <summary>
        /// RK2 Smart 用ファイル群一括作成
        /// </summary>
        /// <param name="host">イベントハンドラの親となるViewModel</param>
        private void CreateRk2SmartStackFile(ICommandExecutor host)
        {
            // The indicator is fetched before scheduling, on the calling thread, and the callback
            // captures it to update its value later.
            BusyCountdownIndicatorEntity indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.BusyCountdownIndicator);
            TimerUtility.DelayAction(100, () =>
            {
                logger.Info("CreateRk2SmartStackFile Start");
                StackfileEntity entity = (StackfileEntity)host.GetData();

                try
                {
                    EntityMaterial destMaterial;
                    EntityUtility.StackFileExInfo stackFile;
                    // CreateStackFile produces the destination material and the stack-file extra
                    // info as out values. StoreMaterialFileName needs both, so these two calls
                    // must stay in this order.
                    EntityUtility.CreateStackFile(entity, out destMaterial, out stackFile);
                    EntityUtility.StoreMaterialFileName(entity, destMaterial, stackFile);

                    // プログレスバーの値をセット
                    indicator.CountdownIndicatorValue = entity.ExecIndex;

                    // The progress value set just above is entity.ExecIndex, taken directly with
                    // no scaling, and it is set before the host is told the step is complete.
                    host.DoComplete();
                }
                catch (Exception ex)
                {
                    // Failure deletes the entity directory along with any files CreateStackFile
                    // had already produced there.
                    IOHelper.DeleteLocalDirectory(entity.DirInfo.FullName);
                    logger.Error("ファイルを書き込めませんでした。処理を中断します。(CreateRk2SmartStackFile)");
                    LogUtility.OutputErrorVerboseLog(logger, ex);
                    host.DoAbort(ex);
                }

                DisplayUtility.UpdateView();
            });
        }

        /// <summary>
        /// RK2 Smart 用 XML ファイル出力.
        /// </summary>
        /// <param name="host">イベントハンドラの親となるViewModel</param>
        private void CreateRk2SmartXmlFile(ICommandExecutor host)
        {
            // Deferred like the other writers. EntityUtility.CreateRk2SmartXml builds the XML from
            // the stack file's Material, MaterialExtendInfo and Title and writes it into the
            // entity directory.
            TimerUtility.DelayAction(100, () =>
            {
                StackfileEntity entity = (StackfileEntity)host.GetData();

                try
                {
                    logger.Info("CreateRk2SmartXmlFile Start");

                    EntityConfig config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config);
                    string filename = config.OutputStackFilename;
                    EntityUtility.CreateRk2SmartXml(entity.Stackfile.Material, entity.Stackfile.MaterialExtendInfo, entity.Stackfile.Title, entity.DirInfo.FullName);
                    host.DoComplete();
                }
                catch (Exception ex)
                {
                    // Failure removes the entity directory, including anything CreateRk2SmartXml
                    // had written.
                    IOHelper.DeleteLocalDirectory(entity.DirInfo.FullName);
                    logger.Error(LastDirectoryFile.Instance().LastPath() + "ファイルを書き込めませんでした。処理を中断します。(CreateRk2SmartXmlFile)");
                    LogUtility.OutputErrorVerboseLog(logger, ex);
                    host.DoAbort(ex);
                }

                DisplayUtility.UpdateView();
            });
        }

        /// <summary>
        /// RK2 Smart 用 XML ファイル出力＆アプリ起動.
        /// </summary>
        /// <param name="host">イベントハンドラの親となるViewModel</param>
        private void CreateRk2SmartXmlFileAndRunApp(ICommandExecutor host)
        {
            // Writes the same XML as CreateRk2SmartXmlFile, then starts the external scan
            // application with it and removes the working directory.
            TimerUtility.DelayAction(100, () =>
            {
                StackfileEntity entity = (StackfileEntity)host.GetData();

                try
                {
                    logger.Info("CreateRk2SmartXmlFileAndRunApp Start");

                    EntityConfig config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config);
                    string filename = config.OutputStackFilename;

                    // XML ファイル作成
                    string xmlPath = EntityUtility.CreateRk2SmartXml(entity.Stackfile.Material, entity.Stackfile.MaterialExtendInfo, entity.Stackfile.Title, entity.DirInfo.FullName);

                    // RakuRakuスキャンものを起動
                    CallScanToRaku2(ExternalAppHelper.ConstructCommand(xmlPath));

                    // v2.0 対応
                    IOHelper.DeleteLocalDirectory(entity.DirInfo.FullName);

                    // The external application is started with a command built from the returned
                    // XML path. The working directory is then deleted on this success path as
                    // well, so the host must not expect entity.DirInfo to exist after DoComplete.
                    host.DoComplete();
                }
                catch (Exception ex)
                {
                    // A failure at any step, including the launch, deletes the directory here too.
                    // If the success-path deletion itself threw, this runs a second deletion on
                    // the same directory.
                    IOHelper.DeleteLocalDirectory(entity.DirInfo.FullName);
                    logger.Error(LastDirectoryFile.Instance().LastPath() + "ファイルを書き込めませんでした。処理を中断します。(CreateRk2SmartXmlFileAndRunApp)");
                    LogUtility.OutputErrorVerboseLog(logger, ex);
                    host.DoAbort(ex);
                }
            });
        }
        #endregion

        /// <summary>
        /// ドラッグアイテムの座標を更新
        /// </summary>
        /// <param name="cursorPosition">カーソルのワークスペースの座標</param>
        /// <param name="dragItemPosition">ワークスペースの座標</param>
        /// <param name="dragItem">ドラッグ中のアイテム</param>
        public void UpdatePosition(Point cursorPosition, Point dragItemPosition, object dragItem)
        {
            // Only the item's workspace position is kept; cursorPosition and dragItem are ignored.
            // RecieveDroppedStackFileData uses the stored value to place a window dropped out of a
            // stack, and treats (0,0) there as no recorded position.
            this.dragItemPosition = dragItemPosition;
        }

        /// <summary>
        /// 複数選択でドロップされた際に呼び出される
        /// </summary>
        /// <param name="droppedList">ドロップされた資料分離IndexUIDリスト</param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void RecieveDroppedList(List<DataObject> droppedList, object sender, DragEventArgs e)
        {
            logger.Info(this.ToString() + "：RecieveDroppedList()");
            // The drop target is identified by the Name of the sender, which must be a
            // FrameworkElement. Names other than DeleteArea and ExportArea fall through with no
            // action and leave the list untouched.
            string name = ((FrameworkElement)sender).Name;

            if (name.Equals("DeleteArea"))
            {
                // Deletion goes ahead only when CheckMaterial returns true. That means at least
                // one dropped item is an image, PDF, memo, stack file or file that is not a
                // multi-page file. Otherwise no dialog is shown and the list is not cleared.
                if (CheckMaterial(droppedList))
                {
                    // The result arrives through the dialog callback, so the list is cleared
                    // inside that callback on both OK and Cancel, after DoDeleteMaterial has read
                    // it.
                    MDCommonDialog.ShowDialog("M00008", MDCommonDialog.DialogButtonType.OKCancel, (result) =>
                    {
                        if (result == DialogButtonEnum.Ok)
                        {
                            logger.Info("OP:OKボタン押下 [M00008]");
                            DoDeleteMaterial(droppedList);
                        }
                        else
                        {
                            logger.Info("OP:Cancelボタン押下 [M00008]");
                        }
                        droppedList.Clear();
                        droppedList.TrimExcess();
                    }, null);
                }
            }
            else if (name.Equals("ExportArea"))
            {
                // Export uses the same CheckMaterial gate as deletion, but here the list is
                // cleared afterwards whether or not anything was exported.
                if (CheckMaterial(droppedList))
                {
                    DoExportMaterial(droppedList);
                }
                droppedList.Clear();
                droppedList.TrimExcess();
            }
        }

        /// <summary>
        /// ドロップされた資料をエクスポート
        /// </summary>
        /// <param name="droppedList">ドロップされた資料分離IndexUIDリスト</param>
        private void DoExportMaterial(List<DataObject> droppedList)
        {
            // Returns early for an empty list, or when no item can be exported, before any folder
            // dialog is shown.
            if (droppedList.Count == 0 || !ExistsExportableMaterials(droppedList))
            {
                return;
            }

            object[] exportpaths = null;
            string[] errors = null;
            string savepath = null;
            try
            {

                // A cancelled folder dialog yields null, and then nothing is saved or exported.
                savepath = GetExportPath();
                if (!string.IsNullOrEmpty(savepath))
                {
                    // 表示中のメモの本文を素材情報へ保存してから書き出す
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);
                    // ExportMaterials fills exportpaths and errors only when it finishes; if it
                    // throws, both stay null.
                    ExportMaterials(droppedList, savepath, ref exportpaths, ref errors);
                    // The titles of failed items are joined into a single dialog argument by
                    // CreateStringForMessage.
                    if (errors != null && errors.Length > 0)
                    {
                        MDCommonDialog.ShowDialog("W00027", MDCommonDialog.DialogButtonType.Ok, (result) =>
                        {
                            // do nothing
                        }, CreateStringForMessage(errors));
                    }
                    // The chosen folder is passed to Process.Start only when at least one file or
                    // stack folder was written. Successes and errors can both occur in one export.
                    if (exportpaths != null && exportpaths.Length > 0)
                    {
                        Process.Start(savepath);
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access and I/O failures end the whole export and show E00042 with the target
                // folder. This includes the IOException thrown for a memo that has no document.
                // Items already copied stay on disk.
                logger.Error("エクスポートファイル出力失敗", ex);
                MDCommonDialog.ShowDialog("E00042", MDCommonDialog.DialogButtonType.Ok, (result) =>
                {
                    // do nothing
                }, new string[] { savepath });
            }
            catch (IOException ex)
            {
                // Handled in the same way as the access failure above, with the same message and
                // argument.
                logger.Error("エクスポートファイル出力失敗", ex);
                MDCommonDialog.ShowDialog("E00042", MDCommonDialog.DialogButtonType.Ok, (result) =>
                {
                    // do nothing
                }, new string[] { savepath });
            }
        }

        /// <summary>
        /// メッセージでの表示用に文字列を作成
        /// </summary>
        /// <param name="erros">エラー一覧</param>
        /// <returns>エラー一覧</returns>
        private string[] CreateStringForMessage(string[] erros)
        {
            // Each error is followed by Environment.NewLine, and all of them are packed into one
            // string. For example, {"A","B"} becomes a one-element array holding "A", a newline,
            // "B" and a newline, so the dialog receives them as one format argument.
            StringBuilder result = new StringBuilder();
            foreach (string erro in erros)
            {
                result.Append(erro);
                result.Append(Environment.NewLine);
            }
            return new string[] { result.ToString() };
        }

        /// <summary>
        /// エクスポート可能な資料あるか？
        /// </summary>
        /// <param name="items">ドロップされた資料分離IndexUIDリスト</param>
        /// <returns>
        /// true:あり
        /// false:なし
        /// </returns>
        private bool ExistsExportableMaterials(List<DataObject> items)
        {
            // Stops at the first item that counts as exportable.
            foreach (var item in items)
            {
                string[] formats = item.GetFormats();
                // The payload is read from the last format that GetFormats reports.
                // ExportMaterials, CheckMaterial and DoDeleteMaterial use the same convention.
                object data = item.GetData(formats[formats.Length - 1]);

                WindowContainerViewModel vm = data as WindowContainerViewModel;
                if (vm != null)
                {
                    if (vm is StackfileContainerViewModel)
                    {
                        StackfileContainerViewModel stackVM = vm as StackfileContainerViewModel;
                        // A stack-file window counts only when it holds more than one file. With
                        // one file or none it is not exportable, and ExportMaterials skips it as
                        // well.
                        if (stackVM.StackFiles.Count > 1)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Any other WindowContainerViewModel counts as exportable, even if
                        // ExportMaterials has no branch for its type.
                        return true;
                    }
                }
            }
            // Reached when no item counted, including items whose payload is not a
            // WindowContainerViewModel.
            return false;
        }

        /// <summary>
        /// エクスポートディレクトリ取得
        /// </summary>
        /// <returns></returns>
        private string GetExportPath()
        {
            // Uses the Windows Forms folder picker, rooted at the desktop with the user's
            // documents folder preselected. The description text comes from resource message
            // M00009.
            System.Windows.Forms.FolderBrowserDialog browsdialog = new System.Windows.Forms.FolderBrowserDialog();
            browsdialog.RootFolder = System.Environment.SpecialFolder.Desktop;
            browsdialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            browsdialog.Description = GetResouceMessage("M00009"); ;
            System.Windows.Forms.DialogResult dialogresult = browsdialog.ShowDialog();
            if (dialogresult == System.Windows.Forms.DialogResult.OK)
            {
                return browsdialog.SelectedPath;
            }
            // Null signals a cancel or any other result than OK.
            return null;
        }

        /// <summary>
        /// 資料のエクスポート
        /// </summary>
        /// <param name="droppedList">ドロップされた資料分離IndexUIDリスト</param>
        /// <param name="savepath">出力パス</param>
        /// <param name="exportpaths">成功した場合の出力パス</param>
        /// <param name="errors">失敗した場合の資料IndexUIDリスト</param>
        private void ExportMaterials(List<DataObject> droppedList, string savepath, ref object[] exportpaths, ref string[] errors)
        {
            // Successes collect both file path strings and DirectoryInfo objects for stack
            // folders, which is why the output array is object[].
            List<object> tmpexportpaths = new List<object>();
            List<string> tmperrors = new List<string>();

            DirectoryInfo dir = new DirectoryInfo(savepath);

            foreach (var item in droppedList)
            {
                string[] formats = item.GetFormats();
                object data = item.GetData(formats[formats.Length - 1]);

                var vm = data as WindowContainerViewModel;

                // PDF and generic file windows copy from Entity.FileFilename, images from
                // Entity.ImageFilename, and memos are written as RTF. A null result records the
                // item's TitleString as an error.
                if (vm is PDFViewerViewModel || vm is FileContainerViewModel)
                {
                    var path = CopySource(dir, vm, vm.Entity.FileFilename);
                    if (path != null)
                    {
                        tmpexportpaths.Add(path);
                    }
                    else
                    {
                        tmperrors.Add(vm.Entity.TitleString);
                    }

                }
                else if (vm is ImageviewerContainerViewModel)
                {
                    var path = CopySource(dir, vm, vm.Entity.ImageFilename);
                    if (path != null)
                    {
                        tmpexportpaths.Add(path);
                    }
                    else
                    {
                        tmperrors.Add(vm.Entity.TitleString);
                    }
                }
                else if (vm is MemopadContainerViewModel)
                {
                    var mvm = vm as MemopadContainerViewModel;
                    var path = CopySource(dir, mvm);
                    if (path != null)
                    {
                        tmpexportpaths.Add(path);
                    }
                    else
                    {
                        tmperrors.Add(vm.Entity.TitleString);
                    }
                }
                else if (vm is StackfileContainerViewModel)
                {
                    var svm = vm as StackfileContainerViewModel;
                    ObservableCollection<WindowContainerViewModel> stackFiles = svm.StackFiles;
                    // Stack files with one entry or none are skipped, with neither a path nor an
                    // error recorded.
                    if (stackFiles.Count > 1)
                    {
                        string title = svm.Title;
                        // The title is sanitized in place by CheckValidFileName before it becomes
                        // a folder name under the export directory.
                        FileUtility.CheckValidFileName(ref title);
                        // IOHelper.CreateFolderOfSetNameEx supplies the subfolder, and every child
                        // of the stack is written into it rather than into the chosen folder.
                        DirectoryInfo subDir = IOHelper.CreateFolderOfSetNameEx(Path.Combine(dir.FullName, title));

                        foreach (var subfileItem in stackFiles)
                        {
                            if (subfileItem is PDFViewerViewModel || subfileItem is FileContainerViewModel)
                            {
                                var path = CopySource(subDir, subfileItem, subfileItem.Entity.FileFilename);
                                if (path == null)
                                {
                                    tmperrors.Add(subfileItem.Entity.TitleString);
                                }
                            }
                            else if (subfileItem is ImageviewerContainerViewModel)
                            {
                                var path = CopySource(subDir, subfileItem, subfileItem.Entity.ImageFilename);
                                if (path == null)
                                {
                                    tmperrors.Add(subfileItem.Entity.TitleString);
                                }
                            }
                            else if (subfileItem is MemopadContainerViewModel)
                            {
                                var path = CopySource(subDir, subfileItem);
                                if (path == null)
                                {
                                    tmperrors.Add(subfileItem.Entity.TitleString);
                                }
                            }
                        }
                        // The subfolder is recorded as a success even when some or all of its
                        // children failed. Those failures still appear in the errors list.
                        tmpexportpaths.Add(subDir);
                    }
                }

            }
            // Results are handed back only here, after the loop completes.
            exportpaths = tmpexportpaths.ToArray();
            errors = tmperrors.ToArray();

        }

        /// <summary>
        /// 資料のファイルコピー
        /// </summary>
        /// <param name="dirInfo">エクスポート先ディレクトリ</param>
        /// <param name="wcVM">資料ウィンドウビュー</param>
        /// <param name="srcpath">資料パス</param>
        /// <returns>成功：ファイルパス 失敗：null</returns>
        private string CopySource(DirectoryInfo dirInfo, WindowContainerViewModel wcVM, string srcpath = null)
        {
            // Memos ignore srcpath. The RTF is built from the memo's FlowDocument, found by GUID
            // in MaterialWindowViewModelList, and the sanitized title becomes the file name.
            if (wcVM is MemopadContainerViewModel)
            {
                MemopadContainerViewModel mVM = wcVM as MemopadContainerViewModel;
                RtfEntity rtfentity = new RtfEntity();
                string filename = mVM.Entity.TitleString;
                FileUtility.CheckValidFileName(ref filename);
                rtfentity.Filename = filename;
                rtfentity.Entity = mVM.Entity;
                rtfentity.MemoObject = GetFlowDocument(MaterialWindowViewModelList, mVM.Entity.GUID);
                if (rtfentity.MemoObject == null)
                {
                    // A memo with no document raises IOException. This ends the whole export in
                    // DoExportMaterial instead of adding an error entry.
                    throw new IOException();
                }
                rtfentity.OutDirInfo = dirInfo;
                // Returns the path that EntityUtility.CreateRtf reports for the written file.
                string path = EntityUtility.CreateRtf(rtfentity);
                return path;
            }
            if (wcVM is PDFViewerViewModel || wcVM is FileContainerViewModel)
            {
                // A missing source file returns null, so the caller records an error instead of
                // throwing.
                if (!File.Exists(srcpath))
                {
                    return null;
                }
                // The target name is built from the window title and the source extension through
                // FileUtility.GetUniquePath. A null result also counts as a failure.
                string outpath = FileUtility.GetUniquePath(dirInfo, wcVM.Title, Path.GetExtension(srcpath));
                if (outpath == null)
                {
                    return null;
                }
                IOHelper.CopyFile(srcpath, outpath, false);
                return outpath;
            }

            // 画像
            if (!File.Exists(srcpath))
            {
                // Any window that is not a memo, PDF or file is handled as an image from here on,
                // with the same missing-source and unique-path checks.
                return null;
            }
            string path1 = FileUtility.GetUniquePath(dirInfo, wcVM.Title, Path.GetExtension(srcpath));
            if (path1 == null)
            {
                return null;
            }
            //書き込みOFFの場合
            if (wcVM.Entity.Stroke.Count > 0 || EntityUtility.IsRk2SmartUnSupportFile(wcVM.Entity.ImageFilename))
            {
                // Images that carry ink strokes, or whose file
                // EntityUtility.IsRk2SmartUnSupportFile flags, are re-rendered with the strokes
                // composed in instead of being copied.
                int width = GetOriginalWidth(this.materialWindowViewModelList, wcVM.Entity.GUID);
                // A width of 0 from GetOriginalWidth falls back to config.ImageViewerImageSizeMax.
                if (width == 0)
                {
                    EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;
                    width = config.ImageViewerImageSizeMax;
                }

                ImageUtility.SaveComposeImage(wcVM.Entity.ImageFilename, wcVM.Entity.Stroke, width, path1);
            }
            else
            {
                // Otherwise the original image file is copied unchanged.
                IOHelper.CopyFile(srcpath, path1, false);
            }
            return path1;
        }

        /// <summary>
        /// データを受け取る
        /// </summary>
        /// <param name="droppedData">ドロップされた資料のIndexUID</param>
        public bool RecieveDroppedData(object droppedData)
        {
            logger.Info(this.ToString() + "：RecieveDroppedData()");

            // Only group items are acted on here. A dropped group goes to ConfirmDeleteGroup, and
            // every other payload is ignored.
            if (droppedData is IMDDragItem)
            {
                IMDDragItem item = droppedData as IMDDragItem;
                if (item.ItemType == MDDragItemType.Group)
                {
                    GroupItemViewModel vm = droppedData as GroupItemViewModel;
                    ConfirmDeleteGroup(vm);
                }
            }
            // Reports true whether or not the data was handled.
            return true;
        }

        /// <summary>
        /// スタックファイルのデータを受け取る
        /// </summary>
        /// <param name="droppedData">ドロップされたデータ</param>
        public bool RecieveDroppedStackFileData(object droppedData)
        {
            logger.Info(this.ToString() + "：RecieveDroppedStackFileData()");
            var wnVM = droppedData as WindowContainerViewModel;

            //スタックファイル
            if (wnVM != null && wnVM.Entity.Stackin)
            {
                // For a window that belongs to a stack, the content title display is turned off
                // first.
                wnVM.IsEnabledDisplayContentTitle = false;
                bool reDrop = false;
                var wcVM = droppedData as WindowContainerViewModel;
                if (wcVM != null)
                {
                    IDropStackFileWindow dropWindow = wcVM;
                    // IsDrop is read and then reset to false, so each drop consumes the flag. When
                    // it was already false, the window is treated as coming from outside the
                    // material list and is repositioned.
                    if (!dropWindow.IsDrop) reDrop = true;
                    dropWindow.IsDrop = false;
                    wcVM.IsSelected = false;
                }
                else
                {
                    reDrop = true;
                }

                //資料リスト以外からの移動(メモパッド、ファイル)
                if (reDrop)
                {
                    //座標が変更されていない場合 = 取得できていない
                    if (this.dragItemPosition.X == 0 && this.dragItemPosition.Y == 0)
                    {
                        //ウィンドウサイズでドロップ先から取得
                        var workspaceSize = (Size)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.WorkspaceSize);
                        //ウィンドウサイズの半分＝キャンバスの中心 - ドロップアイテムのサイズの半分
                        wnVM.X = (workspaceSize.Width / 2) - (wnVM.Width / 2);
                        // Example: a 1920 by 1080 workspace and a 400 by 300 window give X = 960 -
                        // 200 = 760 and Y = 540 - 150 = 390. A real drop at exactly (0,0) is also
                        // treated as having no position and is centred.
                        wnVM.Y = (workspaceSize.Height / 2) - (wnVM.Height / 2);
                    }
                    else
                    {
                        // Otherwise the position captured by UpdatePosition during the drag is
                        // used directly, and StackFileLeave is then posted with the window.
                        wnVM.X = this.dragItemPosition.X;
                        wnVM.Y = this.dragItemPosition.Y;
                    }
                    //宛先座標移動
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.StackFileLeave, wnVM);
                }
            }
            else if (droppedData is List<DataObject>)
            {
                //処理なし
            }
            else if (droppedData is FileContainerViewModel)
            {
                var fileVM = droppedData as FileContainerViewModel;
                // Only files with IsSupportPDF start an import; other file windows are ignored.
                if (fileVM.Entity.IsSupportPDF)
                {
                    //資料分離
                    var bodyVM = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.BusyCountdownIndicator);
                    bodyVM.CountdownIndicatorMessage = Resource.P00001;
                    // One page is imported, so the countdown shows 1 of 1.
                    bodyVM.CountdownIndicatorValue = 1;
                    bodyVM.CountdownIndicatorMaximum = 1;
                    bodyVM.IsBusyCountdownIndicator = true;
                    // Page numbers are 1-based: PageIndex 2 becomes ImportPageNumber 3, with a
                    // title such as "Report(3)".
                    FilesImportData importData = new FilesImportData
                    {
                        FilePaths = new List<string> { fileVM.Entity.FileFilename },
                        Indicator = bodyVM,
                        ImportSourceType = ImportSourceTypeEnum.FromAttached,
                        ImportPageNumber = fileVM.PageIndex + 1,
                        Titles = new List<string>{string.Format("{0}({1})", fileVM.Title, fileVM.PageIndex + 1)}
                    };
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ConvertFile, importData);
                }
            }
            else if (droppedData is string[])
            {
                var files = droppedData as string[];
                // A null or empty array does nothing.
                if (files != null && files.Length > 0)
                {
                    //メッセージとインジケータの表示をセット
                    var bodyVM = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.BusyCountdownIndicator);
                    bodyVM.CountdownIndicatorMessage = Resource.P00001;
                    bodyVM.CountdownIndicatorValue = 1;
                    // The indicator starts at 1, with a maximum equal to the number of files.
                    bodyVM.CountdownIndicatorMaximum = files.Length;
                    bodyVM.IsBusyCountdownIndicator = true;

                    // Titles are the file names without extension, in the same order as FilePaths;
                    // for example, "scan.pdf" becomes "scan".
                    var titles = new List<string>();
                    foreach (var path in files)
                    {
                        titles.Add(Path.GetFileNameWithoutExtension(path));
                    }
                    FilesImportData importData = new FilesImportData
                    {
                        FilePaths = new List<string>(files),
                        Indicator = bodyVM,
                        ImportSourceType = ImportSourceTypeEnum.FromFilesByDD,
                        Titles = titles
                    };
                    // This method only posts the request; the import itself runs wherever
                    // ConvertFile is handled.
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ConvertFile, importData);
                }
            }

            // Returns true for every kind of payload, including ones that matched no branch.
            return true;
        }

        /// <summary>
        /// 削除可能な資料かチェック
        /// </summary>
        /// <param name="droppedList">ドロップされた資料分離IndexUIDリスト</param>
        /// <returns>
        /// true:エラーあり
        /// false:エラーなし
        /// </returns>
        private bool CheckMaterial(List<DataObject> droppedList)
        {
            // Returns true as soon as it finds one item of a material type that is not a
            // FileContainerViewModel with IsSupportPDF. Callers treat true as permission to delete
            // or export.
            bool error = false;
            foreach (var item in droppedList)
            {
                string[] formats = item.GetFormats();
                object data = item.GetData(formats[formats.Length - 1]);

                var dragItem = data as IMDDragItem;
                if (dragItem != null)
                {
                    if (dragItem.ItemType == MDDragItemType.Image || dragItem.ItemType == MDDragItemType.PDF ||
                        dragItem.ItemType == MDDragItemType.Memo || dragItem.ItemType == MDDragItemType.StackFile ||
                        dragItem.ItemType == MDDragItemType.FILE)
                    {
                        var fileViewModel = data as FileContainerViewModel;
                        // Multi-page files are skipped by this check, so a list that holds only
                        // such files returns false.
                        if (fileViewModel != null && fileViewModel.IsSupportPDF)
                        {
                            //mutipage file, dosen't check
                        }
                        else
                        {
                            error = true;
                            break;
                        }
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// 資料を削除
        /// </summary>
        /// <param name="droppedList">ドロップされた資料分離IndexUIDリスト</param>
        private void DoDeleteMaterial(List<DataObject> droppedList)
        {
            MaterialDeleteNotificationData materialDeleteNotificationData = new MaterialDeleteNotificationData() { MaterialIdList = new List<string>() };
            foreach (var item in droppedList)
            {
                string[] formats = item.GetFormats();
                object data = item.GetData(formats[formats.Length - 1]);

                var vm = data as WindowContainerViewModel;
                if (vm != null)
                {
                    // Each window contributes its own Id. Stack files also add the IDs in
                    // Entity.MaterialList.MaterialID, so their children are deleted with the
                    // stack.
                    materialDeleteNotificationData.MaterialIdList.Add(vm.Id);

                    if (vm.Entity.MaterialType == EntityMaterial.MaterialTypes.StackFile)
                    {
                        materialDeleteNotificationData.MaterialIdList.AddRange(vm.Entity.MaterialList.MaterialID);
                    }
                }
            }

            // The notification with the ID list is posted before the list is cleared and before
            // MaterialDelete, which carries no payload.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MaterialDeleteNotification, materialDeleteNotificationData);

            droppedList.Clear();
            droppedList.TrimExcess();
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MaterialDelete);
        }

        /// <summary>
        /// ローデッド処理
        /// </summary>
        /// <param name="parameter">渡すパラメータ</param>
        public void Loaded(string parameter)
        {
            // Applies the user's background colour and sort settings from the global UserConfig.
            var userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfig) as EntityUserConfig;
            this.BackgroundColor = new SolidColorBrush(userConfig.BackGroundColor);
            // A new sort dialog view model is created each time Loaded runs.
            WindowsListEditSortMiniDialogViewModel = new WindowsListEditSortMiniDialogViewModel();
            {
                this.SetWindowsListSortDescription();
                this.SortPropertyNameForIcon = userConfig.SortPropertyName;
            }
            // ここでLoadedにしておかないと、ScrollViewerのスクロールができなくなる。
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MaterialLoaded, false);
            // Polls MaterialLoadedInterval through TimerUtility.IntervalAction with 10 as its
            // interval argument, and passes back its boolean result on each tick.
            TimerUtility.IntervalAction(10, () =>
            {
                return MaterialLoadedInterval();
            });
        }

        /// <summary>
        /// MaterialLoaded前処理
        /// </summary>
        /// <returns></returns>
        private bool MaterialLoadedInterval()
        {
            // Returns true while the global MaterialLoaded flag is false. Once the flag is true,
            // it calls MaterialLoaded and returns false.
            bool materialLoaded = (bool)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MaterialLoaded);
            if (!materialLoaded)
            {
                return true;
            }

            MaterialLoaded();
            return false;
        }
    }
}
