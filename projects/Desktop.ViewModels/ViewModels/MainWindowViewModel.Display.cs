/*
 * Handles display and cleanup for the main window's material containers. Handlers keyed by
 * CommunicationKeyEnum values clear editing flags, delete raw data folders and build thumbnails,
 * and each answers its caller through a callback carried in the request. The raw data helpers
 * count which containers still reference a raw ID before deleting its folder under
 * EntityUtility.AppTempPath, add up folder sizes, and warn when the total passes the configured
 * threshold. DisplayUpdate decides which containers are shown from the group selection in
 * GROUP_LIST and DisplayMaterialMax in CONFIG, and keeps MaterialWindowShowingViewModelList in
 * step with the visibility it sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Common.Library;
using Common.Library.Mvvm;
using Common.Library.Utility;
using Desktop.ViewModels.Windows;
using Desktop.ViewModels.StackFile;
using selmeTro.Common.Wpf;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.DragAndDrop;
using System.Windows.Media.Imaging;
using System.Windows.Documents;

namespace Desktop.ViewModels
{
    /// <summary>
    /// 表示するWindowのViewModelｓ
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IDropDataReceivable, IDropListReceivable, IDropStackFileDataReceivable,IDragPositionChangedReceivable
    {
        /// <summary>
        /// 提供機器使用操作終了処理（同梱ランチャーからの呼び出し）
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベントオブジェクト</param>
        [CommunicationProxyAttribute(CommunicationKeyEnum.MATERIAL_CONTROL_EDITING_OFF)]
        public void EditingOffHandler(object sender, MessageReceiveEventArgs e)
        {
            // The request carries only a GUID, so the container is found by matching Entity.GUID.
            // Only the three container types below have IsEditing cleared; an unknown GUID or any
            // other type leaves everything unchanged.
            var data = (MaterialEditingRequestData)e.Parameter;

            //コンテナ取得
            var container = this.MaterialWindowViewModelList.Where(o => o.Entity.GUID == data.GUID).FirstOrDefault();
            if (container is FileContainerViewModel)
            {
                (container as FileContainerViewModel).IsEditing = false;
            }
            else if (container is PDFViewerViewModel)
            {
                (container as PDFViewerViewModel).IsEditing = false;
            }
            else if (container is ImageviewerContainerViewModel)
            {
                (container as ImageviewerContainerViewModel).IsEditing = false;
            }
        }

        /// <summary>
        /// 素材編集画面からの通知を受けて、ブック補正用データの削除を要求する
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベントオブジェクト</param>
        [CommunicationProxyAttribute(CommunicationKeyEnum.DELETE_RAW_DATA)]
        public void DeleteRawDataHandler(object sender, MessageReceiveEventArgs e)
        {
            // entry maps each material to the raw IDs to delete. deleteRawIds collects the IDs
            // whose folders were actually removed, across all materials, and is handed to
            // callbackAction once at the end.
            var data = e.Parameter as DeleteRawDataRequestData;
            var entry = data.Entry;
            var callbackAction = data.callbackAction;
            var deleteRawIds = new List<string>();
            //カウントダウンインジケータ消す
            if (string.IsNullOrEmpty(e.Message))
            {
                // An empty message selects synchronous deletion: every material is processed in
                // this call and the callback runs before returning.
                foreach (var material in entry.Keys)
                {
                    var raws = entry[material];
                    this.DeleteRaws(raws, material, data.ReflectToScanResultFile, ref deleteRawIds);
                }
                if (callbackAction != null) callbackAction(deleteRawIds);

                return;
            }

            //カウントダウンインジケータ出す
            else if (e.Message == "showIndicator")
            {
                // With no entries the indicator is never shown and callbackAction is not called. A
                // message other than empty or "showIndicator" also does nothing.
                if (entry.Count == 0) return;

                var indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.COUNT_DOWN_INDICATOR);
                // The appended "({0}/{1})" lets the indicator render progress. It starts at value
                // 1 with the entry count as maximum, so two materials show 1/2 and then 2/2.
                indicator.CountdownIndicatorMessage = _Application.Resource.Properties.Resource.busy_indicator_message + " ({0}/{1})";
                indicator.CountdownIndicatorValue = 1;
                indicator.CountdownIndicatorMaximum = entry.Count;
                indicator.IsBusyCountdownIndicator = true;

                // LoopExecutor runs the action once per material key. Each step posts its work
                // through DelayAction(0), so the indicator can update between materials, and then
                // calls host.DoComplete to move to the next one.
                var le = new LoopExecutor();
                le.EntryAction(
                    entry.Keys,
                    (host) =>
                    {
                        TimerUtility.DelayAction(0,
                            () =>
                            {
                                //データ削除処理
                                var material = (EntityMaterial)host.GetData();
                                var raws = entry[material];
                                this.DeleteRaws(raws, material, data.ReflectToScanResultFile, ref deleteRawIds);

                                //カウントダウンインジケータアップデート
                                indicator.CountdownIndicatorValue += 1;

                                //次へ
                                host.DoComplete();
                            }
                        );
                    }
                );

                //削除終了時
                CompleteEventHandler completeEventhandler = null;
                // イベントハンドラの登録
                completeEventhandler = (seSender, seEventArgs) =>
                {
                    // イベントハンドラの解除
                    le.Complete -= completeEventhandler;

                    indicator.IsBusyCountdownIndicator = false;

                    if (callbackAction != null) callbackAction(deleteRawIds);
                };
                // The handler is attached before Execution so it is already in place whenever
                // Complete is raised. It detaches itself first, which is why completeEventhandler
                // is declared null beforehand so the lambda can refer to itself.
                le.Complete += completeEventhandler;
                le.Execution();
            }
        }

        /// <summary>
        /// ブック補正用データの削除
        /// </summary>
        /// <param name="raws">ブック補正用データの削除対象の詳細情報</param>
        /// <param name="entity">対象の素材エンティティ</param>
        /// <param name="reflectToScanResultFile">取込情報ini更新要求</param>
        /// <param name="deletedRawIds">削除されたブック補正用データのIDリスト</param>
        private void DeleteRaws(Raws raws, EntityMaterial entity, bool reflectToScanResultFile, ref List<string> deletedRawIds)
        {
            // A raw folder can be shared by several containers. Its folder is deleted only when no
            // container in materialWindowViewModelList still lists the ID in Entity.RawList, so a
            // container that is still in the list keeps its data alive.
            foreach (var rawid in raws.RawIDList)
            {
                //ワークスペースにあるRawの数を調べる
                var refenceCount =
                    this.materialWindowViewModelList.Count(
                        (o) =>
                        {
                            //rawがない
                            if (o.Entity.RawList == null) return false;

                            //rawidリストに該当するものがない
                            if (o.Entity.RawList.RawIDList.Find(p => p.Id == rawid.Id) == null) return false;

                            return true;
                        });

                // Example: if raw ID A is referenced by one remaining container, its count is 1
                // and both its folder and deletedRawIds stay untouched. Once no container
                // references it, A is recorded and AppTempPath combined with its Path is deleted.
                if (refenceCount == 0)
                {
                    //ブック補正用データのフォルダを削除
                    deletedRawIds.Add(rawid.Id);
                    var directorySystemPath = Path.Combine(EntityUtility.AppTempPath, rawid.Path);
                    IOHelper.DeleteLocalDirectory(directorySystemPath);
                }
            }

            //連携要素なら取込情報iniのsectionを削除
            if (reflectToScanResultFile) this.DeleteRawSections(entity, raws);

        }

        /// <summary>
        /// 取込情報iniファイルにあるブック補正用データのセクションを削除する
        /// </summary>
        /// <param name="entity">素材エンティティ</param>
        /// <param name="raws">ブック補正用データ情報</param>
        private void DeleteRawSections(EntityMaterial entity, Raws raws)
        {
            // A material without a scan result ini file is skipped.
            if (entity == null) return;

            //iniファイルセクション削除
            var iniPath = EntityUtility.GetScanResultIniPath(entity);
            if (IOHelper.ExistFile(iniPath))
            {
                ScannerFileUtility su = null;
                try
                {
                    // When the entity no longer has a RawList, every RawInfo section is removed,
                    // not just the requested IDs. Otherwise only the sections of the passed IDs
                    // are removed before saving.
                    su = new ScannerFileUtility(entity);
                    // rawsが素材に紐づいていない場合はRawInfoは全て削除する
                    if (null == entity.RawList)
                    {
                        su.DeleteAllRawInfos();
                    }
                    else
                    {
                        foreach (var rawId in raws.RawIDList)
                        {
                            // ブック補正用データのRawInfoを削除する
                            su.DeleteRawInfo(rawId.Id);
                        }
                    }

                    //保存
                    su.Save();
                }
                catch (Exception ex)
                {
                    // Failures are only logged as warnings and never rethrown. The raw folders
                    // were already deleted by DeleteRaws before this runs, whether or not the ini
                    // update succeeds.
                    logger.Warn("ブック情報削除失敗:" + iniPath, ex);
                }
                finally
                {
                    su = null;
                }
            }
        }

        /// <summary>
        /// ブック補正用データを持つコンテナがあるかどうか
        /// </summary>
        /// <returns>ブック補正用データを持つコンテナがある場合Trueを返す</returns>
        private bool IsRawData()
        {
            // Returns true at the first container with a non-null RawID.
            foreach (var container in this.MaterialWindowViewModelList)
            {
                if (container.RawID != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ブック補正用データの合計サイズ（バイト）を取得する
        /// </summary>
        /// <returns>ブック補正用データの合計サイズ(バイト)</returns>
        private long GetTotalRawDataSize()
        {
            long result = 0;
            // list remembers the IDs already counted, so a folder shared by several containers is
            // sized once. Example: containers holding {A} and {A, B} give size(A) + size(B).
            List<RawID> list = new List<RawID>();

            foreach (var container in this.MaterialWindowViewModelList)
            {
                if (container.RawID != null)
                {
                    foreach (var rawid in container.RawID.RawIDList)
                    {
                        if (list.Find(o => o.Id == rawid.Id) == null)
                        {
                            //ブック補正用データサイズの算出
                            result += IOHelper.GetDirectorySize(Path.Combine(EntityUtility.AppTempPath, rawid.Path));
                            list.Add(rawid);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// ブック補正用データの閾値を超えた場合にOP警告メッセージを表示する
        /// </summary>
        private void OverTotalRawDataSizeMessage()
        {
            //合計サイズ取得
            var totalmb = this.GetTotalRawDataSize() / 1048576;

            //Config情報を取得
            var config = (EntityConfig)(GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG));

            //総容量と閾値の大小判定
            if (totalmb < (config.RawDataThreshold)) return;

            //警告メッセージ表示：引数は総容量、残容量
            string[] str = new string[2];
            // totalmb comes from integer division by 1048576 and is truncated to whole megabytes,
            // so 1,572,864 bytes counts as 1. The warning is skipped only when it is strictly
            // below RawDataThreshold; equal shows it.
            str[0] = totalmb.ToString();
            // Free space is read from the drive named by the first character of RawsPath. It is
            // converted to megabytes the same way and becomes the second message argument after
            // the total.
            DriveInfo info = new DriveInfo(EntityUtility.RawsPath.Substring(0, 1));
            long fl = info.AvailableFreeSpace;
            fl = fl / 1048576;
            str[1] = fl.ToString();
            // Only the Open button acts, by posting BOOKOFFSET_OPENFILER with "open"; any other
            // result is just logged.
            MDCommonDialog.ShowDialog(MessageIDConst.W00030, MDCommonDialog.DialogButtonType.OPEN_CANCEL, result =>
            {
                //OKボタン押下
                if (result == DialogButtonEnum.Open)
                {
                    logger.Info("OP:ブック補正用データサイズが閾値を超えた際の警告メッセージOKボタン押下[" + MessageIDConst.W00030 + "]");
                    //ファイラーを開く
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_OPENFILER, "open");
                }
                //「いいえ」ボタン押下
                else
                {
                    logger.Info("OP:ブック補正用データサイズが閾値を超えた際の警告メッセージ「いいえ」ボタン押下[" + MessageIDConst.W00030 + "]");
                    //処理を抜ける
                    return;
                }
            }, str);
        }

        /// <summary>
        /// 指定した画面の縮小画像を作る処理：CommunicationKeyEnum.BOOKOFFSET_MAKE_THUMBNAIL受信時実行メソッド
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベントオブジェクト</param>
        [CommunicationProxyAttribute(CommunicationKeyEnum.BOOKOFFSET_MAKE_THUMBNAIL)]
        public void MakeThumbnailHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info("MakeThumbnailHandler：CommunicationKeyEnum.BOOKOFFSET_MAKE_THUMBNAIL受信");
            var data = e.Parameter as MakeThumbnailRequestData;
            // The caller always receives exactly one callback, made synchronously before this
            // method returns, with either an image or a null image and errorFlag.
            string selectGUID = data.GUID;
            var callbackAction = data.callbackAction;

            //指定された画面のWindowContainerViewModelを取得
            var container = this.MaterialWindowViewModelList.Where(o => o.Entity.GUID == selectGUID).FirstOrDefault();
            BitmapImage materialImage = null;
            bool errorFlag = false;
            if (container != null)
            {
                // A thumbnail is built only for containers that have raw data. PDF containers
                // render through LoadPicture, image containers through CreateComposeImage, and
                // each reports its own IsLoadingError.
                if (container.RawID != null)
                {
                    if (container is PDFViewerViewModel)
                    {
                        PDFViewerViewModel pdfContainer = container as PDFViewerViewModel;
                        materialImage = pdfContainer.LoadPicture();
                        errorFlag = pdfContainer.IsLoadingError;
                    }
                    else if (container is ImageviewerContainerViewModel)
                    {
                        ImageviewerContainerViewModel imagedContainer = container as ImageviewerContainerViewModel;
                        materialImage = imagedContainer.CreateComposeImage();
                        errorFlag = imagedContainer.IsLoadingError;
                    }
                }
                else
                {
                    //サムネイル作成しない
                    materialImage = null;
                    // No raw data means no thumbnail, reported as an error to the caller.
                    errorFlag = true;
                }
            }
            else
            {
                //サムネイル作成しない
                materialImage = null;
                // An unknown GUID is reported the same way as a container without raw data.
                errorFlag = true;
            }

            //コールバック
            if (callbackAction != null) callbackAction(materialImage, errorFlag);

            //解放
            materialImage = null;
        }

        /// <summary>
        /// 幅を圧縮する画面の幅を取得する
        /// </summary>
        /// <param name="list">画面の情報リスト</param>
        /// <param name="guid">GUID</param>
        /// <returns>画像の原寸横幅</returns>
        private int GetOriginalWidth(
            ObservableCollection<WindowContainerViewModel> list,
            string guid
        )
        {
            // Returns 0 when no image container with this GUID has a loaded ViewImage. The loop
            // continues past a match whose ViewImage is null.
            int result = 0;
            foreach (var viewModel in list)
            {
                //画像
                if (viewModel.Entity.MaterialType == EntityMaterial.MaterialTypes.IMAGED &&
                    viewModel.Entity.GUID == guid)
                {
                    // The cast relies on IMAGED entries being ImageviewerContainerViewModel
                    // instances; any other type throws InvalidCastException here.
                    if (((ImageviewerContainerViewModel)viewModel).ViewImage != null)
                    {
                        result = ((ImageviewerContainerViewModel)viewModel).ViewImage.PixelWidth;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 幅を圧縮するメモパッドの本文を取得する
        /// </summary>
        /// <param name="list">画面の情報リスト</param>
        /// <param name="guid">GUID</param>
        /// <returns>Flowdocument</returns>
        private FlowDocument GetFlowDocument(
            ObservableCollection<WindowContainerViewModel> list,
            string guid
        )
        {
            // Stops at the first MEMO entry with the GUID. If that entry is not a
            // MemopadContainerViewModel, the result is null.
            FlowDocument result = null;
            foreach (var viewModel in list)
            {
                //メモパッド
                if (viewModel.Entity.MaterialType == EntityMaterial.MaterialTypes.MEMO &&
                    viewModel.Entity.GUID == guid)
                {
                    if (viewModel is MemopadContainerViewModel)
                    {
                        // The document is rebuilt from the entity's stored MemoDocumentString and
                        // not from the container's current view.
                        result = (viewModel as MemopadContainerViewModel).SetAndGetDocumentText(viewModel.Entity.MemoDocumentString);
                    }
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// デスクトップに現在表示されているコンテナを取得する
        /// </summary>
        /// <returns>デスクトップに現在表示されているコンテナ</returns>
        private IEnumerable<WindowContainerViewModel> GetDisplayedDesktopContainer()
        {
            // The query is deferred and runs each time it is enumerated. Stacked-in containers are
            // excluded even when their desktop visibility is Visible.
            return this.materialWindowViewModelList.Where(o => o.DesktopContainerVisibility == Visibility.Visible && !o.Entity.Stackin);
        }

        /// <summary>
        /// デスクトップに現在表示されていないコンテナを取得する
        /// </summary>
        /// <returns>デスクトップに現在表示されていないコンテナ</returns>
        private IEnumerable<WindowContainerViewModel> GetDisplayedMinimizedContainer()
        {
            // Minimized containers that are still visible in the list. Containers beyond the
            // display maximum are collapsed in the list as well, so they are not restored by
            // DisplayedAllContainer.
            return this.materialWindowViewModelList.Where(o => o.ListContainerVisibility == Visibility.Visible && o.IsMinimized);
        }

        /// <summary>
        /// デスクトップに現在表示されていないコンテナをすべて表示する
        /// </summary>
        private void DisplayedAllContainer()
        {
            var targetList = GetDisplayedMinimizedContainer();
            foreach (var container in targetList)
            {
                // Both flags are changed together so DisplayUpdate, which derives desktop
                // visibility from IsMinimized, keeps the container shown.
                container.IsMinimized = false;
                container.DesktopContainerVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// デスクトップに現在表示されているコンテナをすべて最小化する
        /// </summary>
        private void MinimizeAllContainer()
        {
            var targetList = GetDisplayedDesktopContainer();
            foreach (var container in targetList)
            {
                // Setting IsMinimized as well as collapsing makes DisplayUpdate keep the container
                // hidden on the desktop.
                container.IsMinimized = true;
                container.DesktopContainerVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// コンテナをフォーカス順でソートする
        /// </summary>
        /// <param name="list">コンテナリスト</param>
        /// <returns>ソートされたコンテナリスト</returns>
        private List<WindowContainerViewModel> GetSortedList(IEnumerable<WindowContainerViewModel> list)
        {
            // Highest ZIndex comes first, and ties go to the earliest CreateDate. For example,
            // ZIndex 5 ranks ahead of 3, and two windows at ZIndex 4 keep their creation order.
            var result = new List<WindowContainerViewModel>(
                list.OrderByDescending(o => o.ZIndex).ThenBy(o => o.CreateDate));
            return result;
        }

        /// <summary>
        /// 表示状態を更新する
        /// </summary>
        private void DisplayUpdate()
        {
            var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;
            int count = 0;

            //リスト取得
            var selectedContainerList = new ObservableCollection<WindowContainerViewModel>();
            foreach (var createContainer in this.MaterialWindowViewModelList)
            {
                // A container is a candidate when it is not stacked in, and either belongs to no
                // group or belongs to at least one group whose entry in GROUP_LIST has Select set.
                var selected = false;
                //スタックイン中
                if (createContainer.Entity.Stackin)
                {
                    selected = false;
                }
                //グループ未設定
                else if (createContainer.GroupListViewModelList.Count == 0)
                {
                    selected = true;
                }
                else
                {
                    var list = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.GROUP_LIST) as List<EntityGroup>;
                    //選択中のグループが保持しているか
                    foreach (var glink in createContainer.GroupListViewModelList)
                    {
                        var contains = list.Where(o => o.GUID == glink.GroupId && o.Select == true).FirstOrDefault();
                        if (contains != null)
                        {
                            selected = true;
                            break;
                        }
                    }
                }
                //表示対象
                if (selected)
                {
                    //選択中のグループのみ表示するリストに追加
                    selectedContainerList.Add(createContainer);
                }
                //非表示
                else
                {
                    //非表示
                    createContainer.ListContainerVisibility = Visibility.Collapsed;
                    // Unselected containers are hidden in both the list and the desktop, and a
                    // loaded view is removed from the showing list.
                    createContainer.DesktopContainerVisibility = Visibility.Collapsed;

                    //画面表示中はVMをリストから消す
                    if (createContainer.IsViewLoaded)
                    {
                        MaterialWindowShowingViewModelList.Remove(createContainer);
                    }
                }
            }

            //フォーカス順に並び変える
            var sortedList = GetSortedList(selectedContainerList);

            // Only the first DisplayMaterialMax containers in focus order stay visible. Example:
            // with a maximum of 3 and 5 candidates, the top 3 are shown, the last 2 are collapsed,
            // and count ends at 5.
            foreach (var sortedContainer in sortedList)
            {
                //表示数類チェック
                if (count < config.DisplayMaterialMax)
                {
                    //一覧では最大表示数を超えるまで表示
                    sortedContainer.ListContainerVisibility = Visibility.Visible;

                    //デスクトップ上では現在の表示最小化優先
                    if (sortedContainer.DesktopContainerVisibility != Visibility.Visible)
                    {
                        // A container already visible on the desktop is left as is. Otherwise its
                        // IsMinimized flag decides whether it appears.
                        sortedContainer.DesktopContainerVisibility = sortedContainer.IsMinimized ? Visibility.Collapsed : Visibility.Visible;
                    }

                    //まだ一度も展開してなかったら見れるようにする
                    if ((sortedContainer.IsViewLoaded == false) &&
                        (MaterialWindowShowingViewModelList.Contains(sortedContainer)) == false)
                    {
                        // A container whose view has not loaded yet is added once to the showing
                        // list, which is what gets its view created.
                        MaterialWindowShowingViewModelList.Add(sortedContainer);
                    }
                }
                else
                {
                    //最大表示数を超えたら非表示
                    sortedContainer.ListContainerVisibility = Visibility.Collapsed;
                    sortedContainer.DesktopContainerVisibility = Visibility.Collapsed;

                    //画面表示中はVMをリストから消す
                    if (sortedContainer.IsViewLoaded)
                    {
                        MaterialWindowShowingViewModelList.Remove(sortedContainer);
                    }
                }
                count++;
            }
            sortedList.Clear();
            sortedList = null;

            // count includes every candidate, so the flag is true when the candidates reach the
            // maximum. Exactly DisplayMaterialMax candidates also raises ToastDisplayMaterialMax,
            // and anything fewer calls ToastDeleteMaterialMax.
            isDisplayedContainerExceedMaximum = count >= config.DisplayMaterialMax;
            this.VisibleContainerCount = this.materialWindowViewModelList.Where(o => o.ListContainerVisibility == Visibility.Visible).Count();
            // ContainerCount uses IsStackIn on the view model, while candidate selection above
            // uses Entity.Stackin.
            this.ContainerCount = this.materialWindowViewModelList.Where(o => !o.IsStackIn).Count();

            if (isDisplayedContainerExceedMaximum)
            {
                this.ToastDisplayMaterialMax();
            }
            else
            {
                this.ToastDeleteMaterialMax();
            }
            logger.DebugFormat("表示されている素材数：{0}", count);
        }

        /// <summary>
        /// デスクトップ上の最大素材表示数を超えて非表示になっている素材数を取得する
        /// </summary>
        private int GetMaterialMaxOuverCount()
        {
            // Applies the same candidate rule as DisplayUpdate. Because only the number of
            // candidates matters, list order does not change the result: a maximum of 3 with 5
            // candidates returns 2, and 3 or fewer returns 0.
            var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;
            int overMaterialMaxCount = 0;
            int count = 0;

            //デスクトップに表示されている素材数を取得する
            foreach (var createContainer in this.MaterialWindowViewModelList)
            {
                var selected = false;
                //スタックイン中
                if (createContainer.Entity.Stackin)
                {
                    selected = false;
                    continue;
                }
                //グループ未設定
                if (createContainer.GroupListViewModelList.Count == 0)
                {
                    selected = true;
                }
                else
                {
                    var list = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.GROUP_LIST) as List<EntityGroup>;
                    //選択中のグループが保持しているか
                    foreach (var glink in createContainer.GroupListViewModelList)
                    {
                        var contains = list.Where(o => o.GUID == glink.GroupId && o.Select == true).FirstOrDefault();
                        if (contains != null)
                        {
                            selected = true;
                            break;
                        }
                    }
                }
                //表示対象
                if (selected)
                {
                    if (count < config.DisplayMaterialMax)
                    {
                        count++;
                    }
                    else
                    {
                        overMaterialMaxCount++;
                    }
                }
            }
            return overMaterialMaxCount;
        }

        /// <summary>
        /// カウントダウンインジケータの文言とカウント数を更新する
        /// </summary>
        /// <param name="str">表示する文言の書式</param>
        /// <param name="max">最大値を設定</param>
        /// <param name="value">現在位置を設定</param>
        private void UpdateCountdownIndicatorMessage(string str, double max, double value)
        {
            // The format receives the current value as {0} and the maximum as {1}, so "({0}/{1})"
            // with value 2 and max 5 gives "(2/5)".
            string message = string.Format(str, value, max);
            this.CountdownIndicatorMessage = message;
        }

        /// <summary>
        /// スタックファイル作成失敗時処理を行う
        /// </summary>
        private void AbortStackFile()
        {
            // Logs the failure and shows the E00010 error; the dialog callback only records the OK
            // press.
            logger.Debug("+ボタンよりスタックファイルを作成できませんでした。");
            MDCommonDialog.ShowDialog(MessageIDConst.E00010, MDCommonDialog.DialogButtonType.Ok, result =>
            {
                logger.Info("OP:OKボタン押下 [" + MessageIDConst.E00010 + "]");
            });
            return;
        }

        /// <summary>
        /// スタックファイル作成情報ファイルを送信する
        /// </summary>
        /// <param name="filepath">送信するスタックファイル作成情報ファイルのパス</param>
        private void SendStackFilesFinish(string filepath)
        {
            // The return value of StartCabnetApp decides success. hWnd is filled by the call but
            // not used here.
            IntPtr hWnd = IntPtr.Zero;
            //Smart取込み起動
            if (Common.Library.External.ExternalAppHelper.StartCabnetApp(out hWnd, filepath))
            {
                logger.Info("+ボタンよりスタックファイルを作成、送信しました。(SendStackFilesFinish)");
            }
            else
            {
                // A failed launch is logged and reported with the E00019 dialog and is not
                // retried.
                logger.Error("+ボタンよりスタックファイルを作成しましたが、コールバックできません。(SendStackFilesFinish)");
                MDCommonDialog.ShowDialog(MessageIDConst.E00019, MDCommonDialog.DialogButtonType.Ok, result =>
                {
                    logger.Info("OP:OKボタン押下 [" + MessageIDConst.E00019 + "]");
                });
                return;
            }
        }

        private void MaterialWindowCollectionChangedHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs on every change to the collection and republishes its count globally, so other
            // parts read the current number of containers, and IsContainerExist turns false at
            // zero.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.DESKTOP_CONTAINER_COUNT, this.materialWindowViewModelList.Count);
            this.IsContainerExist = this.materialWindowViewModelList.Count != 0;
        }

        /// <summary>
        /// Smartを呼び出す
        /// </summary>
        /// <param name="arguments">起動時引数</param>
        public static bool CallScanToRaku2(string arguments)
        {
            MainWindowViewModel.logger.Info("CallScanToRaku2()");
            // Returns true only after the launched process has exited. A missing registry path or
            // any exception shows E00019 and returns false.
            string exePath;
            bool result = false;

            try
            {
                if (Common.Library.External.ExternalAppHelper.GetScanToRaku2PathRegistryKeyString(out exePath))
                {
                    //プロセス情報オブジェクト設定
                    var psi = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = exePath,
                        //作業ディレクトリパス取得
                        WorkingDirectory = System.IO.Path.GetDirectoryName(exePath),
                        UseShellExecute = true,
                        Arguments = arguments,
                        //アプリ起動をルートに要求する場合のverb引数
                        Verb = "open"
                    };
                    //起動
                    System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi);
                    //終了を待つ
                    proc.WaitForExit();
                    // WaitForExit blocks the calling thread until the started process ends.
                    result = true;
                }
                else
                {
                    MainWindowViewModel.logger.Error("+ボタンよりスタックファイルを作成しましたが、Smart呼び出しに失敗しました。(CallScanToRaku2)");
                    MDCommonDialog.ShowDialog(MessageIDConst.E00019, MDCommonDialog.DialogButtonType.Ok, result1 =>
                    {
                        MainWindowViewModel.logger.Info("OP:OKボタン押下 [" + MessageIDConst.E00019 + "]");
                    });
                    return false;
                }
            }
            catch (Exception excep)
            {
                MainWindowViewModel.logger.Error("+ボタンよりスタックファイルを作成しましたが、Smart呼び出しに失敗しました。(CallScanToRaku2)", excep);
                MDCommonDialog.ShowDialog(MessageIDConst.E00019, MDCommonDialog.DialogButtonType.Ok, result1 =>
                {
                    MainWindowViewModel.logger.Info("OP:OKボタン押下 [" + MessageIDConst.E00019 + "]");
                });
                return false;
            }
            return result;
        }

        private List<string[]> CreateClipboardContentsList()
        {
            // Each row is a three-element array: the stack file's first group ID, or null when it
            // has none; the stack file GUID; and one material ID. A stack with materials m1 and m2
            // in groups g1 and g2 yields [g1, S, m1] and [g1, S, m2].
            List<string[]> clipStackFiles = new List<string[]>();

            foreach (WindowContainerViewModel viewModel in MaterialWindowViewModelList)
            {
                // Only stack file containers contribute, one row per material they hold.
                if (viewModel is StackfileContainerViewModel)
                {
                    foreach (string materialID in (viewModel as StackfileContainerViewModel).Entity.MaterialList.MaterialID)
                    {
                        string[] clipStackFile = new string[3];
                        if ((viewModel as StackfileContainerViewModel).Entity.GroupList.GroupID.Count > 0)
                        {
                            clipStackFile[0] = (viewModel as StackfileContainerViewModel).Entity.GroupList.GroupID[0];
                        }
                        clipStackFile[1] = (viewModel as StackfileContainerViewModel).Entity.GUID;
                        clipStackFile[2] = materialID;
                        clipStackFiles.Add(clipStackFile);
                    }
                }
            }

            return clipStackFiles;
        }
    }
}
