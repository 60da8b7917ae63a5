/*
 * View model for the book offset confirmation dialog. It shows BookOffsetListContainerViewModel
 * items through a CollectionViewSource sorted by OffsetDataSize, largest first. It talks to the
 * rest of the program only through CommunicationProxy messages. Checking items posts
 * BOOKOFFSET_CHECKED_SIZE, which is handled by CheckedOffsetDataSize; that handler recomputes the
 * deduplicated total size and the confirm button's enabled state. A BOOKOFFSET_SET_THUMBNAIL
 * message marks the selected item and posts a thumbnail request. The request carries a callback
 * that writes the image and error flag back. Confirming asks W00036 and then posts "update" with a
 * snapshot of every item; closing clears the state and posts "close".
 */
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Livet;
using Livet.Commands;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Desktop.ViewModels.Dialog
{
    /// <summary>
    /// <para>
    /// ブック補正確定画面のViewModel
    /// </para>
    /// <para>
    /// クラス詳細、メソッド詳細はBookOffsetDialog.xaml.csライン番号  
    /// </para>
    /// </summary>
    public class BookOffsetDialogViewModel : ViewModel
    {
        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// イベント掃除
        /// </summary>
        EventSweep esweep;

        /// <summary>
        /// The constructor makes this instance the view source's Source. The other methods change
        /// it in place (Clear, IsChecked, IsSelected) instead of replacing it.
        /// </summary>
        private ObservableCollection<BookOffsetListContainerViewModel> bookOffsetDialogList;
        /// <summary>
        /// 補正ブック一覧に表示するリスト
        /// </summary>
        public ObservableCollection<BookOffsetListContainerViewModel> BookOffsetDialogList
        {
            get { return bookOffsetDialogList; }
            set
            {
                if (bookOffsetDialogList != value)
                {
                    bookOffsetDialogList = value;
                    RaisePropertyChanged(() => BookOffsetDialogList);
                }
            }
        }

        /// <summary>
        /// ソート機能付コレクション
        /// </summary>
        private CollectionViewSource bookOffsetDialogListSource;

        /// <summary>
        /// ソート機能付コレクション
        /// </summary>
        public CollectionViewSource BookOffsetDialogListSource
        {
            // The constructor gives this view source one sort description, OffsetDataSize
            // descending. The view shows items in that order, not in insertion order.
            get { return bookOffsetDialogListSource; }
            set
            {
                if (bookOffsetDialogListSource != value)
                {
                    bookOffsetDialogListSource = value;
                    RaisePropertyChanged(() => BookOffsetDialogListSource);
                }
            }
        }

        /// <summary>
        /// CollectionViewSourceは選択項目がうまく動かないので、手動設定用
        /// </summary>
        private BookOffsetListContainerViewModel selectedBookOffsetDialogListItem;

        /// <summary>
        /// 選択中の補正ブック
        /// </summary>
        public BookOffsetListContainerViewModel SelectedBookOffsetDialogListItem
        {
            get { return selectedBookOffsetDialogListItem; }
            set
            {
                if (selectedBookOffsetDialogListItem != value)
                {
                    selectedBookOffsetDialogListItem = value;
                    RaisePropertyChanged(() => SelectedBookOffsetDialogListItem);
                }
            }
        }

        /// <summary>
        /// <para>
        /// 合計データサイズ
        /// チェックが入っていないものは補正されないので除外して合計する
        /// </para>
        /// <para>
        /// byte単位
        /// </para>
        /// </summary>
        private long totalOffsetDataSize;
        /// <summary>
        /// Value in bytes, rebuilt from zero by CheckedOffsetDataSize. Each += in that loop goes
        /// through this setter, so PropertyChanged fires once for every ID counted.
        /// </summary>
        public long TotalOffsetDataSize
        {
            get { return totalOffsetDataSize; }
            set
            {
                if (totalOffsetDataSize != value)
                {
                    totalOffsetDataSize = value;

                    RaisePropertyChanged(() => TotalOffsetDataSize);
                }
            }
        }

        /// <summary>
        /// <para>
        /// 全体データサイズ:%の数を使用しないため、直接メッセージを作成して代入する
        /// </para>
        /// <para>
        /// メガBype単位
        /// </para>
        /// </summary>
        private string totalOffsetDataSizeMessage;
        /// <summary>
        /// Text built by getCheckedTotalSizeMessage from the byte total converted to whole
        /// megabytes.
        /// </summary>
        public string TotalOffsetDataSizeMessage
        {
            get { return totalOffsetDataSizeMessage; }
            set
            {
                if (totalOffsetDataSizeMessage != value)
                {
                    totalOffsetDataSizeMessage = value;

                    RaisePropertyChanged(() => TotalOffsetDataSizeMessage);
                }
            }
        }

        /// <summary>
        /// 補正確定画面確定ボタン押下
        /// </summary>
        private ViewModelCommand finishbookoffsetCommand;
        public ViewModelCommand FinishBookOffsetCommand
        {
            get
            {
                // Created lazily with canFinish as the CanExecute check. WPF only re-queries that
                // check after CheckedOffsetDataSize calls RaiseCanExecuteChanged.
                if (finishbookoffsetCommand == null)
                    finishbookoffsetCommand = new ViewModelCommand(FinishBookOffsetMessage, canFinish);

                return finishbookoffsetCommand;
            }
        }

        /// <summary>
        /// 補正確定ボタン押下可能判定
        /// </summary>
        private bool isAnyCheck;

        /// <summary>
        /// The constructor sets isAnyCheck to true, so the button is enabled until the first size
        /// recomputation. After that it is true only if at least one item is checked.
        /// </summary>
        private bool canFinish()
        {
            //バインドしていないのはCheckBoxにバインドした場合、バインド先のデータ更新までラグがあるから
            return isAnyCheck;
        }

        /// <summary>
        /// 選択項目用メッセージ取得
        /// SrcipterResource使用時[W00007]原稿数:{0}枚]の{0}の部分に引数の値が入り文字列を合成する
        /// </summary>
        /// <param name="messageKey">プロパティキー文字列</param>
        /// <param name="size">置換する文字列</param>
        /// <returns>置換済文字列</returns>
        private string getCheckedTotalSizeMessage(string messageKey, Int64 size)
        {
            //意味;Type型はクラス概略情報取得可能（含プロパティ情報)
            Type t = typeof(_Application.Resource.Properties.Resource);

            //意味;クラスからメッセージキー文字列プロパティ情報取得
            PropertyInfo info = t.GetProperty(messageKey);

            //意味;プロパティオブジェクト情報からメッセージキーのプロパティ値取得
            string messagestr = (string)info.GetValue(null, null);

            //意味;メッセージのフォーマット文字列（{n}の部分）の置換え
            messagestr = String.Format(messagestr, size);

            // The format string comes from the static Resource property whose name equals
            // messageKey, read by reflection. {0} is then replaced with size; for example, a size
            // of 3 gives the resource text with 3 in place of {0}. If no property of that name
            // exists, GetProperty returns null and GetValue cannot be called.
            return messagestr;
        }

        /// <summary>
        /// <para>
        /// 「閉じる」ボタン押下
        /// 同時にBOOKOFFSET_DIALOGのキーにメッセージを送る
        /// </para>
        /// <para>
        /// ※CommunicationManagerから直接General側のWindowを閉じる場所が見当たらないので、飛ばす事にした
        /// </para>
        /// <para>
        /// ※閉じる時にIconEditDialogが中央に出ているが、IconEditDialogがGeneral側なので、MainContent上は座標のみであるが出ていない
        /// </para>
        /// </summary>
        private ViewModelCommand cancelbuttonCommand;
        public ViewModelCommand CancelButtonCommand
        {
            get
            {
                // Created lazily, with no CanExecute check, so closing is always allowed.
                if (cancelbuttonCommand == null)
                    cancelbuttonCommand = new ViewModelCommand(CancelButton);

                return cancelbuttonCommand;
            }
        }

        /// <summary>
        /// Releases the list items and the thumbnail before posting "close". The message goes out
        /// only after the dialog's data is already emptied.
        /// </summary>
        public void CancelButton()
        {
            logger.Info("OP:ブック補正確定画面内「閉じる」ボタン押下");

            // Clear raises a collection reset, so the sorted view empties as well.
            BookOffsetDialogList.Clear();
            ThumbnailImage = null;

            //意味
            //BookOffsetDialogの更新用処理として、万が一にもサムネイル画像を残してしまうと消せなく残る可能性があるので、
            //サムネイル画像をNULLにしてクリアした後、クライアントPCの空きメモリ調整のためにGCを呼ぶために有効です。
            //エラー画像表示処理用
            IsLoadingError = false;

            System.GC.Collect();

            // "close" and the "update" sent by FinishBookOffset share the BOOKOFFSET_DIALOG key.
            // The listener tells them apart by this string.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_DIALOG, "close");
        }

        /// <summary>
        /// 全体にチェックボックス
        /// </summary>
        private ListenerCommand<bool> allCheckCommand;
        public ListenerCommand<bool> AllCheckCommand
        {
            get
            {
                if (allCheckCommand == null)
                    allCheckCommand = new ListenerCommand<bool>(AllCheck);

                return allCheckCommand;
            }
        }

        /// <summary>
        /// Bound to the header checkbox. For example, with three items where one has IsLoadingError
        /// set, checking all checks only two. The total is not computed here; a
        /// BOOKOFFSET_CHECKED_SIZE message asks CheckedOffsetDataSize to do it.
        /// </summary>
        public void AllCheck(bool isChecked)
        {
            logger.Info("AllCheckBox: OP:全体チェックボックス押下");
            foreach (var item in BookOffsetDialogList)
            {
                //読込失敗しているものはチェック対象外
                if (item.IsLoadingError == false)
                    item.IsChecked = isChecked;
            }

            logger.Debug("合計サイズ計算要求送信：CommunicationKeyEnum.BOOKOFFSET_CHECKED_SIZE送信");
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_CHECKED_SIZE);
        }

        /// <summary>
        /// チェックされている物の合計サイズを算出
        /// </summary>
        [CommunicationProxyAttribute(CommunicationKeyEnum.BOOKOFFSET_CHECKED_SIZE)]
        public void CheckedOffsetDataSize(object sender, MessageReceiveEventArgs e)
        {
            // Rebuilds TotalOffsetDataSize and isAnyCheck from scratch on every call. Each RawID
            // is counted once across all checked items. Example: item A has IDs 1 and 2, item B
            // has IDs 2 and 3, and the sizes are 10, 20 and 30; the total is 60, because ID 2 is
            // added only once.
            logger.Info("CheckedOffsetDataSize：CommunicationKeyEnum.BOOKOFFSET_CHECKED_SIZE受信");
            logger.Info("CheckedOffsetDataSize：合計サイズ計算開始　START");

            //意味;ブック情報にIDが含まれていた場合の対応
            List<RawID> RawIDBuffer = new List<RawID>();

            //チェック
            TotalOffsetDataSize = 0;

            //ボタンの押下判定初期化
            isAnyCheck = false;

            foreach (var item in BookOffsetDialogList)
            {
                if (item.IsChecked == true)
                {
                    //ボタンの押下判定
                    isAnyCheck = true;

                    foreach (var rawid in item.RawId.RawIDList)
                    {
                        //意味;ブック情報にIDが含まれていた場合はスキップ
                        if (RawIDBuffer.Find(o => o.Id == rawid.Id) == null) 
                        {
                            // For an ID shared by several items, the size comes from the first
                            // checked item in list order that contains it.
                            TotalOffsetDataSize += (long)item.RawIdSizeHashTable[rawid.Id];

                            //意味;計算対象のIDを次に使うチェック用の配列へ追加
                            RawIDBuffer.Add(rawid);
                        }
                    }
                }
            }
            logger.Info("CheckedOffsetDataSize：合計サイズ計算完了　END");
            // Without this call, the confirm button would keep its old enabled state. The megabyte
            // figure then uses integer division by 1048576, so 1,572,864 bytes shows as 1.
            FinishBookOffsetCommand.RaiseCanExecuteChanged();

            //ブック合計サイズ取得
            TotalOffsetDataSizeMessage = getCheckedTotalSizeMessage("bookoffsetdialog_sizemessage", TotalOffsetDataSize / 1048576);
        }

        /// <summary>
        /// 選択した項目のサムネイルを作成して呼び出し元のVIEWに表示
        /// </summary>
        private BitmapImage thumbnailImage;
        /// <summary>
        /// Cleared before each new request, on close and on confirm, and set only by the thumbnail
        /// request's callback.
        /// </summary>
        public BitmapImage ThumbnailImage
        {
            get { return thumbnailImage; }
            set
            {
                if (thumbnailImage != value)
                {
                    thumbnailImage = value;
                    RaisePropertyChanged(() => ThumbnailImage);
                }
            }
        }

        /// <summary>
        /// エラーした項目を選択したとき、エラー画像を出すフラグ
        /// </summary>
        private bool isLoadingError;
        /// <summary>
        /// Returns early when the value is unchanged, so no redundant PropertyChanged is raised.
        /// </summary>
        public bool IsLoadingError
        {
            get { return isLoadingError; }
            set
            {
                if (isLoadingError == value) return;
                isLoadingError = value;
                RaisePropertyChanged(() => IsLoadingError);
            }
        }

        /// <summary>
        /// エラーした項目を選択したとき、サムネイル横に表示するメッセージ
        /// </summary>
        private string fileReadFailMessage;
        public string FileReadFailMessage
        {
            get { return fileReadFailMessage; }
            set
            {
                if (fileReadFailMessage != value)
                {
                    fileReadFailMessage = value;
                    RaisePropertyChanged(() => FileReadFailMessage);
                }
            }
        }

        /// <summary>
        /// サムネイル作成要求送信
        /// リストボックス選択変更時に送信
        /// </summary>
        [CommunicationProxyAttribute(CommunicationKeyEnum.BOOKOFFSET_SET_THUMBNAIL)]
        public void SetThumnailImage(object sender, MessageReceiveEventArgs e)
        {
            // e.Message holds the GUID of the chosen item, and e.Parameter holds the failure text.
            // Every item is deselected first, so at most one item stays marked.
            logger.Info("SetThumnailImage：CommunicationKeyEnum.BOOKOFFSET_SET_THUMBNAIL受信");
            var tmpGUID = e.Message;

            ThumbnailImage = null;

            //isSelectedの切り替え
            foreach (var item in BookOffsetDialogList)
            {
                item.IsSelected = false;
            }

            //GUIDがあるものは処理実行
            //GUIDがない場合無視
            if (!string.IsNullOrEmpty(tmpGUID) == true)
            {
                // Only the first item whose GUID equals the message is marked as selected.
                BookOffsetDialogList.Where(o => o.GUID == tmpGUID).FirstOrDefault().IsSelected = true;
            }

            // The callback is how the thumbnail result gets back into this view model: it sets
            // ThumbnailImage and IsLoadingError.
            MakeThumbnailRequestData MakeThumbnailData = new MakeThumbnailRequestData()
            {
                GUID = tmpGUID,
                //意味:非同期処理メソッドの呼び出し元にこちらで指定したイベントを登録
                callbackAction = (MadeThumbnail, isLoadingError) =>
                {
                    ThumbnailImage = MadeThumbnail;
                    IsLoadingError = isLoadingError;
                }
            };

            logger.Debug("SetThumnailImage：サムネイル作成要求送信 CommunicationKeyEnum.BOOKOFFSET_MAKE_THUMBNAIL送信");
            // IsLoadingError is read immediately after posting. The check below sees the
            // callback's result only if the callback has already run by this point.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_MAKE_THUMBNAIL, MakeThumbnailData);

            //サムネイル取得失敗
            if (IsLoadingError)
            {
                //エラーメッセージ表示を行う
                FileReadFailMessage = (string)e.Parameter;

                //エラーが起きているフラグの更新
                var errorItem = BookOffsetDialogList.Where(o => o.GUID == tmpGUID).FirstOrDefault();
                // Marking the item as an error excludes it from AllCheck. Unchecking it and
                // posting BOOKOFFSET_CHECKED_SIZE removes its size from the total.
                errorItem.IsLoadingError = true;

                //エラーが起きたら選択を除外して合計サイズを再計算する
                errorItem.IsChecked = false;

                logger.Debug("合計サイズ計算要求送信：CommunicationKeyEnum.BOOKOFFSET_CHECKED_SIZE送信");
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_CHECKED_SIZE);
            }

            // Run after the previous thumbnail reference has been dropped, so its bitmap memory
            // can be reclaimed.
            System.GC.Collect();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public void FinishBookOffset()
        {
            // The thumbnail is released and a collection is forced before the copy is built. The
            // snapshot is then posted with "update".
            logger.Debug("FinishBookOffset:補正確定処理 START");
            ObservableCollection<BookOffsetCommunicator> Communicator = new ObservableCollection<BookOffsetCommunicator>();

            ThumbnailImage = null;
            System.GC.Collect();

            logger.Debug("FinishBookOffset:補正確定用データ登録開始");
            foreach (var item in BookOffsetDialogList)
            {
                // Every item is copied, including unchecked and failed ones. IsChecked and
                // IsLoadingError travel with each entry, and RawDataSize takes the item's
                // OffsetDataSize.
                Communicator.Add(new BookOffsetCommunicator
                {
                    BookOffsetListItemGroupColor = item.BookOffsetListItemGroupColor,
                    IsChecked = item.IsChecked,
                    IsLoadingError = item.IsLoadingError,
                    ErrorMessage = item.ErrorMessage,
                    RawID = item.RawId,
                    GUID = item.GUID,
                    Title = item.Title,
                    FileCreateDate = item.FileCreateDate,
                    RawDataSize = item.OffsetDataSize,
                    RawIdSizeHashTable = item.RawIdSizeHashTable,
                });
            }

            logger.Debug("FinishBookOffset:補正確定用データ送信（CommunicationKeyEnum.BOOKOFFSET_DIALOG, update）送信");
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_DIALOG, "update", Communicator);
        }

        /// <summary>
        /// Runs from FinishBookOffsetCommand. Only a Yes answer to W00036 calls FinishBookOffset;
        /// any other answer is just logged.
        /// </summary>
        public void FinishBookOffsetMessage()
        {
            logger.Info("OP:ブック補正確定画面内確定ボタン押下");
            Action<DialogButtonEnum> callback = new Action<DialogButtonEnum>((DialogButtonEnum result) =>
            {
                if (result == DialogButtonEnum.Yes)
                {
                    logger.Info("OP:ブック補正確定確認メッセージOKボタン押下[W00036]");
                    FinishBookOffset();
                }
                else
                {
                    logger.Info("OP:ブック補正確定確認メッセージ「いいえ」ボタン押下[W00036]");
                }
            });

            MDCommonDialog.ShowDialog("W00036",
                    MDCommonDialog.DialogButtonType.YesNo, callback, null);
        }
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BookOffsetDialogViewModel()
        {
            // The list and the view source are created before the handlers are connected, so the
            // handlers never find BookOffsetDialogList null.
            BookOffsetDialogList = new ObservableCollection<BookOffsetListContainerViewModel>();
            BookOffsetDialogListSource = new CollectionViewSource();
            BookOffsetDialogListSource.Source = BookOffsetDialogList;

            FileReadFailMessage = null;
            IsLoadingError = false;

            esweep = new EventSweep();
            // Runs with this instance and esweep. The methods carrying CommunicationProxyAttribute
            // keys here are CheckedOffsetDataSize and SetThumnailImage.
            CommunicationProxyAttribute.Construction(this, esweep);

            BookOffsetDialogListSource.SortDescriptions.Clear();

            //リスト表示の順番をリファクタリングでここで記述する
            SortDescription sortdesc = new SortDescription()
            {
                PropertyName = "OffsetDataSize",
                Direction = System.ComponentModel.ListSortDirection.Descending
            };
            // The view looks up the OffsetDataSize property by name on each item, so that property
            // name must stay as it is.
            BookOffsetDialogListSource.SortDescriptions.Add(sortdesc);

            //念のため
            isAnyCheck = true;
        }
    }
}
