/*
 * Holds the state behind one image window: the picture read from Entity.ImageFilename, the ink
 * annotations drawn over it, and the commands for pen, eraser, clear, edit toggle, rotation and
 * book correction. Which image gets built depends on where the item is shown. On the desktop,
 * LoadPicture fills ViewImage and the ink canvas is sized to it. Inside a stack,
 * CreateComposeImage merges the strokes into ComposeImage, and list views get a smaller thumbnail.
 * MakeStrokes binds ImageStrokes to Entity.Stroke and registers a change handler, so each stroke
 * edit updates the edit date and thumbnail and posts list-refresh and save messages. The lifecycle
 * overrides decide when images are loaded and released, and CheckImageExist then sets
 * IsLoadingError from whether the image for the current mode exists.
 */
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Utility;
using log4net;
using Livet;
using Livet.Commands;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Imaging;
using _Application.Resource.Properties;

namespace Desktop.ViewModels.Windows
{
    /// <summary>
    /// コンテンツ入れ物の ViewModel クラス
    /// </summary>
    [Serializable()]
    public class ImageviewerContainerViewModel : WindowContainerViewModel, ISerializable
    {
        /// <summary> ロガー </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary> イメージ用ストローク </summary>
        private StrokeCollection imageStrokes;
        /// <summary> 合成済みイメージ </summary>
        private BitmapImage composeImage;
        // 注記には使わないが描写用に必要なイメージ　outなどの関係で必要
        /// <summary> ビュー画像 </summary>
        private BitmapSource viewImage;
        /// <summary> 消しゴムコマンド </summary>
        private ViewModelCommand eraserCommand;
        /// <summary> ペンコマンド </summary>
        private ViewModelCommand penCommand;
        /// <summary> 全消去コマンド </summary>
        private ViewModelCommand clearCommand;
        /// <summary> 編集コマンド </summary>
        private ViewModelCommand editCommand;
        /// <summary> 回転ボタン </summary>
        private ViewModelCommand rotationCommand;
        /// <summary> 書籍補正ボタン </summary>
        private ViewModelCommand bookCorrectionCommand;
        /// <summary> 指除去ボタン </summary>
        private ViewModelCommand deleteFingerPartCommand;

        /// <summary> 全体の大きさを保持 </summary>
        private Size imageContainerSize = new Size();
        /// <summary> 編集中フラグ </summary>
        private bool isEditing;
        /// <summary> 注記キャンバスの編集モード（ペン・消しゴム） </summary>
        private System.Windows.Controls.InkCanvasEditingMode editingMode = System.Windows.Controls.InkCanvasEditingMode.Ink;

        /// <summary> 補正済み </summary>
        private bool isCorrected;

        /// <summary> 画像ファイル読み込み失敗メッセージ </summary>
        private string fileReadFailMessage;

        /// <summary>
        /// ストローク編集監視クラス
        /// </summary>
        private EventSweep strokeSweep = new EventSweep();

        /// <summary>
        /// 初期化
        /// </summary>
        public ImageviewerContainerViewModel()
        {
            // Tree上位のドラッグアンドドロップ指定
            ItemType = MDDragItemType.ItemTypeTreeFolder;
            // デスクトップにドロップ可能
            CanDrop = true;
            // Starts with an empty collection so that the ImageStrokes.Count checks in the image
            // builders work before MakeStrokes swaps in Entity.Stroke.
            ImageStrokes = new StrokeCollection();
        }

        /// <summary>
        /// 注記ストローク
        /// </summary>
        public StrokeCollection ImageStrokes
        {
            get
            {
                return this.imageStrokes;
            }

            set
            {
                // Compares references, so assigning the same collection object raises no
                // notification. The stroke change listener is not attached here; MakeStrokes
                // attaches it separately.
                if (this.imageStrokes == value)
                {
                    return;
                }

                this.imageStrokes = value;

                this.RaisePropertyChanged(() => this.ImageStrokes);
            }
        }

        /// <summary>
        /// 画面の大きさを取得・設定する
        /// </summary>
        public Size ImageContainerSize
        {
            get
            {
                return this.imageContainerSize;
            }

            set
            {

                // Size is a value type compared by width and height, so assigning equal dimensions
                // raises no notification.
                if (imageContainerSize == value)
                {
                    return;
                }

                this.imageContainerSize = value;

                this.RaisePropertyChanged(() => this.ImageContainerSize);
            }
        }

        /// <summary>
        /// 注記込み合成済み画像
        /// </summary>
        public BitmapImage ComposeImage
        {
            get
            {
                return this.composeImage;
            }

            set
            {
                // This is a reference comparison, so a rebuilt image with identical pixels still
                // notifies the view.
                if (this.composeImage == value)
                {
                    return;
                }
                this.composeImage = value;
                // 注記の場合はここにアタッチすることで、外部のコントロールで反映させる
                this.RaisePropertyChanged(() => this.ComposeImage);
            }
        }

