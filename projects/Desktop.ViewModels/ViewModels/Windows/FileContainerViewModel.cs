/*
 * Backs a file item shown either on the desktop or inside a stack. For the large view or the list
 * thumbnail it picks a type icon from the file extension, and it flags a missing file through
 * IsLoadingError. Editing runs as a chain of steps. EditFile may first show a warning, then
 * PrepareEditFile posts a request whose callback, OnPrepareEditFile, copies the file into a
 * temporary folder. StartEditFile then runs on a Task, waits for the editor and writes the copy
 * back. After that, FileUpdated and EditFilePostProcess refresh PDF thumbnails and the edit date
 * on the UI thread. Mouse and touch releases share one stopwatch for double-click detection and
 * one 500 ms delayed title edit.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using log4net;
using Livet;
using Livet.Commands;
using Common.Library;
using Common.Library.Utility;
using Desktop.Models;
using selmeTro.Common.Library.Utility;
using _selmeTro.Common.Wpf.Manager;
using System.IO;
using System.Windows.Controls.Primitives;
using _selmeTro.Common.Wpf.Utility;
using _Application.Resource.Properties;
using TELDANEX.Raku2.Core.WaitDataFileEdit;
using TELDANEX.Raku2.Communication.Entities;
using TELDANEX.Raku2.Communication.Events;
using System.Collections.Generic;
using TELDANEX.Raku2.Communication;
using System.Threading.Tasks;
using StackFileVisibilityEnum = System.Windows.Visibility;



namespace Desktop.ViewModels.Windows
{

    /// <summary>
    /// W間.ファイルコンテナのビューモデルクラスです。
    /// </summary>
    [Serializable]
    public class FileContainerViewModel : WindowContainerViewModel, ISerializable
    {
        #region ログ

        /// <summary>
        /// One logger for all instances, named after this class.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        /// <summary>
        /// ファイルコンテナ内のファイル一覧
        /// </summary>
        private ObservableCollection<WindowContainerViewModel> files;

        #region プロパティ

        /// <summary>
        /// ファイルコンテナ内のファイル一覧
        /// </summary>
        public ObservableCollection<WindowContainerViewModel> Files
        {
            get
            {
                if (files == null)
                {
                    // Created on first read, so the getter never returns null.
                    files = new ObservableCollection<WindowContainerViewModel>();
                }
                return files;
            }
        }
        #endregion

        /// <summary>
        /// イメージ
        /// </summary>
        private BitmapImage viewImage;

        /// <summary>
        /// ファイルの拡張子
        /// </summary>
        public string FileExtension { get { return Path.GetExtension(Entity.FileFilename).ToLower(); } }

        /// <summary>
        /// 編集中フラグ
        /// </summary>
        private bool isEditing = false;
        /// <summary>
        /// 編集中フラグ
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return isEditing;
            }
            set
            {
                if (isEditing == value)
                    return;

                // Assigning true also sets CanOperation to false, so other operations are blocked
                // while the item is in edit mode.
                isEditing = value;
                this.CanOperation = !value;
                RaisePropertyChanged((Expression<Func<Boolean>>)(() => this.IsEditing));
            }
        }

        /// <summary>
        /// 編集中の一時ファイルパス
        /// </summary>
        private string tempEditFilepath;

        #region ビューモデルプロパティ

        /// <summary>
        /// ビューのイメージバインド
        /// </summary>
        public BitmapImage ViewImage
        {
            get { return viewImage; }
            set
            {
                // Skips the change notification when the same image instance is assigned again.
                if (EqualityComparer<BitmapImage>.Default.Equals(viewImage, value))
                    return;

                viewImage = value;
                RaisePropertyChanged("ViewImage");
            }
        }

        /// <summary>
        /// 読み込み失敗メッセージ
        /// </summary>
        private string fileReadFailMessage;

        /// <summary>
        /// 読み込み失敗メッセージ
        /// </summary>
        public string FileReadFailMessage
        {
            get { return fileReadFailMessage; }
            set
            {
                if (fileReadFailMessage == value)
                    return;

                fileReadFailMessage = value;
                RaisePropertyChanged("FileReadFailMessage");
            }
        }

        #endregion

        /// <summary>
        /// ページカウンター
        /// </summary>
        private int pageIndex;

        /// <summary>
        /// スクロール制御変数
        /// </summary>
        private PageScrollControl pageScroll = PageScrollControl.None;

        /// <summary>
        /// ページカウンター
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                if (pageIndex == value)
                    return;
                pageIndex = value;
                // The change notification is raised only when the index actually changes.
                RaisePropertyChanged((Expression<Func<Int32>>)(() => this.PageIndex));
            }

        }

        /// <summary>
        /// PDF表示対応フラグ
        /// </summary>
        public bool IsSupportPDF
        {
            get
            {
                // Stored on the entity, so the flag stays with the item's data rather than with
                // the view model.
                return Entity.IsSupportPDF;
            }
            set
            {
                if (object.Equals(Entity.IsSupportPDF, value))
                    return;

                Entity.IsSupportPDF = value;
                RaisePropertyChanged("IsSupportPDF");
            }
        }

        /// <summary>
        ///  ページ切替のスクロール制御の種類です。（本プロパティ用の列挙子）
        /// </summary>
        public enum PageScrollControl
        {
            /// <summary>
            /// スクロール制御なし
            /// </summary>
            None,
            /// <summary>
            /// 左側スクロール
            /// </summary>
            Left,
            /// <summary>
            /// 右側スクロール
            /// </summary>
            Right,
            /// <summary>
            /// 先頭ページスクロール
            /// </summary>
            First,
            /// <summary>
            /// 最終ページスクロール
            /// </summary>
            Last
        }

        /// <summary>
        /// ファイル編集コマンド
        /// </summary>
        private ViewModelCommand editCommand;
        /// <summary>
        /// ファイル編集コマンド
        /// </summary>
        public ViewModelCommand EditCommand
        {
            get
            {
                if (editCommand == null)
                {
                    // Created on first read and reused after that; it runs EditFile.
                    editCommand = new ViewModelCommand(EditFile);
                }
                return editCommand;
            }
        }

        /// <summary>
        /// 「しおり訂正」モードに入れるかを示す値を取得します。
        /// </summary>
        public override bool CanBookCorrect
        {
            get
            {
                //PDFの場合のみしおり訂正が可能
                if (!IsSupportPDF)
                    return false;

                // Computed once and cached for later reads; while the item is not PDF-capable the
                // cache is neither read nor filled.
                if (!canBookCorrect.HasValue)
                    canBookCorrect = EntityUtility.CanBookCorrection(Entity);
                return canBookCorrect.Value;
            }
        }
        private bool? canBookCorrect;

        /// <summary>
        /// ファイル編集後のイベントハンドラ
        /// </summary>
        public EventHandler OnFileUpdated;

        /// <summary>コンストラクタ</summary>
        public FileContainerViewModel()
        {
            // Sets the drag item type and turns drop off for every new instance.
            this.ItemType = MDDragItemType.FILE;
            //ファイルコンテナは、呼び出し先がないので、ドロップ不可にしとく
            this.CanDrop = false;
        }

        #region そのたメソッド

        /// <summary>
        /// クリックされたデスクトップのみページ表示モードへ
        /// </summary>
        public void PageActiveControl()
        {
            // Only sets the base flag; any reaction to it is left to the base class.
            StackfilePageActive = true;
        }

        /// <summary>
        /// リスト表示用のサムネイルイメージを取得する
        /// </summary>
        /// <returns></returns>
        public override BitmapImage CreateListViewThumbnailImage()
        {
            BitmapImage returnThumbnail = null;
            try
            {
                //読み込みエラーの初期化
                IsLoadingError = false;
                if (!string.IsNullOrEmpty(Entity.FileFilename))
                {
                    returnThumbnail = LoadThumbnailImage(Entity.FileFilename);
                    if (returnThumbnail != null)
                    {
                        // Freezing makes the bitmap read-only, which lets WPF share it across
                        // threads.
                        if (returnThumbnail.CanFreeze)
                        {
                            returnThumbnail.Freeze();
                        }
                    }
                    else
                    {
                        //読み込みエラー
                        IsLoadingError = true;
                    }
                }

                //ファイルが存在しない場合は、読み込みエラーフラグをたてる
                if (!File.Exists(Entity.FileFilename))
                    IsLoadingError = true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and ends in a null thumbnail rather than an exception.
                IsLoadingError = true;
                logger.Error("画像ファイルの読み込みに失敗しました。" + ex.Message);
            }
            return returnThumbnail;
        }
        #endregion


        #region オーバーライド

        /// <summary>
        /// 作成作成時初期化処理
        /// </summary>
        public override void InitializeWhenCreating()
        {
            base.InitializeWhenCreating();
            // Width and height come from the desktop configuration kept in the global variables;
            // the cast to EntityConfig must succeed here.
            EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.DESKTOP_CONFIG) as EntityConfig;
            Width = config.FileContainerWindowWidth;
            Height = config.FileContainerWindowHeight;
        }

        protected override void ViewUnloaded()
        {
            base.ViewUnloaded();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public override void OnInitialize()
        {
            base.OnInitialize();

            // A stacked item does no loading here; only a desktop item that is visible and has no
            // image yet loads its picture and checks the file.
            if (IsStackIn)
            {
                if (StackfileParentVisibility == StackFileVisibilityEnum.Visible)
                {
                    //スタックイン先にある
                }
            }
            else
            {
                if (DesktopContainerVisibility == Visibility.Visible && ViewImage == null)
                {
                    LoadPicture();
                    CheckFileExist();
                }
            }

            // When the message resource holds the application-data placeholder, that placeholder
            // is replaced with the real folder path before the file name is put into {0};
            // otherwise the file name is formatted in directly.
            if (Resource.E00011.IndexOf("{%appdata%}") != -1)
            {
                FileReadFailMessage = Resource.E00011.Replace("{%appdata%}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                FileReadFailMessage = string.Format(FileReadFailMessage, Entity.FileFilename);
                return;
            }
            FileReadFailMessage = string.Format(Resource.E00011, Entity.FileFilename);
        }

        protected override void OnUninitialize()
        {
            // The base cleanup runs first, then both the large image and the list thumbnail are
            // released.
            base.OnUninitialize();

            //データのクリア
            DisposeFileData();
            DisposeThumbnailImageData();
        }

        public override void EntityImport()
        {
            base.EntityImport();

            // After an import, a stacked item builds its list thumbnail only when its stack is
            // visible, and a desktop item loads its large image only when the desktop is visible.
            if (IsStackIn)
            {
                if (StackfileParentVisibility == StackFileVisibilityEnum.Visible)
                {
                    ListViewThumbnailImage = CreateListViewThumbnailImage();
                    CheckFileExist();
                }
            }
            else
            {
                if (DesktopContainerVisibility == Visibility.Visible)
                {
                    LoadPicture();
                    CheckFileExist();
                }
            }
        }
        #endregion

        /// <summary>
        /// イメージファイルを読み込む
        /// </summary>
        private void LoadPicture()
        {
            try
            {
                // An empty file name skips loading, but the existence check below still flags it.
                if (!string.IsNullOrEmpty(Entity.FileFilename))
                {
                    BitmapImage bi = LoadBackgroundImage(Entity.FileFilename);
                    if (bi != null)
                    {
                        if (bi.CanFreeze)
                        {
                            bi.Freeze();
                        }
                        ViewImage = bi;
                    }
                    else
                    {
                        //読み込みエラー
                        IsLoadingError = true;
                    }
                }

                //ファイルが存在しない場合は、読み込みエラーフラグをたてる
                if (!File.Exists(Entity.FileFilename))
                    IsLoadingError = true;
            }
            catch (OutOfMemoryException oex)
            {
                // Out-of-memory errors are passed on to the caller instead of being turned into a
                // load error.
                throw oex;
            }
            catch (IOException ioex)
            {
                logger.Error("イメージファイルの読み込みに失敗しました。" + ioex.Message);
                //リトライ処理(2回/0.1secでリトライ)
                bool retryFlg = false;
                // Retries twice, 100 ms apart, and only while the file exists; a successful retry
                // clears the error flag and stops the loop.
                for (int i = 0; i < 2; i++)
                {
                    Thread.Sleep(100);
                    try
                    {
                        logger.Error("読み込みリトライ：" + (i + 1).ToString() + "回目");
                        //ファイルいないのにリトライすると無駄なので
                        if (File.Exists(Entity.FileFilename))
                        {
                            BitmapImage bi = LoadBackgroundImage(Entity.FileFilename);
                            if (bi != null)
                            {
                                if (bi.CanFreeze)
                                {
                                    bi.Freeze();
                                }
                                ViewImage = bi;
                                retryFlg = true;
                                IsLoadingError = false;
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Both retries failed or were skipped, so the item stays flagged as not loaded.
                if (retryFlg == false)
                {
                    logger.Error("イメージファイルの読み込みに失敗しました。");
                    IsLoadingError = true;
                }
            }
            catch (UnauthorizedAccessException uex)
            {
                logger.Error("ファイルのアクセス権がありません。" + uex.Message);
                // Access-denied errors are logged and flagged without any retry.
                IsLoadingError = true;
            }
            catch (Exception ex)
            {
                logger.Error("ファイルの読み込みに失敗しました。" + ex.Message);
                IsLoadingError = true;
            }
        }

        /// <summary>
        /// 与えられたパスからファイルの背景イメージを取得
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private BitmapImage LoadBackgroundImage(string filePath)
        {
            return LoadFileImage(filePath, false);
        }

        /// <summary>
        /// 与えられたパスからファイルのサムネイルイメージを取得
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private BitmapImage LoadThumbnailImage(string filePath)
        {
            return LoadFileImage(filePath, true);
        }

        /// <summary>
        /// 与えられたパスからファイルのサムネイルイメージを取得
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="IsThumbnail">trueならサムネイル、falseなら背景画像</param>
        /// <returns></returns>
        private BitmapImage LoadFileImage(string filePath, bool IsThumbnail)
        {
            string resultFilePath;
            // Matching is case-insensitive on the end of the path; for example, "Report.XLSX" with
            // IsThumbnail true resolves to list_excel.png. The returned image is a type icon from
            // the resource assembly, not the file's own contents.
            string lowerFile = filePath.ToLower();

            if (lowerFile.EndsWith(".docx") || lowerFile.EndsWith(".doc"))
            {
                resultFilePath = IsThumbnail
                    ? "/Application.Resource;component/Images/File/list_word.png"
                    : "/Application.Resource;component/Images/File/icon_word.png";
            }
            else if (lowerFile.EndsWith(".xlsx") || lowerFile.EndsWith(".xls"))
            {
                resultFilePath = IsThumbnail
                    ? "/Application.Resource;component/Images/File/list_excel.png"
                    : "/Application.Resource;component/Images/File/icon_excel.png";
            }
            else if (lowerFile.EndsWith(".pptx") || lowerFile.EndsWith(".ppt"))
            {
                resultFilePath = IsThumbnail
                    ? "/Application.Resource;component/Images/File/list_ppt.png"
                    : "/Application.Resource;component/Images/File/icon_ppt.png";
            }
            else if (lowerFile.EndsWith(".pdf"))
            {
                resultFilePath = IsThumbnail
                    ? "/Application.Resource;component/Images/File/list_pdf.png"
                    : "/Application.Resource;component/Images/File/icon_pdf.png";
            }
            else if (lowerFile.EndsWith(".txt"))
            {
                resultFilePath = IsThumbnail
                    ? "/Application.Resource;component/Images/File/list_txt.png"
                    : "/Application.Resource;component/Images/File/icon_txt.png";
            }
            else
            {
                // Any extension not listed above, or a path with no extension, gets the generic
                // icon.
                resultFilePath = IsThumbnail
                   ? "/Application.Resource;component/Images/File/list_etc.png"
                   : "/Application.Resource;component/Images/File/icon_etc.png";
            }

            // The path is a component resource path inside the resource assembly, not a file on
            // disk.
            return selmeTro.Common.Library.Utility.ImageUtility.CreateBitmapImage(resultFilePath);
        }

        /// <summary>
        /// PDF表示対応フラグの確認を行います。
        /// </summary>
        /// <returns></returns>
        private bool CheckSupportPDF()
        {
            //ファイルパスのチェックは行わない。
            //存在しないファイルであることを警告するために必要。
            IsSupportPDF = Entity.IsSupportPDF;
            // Returns the entity's stored flag; the file path is deliberately not checked.
            return IsSupportPDF;
        }

        /// <summary>
        /// ファイルの存在有無チェック
        /// </summary>
        private void CheckFileExist()
        {
            bool ret = File.Exists(Entity.FileFilename);

            // The flag is reset before the check, so after this call it shows only whether the
            // file exists, whatever an earlier load set.
            IsLoadingError = false;
            if (!ret)
            {
                IsLoadingError = true;
                // The list thumbnail is dropped for a missing file, and only a warning is logged;
                // no dialog is shown.
                DisposeThumbnailImageData();
                // 「E00014=指定したファイルが見つかりません。 {0} ファイルを確認して下さい。」
                var message = string.Format(Resource.E00014, Entity.FileFilename);
                // E00014=指定したファイルが見つかりません。 {0} ファイルを確認して下さい。
                var masterId = "E00014";
                logger.WarnFormat("{0}({1})", message, masterId);
            }
        }

        /// <summary>
        /// ファイルデータのクリア
        /// </summary>
        private void DisposeFileData()
        {
            if (ViewImage != null)
            {
                if (ViewImage.StreamSource != null)
                {
                    // Closes any stream behind the image before dropping the reference.
                    ViewImage.StreamSource.Close();
                }
            }
            ViewImage = null;
        }

        /// <summary>
        /// リストビューでのサムネイルイメージデータのクリア
        /// </summary>
        private void DisposeThumbnailImageData()
        {
            if (ListViewThumbnailImage != null)
            {
                if (ListViewThumbnailImage.StreamSource != null)
                {
                    ListViewThumbnailImage.StreamSource.Close();
                }
            }
            // The property is cleared even when the thumbnail had no stream source.
            ListViewThumbnailImage = null;
        }

        #region 状態遷移のオーバーライド

        /// <summary>
        /// デスクトップ表示へのステートの変更
        /// </summary>
        public override void ChangeVisibility()
        {
            // All four state-change overrides go through ChangeVisibilityCheck, so they share the
            // PDF exception it applies.
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// スタックIN先の展開状態の変更
        /// </summary>
        public override void ChangeStackfileParentVisibility()
        {
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// スタックIN先の表示状態の変更
        /// </summary>
        public override void ChangeStackfileParentDisplayStyle()
        {
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// スタックIN先のページ表示状態の変更
        /// </summary>
        protected override void ChangeStackfilePageActive()
        {
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// アクション：表示状態への変更
        /// </summary>
        protected override void ChangeVisibilityCheck()
        {
            //PDFはこの処理しない
            if (!IsSupportPDF)
                base.ChangeVisibilityCheck();
        }

        /// <summary>
        /// デスクトップ状態で初期化した時に呼ばれる
        /// </summary>
        protected override void DisposeDesktopViewData()
        {
            this.DisposeFileData();
        }

        /// <summary>
        /// リストビュー状態で初期化した時に呼ばれる
        /// </summary>
        protected override void DisposeListViewData()
        {
            DisposeThumbnailImageData();
        }

        /// <summary>
        /// デスクトップ状態で状態を変更した時に呼ばれる
        /// </summary>
        protected override void CreateDesktopViewData()
        {
            // Order matters: the old image is released, the new one is loaded, the PDF flag is
            // refreshed, and the existence check comes last so it sets the final error flag.
            this.DisposeFileData();
            this.LoadPicture();
            this.CheckSupportPDF();
            this.CheckFileExist();
        }

        /// <summary>
        /// リストビュー状態で状態を変更した時に呼ばれる
        /// </summary>
        protected override void CreateListViewData()
        {
            //リストビュー用の画像の作成
            this.ListViewThumbnailImage = CreateListViewThumbnailImage();
            // Runs after the thumbnail is built, so a missing file also clears that new thumbnail.
            this.CheckFileExist();
        }

        #endregion

        /// <summary>
        /// ファイル編集後処理
        /// </summary>
        private void EditFilePostProcess(Task t)
        {
            // Continuation of the edit task, moved onto the UI thread.
            DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
            {
                //ロード前バックアップ前の編集日付を取得
                DateTime nowEditDate = File.GetLastWriteTime(Entity.FileFilename);

                // Only a write time later than both the view model's and the entity's edit date
                // counts as a change; an unchanged file posts nothing.
                if (nowEditDate > EditDate && nowEditDate > Entity.EditDate)
                {
                    //編集日付を登録
                    ChangeEditDate(nowEditDate);

                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BEGIN_MODIFIED);
                }
            }));

        }

        #region ファイル編集処理

        /// <summary>
        /// イベントハンドラ
        /// ファイル編集
        /// </summary>
        public void EditFile()
        {
            Action<DialogButtonEnum> action;

            // A second request while in edit mode is ignored.
            if (IsEditing)
                return;

            string message = null;

            //編集前に警告が必要な場合は警告を出す
            if (IsSupportPDF)
            {
                // The warning code depends on two things when the item is PDF-capable: whether the
                // file is PDF/A and whether bookmark correction is allowed. That gives four
                // possible codes.
                if (PdfUtility.IsPDFAFormat(Entity.FileFilename))
                {
                    if (CanBookCorrect)
                    {
                        message = "W00042";
                    }
                    else
                    {
                        message = "W00034";
                    }
                }
                else
                {
                    if (CanBookCorrect)
                    {
                        message = "W00041";
                    }
                    else
                    {
                        message = "W00040";
                    }
                }
            }
            else if (PdfUtility.IsPdf(Entity.FileFilename) && PdfUtility.IsPDFAFormat(Entity.FileFilename))
            {
                message = "W00035";
            }

            if (message != null)
            {
                logger.InfoFormat("編集前にユーザーに警告表示:{0}", message);
                // Editing goes on only when the user presses OK; Cancel just closes the dialog.
                MDCommonDialog.ShowDialog(message, MDCommonDialog.DialogButtonType.OKCancel, action = (result) =>
                {
                    if (result == DialogButtonEnum.OK)
                    {
                        PrepareEditFile();
                    }
                });
            }
            else
            {
                PrepareEditFile();
            }
        }

        /// <summary>
        /// ファイル編集の準備
        /// （編集中のファイルか調べる）
        /// </summary>
        private void PrepareEditFile()
        {
            // Editing does not start here: the request is posted with OnPrepareEditFile as its
            // callback, and the next step runs only when that callback is called.
            MaterialEditingRequestData data = new MaterialEditingRequestData
            {
                GUID = Entity.GUID,
                CallbackAction = OnPrepareEditFile
            };

            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.TO_GROUP_EDITING_FILE_DATA, data);
        }

        /// <summary>
        /// ファイル編集の開始
        /// </summary>
        private void StartEditFile()
        {
            bool onFileUpdated = false;
            try
            {
                // Subscribed before any work, so the finally block can raise it even when editing
                // fails.
                OnFileUpdated += FileUpdated;
                //一時フォルダにコピーしたファイル
                //ファイル編集してデスクトップへ登録を行う
                //編集中の警告の抑止（編集完了通知が必要なので来る可能性がある）
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.END_CHECK_EDITING_FILE);

                Dictionary<string, string> editingFiles = GetEditingFiles();
                // Records this item by GUID with its current title in the shared editing list,
                // overwriting any earlier entry for the same GUID.
                editingFiles[Entity.GUID] = Title;
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.EDITING_FILE_LIST, editingFiles);

                //ファイルを編集する
                if (FileEditUtility.Edit(tempEditFilepath, 1000, 2000))
                {
                    //（アプリケーションが問題なく起動またはクラウド上のアプリケーション保護によって編集終了を検知できた場合）ファイルを上書き更新する
                    UpdateFile();
                    // Set only when the editor reported success and the write-back finished; any
                    // exception leaves it false.
                    onFileUpdated = true;
                }
            }
            catch (Rk2EDataFileEditException e)
            {
                // Only the two listed error details show a dialog; any other detail is swallowed
                // without a message.
                switch (e.ErrorDetail)
                {
                    case Rk2EDataFileEditException.WaitDataFileEditError.REGISTERD_APPLICATION_IS_NOTHING:
                        logger.Error("関連づいているアプリケーションが存在しない", e);
                        MDCommonDialog.ShowDialog("E00046", MDCommonDialog.DialogButtonType.OK, (_) => { });
                        break;
                    case Rk2EDataFileEditException.WaitDataFileEditError.REGISTERD_APPLICATION_EXCUTE_FAIL:
                        logger.Error("関連づいているアプリケーション起動失敗", e);
                        MDCommonDialog.ShowDialog("E00047", MDCommonDialog.DialogButtonType.OK, (_) => { });
                        break;
                }
            }
            catch (UnauthorizedAccessException uex)
            {
                logger.Error("ファイル更新失敗", uex);
                MDCommonDialog.ShowDialog("E00048", MDCommonDialog.DialogButtonType.OK, (_) => { });
            }
            catch (IOException ex)
            {
                logger.Error("ファイル更新失敗", ex);
                // The file name is passed as an argument to the message.
                MDCommonDialog.ShowDialog("E00049", MDCommonDialog.DialogButtonType.OK, (_) => { }, new string[] { Entity.FileFilename });
            }
            finally
            {
                //編集が終わればキャッシュファイルは不要の為削除
                IOHelper.DeleteLocalDirectory(Path.GetDirectoryName(tempEditFilepath));

                //編集解除
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.END_EDITING_FILE, new MaterialEditingRequestData { GUID = this.Entity.GUID });

                // Removing the GUID undoes the entry made above, whatever the outcome.
                Dictionary<string, string> editingFiles = GetEditingFiles();
                editingFiles.Remove(Entity.GUID);
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.EDITING_FILE_LIST, editingFiles);

                if (OnFileUpdated != null)
                {
                    // The success flag travels as the sender argument, and FileUpdated casts it
                    // back to bool.
                    OnFileUpdated(onFileUpdated, null);
                }
            }
        }

        /// <summary>
        /// 編集中のファイル一覧を取得する
        /// 存在しない場合は作成し、GlobalVariableManagerに登録した後に返却する
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetEditingFiles()
        {
            // Always returns the dictionary instance stored in the globals, creating and storing
            // an empty one on first use, so callers change the shared list directly.
            if (GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.EDITING_FILE_LIST))
            {
                return (Dictionary<string, string>)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.EDITING_FILE_LIST);
            }
            else
            {
                Dictionary<string, string> files = new Dictionary<string, string>();
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.EDITING_FILE_LIST, files);
                return files;
            }
        }

        /// <summary>
        /// ファイル更新処理
        /// </summary>
        private void UpdateFile()
        {
            //デスクトップに存在するファイルを書き換える
            bool retainAttributes = true;
            // The desktop file is first argument and the edited temporary copy second, with
            // attributes kept.
            IOHelper.ReplaceFile(Entity.FileFilename, tempEditFilepath, retainAttributes);

        }

        /// <summary>
        /// ファイル更新完了後の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileUpdated(object sender, EventArgs e)
        {
            DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
            {
                // Unsubscribes itself, so each StartEditFile call triggers it only once.
                OnFileUpdated -= FileUpdated;

                bool fileUpdated = (bool)sender;
                // Cached images are deleted and a thumbnail refresh is posted only for PDF-capable
                // items whose file was actually written back.
                if (fileUpdated && IsSupportPDF)
                {
                    EntityUtility.DeleteCacheImageFiles(Entity);
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.REFRESH_DESKTOP_ITEM_FILE_THUMBNAIL, this);
                }
            }));
        }
        #endregion

        /// <summary>
        /// One stopwatch shared by mouse and touch releases, so a click followed by a tap can also
        /// count as a double action.
        /// </summary>
        private readonly Stopwatch doubleTapStopwatch = new Stopwatch();

        public void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            logger.Debug("MouseLeftButtonUp");
            // Every release toggles the delayed title edit before the double check, so the second
            // release of a double click cancels the edit the first one scheduled.
            CheckEditTitleAction();
            if (!CheckDouble())
                return;
            logger.Debug("double click");
            EditFile();
        }

        public void TouchUp(object sender, TouchEventArgs e)
        {
            logger.Debug("TouchUp");
            CheckEditTitleAction();
            if (!CheckDouble())
                return;
            logger.Debug("double tap");
            EditFile();
        }

        private Action cancelAction = null;

        private void CheckEditTitleAction()
        {
            if (cancelAction == null)
            {
                logger.Debug("CheckEditTitleAction generate delay-action");
                // The first release schedules EditTitle to run after 500 ms and keeps the returned
                // action; a second release before then calls that action and clears it.
                cancelAction = TimerUtility.DelayAction(500, () =>
                {
                    EditTitle();
                });
            }
            else
            {
                logger.Debug("CheckEditTitleAction cancel delay-action");
                cancelAction();
                cancelAction = null;
            }
        }

        private void EditTitle()
        {
            // Cleared when the delay fires, so the next release schedules a new title edit instead
            // of calling a spent action.
            cancelAction = null;
            ClickTitleTextBox(null, null);
        }

        private bool CheckDouble()
        {
            // The stopwatch is restarted on every call, so each release is timed against the
            // previous one. On the first call the watch has never run, so the elapsed time is zero
            // and the result is false. For example, releases at 0 s and 0.3 s return true on the
            // second.
            TimeSpan elapsed = doubleTapStopwatch.Elapsed;
            doubleTapStopwatch.Restart();

            if(elapsed!=TimeSpan.Zero && elapsed<TimeSpan.FromSeconds(0.5))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 編集準備完了後処理
        /// </summary>
        private void OnPrepareEditFile()
        {
            DirectoryInfo editFileDirectory = null;
            // 編集準備完了
            bool doneEditPrepare = false;
            // The flag marks a failed preparation, and the finally block uses it to clean up.
            try
            {
                // ファイルをキャッシュフォルダにコピー
                editFileDirectory = IOHelper.CreateTempFolderEditFile();
                string editFileTitle = Title;
                // The title is made valid as a file name, because it becomes the name of the
                // temporary copy.
                FileUtility.CheckValidFileName(ref editFileTitle);

                var extension = FileExtension;

                // コピー後のファイルパスを控えておく
                tempEditFilepath = FileUtility.GetUniquePath(editFileDirectory, editFileTitle, extension);

                // A null path means no unique name could be built in the temporary folder, so the
                // user is warned and editing stops.
                if (tempEditFilepath == null)
                {
                    logger.Debug("ユニークなファイル名を作成できませんでした。");

                    MDCommonDialog.ShowDialog("W00027", MDCommonDialog.DialogButtonType.OK, (_) => { }, new string[] { editFileTitle });
                    // 編集に失敗したら、これ以降の処理に進まない。
                    doneEditPrepare = true;
                    return;
                }
                // The original is copied into the temporary folder, and the editor then works only
                // on this copy.
                IOHelper.CopyFile(Entity.FileFilename, tempEditFilepath, true);
            }
            catch (UnauthorizedAccessException uex)
            {
                logger.Error("ファイル編集：ファイルコピー失敗", uex);
                MDCommonDialog.ShowDialog("E00044", MDCommonDialog.DialogButtonType.OK, (_) => { });
                doneEditPrepare = true;
                return;
            }
            catch (IOException ex)
            {
                logger.Error("ファイル編集：ファイルコピー失敗", ex);
                MDCommonDialog.ShowDialog("E00045", MDCommonDialog.DialogButtonType.OK, (_) => { }, new string[] { Entity.FileFilename });
                doneEditPrepare = true;
                return;
            }
            finally
            {
                // 編集準備失敗時
                if (doneEditPrepare)
                {
                    // On failure, the temporary folder is deleted if it was created, and
                    // END_EDITING_FILE is posted to release the edit request.
                    if (editFileDirectory != null)
                    {
                        IOHelper.DeleteLocalDirectory(editFileDirectory.FullName);
                    }
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.END_EDITING_FILE, new MaterialEditingRequestData { GUID = this.Entity.GUID });
                }
            }

            // ファイル編集
            Task task = new Task(StartEditFile);
            // The edit runs off the UI thread; the continuation is attached after Start, which
            // still runs even when the task has already finished.
            task.Start();
            task.ContinueWith(EditFilePostProcess);
        }

    }
}
