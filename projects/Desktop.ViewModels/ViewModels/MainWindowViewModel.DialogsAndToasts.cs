/*
 * Main-window helpers for selection, minimizing, toast messages and finding material windows whose
 * files are gone. The three Check...Path methods walk MaterialWindowViewModelList and return the
 * windows whose image, memo image or file path is absent from a given list. CheckScanSnapFile adds
 * a disk check for the ScanSnap side files. Toasts are handled by reading the current key list
 * from GlobalVariableManager and then posting remove and post messages through CommunicationProxy.
 * The selection methods end by posting MULTIWINDOW_SELECTED.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using log4net;
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Manager;
using Common.Library;
using Common.Library.Mvvm;
using Desktop.ViewModels.StackFile;
using Desktop.ViewModels.Windows;

namespace Desktop.ViewModels
{
    /// <summary>
    /// 出力XMLの種別
    /// </summary>
    public enum OutputXmlType
    {
        /// <summary>
        /// 出力XMLがMagicDesktopの場合
        /// </summary>
        MagicDesktop = 0,

        /// <summary>
        /// 出力XMLがRK2Smartの場合
        /// </summary>
        Rk2Smart = 1,
    }

    /// <summary>
    /// メインウィンドウのViewModel
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IDropDataReceivable, IDropListReceivable, IDropStackFileDataReceivable, IDragPositionChangedReceivable
    {
        #region フィールド群
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ダイアログ待ち行列
        /// </summary>
        public static Queue<MessageReceiveEventArgs> dialogQueue = new Queue<MessageReceiveEventArgs>();
        #endregion

        /// <summary>
        /// W00018ダイアログのOKボタン押下時処理
        /// </summary>
        /// <param name="result">押下ボタン</param>
        private static void OnW00018DialogClosed(DialogButtonEnum result)
        {
            // Only logs the press. The result argument is not inspected, so any button produces
            // the same log line.
            logger.Info("OP:OKボタン押下 [W00018]");
        }

        /// <summary>
        /// ダイアログ終了時処理（処理なし）
        /// </summary>
        /// <param name="result">押下ボタン</param>
        private static void OnDialogClosedWithoutAction(DialogButtonEnum result)
        {
        }

        /// <summary>
        /// W00015ダイアログ終了時処理（処理なし）
        /// </summary>
        /// <param name="result">押下ボタン</param>
        private static void OnW00015DialogClosed(DialogButtonEnum result)
        {
        }

        /// <summary>
        /// ダイアログ終了時処理（結果は無視）
        /// </summary>
        /// <param name="result">押下ボタン</param>
        private static void OnDialogClosedIgnored(DialogButtonEnum result)
        {
        }

        /// <summary>
        /// ウィンドウ情報のZIndexを取得する
        /// </summary>
        /// <param name="o">ウィンドウ情報</param>
        /// <returns>ウィンドウ情報のZIndex</returns>
        private static int GetZIndex(WindowContainerViewModel o)
        {
            // Returns the container's ZIndex unchanged, in a shape that fits a key selector.
            return o.ZIndex;
        }

        /// <summary>
        /// 教材Entity から ViewModelを変換する
        /// </summary>
        /// <param name="item">教材Entity</param>
        /// <returns>ViewModel</returns>
        private WindowContainerViewModel ConvertEntityToViewModel(EntityMaterial item)
        {
            // The factory picks the concrete container type from MaterialType. LayoutRoot is
            // copied from this view model, and then the entity is assigned through Import.
            WindowContainerViewModel ret = this.materialWindowfactory.Create(item.MaterialType);
            ret.LayoutRoot = this.LayoutRoot;
            ret.Import = item;
            return ret;
        }

        /// <summary>
        /// 排他のリスト上から、教材ウィンドウを取得
        /// </summary>
        /// <param name="imagesPath">排他の保存先</param>
        /// <returns>材ウィンドウリスト</returns>
        private List<ImageviewerContainerViewModel> CheckMaterialImagePath(List<string> imagesPath)
        {
            // Collects image windows whose ImageFilename is not in imagesPath or whose ScanSnap
            // side files are missing. Windows of other types are skipped.
            List<ImageviewerContainerViewModel> destructImages = new List<ImageviewerContainerViewModel>();
            foreach (WindowContainerViewModel item in MaterialWindowViewModelList)
            {
                if (item is ImageviewerContainerViewModel)
                {
                    try
                    {
                        Boolean findFlg = false;
                        for (int i = 0; i < imagesPath.Count; i++)
                        {
                            // String.Equals is ordinal and case-sensitive here, so paths that
                            // differ only in letter case do not match.
                            if (imagesPath[i].Equals(((ImageviewerContainerViewModel)item).Entity.ImageFilename))
                            {
                                findFlg = true;
                                break;
                            }
                        }
                        // An image counts as found only when its filename is in the list and
                        // CheckScanSnapFile also passes. For example, a listed file whose
                        // correction file is gone still ends up in the result.
                        if (findFlg == true && CheckScanSnapFile(item.Entity))
                        {
                            findFlg = true;
                        }
                        else
                        {
                            findFlg = false;
                        }
                        if (!(findFlg))
                        {
                            destructImages.Add((ImageviewerContainerViewModel)item);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure on one window is logged and that window is left out of the
                        // result. The loop then goes on with the remaining windows.
                        logger.Error("イメージのパスチェック中にエラーが発生しました。このイメージは無視します。：" + ex.Message);
                    }
                }
            }
            return destructImages;
        }

        /// <summary>
        /// 排他のリスト上から、教材ウィンドウを取得
        /// </summary>
        /// <param name="imagesPath">排他の保存先</param>
        /// <returns>材ウィンドウリスト</returns>
        private List<MemopadContainerViewModel> CheckMaterialMemoImagePath(List<string> imagesPath)
        {
            // Collects memo windows that reference at least one image not in imagesPath. Each memo
            // is added at most once.
            List<MemopadContainerViewModel> destructMemosImages = new List<MemopadContainerViewModel>();
            foreach (WindowContainerViewModel item in MaterialWindowViewModelList)
            {
                if (item is MemopadContainerViewModel)
                {
                    try
                    {
                        List<string> imageuriSouces = new List<string>();

                        // 付箋XMLからイメージファイルのURIを抜き出す
                        string memoDocXML = ((MemopadContainerViewModel)item).Entity.MemoDocumentString;
                        // The memo document is read with a forward-only XmlReader. Malformed XML
                        // throws and lands in the catch below, so that memo is not added.
                        XmlReader xmlReader = XmlReader.Create(new StringReader(memoDocXML));
                        while (xmlReader.Read())
                        {
                            XmlNodeType xmlNodeType = xmlReader.NodeType;
                            if (xmlNodeType == XmlNodeType.Element)
                            {
                                if (xmlReader.Name.Equals("BitmapImage"))
                                {
                                    // Only the second attribute of a BitmapImage element is
                                    // examined: the reader moves past the first one and takes the
                                    // value if the second is named UriSource. With a single
                                    // attribute, MoveToNextAttribute returns false and the reader
                                    // stays on the first attribute, whose name is then compared
                                    // instead.
                                    xmlReader.MoveToFirstAttribute();
                                    xmlReader.MoveToNextAttribute();

                                    if (xmlReader.Name.Equals("UriSource"))
                                    {
                                        imageuriSouces.Add(xmlReader.Value);
                                    }
                                }
                            }
                        }

                        // 付箋のイメージファイルを比較し存在チェック
                        for (int i = 0; i < imageuriSouces.Count; i++)
                        {
                            // For example, with URIs [a, b] and imagesPath [a], a is found and b
                            // is not. The memo is added, and the loop stops at b.
                            Boolean findFlg = false;
                            for (int j = 0; j < imagesPath.Count; j++)
                            {
                                if (imageuriSouces[i].Equals(imagesPath[j]))
                                {
                                    findFlg = true;
                                    break;
                                }
                            }

                            if (!(findFlg) && !destructMemosImages.Contains((MemopadContainerViewModel)item))
                            {
                                destructMemosImages.Add((MemopadContainerViewModel)item);
                                break;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        logger.Error("メモイメージのパスチェック中にエラーが発生しました。このメモは無視します。：" + ex.Message);
                    }
                }
            }
            return destructMemosImages;
        }

        /// <summary>
        /// ファイルリスト上から、教材リストを取得
        /// </summary>
        /// <param name="filePaths">ファイルのリスト</param>
        /// <returns>教材リスト</returns>
        private List<WindowContainerViewModel> CheckMaterialFilePath(List<String> filePaths)
        {
            // File and PDF windows are added when their FileFilename is not in filePaths
            // (List.Contains uses default string equality) or when CheckScanSnapFile fails for
            // them.
            List<WindowContainerViewModel> destrcutFiles = new List<WindowContainerViewModel>();
            foreach (WindowContainerViewModel item in MaterialWindowViewModelList)
            {
                if (item is FileContainerViewModel || item is PDFViewerViewModel)
                {
                    try
                    {
                        if (!(filePaths.Contains(item.Entity.FileFilename)))
                        {
                            destrcutFiles.Add(item);
                        }
                        else if (CheckScanSnapFile(item.Entity) == false)
                        {
                            destrcutFiles.Add(item);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        logger.Error("ファイルのパスチェック中にエラーが発生しました。このファイルは無視します。：" + ex.Message);
                    }
                }
            }
            return destrcutFiles;
        }

        /// <summary>
        /// scansnap付属ファイルの存在チェック
        /// </summary>
        /// <param name="material">参照情報</param>
        /// <returns>チェック結果</returns>
        private bool CheckScanSnapFile(EntityMaterial material)
        {
            // Each check tests for the existence of a path built by EntityUtility, and the first
            // missing file returns false. A material with neither flag set returns true without
            // touching the disk.
            if (material.HasScanSnapKeywordData)
            {
                string ssKeyword = EntityUtility.GetSsKeywordPath(material);
                if (!IOHelper.ExistFile(ssKeyword))
                {
                    return false;
                }
                string iniFile = EntityUtility.GetScanResultIniPath(material);
                if (!IOHelper.ExistFile(iniFile))
                {
                    return false;
                }
            }
            if (material.HasScanSnapRawData)
            {
                // Every correction path must exist. An empty array passes.
                string[] correct = EntityUtility.GetCorrectionPath(material);
                foreach (string c in correct)
                {
                    if (!IOHelper.ExistFile(c))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// すべて選択
        /// </summary>
        private void SelectAll()
        {
            // Visible windows that are not inside a stack are selected, except those being edited
            // or whose IsEnableContainerDTmplt is false. Any skipped window sets ret, which shows
            // a single toast after the loop.
            logger.Info("OP:全て選択");
            bool ret = false;
            foreach (WindowContainerViewModel item in MaterialWindowViewModelList)
            {
                if (item.DesktopContainerVisibility == Visibility.Visible && item.IsStackIn == false)
                {
                    if (item is FileContainerViewModel)
                    {
                        FileContainerViewModel file = item as FileContainerViewModel;
                        if (file.IsEditing)
                        {
                            ret = true;
                            // The continue bypasses the IsEnableContainerDTmplt check, so a window
                            // being edited is never selected.
                            continue;
                        }
                    }
                    else if (item is PDFViewerViewModel)
                    {
                        PDFViewerViewModel pdf = item as PDFViewerViewModel;
                        if (pdf.IsEditing)
                        {
                            ret = true;
                            continue;
                        }
                    }
                    else if (item is ImageviewerContainerViewModel)
                    {
                        ImageviewerContainerViewModel img = item as ImageviewerContainerViewModel;
                        if (img.IsEditing)
                        {
                            ret = true;
                            continue;
                        }
                    }
                    if (item.IsEnableContainerDTmplt == false)
                    {
                        ret = true;
                    }
                    else
                    {
                        item.IsSelected = true;
                    }
                }
            }
            if (ret)
            {
                this.ToastDisplayCouldNotSelectMaterial();
            }
            // The selection message is posted whether or not anything was selected.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MULTIWINDOW_SELECTED);
        }

        /// <summary>
        /// すべて選択解除
        /// </summary>
        private void UnselectAll()
        {
            logger.Info("OP:全て解除");
            foreach (WindowContainerViewModel item in MaterialWindowViewModelList)
            {
                // Uses the same visibility and stack filter as SelectAll. There are no editing or
                // template exclusions here.
                if (item.DesktopContainerVisibility == Visibility.Visible && item.IsStackIn == false)
                {
                    item.IsSelected = false;
                }
            }
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MULTIWINDOW_SELECTED);
        }

        /// <summary>
        /// すべてを最小化
        /// </summary>
        private void MinimizeAll()
        {
            logger.InfoFormat("全て最小化 IsAllMinimized={0}→{1}", this.IsAllMinimized, !this.IsAllMinimized);

            // A wait cursor is requested through global variables. The finally block resets both
            // values, so the cursor returns to normal even if minimizing or restoring throws.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.DOING_PROCESSING_CHANGE_CURSOR, true);
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CURSOR_STYLE, Cursors.Wait);

            try
            {
                // The flag is toggled first and then picks the branch: going from false to true
                // minimizes the containers, and going from true to false displays them again.
                this.IsAllMinimized = !(this.IsAllMinimized);
                if (this.IsAllMinimized)
                {
                    this.MinimizeAllContainer();
                }
                else
                {
                    this.DisplayedAllContainer();
                }
            }
            finally
            {
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CURSOR_STYLE, null);
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.DOING_PROCESSING_CHANGE_CURSOR, false);
               
            }
        }

        /// <summary>
        /// 最大数トースト表示
        /// </summary>
        private void ToastDisplayMaterialMax()
        {
            // config is read through an as cast. Its DisplayMaterialMax is used only when a toast
            // is actually posted.
            EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG) as EntityConfig;

            List<string> keylist = GlobalVariableManager.Instance.GetValue<List<string>>(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST);

            // Any W00022 toast already listed is removed first, so a repeated call replaces that
            // toast with fresh numbers instead of adding another copy.
            String result = keylist.Find(key => key == "W00022");

            if (result != null)
            {
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_REMOVE, "W00022");
            }
            // The toast is posted only for a positive count. Its two format arguments are the
            // configured maximum and the overflow count, in that order; for example, a maximum of
            // 50 and an overcount of 3 pass "50" and "3". IsAutoRemove is false and a close button
            // is shown, so the toast stays until closed.
            int overcount = this.GetMaterialMaxOuverCount();
            if (overcount > 0)
            {
                ToastPopupEntity entity = new ToastPopupEntity()
                {
                    ResourceKey = "W00022",
                    IsAutoRemove = false,
                    IsCloseButton = true,
                    MessageParameter = new string[] { config.DisplayMaterialMax.ToString(), overcount.ToString() }
                };

                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_POST, entity);
            }
        }

        /// <summary>
        /// 削除出来ないトースト表示
        /// </summary>
        private void ToastDeleteMaterialMax()
        {
            // Only removes a listed W00022 toast. Nothing new is posted.
            List<string> keylist = GlobalVariableManager.Instance.GetValue<List<string>>(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST);

            String result = keylist.Find(key => key == "W00022");

            if (result != null)
            {
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_REMOVE, "W00022");
            }
        }

        /// <summary>
        /// 選択不可トースト表示
        /// </summary>
        private void ToastDisplayCouldNotSelectMaterial()
        {
            GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG);

            List<string> keylist = GlobalVariableManager.Instance.GetValue<List<string>>(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST);

            // Uses the same remove-then-post pattern as W00022, but this toast removes itself
            // (IsAutoRemove) and has no close button or message parameters.
            String result = keylist.Find(key => key == "W00025");

            if (result != null)
            {
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_REMOVE, "W00025");
            }

            ToastPopupEntity entity = new ToastPopupEntity()
            {
                ResourceKey = "W00025",
                IsAutoRemove = true,
                IsCloseButton = false
            };

            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_POST, entity);
        }


        /// <summary>
        /// ファイル操作中のコンテナが存在するか
        /// </summary>
        /// <returns>処理中のコンテナの存在</returns>
        private bool ExistsFileOperating()
        {
            // Returns true as soon as any window reports CanOperation as false. An empty list
            // returns false.
            foreach (WindowContainerViewModel wvm in this.materialWindowViewModelList)
            {
                if (wvm.CanOperation == false)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