        /// <summary>
        /// ビュー画像
        /// 本体フラグが立っている時だけ使用する
        /// </summary>
        public BitmapSource ViewImage
        {
            get
            {
                return this.viewImage;
            }

            set
            {
                // Two nulls count as equal, so clearing an image that is already empty does
                // nothing.
                if (Equals(this.viewImage, value))
                {
                    return;
                }
                this.viewImage = value;
                // A null image leaves ImageContainerSize at its last value. Width and Height are
                // in device-independent units of 1/96 inch, so a 1920-pixel-wide image stored at
                // 192 dpi gives a canvas width of 960.
                if (value != null)
                {
                    // 注記キャンバスは画像の大きさに合わせる
                    this.ImageContainerSize = new Size(value.Width, value.Height);
                }
                // この場合は直接描写できるのでこちらにアタッチする
                this.RaisePropertyChanged("ViewImage");
            }
        }

        /// <summary>
        /// 画像ファイル読み込み失敗メッセージ
        /// </summary>
        public string FileReadFailMessage
        {
            get
            {
                return this.fileReadFailMessage;
            }

            set
            {
                if (this.fileReadFailMessage == value)
                {
                    return;
                }

                this.fileReadFailMessage = value;

                this.RaisePropertyChanged("FileReadFailMessage");
            }
        }

        /// <summary>
        /// ScanSnap の生データを保持しているか
        /// </summary>
        public override bool HasScanSnapRawData
        {
            // Read straight from Entity, so the view only learns of a change through the
            // notifications raised by the RawID setter.
            get { return Entity.HasScanSnapRawData; }
        }

        public override Raws RawID
        {
            get
            {
                return this.Entity.RawList;
            }
            set
            {
                if (this.Entity.RawList == value)
                {
                    return;
                }

                this.Entity.RawList = value;

                // HasScanSnapRawData and DeleteFingerPartVisible are computed from Entity, so the
                // view is told to re-read them. Both correction commands re-query CanExecute
                // because their enabling tests depend on the raw data. Reading
                // BookCorrectionCommand here also creates it if it does not exist yet.
                this.RaisePropertyChanged("RawID");
                this.RaisePropertyChanged("HasScanSnapRawData");
                this.RaisePropertyChanged("DeleteFingerPartVisible");
                this.BookCorrectionCommand.RaiseCanExecuteChanged();
                this.DeleteFingerPartCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// 指除去ボタン表示
        /// </summary>
        public bool DeleteFingerPartVisible
        {
            get
            {
                // Recomputed on every read with no backing field, so the view sees a new value
                // only when RawID raises its notification.
                return CanDeleteFingerPart();
            }
        }

        /// <summary>
        /// 編集コマンド
        /// </summary>
        public ViewModelCommand EditCommand
        {
            get
            {
                // Created on first access and then reused; every command property here follows
                // this lazy pattern.
                if (editCommand == null)
                {
                    editCommand = new ViewModelCommand(Edit);
                }

                return editCommand;
            }
        }

        /// <summary>
        /// ペンコマンド
        /// </summary>
        public ViewModelCommand PenCommand
        {
            get
            {
                if (penCommand == null)
                {
                    penCommand = new ViewModelCommand(Pen);
                }

                return penCommand;
            }
        }

        /// <summary>
        /// 全消去コマンド
        /// </summary>
        public ViewModelCommand ClearCommand
        {
            get
            {
                if (clearCommand == null)
                {
                    clearCommand = new ViewModelCommand(Clear);
                }

                return clearCommand;
            }
        }

        /// <summary>
        /// 消しゴムコマンド
        /// </summary>
        public ViewModelCommand EraserCommand
        {
            get
            {
                if (eraserCommand == null)
                {
                    eraserCommand = new ViewModelCommand(Eraser);
                }

                return eraserCommand;
            }
        }

        /// <summary>
        /// 回転コマンド
        /// </summary>
        public ViewModelCommand RotationCommand
        {
            get
            {
                if (rotationCommand == null)
                {
                    rotationCommand = new ViewModelCommand(Rotation);
                }

                return rotationCommand;
            }
        }

        /// <summary>
        /// 書籍補正コマンド
        /// </summary>
        public ViewModelCommand BookCorrectionCommand
        {
            get
            {
                if (this.bookCorrectionCommand == null)
                {
                    // Enabled through CanBookCorrection, which requires ScanSnap raw data.
                    this.bookCorrectionCommand = new ViewModelCommand(this.CorrectBook, this.CanBookCorrection);
                }

                return this.bookCorrectionCommand;
            }
        }

        /// <summary>
        /// 指除去コマンド
        /// </summary>
        public ViewModelCommand DeleteFingerPartCommand
        {
            get
            {
                if (this.deleteFingerPartCommand == null)
                {
                    // Runs the same CorrectBook action as book correction; only the enabling test
                    // differs. CorrectBook itself picks the confirmation dialog from
                    // HasScanSnapRawData.
                    this.deleteFingerPartCommand = new ViewModelCommand(this.CorrectBook, this.CanDeleteFingerPart);
                }

                return this.deleteFingerPartCommand;
            }
        }

        /// <summary>
        /// 拡張子がjpegで、PdfDpiチェックを行う必要があるファイル
        /// </summary>
        /// <remarks>nullチェックを行うこと</remarks>
        public bool IsSupportJpegDpi
        {
            get
            {
                // The result is cached in Entity as a nullable, where null means not yet checked.
                // It becomes true only for a JPEG extension whose DPI the retouch check accepts.
                if (!this.Entity.IsSupportJpegDpi.HasValue)
                {
                    try
                    {
                        this.Entity.IsSupportJpegDpi = ImageUtility.IsJpegExtension(Entity.ImageFilename)
                            && TeldanexSsBookUtility.IsRetouchSupportDpi(Entity.ImageFilename);
                    }
                    catch (Exception ex)
                    {
                        // On failure the cache stays null, so this read returns false and the
                        // check is tried again on the next read.
                        logger.Error("ImageViewer Loaded", ex);
                    }
                }

                // Comparing with true maps both null and false to false, so callers always get a
                // plain boolean.
                return this.Entity.IsSupportJpegDpi == true;

            }

            set
            {
                // The setter only writes the cache and raises no notification, so
                // DeleteFingerPartVisible does not refresh from it.
                if (this.Entity.IsSupportJpegDpi == value)
                {
                    return;
                }

                this.Entity.IsSupportJpegDpi = value;
            }
        }

        /// <summary>
        /// 編集中フラグを取得・設定する
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return this.isEditing;
            }

            set
            {

                if (this.isEditing == value)
                {
                    return;
                }

                // While editing, general operations and resizing are blocked; leaving edit mode
                // re-enables both. For example, pressing Edit once sets this to true, which makes
                // CanOperation and CanSizeChange false.
                this.isEditing = value;
                // 編集中の場合は操作できるものを限定する
                this.CanOperation = !value;
                this.CanSizeChange = !value;
                this.RaisePropertyChanged(() => this.IsEditing);
            }
        }

