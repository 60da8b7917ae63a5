/*
 * Handles the communication-proxy messages that the main window view model receives about material
 * windows: adding and removing group links, stack-file moves, and creating windows and cleaning up
 * their temporary files. Most handlers work on the shared MaterialWindowViewModelList and then
 * post follow-up messages, such as a display refresh, a group text refresh, a save and a tag-menu
 * rebuild, for other handlers to act on. Window creation runs a fixed sequence: check the
 * configured limits, build a container through the factory, do the setup for its material type,
 * possibly swap it for a PDF viewer, then set its initialization, Z-order and position, and add it
 * to the list. Its finally block always queues the collected work files for delayed deletion and,
 * when asked, reports success through the caller's callback. SetCoordinate keeps a counter between
 * calls, so each new window lands at the next slot of a repeating offset pattern.
 */
namespace Desktop.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Media;
    using _selmeTro.Common.Wpf.DragAndDrop;
    using _selmeTro.Common.Wpf.Manager;
    using _selmeTro.Common.Wpf.Utility;
    using Common.Library;
    using Common.Library.Mvvm;
    using Common.Library.Utility;
    using Desktop.ViewModels.StackFile;
    using Desktop.ViewModels.Windows;
    using Dorbetra.Common.Library;

    /// <summary>
    /// メインウインドウのビューモデルです。
    /// </summary>
    public partial class MainWindowViewModel
        : ViewModelBase
        , IDropDataReceivable
        , IDropListReceivable
        , IDropStackFileDataReceivable
        , IDragPositionChangedReceivable
    {
        #region 通信プロキシ
        #region 通信プロキシ - グループ分類(0x00000000)
        /// <summary>
        /// グループ分類用通信プロキシです。
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.GROUP_KIND_SETTING)]
        public void GroupKindSettingHandler(object sender, MessageReceiveEventArgs e)
        {
            //グループ分類設定変更通知処理
            logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_DROP_REQUEST受信");

            // The parameter carries the material window GUIDs to be linked (GroupIdFrom) and a
            // single target group GUID (GroupIdTo); the loop below reads both for every window.
            GroupDropRequestData requestData = e.Parameter as GroupDropRequestData;

            foreach (var materialWindow in this.MaterialWindowViewModelList)
            {
                // Non-null only when this window's GUID is among the requested source IDs; windows
                // not listed are left untouched.
                var fromCheck = requestData.GroupIdFrom
                    .Where(o => o == materialWindow.Entity.GUID)
                    .FirstOrDefault();
                if (null != fromCheck)
                {
                    // Looks for an existing container for the target group, so a window that
                    // already belongs to it gets no second entry.
                    var groupListContainerViewModel
                        = materialWindow.GroupListViewModelList
                        .Where(o => o.GroupId == requestData.GroupIdTo)
                        .FirstOrDefault();
                    logger.DebugFormat("check = {0}", fromCheck);

                    if (groupListContainerViewModel == null)
                    {
                        // Configuration and the global group list come from the shared variable
                        // manager and are needed only when a new link must be made.
                        var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.ENTITYCONFIG)
                             as EntityConfig;
                        var entityGroupList = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.ENTITYGROUPLIST)
                            as List<EntityGroup>;
                        // The target group must still exist in the global list; a request for a
                        // deleted or unknown group adds nothing.
                        EntityGroup entityGroup = entityGroupList
                            .Where(o => o.GUID == requestData.GroupIdTo)
                            .FirstOrDefault();
                        // The link is added only when the group exists and the window is below
                        // GroupSettingMax; for example, with a maximum of 3 a window already
                        // holding 3 groups is skipped silently.
                        if (entityGroup != null &&
                            materialWindow.GroupListViewModelList.Count < config.GroupSettingMax)
                        {
                            // The new container copies its ID and title from the group and records
                            // which material window owns it.
                            GroupListContainerViewModel groupListContainerEnt = new GroupListContainerViewModel();
                            groupListContainerEnt.GroupId = entityGroup.GUID;
                            groupListContainerEnt.MaterialId = materialWindow.Entity.GUID;
                            groupListContainerEnt.Name = entityGroup.Title;
                            // The group's Color value is used as an index into config.GroupColors,
                            // so it must be a valid index there.
                            groupListContainerEnt.Color = new SolidColorBrush(config.GroupColors[entityGroup.Color]);
                            materialWindow.GroupListViewModelList.Add(groupListContainerEnt);
                        }
                    }
                }
            }
            // グループ表示テキストボックスを更新
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UPDATE_GROUP_DISPLAY_TEXTBOX);

            // 素材のサーフェスを再描写
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UPDATE_MATERIAL);

            // 素材情報を保存
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);

            // 付箋ボタンのメニューを再構築
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.CREATE_REFRESHED_TAG_BUTTON_MENU);
        }

        #endregion

        #region 通信プロキシ - 素材紐付け削除(0x0000000E)
        /// <summary>
        /// 素材紐付け削除用通信プロキシです。
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.MATERIAL_GROUP_LINKED_DELETE)]
        public void GroupLinkedDeleteHandler(object sender, MessageReceiveEventArgs e)
        {
            // Removes one group link from the material window named in the request, then posts the
            // same refresh, save and menu-rebuild messages as the grouping handler.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.MATERIAL_LINKED_DELETE_REQUEST受信");
            // The parameter is read as dynamic, so MaterialId and GroupId are bound at run time
            // and a parameter without them throws a runtime binder exception.
            dynamic requestParameter = e.Parameter;

            foreach (var materialWindow in this.MaterialWindowViewModelList)
            {
                // The loop does not stop at the first match, so every window whose GUID equals the
                // requested MaterialId is processed.
                if (requestParameter.MaterialId == materialWindow.Entity.GUID)
                {
                    // Converts the dynamic value to a string once, so the lookup and the log
                    // messages below use a typed value.
                    string groupId = requestParameter.GroupId;
                    var groupListContainerEnt
                        = materialWindow.GroupListViewModelList
                        .Where(o => o.GroupId == groupId)
                        .FirstOrDefault();
                    // Only the first container with this group ID is removed; when there is none,
                    // a warning is logged and the refresh messages are still posted.
                    if (groupListContainerEnt != null)
                    {
                        logger.DebugFormat("グループ分類[{0}]({1})解除", groupListContainerEnt.Name, groupListContainerEnt.GroupId);
                        materialWindow.GroupListViewModelList.Remove(groupListContainerEnt);
                    }
                    else
                    {
                        logger.WarnFormat("グループ分類が見つからない。({0})", groupId);
                    }
                }
            }

            // グループの所属素材数と素材の表示を更新
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UPDATE_GROUP_DISPLAY_TEXTBOX);
            // The display refresh is posted even when nothing was removed.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UPDATE_MATERIAL);
            // 素材情報を保存
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);

            // 付箋ボタンのメニューを再構築
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.CREATE_REFRESHED_TAG_BUTTON_MENU);
        }

        #endregion
        #region 通信プロキシ - スタックファイル素材化通知(0x0000000A)

        /// <summary>
        /// スタックファイル出し入れ通知用通信プロキシです。
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.STACKFILE_INOUT_NOTIFICATION)]
        public void StackFileInOutNotificationHandler(object sender, MessageReceiveEventArgs e)
        {
            // Takes no parameter and changes no state itself; it only asks other handlers to
            // re-evaluate which windows are shown and to refresh the group text.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.STACKFILE_INOUT_NOTIFICATION受信");
            // スタックインした素材ウインドウをデスクトップから隠す
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MATERIAL_WINDOW_UPDATE_DISPLAY);
            // Posted after the display update, in the same order as here.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UPDATE_GROUP_DISPLAY_TEXTBOX);
        }

        #endregion
        #region 通信プロキシ - 共通(0x0000000C)

        /// <summary>
        /// 共通用通信プロキシです。
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.CREATE_MATERIAL_WINDOW_COMMON)]
        public void CreateWindowMessageHandler(object sender, MessageReceiveEventArgs e)
        {
            // Creates one material window from a MaterialWindowCreateData request. Every exit
            // inside the try block still runs the finally block, which handles cleanup and the
            // result callback.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.CREATE_MATERIAL_WINDOW受信");

            // A hard cast outside the try block: a parameter of the wrong type throws here, before
            // the finally block exists, so no cleanup or callback takes place.
            MaterialWindowCreateData param = (MaterialWindowCreateData)e.Parameter;

            // Set to true only after the window has been added and the messages posted; every
            // early return leaves it false for the RequestResult callback.
            var isSuccess = false;
            // 作業用一時ファイルリストを初期化
            List<string> filepaths = new List<string>();
            // Filled only by GetNewScanResultPath through its out parameter; it stays null when
            // the request has no scan result file.
            Raws containerRawSettingUpdateRequest = null;
            try
            {
                logger.Info("素材ウインドウの作成");
                // コンフィグ情報
                var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.ENTITYCONFIG) as EntityConfig;

                // The visible count only decides which toast is shown; it never stops creation.
                var visibleWindowCount = VisibleWindowCount();

                //コンテナ生成(画面表示可素材ウインドウが上限以下ならば、再表示する可能性あり)
                if (visibleWindowCount >= config.DisplayMaterialMax)
                {
                    // The visible-window limit has been reached; creation continues after this
                    // toast.
                    this.ToastDisplayMaterialMax();
                }
                else
                {
                    // Below the visible limit a different toast is shown, and creation continues.
                    this.ToastDeleteMaterialMax();
                }

                // MaterialMax caps all managed windows, visible or not. For example, with
                // MaterialMax 100 and 100 windows in the list, dialog W00018 shows "100" and no
                // window is built.
                if (this.MaterialWindowViewModelList.Count >= config.MaterialMax)
                {
                    var param1 = new string[] { config.MaterialMax.ToString() };

                    logger.Warn("素材ウインドウの管理最大数を超えた。");

                    // 管理最大数超過ダイアログを表示
                    MDCommonDialog.ShowDialog("W00018", MDCommonDialog.DialogButtonType.OK, new Action<DialogButtonEnum>((DialogButtonEnum result) =>
                    {
                        // The dialog callback only logs the button press; the return below does
                        // not wait for it.
                        logger.Info("OP:OKボタン押下 [W00018]"); return;
                    }), param1);

                    // Returns before the factory is called, so nothing needs to be uninitialized.
                    return;
                }

                // The factory chooses the container class from the material type; the casts below
                // rely on IMAGE, MEMO, FILE and STACKFILE giving their matching container classes.
                WindowContainerViewModel VmWindowContainer = this.materialWindowfactory.Create(param.Type);
                // A request marked unshown creates the window without its first-showing state,
                // which also changes the Z-index rule further down.
                VmWindowContainer.IsFirstShowing = !param.IsUnshown;
                EntityUtility entityUtility = new EntityUtility();

                // The file check runs only when a path is given. On failure the new container is
                // dropped without being added to the list.
                if (!string.IsNullOrEmpty(param.FilePath) && !entityUtility.CheckMaterialFile(param.FilePath))
                {
                    logger.Warn("不正なRTFファイルのため読込を中断します。[" + param.FilePath + "]");
                    return;
                }

                // 画像素材
                if (param.Type == EntityMaterial.MaterialTypes.IMAGE)
                {
                    // Stays empty until one of the two image branches fills it. An empty result
                    // from either branch stops creation.
                    var imageFileName = string.Empty;
                    // PDFインポートの場合
                    if (param.ImportSourceType == ImportSourceTypeEnum.Pdf)
                    {
                        // A PDF page is rendered to a uniquely named JPEG in the image work
                        // folder, and the image material is then built from that JPEG.
                        try
                        {
                            // 画像ファイルパスを決定する
                            var savePath = IOHelper.CreateUniqueFile(IOHelper.GetWorkPathForImageFile(), "jpg");

                            // 作業用一時フォルダに、Jpgを作成
                            PDFUtility.CreateRequestEntity createParameter = new PDFUtility.CreateRequestEntity()
                            {
                                OpenFilePath = param.FilePath,
                                SaveFilePath = savePath,
                                PageNumber = param.ImportPageNumber,
                                MaxImageSize = config.MaxImageSize,
                            };

                            // Reports whether the page render was reduced to fit MaxImageSize.
                            bool isTooScaleDown;
                            // The path is queued for deletion only after this call returns, so a
                            // render that throws leaves nothing in the list.
                            PDFUtility.CreateJpgFromSupportPdf(createParameter, out isTooScaleDown);

                            // リストに格納
                            filepaths.Add(savePath);

                            // 画像ファイルを生成する。
                            bool isScaleDown;
                            // Builds the material's image file from the temporary JPEG and reports
                            // a second scale-down; an empty name aborts creation.
                            imageFileName = entityUtility.GetNewImagePath(savePath, VmWindowContainer.Entity, out isScaleDown);
                            if (string.IsNullOrEmpty(imageFileName))
                            {
                                return;
                            }

                            ((ImageviewerContainerViewModel)VmWindowContainer).Title = param.Title;

                            // 縮小された場合
                            if (isTooScaleDown || isScaleDown)
                            {
                                // The title is recorded once when either the page render or the
                                // image copy was reduced.
                                this.model.ScaleDownImageList.Add(param.Title);
                            }
                        }
                        catch (System.UnauthorizedAccessException ex)
                        {
                            // 権限なしエラー
                            logger.Error("PDFビューアページ抽出失敗", ex);
                            // Each of the three handled exception types maps to its own dialog
                            // code (E00039, E00040, E00053); the container is uninitialized and
                            // creation stops. Any other exception leaves the method after the
                            // finally block runs.
                            MDCommonDialog.ShowDialog("E00039", MDCommonDialog.DialogButtonType.OK, result =>
                            {
                            }, new string[] { param.FilePath });
                            ((ImageviewerContainerViewModel)VmWindowContainer).Uninitialize();
                            return;

                        }
                        catch (System.IO.IOException ex)
                        {
                            // IOエラー
                            logger.Error("PDFビューアページ抽出失敗", ex);
                            // I/O failures during extraction get dialog E00040; the steps after it
                            // match the access-denied case.
                            MDCommonDialog.ShowDialog("E00040", MDCommonDialog.DialogButtonType.OK, result =>
                            {
                            }, new string[] { param.FilePath });
                            ((ImageviewerContainerViewModel)VmWindowContainer).Uninitialize();
                            return;
                        }
                        catch (JpgMakerUnSupportPdfException ex)
                        {
                            // 未サポート
                            logger.Error("PDFビューアページ抽出失敗", ex);
                            // A PDF the JPEG maker does not support gets dialog E00053; the steps
                            // after it match the other two cases.
                            MDCommonDialog.ShowDialog("E00053", MDCommonDialog.DialogButtonType.OK, result =>
                            {
                            }, new string[] { param.FilePath });
                            ((ImageviewerContainerViewModel)VmWindowContainer).Uninitialize();
                            return;
                        }
                    }
                    else
                    {
                        // Path for ordinary image files, with an optional scan result attached.
                        bool isScaleDown;
                        // Builds the material's image file from the source path; an empty name
                        // aborts creation before any scan data is read.
                        imageFileName = entityUtility.GetNewImagePath(param.FilePath, VmWindowContainer.Entity, out isScaleDown);
                        if (string.IsNullOrEmpty(imageFileName))
                        {
                            return;
                        }

                        // Scan result data is attached only when the request names a scan result
                        // file.
                        if (!string.IsNullOrEmpty(param.ScanResultFilePath))
                        {
                            try
                            {
                                // Links the scan result to the new image file and returns its raw
                                // data through the out parameter.
                                EntityUtility.GetNewScanResultPath(param.ScanResultFilePath, param.FileNumber, VmWindowContainer.Entity, imageFileName, out containerRawSettingUpdateRequest);
                            }
                            catch (Exception ex)
                            {
                                // Any failure here is logged in short and verbose form, and dialog
                                // E00031 is shown.
                                string message = ex.Message;
                                logger.Error(message);
                                LogUtility.OutputErrorVerboseLog(logger, ex);

                                // 画像素材取り込み失敗ダイアログ表示
                                MDCommonDialog.ShowDialog("E00031", MDCommonDialog.DialogButtonType.OK, new Action<DialogButtonEnum>((DialogButtonEnum result) =>
                                {
                                    // The copied image file is deleted only inside the dialog
                                    // callback, after OK is pressed. A failed delete is ignored.
                                    logger.Info("OP:OKボタン押下 [E00031]");
                                    if (imageFileName != null)
                                    {
                                        try
                                        {
                                            IOHelper.DeleteFile(imageFileName);
                                        }
                                        catch (Exception)
                                        {
                                            // 削除に失敗しても処理を続行する
                                        }
                                    }
                                }), (string[])null);
                                // Stops creation; the container is not added to the list.
                                return;
                            }
                        }

                        ((ImageviewerContainerViewModel)VmWindowContainer).Title = param.Title;

                        // 生データがついていた場合はSettingFileを読込
                        if (containerRawSettingUpdateRequest != null)
                        {
                            // The raw data goes onto the entity, and the model flag records that
                            // raw data now exists.
                            VmWindowContainer.Entity.RawList = containerRawSettingUpdateRequest;
                            this.model.IsThereRawData = true;
                        }

                        // 画像素材ウインドウに縮小さたことをつたえ通知する
                        if (isScaleDown)
                        {
                            // Only the copy step's scale-down sets this for ordinary images; a
                            // reduced image also has JPEG DPI support turned off.
                            this.model.ScaleDownImageList.Add(param.Title);
                            ((ImageviewerContainerViewModel)VmWindowContainer).IsSupportJpegDpi = false;
                        }
                    }

                    // Both image branches end here, so the entity always gets the file name that
                    // was checked above.
                    VmWindowContainer.Entity.ImageFilename = imageFileName;
                }
                // メモ帳
                else if (param.Type == EntityMaterial.MaterialTypes.MEMO)
                {
                    // ファイル指定あり(復元時のみ）
                    if (!string.IsNullOrEmpty(param.FilePath))
                    {
                        //素材のみ復元
                        if (param.IsUnshown)
                        {
                            ((MemopadContainerViewModel)((object)VmWindowContainer)).LoadRtfDocumentInViewModel(param.FilePath);
                        }
                        //表示し復元
                        else
                        {
                            ((MemopadContainerViewModel)((object)VmWindowContainer)).LoadRtfDocumentInView(param.FilePath);
                        }
                        ((MemopadContainerViewModel)((object)VmWindowContainer)).Title = param.Title;
                    }
                    else
                    {
                        ((MemopadContainerViewModel)((object)VmWindowContainer)).Title = DateTimeUtility.ToTitleString(VmWindowContainer.Entity.CreateDate);
                    }
                }
                // ファイル素材
                else if (param.Type == EntityMaterial.MaterialTypes.FILE)
                {
                    // File materials need a source path; an empty result from GetNewFilePath stops
                    // creation.
                    var fileFileName = entityUtility.GetNewFilePath(param.FilePath, VmWindowContainer.Entity);
                    // Nothing else has been set on the entity yet, so returning here leaves no
                    // partial state.
                    if (string.IsNullOrEmpty(fileFileName))
                    {
                        return;
                    }

                    // Same scan-result handling as for images, linked to the copied file.
                    if (!string.IsNullOrEmpty(param.ScanResultFilePath))
                    {
                        try
                        {
                            // Links the scan result to the copied file and returns its raw data
                            // through the out parameter.
                            EntityUtility.GetNewScanResultPath(param.ScanResultFilePath, param.FileNumber, VmWindowContainer.Entity, fileFileName, out containerRawSettingUpdateRequest);
                        }
                        catch (Exception ex)
                        {
                            // Logged in short and verbose form, and dialog E00031 is shown, as on
                            // the image path.
                            string message = ex.Message;
                            logger.Error(message);
                            LogUtility.OutputErrorVerboseLog(logger, ex);

                            // 画像素材取り込み失敗ダイアログ表示
                            MDCommonDialog.ShowDialog("E00031", MDCommonDialog.DialogButtonType.OK, new Action<DialogButtonEnum>((DialogButtonEnum result) =>
                            {
                                // As on the image path, the copied file is deleted only after OK
                                // is pressed.
                                logger.Info("OP:OKボタン押下 [E00031]");
                                if (fileFileName != null)
                                {
                                    try
                                    {
                                        IOHelper.DeleteFile(fileFileName);
                                    }
                                    catch (Exception)
                                    {
                                        // 削除に失敗しても処理を続行する
                                    }
                                }
                            }), (string[])null);
                            // Stops creation; the container is not added.
                            return;
                        }
                    }

                    // Stored before the PDF support check below, which reads this same file name.
                    VmWindowContainer.Entity.FileFilename = fileFileName;

                    // ファイル素材はサイズ変更不可
                    VmWindowContainer.CanSizeChange = false;

                    ((FileContainerViewModel)(VmWindowContainer)).Title = Path.GetFileNameWithoutExtension(param.FilePath);
                    // サポートを取得
                    ((FileContainerViewModel)(VmWindowContainer)).IsSupportPDF = selmeTro.Common.Library.Utility.PdfUtility.CheckSupportPDF(fileFileName);

                    // 生データがついていた場合はSettingFileを紐づけする
                    if (containerRawSettingUpdateRequest != null)
                    {
                        // Attaches the scan data and sets the model's raw-data flag, as on the
                        // image path.
                        VmWindowContainer.Entity.RawList = containerRawSettingUpdateRequest;
                        this.model.IsThereRawData = true;
                    }
                }
                // スタックファイル素材
                else if (param.Type == EntityMaterial.MaterialTypes.STACKFILE)
                {
                    ((StackfileContainerViewModel)(VmWindowContainer)).Title = DateTimeUtility.ToTitleString(VmWindowContainer.Entity.CreateDate);
                }

                // All material windows share the main window's layout root.
                VmWindowContainer.LayoutRoot = this.LayoutRoot;

                // PDF化が必要な場合はPDFウインドウを作る
                if (VmWindowContainer is FileContainerViewModel)
                {
                    // For a file whose entity supports PDF, the file container is replaced by a
                    // PDF viewer built from it. Every step below then applies to the replacement.
                    var file = VmWindowContainer as FileContainerViewModel;
                    if (file.Entity.IsSupportPDF)
                    {
                        // The replacement is built from the file container, so it starts from the
                        // entity and title set above.
                        VmWindowContainer = this.materialWindowfactory.CreatePDFViewerViewModel(file);
                    }
                }

                // Runs on the final container, after any PDF swap, and before the Z-index and
                // position are set.
                VmWindowContainer.InitializeWhenCreating();

                // 初回表示時は素材最大数をZ-Indexとする
                if (VmWindowContainer.IsFirstShowing)
                {
                    // A window shown for the first time gets MaterialMax as its Z-index; with
                    // MaterialMax 100 that is 100.
                    VmWindowContainer.ZIndex = config.MaterialMax;
                }
                // 中途展開の場合は最前面であることを想定し、最前面＋１で更新
                else
                {
                    // Otherwise the window goes one above the current top. For existing Z-indexes
                    // 3 and 7 it gets 8, and in an empty list it gets 1.
                    VmWindowContainer.ZIndex = (this.MaterialWindowViewModelList.Count > 0 ? this.MaterialWindowViewModelList.Max(o => o.ZIndex) + 1 : 1);
                }

                // Also writes the entity's DisplayArrange and advances the shared placement
                // counter.
                this.SetCoordinate(VmWindowContainer);

                // 素材ウインドウビューモデルリストに追加
                this.MaterialWindowViewModelList.Add(VmWindowContainer);

                // 素材ウィンドウ全体更新通知（作成した素材ウィンドウを表示する）と素材情報の保存
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MATERIAL_WINDOW_UPDATE_DISPLAY);
                // The save is posted only after the window has been added, so the saved data
                // includes it.
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);

                // Reached only when every step above succeeded.
                isSuccess = true;
            }
            finally
            {
                // filepaths is set once at declaration and never replaced, so this block runs on
                // every exit, including early returns with an empty list.
                if (filepaths != null)
                {
                    // 取り込んだファイル情報を送信する。
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.FILE_IMPORTED, filepaths);

                    // 取り込み配置と作業用一時ファイルの削除タイミング被りが不具合を起こすので
                    // 本来の直接呼び出しを間接的呼び出しにする。
                    TimerUtility.DelayAction(1000, () =>
                    {
                        // A full garbage collection runs before the files are deleted, one second
                        // after this point.
                        GC.Collect();

                        // Each path gets one attempt; on failure the thread sleeps one second and
                        // tries once more, and if that fails too dialog W00026 shows the path.
                        foreach (string filepath in filepaths)
                        {
                            try
                            {
                                IOHelper.DeleteFile(filepath);
                            }
                            catch (Exception ex)
                            {
                                logger.Warn("作業ファイル削除失敗 - " + ex.ToString());
                                // 再リトライを実施して削除できなかったらエラーとする
                                Thread.Sleep(1000);
                                try
                                {
                                    IOHelper.DeleteFile(filepath);
                                }
                                catch (Exception e3)
                                {
                                    logger.Warn("作業ファイル削除失敗 -- " + e3.ToString());

                                    // 作業ファイル削除失敗ダイアログ表示
                                    MDCommonDialog.ShowDialog("W00026", MDCommonDialog.DialogButtonType.OK, result =>
                                    {
                                    }, new string[] { filepath });
                                }
                            }
                        }
                    });
                }

                // e.Message selects the follow-up: "FileDeleteAfter" posts the source path for the
                // dependent-file step, "RequestResult" reports isSuccess to the caller's action,
                // and any other value does nothing.
                if (e.Message == "FileDeleteAfter")
                {
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.DELETE_FILE_DEPENDENT_DIALOG_PROC, param.FilePath);
                }
                else if (e.Message == "RequestResult")
                {
                    // 素材ウィンドウ生成リクエスト結果を戻す
                    param.action.Invoke(isSuccess);
                }
            }
        }

        /// <summary>
        /// 素材ウインドウの配置位置（X,Y座標）を計算する
        /// </summary>
        /// <param name="container">素材ウインドウコンテナ</param>
        private void SetCoordinate(WindowContainerViewModel container)
        {
            // メイン画面サイズを取得
            var size = (System.Windows.Size)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MAIN_SCREEN_SIZE);

            // 画面中央を基準に、若干ずらしながら配置する
            double centerX = size.Width / 2 - container.Width / 2;
            // The center is the position that centers the window on the main screen size held in
            // the shared variables.
            double centerY = size.Height / 2 - container.Height / 2;
            // With c = coordCount this works out to X = centerX − 120 + 30·(c/10) + 30·(c%10),
            // using integer division. For c = 0, X = centerX − 120; for c = 25, X = centerX + 90.
            container.X = centerX - (75 + (45 - this.coordCount / 10 * 30)) + this.coordCount % 10 * 30;
            // Works out to Y = centerY − 30 − 30·(c/10) + 30·(c%10). For c = 0, Y = centerY − 30;
            // for c = 25, Y = centerY + 60. Each new row of ten starts 30 further right and 30
            // higher.
            container.Y = centerY - (75 + (this.coordCount / 10 * 30 - 45)) + this.coordCount % 10 * 30;

            // The counter is shared by all windows created, so positions move on with every call.
            this.coordCount++;
            // Keeps the counter between 0 and 29, so placement repeats every 30 windows.
            this.coordCount %= 30;

            // The stored rectangle truncates the double coordinates to int.
            container.Entity.DisplayArrange = new System.Drawing.Rectangle((int)container.X, (int)container.Y, (int)container.Width, (int)container.Height);
        }

        /// <summary>
        /// スタックファイルから素材ウインドウ作成処理
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.CREATE_MATERIAL_WINDOW_FROM_STACKFILE)]
        public void CreateMaterialWindowFromStackFileMessageHandler(object sender, MessageReceiveEventArgs e)
        {
            // Brings a window back out of a stack file. The window is passed in already built and
            // is not added to MaterialWindowViewModelList here.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.CREATE_MATERIAL_WINDOW_FROM_STACKFILE受信");
            // =========================================
            // 素材ウインドウの作成
            // =========================================
            logger.Info("素材ウインドウの作成");

            // コンフィグ情報
            var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.ENTITYCONFIG) as EntityConfig;

            // As in normal creation, the count only chooses which toast is shown.
            int visibleWindowCount = this.VisibleWindowCount();

            // コンテナ生成(画面表示可素材ウインドウが上限以下ならば、再表示する可能性あり)
            if (visibleWindowCount >= config.DisplayMaterialMax)
            {
                // The visible-window limit has been reached; the window is still taken out.
                this.ToastDisplayMaterialMax();
            }
            else
            {
                // Below the limit the other toast is shown, as in normal creation.
                this.ToastDeleteMaterialMax();
            }

            // Uses an `as` cast, so a parameter of another type becomes null and the next line
            // throws.
            var materialWindowViewModel = e.Parameter as WindowContainerViewModel;

            // Clears the stacked-in flag before the display update, so the window is treated as a
            // desktop window again, and makes it the active window.
            materialWindowViewModel.Entity.Stackin = false;
            // Forced drag is turned off for the window that was taken out.
            materialWindowViewModel.ForceCanDrag = false;
            // The window is marked activated before the display refresh is posted below.
            materialWindowViewModel.IsActivated = true;

            // スタックファイルから出す文書を選択する。
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SELECT_ITEM_FROM_STACKFILE, materialWindowViewModel.Entity.GUID);
            // 取り出した素材ウインドウをデスクトップに表示する
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MATERIAL_WINDOW_UPDATE_DISPLAY);

            // 付箋ボタンのメニューを再構築
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.CREATE_REFRESHED_TAG_BUTTON_MENU);
            // The group text is refreshed last, after the selection, display and menu messages.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.UPDATE_GROUP_DISPLAY_TEXTBOX);
        }
        #endregion

        #region 通信プロキシ - 取り込んだファイル送受信(0x0000002E)

        /// <summary>
        /// 取り込んだファイル送受信用通信プロキシです。
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.FILE_IMPORTED)]
        public void FileImportedMessageHandler(object sender, MessageReceiveEventArgs e)
        {
            // Expects the list of work files posted by window creation; a hard cast, so any other
            // type throws.
            List<string> filepaths = (List<string>)e.Parameter;

            // 取り込み配置と作業用一時ファイルの削除タイミング被りが不具合を起こすので
            // 本来の直接呼び出しを間接的呼び出しにする。
            TimerUtility.DelayAction(1000, () =>
            {
                // After a one-second delay, a full garbage collection runs before the deletion
                // attempts.
                GC.Collect();

                // Each file gets one attempt and one retry after a one-second sleep. Unlike the
                // creation path, a second failure is only logged, with no dialog.
                foreach (string filepath in filepaths)
                {
                    try
                    {
                        IOHelper.DeleteFile(filepath);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("作業ファイル削除失敗 : " + ex.ToString());
                        // 再リトライを実施して削除できなかったら、ログに残して削除を諦める
                        Thread.Sleep(1000);
                        try
                        {
                            IOHelper.DeleteFile(filepath);
                        }
                        catch (Exception e3)
                        {
                            //リトライしても駄目なら、エラーログだけ残して削除を諦める。
                            logger.Warn("作業ファイル削除失敗 :: " + e3.ToString());
                        }
                    }
                }
            });
        }
        #endregion
        #endregion
    }
}
