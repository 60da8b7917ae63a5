/*
 * Keeps the main window's material list in step with what is saved, through handlers that
 * CommunicationProxy message keys select. Converting a file material swaps its viewer view model
 * for the file container it holds. Deleting materials removes their files and folders, retrying on
 * I/O errors. Both then post SAVE_MATERIAL_DATA, whose handler exports every material, re-renders
 * memopad documents that still point at a default inner image path, and serializes the list
 * through the model. Stack file export queues one action per material and a final XML action on a
 * SerialExecutor; its Complete handler reports aborts and clears the busy indicator shared through
 * GlobalVariableManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Common.Library;
using Common.Library.External;
using Common.Library.Mvvm;
using Common.Library.Utility;
using Desktop.Models;
using Desktop.ViewModels.StackFile;
using Desktop.ViewModels.Windows;
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using log4net;
using _Application.Resource.Properties;

namespace Desktop.ViewModels
{
    /// <summary>
    /// メインウィンドウのViewModelクラス。
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IDropDataReceivable, IDropListReceivable, IDropStackFileDataReceivable, IDragPositionChangedReceivable
    {
        /// <summary>
        /// 素材変換処理
        /// </summary>
        /// <param name="sender">引数説明</param>
        /// <param name="e">引数説明</param>
        [CommunicationProxy(CommunicationKeyEnum.MATERIAL_CONVERT_REQUEST)]
        public void ConvertMaterialHandler(object sender, MessageReceiveEventArgs e)
        {
            // e.Parameter is cast without a check, so it must be a WindowContainerViewModel or the
            // cast throws; only FileContainerViewModel parameters lead to any work.
            WindowContainerViewModel windowVM = (WindowContainerViewModel)e.Parameter;
            if (windowVM is FileContainerViewModel)
            {
                //ファイル素材の場合
                PDFViewerViewModel viewerVM = (PDFViewerViewModel)materialWindowViewModelList.Where(o => o.Entity.GUID == windowVM.Entity.GUID).FirstOrDefault();
                // A material with the same GUID must exist in materialWindowViewModelList and be a
                // PDFViewerViewModel; otherwise the cast throws, or FirstOrDefault returns null
                // and this call throws.
                viewerVM.DeleteCache();
                viewerVM.DeleteRawData();
                // The file container already held by the viewer takes its place, so the same
                // object gets the viewer's z-order, position, groups and entity fields below.
                FileContainerViewModel fileVM = viewerVM.FileContainerVM;
                //画像化できないのでfalseに変更。
                fileVM.IsInViewer = false;
                fileVM.ZIndex = viewerVM.ZIndex;
                fileVM.IsSupportPDF = false;

                // Position comes from the viewer, but the size comes from the config entity, so
                // the converted window opens at the configured file container size.
                fileVM.X = viewerVM.X;
                fileVM.Y = viewerVM.Y;
                EntityConfig configEntity = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MATERIAL_CONFIG) as EntityConfig;
                fileVM.Width = configEntity.FileContainerWindowWidth;
                fileVM.Height = configEntity.FileContainerWindowHeight;

                // X and Y are truncated to int and the size is fixed at 300x200, whatever Width
                // and Height were set above; for example, X = 120.7 gives a rectangle at 120.
                fileVM.Entity.DisplayArrange = new System.Drawing.Rectangle((int)viewerVM.X, (int)viewerVM.Y, 300, 200);
                // Groups are appended to the file container's list, so any groups it already had
                // stay alongside the viewer's.
                foreach (GroupListContainerViewModel groupListVM in viewerVM.GroupListViewModelList)
                {
                    fileVM.GroupListViewModelList.Add(groupListVM);
                }
                fileVM.Entity.CreateDate = viewerVM.Entity.CreateDate;
                fileVM.Entity.EditDate = viewerVM.Entity.EditDate;
                fileVM.Entity.FileFilename = viewerVM.Entity.FileFilename;
                fileVM.Entity.Select = viewerVM.Entity.Select;
                fileVM.Entity.Title = viewerVM.Entity.Title;
                fileVM.Entity.TitleString = viewerVM.Entity.TitleString;
                fileVM.Entity.UpdateDate = viewerVM.Entity.UpdateDate;
                fileVM.LayoutRoot = this.LayoutRoot;
                // The viewer leaves the showing list and the material list, and the file container
                // is added at the end of the material list, which is what the save posted below
                // exports.
                MaterialWindowShowingViewModelList.Remove(viewerVM);
                //素材情報を保存
                MaterialWindowViewModelList.Remove(viewerVM);
                MaterialWindowViewModelList.Add(fileVM);

                //ウィンドウ表示順序を保存
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);
                // The material save is posted first and the window arrangement save second.
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.WINDOW_ARRANGE_SAVE_REQUEST);
            }
        }

        /// <summary>
        /// 素材情報保存処理。
        /// </summary>
        /// <param name="sender">引数説明</param>
        /// <param name="e">引数説明</param>
        [CommunicationProxy(CommunicationKeyEnum.SAVE_MATERIAL_DATA)]
        public void SaveMaterialMessageHandler(object sender, MessageReceiveEventArgs e)
        {
            // Runs whenever SAVE_MATERIAL_DATA is posted, including from the convert, rescue and
            // delete handlers in this class.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.SAVE_MATERIAL_DATA受信");
            logger.Info("素材情報保存処理");
            EntityConfig config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MATERIAL_CONFIG);
            // The memopad maximum image size bounds both width and height, so images are shrunk to
            // fit a square.
            System.Windows.Size defaultSize = new Size(config.MemopadImageSizeMax, config.MemopadImageSizeMax);
            // The exported entities are collected first; entries changed in the loop below are the
            // ones handed to the serializer.
            List<EntityMaterial> _list = this.MaterialWindowViewModelList.Select(o => o.Export).ToList();
            
            //インナー画像ファイルの画像サイズダウンと再生成処理と
            //メモパッドのドキュメントを更新してから書き出し
            foreach (var item in _list)
            {
                // Only memopads whose XAML still contains the literal UriSource="./Image1.png" are
                // rebuilt; IndexOf returns -1 when the text is absent.
                if (item.MaterialType == EntityMaterial.MaterialTypes.Memopad && item.MemoDocumentString.IndexOf("UriSource=\"./Image1.png\"") != -1)
                {
                    logger.Warn("無変換デフォルトパスを検知");
                    // The live view model is found by GUID so that its displayed FlowDocument, not
                    // the exported string, is what gets resized and saved.
                    MemopadContainerViewModel materialVM = (MemopadContainerViewModel)this.MaterialWindowViewModelList.Where(o => o.Entity.GUID == item.GUID).FirstOrDefault();
                    // Images are shrunk first, inner pictures are then saved under the material
                    // GUID, and the XAML string is regenerated last, so it reflects both earlier
                    // steps.
                    FlowDocumentUtility.DownSizedImage(materialVM.DisplayMemoDocument, defaultSize);
                    EntityUtility.FlowDocumentInnerPictureFileSave(materialVM.DisplayMemoDocument, materialVM.Entity.GUID);
                    item.MemoDocumentString = FlowDocumentUtility.GetXamlString(materialVM.DisplayMemoDocument);
                }
            }
            
            // The whole list is written, unchanged entries included.
            model.Serializer(_list);
        }

        /// <summary>
        /// 保存失敗ファイルを補正保存するメッセージ処理
        /// </summary>
        /// <param name="sender">引数説明</param>
        /// <param name="e">引数説明</param>
        [CommunicationProxy(CommunicationKeyEnum.SERIALIZER_RESTORE_SAVE_REQUEST)]
        public void SerializeRestoreMessageHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.SERIALIZER_RESTORE_SAVE_REQUEST受信");
            // Materials and user config are re-saved only when the model reports an earlier
            // serialize error for each; the two checks are independent.
            if (model.IsSerializeError())
            {
                model.Serializer(this.MaterialWindowViewModelList.Select(o => o.Export).ToList());
            }
            if (model.IsUserConfigSerializeError())
            {
                model.UserSerializer((EntityUserConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG));
            }
        }

        /// <summary>
        /// 素材がウィンドウ外に行ったら戻ってくる処理。
        /// </summary>
        /// <param name="sender">引数説明</param>
        /// <param name="e">引数説明</param>
        [CommunicationProxy(CommunicationKeyEnum.MATERIAL_OUTSIDE_RESCUE_REQUEST)]
        public void MaterialOutsideRescueHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.MATERIAL_OUTSIDE_RESCUE_REQUEST受信");
            // The parameter must be a boxed System.Drawing.Rectangle.
            var rect = (System.Drawing.Rectangle)e.Parameter;
            var shrinkRect = rect;
            // Inflate with negative values shrinks each side by 50; a 1000x800 rectangle at 0,0
            // becomes 900x700 at 50,50.
            shrinkRect.Inflate(-50, -50);
            int positionSet = 0;
            bool isHit = false;
            foreach (var material in this.MaterialWindowViewModelList)
            {
                // A material is rescued only when its DisplayArrange has no overlap with the
                // shrunken rectangle.
                if (!(shrinkRect.Contains(material.Entity.DisplayArrange) || shrinkRect.IntersectsWith(material.Entity.DisplayArrange)))
                {
                    double interval = 30; //間隔(px)
                    // The centre uses only Width and Height of the rectangle, not its X and Y, and
                    // both halves use integer division: a width of 301 halves to 150.
                    double centerX = rect.Width / 2 - material.Entity.DisplayArrange.Width / 2;
                    double centerY = rect.Height / 2 - material.Entity.DisplayArrange.Height / 2;
                    // positionSet / 10 selects one of three rows of ten and positionSet % 10 steps
                    // 30 px down and right. For a 1000x800 rectangle and a 300x200 material,
                    // centerX = 350 and centerY = 300; slot 0 gives 230, 270, and slot 10 gives
                    // 260, 240.
                    double nextX = centerX - (2.5 * interval + (1.5 - (positionSet / 10) * 1) * interval) + (positionSet % 10) * interval;
                    double nextY = centerY - (2.5 * interval + ((positionSet / 10) * 1 - 1.5) * interval) + (positionSet % 10) * interval;
                    // Only X and Y of the view model are set here; the test above reads
                    // Entity.DisplayArrange.
                    material.X = nextX;
                    material.Y = nextY;
                    positionSet++;
                    // After 30 placements the slot number wraps, so the 31st rescued material
                    // reuses the first position.
                    positionSet = positionSet % 30;

                    isHit = true;
                }
            }
            // Saving is posted only when at least one material was moved.
            if (isHit)
            {
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);
            }
        }

        /// <summary>
        /// グループ数取得。
        /// </summary>
        /// <param name="sender">引数説明</param>
        /// <param name="e">引数説明</param>
        [CommunicationProxy(CommunicationKeyEnum.GROUP_ENUMERATED_REQUEST)]
        public void GroupEnumeratedHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_ENUMERATED_REQUEST受信");
            // e.Message holds the group id to count, and e.Parameter must be an Action<int>; the
            // callback is called at once, even with zero.
            var targetGroupId = e.Message;
            var callback = (Action<int>)e.Parameter;
            int count = 0;
            foreach (var material in this.MaterialWindowViewModelList)
            {
                foreach (var group in material.GroupListViewModelList)
                {
                    if (group.GroupId == targetGroupId)
                    {
                        count++;
                        // Each material adds at most one to the count, so the result is the number
                        // of materials in the group.
                        break; //複数のグループには所属できないので
                    }
                }
            }
            callback(count);
        }

        /// <summary>
        /// 素材削除通知
        /// </summary>
        /// <param name="sender">引数説明</param>
        /// <param name="e">引数説明</param>
        [CommunicationProxy(CommunicationKeyEnum.MATERIAL_DELETE_NOTIFICATION)]
        public void MaterialDeleteNotificationHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.MATERIAL_DELETE_NOTIFICATION受信");
            var data = e.Parameter as MaterialDeleteNotificationData;
            // Join keeps only materials whose GUID is listed, in the order of
            // MaterialWindowViewModelList; a GUID listed twice yields the same view model twice.
            var removeMeterialVMList = this.MaterialWindowViewModelList.Join(data.MaterialIdList, x => x.Entity.GUID, y => y, (x, y) => x);
            if (removeMeterialVMList != null)
            {
                // Join is lazy, so Count and ElementAt re-run it against the list being changed;
                // going from the last match backwards keeps the earlier indices valid after each
                // removal.
                for (int i = removeMeterialVMList.Count() - 1; i >= 0; i--)
                {
                    var windowVM = removeMeterialVMList.ElementAt(i);
                    logger.DebugFormat("素材ウインドウ[{0}]削除", windowVM.Id);
                    // Windows in a stack announce leaving it, by GUID, before their files are
                    // removed.
                    if(windowVM.IsStackIn)
                    {
                        CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.WINDOW_LEFT_THE_STACK_NOTIFY, windowVM.Entity.GUID);
                    }
                    try
                    {
                        // What is deleted depends on the material type: the thumbnail and
                        // slideshow cache folder for File, the memopad temp folder for Memopad,
                        // and the file temp folder for WebShare; folder paths are the temp root
                        // with the GUID appended.
                        if (windowVM.Entity.MaterialType == Common.Library.EntityMaterial.MaterialTypes.File)
                        {
                            IOHelper.DeleteFile(windowVM.Entity.ImageFilename);     //サムネイルファイルを削除
                            IOHelper.DeleteLocalDirectory(EntityUtility.GetSsPath(windowVM.Entity));    //スライドショー用のキャッシュ画像フォルダを削除
                        }
                        else if (windowVM.Entity.MaterialType == Common.Library.EntityMaterial.MaterialTypes.Memopad)
                        {
                            FileUtility.DeleteDirectory(EntityUtility.MemopadTempPath + windowVM.Entity.GUID);
                        }
                        else if (windowVM.Entity.MaterialType == Common.Library.EntityMaterial.MaterialTypes.WebShare)
                        {
                            FileUtility.DeleteDirectory(EntityUtility.FileTempPath + windowVM.Entity.GUID);
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        //リトライ処理
                        bool retry = true;
                        // With retryCount at 2 there are at most two more attempts, logged as 1
                        // and 2 (3 - retryCount). A failing attempt sleeps 100 ms and loops, and
                        // once the count reaches zero the loop ends without deleting.
                        int retryCount = 2;
                        while (retry)
                        {
                            try
                            {
                                if (retryCount > 0)
                                {
                                    logger.Warn("削除リトライ:" + (3 - retryCount) + "回目");
                                    retryCount--;
                                    // The retry covers only the thumbnail for File materials and
                                    // the folder for Memopad materials.
                                    if (windowVM.Entity.MaterialType == Common.Library.EntityMaterial.MaterialTypes.File)
                                    {
                                        IOHelper.DeleteFile(windowVM.Entity.ImageFilename);     //サムネイルファイルを削除
                                    }
                                    else if (windowVM.Entity.MaterialType == Common.Library.EntityMaterial.MaterialTypes.Memopad)
                                    {
                                        FileUtility.DeleteDirectory(EntityUtility.MemopadTempPath + windowVM.Entity.GUID);
                                    }
                                }
                                retry = false;
                            }
                            catch (System.Exception)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                        //リトライ処理
                        bool retry = true;
                        // Access errors get the same retry as I/O errors; any other exception
                        // leaves the handler, and this view model and earlier matches stay in the
                        // lists.
                        int retryCount = 2;
                        while (retry)
                        {
                            try
                            {
                                if (retryCount > 0)
                                {
                                    logger.Warn("削除リトライ:" + (3 - retryCount) + "回目");
                                    retryCount--;
                                    if (windowVM.Entity.MaterialType == Common.Library.EntityMaterial.MaterialTypes.File)
                                    {
                                        IOHelper.DeleteFile(windowVM.Entity.ImageFilename);     //サムネイルファイルを削除
                                    }
                                    else if (windowVM.Entity.MaterialType == Common.Library.EntityMaterial.MaterialTypes.Memopad)
                                    {
                                        FileUtility.DeleteDirectory(EntityUtility.MemopadTempPath + windowVM.Entity.GUID);
                                    }
                                }
                                retry = false;
                            }
                            catch (System.Exception)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    }
                    // The view model is removed from both lists whether or not its files were
                    // deleted.
                    MaterialWindowShowingViewModelList.Remove(windowVM);
                    MaterialWindowViewModelList.Remove(windowVM);
                }
                // The group text update and material save are posted after all removals; the
                // arrangement save is posted in every case.
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UPDATE_GROUP_DISPLAY_TEXTBOX);
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);
            }
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.WINDOW_ARRANGE_SAVE_REQUEST);
        }

        #region スタックファイルの書き出し

        /// <summary>
        /// Chooses a dialog by exception type. FileNotFoundException and DirectoryNotFoundException
        /// derive from IOException, so they must be tested before the IOException branch. The first
        /// three dialogs get the last used directory path as an argument, the last two get none,
        /// and every callback only logs.
        /// </summary>
        private void ShowOutputStackfileError(Exception stackfileException)
        {
            //処理が中断された場合
            logger.Error("スタックファイル連携アボート処理", stackfileException);
            if (stackfileException is System.IO.FileNotFoundException || stackfileException is System.IO.DirectoryNotFoundException)
            {
                Common.Library.MDCommonDialog.ShowDialog(
                                "E00014",
                                Common.Library.MDCommonDialog.DialogButtonType.OK,
                                new Action<Common.Library.DialogButtonEnum>((result) =>
                                {
                                    logger.Info("OP:クリップボード出力エラーOKボタン押下");
                                }),
                                new string[] { Dorbetra.Common.Library.LastDirectoryFile.Instance().LastPath() });
            }
            else if (stackfileException is System.IO.IOException || (stackfileException is COMException && ((COMException)stackfileException).ErrorCode == Convert.ToInt32("0x80070070", 16)))
            {
                // IOException and a COMException with the matching ErrorCode share this dialog.
                Common.Library.MDCommonDialog.ShowDialog(
                                "SF_WARNING_IOEXCEPTION_OCCURED",
                                Common.Library.MDCommonDialog.DialogButtonType.OK,
                                new Action<Common.Library.DialogButtonEnum>((result) =>
                                {
                                    logger.Info("OP:クリップボード出力エラーOKボタン押下");
                                }),
                                new string[] { Dorbetra.Common.Library.LastDirectoryFile.Instance().LastPath() });
            }
            else if (stackfileException is System.UnauthorizedAccessException)
            {
                Common.Library.MDCommonDialog.ShowDialog(
                                "E00011",
                                Common.Library.MDCommonDialog.DialogButtonType.OK,
                                new Action<Common.Library.DialogButtonEnum>((result) =>
                                {
                                    logger.Info("OP:クリップボード出力エラーOKボタン押下");
                                }),
                                new string[] { Dorbetra.Common.Library.LastDirectoryFile.Instance().LastPath() });
            }

            else if (stackfileException is System.OutOfMemoryException)
            {
                Common.Library.MDCommonDialog.ShowDialog(
                                "SF_WARNING_INSUFFICIENT_DISK_MEMORY",
                                Common.Library.MDCommonDialog.DialogButtonType.OK,
                                new Action<Common.Library.DialogButtonEnum>((result) =>
                                {
                                    logger.Info("OP:クリップボード出力エラーOKボタン押下");
                                }),
                                null);
            }

            else
            {
                Common.Library.MDCommonDialog.ShowDialog(
                                "SF_ERROR_UNKOWN",
                                Common.Library.MDCommonDialog.DialogButtonType.OK,
                                new Action<Common.Library.DialogButtonEnum>((result) =>
                                {
                                    logger.Info("OP:OKボタン押下 [SF_ERROR_UNKOWN]");
                                }),
                                null);
            }
        }
        /// <summary>
        /// e.Message carries the GUID that selects which materials go into the stack file.
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.START_UP_CABINET)]
        public void StartUpCabinetAppHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.START_UP_CABINET受信");
            string guid = e.Message;
            OutputXmlType type = OutputXmlType.Rk2Smart;
            // When the target app cannot receive the export, a dialog is shown and the handler
            // returns before any folder is created; the product type from the registry decides
            // between Yes/No/Help and OK buttons.
            if (type == OutputXmlType.Rk2Smart && !ExternalAppHelper.CanSendToSmart())
            {
                logger.Error("キャビネットがインストールされていません。");
                RegistryEntity registry = (RegistryEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.REGISTRY_KEY);
                //「ペーパーレスFX」状態の時は、[はい]/[いいえ]/[ヘルプ]
                //「MagicDesktop」状態の時は、[OK]
                Common.Library.MDCommonDialog.DialogButtonType buttonType = registry.MagicDestkop.ProductType == ProductType.Depolypend ? Common.Library.MDCommonDialog.DialogButtonType.YesNoHelp : Common.Library.MDCommonDialog.DialogButtonType.OK;
                Common.Library.MDCommonDialog.ShowDialog(
                                "M00002",
                                buttonType,
                                new Action<Common.Library.DialogButtonEnum>((result) =>
                                {
                                    logger.Info("OP:OKボタン押下 [M00002]");
                                }),
                                null);
                return;
            }
            // cfgInfo holds two actions: one run for each material and one run once to write the
            // XML.
            ConfigurationInformationOfStackfileExport cfgInfo = new ConfigurationInformationOfStackfileExport();
            switch (type)
            {
                case OutputXmlType.Rk2Smart:
                    cfgInfo.CreateStackfileMaterialAction = CreateRk2SmartStackFile;
                    cfgInfo.CreateXmlFileAction = CreateRk2SmartXmlFileAndRunApp;
                    break;
                case OutputXmlType.MagicDesktop:
                default:
                    cfgInfo.CreateStackfileMaterialAction = CreateMagicDesktopStackFile;
                    cfgInfo.CreateXmlFileAction = CreateMagicDesktopXmlFileAndRunApp;
                    break;
            }
            // A null xmlPath makes the export create a new stack file folder instead of using the
            // folder of an existing XML path.
            cfgInfo.xmlPath = null;
            var indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR);
            SerialExecutor se = new SerialExecutor();
            //素材書き出し処理が完了したら
            CompleteEventHandler completeEventhandler = null;//匿名メソッドよりｽｺｰﾌﾟを使って宣言できないので？
            // The variable is declared null first so the lambda can refer to itself and
            // unsubscribe, which makes the handler run once per export.
            completeEventhandler = (seSender, seEventArgs) =>
                {
                    se.Complete -= completeEventhandler;
                    //completeイベントハンドラを解除
                    if (seEventArgs.IsAbort)
                    {
                        logger.Debug("処理中断");
                        //中断された場合
                        ShowOutputStackfileError(seEventArgs.AbortException);
                    }
                    else
                    {
                        logger.Info("+ボタンよりスタックファイルを作成、処理終了");
                        //（完了した場合は特になにもしない）
                    }
                    // The busy indicator is cleared on both abort and completion; it is switched
                    // on inside OutputStackFileMaterialAndXML.
                    indicator.IsBusyCountdownIndicator = false;
                };
            se.Complete += completeEventhandler;

            // The handler is subscribed before this call, so a failure raised while setting up
            // still reaches it through se.OnComplete.
            this.OutputStackFileMaterialAndXML(guid, se, cfgInfo);
        }
        /// <summary>
        /// スタックファイル用データ（素材ファイル出力部分）を作って保存
        /// </summary>
        /// <param name="guid">
        ///                割り当てられている再生時の素材のデータ</param>
        private void OutputStackFileMaterialAndXML(string guid, SerialExecutor se, ConfigurationInformationOfStackfileExport cfgInfo)//←ﾒﾝﾊﾞ変数にするのはここと居場所を移すだけで変数をそのまま渡さないといけなくなるの目的が妨げられる
        {
            // Any exception during setup or queuing is passed to se.OnComplete(true, e1), so it
            // reaches the Complete handler as an abort.
            try
            {
                /*****************初期化処理**********************/
                //素材データリスト
                var materialList = new List<EntityMaterial>();
                //全素材データを取得
                var list = this.MaterialWindowViewModelList.Select(o => o.Export).ToList();
                //指定された再生時素材リストと指定されている素材から、再生される素材を抽出しリストに格納
                EntityUtility.GetStackFiles(guid, list, materialList);

                //スタックファイルを作成するフォルダを作る。
                System.IO.DirectoryInfo temp = string.IsNullOrEmpty(cfgInfo.xmlPath) ? Common.Library.EntityUtility.CreateStackFileFolder() : new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(cfgInfo.xmlPath));

                //スタックファイル内のimageフォルダ
                System.IO.DirectoryInfo imageDir = Common.Library.EntityUtility.CreateStackFileImageFolder(temp);
                //スタックファイル内のmemoフォルダ
                System.IO.DirectoryInfo memoDir = Common.Library.EntityUtility.CreateStackFileMemoFolder(temp);
                //スタックファイル内のfileフォルダ
                System.IO.DirectoryInfo filesDir = Common.Library.EntityUtility.CreateStackFileFilesFolder(temp);
                //スタックファイルのエンティティに入れるバッファ
                var stackfile = new EntityOutputStackfile();
                // One serializer rooted at the stack folder is shared by every material action.
                var ser = new EntityOutputMaterialSerializer(temp.FullName);
                logger.Debug("temp = " + temp.FullName);
                //処理中インジケータ表示
                var indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR);
                // i starts at 0 and the indicator takes 0 while i becomes 1, so materials get
                // ExecIndex 1 to n against a maximum of n; with three materials the indicator
                // shows 1, 2 and 3 as each one finishes.
                int i = 0;
                int n = materialList.Count;
                indicator.CountdownIndicatorMessage = Resource.P00002;
                indicator.CountdownIndicatorValue = i++;
                indicator.CountdownIndicatorMaximum = materialList.Count;
                indicator.IsBusyCountdownIndicator = true;
                //それぞれの素材のファイルをスタックファイルリストに入れる。
                foreach (var item in materialList)
                {
                    // Every parameter shares the same folders and EntityOutputStackfile, so all
                    // material actions write into the one stack file buffer that the XML action
                    // receives.
                    var param = new StackfileEntity();
                    param.ExecIndexAll = n;
                    param.ExecIndex = i++;
                    param.DirInfo = temp;
                    param.ImageDir = imageDir;
                    param.MemoDir = memoDir;
                    param.Stackfile = stackfile;
                    param.FilesDir = filesDir;
                    param.Serializer = ser;
                    param.Entity = item;
                    param.OriginalWidth = GetOriginalWidth(this.MaterialWindowViewModelList, item.GUID);
                    param.MemoObject = GetFlowDocument(this.MaterialWindowViewModelList, item.GUID);
                    // A memopad without a FlowDocument stops the export: a dialog shows the memo
                    // folder for its GUID, the executor completes with false and no exception, and
                    // the method returns before Execution, so no queued action is run here.
                    if (param.Entity.MaterialType == EntityMaterial.MaterialTypes.Memopad && param.MemoObject == null)
                    {
                        Common.Library.MDCommonDialog.ShowDialog(
                                        "E00011",
                                        Common.Library.MDCommonDialog.DialogButtonType.OK,
                                        new Action<Common.Library.DialogButtonEnum>((result) =>
                                        {
                                            logger.Info("OP:クリップボード出力エラーOKボタン押下");
                                        }),
                                        new string[] { Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PFU\MagicDesktop\memo\" + item.GUID });

                        logger.Error("MemoPadの出力に失敗しました。");
                        se.OnComplete(false, null);
                        return;
                    }
                    // Each material action is queued, not run, with its parameter attached through
                    // SetData.
                    se.EntryAction(new CommandExecutor(cfgInfo.CreateStackfileMaterialAction).SetData(param));
                }
                //スタックファイルのデータ↓
                var param1 = new StackfileEntity();

                param1.DirInfo = temp;
                param1.Stackfile = stackfile;
                // The title is derived from the GUID and the full exported list, not from the
                // filtered material list.
                param1.Stackfile.Title = EntityUtility.GetTitle(guid, list);
                // The XML action is queued after every material action and receives the shared
                // stack file buffer.
                se.EntryAction(new CommandExecutor(cfgInfo.CreateXmlFileAction).SetData(param1));
                se.Execution();
            }
            catch (Exception e1)
            {
                se.OnComplete(true, e1);
            }
        }

        /// <summary>
        /// Runs one queued material after a 100 ms delay and reads its StackfileEntity back from
        /// the host. On success it sets the indicator to ExecIndex and reports completion; on any
        /// exception it deletes the folder and aborts, so the Complete handler shows the error
        /// dialog.
        /// </summary>
        private void CreateMagicDesktopStackFile(ICommandExecutor host)
        {
            var indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR);
            TimerUtility.DelayAction(100, () =>
            {
                var param1 = (StackfileEntity)host.GetData();

                try
                {
                    EntityMaterial selectedEntity;
                    EntityUtility.StackFileExInfo info;
                    // CreateStackFile returns the selected entity through an out parameter, and
                    // the sub XML file is written from that entity.
                    EntityUtility.CreateStackFile(param1, out selectedEntity, out info);
                    EntityUtility.CreateMagicDesktopSubXmlFile(param1, selectedEntity);
                    indicator.CountdownIndicatorValue = param1.ExecIndex;
                    host.DoComplete();
                }
                catch (Exception ex2)
                {
                    // DirInfo is the stack folder shared by all materials, so one failure deletes
                    // the output of every material, not just this one.
                    IOHelper.DeleteLocalDirectory(param1.DirInfo.FullName);
                    logger.Error("ファイルを書き込めませんでした。処理を中断します。(CreateMagicDesktopStackFile)");
                    LogUtility.OutputErrorVerboseLog(logger, ex2);
                    host.DoAbort(ex2);
                }
            });

        }
        #endregion
        }
}