        /// <summary>
        /// 注記キャンバスの編集モードを取得・設定する
        /// </summary>
        public System.Windows.Controls.InkCanvasEditingMode EditingMode
        {
            get
            {
                return this.editingMode;
            }

            set
            {
                if (this.editingMode == value)
                {
                    return;
                }

                this.editingMode = value;
                this.RaisePropertyChanged(() => this.EditingMode);
            }
        }

        /// <summary>
        /// シリアライズ時のアクションを指定
        /// </summary>
        /// <param name="info">SerializationInfoオブジェクト</param>
        /// <param name="context">StreamingContextオブジェクト</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Serializes only an item element carrying the entity GUID, not the image or strokes,
            // so a receiver can identify the entity but gets none of its content.
            info.AddValue("item", "<item type=\"imageviewer\">" + this.Entity.GUID + "</item>");

        }

        /// <summary>
        /// 注記ありのスナップイメージを作成して返す
        /// </summary>
        /// <returns>注記合成イメージ</returns>
        public BitmapImage CreateComposeImage()
        {
            logger.Info(this.ToString() + ":CreateComposeImage()");
            // 設計では[A]モード
            BitmapImage ret = null;

            // Any failure other than OutOfMemoryException is logged, sets IsLoadingError and
            // leaves ret null. Callers such as CheckImageExist then see a null ComposeImage and
            // show the error state.
            try
            {
                // エラー状態初期化
                this.IsLoadingError = false;
                // The maximum decode sizes come from the global EntityConfig.
                var globalManager = GlobalVariableManager.Instance;
                var config = globalManager.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;

                // 注釈がある場合
                if (this.ImageStrokes.Count > 0)
                {
                    // With annotations, the file and its strokes are merged into one image,
                    // decoded no larger than ImageViewerImageSizeMax.
                    ret = ImageUtility.CreateComposeImageDecodePixel(Entity.ImageFilename, this.ImageStrokes, config.ImageViewerImageSizeMax);

                    // 重くなるので、FreeZにしておく
                    if (ret.CanFreeze)
                    {
                        // Freezing makes the bitmap read-only, so WPF can share it across threads
                        // and skips change tracking for it.
                        ret.Freeze();
                    }
                }
                else
                {
                    // 注釈がない場合は画像を読み込んだ状態で返す
                    ret = selmeTro.Common.Library.Utility.ImageUtility.LoadBitmapImage(Entity.ImageFilename, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad, config.ImageViewerImageSizeMax, -1);

                    // 重くなるので、FreeZにしておく
                    if (ret.CanFreeze)
                    {
                        ret.Freeze();
                    }
                }
            }
            catch (OutOfMemoryException oex)
            {
                // Out-of-memory is passed on to the caller instead of being turned into a loading
                // error.
                throw oex;
            }
            catch (Exception ex)
            {
                this.IsLoadingError = true;
                logger.Error("画像ファイルの読み込みに失敗しました。" + ex.Message);
            }

            // A null result here means the load failed.
            return ret;
        }

