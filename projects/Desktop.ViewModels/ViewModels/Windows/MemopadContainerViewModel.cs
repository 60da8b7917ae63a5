/*
 * Backs one memo pad window. It holds the rich-text FlowDocument being edited and its XAML form,
 * stored in Entity.MemoDocumentString. Stored XAML is loaded through
 * SetDocumentText/CreateDocumentText, which parse it and publish the result as
 * DisplayMemoDocumentStream. Documents assigned back to DisplayMemoDocument get their images
 * downsized and saved, and mark the memo edited. EntityExport/ExportMemoDocument write the XAML
 * back, driven by the isMemoEdited and canUpdateEditDate flags that the formatting commands also
 * set. Formatting is carried out by the view through Messenger messages keyed
 * "ControlRichTextBox", and edits are announced with CommunicationProxy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Runtime.Serialization;
using log4net;
using System.Reflection;
using Livet.Commands;
using Livet.Messaging;
using System.Windows.Documents;
using System.Windows.Markup;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.DragAndDrop;
using selmeTro.Common.Library.Utility;
using Common.Library;
using _Application.Resource;
using _Application.Resource.Properties;
using Properties = _Application.Resource.Properties;

namespace Desktop.ViewModels.Windows
{
    /// <summary>
    /// メモパッドを表すViewModel
    /// </summary>
    [Serializable]
    public class MemopadContainerViewModel : WindowContainerViewModel, IDropDataReceivable, ISerializable
    {

        /// <summary>
        /// CreateListViewThumbnailText cuts the list-view text to this many characters; for
        /// example, a 620-character text keeps its first 500.
        /// </summary>
        private const int MAX_LISTITEM_CHARACTERS = 500;

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //CommunicationProxy用イベント自動削除クラス
        private EventSweep esweep;

        private Size documentSize = new Size();
        /// <summary>
        /// Raises PropertyChanged only when the new size differs from the stored one.
        /// </summary>
        public Size DocumentSize
        {
            get { return documentSize; }
            set
            {
                if (documentSize != value)
                {
                    documentSize = value;
                    this.RaisePropertyChanged(() => DocumentSize);
                }
            }
        }
        

        private Image insertImage = null;
        /// <summary>
        /// The view watches this property; RecieveDroppedData sets it to the Image that should be
        /// inserted into the document.
        /// </summary>
        public Image InsertImage
        {
            get { return insertImage; }
            set
            {
                if (this.insertImage == value)
                    return;
                this.insertImage = value;
                this.RaisePropertyChanged(() => InsertImage);
            }
        }

        private bool isMouseOverAtScrollBar = false;
        /// <summary>
        /// Turning this on also sets ForceCanDrag to false and IsMouseOver to true; turning it off
        /// reverses both. After any change, the two base properties mirror this flag.
        /// </summary>
        public bool IsMouseOverAtScrollBar
        {
            get { return isMouseOverAtScrollBar; }
            set 
            {
                if (this.isMouseOverAtScrollBar == value)
                    return;

                this.isMouseOverAtScrollBar = value;
                this.RaisePropertyChanged(() => IsMouseOverAtScrollBar);
                this.ForceCanDrag = !value;
                this.IsMouseOver = value;
            }
        }

        /// <summary>
        /// Xml保存用ItemのGUID格納
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only a small XML fragment with the entity GUID is serialized under the key "item",
            // not the memo content. For example, GUID "abc" gives <item type="memopad">abc</item>.
            string item = "<item type=\"memopad\">"
                        + Entity.GUID + "</item>";
            info.AddValue("item", item);
        }

        /// <summary>
        /// This command and the ones below are created lazily on first read. ViewUnloaded clears
        /// the seven formatting commands but not this one or colorPickerCloseCommand.
        /// </summary>
        private ViewModelCommand toolButtonCommand = null;
        public ViewModelCommand ToolButtonCommand
        {
            get
            {
                if (toolButtonCommand == null)
                    toolButtonCommand = new ViewModelCommand(ToolButton);

                return toolButtonCommand;
            }
        }
        private ViewModelCommand fontSizeUpCommand = null;
        /// <summary>
        /// CanExecute comes from IsButtonEnable, so the button is enabled only while Selection is
        /// non-empty.
        /// </summary>
        public ViewModelCommand FontSizeUpCommand
        {
            get
            {
                if (fontSizeUpCommand == null)
                    fontSizeUpCommand = new ViewModelCommand(FontSizeUp, CanFontSizeUp);
                return this.fontSizeUpCommand;
            }
        }

        /// <summary>
        /// V_04_022 フォルダ、プロファイルコンテナ削除領域表示フラグ
        /// </summary>
        private bool isNotDragOver = false;
        /// <summary>
        /// OpenDeleteLayer sets this to the inverse of the bool it receives from the global
        /// variable manager.
        /// </summary>
        public bool IsNotDragOver
        {
            get
            { return isNotDragOver; }
            set
            {
                if (isNotDragOver == value)
                    return;
                isNotDragOver = value;
                this.RaisePropertyChanged(() => IsNotDragOver);
            }
        }

        /// <summary>
        /// Both attributes register this handler for the ViewArea and OpenViewArea global values;
        /// the constructor wires them up through GlobalVariableManagerAttribute.Construction.
        /// Values that are not bool are ignored, and true makes IsNotDragOver false.
        /// </summary>
        [GlobalVariableManager(GlobalVariableKeyEnum.ViewArea)]
        [GlobalVariableManager(GlobalVariableKeyEnum.OpenViewArea)]
        public void OpenDeleteLayer(object sender, PropertyChangeEventArgs e)
        {
            if (e.Latest is bool)
            {
                this.IsNotDragOver = !(bool)e.Latest;
            }
        }

        private ViewModelCommand fontSizeDownCommand = null;
        public ViewModelCommand FontSizeDownCommand
        {
            get
            {
                if (fontSizeDownCommand == null)
                    fontSizeDownCommand = new ViewModelCommand(FontSizeDown, CanFontSizeDown);
                return this.fontSizeDownCommand;
            }
        }
        private ViewModelCommand fontColorCommand = null;
        public ViewModelCommand FontColorCommand
        {
            get
            {
                if (fontColorCommand == null)
                    fontColorCommand = new ViewModelCommand(FontColor, CanFontColor);
                return this.fontColorCommand;
            }
        }

        private ViewModelCommand boldCommand = null;
        public ViewModelCommand BoldCommand
        {
            get
            {
                if (boldCommand == null)
                    boldCommand = new ViewModelCommand(Bold, CanBold);
                return this.boldCommand;
            }
        }

        private ViewModelCommand italicCommand = null;
        public ViewModelCommand ItalicCommand
        {
            get
            {
                if (italicCommand == null)
                    italicCommand = new ViewModelCommand(Italic, CanItalic);
                return this.italicCommand;
            }
        }

        private ViewModelCommand underBarCommand = null;
        public ViewModelCommand UnderBarCommand
        {
            get
            {
                if (underBarCommand == null)
                    underBarCommand = new ViewModelCommand(UnderBar, CanUnderBar);
                return this.underBarCommand;
            }
        }

        private ViewModelCommand fontDropdownClosedCommand = null;
        public ViewModelCommand FontDropdownClosedCommand
        {
            get
            {
                if (fontDropdownClosedCommand == null)
                    fontDropdownClosedCommand = new ViewModelCommand(FontDropdownClosed, CanFontChange);
                return this.fontDropdownClosedCommand;
            }
        }

        private TextSelection selection = null;
        /// <summary>
        /// The setter has no equality check, so every assignment runs the checks below. Assigning
        /// null stores null but leaves IsButtonEnable and the commands' CanExecute state as they
        /// were.
        /// </summary>
        public TextSelection Selection
        {
            get
            {
                return selection;
            }
            set
            {
                this.selection = value;
                if (this.selection != null)
                {
                    if (this.selection.IsEmpty == true)
                    {
                        // An empty selection disables the formatting buttons and closes an open
                        // color picker, because nothing is left to format.
                        this.IsButtonEnable = false;
                        ColorPickerClosed();
                    }
                    else
                    {
                        this.IsButtonEnable = true;
                    }
                    // Reading each command property here creates the command if it is still null,
                    // so the view re-queries CanExecute for all seven formatting commands.
                    this.FontSizeUpCommand.RaiseCanExecuteChanged();
                    this.FontSizeDownCommand.RaiseCanExecuteChanged();
                    this.FontColorCommand.RaiseCanExecuteChanged();
                    this.BoldCommand.RaiseCanExecuteChanged();
                    this.ItalicCommand.RaiseCanExecuteChanged();
                    this.UnderBarCommand.RaiseCanExecuteChanged();
                    this.FontDropdownClosedCommand.RaiseCanExecuteChanged();
                }

            }
        }

        /// <summary>
        /// カラーピッカーの開閉フラグ
        /// </summary>
        private bool isColorPickerPopupOpen = false;
        /// <summary>
        /// FontColor opens the picker; ColorPickerClosed and ColorPickerClose close it.
        /// </summary>
        public bool IsColorPickerPopupOpen
        {
            get
            {
                return this.isColorPickerPopupOpen;
            }
            set
            {
                if (EqualityComparer<bool>.Default.Equals(this.isColorPickerPopupOpen, value))
                    return;
                this.isColorPickerPopupOpen = value;
                this.RaisePropertyChanged("IsColorPickerPopupOpen");
            }
        }


        private bool isButtonEnable = false;
        /// <summary>
        /// Feeds every formatting command's CanExecute method; only the Selection setter changes it
        /// after construction.
        /// </summary>
        public bool IsButtonEnable
        {
            get
            {
                return this.isButtonEnable;
            }
            set
            {
                if (EqualityComparer<bool>.Default.Equals(this.isButtonEnable, value))
                    return;
                this.isButtonEnable = value;
                this.RaisePropertyChanged("IsButtonEnable");
            }

        }

        private Color selectPickerColor = Colors.Black;
        /// <summary>
        /// FontColor presets this from the selection's current foreground, and ColorPickerClose
        /// applies it as a SolidColorBrush.
        /// </summary>
        public Color SelectPickerColor
        {
            get
            {
                return this.selectPickerColor;
            }
            set
            {
                if (EqualityComparer<Color>.Default.Equals(this.selectPickerColor, value))
                    return;
                this.selectPickerColor = value;
                this.RaisePropertyChanged("SelectPickerColor");
            }
        }

        private ViewModelCommand colorPickerCloseCommand = null;
        public ViewModelCommand ColorPickerCloseCommand
        {
            get
            {
                if (colorPickerCloseCommand == null)
                    colorPickerCloseCommand = new ViewModelCommand(ColorPickerClose);
                return this.colorPickerCloseCommand;
            }
        }

        private TextBlock selectFont = null;
        /// <summary>
        /// FontDropdownClosed uses the Text of this TextBlock as the font family name; while it is
        /// null, the dropdown command does nothing.
        /// </summary>
        public TextBlock SelectFont
        {
            get
            {
                return this.selectFont;
            }
            set
            {
                if (EqualityComparer<TextBlock>.Default.Equals(this.selectFont, value))
                    return;
                this.selectFont = value;
                this.RaisePropertyChanged("SelectFont");
            }
        }

        private FlowDocument displayMemoDocument;
        /// <summary>
        /// A null assignment is ignored once a document is present, so a reset to null cannot
        /// replace an edited document. Each other assignment raises PropertyChanged before any side
        /// effect.
        /// </summary>
        public FlowDocument DisplayMemoDocument
        {
            get
            {
                return displayMemoDocument;
            }
            set
            {
                
                //IOSettingからの正常読み込み時に初期化（編集後のdisplayMemoDocumentが上書きされるのを防ぐ）
                if (displayMemoDocument != null && value == null)
                {
                    return;
                }

                // The previous value tells the first load (temp is null) apart from later edits,
                // which are the only ones that activate the item and post the drop notification.
                FlowDocument temp = displayMemoDocument;
                displayMemoDocument = value;
                this.RaisePropertyChanged(() => DisplayMemoDocument);

                //クリップボードからのコピー
                //通常入力
                if (IsImporting == false && IsLoadingError == false && displayMemoDocument != null)
                {
                    // For normal input, whether typed or pasted, images are shrunk to
                    // memopadImageSizeMax and then saved under the entity GUID. This runs only
                    // when no import or load error is pending.
                    FlowDocumentUtility.DownSizedImage(displayMemoDocument, this.memopadImageSizeMax);
                    EntityUtility.FlowDocumentInnerPictureFileSave(displayMemoDocument, Entity.GUID);
                    
                    //編集中
                    isMemoEdited = true;

                    //初期化以外は編集済みに設定し保存を許可する
                    if (temp != null)
                    {
                        // IsActivated allows the item to be saved. The edit date changes here only
                        // when IsUserInput is true.
                        IsActivated = true;
                        //入力による編集時のみ評価日を更新する
                        if (IsUserInput == true)
                        {
                            ChangeEditDate();
                        }

                        //ドラッグ中の位置修正のため、メモパッドのDROPを通知する
                        CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_FLOWDOC_DROP_NOTIFY);
                    }
                    // Once loading is complete, an empty stored string means this is the first
                    // content, so the item is activated and dated. The list-view text and
                    // thumbnail are then rebuilt from the stored XAML.
                    if (this.IsLoadCompleted == true)
                    {
                        if (this.Entity.MemoDocumentString == string.Empty)
                        {
                            IsActivated = true;
                            ChangeEditDate();
                        }
                        CreateListViewData();
                    }
                }
                
                //友達用インポート
                if (IsImporting == true && displayMemoDocument != null)
                {
                    // For an import, pictures are saved without being downsized, and IsImporting
                    // is cleared. That way only the first document assigned after EntityImport
                    // takes this branch.
                    EntityUtility.FlowDocumentInnerPictureFileSave(displayMemoDocument, Entity.GUID);
                    IsImporting = false;
                }
            }
        }

        private Stream displayMemoDocumentStream;
        /// <summary>
        /// CreateDocumentText fills this with the stream of the parsed document; DisposeMemoData
        /// closes it and sets it to null.
        /// </summary>
        public Stream DisplayMemoDocumentStream
        {
            get
            {
                return displayMemoDocumentStream;
            }
            set
            {
                if (displayMemoDocumentStream != value)
                {
                    displayMemoDocumentStream = value;
                    this.RaisePropertyChanged(() => DisplayMemoDocumentStream);
                }
            }
        }

        // リッチテキストファイル名
        private string displayRtfDocumentFilename;
        /// <summary>
        /// LoadRtfDocumentInView only stores the path here; loading the file is left to whatever
        /// binds to this property.
        /// </summary>
        public string DisplayRtfDocumentFilename
        {
            get
            {
                return displayRtfDocumentFilename;
            }
            set
            {
                if (this.displayRtfDocumentFilename != value)
                {
                    displayRtfDocumentFilename = value;
                    this.RaisePropertyChanged(() => DisplayRtfDocumentFilename);
                }
            }
        }

        //画像の最大サイズ
        private Size memopadImageSizeMax;

        //編集フラグ
        private bool isMemoEdited;

        /// <summary>
        /// ファイル読み込み失敗メッセージ
        /// </summary>
        private string fileReadFailMessage = null;
        /// <summary>
        /// OnInitialize builds this message from resource E00011 and the memo folder path of this
        /// entity.
        /// </summary>
        public string FileReadFailMessage
        {
            get
            { return this.fileReadFailMessage; }
            set
            {
                if (this.fileReadFailMessage == value)
                    return;
                this.fileReadFailMessage = value;
                this.RaisePropertyChanged("FileReadFailMessage");
            }
        }

        /// <summary>
        /// Returns false when CultureResources reports a French culture, and true otherwise.
        /// </summary>
        public bool IsCultureNotFrench
        {
            get
            {
                if (CultureResources.IsCultureFrench()) return false;

                return true;
            }
        }

        private double listTextWidth;
        /// <summary>
        /// ChangeStackfileListSize recomputes this from ItemContainerWidth.
        /// </summary>
        public double ListTextWidth
        {
            get { return listTextWidth; }
            set
            {
                if (listTextWidth != value)
                {
                    listTextWidth = value;
                    this.RaisePropertyChanged(() => ListTextWidth);
                }
            }
        }

        /// <summary>
        /// Read by the DisplayMemoDocument setter, which updates the edit date on later document
        /// assignments only while this is true.
        /// </summary>
        public bool IsUserInput
        {
            get { return isUserInput; }
            set
            {
                if (this.isUserInput == value)
                    return;
                this.isUserInput = value;
                this.RaisePropertyChanged("IsUserInput");
            }
        }
        private bool isUserInput = false;

        /// <summary>
        /// While false, assigning DisplayMemoDocument does not rebuild the list-view data.
        /// </summary>
        public bool IsLoadCompleted
        {
            get { return isLoadCompleted; }
            set
            {
                if (this.isLoadCompleted == value)
                    return;
                this.isLoadCompleted = value;
                this.RaisePropertyChanged("IsLoadCompleted");
            }
        }
        private bool isLoadCompleted = false;

        /// <summary>
        /// 編集日を更新するかどうかのフラグ
        /// </summary>
        private bool canUpdateEditDate = false;

        /// <summary>
        /// Reads the image size limit from the global EntityConfig; if no config is registered,
        /// memopadImageSizeMax keeps its default Size. esweep must exist before Construction,
        /// because Construction uses it and OnUninitialize calls LeaveEventListener on it.
        /// </summary>
        public MemopadContainerViewModel()
        {
            EntityConfig config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.EntityConfig);
            if (config != null)
            {
                this.memopadImageSizeMax = new Size(config.MemopadImageSizeMax, config.MemopadImageSizeMax);
            }

            this.ItemType = MDDragItemType.Memopad;
            this.CanDrag = true;
            this.CanDrop = true;
            this.IsButtonEnable = false;
            esweep = new EventSweep();

            GlobalVariableManagerAttribute.Construction(this,esweep);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void OnInitialize()
        {
            base.OnInitialize();

            // If the resource contains "{%appdata%}", that token is replaced with the application
            // data folder first. string.Format then fills in the memo folder path, which ends with
            // Entity.GUID. Entity must already be set when this runs.
            if (Properties.Resource.E00011.IndexOf("{%appdata%}") != -1)
            {
                this.FileReadFailMessage = Properties.Resource.E00011.Replace("{%appdata%}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                this.FileReadFailMessage = string.Format(this.FileReadFailMessage, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TELDANEX\\MagicDesktop\\memo\\" + this.Entity.GUID);
            }
            else
            {
                this.FileReadFailMessage = string.Format(Properties.Resource.E00011, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TELDANEX\\MagicDesktop\\memo\\" + this.Entity.GUID);
            }
        }

        /// <summary>
        /// 終了時処理
        /// </summary>
        protected override void OnUninitialize()
        {
            // Releases the document stream and the list-view thumbnail stream, then detaches the
            // global-variable listeners.
            base.OnUninitialize();
            DisposeMemoData();
            DisposeListViewData();
            esweep.LeaveEventListener();
        }

        /// <summary>
        /// アイテム保存
        /// </summary>
        protected override void EntityExport()
        {
            // The memo is exported only while it is shown on the desktop.
            base.EntityExport();
            if (this.DesktopContainerVisibility == Visibility.Visible)
            {
                ExportMemoDocument();
            }
        }

        /// <summary>
        /// 表示中の文書を素材情報へ書き出す
        /// </summary>
        private void ExportMemoDocument()
        {
            // The XAML is rewritten when the memo is flagged edited or its XAML differs from the
            // stored string. For example, after Bold sets both flags and the XAML changes, the
            // edit date is updated and canUpdateEditDate is cleared. If only isMemoEdited is set
            // and the XAML is the same, the string is stored again and no date changes.
            if (displayMemoDocument != null)
            {
                this.Entity.MemoObject = this.DisplayMemoDocument;
                string memoDocumentString = FlowDocumentUtility.GetXamlString(this.DisplayMemoDocument);
                if (isMemoEdited == true || this.Entity.MemoDocumentString != memoDocumentString)
                {
                    if (this.Entity.MemoDocumentString != memoDocumentString)
                    {
                        if (canUpdateEditDate == true)
                        {
                            ChangeEditDate();
                        }

                        canUpdateEditDate = false;
                    }
                    this.Entity.MemoDocumentString = memoDocumentString;
                    isMemoEdited = false;
                }
            }
        }

        /// <summary>
        /// 当アイテムを保存時に呼ぶ
        /// </summary>
        public override void EntityImport()
        {
            // IsImporting is set before base.EntityImport so that the next DisplayMemoDocument
            // assignment takes the import branch of its setter. The document is loaded only if it
            // is visible in its current host: the stack file parent when IsStackIn is true,
            // otherwise the desktop container.
            IsImporting = true;
            base.EntityImport();
            if (IsStackIn == true)
            {
                if (this.StackfileParentVisibility == Visibility.Visible)
                {
                    this.SetDocumentText(Entity.MemoDocumentString);
                }
            }
            else
            {
                if (this.DesktopContainerVisibility == Visibility.Visible)
                {
                    this.SetDocumentText(Entity.MemoDocumentString);
                }
            }
        }
        
        public override void ChangeVisibility()
        {
            ChangeVisibilityCheck();
        }
        public override void ChangeStackfileParentVisibility()
        {
            ChangeVisibilityCheck();
        }
        public override void ChangeStackfileParentDisplayStyle()
        {
            ChangeVisibilityCheck();
        }
        public override void ChangeStackfileListSize()
        {
            // Leaves room for the thumbnail when one exists. For example, ItemContainerWidth 300
            // gives 275 without a thumbnail and 200 with one.
            this.ListTextWidth = this.ListViewThumbnailImage == null ? this.ItemContainerWidth - 25d : this.ItemContainerWidth - 100d;
        }

        
        //スタックファイル画面を別のタブに切り替えたイベント
        protected override void ChangeStackfilePageActive()
        {
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// Does nothing for memo pads.
        /// </summary>
        protected override void ChangeIsActivated()
        {
        }

        protected override void DisposeDesktopViewData()
        {
            // 文書を破棄する前に、貼り付けた画像を保存して入力された本文を素材情報へ残す（非表示にする前に送られた保存で書き出される）
            if (displayMemoDocument != null)
            {
                FlowDocumentUtility.DownSizedImage(displayMemoDocument, this.memopadImageSizeMax);
                EntityUtility.FlowDocumentInnerPictureFileSave(displayMemoDocument, Entity.GUID);
                ExportMemoDocument();
            }
            DisposeMemoData();
        }

        protected override void DisposeListViewData()
        {
            DisposeListViewMemoData();
        }

        protected override void CreateDesktopViewData()
        {
            // Only the stream and IsLoadingError are updated; the parsed document itself is not
            // kept here.
            this.SetDocumentText(this.Entity.MemoDocumentString);
        }

        protected override void CreateListViewData()
        {
            // GetFlowDocument sets IsLoadingError when parsing fails, and the thumbnail image is
            // then skipped.
            this.ListViewThumbnailText = CreateListViewThumbnailText();
            if (this.IsLoadingError == false)
            {
                this.ListViewThumbnailImage = CreateListViewThumbnailImage();
            }
        }

        /// <summary>
        /// Clears the backing field directly, so this bypasses the DisplayMemoDocument setter's
        /// null guard and raises no PropertyChanged.
        /// </summary>
        private void DisposeMemoData()
        {
            if (this.DisplayMemoDocumentStream != null)
            {
                this.DisplayMemoDocumentStream.Close();
                this.DisplayMemoDocumentStream = null;
            }
            this.displayMemoDocument = null;
            if (this.Entity != null)
            {
                this.Entity.MemoObject = null;
            }
        }

        /// <summary>
        /// Closes the stream behind the thumbnail before dropping it, then clears the thumbnail
        /// text.
        /// </summary>
        private void DisposeListViewMemoData()
        {
            if (this.ListViewThumbnailImage != null && this.ListViewThumbnailImage.StreamSource != null)
            {
                this.ListViewThumbnailImage.StreamSource.Close();
            }
            this.ListViewThumbnailImage = null;
            this.ListViewThumbnailText = null;
        }

        /// <summary>
        /// Returns true whenever the drop is handled, including drops refused by CheckImageCount or
        /// from stacked items; other data types return false. A container drop is used only if its
        /// entity is an Image, and it is then treated as an ImageviewerContainerViewModel. The
        /// container drop keeps the container's displayed size, while a raw BitmapImage keeps its
        /// pixel size.
        /// </summary>
        public bool RecieveDroppedData(object droppedData)
        {
            //画像をD&Dし、画像入力
            if (droppedData is WindowContainerViewModel)
            {
                WindowContainerViewModel container = droppedData as WindowContainerViewModel;

                if (container != null && container.Entity.MaterialType == EntityMaterial.MaterialTypes.Image)
                {
                    //画像上限数チェック
                    if (this.CheckImageCount() == true)
                    {
                        return true;
                    }
                    if (container.IsStackIn) return true;

                    ImageviewerContainerViewModel imageviewerContainerViewModel = container as ImageviewerContainerViewModel;

                    Image img = null;
                    BitmapImage bitmapImage = imageviewerContainerViewModel.CreateComposeImage();
                    if (bitmapImage != null)
                    {
                        img = new Image();
                        img.Width = imageviewerContainerViewModel.ImageContainerSize.Width;
                        img.Height = imageviewerContainerViewModel.ImageContainerSize.Height;
                        img.Source = bitmapImage;
                        InsertImage = img;
                    }
                    this.IsActivated = true;
                    return true;
                }
            }
            else if (droppedData is BitmapImage)
            {
                //画像上限数チェック
                if (this.CheckImageCount() == true)
                {
                    return true;
                }

                //画像をD&Dし、画像入力
                BitmapImage droppedImgage = droppedData as BitmapImage;
                Image img = new Image();

                img.Width = droppedImgage.PixelWidth;
                img.Height = droppedImgage.PixelHeight;
                img.Source = droppedImgage;
                InsertImage = img;

                this.IsActivated = true;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Only logs the button press.
        /// </summary>
        public void ToolButton()
        {
            logger.Info("OP:メモパッド編集ボタン押下");
        }

        public bool CanFontSizeUp()
        {
            return IsButtonEnable;
        }

        /// <summary>
        /// The five formatting commands share this pattern. Each closes the color picker, asks the
        /// view's rich text box to apply the edit, and marks the memo edited with permission to
        /// update the edit date. It then posts STACKFILE_FLOWDOC_DROP_NOTIFY.
        /// </summary>
        public void FontSizeUp()
        {
            logger.Info("OP:フォントサイズ大ボタン押下");
            ColorPickerClosed();
            this.Messenger.Raise(new RitchTextBoxActionMessage { MessageKey = "ControlRichTextBox", EditType = RitchTextBoxEditTypeEnum.IncreaseFontSize });
            isMemoEdited = true;
            canUpdateEditDate = true;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_FLOWDOC_DROP_NOTIFY);
        }


        public bool CanFontSizeDown()
        {
            return IsButtonEnable;
        }

        public void FontSizeDown()
        {
            logger.Info("OP:フォントサイズ小ボタン押下");
            ColorPickerClosed();
            this.Messenger.Raise(new RitchTextBoxActionMessage { MessageKey = "ControlRichTextBox", EditType = RitchTextBoxEditTypeEnum.DecreaseFontSize });
            isMemoEdited = true;
            canUpdateEditDate = true;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_FLOWDOC_DROP_NOTIFY);
        }

        public bool CanFontColor()
        {
            return IsButtonEnable;
        }

        /// <summary>
        /// Presets the picker to the selection's current foreground; mixed or non-solid brushes
        /// fall back to black. Nothing is marked edited here, because ColorPickerClose applies the
        /// color. Selection must be non-null; CanFontColor permits this only after a non-empty
        /// selection has been set.
        /// </summary>
        public void FontColor()
        {
            logger.Info("OP:フォント色ボタン押下");
            TextRange textRange = new TextRange(this.Selection.Start, this.Selection.End);
            if (textRange.IsEmpty == false)
            {
                object color = textRange.GetPropertyValue(TextElement.ForegroundProperty);
                if (color is SolidColorBrush)
                {
                    this.SelectPickerColor = ((SolidColorBrush)color).Color;
                }
                else
                {
                    this.SelectPickerColor = Colors.Black;
                }
            }
            this.IsColorPickerPopupOpen = true;
            this.Messenger.Raise(new RitchTextBoxActionMessage { MessageKey = "ControlRichTextBox", EditType = RitchTextBoxEditTypeEnum.FontColor });
        }

        public bool CanBold()
        {
            return IsButtonEnable;
        }

        public void Bold()
        {
            logger.Info("OP:太字ボタン押下");
            ColorPickerClosed();
            this.Messenger.Raise(new RitchTextBoxActionMessage { MessageKey = "ControlRichTextBox", EditType = RitchTextBoxEditTypeEnum.ToggleBold });
            isMemoEdited = true;
            canUpdateEditDate = true;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_FLOWDOC_DROP_NOTIFY);
        }

        public bool CanItalic()
        {
            return IsButtonEnable;
        }

        public void Italic()
        {
            logger.Info("OP:斜体ボタン押下");
            ColorPickerClosed();
            this.Messenger.Raise(new RitchTextBoxActionMessage { MessageKey = "ControlRichTextBox", EditType = RitchTextBoxEditTypeEnum.ToggleItalic });
            isMemoEdited = true;
            canUpdateEditDate = true;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_FLOWDOC_DROP_NOTIFY);
        }

        public bool CanUnderBar()
        {
            return IsButtonEnable;
        }

        public void UnderBar()
        {
            logger.Info("OP:下線ボタン押下");
            ColorPickerClosed();
            this.Messenger.Raise(new RitchTextBoxActionMessage { MessageKey = "ControlRichTextBox", EditType = RitchTextBoxEditTypeEnum.ToggleUnderline });
            isMemoEdited = true;
            canUpdateEditDate = true;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_FLOWDOC_DROP_NOTIFY);
        }

        public bool CanFontChange()
        {
            return IsButtonEnable;
        }

        /// <summary>
        /// Unlike SetDocumentText, this returns the parsed document, or null on failure.
        /// </summary>
        public FlowDocument SetAndGetDocumentText(string text)
        {
            return CreateDocumentText(text);
        }

        public FlowDocument GetFlowDocumentFromMemoDocument()
        {
            return GetFlowDocument(Entity.MemoDocumentString);
        }

        /// <summary>
        /// Resets IsLoadingError on each call and sets it only on a XamlParseException, which
        /// returns null. An empty string gives an empty FlowDocument with no paragraph.
        /// </summary>
        public FlowDocument GetFlowDocument(string text)
        {
            logger.Info(this.ToString() + "：GetFlowDocument()");
            MemoryStream documentXamlStream = StringUtility.ConvertString2Stream(text);
            FlowDocument flowDocument = null;

            IsLoadingError = false;

            try
            {
                if (text != string.Empty)
                {
                    flowDocument = (FlowDocument)XamlReader.Load(documentXamlStream);
                }
                else
                {
                    flowDocument = new FlowDocument();
                }
            }
            catch (XamlParseException xpe)
            {
                logger.Error("リッチテキスト文字列(XAML)をFloawDocumentへParseできませんでした。(CreateListViewData)", xpe);
                this.IsLoadingError = true;
                return null;
            }

            return flowDocument;
        }

        /// <summary>
        /// Works from the stored XAML, not the live document. Line breaks become spaces and the
        /// ends are trimmed, so "Hello\r\nworld " becomes "Hello world"; the result is then cut to
        /// MAX_LISTITEM_CHARACTERS.
        /// </summary>
        public override string CreateListViewThumbnailText()
        {
            logger.Info(this.ToString() + "：CreateListViewThumbnailText()");
            FlowDocument document = GetFlowDocumentFromMemoDocument();
            string tmp = null;

            if (document == null)
            {
                return null;
            }

            string documentString = FlowDocumentUtility.GetFlowDocumentText(document);
            documentString = documentString.Replace("\r\n", " ");
            tmp = documentString.Trim();

            if (tmp.Length <= MAX_LISTITEM_CHARACTERS)
            {
                return tmp;
            }
            else
            {
                return tmp.Remove(MAX_LISTITEM_CHARACTERS);
            }


        }

        /// <summary>
        /// Loads the file behind the first image found in the document, capped by
        /// ImageViewerThumbnailImageSizeMax, and freezes it when possible. A missing file yields
        /// null, sets IsLoadingError and logs E00014.
        /// </summary>
        public override BitmapImage CreateListViewThumbnailImage()
        {
            logger.Info(this.ToString() + "：CreateListViewThumbnailImage()");
            FlowDocument document = GetFlowDocumentFromMemoDocument();
            BitmapImage image = null;

            if (document == null)
            {
                return null;
            }

            BitmapImage firstImage = FlowDocumentUtility.GetFirstFindImage(document);

            if (firstImage != null)
            {
                try
                {
                    EntityConfig EntityConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.EntityConfig) as EntityConfig;
                    image = ImageUtility.LoadBitmapImage(firstImage.UriSource.LocalPath, BitmapCacheOption.OnLoad, EntityConfig.ImageViewerThumbnailImageSizeMax, -1);
                    if (image.CanFreeze)
                    {
                        image.Freeze();
                    }
                }
                catch (FileNotFoundException fnfe)
                {
                    image = null;
                    //ファイルが見つからない場合、foreachやめて　ファイルがない画像を表示しておく
                    this.IsLoadingError = true;

                    string errMsg = string.Format(Properties.Resource.E00014, Entity.ImageFilename);
                    string erno = "E00014";
                    logger.Error("ファイルが見つからない", fnfe);
                    logger.WarnFormat("{0}({1})(CreateListViewThumbnailImage)", errMsg, erno);
                }
            }

            return image;
        }

        public override void InitializeWhenCreating()
        {
            base.InitializeWhenCreating();
        }

        /// <summary>
        /// An empty string gives a new document containing one paragraph from
        /// EntityUtility.GetNewParagraph. OutOfMemoryException is rethrown, and the parse and IO
        /// failures below are handled.
        /// </summary>
        private FlowDocument CreateDocumentText(string text)
        {
            MemoryStream documentXamlStream = StringUtility.ConvertString2Stream(text);
            FlowDocument flowDocument = null;

            try
            {
                this.IsLoadingError = false;
                if (text != string.Empty)
                {
                    flowDocument = (FlowDocument)XamlReader.Load(documentXamlStream);
                }
                else
                {
                    flowDocument = new FlowDocument(EntityUtility.GetNewParagraph());
                }
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
            catch (XamlParseException xpe)
            {
                logger.Error("リッチテキスト文字列(XAML)をFloawDocumentへParseできませんでした。", xpe);
                bool isNotLoadSucceed = true;
                // Trace with the count at 2: the first pass logs retry 1, drops the count to 1 and
                // reloads. If that throws, the loop sleeps 100 ms and runs again, logging retry 2
                // with the count at 0. A pass at count 0 loads nothing and ends the loop, so there
                // are at most three passes. After the loop, IsLoadingError is set and null is
                // returned whatever the retries produced.
                int dataLoadRetryCount = 2;
                do
                {
                    try
                    {
                        if (dataLoadRetryCount > 0)
                        {
                            logger.Warn("リトライ:" + (3 - dataLoadRetryCount).ToString() + "回目");
                            dataLoadRetryCount--;
                            if (text != string.Empty)
                            {
                                flowDocument = (FlowDocument)XamlReader.Load(documentXamlStream);
                            }
                            else
                            {
                                flowDocument = new FlowDocument();
                            }
                        }
                        isNotLoadSucceed = false;
                    }
                    catch (Exception) { System.Threading.Thread.Sleep(100); }
                }
                while (isNotLoadSucceed == true);

                this.IsLoadingError = true;
                return null;
            }
            catch (IOException ioe)
            {
                logger.Error("リッチテキスト文字列(XAML)の読み込みに失敗しました。", ioe);
                bool isNotLoadSucceed = true;
                // Same retry sequence as the parse failure above; it also ends by setting
                // IsLoadingError and returning null.
                int dataLoadRetryCount = 2;
                do
                {
                    try
                    {
                        if (dataLoadRetryCount > 0)
                        {
                            logger.Warn("リトライ:" + (3 - dataLoadRetryCount).ToString() + "回目");
                            dataLoadRetryCount--;
                            if (text != string.Empty)
                            {
                                flowDocument = (FlowDocument)XamlReader.Load(documentXamlStream);
                            }
                            else
                            {
                                flowDocument = new FlowDocument();
                            }
                        }
                        isNotLoadSucceed = false;
                    }
                    catch (Exception) { System.Threading.Thread.Sleep(100); }
                }
                while (isNotLoadSucceed == true);

                this.IsLoadingError = true;
                return null;
            }
            // Only a successfully parsed document reaches this point; its stream is published for
            // the view.
            MemoryStream stream = FlowDocumentUtility.GetFlowDocumentStream(flowDocument);
            this.DisplayMemoDocumentStream = stream;
            return flowDocument;
        }

        /// <summary>
        /// Assigning DisplayMemoDocument runs the setter's image saving and edit handling. The XAML
        /// is then stored and reloaded through SetDocumentText. STACKFILE_MEMO_IMPORT is posted
        /// with the path after the file stream has been closed.
        /// </summary>
        public void LoadRtfDocumentInViewModel(string filepath)
        {
            using (FileStream fs = IOHelper.OpenFileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, false))
            {

                this.DisplayMemoDocument = FlowDocumentUtility.GetFlowDocumentFromRichTextFile(fs);
                this.Entity.MemoDocumentString = FlowDocumentUtility.GetXamlString(this.DisplayMemoDocument);
                this.SetDocumentText(this.Entity.MemoDocumentString);
            }

            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_MEMO_IMPORT, filepath);
        }

        public void LoadRtfDocumentInView(string filepath)
        {
            this.DisplayRtfDocumentFilename = filepath;
        }

        /// <summary>
        /// Discards the returned document; the effect is the new DisplayMemoDocumentStream and
        /// IsLoadingError.
        /// </summary>
        public void SetDocumentText(string text)
        {
            this.CreateDocumentText(text);
        }

        /// <summary>
        /// ツールバーの他のコントロールをクリックで、カラーピッカーは閉じる
        /// </summary>
        private void ColorPickerClosed()
        {
            // Checked first so that PropertyChanged is not raised when the picker is already
            // closed.
            if (this.IsColorPickerPopupOpen)
            {
                this.IsColorPickerPopupOpen = false;
            }
        }
        /// <summary>
        /// 入力画面用コマンド
        /// </summary>
        public void ColorPickerClose()
        {
            // Applies the picked color only to a non-empty selection, but marks the memo edited
            // either way. Selection must be non-null.
            logger.Info("OP:カラーピッカーが閉じた。");
            TextRange textRange = new TextRange(this.Selection.Start, this.Selection.End);
            if (textRange.IsEmpty == false)
            {
                textRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(this.SelectPickerColor));
            }
            ColorPickerClosed();
            isMemoEdited = true;

            canUpdateEditDate = true;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_FLOWDOC_DROP_NOTIFY);
        }

        /// <summary>
        /// Does nothing when no font entry is selected. Otherwise the font named by the TextBlock's
        /// Text is applied to a non-empty selection, and the memo is marked edited even when the
        /// selection is empty.
        /// </summary>
        public void FontDropdownClosed()
        {
            logger.Info("OP:フォント一覧クローズ");
            if (this.SelectFont == null)
            {
                return;
            }

            TextRange textRange = new TextRange(this.Selection.Start, this.Selection.End);
            if (textRange.IsEmpty == false)
            {
                textRange.ApplyPropertyValue(TextElement.FontFamilyProperty, new FontFamily(this.SelectFont.Text));
            }

            isMemoEdited = true;
            canUpdateEditDate = true;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.STACKFILE_FLOWDOC_DROP_NOTIFY);
        }

        //画像の上限数をチェック
        private bool CheckImageCount()
        {

            // Returns true when an image insert must be refused; with no document loaded, the
            // insert is allowed. Reaching MemopadImageMax images shows dialog W00019 with the
            // limit. Text length of MemopadMax minus 2 or more refuses with only a log; for
            // example, with MemopadMax 1000, a length of 998 refuses.
            if (this.displayMemoDocument == null)
            {
                return false;
            }

            Common.Library.EntityConfig entityConfig = (Common.Library.EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.EntityConfig);

            TextRange PageTextRange = new TextRange(this.displayMemoDocument.ContentStart, this.displayMemoDocument.ContentEnd);
            int textLength = PageTextRange.Text.Length;

            int imageCount = FlowDocumentUtility.ImageCount(this.displayMemoDocument);

            if (imageCount >= entityConfig.MemopadImageMax)
            {
                string[] DialogParam = new string[1] { entityConfig.MemopadImageMax.ToString() };
                logger.Warn("OP:メモパッドへ画像がドロップされましたが、画像上限数を超えています。");
                MDCommonDialog.ShowDialog("W00019",
                                    MDCommonDialog.DialogButtonType.OK,
                                    delegate(DialogButtonEnum result)
                                    { logger.Info("OP:OKボタン押下 [W00019]"); },
                                    DialogParam
                                    );
                return true;

            }
            if (textLength >= entityConfig.MemopadMax - 2)
            {
                logger.Warn("OP:メモパッドへ画像がドロップされましたが、文字入力制限を超えています。");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registered by attribute for PICTURE_RESIZE_ADORNER_TRIMMING_REQUEST. It marks the memo
        /// edited only while IsActivated, so the next export rewrites the XAML.
        /// </summary>
        [CommunicationProxyAttribute(CommunicationKeyEnum.PICTURE_RESIZE_ADORNER_TRIMMING_REQUEST)]
        public void PictureResizeAdonerTrimmingHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + "：CommunicationKeyEnum.PICTURE_RESIZE_ADORNER_TRIMMING_REQUEST受信");
            if (IsActivated)
            {
                isMemoEdited = true;
            }
        }
        /// <summary>
        ///     コンテンツが破棄された
        /// </summary>
        protected override void ViewUnloaded()
        {
            // Clears the seven formatting commands so that their lazy getters create fresh
            // commands if the view is loaded again.
            base.ViewUnloaded();
            this.fontSizeUpCommand = null;
            this.fontSizeDownCommand = null;
            this.fontColorCommand = null;
            this.boldCommand = null;
            this.italicCommand = null;
            this.underBarCommand = null;
            this.fontDropdownClosedCommand = null;
        }
    }
}
