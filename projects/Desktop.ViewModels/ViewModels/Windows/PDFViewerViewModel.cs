/*
 * Shows a PDF page for one file container, held as the first entry of Files, and forwards image,
 * error message, page index and title to that container. Navigation commands are created lazily.
 * Their CanExecute checks read PageIndex, the cached page count, and the IsPaging flag that the
 * PageIndex setter holds during a change. View data is built by loading a page bitmap through
 * PDFViewerModel, with retries on IO errors. Book correction runs on a background task that drives
 * a shared progress indicator through polled counters, then reloads the page count once the file
 * has been rewritten.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using selmeTro.Common.Library.Utility;
using selmeTro.Common.Library.Utility.Interface;
using _selmeTro.Common.Wpf.DragAndDrop;
using selmeTro.Common.Wpf.Extension;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Utility;
using Desktop.Models.StackFile;
using Desktop.Models.Windows;
using log4net;
using Livet;
using Livet.Commands;

namespace Desktop.ViewModels.Windows
{
    /// <summary>
    /// B2D:全般/項目番号1:PDFファイルを表示する。
    /// </summary>
    [Serializable]
    public class PDFViewerViewModel : WindowContainerViewModel, ISerializable, IDragDropDataItem
    {
        /// <summary>
        /// B2D:全般/項目番号1:ロガー。
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// B2D:全般/項目番号1:イベント解放クラス。
        /// </summary>
        private EventSweep esweep;

        /// <summary>
        /// B2D:全般/項目番号1:ページ送りのコマンド
        /// </summary>
        public enum PageScrollControl
        {
            /// <summary>
            /// 未設定
            /// </summary>
            None = 0,

            /// <summary>
            /// 前へ
            /// </summary>
            Left = 1,

            /// <summary>
            /// 次へ
            /// </summary>
            Right = 2,

            /// <summary>
            /// 先頭へ
            /// </summary>
            First = 3,

            /// <summary>
            /// 最後へ
            /// </summary>
            Last = 4
        }

        /// <summary>
        /// B2D:全般/項目番号1:PDFデータ参照用を保持するModel。
        /// </summary>
        private PDFViewerModel model = new PDFViewerModel();

        /// <summary>
        /// B2D:全般/項目番号1:ファイルの配列
        /// </summary>
        private ObservableCollection<WindowContainerViewModel> fileItems;

        /// <summary>
        /// B2D:全般/項目番号1:FileContainerViewModel
        /// </summary>
        private FileContainerViewModel fileContainerViewModel
        {
            // Files[0] cast to FileContainerViewModel. It is null when Files is empty or its first
            // entry is another container type, and the delegating properties below check for that
            // null.
            get
            {
                if (Files.Count > 0)
                {
                    return Files[0] as FileContainerViewModel;
                }

                return null;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:ページ数。
        /// </summary>
        private int pagecount = -1;

        /// <summary>
        /// B2D:全般/項目番号1:スクロールビューワーの情報
        /// </summary>
        private ScrollViewerInfo scrollViewerInfo;

        /// <summary>
        /// B2D:全般/項目番号1:ページ番号
        /// </summary>
        private int pageIndex;

        /// <summary>
        /// B2D:全般/項目番号1:編集できるかどうか
        /// </summary>
        private bool isEditing;

        /// <summary>
        /// B2D:全般/項目番号1:ページ送りコントロール
        /// </summary>
        private PageScrollControl pageScroll = PageScrollControl.None;

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ戻る（前へ）
        /// </summary>
        private ViewModelCommand forePageCommand;

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ進む（次へ）
        /// </summary>
        private ViewModelCommand nextPageCommand;

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ進む（先頭へ）
        /// </summary>
        private ViewModelCommand firstPageCommand;

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ進む（最後へ）
        /// </summary>
        private ViewModelCommand lastPageCommand;

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ抽出
        /// </summary>
        private ViewModelCommand extractPageCommand;

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：指型補正
        /// </summary>
        private ViewModelCommand bookCorrectionCommand;

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：指部分削除
        /// </summary>
        private ViewModelCommand deleteFingerPartCommand;

        /// <summary>
        /// B2D:全般/項目番号1:ドラッグイベント使用コマンド
        /// </summary>
        private ListenerCommand<Object> dragCommand;

        /// <summary>
        /// B2D:全般/項目番号1:ファイル編集
        /// </summary>
        private ViewModelCommand editCommand;

        /// <summary>
        /// True while the PageIndex setter runs. The navigation CanExecute checks and the paging
        /// methods refuse to act while it is set.
        /// </summary>
        private bool isPaging;

        /// <summary>
        /// Marks the item as a PDF viewer drop target. It then passes this and esweep to the
        /// attribute constructors that wire up attribute-marked members such as FileUpdatedHandler,
        /// so OnUninitialize can release them through esweep.LeaveEventListener.
        /// </summary>
        public PDFViewerViewModel()
        {
            ItemType = MDDragItemType.PDFViewer;
            CanDrop = true;

            // イベントコレクション初期化
            this.esweep = new EventSweep();
            GlobalVariableManagerAttribute.Construction(this, this.esweep);
            CommunicationProxyAttribute.Construction(this, this.esweep);
        }

        /// <summary>
        /// B2D:全般/項目番号1:表示イメージ
        /// </summary>
        public BitmapImage ViewImage
        {
            // The bitmap is stored on the file container, not here; with no container the getter
            // returns null.
            get
            {
                if (fileContainerViewModel != null)
                {
                    return fileContainerViewModel.ViewImage;
                }

                return null;
            }

            set
            {
                // A value set while there is no file container is silently dropped, and an equal
                // bitmap raises no notification.
                if (fileContainerViewModel != null)
                {
                    if (EqualityComparer<BitmapImage>.Default.Equals(fileContainerViewModel.ViewImage, value))
                    {
                        return;
                    }

                    fileContainerViewModel.ViewImage = value;
                    RaisePropertyChanged("ViewImage");
                }
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:編集できるかどうか
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return isEditing;
            }

            set
            {
                if (isEditing.Equals(value))
                {
                    return;
                }

                // While editing, the item can be neither operated nor resized; turning editing off
                // restores both flags.
                isEditing = value;

                // 操作可能フラグを設定する
                CanOperation = !value;

                // サイズ可変フラグを設定する
                CanSizeChange = !value;

                // プロパティ更新通知
                RaisePropertyChanged(() => IsEditing);
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:ファイルの配列
        /// </summary>
        public ObservableCollection<WindowContainerViewModel> Files
        {
            get
            {
                // Created on first access, so the collection exists before any member reads
                // Files[0].
                if (fileItems == null)
                {
                    // ファイルの配列作成
                    fileItems = new ObservableCollection<WindowContainerViewModel>();
                }

                return fileItems;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:エラーメッセージ
        /// </summary>
        public string FileReadFailMessage
        {
            get
            {
                if (fileContainerViewModel != null)
                {
                    return fileContainerViewModel.FileReadFailMessage;
                }

                return null;
            }

            set
            {
                // Same delegation as ViewImage: the message lives on the file container and is
                // discarded when there is none.
                if (fileContainerViewModel != null)
                {
                    if (fileContainerViewModel.FileReadFailMessage == value)
                    {
                        return;
                    }

                    fileContainerViewModel.FileReadFailMessage = value;
                    RaisePropertyChanged("FileReadFailMessage");
                }
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:ページ番号
        /// </summary>
        public int PageIndex
        {
            get
            {
                return pageIndex;
            }

            set
            {
                try
                {
                    // IsPaging is set before the equality check, so even a no-op assignment goes
                    // through the finally block. That block resets IsPaging and refreshes all four
                    // navigation commands.
                    this.IsPaging = true;

                    if (pageIndex == value)
                    {
                        return;
                    }

                    pageIndex = value;

                    if (fileContainerViewModel != null)
                    {
                        // Keeps the file container's PageIndex in step with the viewer's.
                        fileContainerViewModel.PageIndex = pageIndex;
                    }

                    RaisePropertyChanged(() => PageIndex);
                    // CurrentPageNumber is derived as PageIndex + 1, so it needs its own
                    // notification.
                    RaisePropertyChanged(() => CurrentPageNumber);

                    PageActiveControl();

                    // 表示判定変更
                    ChangeVisibilityCheck();
                }
                finally
                {
                    // 最後のページ送りのボタン押下有効化の後にページ送りが実行されると
                    // 押下時・押下有効化時の２回処理が実行されてしまう為、
                    // 再度有効化処理を行う。
                    System.Windows.Forms.Application.DoEvents();
                    // DoEvents processes pending input while IsPaging is still true. Clicks queued
                    // during the change therefore reach ForePage, NextPage and the others, which
                    // skip because of the flag. The commands are re-enabled only after the flag is
                    // cleared.
                    this.IsPaging = false;
                    ForePageCommand.RaiseCanExecuteChanged();
                    NextPageCommand.RaiseCanExecuteChanged();
                    FirstPageCommand.RaiseCanExecuteChanged();
                    LastPageCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:タイトル
        /// </summary>
        public new String Title
        {
            get
            {
                // With a file present, the title comes from Files[0]; base.Title is used only when
                // Files is empty.
                if (Files.Count > 0)
                {
                    return Files[0].Title;
                }

                return base.Title;
            }

            set
            {
                // The setter writes base.Title, the file's Title and the entity's TitleString
                // together so they stay equal. With no files the value is discarded.
                if (Files.Count > 0)
                {
                    if (string.Equals(base.Title, value))
                    {
                        return;
                    }

                    base.Title = value;

                    Files[0].Title = value;

                    Files[0].Entity.TitleString = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:スクロールビューワーの情報
        /// </summary>
        public ScrollViewerInfo ScrollViewerInfo
        {
            get
            {
                return this.scrollViewerInfo;
            }

            set
            {
                // A null value is ignored and the previous size stays in effect. A new value
                // pushes its width and height to every container in Files.
                if (this.scrollViewerInfo == value || value == null)
                {
                    return;
                }

                this.scrollViewerInfo = value;
                RaisePropertyChanged(() => ScrollViewerInfo);

                foreach (var fileVm in this.Files)
                {
                    fileVm.ItemContainerWidth = value.Width;
                    fileVm.ItemContainerHeight = value.Height;
                }
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:PDFのサポート
        /// </summary>
        public bool IsSupportPDF
        {
            get
            {
                {
                    // False when there is no file container; otherwise taken from the container's
                    // entity.
                    return fileContainerViewModel != null && fileContainerViewModel.Entity.IsSupportPDF;
                }
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ戻る（前へ）
        /// </summary>
        public ViewModelCommand ForePageCommand
        {
            get
            {
                // Commands are built on first access and cached. ViewUnloaded nulls the page
                // commands so the next access builds new ones bound to the same methods.
                if (this.forePageCommand == null)
                {
                    this.forePageCommand = new ViewModelCommand(ForePage, CanForePage);
                }

                return this.forePageCommand;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ進む（次へ）
        /// </summary>
        public ViewModelCommand NextPageCommand
        {
            get
            {
                if (this.nextPageCommand == null)
                {
                    this.nextPageCommand = new ViewModelCommand(NextPage, CanNextPage);
                }

                return this.nextPageCommand;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ進む（先頭へ）
        /// </summary>
        public ViewModelCommand FirstPageCommand
        {
            get
            {
                if (this.firstPageCommand == null)
                {
                    this.firstPageCommand = new ViewModelCommand(FirstPage, CanFirstPage);
                }

                return this.firstPageCommand;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ進む（最後へ）
        /// </summary>
        public ViewModelCommand LastPageCommand
        {
            get
            {
                if (this.lastPageCommand == null)
                {
                    // The last-page command shares CanNextPage, so it is enabled exactly when a
                    // later page exists. With 5 pages it is disabled at PageIndex 4.
                    this.lastPageCommand = new ViewModelCommand(LastPage, CanNextPage);
                }

                return this.lastPageCommand;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:現在のページ番号
        /// </summary>
        public int CurrentPageNumber
        {
            get
            {
                // One-based page number for display and for the correction utility; PageIndex 0
                // gives 1.
                return this.PageIndex + 1;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:「FileContainerEditView」を表示する
        /// </summary>
        public ViewModelCommand EditCommand
        {
            get
            {
                if (this.editCommand == null)
                {
                    this.editCommand = new ViewModelCommand(EditFile);
                }

                return this.editCommand;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:コマンド：ページ抽出
        /// </summary>
        public ViewModelCommand ExtractPageCommand
        {
            get
            {
                if (this.extractPageCommand == null)
                {
                    this.extractPageCommand = new ViewModelCommand(ExtractPage, CanExtractPage);
                }

                return this.extractPageCommand;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:指型補正押下時のコマンド実行
        /// </summary>
        public ViewModelCommand BookCorrectionCommand
        {
            get
            {
                if (this.bookCorrectionCommand == null)
                {
                    this.bookCorrectionCommand = new ViewModelCommand(CorrectBook, CanBookCorrection);
                }

                return this.bookCorrectionCommand;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:指部分削除コマンド実行
        /// </summary>
        public ViewModelCommand DeleteFingerPartCommand
        {
            get
            {
                if (this.deleteFingerPartCommand == null)
                {
                    // Runs the same CorrectBook as the book-correction command; the two differ
                    // only in CanExecute. CorrectBook picks its confirmation message by
                    // HasScanSnapRawData.
                    this.deleteFingerPartCommand = new ViewModelCommand(CorrectBook, CanDeleteFingerPart);
                }

                return this.deleteFingerPartCommand;
            }
        }

        /// <summary>
        /// B2D:全般/項目番号1:FileContainerをスタックファイル等から組み込んで使う時に参照する
        /// </summary>
        public FileContainerViewModel FileContainerVM
        {
            get
            {
                return fileContainerViewModel;
            }
        }

        /// <summary>
        /// 取得設定：ページ操作中フラグ
        /// </summary>
        public bool IsPaging
        {
            get
            {
                return this.isPaging;
            }

            set
            {
                if (this.isPaging == value)
                {
                    return;
                }

                this.isPaging = value;
                RaisePropertyChanged("IsPaging");
            }
        }

        /// <summary>
        /// ScanSnapの生イメージがあるかどうかを取得する
        /// </summary>
        public override bool HasScanSnapRawData
        {
            get
            {
                // Read straight from the entity, so it changes whenever the entity's raw list
                // changes.
                return Entity.HasScanSnapRawData;
            }
        }

        public override Raws RawID
        {
            get
            {
                return Entity.RawList;
            }

            set
            {
                // Reads and writes the entity's raw list directly, without a backing field.
                if (Entity.RawList == value)
                {
                    return;
                }

                Entity.RawList = value;

                // HasScanSnapRawData and DeleteFingerPartVisible both depend on the raw data, and
                // the two correction commands' CanExecute checks read them, so all are refreshed
                // on change.
                RaisePropertyChanged("RawID");
                RaisePropertyChanged("HasScanSnapRawData");
                RaisePropertyChanged("DeleteFingerPartVisible");
                this.BookCorrectionCommand.RaiseCanExecuteChanged();
                this.DeleteFingerPartCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// B2D:指部分削除：ポップアップメニューの表示フラグ
        /// </summary>
        public bool DeleteFingerPartVisible
        {
            get
            {
                // Same test as CanDeleteFingerPart, exposed as a bindable flag.
                // CorrectBookMainProcess also uses it to decide whether the tool version check
                // applies.
                return CanDeleteFingerPart();
            }
        }

        /// <summary>
        /// ViewModelの初期化
        /// </summary>
        public override void OnInitialize()
        {
            // Initialization is forwarded to the file container only when one is present.
            if (null != fileContainerViewModel)
            {
                fileContainerViewModel.OnInitialize();
            }
        }

        /// <summary>
        /// ページ数
        /// </summary>
        public int PageCount
        {
            get
            {
                // Goes through GetPageCount's cache, so CanNextPage and LastPage can read it
                // repeatedly without reopening the file.
                return GetPageCount();
            }
        }

        /// <summary>
        /// B2D:ページ操作
        /// </summary>
        public void PageActiveControl()
        {
            StackfilePageActive = true;
        }

        public bool CanForePage()
        {
            // False on the first page or during a page change. CanFirstPage reuses this check, so
            // first-page is enabled exactly when back is.
            return this.PageIndex > 0 && !this.IsPaging;
        }

        /// <summary>
        /// B2D:コマンド：ページ戻る（前へ）
        /// </summary>
        public void ForePage()
        {
            // Checks IsPaging again because the command can be invoked from input pumped by
            // DoEvents inside the PageIndex setter.
            if (Files.Count > 0 && !this.IsPaging)
            {
                PageIndex -= 1;
            }
        }

        public bool CanNextPage()
        {
            // Example: with PageCount 5, PageIndex 3 gives 3 < 4 and enables the command, while
            // PageIndex 4 disables it. An empty Files list also disables it.
            return Files.Count > 0 && !this.IsPaging && this.PageIndex < this.PageCount - 1;
        }

        /// <summary>
        /// B2D:コマンド：ページ進む（次へ）
        /// </summary>
        public void NextPage()
        {
            if (Files.Count > 0 && !this.IsPaging)
            {
                PageIndex += 1;
            }
        }

        public bool CanFirstPage()
        {
            return CanForePage();
        }

        /// <summary>
        /// B2D:コマンド：ページ進む（先頭へ）
        /// </summary>
        public void FirstPage()
        {
            if (Files.Count > 0 && !this.IsPaging)
            {
                PageIndex = 0;
            }
        }

        /// <summary>
        /// B2D:コマンド：ページ進む（最後へ）
        /// </summary>
        public void LastPage()
        {
            if (Files.Count > 0 && !this.IsPaging)
            {
                // Uses the cached count; with 5 pages this jumps to PageIndex 4.
                PageIndex = PageCount - 1;
            }
        }

        public bool CanExtractPage()
        {
            // Page extraction is always enabled.
            return true;
        }

        public bool CanBookCorrection()
        {
            // Book correction requires ScanSnap raw data, while finger-part deletion requires its
            // absence, so at most one of the two commands is enabled at a time.
            return this.HasScanSnapRawData;
        }

        public bool CanDeleteFingerPart()
        {
            // EntityUtility.CanBookCorrection decides from the entity whether correction applies
            // at all. The raw-data check then limits deletion to files without raw data.
            return EntityUtility.CanBookCorrection(Entity) && !this.HasScanSnapRawData;
        }

        /// <summary>
        /// B2D:コマンド：ページ抽出
        /// </summary>
        public void ExtractPage()
        {
            // 進捗表示制御
            var indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.BusyCountdownIndicatorEntity);
            // The indicator is a shared object taken from the global variable manager. It is set
            // to a single step, 1 of 1, and shown before the import request is posted.
            indicator.CountdownIndicatorMessage = _Application.Resource.Properties.Resource.P00001;
            indicator.CountdownIndicatorValue = 1;
            indicator.CountdownIndicatorMaximum = 1;
            indicator.IsBusyCountdownIndicator = true;

            // Asks the receiver of AddNewWindow to import the current page as a new item.
            // ImportPageNumber is one-based and the title appends it, so title Report at PageIndex
            // 2 gives Report(3).
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.AddNewWindow, new FilesImportData
            {
                FilePaths = new List<string> { Entity.FileFilename },
                Indicator = indicator,
                ImportSourceType = ImportSourceTypeEnum.ExtractPage,
                ImportPageNumber = this.PageIndex + 1,
                Titles = new List<string> { string.Format("{0}({1})", Title, PageIndex + 1) }
            });
        }

        /// <summary>
        /// B2D:指型補正: 指型補正メソッド。
        /// </summary>
        public void CorrectBook()
        {
            logger.Info("CorrectBook IN");

            // Both branches ask for confirmation and run CorrectBookMainProcess on OK. Only the
            // message ID differs, chosen by whether ScanSnap raw data exists.
            if (this.HasScanSnapRawData)
            {
                MDCommonDialog.ShowDialog("M00010", MDCommonDialog.DialogButtonType.OKCancel, delegate(DialogButtonEnum result)
                {
                    if (result == DialogButtonEnum.Ok)
                    {
                        logger.Info("OP:[M00010]了承");
                        this.CorrectBookMainProcess();
                    }
                    else
                    {
                        logger.Info("OP:[M00010]拒否");
                    }
                });
            }
            else
            {
                MDCommonDialog.ShowDialog("M00013", MDCommonDialog.DialogButtonType.OKCancel, delegate(DialogButtonEnum result)
                {
                    if (result == DialogButtonEnum.Ok)
                    {
                        logger.Info("OP:[M00013]了承");
                        this.CorrectBookMainProcess();
                    }
                    else
                    {
                        logger.Info("OP:[M00013]拒否");
                    }
                });
            }
        }

        /// <summary>
        /// B2D:指型補正: 指型補正関連処理。
        /// </summary>
        private void CorrectBookMainProcess()
        {
            TeldanexSsBookUtility util = null;
            try
            {
                // The utility receives the one-based current page and CorrectBookPostProcess as
                // its completion callback.
                util = new TeldanexSsBookUtility(Entity, this.CurrentPageNumber, CorrectBookPostProcess);

                // B2D:指部分削除
                if (this.DeleteFingerPartVisible && util.IsSsBookInstalled())
                {
                    // The version check applies only on the finger-part path when the tool is
                    // installed. An unsuitable version shows a warning and stops before the
                    // indicator is shown.
                    if (!util.IsVersionSuitable())
                    {
                        logger.Warn("PDFViewer 補正ビューアのバージョンが古い");
                        MDCommonDialog.ShowDialog("W00044", MDCommonDialog.DialogButtonType.Ok, delegate(DialogButtonEnum result) { });
                        return;
                    }
                }

                // 進捗表示制御
                var indicator = (BusyCountdownIndicatorEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.BusyCountdownIndicatorEntity);
                // The text ends with {0}/{1} placeholders. The value starts at 1 and the maximum
                // at the page count, for example 1 of 3 for a three-page file.
                indicator.CountdownIndicatorMessage = _Application.Resource.Properties.Resource.busy_indicator_message + " ({0}/{1})";
                indicator.CountdownIndicatorValue = 1;
                indicator.CountdownIndicatorMaximum = PageCount;
                indicator.IsBusyCountdownIndicator = true;

                // 指型補正アプレット起動ファイル作成
                var inipath = string.Empty;

                // 生成ページ数
                var pageCount = this.PageCount;

                // ページ数で生成完了を確認する
                Task startTask = null;
                // These captured locals are shared by the timer delegates, the start task and the
                // utility's callbacks, and they coordinate progress between those threads.
                Task reflectTask = null;
                var pageCountForReflect = 0;
                var isReflected = false;
                // Only waits, polling every 100 ms. It ends once every reflected page has been
                // counted (pageCountForReflect back to 0) and the last one has been flagged by
                // isReflected.
                Action refrectProgressAction = delegate
                {
                    TimerUtility.IntervalAction(100, delegate
                    {
                        if (pageCountForReflect == 0 && isReflected)
                        {
                            // 反映完了
                            return false;
                        }
                        else
                        {
                            // 反映未完了
                            return true;
                        }
                    });
                };

                // Outer poll: the first tick starts startTask and later ticks keep polling while
                // pageCount is non-zero. pageCount reaches 0 after every prepared page is counted,
                // on an empty ini path, or on failure, and the poll then ends by returning false.
                TimerUtility.IntervalAction(100, delegate()
                {
                    if (pageCount == 0)
                    {
                        return false;
                    }

                    if (startTask == null)
                    {
                        // Creating the task inside the null check makes it start only once,
                        // although the timer delegate runs repeatedly.
                        startTask = new Task(delegate()
                        {
                            try
                            {
                            // 指型補正アプレット起動
                            inipath = util.Prepare(() =>
                            {
                                // Called for each prepared page. It advances the indicator and
                                // counts pageCount down, for example 3 to 2 to 1 to 0 for three
                                // pages, which lets the outer poll end.
                                indicator.CountdownIndicatorValue += 1;

                                // 生成ページ数減算
                                pageCount--;
                            }, (totalPage, isLast) =>
                            {
                                // 反映開始が未実行なら反映処理を開始
                                if (reflectTask == null)
                                {
                                    // The first reflection call only sets up: it stores the total,
                                    // resets the indicator to 1 of totalPage and starts the
                                    // waiting task, without counting a page.
                                    pageCountForReflect = totalPage;
                                    indicator.CountdownIndicatorMessage = _Application.Resource.Properties.Resource.busy_indicator_message + " ({0}/{1})";
                                    indicator.CountdownIndicatorValue = 1;
                                    indicator.CountdownIndicatorMaximum = totalPage;
                                    indicator.IsBusyCountdownIndicator = true;
                                    reflectTask = new Task(refrectProgressAction);
                                    reflectTask.Start();
                                    return;
                                }

                                // 反映カウンタを減算する
                                indicator.CountdownIndicatorValue += 1;
                                // Each later call counts one reflected page. isLast hides the
                                // indicator and sets isReflected, which together with a zero
                                // counter lets refrectProgressAction finish.
                                pageCountForReflect--;

                                if (isLast)
                                {
                                    // 完了時
                                    indicator.IsBusyCountdownIndicator = false;
                                }

                                // 反映済み
                                isReflected = isLast;
                            });

                            if (!string.IsNullOrEmpty(inipath))
                            {
                                // ssbook.exeを起動する。
                                util.ExecTeldanexSsBook(inipath);
                            }
                            else
                            {
                                // An empty ini path leaves nothing to launch, so zeroing pageCount
                                // ends the outer poll.
                                pageCount = 0;
                            }
                            }
                            catch (Exception ex)
                            {
                                logger.Error("補正エラー", ex);
                                // On failure every counter is forced to its finished value so that
                                // both polls end.
                                pageCount = 0;
                                pageCountForReflect = 0;
                                isReflected = true;
                            }

                            // Runs after the try/catch whether preparation succeeded or failed,
                            // hiding the indicator once the start task finishes.
                            indicator.IsBusyCountdownIndicator = false;
                        });

                        startTask.Start();
                    }

                    return true;
                });
            }
            catch (Exception e)
            {
                // Catches only failures on the calling thread, such as utility construction, the
                // version check and indicator setup. Errors inside startTask are handled by its
                // own catch.
                logger.Error("補正エラー", e);
                MDCommonDialog.ShowDialog("E00027", MDCommonDialog.DialogButtonType.Ok, delegate(DialogButtonEnum result) { });
            }
        }

        /// <summary>
        /// B2D:指型補正: 指型補正: 指型補正後の処理。
        /// </summary>
        /// <param name="t">タスク。</param>
        private void CorrectBookPostProcess(Task t)
        {
            // Runs on the UI thread through DispatcherHelper. The file counts as rewritten only
            // when its last write time is later than both this item's EditDate and the entity's
            // EditDate. In that case the page count is reloaded with an out-of-range page moved to
            // the last page, the edit date is set to the file time, and a preview reload is
            // posted.
            DispatcherHelper.UIDispatcher.Invoke(new Action(delegate
            {
                // 実行中のssbook.exeが書きだして完了したか、ファイルの最終更新日時で確認する。
                var updatedDate = File.GetLastWriteTime(this.Entity.FileFilename);

                // 指型補正結果ファイルの最終更新日がEditDateより大きい、
                // 且つ、Entity.EditDateより大きい場合
                if (updatedDate > this.EditDate && updatedDate > this.Entity.EditDate)
                {
                    // ファイルよりページ数を再取得
                    ReloadPageCount(true);

                    // ページ移動後、Previewの表示・非表示を更新する
                    ChangeVisibility();

                    // 表示タイミングを変更する
                    ChangeEditDate(updatedDate);

                    // プレビュー更新
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ReloadPreview);
                }
            }));
        }

        /// <summary>
        /// B2D:カフェ2用に表示判定を変更をする
        /// </summary>
        public override void ChangeVisibility()
        {
            // Each visibility hook in this class routes to the base ChangeVisibilityCheck.
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// B2D:カフェ3の親のスタックファイルが動いた場合の表示判定　
        /// </summary>
        public override void ChangeStackfileParentVisibility()
        {
            // 表示判定変更
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// B2D:カフェ3の親のスタックファイの表示形式変更
        /// </summary>
        public override void ChangeStackfileParentDisplayStyle()
        {
            // 表示判定変更
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// B2D:カフェ３のスタックファイルをクリックしてページ操作した場合
        /// </summary>
        protected override void ChangeStackfilePageActive()
        {
            // 表示判定変更
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// B2D:データの解放
        /// </summary>
        protected override void DisposeDesktopViewData()
        {
            // Desktop view data is the page bitmap; list-view data is the thumbnail released by
            // DisposeThumbnailImageData.
            DisposeFileData();
        }

        /// <summary>
        /// B2D:データの解放（リストビュー用）
        /// </summary>
        protected override void DisposeListViewData()
        {
            DisposeThumbnailImageData();
        }

        /// <summary>
        /// データの作成
        /// </summary>
        protected override void CreateDesktopViewData()
        {
            // The old bitmap's stream is closed before anything new is loaded. A zero page count
            // stops here with IsLoadingError already set by IsCorrectPdfPageCount.
            DisposeFileData();

            // 初期判定　ここで読み込みエラーが発生している場合は読み込まない
            if (!IsCorrectPdfPageCount())
            {
                return;
            }

            // The loaded image, possibly null, goes to the file container through the ViewImage
            // setter. With no container the setter drops it, so ViewImage stays null and
            // CheckImageExist reports a load error.
            ViewImage = LoadPicture();
            CheckSupportPDF();
            CheckImageExist();
        }

        /// <summary>
        /// データの作成（リストビュー用）
        /// </summary>
        protected override void CreateListViewData()
        {
            // Thumbnail creation handles its own errors and yields null on failure.
            ListViewThumbnailImage = CreateListViewThumbnailImage();
        }

        /// <summary>
        /// 内部で使用しているビットマップ画像を解放する
        /// </summary>
        private void DisposeFileData()
        {
            // Closes the stream behind the bitmap, if it has one, before dropping the reference.
            if (ViewImage != null && ViewImage.StreamSource != null)
            {
                ViewImage.StreamSource.Close();
            }

            ViewImage = null;
        }

        /// <summary>
        /// 内部で使用しているビットマップ画像を解放する
        /// </summary>
        private void DisposeThumbnailImageData()
        {
            if (ListViewThumbnailImage != null && ListViewThumbnailImage.StreamSource != null)
            {
                ListViewThumbnailImage.StreamSource.Close();
            }

            ListViewThumbnailImage = null;
        }

        /// <summary>
        /// PDFのサポート状況を確認する
        /// </summary>
        /// <returns>読み込み可能かどうか</returns>
        private bool CheckSupportPDF()
        {
            // Reads the container's flag; false when there is no container.
            return fileContainerViewModel != null && fileContainerViewModel.IsSupportPDF;
        }

        /// <summary>
        /// 画像が読み込めたかを確認し、読み込めていない場合はエラーとしてログに残す
        /// </summary>
        private void CheckImageExist()
        {
            bool isReadSuccessFull = true;

            // IsLoadingError is cleared, then set again whenever ViewImage is null, for stacked
            // and unstacked items alike. The warning logs the formatted E00014 text with the file
            // path.
            IsLoadingError = false;

            if (IsStackIn && ViewImage == null)
            {
                isReadSuccessFull = false;

            }

            else if (!IsStackIn && ViewImage == null)
            {
                isReadSuccessFull = false;
            }

            if (!isReadSuccessFull)
            {
                IsLoadingError = true;
                var errorMessage = string.Format(_Application.Resource.Properties.Resource.E00014, Entity.FileFilename);
                var logMessage = "E00014";

                logger.WarnFormat("{0}({1})", errorMessage, logMessage);
            }
        }

        /// <summary>
        /// B2D:ページ数が正常かどうかを判定する
        /// </summary>
        /// <returns>ページ数が正常かどうか</returns>
        private bool IsCorrectPdfPageCount()
        {
            // A count of 0 is treated as unreadable. Because the count is cached, this call also
            // fills PageCount for later reads.
            if (GetPageCount() == 0)
            {
                IsLoadingError = true;
                logger.Error("PDFファイルのページ数が異常です。");
                return false;
            }

            return true;
        }

        /// <summary>
        /// B2D:リストビュー用のBitmapImageを作成する
        /// </summary>
        /// <returns>BitmapImage</returns>
        public override BitmapImage CreateListViewThumbnailImage()
        {
            BitmapImage image = null;
            try
            {
                // Always renders page 1, limited in both dimensions to the configured thumbnail
                // maximum. It returns null with IsLoadingError set when the file is missing or
                // loading throws.
                IsLoadingError = false;
                var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;
                if (File.Exists(Entity.FileFilename))
                {
                    var option = new LoadBitmapImageOption
                    {
                        Filepath = Entity.FileFilename,
                        IsSupportPdf = Entity.IsSupportPDF,
                        PageNumber = 1,
                        CacheOption = BitmapCacheOption.OnLoad,
                        MaxWidth = config.ImageViewerThumbnailImageSizeMax,
                        MaxHeight = config.ImageViewerThumbnailImageSizeMax
                    };

                    image = model.LoadBitmapImageFromPdf(option);

                    // UIスレッドから他のスレッドへオブジェクトを渡す前に、そのオブジェクトをImmutable（変更不可）にして利用することでExceptionが発生するのを抑止する
                    if (image.CanFreeze)
                    {
                        image.Freeze();
                    }
                }
                else
                {
                    // ファイルが存在しない場合はエラー表示
                    IsLoadingError = true;
                }
            }
            catch (Exception e) 
            {
                IsLoadingError = true;
                logger.Error("画像ファイルの読み込みに失敗しました。" + e.Message);
            }

            return image;
        }

        public override void InitializeWhenCreating()
        {
            base.InitializeWhenCreating();
        }

        /// <summary>
        /// B2D:画像を読み込む。
        /// </summary>
        /// <returns>生成したBitmapImage。</returns>
        public BitmapImage LoadPicture()
        {
            // Returns null on failure after setting IsLoadingError; OutOfMemoryException is the
            // only exception that leaves the method.
            BitmapImage image = null;

            try
            {
                //// B2D:ファイルが存在するかどうか
                if (File.Exists(Entity.FileFilename))
                {
                    var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;
                    // A stacked item always shows page 1; otherwise the one-based current page is
                    // loaded, so PageIndex 2 loads page 3.
                    var pageNumber = IsStackIn ? 1 : PageIndex + 1;

                    var option = new LoadBitmapImageOption
                    {
                        Filepath = Entity.FileFilename,
                        IsSupportPdf = Entity.IsSupportPDF,
                        PageNumber = pageNumber,
                        CacheOption = BitmapCacheOption.OnLoad,
                        MaxWidth = config.ImageViewerImageSizeMax,
                        MaxHeight = config.ImageViewerImageSizeMax
                    };

                    image = model.LoadBitmapImageFromPdf(option);

                    // UIスレッドから他のスレッドへオブジェクトを渡す前に、そのオブジェクトをImmutable（変更不可）にして利用することでExceptionが発生するのを抑止する
                    if (image.CanFreeze)
                    {
                        image.Freeze();
                    }
                }
                else
                {
                    //// B2D:ファイルが無い時
                    IsLoadingError = true;
                }
            }
            catch (OutOfMemoryException ex)
            {
                // Out-of-memory goes to the caller instead of being logged as a read failure.
                throw ex;
            }
            catch (IOException e)
            {
                logger.Error("PDFファイルの読み込みに失敗しました。" + e.Message);

                // リトライ
                var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;
                var isRetrySuccess = false;

                // Up to two more attempts, each after a 100 ms pause. A success clears
                // IsLoadingError and leaves the loop, while an exception or a missing file moves
                // on to the next attempt.
                for (var retryCount = 0; retryCount < 2; retryCount++)
                {
                    // 100ms待つ
                    System.Threading.Thread.Sleep(100);

                    try
                    {
                        logger.Error("読み込みリトライ：" + (retryCount + 1).ToString() + "回目");

                        if (File.Exists(Entity.FileFilename))
                        {
                            var option = new LoadBitmapImageOption
                            {
                                Filepath = Entity.FileFilename,
                                IsSupportPdf = Entity.IsSupportPDF,
                                PageNumber = PageIndex + 1,
                                CacheOption = BitmapCacheOption.OnLoad,
                                MaxWidth = config.ImageViewerImageSizeMax,
                                MaxHeight = config.ImageViewerImageSizeMax
                            };

                            image = model.LoadBitmapImageFromPdf(option);

                            // UIスレッドから他のスレッドへオブジェクトを渡す前に、そのオブジェクトをImmutable（変更不可）にして利用することでExceptionが発生するのを抑止する
                            if (image.CanFreeze)
                            {
                                image.Freeze();
                            }

                            // 成功
                            isRetrySuccess = true;
                            IsLoadingError = false;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // ignore.
                    }
                }

                // リトライしても駄目な場合
                if (!isRetrySuccess)
                {
                    // Reached only when both retries failed.
                    logger.Error("PDFファイルの読み込みに失敗しました。");
                    IsLoadingError = true;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                logger.Error("ファイルのアクセス権がありません。" + e.Message);
                IsLoadingError = true;
            }
            catch (Exception e)
            {
                logger.Error("ファイルの読み込みに失敗しました。" + e.Message);
                IsLoadingError = true;
            }

            return image;
        }

        /// <summary>
        /// B2D:ページ数を取得する。
        /// </summary>
        /// <returns>ページ数。</returns>
        public int GetPageCount()
        {
            // -1 marks the count as not yet read. The first call asks PdfUtility for the file's
            // total, and later calls reuse it until ReloadPageCount resets the field.
            if (pagecount == -1)
            {
                pagecount = PdfUtility.GetTotalPage(Entity.FileFilename);
            }

            return pagecount;
        }

        /// <summary>
        /// B2D:「FileContainerEditView」を表示する
        /// </summary>
        public void EditFile()
        {
            // Forwards to the file container; this method is what EditCommand runs.
            fileContainerViewModel.EditFile();
        }

        /// <summary>
        /// B2D:ScanSnapで取り込んだ紙のPDFの場合は生イメージのpngファイルとIni、凹ファイル、リストファイルをメタデータファイルから削除する
        /// </summary>
        public void DeleteRawData()
        {
            if (this.HasScanSnapRawData)
            {
                // Captures the raw list before clearing it on the entity. The captured list is
                // then posted, keyed by the entity, to the DeleteRawData receiver with
                // ReflectToScanResultFile set.
                var rawdata = Entity.RawList;

                Entity.RawList = null;

                var data = new DeleteRawDataRequestData
                {
                    Entry = new System.Collections.Generic.Dictionary<EntityMaterial, Raws>
                    {
                        { Entity, rawdata }
                    },
                    ReflectToScanResultFile = true
                };

                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.DeleteRawData, data);
            }
        }

        /// <summary>
        /// ViewModelの終了処理
        /// </summary>
        protected override void OnUninitialize()
        {
            base.OnUninitialize();

            // すべてのイベントリスナーを解除する。
            this.Files.Clear();
            this.esweep.LeaveEventListener();
        }

        /// <summary>
        /// B2D:データ取り込み用メソッド
        /// </summary>
        public override void EntityImport()
        {
            if (fileContainerViewModel != null)
            {
                // Import is forwarded to the file container only when one is present.
                fileContainerViewModel.EntityImport();
            }
        }

        /// <summary>
        /// PDFのキャッシュ削除呼び出し。
        /// </summary>
        public void DeleteCache()
        {
            // Drops the model's cached page data for this entity. FileUpdatedHandler calls it
            // before re-reading the page count.
            model.DeleteCache(Entity);
        }

        /// <summary>
        /// 編集で書き換えられたファイルの通知受信：ページのキャッシュとページ数を捨てて表示し直す
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.REFRESH_DESKTOP_ITEM_FILE_THUMBNAIL)]
        public void FileUpdatedHandler(object sender, MessageReceiveEventArgs e)
        {
            // Reacts only when the message parameter is this viewer's own file container, compared
            // by reference; messages for other files are ignored.
            if (e.Parameter == null || e.Parameter != fileContainerViewModel)
            {
                return;
            }

            DeleteCache();
            // Passing false sends an out-of-range page to the first page rather than the last.
            ReloadPageCount(false);
            ChangeVisibilityCheck();
        }

        /// <summary>
        /// ファイルよりページ数を再取得して通知し、範囲外になったページ番号を最後（または先頭）のページへ変更する
        /// </summary>
        private void ReloadPageCount(bool toLastPage)
        {
            // Resetting to -1 forces GetPageCount to read the file again.
            this.pagecount = -1;
            this.GetPageCount();

            // ページ数通知
            this.RaisePropertyChanged("PageCount");

            // Example: at PageIndex 7 with a new count of 5, toLastPage true moves to 4 and false
            // moves to 0. The PageIndex setter then refreshes the commands itself, so only the
            // in-range branch raises CanExecuteChanged here.
            if (this.PageIndex >= this.PageCount)
            {
                // ページ番号を変更
                this.PageIndex = toLastPage ? PageCount - 1 : 0;
            }
            else
            {
                this.ForePageCommand.RaiseCanExecuteChanged();
                this.NextPageCommand.RaiseCanExecuteChanged();
                this.FirstPageCommand.RaiseCanExecuteChanged();
                this.LastPageCommand.RaiseCanExecuteChanged();
            }
        }

        protected override void ViewUnloaded()
        {
            base.ViewUnloaded();

            // Drops the cached page, extraction and book-correction commands so their getters
            // build new ones on next access.
            bookCorrectionCommand = null;
            extractPageCommand = null;

            forePageCommand = null;
            nextPageCommand = null;
            firstPageCommand = null;
            lastPageCommand = null;
        }
    }
}