        /// <summary>
        /// 注記ありのスナップイメージを作成して返す
        /// </summary>
        /// <returns>注記合成イメージ</returns>
        public override BitmapImage CreateListViewThumbnailImage()
        {
            logger.Info(this.ToString() + ":CreateListViewThumbnailImage()");
            BitmapImage ret = null;

            // Follows the same flow as CreateComposeImage but sized for the list. Here
            // OutOfMemoryException is caught with everything else, so this method returns null
            // instead of throwing.
            try
            {
                // エラー状態初期化
                IsLoadingError = false;
                var globalManager = GlobalVariableManager.Instance;
                var config = globalManager.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;

                // 注釈がある場合
                if (this.ImageStrokes.Count > 0)
                {
                    // With annotations, the merge receives both the viewer and thumbnail maxima.
                    // Without annotations, the file is simply decoded at the thumbnail limit.
                    ret = ImageUtility.CreateComposeImageDecodePixelForThumnail(Entity.ImageFilename, this.ImageStrokes, config.ImageViewerImageSizeMax, config.ImageViewerThumbnailImageSizeMax);
                    // 重くなるので、FreeZにしておく
                    if (ret.CanFreeze)
                    {
                        ret.Freeze();
                    }
                }
                else
                {
                    // 注釈がない場合は画像を読み込んだ状態で返す
                    ret = selmeTro.Common.Library.Utility.ImageUtility.LoadBitmapImage(Entity.ImageFilename, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad, config.ImageViewerThumbnailImageSizeMax, -1);

                    // 重くなるので、FreeZにしておく
                    if (ret.CanFreeze)
                    {
                        ret.Freeze();
                    }
                }
            }
            catch (Exception ex)
            {
                IsLoadingError = true;
                logger.Error("画像ファイルの読み込みに失敗しました。" + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// 初期化時の処理
        /// </summary>
        public override void InitializeWhenCreating()
        {
            // Adds nothing to the base initialization.
            base.InitializeWhenCreating();
        }

        /// <summary>
        /// 表示用の画像が作成済みかチェックする。
        /// true:作成済み
        /// false:未作成（エラー表示が必要）
        /// </summary>
        public bool IsNoErrorImage()
        {
            // The image that must exist depends on where the item is shown. A stack in desktop
            // view needs ComposeImage, a stack in list view needs ListViewThumbnailImage, and the
            // desktop needs ViewImage. A stack with any other display style counts as having an
            // image and returns true.
            if (IsStackIn)
            {
                // スタック
                if (StackfileParentDisplayStyle == DisplayStyleControl.DesktopView)
                {
                    if (this.ComposeImage == null)
                    {
                        // 場所ファイルのビューの場合、ComposeImageを作成出来ていないならfalseを返却
                        return false;
                    }
                }
                else if (StackfileParentDisplayStyle == DisplayStyleControl.ListView)
                {
                    if (this.ListViewThumbnailImage == null)
                    {
                        // 場所ファイルのリストの場合、ListViewThumbnailImageを作成出来ていないならfalseを返却
                        return false;
                    }
                }
            }
            else
            {
                // デスクトップ
                if (this.ViewImage == null)
                {
                    // デスクトップビューの場合、ViewImageを作成出来ていなければ、falseを返却
                    return false;
                }
            }
            return true;
        }
        #region eventhanders
        /// <summary>
        /// ストローク変更時のイベントハンドラ
        /// </summary>
        /// <param name="sender">StrokeCollectionオブジェクト</param>
        /// <param name="e">StrokeCollectionChangedEventArgsオブジェクト</param>
        private void Imagestrokes_strokeschanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            // 編集日時更新（ファイルも）
            this.ChangeEditDate();
            // 以前はこの実装だったため、強制的に更新
            this.ListViewThumbnailImage = this.CreateListViewThumbnailImage();
            // リストViewはコマンドが実行された時、一覧を更新する
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.REFRESH_LIST_COMMAND);
            // 素材情報を保存
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);
        }
        #endregion

        #region commands
        /// <summary>
        /// 編集
        /// </summary>
        private void Edit()
        {
            logger.Info("OP:イメージビューワ 編集ボタン押下");
            // Toggles the flag; the IsEditing setter then locks or unlocks operations and
            // resizing.
            this.IsEditing = !this.IsEditing;
        }

        /// <summary>
        /// 注釈全削除メソッド
        /// </summary>
        public void Clear()
        {
            logger.Info("OP:イメージビューワ 全消去ボタン押下");
            // Empties the bound collection in place. While the MakeStrokes listener is attached,
            // this goes through the stroke-change handler, which saves and refreshes as it does
            // for any other edit.
            this.ImageStrokes.Clear();
        }
        /// <summary>
        /// 消しゴム
        /// </summary>
        public void Eraser()
        {
            logger.Info("OP:イメージビューワ 消しゴムツールボタン押下");
            // EraseByStroke removes a whole stroke when the eraser touches it, rather than cutting
            // away part of it.
            this.EditingMode = System.Windows.Controls.InkCanvasEditingMode.EraseByStroke;

        }

        /// <summary>
        /// Pen
        /// </summary>
        public void Pen()
        {
            logger.Info("OP:イメージビューワ ペンツールボタン押下");
            // Returns the canvas to normal drawing.
            this.EditingMode = System.Windows.Controls.InkCanvasEditingMode.Ink;

        }

        /// <summary>
        /// 回転
        /// </summary>
        public void Rotation()
        {
            logger.Info("OP:イメージビューワ 回転ボタン押下");
            // Without a displayed image there is no size to map the strokes against, so nothing is
            // rotated.
            if (this.ViewImage == null)
            {
                return;
            }
            // 画像ファイルを右に90度回して保存し、注記も同じだけ回す
            var size = this.ImageContainerSize;
            // size keeps the container size from before the reload, because LoadPicture replaces
            // ImageContainerSize. The file is turned 90 degrees clockwise and re-encoded, in the
            // format given by its extension, over the same path.
            try
            {
                var turned = new TransformedBitmap(selmeTro.Common.Library.Utility.ImageUtility.LoadBitmapImage(Entity.ImageFilename, BitmapCacheOption.OnLoad), new System.Windows.Media.RotateTransform(90));
                RawImageUtility.SaveImageData(RawImageUtility.GetEncodedImageData(turned, Path.GetExtension(Entity.ImageFilename)), Entity.ImageFilename);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // If reading or saving fails, the strokes, edit date and displayed image are left
                // untouched.
                logger.Error("イメージファイルの回転に失敗しました。" + ex.Message);
                return;
            }
            // Makes the next LoadPicture bypass the WPF image cache, which would otherwise return
            // the pre-rotation picture for the same path.
            this.isCorrected = true;
            this.LoadPicture();
            // 読み直した画像は表示幅に縮められるので、注記も同じ割合で合わせる
            var scale = this.ImageContainerSize.Width / size.Height;
            // scale is the new container width divided by the old height. The matrix sends (x, y)
            // to (scale*(H - y), scale*x), where H is the old height: a clockwise quarter turn.
            // Example: an old size of 400x300 and a reloaded width of 150 give scale 0.5. The old
            // bottom-right corner (400, 300) then goes to (0, 200), and (0, 0) goes to (150, 0).
            // Passing false leaves the pen tip shapes unchanged.
            this.ImageStrokes.Transform(new System.Windows.Media.Matrix(0, scale, -scale, 0, size.Height * scale, 0), false);
            // Marks the item as edited and broadcasts a material state change so other views pick
            // up the new file.
            this.ChangeEditDate();
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MaterialStateChange);
        }

        /// <summary>
        /// 書籍補正ボタン可否
        /// </summary>
        public bool CanBookCorrection()
        {
            // Book correction needs ScanSnap raw data, while finger removal needs its absence, so
            // at any moment at most one of the two commands is enabled.
            return HasScanSnapRawData;
        }

        /// <summary>
        /// 指消去判定
        /// </summary>
        public bool CanDeleteFingerPart()
        {
            // PDFから代替された場合、指除去ができない
            return EntityUtility.CanBookCorrection(this.Entity) && !HasScanSnapRawData && IsSupportJpegDpi;
        }

        /// <summary>
        /// 書籍補正
        /// </summary>
        public void CorrectBook()
        {
            logger.Info("CorrectBook IN");
            // The two branches differ only in the confirmation message. In either one, a Yes
            // answer runs CorrectBookMainProcess and a No answer is only logged.
            if (HasScanSnapRawData)
            {
                MDCommonDialog.ShowDialog("M00012", MDCommonDialog.DialogButtonType.YesNo, result =>
                {
                    if (result == DialogButtonEnum.Yes)
                    {
                        // ここの中で書籍補正を呼び出します。
                        logger.Info("OP:[M00012]了承");
                        CorrectBookMainProcess();
                    }
                    else
                    {
                        logger.Info("OP:[M00012]拒否");
                    }
                });
            }
            else
            {
                MDCommonDialog.ShowDialog("M00014", MDCommonDialog.DialogButtonType.YesNo, result =>
                {
                    if (result == DialogButtonEnum.Yes)
                    {
                        // ここの中で書籍補正を呼び出します。
                        logger.Info("OP:[M00014]了承");
                        CorrectBookMainProcess();
                    }
                    else
                    {
                        logger.Info("OP:[M00014]拒否");
                    }
                });
            }
        }

        private void CorrectBookMainProcess()
        {
            try
            {
                // CorrectBookPostProcess is handed over as a callback taking a Task; it checks
                // afterwards whether the image file was rewritten.
                var ssbook = new TeldanexSsBookUtility(Entity, 1, CorrectBookPostProcess);

                // 指除去はバージョンチェック
                if (DeleteFingerPartVisible
                    && ssbook.IsSsBookInstalled() && !ssbook.IsVersionSuitable())
                {
                    // The version check applies only when finger removal is the active case. An
                    // installed but unsuitable viewer shows W00044 and stops before anything is
                    // prepared.
                    logger.Warn("ImageViewer 補正ビューアのバージョンが古い");
                    MDCommonDialog.ShowDialog("W00044", MDCommonDialog.DialogButtonType.OK, result => { });
                   return;
                }

                // Prepare returns the path to open; a null or empty result means nothing is
                // launched.
                string previewPath = ssbook.Prepare(null, null);
                if (!string.IsNullOrEmpty(previewPath))
                {
                    ssbook.ExecTeldanexSsBook(previewPath);
                }

            }
            catch (Exception ex)
            {
                // Any failure while preparing or launching is logged and reported with E00027
                // instead of reaching the command.
                logger.Error("補正エラー", ex);
                MDCommonDialog.ShowDialog("E00027", MDCommonDialog.DialogButtonType.OK, result => { });
            }

        }

        private void CorrectBookPostProcess(Task t)
        {
            // 閉じた後の処理
            DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
            {
                // 補正が行われているかをチェック（余分な画像を作成しているのでチェックしたほうがよい）

                DateTime lastWritetime = File.GetLastWriteTime(Entity.ImageFilename);
                // Invoke runs synchronously on the UI thread, so this check finishes before the
                // thumbnail is rebuilt below. The file counts as corrected only if its write time
                // is later than both the view model's and the entity's edit dates. A write time
                // equal to or earlier than either date is ignored.
                if (lastWritetime > this.EditDate && lastWritetime > Entity.EditDate)
                {
                    //補正ビュワーで画像が上書きされてれば実行
            this.isCorrected = true;
                   //TreeView上でイメージを再作成する方式になるため、注釈がある場合はチェックマークを消す必要がある。
                   ChangeVisibility();
                    // The isCorrected flag set above makes the next LoadPicture skip the image
                    // cache, and the edit date is updated from the file's own write time.
                    ChangeEditDate(lastWritetime);
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.REFRESH_LIST_COMMAND);
                }

            }));

            //リストビューの画像を更新
            this.ListViewThumbnailImage = this.CreateListViewThumbnailImage();
        }
        #endregion
        #region overrideMethod
        /// <summary>
        /// 初期化処理
        /// </summary>
        public override void OnInitialize()
        {
            base.OnInitialize(); //アプリ再起動時、最初の１回はすべてのビューでコールされる。


            //アプリの状態（スタックインか否か）でどちらかだけ読み込ませる
            if (this.IsStackIn)
            {
                // Each call builds only one representation, chosen by stack membership and
                // visibility. The null checks make repeated initialization skip work that is
                // already done.
                if (this.StackfileParentVisibility == Visibility.Visible) // スタック状態
                {

                    if (this.ComposeImage == null)//一覧から遷移した時の readfileはCanvas
                    {
                        // Strokes are bound first because CreateComposeImage merges them only when
                        // the collection is not empty.
                        this.MakeStrokes();
                        this.ComposeImage = this.CreateComposeImage();
                        this.CheckImageExist();
                    }
                }
            }
            else
            {
                if (this.DesktopContainerVisibility == Visibility.Visible) // 画面表示
                {
                    if (this.ViewImage == null)
                    {
                        // LoadPicture runs first, and its ViewImage assignment sets the canvas
                        // size before the strokes are bound.
                        this.LoadPicture();
                        this.MakeStrokes();
                        this.CheckImageExist();

                    }
                }
            }


            //エラー表示文言作成
            if (Resource.E00011.IndexOf("{%appdata%}") != -1)
            {
                // The {%appdata%} placeholder is replaced with the user's application data folder,
                // and string.Format then inserts the image path at {0}.
                this.FileReadFailMessage = Resource.E00011.Replace("{%appdata%}", System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                this.FileReadFailMessage = string.Format(this.FileReadFailMessage, Entity.ImageFilename);
            }
            else
            {
                // Without the placeholder, only the file path is formatted into the message.
                this.FileReadFailMessage = string.Format(Resource.E00011, Entity.ImageFilename);
            }
        }
        /// <summary>
        /// 非初期化処理
        /// </summary>
        protected override void OnUninitialize()
        {
            // After this method runs, ImageStrokes is null, so MakeStrokes must run again before
            // any stroke-dependent method or command is used.
            base.OnUninitialize();

            // 参照開放

            //不要データの開放
            this.DisposeImageData();
            this.DisposeThumbnailImageData();

            this.strokeSweep.LeaveEventListener();
            this.ImageStrokes = null;

        }

        /// <summary>
        /// 画面再表示
        /// </summary>
        /// <remarks>GCされない対策</remarks>
        public override void EntityImport()
        {
            // Unlike OnInitialize, this rebuilds without checking for existing images, and the
            // stack branch also rebuilds the list thumbnail.
            base.EntityImport();
            //アプリの状態（スタックインか否か）でどちらかだけ読み込ませる
            if (this.IsStackIn)
            {
                if (this.StackfileParentVisibility == Visibility.Visible) // スタック状態
                {
                    this.MakeStrokes();
                    this.ComposeImage = this.CreateComposeImage();
                    this.ListViewThumbnailImage = this.CreateListViewThumbnailImage();
                    this.CheckImageExist();
                }
            }
            else
            {
                if (this.DesktopContainerVisibility == Visibility.Visible) // 画面表示
                {
                    this.LoadPicture();
                    this.MakeStrokes();
                    this.CheckImageExist();
                }
            }
        }

        /// <summary>
        /// ファイルを読み込んで画像を作成する
        /// </summary>
        private void LoadPicture()
        {

            try
            {
                // A missing file is not treated as an exception here. It only sets IsLoadingError
                // and leaves ViewImage as it was.
                if (File.Exists(this.Entity.ImageFilename))
                {
                    var globalManager = GlobalVariableManager.Instance;
                    var config = globalManager.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;
                    BitmapImage tmp;
                    // isCorrected is cleared before loading, so only the first load after a
                    // rotation or correction skips the image cache.
                    if (isCorrected)
                    {
                        isCorrected = false;
                        // 同一キャッシュの場合、更新された前の画像を参照してしまうので上書き設定
                        tmp = selmeTro.Common.Library.Utility.ImageUtility.LoadBitmapImage(Entity.ImageFilename, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad, BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache, config.ImageViewerImageSizeMax, -1);
                    }
                    else
                    {
                        tmp = selmeTro.Common.Library.Utility.ImageUtility.LoadBitmapImage(Entity.ImageFilename, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad, config.ImageViewerImageSizeMax, -1);

                    }

                    // 重くなるので、FreeZにしておく
                    if (tmp.CanFreeze)
                    {
                        tmp.Freeze();
                    }
                    // Assigning ViewImage also resizes the annotation canvas through the ViewImage
                    // setter.
                    this.ViewImage = tmp;
                }
                else
                {
                    this.IsLoadingError = true;
                }
		        // OutOfMemoryExceptionは握りつぶさずに再スローする。メモリ不足でソフトが落ちるのは許容する
            }
            catch (OutOfMemoryException outOfMemEx)
            {
                // Out-of-memory is rethrown, as the inline comment says; every other error ends up
                // as IsLoadingError.
                throw outOfMemEx;
            }
            catch (IOException ex)
            {
                logger.Error("イメージファイルの読み込みに失敗しました。" + ex.Message);
                var readSuccess = false;
                // An IOException gets two more attempts, 100 ms apart, each reading without the
                // cache bypass. The first success clears IsLoadingError and ends the loop.
                for (var i = 0; i < 2; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    try
                    {
                        logger.Error("読み込みリトライ：" + (i + 1) + "回目");
                        if (File.Exists(this.Entity.ImageFilename))
                        {
                            var globalManager = GlobalVariableManager.Instance;
                            var config = globalManager.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;
                            BitmapImage tmp = selmeTro.Common.Library.Utility.ImageUtility.LoadBitmapImage(Entity.ImageFilename, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad, config.ImageViewerImageSizeMax, -1);
                            if (tmp != null)
                            {
                                // 重くなるので、FreeZにしておく
                                if (tmp.CanFreeze)
                                {
                                    tmp.Freeze();
                                }
                                this.ViewImage = tmp;
                                readSuccess = true;
                                IsLoadingError = false;
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // Errors inside the retries are swallowed, so only the final outcome is recorded.
                if (!readSuccess)
                {
                    logger.Error("PDFファイルの読み込みに失敗しました。");
                    this.IsLoadingError = true;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // An access-rights failure is not retried and goes straight to the error state.
                logger.Error("イメージファイルのアクセス権がありません。" + ex.Message);
                this.IsLoadingError = true;
            }
            catch (Exception ex)
            {
                logger.Error("イメージファイルの読み込みに失敗しました。" + ex.Message);
                this.IsLoadingError = true;


            }
        }

        /// <summary>
        /// ストロークのイベント監視
        /// </summary>
        private void MakeStrokes()
        {
            // The old listener is removed before the collection is replaced, so edits to a
            // previously bound collection no longer trigger saves for this item.
            this.strokeSweep.LeaveEventListener();
            // Binds the canvas to whatever collection Entity.Stroke returns, then registers
            // Imagestrokes_strokeschanged for its StrokesChanged event through strokeSweep.
            this.ImageStrokes = Entity.Stroke;
            this.strokeSweep.EntryEventListener(ImageStrokes, "StrokesChanged", new StrokeCollectionChangedEventHandler(Imagestrokes_strokeschanged));
        }

        /// <summary>
        /// イメージが存在しない場合、エラー画面を出す
        /// </summary>
        private void CheckImageExist()
        {

            // IsLoadingError is reset first, so its final value depends only on whether the image
            // for the current mode is null. This replaces any flag set by earlier loading steps.
            bool noError = true;
            this.IsLoadingError = false;
            //イメージがない場合は、エラーを表示する
            if (IsStackIn == true)
            {
                if (ComposeImage == null)
                {
                    noError = false;
                }

            }
            else
            {
                // The desktop case checks the backing field, while stack mode checks ComposeImage;
                // the list thumbnail is not considered.
                if (viewImage == null)
                {
                    noError = false;
                }
            }
            //エラー画像を表示する
            if (!noError)
            {
                this.IsLoadingError = true;
                // The error is only logged here; what the user sees follows from IsLoadingError.
                var errInfo = string.Format(_Application.Resource.Properties.Resource.E00014, this.Entity.ImageFilename);
                var errCode = "E00014";

                logger.WarnFormat("{0}({1})", errInfo, errCode);
            }
        }

        /// <summary>
        /// ビューワ表示(外部連携で呼び出し)外部連携メッセージ受信
        /// </summary>
        /// <param name="sender">送信元情報</param>
        /// <param name="e">メッセージ情報</param>
        [CommunicationProxy(CommunicationKeyEnum.ERROR_CONTENTS_IMAGE)]
        public void ImageCheck(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.ERROR_CONTENTS_IMAGE受信");
            //コマンドの引数がこのコンテンツだった場合は、エラー画面を出す
            if (e.Parameter is ImageviewerContainerViewModel)
            {
                var param = e.Parameter as ImageviewerContainerViewModel;
                // The message can reach any viewer, but only the one whose Id matches the
                // parameter's Id enters the error state. Parameters of other types are ignored.
                if (param.Id == this.Id)
                {
                    IsLoadingError = true;
                }
            }
        }
        /// <summary>
        /// 透過画像参照を開放する
        /// </summary>
        private void DisposeImageData()
        {
            // ビューデータ解放
            if (this.ComposeImage != null && this.ComposeImage.StreamSource != null)
            {
                // Closes the stream source if one exists, then clears both images so the view
                // drops its references. ImageContainerSize keeps its value because the ViewImage
                // setter skips sizing for null.
                this.ComposeImage.StreamSource.Close();
            }
            this.ComposeImage = null;
            this.ViewImage = null;
        }

        /// <summary>
        /// リストビュー画像参照を開放する
        /// </summary>
        private void DisposeThumbnailImageData()
        {
            // Uses the same release pattern as DisposeImageData, applied to the list thumbnail.
            if ((this.ListViewThumbnailImage != null) && (this.ListViewThumbnailImage.StreamSource != null))
            {
                this.ListViewThumbnailImage.StreamSource.Close();
            }
            this.ListViewThumbnailImage = null;
        }
        #endregion
        #region overridingFunc
        /// <summary>
        /// コンテンツの可視表示を変更する(デスクトップ用)
        /// </summary>
        public override void ChangeVisibility()
        {
            // All four visibility overrides route to the same base check, so desktop and stack
            // changes share one path.
            ChangeVisibilityCheck();
        }
        /// <summary>
        /// コンテンツの可視表示を変更する(場所ファイル用)
        /// </summary>
        public override void ChangeStackfileParentVisibility()
        {
            ChangeVisibilityCheck();
        }
        /// <summary>
        /// コンテンツの可視表示を変更する(場所ファイル用)
        /// </summary>
        public override void ChangeStackfileParentDisplayStyle()
        {
            ChangeVisibilityCheck();
        }
        /// <summary>
        /// コンテンツの可視表示を変更する(場所ファイル用)
        /// </summary>
        protected override void ChangeStackfilePageActive()
        {
            ChangeVisibilityCheck();
        }
        /// <summary>
        /// デスクトップビュー解放
        /// </summary>
        protected override void DisposeDesktopViewData()
        {
            // Releases both the compose and view images; the list thumbnail is handled separately.
            DisposeImageData();
        }

        /// <summary>
        /// リストビュー解放
        /// </summary>
        protected override void DisposeListViewData()
        {
            DisposeThumbnailImageData();
        }

        /// <summary>
        /// デスクトップビュー作成
        /// </summary>
        protected override void CreateDesktopViewData()
        {
            // In a stack, the compose image is rebuilt without releasing the old one first. On the
            // desktop, old images are released before reloading, so a failed load leaves ViewImage
            // null and CheckImageExist then flags the error.
            if (IsStackIn == true)
            {
                this.MakeStrokes();
                this.ComposeImage = this.CreateComposeImage();
                this.CheckImageExist();
            }
            else
            {
                // 透過画像参照を開放する
                DisposeImageData();
                this.LoadPicture();
                this.MakeStrokes();
                this.CheckImageExist();
            }
        }

        /// <summary>
        /// リストビュー作成
        /// </summary>
        protected override void CreateListViewData()
        {
            // Strokes are bound before the thumbnail because the thumbnail merge depends on
            // ImageStrokes.Count.
            this.MakeStrokes();
            this.ListViewThumbnailImage = this.CreateListViewThumbnailImage();
        }
        /// <summary>
        /// EntityにViewModelのデータを適用(エクスポート)する(New用)
        /// </summary>
        protected override void EntityExport()
        {
            base.EntityExport();
            // 表示中の場合のみEntityにデータを反映
            if (this.DesktopContainerVisibility == Visibility.Visible)
            {
                // Strokes are written back only while the desktop container is visible; otherwise
                // Entity.Stroke keeps its current value.
                this.Entity.Stroke = this.ImageStrokes;
            }
        }
        #endregion
        /// <summary>
        /// 非表示処理発生時処理
        /// </summary>
        protected override void ViewUnloaded()
        {
            base.ViewUnloaded();

            // Dropping the cached command makes the next BookCorrectionCommand access, including
            // the one in the RawID setter, build a new instance.
            bookCorrectionCommand = null;
        }
    }
}
