/*
 * Hands a scanned material to an external book-correction executable and writes the executable's
 * edits back into the material's files. The constructor reads the tool path and installed version
 * from the registry, and the required version from the application config. Prepare fills a temp
 * folder with copied .dat files, page images or split single-page PDFs, and writes an ini
 * describing every entry for the tool. ExecTeldanexSsBook posts an editing-on request whose
 * callback runs StartCorrectBook on a Task; StartCorrectBook waits for the process and, on exit
 * code 1, calls Reflect. Reflect stacks per-page results, replaces images or the PDF, normalizes a
 * working copy of the scan-result ini and swaps it in. Prepare must run on the same instance
 * first, because it sets dirInfo, rawDict, dividedPdfList, bookIniForExec and the delete list that
 * the later steps read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Library;
using Common.Library.Utility.NormalizeIni;
using Livet;
using log4net;
using selmeTro.Common.Library.Utility;
using _selmeTro.Common.Wpf.Manager;
using TELDANEX.Raku2.Core.PdfLib;

namespace Common.Library.Utility
{
    /// <summary>
    /// ブック補正（PFU製ブック補正ツール TELDANEX_SS_BOOK.exe 連携）ユーティリティクラス
    /// </summary>
    public class TeldanexSsBookUtility
    {
        #region フィールド

        /// <summary>
        /// ブック補正ツールの実行ファイルパス
        /// </summary>
        private string teldanexSsBookPath;

        /// <summary>
        /// PFU製ブック補正ツールのバージョン
        /// </summary>
        private double teldanexSsBookVersion;

        /// <summary>
        /// 中間ライブラリの需要バージョン
        /// </summary>
        private double mdSsBookVersion;

        /// <summary>
        /// ログクラス
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ブック補正をサポートするDPIの配列
        /// </summary>
        private static readonly double[] BOOKIMAGEVIEWER_ACCEPTABLE_DPI = new double[] { 150, 200, 300, 600 };

        /// <summary>
        /// ブック補正ツール終了待機時間
        /// </summary>
        private static readonly int APPLICATION_EXIT_WAIT_INTERVAL = 1000;

        /// <summary>
        /// ブック補正ツール読み取り可能情報記録レジストリパス
        /// </summary>
        private readonly string bookRegistryPath = @"SOFTWARE\TELDANEX\ScanSnap\Common\ScanToCrop\Book";

        /// <summary>
        /// ブック補正ツール読み取り可能情報記録バージョンキーレジストリパス
        /// </summary>
        private readonly string bookRegistryVersionKey = "IFVersion";

        /// <summary>
        /// 現在のページ番号
        /// </summary>
        private int currentPage;

        /// <summary>
        /// 対象ファイルの情報
        /// key : RawNumber
        /// value : ScanSnapRawData Id
        /// </summary>
        private Dictionary<int, string> rawDict;

        /// <summary>
        /// 補正後のページ画像ファイルのリストのリスト
        /// InnerListは、片面結果否定時は要素１、両面結果否定時は要素２になる
        /// </summary>
        private SortedList<int, List<RawPageInfo>> resultListPerPage = new SortedList<int, List<RawPageInfo>>();

        /// <summary>
        /// ブック補正エンド処理
        /// </summary>
        private Action<Task> endaction;

        /// <summary>
        /// ブック補正ツールの起動に必要なファイル群が格納されるtempフォルダ
        /// </summary>
        private DirectoryInfo dirInfo;

        /// <summary>
        /// 反映コールバック関数
        /// </summary>
        private Action<int, bool> reflectCallback;

        /// <summary>
        /// 素材種別
        /// </summary>
        private EntityMaterial.MaterialTypes materialType;

        /// <summary>
        /// RawData面種類
        /// </summary>
        private TeldanexSsBookIniFileUtility.RawFaceTypes srcP0001_FaceType;

        /// <summary>
        /// 見開き分割形式
        /// </summary>
        private TeldanexSsBookIniFileUtility.BookDivideTypes bookDivideType;

        /// <summary>
        /// 結果更新の有無
        /// </summary>
        /// <remarks>
        /// 更新別のファイルが作成されたら更新があったと判断する
        /// true : ファイルを書き換えた
        /// false : ファイルを書き換えていない
        /// </remarks>
        private bool isUpdated;

        /// <summary>
        /// 分割pdfの辞書
        /// key : 素材上でのページ番号
        /// value : RawPageInfo
        /// </summary>
        /// <remarks>
        /// valueのLinkPageは分割単位（Book or Rawファイル）上のページ番号
        /// </remarks>
        private SortedList<int, RawPageInfo> dividedPdfList;

        /// <summary>
        /// 素材情報
        /// </summary>
        private EntityMaterial entity;

        /// <summary>
        /// ブック補正ツールの実行時に参照したini情報
        /// </summary>
        private TeldanexSsBookIniFileUtility bookIniForExec;

        /// <summary>
        /// 削除するページ画像ファイルのリスト
        /// </summary>
        private List<string> pageImgListForDeleting;

        /// <summary>
        /// 編集対象がScanSnapのデータかどうか
        /// </summary>
        private bool IsBookData;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="entity">素材情報</param>
        /// <param name="endaction">ブック補正エンド処理</param>
        public TeldanexSsBookUtility(EntityMaterial entity, int currentPage, Action<Task> endaction)
        {
            // Entity, page and continuation are kept for the Task started later. IsBookData and
            // materialType are captured once here, and they choose the branch taken in Prepare,
            // Reflect, StackPageInfoResults, NormalizeIni and ReplacePageImage.
            this.entity = entity;
            this.currentPage = currentPage;
            this.endaction = endaction;
            this.IsBookData = entity.HasScanSnapRawData;
            this.materialType = entity.MaterialType;

            // Reads the default (empty-named) value of the tool key into teldanexSsBookPath.
            // IsSsBookInstalled only checks that this string is non-empty, and RunTeldanexSsBook
            // uses it as the executable to start.
            RegistryHelper.GetValueRegistryKey(
                out this.teldanexSsBookPath,
                this.bookRegistryPath,
                string.Empty);

            // The application config must be stored as an EntityConfig. Its MdSsbookVersion is the
            // minimum version that IsVersionSuitable compares against, and Prepare writes it into
            // the generated ini as the interface version.
            EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG) as EntityConfig;
            this.mdSsBookVersion = config.MdSsbookVersion;

            string versionstr;
            RegistryHelper.GetValueRegistryKey(
                out versionstr,
                this.bookRegistryPath,
                this.bookRegistryVersionKey);

            try
            {
                this.teldanexSsBookVersion = Convert.ToDouble(versionstr, CultureInfo.InvariantCulture);
            }
            catch
            {
                this.teldanexSsBookVersion = 0;
            }
        }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// ブック補正ツールのインストール確認
        /// </summary>
        /// <returns>インストール状況</returns>
        public bool IsSsBookInstalled()
        {
            // Only the registry string is tested; whether the file at that path exists is not
            // checked here.
            return string.IsNullOrEmpty(this.teldanexSsBookPath) == false;
        }

        /// <summary>
        /// ブック補正ツールのバージョンが要求バージョン以上かどうか
        /// </summary>
        /// <returns>結果</returns>
        public bool IsVersionSuitable()
        {
            // The comparison is inclusive: required 2.0 with installed 2.0 gives true, and
            // installed 1.9 gives false.
            return this.mdSsBookVersion <= this.teldanexSsBookVersion;
        }

        /// <summary>
        /// TELDANEX_SS_BOOKを実行する
        /// </summary>
        /// <param name="teldanexSsBookIniPath">TELDANEX_SS_BOOK用作成したiniファイル</param>
        public void ExecTeldanexSsBook(string teldanexSsBookIniPath)
        {
            // Nothing runs directly here. The callback inside this request is run by whoever
            // handles the editing-on message, and only then is the correction Task created. This
            // method returns as soon as the message is posted.
            var materialEditingRequestData = new MaterialEditingRequestData()
            {
                GUID = this.entity.GUID,
                CallbackAction = () =>
                {
                    try
                    {
                        // A null or empty path means Prepare failed, and in that case no tool is
                        // started. The finally below balances the editing-on request only for the
                        // null case.
                        if (string.IsNullOrEmpty(teldanexSsBookIniPath) == false)
                        {
                            // The parameter object carries the entity, the temp folder and the ini
                            // path. dirInfo must already have been set by Prepare, because its
                            // FullName is read here.
                            var task = new Task(
                                this.StartCorrectBook,
                                new TeldanexSsBookParameter()
                                {
                                    Material = this.entity,
                                    TempDir = this.dirInfo.FullName,
                                    IniPath = teldanexSsBookIniPath,
                                });
                            // The task runs on the thread pool. The continuation is attached after
                            // Start, which is still correct: ContinueWith on an already finished
                            // task schedules the continuation at once.
                            task.Start();
                            if (endaction != null)
                            {
                                // endaction receives the finished correction task. It therefore
                                // runs after StartCorrectBook's finally has removed the temp
                                // folder and posted the editing-off request.
                                task.ContinueWith(endaction);
                            }
                        }
                    }
                    catch (IOException ioe)
                    {
                        // Only IOException is handled here; it is logged and reported to the user
                        // with an OK-only dialog.
                        this.logger.Error("補正ツール実行：ファイルコピー失敗", ioe);
                        MDCommonDialog.ShowDialog(
                            "E00044", MDCommonDialog.DialogButtonType.OK, result => { return; });
                    }
                    finally
                    {
                        // When the tool does run, StartCorrectBook's finally posts the editing-off
                        // request. This branch sends it only when nothing was started because
                        // Prepare returned null.
                        if (teldanexSsBookIniPath == null)
                        {
                            CommunicationProxy.Instance.PostMessage(
                                CommunicationKeyEnum.MATERIAL_EDITING_OFF_REQUEST,
                                new MaterialEditingRequestData()
                                {
                                    GUID = this.entity.GUID
                                });
                        }
                    }
                }
            };

            // Posting the editing-on request is what eventually invokes the callback above, with
            // the GUID identifying the material being edited.
            CommunicationProxy.Instance.PostMessage(
                CommunicationKeyEnum.MATERIAL_EDITING_ON_REQUEST,
                materialEditingRequestData);
        }

        /// <summary>
        /// ブック補正ツール実行前の準備処理
        /// </summary>
        /// <param name="progressCallback">処理経過通知関数</param>
        /// <param name="reflectCallback">反映通知関数(コールバック関数)(引数のbool値はウィンドウを確定するか否か)</param>
        /// <returns>TELDANEX_SS_BOOKのiniファイルパス</returns>
        public string Prepare(Action progressCallback = null, Action<int, bool> reflectCallback = null)
        {
            this.logger.Debug("[TeldanexSsBookUtility]Prepare IN");

            // The reflect callback is stored for ReplacePageImage's progress reports, and rawDict
            // and the delete list start empty. dividedPdfList and resultListPerPage are not
            // cleared here, so an instance holds the data of a single Prepare/Reflect cycle.
            this.reflectCallback = reflectCallback;
            this.rawDict = new Dictionary<int, string>();
            this.pageImgListForDeleting = new List<string>();
            // The temp folder is created before the try so that the finally can remove it whenever
            // no ini path was produced.
            this.dirInfo = IOHelper.CreateTempFolderEditFile();

            // These locals are declared outside the try so that the catch blocks can put the paths
            // being copied into their error dialogs.
            ScannerFileUtility scannerini = null;
            string srcPath = null;
            string srcPath2 = null;
            string[] dividedPdfPaths = null;
            List<string> rawThumbnailPaths = null;
            string resultIniPath = null;
            try
            {
                // The generated ini lives inside the temp folder. Its full path becomes the return
                // value only when every step succeeds.
                FileInfo teldanexSsBookFileInfo = IOHelper.CreateFileOfSetName(dirInfo.FullName, "ini", "TeldanexSsBook");
                TeldanexSsBookIniFileUtility newpfussbookini = new TeldanexSsBookIniFileUtility(teldanexSsBookFileInfo.FullName);
                scannerini = new ScannerFileUtility(this.entity);

                // For raw data, booknum is the number of book-info entries (spreads) in the scan
                // result. Otherwise it is the total page count, and each page is treated as its
                // own entry.
                int booknum;
                if (this.IsBookData)
                {
                    booknum = scannerini.GetBookInfoCount();
                }
                else
                {
                    booknum = scannerini.GetTotalPageCount();
                }

                if (materialType == EntityMaterial.MaterialTypes.IMAGE)
                {
                    // The face type of entry 1, page 1 is converted to text and then parsed by
                    // Enum.Parse. Enum.Parse accepts the numeric text even when no named member
                    // has that value; text it cannot parse throws ArgumentException, which lands
                    // in the ArgumentException handler below.
                    this.srcP0001_FaceType =
                        (TeldanexSsBookIniFileUtility.RawFaceTypes)Enum.Parse(typeof(TeldanexSsBookIniFileUtility.RawFaceTypes), scannerini.GetPageFaceType(1, 1).ToString());
                }

                // The spread-divide type goes through the same int-to-text-to-enum conversion, so
                // a parse failure also ends in the ArgumentException handler.
                this.bookDivideType =
                    (TeldanexSsBookIniFileUtility.BookDivideTypes)Enum.Parse(typeof(TeldanexSsBookIniFileUtility.BookDivideTypes), scannerini.GetBookDivideType().ToString());

                // These are fixed header values of the generated ini. The version written is the
                // required version from the config, not the installed one.
                newpfussbookini.SetFileDesc("PFUCROPFILELISTFORMAT");
                newpfussbookini.SetVersion(Convert.ToString(mdSsBookVersion));
                newpfussbookini.SetCropType(TeldanexSsBookIniFileUtility.CropTypes.BOOK);
                newpfussbookini.SetAppId(TeldanexSsBookIniFileUtility.AppIds.MagicDesktop);
                newpfussbookini.SetAppName("Magic Desktop");

                newpfussbookini.SetFileName(this.entity.TitleString);
                // The tool is told to work inside the temp folder, which is also where all the
                // copies below are placed.
                newpfussbookini.SetWorkFolder(dirInfo.FullName);
                newpfussbookini.SetTotalPageCount(scannerini.GetTotalPageCount());
                newpfussbookini.SetBookInfoCount(booknum);
                newpfussbookini.SetCurrentPage(this.currentPage);
                // Raw data starts the tool in BOTH mode; any other material starts it in FINGER
                // mode.
                newpfussbookini.SetStartupMode(this.IsBookData ? TeldanexSsBookIniFileUtility.StartupModes.BOTH : TeldanexSsBookIniFileUtility.StartupModes.FINGER);
                newpfussbookini.SetEditMode(TeldanexSsBookIniFileUtility.EditModes.ALL);

                // Both material types enable page delete and page replace. SetPageOutputMode takes
                // no entry number, so for IMAGE the per-entry calls in the loop below overwrite
                // it, and the last entry's value is the one saved.
                switch (materialType)
                {
                    case EntityMaterial.MaterialTypes.IMAGE:
                        newpfussbookini.SetPageDeleteMode(TeldanexSsBookIniFileUtility.BookPageDeleteModes.VALID);
                        newpfussbookini.SetPageReplaceMode(TeldanexSsBookIniFileUtility.BookPageReplaceModes.VALID);
                        break;
                    case EntityMaterial.MaterialTypes.FILE:
                        newpfussbookini.SetPageDeleteMode(TeldanexSsBookIniFileUtility.BookPageDeleteModes.VALID);
                        newpfussbookini.SetPageReplaceMode(TeldanexSsBookIniFileUtility.BookPageReplaceModes.VALID);
                        newpfussbookini.SetPageOutputMode(TeldanexSsBookIniFileUtility.BookPageOutputModes.ALL);
                        break;
                }

                // srcPath is the material's source file. It is also used in the IOException
                // dialog.
                srcPath = EntityUtility.GetSourceFilePath(this.entity);
                // Entries are numbered from 1. The same number is used in the new ini as in the
                // scan result.
                for (int booknumber = 1; booknumber <= booknum; booknumber++)
                {
                    // scanResult情報コピー
                    if (IsBookData)
                    {
                        // Copies the scan-result data of this entry into the new ini under the
                        // same entry number.
                        TeldanexSsBookIniFileUtility.CopyRawInfo(scannerini, booknumber, newpfussbookini, booknumber, this.entity);
                    }

                    // ページタイプ
                    newpfussbookini.SetPageType(booknumber,
                        IsBookData ? TeldanexSsBookIniFileUtility.PageTypes.BOOK : TeldanexSsBookIniFileUtility.PageTypes.CUT);
                    // .dat パス
                    if (IsBookData)
                    {
                        // The .dat file is copied into the temp folder with a four-digit entry
                        // prefix; for example, entry 3 with "a.dat" becomes "0003_a.dat". srcPath2
                        // stays set during the copy so an IOException dialog can show both the
                        // source path and the .dat path.
                        srcPath2 = EntityUtility.GetRawAbsoluteFilePath(this.entity, scannerini.GetDatFilePath(booknumber));
                        string tmp = Path.Combine(this.dirInfo.FullName, string.Format("{0:D4}_{1}", booknumber, Path.GetFileName(srcPath2)));
                        IOHelper.CopyFile(srcPath2, tmp, false);
                        newpfussbookini.SetDatFilePath(booknumber, tmp);
                    }

                    switch (materialType)
                    {
                        case EntityMaterial.MaterialTypes.IMAGE:
                            // dividedPdfList is created lazily on the first entry that needs it;
                            // the FILE branch below does the same.
                            if (dividedPdfList == null)
                            {
                                dividedPdfList = new SortedList<int, RawPageInfo>();
                            }

                            string imgPath = null;
                            if (IsBookData)
                            {
                                // For raw data, the first page image of the entry is copied into
                                // the temp folder under its own file name. For other material, the
                                // source image itself is copied. In both cases the temp copy is
                                // what the ini points the tool at.
                                imgPath = Path.Combine(this.dirInfo.FullName, Path.GetFileName(scannerini.GetRawPageImg(booknumber, 1)));
                                string srcImgPath = EntityUtility.GetRawAbsoluteFilePath(this.entity, scannerini.GetRawPageImg(booknumber, 1));
                                IOHelper.CopyFile(srcImgPath, imgPath, false);
                                newpfussbookini.SetRawPageImg(booknumber, 1, imgPath);
                            }
                            else
                            {
                                imgPath = Path.Combine(this.dirInfo.FullName, Path.GetFileName(srcPath));
                                IOHelper.CopyFile(srcPath, imgPath, false);
                                newpfussbookini.SetRawPageImg(booknumber, 1, imgPath);
                            }

                            // IMAGE entries always declare exactly one raw page to the tool.
                            newpfussbookini.SetRawPageCount(booknumber, 1);

                            // LinkPage記録のためにrawidを記録
                            if (IsBookData && rawDict.ContainsKey(booknumber) == false)
                            {
                                this.rawDict[booknumber] = this.GetRawId(scannerini.GetRawFilePath(booknumber));
                            }

                            // Keyed by entry number. SortedList.Add throws ArgumentException on a
                            // repeated key, and that exception would land in the ArgumentException
                            // handler.
                            dividedPdfList.Add(booknumber, new RawPageInfo()
                            {
                                ImgPath = imgPath,
                                LinkPage = scannerini.GetPageLinkPage(booknumber, 1)
                            });

                            if (IsBookData == false)
                            {
                                // Non-raw images are described as a single cut page whose link
                                // page is the entry number.
                                newpfussbookini.SetPageFaceType(booknumber, 1, TeldanexSsBookIniFileUtility.RawFaceTypes.CUT);
                                newpfussbookini.SetPageLinkPage(booknumber, 1, booknumber);
                                newpfussbookini.SetPageOutputMode(TeldanexSsBookIniFileUtility.BookPageOutputModes.ALL);
                            }
                            else
                            {
                                // Maps the scan-result face code to the tool's face type: 1 is
                                // BOTH, 2 is LEFT, 3 is RIGHT, 4 is COVER with output mode BOTH,
                                // and 0 is CUT with the link page reset to the entry number. Any
                                // other code leaves this entry's face type unset.
                                switch (scannerini.GetPageFaceType(booknumber, 1))
                                {
                                    case 1:
                                        newpfussbookini.SetPageOutputMode(TeldanexSsBookIniFileUtility.BookPageOutputModes.ALL);
                                        newpfussbookini.SetPageFaceType(booknumber, 1, TeldanexSsBookIniFileUtility.RawFaceTypes.BOTH);
                                        break;
                                    case 2:
                                        newpfussbookini.SetPageOutputMode(TeldanexSsBookIniFileUtility.BookPageOutputModes.ALL);
                                        newpfussbookini.SetPageFaceType(booknumber, 1, TeldanexSsBookIniFileUtility.RawFaceTypes.LEFT);
                                        break;
                                    case 3:
                                        newpfussbookini.SetPageOutputMode(TeldanexSsBookIniFileUtility.BookPageOutputModes.ALL);
                                        newpfussbookini.SetPageFaceType(booknumber, 1, TeldanexSsBookIniFileUtility.RawFaceTypes.RIGHT);
                                        break;
                                    case 4:
                                        newpfussbookini.SetPageOutputMode(TeldanexSsBookIniFileUtility.BookPageOutputModes.BOTH);
                                        newpfussbookini.SetPageFaceType(booknumber, 1, TeldanexSsBookIniFileUtility.RawFaceTypes.COVER);
                                        break;
                                    case 0:
                                        newpfussbookini.SetPageOutputMode(TeldanexSsBookIniFileUtility.BookPageOutputModes.ALL);
                                        newpfussbookini.SetPageFaceType(booknumber, 1, TeldanexSsBookIniFileUtility.RawFaceTypes.CUT);
                                        newpfussbookini.SetPageLinkPage(booknumber, 1, booknumber);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        case EntityMaterial.MaterialTypes.FILE:
                            // The null check makes the PDF split and the thumbnail work happen
                            // once, on the first entry, instead of once per entry.
                            if (rawThumbnailPaths == null)
                            {
                                rawThumbnailPaths = new List<string>();
                                // DivideFile writes one PDF per source page into the temp folder.
                                // Index i holds page i+1, which is why lookups below subtract 1
                                // from a link page. Split failures throw Rk2PdfEditException,
                                // which has its own handler.
                                dividedPdfPaths = PDFUtility.DivideFile(srcPath, dirInfo.FullName);
                                logger.Debug("[TeldanexSsBookUtility]Prepare : divided pdf");

                                if (IsBookData)
                                {
                                    // For raw data, every existing page image of every entry is
                                    // copied in entry-then-page order. Each copy is later looked
                                    // up by link page minus 1, so this flattened order must match
                                    // the link-page numbering.
                                    rawThumbnailPaths = CopyJpgFromPageImg(scannerini, this.dirInfo, progressCallback);
                                    logger.Debug("[TeldanexSsBookUtility]Prepare : prepared JPEGs/TIFFs");
                                }
                                else
                                {
                                    rawThumbnailPaths = new List<string>();
                                    // For non-raw PDFs, page 1 of each split PDF is rendered to a
                                    // JPEG beside it; for example, "p1.pdf" gives
                                    // "p1_correct.jpg". Progress is reported once per page.
                                    foreach (var path in dividedPdfPaths)
                                    {
                                        string saveFilePath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_correct.jpg");
                                        var createReqInfo = new PDFUtility.CreateRequestEntity
                                        {
                                            OpenFilePath = path,
                                            SaveFilePath = saveFilePath,
                                            PageNumber = 1
                                        };
                                        PDFUtility.CreateImageFromSupportPdf(createReqInfo);
                                        rawThumbnailPaths.Add(createReqInfo.SaveFilePath);

                                        if (progressCallback != null)
                                        {
                                            progressCallback();
                                        }
                                    }

                                    logger.Debug("[TeldanexSsBookUtility]Prepare : created JPEGs/TIFFs");
                                }
                            }

                            int rawnum;
                            if (IsBookData)
                            {
                                // Raw data takes the entry's raw page count from the scan result.
                                // Non-raw data always uses 1, marked as a cut face.
                                rawnum = scannerini.GetRawPageCount(booknumber);
                            }
                            else
                            {
                                rawnum = 1;
                                newpfussbookini.SetPageFaceType(booknumber, 1, TeldanexSsBookIniFileUtility.RawFaceTypes.CUT);
                            }

                            // An entry with zero raw pages adds nothing to dividedPdfList or to
                            // the page images in the ini.
                            if (rawnum > 0)
                            {
                                if (dividedPdfList == null)
                                {
                                    dividedPdfList = new SortedList<int, RawPageInfo>();
                                }

                                int linkpage = 0;

                                if (IsBookData)
                                {
                                    //rawdictを保持しておく
                                    if (rawDict.ContainsKey(booknumber) == false)
                                    {
                                        this.rawDict[booknumber] = this.GetRawId(scannerini.GetRawFilePath(booknumber));
                                    }

                                    for (int raw = 1; raw <= rawnum; raw++)
                                    {
                                        // Each raw page's link page selects both the thumbnail and
                                        // the split PDF. For example, link page 5 uses
                                        // rawThumbnailPaths[4] and dividedPdfPaths[4], and is
                                        // stored under key 5. The thumbnail is set only when the
                                        // link page is within the list's count.
                                        linkpage = scannerini.GetPageLinkPage(booknumber, raw);
                                        if (linkpage <= rawThumbnailPaths.Count)
                                        {
                                            newpfussbookini.SetRawPageImg(booknumber, raw, rawThumbnailPaths[linkpage - 1]);
                                        }

                                        // dividedPdfList is keyed by the material page number, so
                                        // ReplacePageImage and NormalizeIni can later look up and
                                        // mark the split file for each link page.
                                        dividedPdfList.Add(linkpage, new RawPageInfo()
                                        {
                                            ImgPath = dividedPdfPaths[linkpage - 1],  // scannerini.GetRawPageImg で取るファイルと同じパスになるよう、0始まりのインデックスへ変換
                                            LinkPage = linkpage
                                        });
                                    }

                                    // 片面のみの場合は[2]を消す
                                    if (rawnum == 1)
                                    {
                                        // An entry that has only one side gets its second image
                                        // slot cleared, so the tool does not show a stale second
                                        // image.
                                        newpfussbookini.SetRawPageImg(booknumber, 2, null);
                                    }
                                }
                                else
                                {
                                    // For non-raw PDFs the entry number is the page number; it is
                                    // used as the link page, the thumbnail index (minus 1) and the
                                    // dividedPdfList key.
                                    newpfussbookini.SetPageLinkPage(booknumber, 1, booknumber);
                                    newpfussbookini.SetRawPageImg(booknumber, 1, rawThumbnailPaths[booknumber - 1]);
                                    newpfussbookini.SetRawPageCount(booknumber, rawnum);

                                    dividedPdfList.Add(booknumber, new RawPageInfo()
                                    {
                                        ImgPath = dividedPdfPaths[booknumber - 1],
                                        LinkPage = booknumber
                                    });
                                }
                            }
                            break;
                    }

                    // Cleared after each entry, so an IOException dialog names a .dat path only
                    // while that entry's copy is under way.
                    srcPath2 = null;
                }

                // After the scan-level values are copied in, the ini is saved for the tool. The
                // object is also kept as bookIniForExec: when the tool returns an empty image,
                // Reflect reads the link page that was originally sent from it.
                TeldanexSsBookIniFileUtility.CopyScanInfo(scannerini, newpfussbookini);
                newpfussbookini.Save();
                this.bookIniForExec = newpfussbookini;

                // 正常終了シナリオ
                resultIniPath = teldanexSsBookFileInfo.FullName;
            }
            catch (UnauthorizedAccessException uae)
            {
                // Each handler logs, shows a dialog and returns null. resultIniPath is still empty
                // at that point, so the finally removes the temp folder.
                this.logger.Error("補正ツール実行：ファイルコピー失敗", uae);
                MDCommonDialog.ShowDialog(
                    "E00044", MDCommonDialog.DialogButtonType.OK, result => { return; });
                return null;
            }
            catch (IOException ioe)
            {
                this.logger.Error("補正ツール実行：ファイルコピー失敗", ioe);
                // The dialog names the source path together with the .dat path if the .dat copy
                // was in progress; otherwise the source path; and if neither is set yet, the
                // scan-result ini path.
                string[] mes = null;
                if (!string.IsNullOrEmpty(srcPath2))
                {
                    mes = new[] { srcPath + Environment.NewLine + srcPath2 };
                }
                else if (!string.IsNullOrEmpty(srcPath))
                {
                    mes = new[] { srcPath };
                }
                else
                {
                    mes = new[] { EntityUtility.GetScanResultIniPath(this.entity) };
                }

                MDCommonDialog.ShowDialog(
                    "E00045", MDCommonDialog.DialogButtonType.OK, result => { return; }, mes);
                return null;
            }
            catch (TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException toolspondfe)
            {
                // PDF split or PDF library errors report the source path, or an empty string when
                // it is not known yet.
                this.logger.Error("補正ツール実行：PDF分割失敗", toolspondfe);
                MDCommonDialog.ShowDialog(
                    "E00045", MDCommonDialog.DialogButtonType.OK, result => { return; }, new[] { string.IsNullOrEmpty(srcPath) ? "" : srcPath });
                return null;
            }
            catch (ArgumentException are)
            {
                // ArgumentException covers the Enum.Parse failures above and repeated keys in
                // dividedPdfList. Both are reported against the scan-result ini path.
                this.logger.Error("補正ツール実行：読み取り結果ファイル不当", are);
                MDCommonDialog.ShowDialog(
                    "E00011", MDCommonDialog.DialogButtonType.OK, result => { return; }, new[] { EntityUtility.GetScanResultIniPath(this.entity) });
                return null;
            }
            catch (Exception e)
            {
                // Any other failure is logged and reported with a generic dialog, and no ini path
                // is returned.
                this.logger.Error("補正ツール実行失敗", e);
                MDCommonDialog.ShowDialog(
                    "E00055", MDCommonDialog.DialogButtonType.OK, result => { return; });
                return null;
            }
            finally
            {
                // Cleanup happens only on failure. On success the folder has to survive until
                // StartCorrectBook deletes it after the tool exits.
                if (string.IsNullOrEmpty(resultIniPath) && this.dirInfo != null)
                {
                    IOHelper.DeleteLocalDirectory(this.dirInfo.FullName);
                }
            }
            return resultIniPath;
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// 編集ファイルから読み取りファイル名を取得する
        /// </summary>
        /// <param name="rawfilepath">編集ファイルの絶対パス</param>
        /// <returns>rawファイルパス</returns>
        private string GetRawId(string rawfilepath)
        {
            // Returns the name of the folder that contains the file; for example, "C:\w\abc\x.raw"
            // gives "abc".
            return Path.GetFileName(Path.GetDirectoryName(rawfilepath));
        }

        /// <summary>
        /// 事前準備のうち、PageImgのためのJPEGを作成する処理
        /// </summary>
        /// <param name="scannerini">ScannerFileUtility</param>
        /// <param name="dirInfo">作業フォルダのDirectoryInfo</param>
        /// <param name="progressCallback">進捗コールバック関数</param>
        /// <returns>PageImgのリスト</returns>
        private List<string> CopyJpgFromPageImg(ScannerFileUtility scannerini, DirectoryInfo dirInfo, Action progressCallback)
        {
            // Copies every raw page image of every entry into the temp folder in entry order, then
            // page order, under the image's own file name. The returned list has the same order,
            // so index n holds the (n+1)th image overall.
            List<string> pathList = new List<string>();
            int booknum = scannerini.GetBookInfoCount();
            for (int booknumber = 1; booknumber <= booknum; booknumber++)
            {
                int rawnum = scannerini.GetRawPageCount(booknumber);
                for (int raw = 1; raw <= rawnum; raw++)
                {
                    string relativeTmp = scannerini.GetRawPageImg(booknumber, raw);
                    string srcPath2 = EntityUtility.GetRawAbsoluteFilePath(this.entity, relativeTmp);
                    string tmp = Path.Combine(dirInfo.FullName, Path.GetFileName(relativeTmp));
                    IOHelper.CopyFile(srcPath2, tmp, false);
                    pathList.Add(tmp);

                    if (progressCallback != null)
                    {
                        // Progress is reported once per copied image, so the caller can size its
                        // progress range by the total raw page count.
                        progressCallback();
                    }
                }
            }
            return pathList;
        }

        /// <summary>
        /// 素材のページ数を取得する
        /// </summary>
        /// <param name="ini">scanResult.ini読み込みクラス</param>
        /// <returns>素材のページ数</returns>
        private int GetTotalPageCount(ScannerFileUtility ini)
        {
            // For FILE materials the page count comes from the first file named in the scan
            // result; any other material type counts as one page.
            if (this.materialType == EntityMaterial.MaterialTypes.FILE)
            {
                return selmeTro.Common.Library.Utility.PdfUtility.GetTotalPage(ini.GetFilePath(1));
            }

            return 1;
        }

        /// <summary>
        /// 素材をブック補正する
        /// </summary>
        /// <param name="paramObj">ブック補正に必要なパラメータ</param>
        private void StartCorrectBook(object paramObj)
        {
            this.logger.Debug("[TeldanexSsBookUtility]StartCorrectBook IN");

            // The Task state must be the TeldanexSsBookParameter built in ExecTeldanexSsBook; the
            // GUID and temp folder are taken from it for the cleanup in the finally.
            TeldanexSsBookParameter param = paramObj as TeldanexSsBookParameter;
            EntityMaterial material = param.Material;
            string guid = material.GUID;
            string tempDir = param.TempDir;
            string iniPath = param.IniPath;

            try
            {
                // 素材選択解除要求を送信
                CommunicationProxy.Instance.PostMessage(
                    CommunicationKeyEnum.MATERIAL_UNSELECT_ALL_REQUEST);

                // GetEditingFiles returns the stored dictionary instance itself, so this adds the
                // material's GUID with its title's file name. The finally removes the same key
                // after the tool exits.
                Dictionary<string, string> materialEditingFiles = this.GetEditingFiles();
                materialEditingFiles[guid] = Path.GetFileName(this.entity.TitleString);
                GlobalVariableManager.Instance.SetValue(
                    GlobalVariableKeyEnum.MATERIAL_EDITING_FILES,
                    materialEditingFiles);

                // The pool thread blocks, polling once per second
                // (APPLICATION_EXIT_WAIT_INTERVAL), until the tool process exits.
                Process process = this.RunTeldanexSsBook(iniPath);
                while (process.HasExited == false)
                {
                    Thread.Sleep(APPLICATION_EXIT_WAIT_INTERVAL);
                }

                // Only exit code 1 leads to Reflect; any other exit code leaves the material's
                // files unchanged.
                if (process.ExitCode == 1)
                {
                    // ブック補正ツールが行った編集内容の反映
                    this.Reflect(material, iniPath, tempDir);
                }
            }
            catch (Exception be)
            {
                // Failures to start or wait for the tool, and any exception that escapes Reflect,
                // are logged and shown here. The finally still runs.
                this.logger.Error("ブック補正失敗", be);
                MDCommonDialog.ShowDialog(
                    "E00054", MDCommonDialog.DialogButtonType.OK, result => { return; });
            }
            finally
            {
                // The temp folder is always removed. The cached images are deleted only when
                // Reflect set isUpdated. After that the editing-off request is posted, and the
                // GUID is removed from the shared editing dictionary.
                IOHelper.DeleteLocalDirectory(tempDir);
                if (this.isUpdated)
                {
                    EntityUtility.DeleteCacheImageFiles(material);
                }

                // タスクトレイ使用禁止判定の為、OFFリクエストを送信
                CommunicationProxy.Instance.PostMessage(
                    CommunicationKeyEnum.MATERIAL_EDITING_OFF_REQUEST,
                    new MaterialEditingRequestData()
                    {
                        GUID = guid
                    });

                Dictionary<string, string> materialEditingFiles = this.GetEditingFiles();
                materialEditingFiles.Remove(guid);
                GlobalVariableManager.Instance.SetValue(
                    GlobalVariableKeyEnum.MATERIAL_EDITING_FILES,
                    materialEditingFiles);
            }
        }

        /// <summary>
        /// ブック補正ツールの実行
        /// </summary>
        /// <param name="iniPath">PFU製ブック補正ツール実行のためのiniファイル</param>
        /// <returns>Processオブジェクト</returns>
        private Process RunTeldanexSsBook(string iniPath)
        {
            this.logger.Info("[TeldanexSsBookUtility]RunTeldanexSsBook IN");

            // The ini path is the only argument. The working directory is the folder holding the
            // ini, which is the temp folder Prepare created.
            var info = new ProcessStartInfo()
            {
                FileName = this.teldanexSsBookPath,
                Arguments = iniPath,
                WorkingDirectory = Path.GetDirectoryName(iniPath),
                UseShellExecute = false,
                Verb = "open"
            };

            return Process.Start(info);
        }

        /// <summary>
        /// 編集中素材辞書の取得
        /// </summary>
        /// <returns>編集中素材辞書</returns>
        private Dictionary<string, string> GetEditingFiles()
        {
            // On first use an empty dictionary is created and stored, so callers always receive
            // the instance kept in the global store and can change it directly.
            if (GlobalVariableManager.Instance.ContainsKey(
                GlobalVariableKeyEnum.MATERIAL_EDITING_FILES))
            {
                return (Dictionary<string, string>)GlobalVariableManager.Instance.GetValue(
                    GlobalVariableKeyEnum.MATERIAL_EDITING_FILES);
            }
            else
            {
                var materialEditingFiles = new Dictionary<string, string>();
                GlobalVariableManager.Instance.SetValue(
                    GlobalVariableKeyEnum.MATERIAL_EDITING_FILES,
                    materialEditingFiles);
                return materialEditingFiles;
            }
        }

        /// <summary>
        /// 編集内容の反映
        /// </summary>
        /// <param name="entity">編集対象素材情報</param>
        /// <param name="teldanexSsBookIniPath">PFU製ブック補正ツール用のiniファイルパス</param>
        /// <param name="tempDir">一時フォルダのパス</param>
        private void Reflect(EntityMaterial entity, string teldanexSsBookIniPath, string tempDir)
        {
            this.logger.Debug("[TeldanexSsBookUtility]Reflect IN");

            // srcPath is chosen by material type. For any other type the method returns before
            // touching files. Beyond that, srcPath only feeds the IOException dialog.
            string srcPath = null;
            switch (this.materialType)
            {
                case EntityMaterial.MaterialTypes.IMAGE:
                    srcPath = entity.ImageFilename;
                    break;
                case EntityMaterial.MaterialTypes.FILE:
                    srcPath = entity.FileFilename;
                    break;
            }

            if (srcPath == null)
            {
                return;
            }

            // These are declared outside the try so that the dialogs and the finally can use them;
            // newscannerinipath in particular is deleted in the finally.
            string scanResultPath = null;
            string newscannerinipath = null;
            string rawimgpath = null;
            try
            {
                // PFU製ブック補正ツールの編集結果
                scanResultPath = EntityUtility.GetScanResultIniPath(entity);
                // The tool writes its results back into the same ini file it was given, so reading
                // that path returns the edited entries.
                TeldanexSsBookIniFileUtility bookini
                    = new TeldanexSsBookIniFileUtility(teldanexSsBookIniPath);
                int booknum = bookini.GetBookInfoCount();
                ScannerFileUtility newscannerini = null;

                rawimgpath = null;
                for (int booknumber = 1; booknumber <= booknum; booknumber++)
                {
                    // On the first entry the scan result is copied to a ".chg" working copy, and
                    // all changes go there. If there are zero entries, no copy is made,
                    // newscannerini stays null and nothing is replaced.
                    if (newscannerinipath == null)
                    {
                        newscannerinipath = scanResultPath + ".chg";
                        IOHelper.CopyFile(scanResultPath, newscannerinipath, true);
                        newscannerini = new ScannerFileUtility(newscannerinipath);
                    }

                    //scanresutl上編集不可能情報不当に戻し
                    if (IsBookData)
                    {
                        // Copying the tool's entry data over the working copy would also replace
                        // the file paths with temp-folder paths. So the .dat, raw and both image
                        // paths are saved first and written back afterwards, keeping them pointing
                        // at the material's own files.
                        string datfilepath = newscannerini.GetDatFilePath(booknumber);
                        string rawfilepath = newscannerini.GetRawFilePath(booknumber);
                        string rawimgpath1 = newscannerini.GetRawPageImg(booknumber, 1);
                        string rawimgpath2 = newscannerini.GetRawPageImg(booknumber, 2);
                        bookini.CopyRawInfo(booknumber, booknumber, newscannerini);
                        newscannerini.SetDatFilePath(booknumber, datfilepath);
                        newscannerini.SetRawFilePath(booknumber, rawfilepath);
                        newscannerini.SetRawPageImg(booknumber, 1, rawimgpath1);
                        newscannerini.SetRawPageImg(booknumber, 2, rawimgpath2);
                    }

                    if (bookini.IsModifiedImage(booknumber))
                    {
                        // A single modified entry is enough to turn on the replace, normalize and
                        // swap steps after the loop, and the cache deletion in StartCorrectBook.
                        this.isUpdated = true;

                        if (this.materialType == EntityMaterial.MaterialTypes.IMAGE)
                        {
                            // A modified IMAGE entry keeps one raw page linked to page 1. A second
                            // side, if present, is imported as a new material by CreateNewImage.
                            newscannerini.SetRawPageCount(booknumber, 1);
                            newscannerini.SetPageLinkPage(booknumber, 1, 1);
                        }

                        #region スキャン結果のdatファイルをScanSnapRawDataに反映する
                        if (IsBookData)
                        {
                            // rawimgpath holds the material's .dat path, which the IOException
                            // dialog uses. The tool's .dat file replaces it only when both paths
                            // are set and different.
                            rawimgpath = EntityUtility.GetRawAbsoluteFilePath(this.entity, newscannerini.GetDatFilePath(booknumber));
                            string newRawimgpath = bookini.GetDatFilePath(booknumber);
                            if (!string.IsNullOrEmpty(rawimgpath)
                                && !string.IsNullOrEmpty(newRawimgpath)
                                && rawimgpath != newRawimgpath)
                            {
                                bool overwrite = true;
                                IOHelper.ReplaceFile(rawimgpath, newRawimgpath, overwrite);
                            }
                        }
                        #endregion

                        string srcFilePath = newscannerini.GetFilePath(1);

                        // ページ画像情報
                        int rawinfonum = 0;
                        switch (this.materialType)
                        {
                            case EntityMaterial.MaterialTypes.FILE:
                                // For FILE, each region with an image becomes an Update carrying
                                // the tool's link page. A region the tool left empty becomes a
                                // Delete, using the link page from bookIniForExec (what was sent
                                // to the tool), and the original page image is queued for
                                // deletion. A link page of 0 or less is skipped.
                                rawinfonum = bookini.GetRawPageInfoNum(booknumber);
                                if (rawinfonum > 0)
                                {
                                    List<RawPageInfo> tmpRawPageInfoOfResultList = new List<RawPageInfo>();
                                    for (int regionnumber = 1; regionnumber <= rawinfonum; regionnumber++)
                                    {
                                        string imgpath = bookini.GetRawPageImg(booknumber, regionnumber);
                                        if (!string.IsNullOrEmpty(imgpath))
                                        {
                                            tmpRawPageInfoOfResultList.Add(
                                                new RawPageInfo()
                                                {
                                                    RawNumber = booknumber,
                                                    PageNumber = regionnumber,
                                                    Result = RawPageInfo.ResultModes.Update,
                                                    ImgPath = imgpath,
                                                    LinkPage = bookini.GetPageLinkPage(booknumber, regionnumber)
                                                });
                                        }
                                        else
                                        {
                                            int linkpage = this.bookIniForExec.GetPageLinkPage(booknumber, regionnumber);
                                            if (linkpage > 0)
                                            {
                                                tmpRawPageInfoOfResultList.Add(
                                                    new RawPageInfo()
                                                    {
                                                        RawNumber = booknumber,
                                                        PageNumber = regionnumber,
                                                        Result = RawPageInfo.ResultModes.Delete,
                                                        ImgPath = null,
                                                        LinkPage = linkpage
                                                    });

                                                this.pageImgListForDeleting.Add(
                                                    EntityUtility.GetRawAbsoluteFilePath(this.entity, newscannerini.GetRawPageImg(booknumber, regionnumber)));
                                            }
                                        }
                                    }

                                    // The results of one entry are stacked together, so
                                    // NormalizePageInfoResults can compare the two sides of that
                                    // entry.
                                    this.StackPageInfoResults(tmpRawPageInfoOfResultList);
                                }

                                break;
                            case EntityMaterial.MaterialTypes.IMAGE:
                                // For IMAGE: if side 1 is empty, one Update carries side 2's
                                // image; if side 2 is empty, one Update carries side 1's image; if
                                // both exist, two Updates are made for pages 1 and 2.
                                // StackPageInfoResults then stores them at keys 1 and 2.
                                rawinfonum = bookini.GetRawPageInfoNum(booknumber);
                                if (rawinfonum > 0)
                                {
                                    bool IsSourceImagePathEmpty = string.IsNullOrEmpty(bookini.GetRawPageImg(booknumber, 1));
                                    bool IsSideImagePathEmpty = string.IsNullOrEmpty(bookini.GetRawPageImg(booknumber, 2));

                                    if (IsSourceImagePathEmpty)
                                    {
                                        List<RawPageInfo> tmpRawPageInfoOfResultList = new List<RawPageInfo>();
                                        tmpRawPageInfoOfResultList.Add(new RawPageInfo()
                                        {
                                            RawNumber = booknumber,
                                            PageNumber = 1,
                                            Result = RawPageInfo.ResultModes.Update,
                                            ImgPath = bookini.GetRawPageImg(booknumber, 2),
                                        });
                                        this.StackPageInfoResults(tmpRawPageInfoOfResultList);
                                    }
                                    else if (IsSideImagePathEmpty)
                                    {
                                        List<RawPageInfo> tmpRawPageInfoOfResultList = new List<RawPageInfo>();
                                        tmpRawPageInfoOfResultList.Add(new RawPageInfo()
                                        {
                                            RawNumber = booknumber,
                                            PageNumber = 1,
                                            Result = RawPageInfo.ResultModes.Update,
                                            ImgPath = bookini.GetRawPageImg(booknumber, 1),
                                        });
                                        this.StackPageInfoResults(tmpRawPageInfoOfResultList);
                                    }
                                    else
                                    {
                                        List<RawPageInfo> tmpRawPageInfoOfResultList = new List<RawPageInfo>();
                                        tmpRawPageInfoOfResultList.Add(new RawPageInfo()
                                        {
                                            RawNumber = booknumber,
                                            PageNumber = 1,
                                            Result = RawPageInfo.ResultModes.Update,
                                            ImgPath = bookini.GetRawPageImg(booknumber, 1),
                                        });
                                        tmpRawPageInfoOfResultList.Add(new RawPageInfo()
                                        {
                                            RawNumber = booknumber,
                                            PageNumber = 2,
                                            Result = RawPageInfo.ResultModes.Update,
                                            ImgPath = bookini.GetRawPageImg(booknumber, 2),
                                        });
                                        this.StackPageInfoResults(tmpRawPageInfoOfResultList);
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        // 編集されていない

                        int rawinfonum = bookini.GetRawPageCount(booknumber);
                        // An entry the tool did not modify still produces None results for each
                        // raw page, so ReplacePageImage rebuilds its PDF page from the tool's
                        // image.
                        if (rawinfonum > 0)
                        {
                            List<RawPageInfo> tmpRawPageInfoOfResultList = new List<RawPageInfo>();
                            for (int raw = 1; raw <= rawinfonum; raw++)
                            {
                                tmpRawPageInfoOfResultList.Add(
                                    new RawPageInfo()
                                    {
                                        RawNumber = booknumber,
                                        PageNumber = raw,
                                        Result = RawPageInfo.ResultModes.None,
                                        LinkPage = bookini.GetPageLinkPage(booknumber, raw),
                                        ImgPath = bookini.GetRawPageImg(booknumber, raw),
                                    });
                            }
                            this.StackPageInfoResults(tmpRawPageInfoOfResultList);
                        }
                    }

                    // Cleared per entry so the IOException dialog names only the .dat being
                    // handled at the moment.
                    rawimgpath = null;
                }

                // pdf書き換え
                if (newscannerini != null
                    && this.isUpdated)
                {
                    // The order matters. ReplacePageImage writes new image paths into the working
                    // copy and marks results on dividedPdfList. NormalizeIni counts those marks
                    // and may cancel queued deletions. Only after that does DeletePageImg remove
                    // files and the working copy replace the scan result.
                    this.ReplacePageImage(
                        newscannerini,
                        bookini,
                        tempDir);

                    // 削除リストの作成
                    this.AddToPageImgListForDeleting(scanResultPath, bookini);

                    #region 見開き情報の読み直しによる正規化
                    // NormalizeIni returns the raw IDs of removed or moved entries. Those IDs are
                    // dropped from the entity's list and then sent in a delete request that also
                    // updates the scan-result file.
                    List<RawID> deleteRawIDList = this.NormalizeIni(newscannerini, bookini);

                    if (this.entity.RawList != null && deleteRawIDList.Count > 0)
                    {
                        this.entity.RawList.RawIDList.RemoveAll(o => deleteRawIDList.Contains(o));
                        Raws deleteRaws = new Raws();
                        deleteRaws.RawIDList.AddRange(deleteRawIDList);

                        DeleteRawDataRequestData requestData = new DeleteRawDataRequestData()
                        {
                            Entry = new Dictionary<EntityMaterial, Raws>()
                                    {
                                        {this.entity, deleteRaws}
                                    },
                            ReflectToScanResultFile = true
                        };

                        CommunicationProxy.Instance.PostMessage(
                            CommunicationKeyEnum.DELETE_RAWDATA_REQUEST,
                            requestData);
                    }
                    #endregion

                    // 中間iniファイル保存
                    newscannerini.Save();

                    // ページ画像ファイル削除
                    this.DeletePageImg();

                    // 入れ替え
                    bool overwrite = true;
                    // The edited working copy replaces the scan-result ini. The finally then
                    // removes any .chg file that is left.
                    IOHelper.ReplaceFile(scanResultPath, newscannerinipath, overwrite);
                }

                // キャッシュのクリア
                EntityUtility.DeleteCacheImageFiles(entity);
            }
            catch (UnauthorizedAccessException uae)
            {
                // Access errors return early, but every handler falls through to the finally that
                // deletes the working copy.
                this.logger.Error("ファイル更新失敗", uae);
                MDCommonDialog.ShowDialog(
                    "E00048", MDCommonDialog.DialogButtonType.OK, result => { return; });
                return;
            }
            catch (IOException ioe)
            {
                this.logger.Error("ファイル更新失敗", ioe);
                // The dialog names the .dat being replaced if there is one; otherwise the
                // scan-result path together with the source path; otherwise only the source path.
                string[] mes = null;
                if (!string.IsNullOrEmpty(rawimgpath))
                {
                    mes = new[] { rawimgpath };
                }
                else if (!string.IsNullOrEmpty(scanResultPath) && !string.IsNullOrEmpty(srcPath))
                {
                    mes = new[] { scanResultPath + Environment.NewLine + srcPath };
                }
                else
                {
                    mes = new[] { srcPath };
                }

                MDCommonDialog.ShowDialog(
                    "E00049", MDCommonDialog.DialogButtonType.OK, result => { return; }, mes);
            }
            catch (Exception e)
            {
                this.logger.Error("ファイル更新失敗", e);
                string[] mes = null;
                // For other errors the dialog names the scan-result path, or an empty string when
                // the failure happened before that path was read.
                if (!string.IsNullOrEmpty(scanResultPath))
                {
                    mes = new[] { scanResultPath };
                }
                else
                {
                    mes = new[] { "" };
                }

                MDCommonDialog.ShowDialog(
                    "E00049", MDCommonDialog.DialogButtonType.OK, result => { return; }, mes);
            }
            finally
            {
                // 中間ファイルを削除する
                if (!string.IsNullOrEmpty(newscannerinipath))
                {
                    try
                    {
                        // A failed delete of the working copy is swallowed so it cannot hide the
                        // outcome already reported above.
                        IOHelper.DeleteFile(newscannerinipath);
                    }
                    catch
                    {
                        /* 例外は捨てる */
                    }
                }
            }
        }

        /// <summary>
        /// 補正後ページ画像情報を種類別に積む
        /// </summary>
        /// <param name="elemPageInfoResultList">補正後ページ画像集合</param>
        /// <remarks>
        /// pdfファイルの場合は素材のページ番号単位（＝分割した単位）で積む
        /// </remarks>
        private void StackPageInfoResults(List<RawPageInfo> elemPageInfoResultList)
        {
            // FILE results are merged per material page (link page). IMAGE results simply
            // overwrite keys 1..n.
            switch (this.materialType)
            {
                case EntityMaterial.MaterialTypes.FILE:
                    // Runs first so that two sides sharing one PDF page reach the merge as a
                    // single result.
                    this.NormalizePageInfoResults(ref elemPageInfoResultList);

                    foreach (var result in elemPageInfoResultList)
                    {
                        RawPageInfo.ResultModes resultMode = result.Result;
                        int linkPage = result.LinkPage;

                        List<RawPageInfo> tmp;
                        // The first result seen for a link page is stored as a new list, and the
                        // loop moves on to the next result.
                        if (this.resultListPerPage.ContainsKey(linkPage))
                        {
                            tmp = this.resultListPerPage[linkPage];
                        }
                        else
                        {
                            tmp = new List<RawPageInfo>();
                            tmp.Add(result);
                            this.resultListPerPage[linkPage] = tmp;
                            continue;
                        }

                        // For a page that already holds one result: Update then Update, or None
                        // then None, appends the new one; Delete then Delete keeps the existing
                        // Delete; Update then None appends the None; a new Update or None replaces
                        // an existing Delete (for example, [Delete] on page 3 becomes [Update]); a
                        // new Delete never changes the list.
                        for (int i = 0; i < tmp.Count; i++)
                        {
                            if (tmp[i].Result == resultMode)
                            {
                                if (resultMode == RawPageInfo.ResultModes.Update)
                                {
                                    tmp.Add(result);
                                    break;
                                }
                                else if (resultMode == RawPageInfo.ResultModes.Delete)
                                {
                                    break;
                                }
                                else
                                {
                                    tmp.Add(result);
                                    break;
                                }
                            }
                            else
                            {
                                if (tmp[i].Result == RawPageInfo.ResultModes.Update
                                    && resultMode != RawPageInfo.ResultModes.Delete)
                                {
                                    tmp.Add(result);
                                }
                                else if (tmp[i].Result == RawPageInfo.ResultModes.Delete
                                    && resultMode != RawPageInfo.ResultModes.Delete)
                                {
                                    tmp[i] = result;
                                }
                            }
                        }
                    }

                    break;

                case EntityMaterial.MaterialTypes.IMAGE:
                    // The key is the 1-based position in the list: the first result goes to key 1
                    // and the second to key 2. ReplacePageImage reads key 1 as the source image
                    // and key 2 as the extra side.
                    for (int linkPage = 1; linkPage <= elemPageInfoResultList.Count; linkPage++)
                    {
                        this.resultListPerPage[linkPage] = new List<RawPageInfo>()
                        {
                            elemPageInfoResultList[linkPage - 1],
                        };
                    }
                    break;
            }
        }

        /// <summary>
        /// 1ページ = 2ドキュメントなのに、[1]を削除、[2]を更新、で更新になるのを防ぐ
        /// </summary>
        /// <param name="elemPageInfoResults">補正後ページ画像情報のリスト</param>
        private void NormalizePageInfoResults(ref List<RawPageInfo> elemPageInfoResults)
        {
            // Only the first two results are compared, and only when both point at the same PDF
            // page. Delete plus Update, in either order, keeps the Update; Delete plus Delete
            // keeps a single Delete; any other pair is left as it is.
            if (elemPageInfoResults.Count < 2)
            {
                return;
            }

            if (elemPageInfoResults[0].LinkPage == elemPageInfoResults[1].LinkPage)
            {
                RawPageInfo.ResultModes firstMode = elemPageInfoResults[0].Result;
                RawPageInfo.ResultModes secondMode = elemPageInfoResults[1].Result;

                if (firstMode == RawPageInfo.ResultModes.Delete && secondMode == RawPageInfo.ResultModes.Update)
                {
                    elemPageInfoResults.RemoveAt(0);
                    return;
                }
                else if (firstMode == RawPageInfo.ResultModes.Update && secondMode == RawPageInfo.ResultModes.Delete)
                {
                    elemPageInfoResults.RemoveAt(1);
                    return;
                }
                else if (firstMode == RawPageInfo.ResultModes.Delete && secondMode == RawPageInfo.ResultModes.Delete)
                {
                    elemPageInfoResults.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// 編集結果の反映のため、ScannerFileUtilityの見開き・ページ情報が不足の場合
        /// 余っている情報を削除する
        /// </summary>
        /// <param name="ini">PFU製ブック補正ツールの編集結果を取り込む前のScannerFileUtility</param>
        /// <param name="bookini">PFU製ブック補正ツールで編集された結果のScannerFileUtility</param>
        /// <returns>削除した見開き情報に対応したRaw番号集合</returns>
        private List<RawID> NormalizeIni(ScannerFileUtility ini, TeldanexSsBookIniFileUtility bookini)
        {
            // Works on the working copy after the tool's data has been applied. deletedCount is
            // how far each later entry has to move down.
            int booknum = ini.GetBookInfoCount();
            int deletedCount = 0;
            List<RawID> deleteRawIDList = new List<RawID>();
            if (booknum > 0)
            {
                for (int booknumber = 1; booknumber <= booknum; booknumber++)
                {
                    int rawPageCount = ini.GetRawPageCount(booknumber);
                    // An entry with no raw pages left is removed. For example, with entries 1 to 3
                    // and entry 2 emptied, entry 3 is copied to slot 2, and the count becomes 2.
                    if (rawPageCount == 0)
                    {
                        // 全部削除なので見開き・ページ情報削除
                        try
                        {
                            // With true, DeleteRawInfo also removes the entry's data and returns
                            // its raw ID. The matching RawID, if the entity lists one, is
                            // collected for the delete request.
                            string rawid = ini.DeleteRawInfo(booknumber, true);
                            if (string.IsNullOrEmpty(rawid) == false && this.entity.RawList != null)
                            {
                                RawID tmp = this.entity.RawList.RawIDList.Find(o => o.Id == rawid);
                                if (tmp != null)
                                {
                                    deleteRawIDList.Add(tmp);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // 補正データファイルの削除は、補正データが存在しなくても無視する。
                            // なので例外ログをログに残す
                            this.logger.Warn("補正データファイル削除失敗", e);
                        }

                        // The entry counts as deleted even when the delete threw, so the following
                        // entries still move down.
                        deletedCount++;
                    }
                    else
                    {
                        if (rawPageCount == 1)
                        {
                            // ページ情報が２で、スキャン結果には１しかない場合は、削除された可能性がある。
                            int bookiniRawPageInfoCount = bookini.GetRawPageInfoNum(booknumber);
                            // The tool reported more than one region, but only one raw page
                            // remains and side 1's image is empty, so side 1 was removed. Side 2's
                            // values move into slot 1: for FILE they come from the working copy,
                            // with the image renamed to suffix 1 and taken off the delete list;
                            // for IMAGE they come from the tool's ini.
                            if (bookiniRawPageInfoCount > 1 && string.IsNullOrEmpty(bookini.GetRawPageImg(booknumber, 1)))
                            {
                                // １面目の画像が空であれば、２面目の情報を１面目へ移す
                                switch (this.materialType)
                                {
                                    case EntityMaterial.MaterialTypes.FILE:
                                        ini.SetPageLinkPage(booknumber, 1, ini.GetPageLinkPage(booknumber, 2));
                                        ini.SetPageFaceType(booknumber, 1, ini.GetPageFaceType(booknumber, 2));
                                        ini.SetRawDivWidth(booknumber, 1, ini.GetRawDivWidth(booknumber, 2));
                                        ini.SetRawPageImgWidth(booknumber, 1, ini.GetRawPageImgWidth(booknumber, 2));
                                        ini.SetRawPageImgHeight(booknumber, 1, ini.GetRawPageImgHeight(booknumber, 2));
                                        ini.SetRawPageRotationAngle(booknumber, 1, ini.GetRawPageRotationAngle(booknumber, 2));

                                        // 該当ページの画像を、１ページ目へ昇格させる
                                        string image = NormalizeIniUtility.ChangeRawPageImgSuffixNumber(ini.GetRawPageImg(booknumber, 2), 1);
                                        ini.SetRawPageImg(booknumber, 1, image);

                                        CancelDeletePageImage(image);
                                        break;
                                    case EntityMaterial.MaterialTypes.IMAGE:
                                        ini.SetPageLinkPage(booknumber, 1, bookini.GetPageLinkPage(booknumber, 2));
                                        ini.SetPageFaceType(booknumber, 1, (int)bookini.GetPageFaceType(booknumber, 2));
                                        ini.SetRawDivWidth(booknumber, 1, bookini.GetRawDivWidth(booknumber, 2));
                                        ini.SetRawPageImgWidth(booknumber, 1, bookini.GetRawPageImgWidth(booknumber, 2));
                                        ini.SetRawPageImgHeight(booknumber, 1, bookini.GetRawPageImgHeight(booknumber, 2));
                                        ini.SetRawPageRotationAngle(booknumber, 1, bookini.GetRawPageRotationAngle(booknumber, 2));
                                        break;
                                }
                            }

                            // With a single page remaining, slot 2 is always removed from the
                            // entry.
                            TeldanexSsBookIniFileUtility.DeleteRawPageInfo(ini, booknumber, 2);
                        }

                        TeldanexSsBookIniFileUtility.NormalizeRawPageInfo(ini, booknumber);

                        // This is true whenever earlier entries were deleted. The entry is copied
                        // down by deletedCount and removed from its old slot. The raw ID returned
                        // by the copy is also collected for the delete request.
                        if (booknumber != (booknumber - deletedCount))
                        {
                            string rawid = ini.CopyRawInfo(booknumber, booknumber - deletedCount);
                            ini.DeleteRawInfo(booknumber, false);

                            if (string.IsNullOrEmpty(rawid) == false && this.entity.RawList != null)
                            {
                                RawID tmp = this.entity.RawList.RawIDList.Find(o => o.Id == rawid);
                                if (tmp != null)
                                {
                                    deleteRawIDList.Add(tmp);
                                }
                            }
                        }
                    }
                }

                // The new entry count, for example 3 entries with 1 deleted giving 2.
                ini.SetBookInfoCount(booknum - deletedCount);
            }

            // For FILE, the page count is the number of dividedPdfList entries not marked Delete
            // or Empty. For example, 5 pages with one Delete give 4, stored as both the total and
            // file 1's page count.
            switch (this.materialType)
            {
                case EntityMaterial.MaterialTypes.IMAGE:
                    break;
                case EntityMaterial.MaterialTypes.FILE:
                    int newfilenum = 0;
                    foreach (KeyValuePair<int, RawPageInfo> onepage in this.dividedPdfList)
                    {
                        if (onepage.Value.Result != RawPageInfo.ResultModes.Delete
                            && onepage.Value.Result != RawPageInfo.ResultModes.Empty)
                        {
                            newfilenum++;
                        }
                    }

                    ini.SetTotalPageCount(newfilenum);
                    ini.SetFilePageCount(1, newfilenum);
                    break;
            }

            return deleteRawIDList;
        }

        /// <summary>
        /// 編集されたscanResult情報から置き換えが必要な画像情報を取得し、
        /// 対象となる画像すべてを置き換える
        /// </summary>
        /// <param name="newscanResultIni">PFU製ブック補正ツールの編集結果を取り込んだ後のScannerFileUtility</param>
        /// <param name="bookini">PFU製ブック補正ツールの編集結果のini</param>
        /// <param name="tempDir">処理対象ファイル用の一時フォルダ</param>
        private void ReplacePageImage(ScannerFileUtility newscanResultIni, TeldanexSsBookIniFileUtility bookini, string tempDir)
        {
            this.logger.Debug("[TeldanexSsBookUtility]ReplacePageImage IN");

            // This source file is the one replaced at the end: the combined PDF for FILE, or the
            // first result image for IMAGE.
            string scanPdfFilePath = EntityUtility.GetSourceFilePath(this.entity);
            switch (this.materialType)
            {
                case EntityMaterial.MaterialTypes.FILE:
                    // The progress total is the number of pages that have results. The callback
                    // gets false after every single result handled and true once in the finally,
                    // so a page with two results reports twice.
                    int numOfFilesToProcess = this.resultListPerPage.Count;
                    if (this.reflectCallback != null)
                    {
                        this.reflectCallback(numOfFilesToProcess, false);
                    }

                    try
                    {
                        foreach (var resultList in this.resultListPerPage.Values)
                        {
                            for (int i = 0; i < resultList.Count; i++)
                            {
                                switch (resultList[i].Result)
                                {
                                    case RawPageInfo.ResultModes.Update:
                                        // 領域定義が変更されている
                                        int linkpage = resultList[i].LinkPage;
                                        // The tool's image is turned into a one-page PDF. If the
                                        // link page is within the count, that PDF replaces the
                                        // split file stored under that key; otherwise it is added
                                        // as a new key. This relies on the keys running from 1 to
                                        // Count without gaps.
                                        string tmppath1 = this.CreatePdfFile(resultList[i].ImgPath);

                                        if (linkpage <= this.dividedPdfList.Count)
                                        {
                                            if (IOHelper.ExistFile(this.dividedPdfList[linkpage].ImgPath))
                                            {
                                                // 上書き
                                                IOHelper.ReplaceFile(this.dividedPdfList[linkpage].ImgPath, tmppath1, false);
                                            }
                                            else
                                            {
                                                IOHelper.CopyFile(tmppath1, this.dividedPdfList[linkpage].ImgPath, false);
                                            }

                                            // The Result stored here is what the combine step
                                            // below and the page count in NormalizeIni read.
                                            this.dividedPdfList[linkpage].Result = RawPageInfo.ResultModes.Update;

                                            // For raw data the new image is also copied into the
                                            // material's raw folder. An existing page-image path
                                            // is overwritten. Otherwise a new file
                                            // "{rawid}_{page}{ext}" is created, for example
                                            // "abc_2.jpg", and its relative path is recorded in
                                            // the working copy.
                                            if (IsBookData)
                                            {
                                                string rawid = this.rawDict[resultList[i].RawNumber];
                                                string datRelativePath = newscanResultIni.GetRawPageImg(resultList[i].RawNumber, resultList[i].PageNumber);
                                                if (string.IsNullOrEmpty(datRelativePath))
                                                {
                                                    /* 存在しない場合は、.datパスが無いので新規作成する */
                                                    string filename = string.Format("{0}_{1}{2}", rawid, resultList[i].PageNumber, Path.GetExtension(resultList[i].ImgPath));
                                                    datRelativePath = EntityUtility.GetRawAbsoluteFilePath(this.entity, rawid, filename);
                                                    IOHelper.CopyFile(resultList[i].ImgPath, datRelativePath, true);
                                                    newscanResultIni.SetRawPageImg(resultList[i].RawNumber, resultList[i].PageNumber, EntityUtility.GetRelativeSourceFilePath(datRelativePath));
                                                }
                                                else
                                                {
                                                    datRelativePath = EntityUtility.GetRawAbsoluteFilePath(this.entity, datRelativePath);

                                                    // 上書き
                                                    IOHelper.CopyFile(resultList[i].ImgPath, datRelativePath, true);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A link page beyond the split list is added with the
                                            // temp PDF as its file.
                                            this.dividedPdfList.Add(linkpage, new RawPageInfo()
                                            {
                                                ImgPath = tmppath1,
                                                Result = RawPageInfo.ResultModes.Update,
                                            });

                                            if (IsBookData)
                                            {
                                                string rawid = this.rawDict[resultList[i].RawNumber];
                                                string filename = string.Format("{0}_{1}{2}", rawid, resultList[i].PageNumber, Path.GetExtension(resultList[i].ImgPath));
                                                string datRelativePath = EntityUtility.GetRawAbsoluteFilePath(this.entity, rawid, filename);
                                                IOHelper.CopyFile(resultList[i].ImgPath, datRelativePath, true);
                                                newscanResultIni.SetRawPageImg(resultList[i].RawNumber, resultList[i].PageNumber, EntityUtility.GetRelativeSourceFilePath(datRelativePath));
                                            }
                                        }
                                        break;

                                    case RawPageInfo.ResultModes.Delete:
                                        // The page is marked Delete and its split PDF is removed,
                                        // so the combine step leaves it out.
                                        linkpage = resultList[i].LinkPage;

                                        this.dividedPdfList[linkpage].Result = RawPageInfo.ResultModes.Delete;

                                        // 画像ファイル削除
                                        IOHelper.DeleteFile(this.dividedPdfList[linkpage].ImgPath);

                                        break;

                                    case RawPageInfo.ResultModes.None:
                                        linkpage = resultList[i].LinkPage;

                                        // Unmodified pages are still rebuilt from the tool's image
                                        // and overwrite their split PDF.
                                        string tmppath2 = this.CreatePdfFile(resultList[i].ImgPath);

                                        if (linkpage <= this.dividedPdfList.Count)
                                        {
                                            IOHelper.CopyFile(tmppath2, this.dividedPdfList[linkpage].ImgPath, true);

                                            this.dividedPdfList[linkpage].Result = RawPageInfo.ResultModes.None;

                                            if (IsBookData)
                                            {
                                                string rawid = this.rawDict[resultList[i].RawNumber];
                                                string datRelativePath = newscanResultIni.GetRawPageImg(resultList[i].RawNumber, resultList[i].PageNumber);
                                                if (string.IsNullOrEmpty(datRelativePath))
                                                {
                                                    /* 存在しない場合は、.datパスが無いので新規作成する */
                                                    string filename = string.Format("{0}_{1}{2}", rawid, resultList[i].PageNumber, Path.GetExtension(resultList[i].ImgPath));
                                                    datRelativePath = EntityUtility.GetRawAbsoluteFilePath(this.entity, rawid, filename);
                                                    IOHelper.CopyFile(resultList[i].ImgPath, datRelativePath, true);
                                                    newscanResultIni.SetRawPageImg(resultList[i].RawNumber, resultList[i].PageNumber, EntityUtility.GetRelativeSourceFilePath(datRelativePath));
                                                }
                                                else
                                                {
                                                    datRelativePath = EntityUtility.GetRawAbsoluteFilePath(this.entity, datRelativePath);

                                                    // 上書き
                                                    IOHelper.CopyFile(resultList[i].ImgPath, datRelativePath, true);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            this.dividedPdfList.Add(linkpage, new RawPageInfo()
                                            {
                                                ImgPath = tmppath2,
                                                Result = RawPageInfo.ResultModes.None,
                                            });

                                            if (IsBookData)
                                            {
                                                string rawid = this.rawDict[resultList[i].RawNumber];
                                                // New raw images for unmodified pages use a
                                                // four-digit page name; for example, page 2 gives
                                                // "0002.jpg".
                                                string filename = string.Format("{0:D4}.jpg", resultList[i].PageNumber);
                                                string datRelativePath = EntityUtility.GetRawAbsoluteFilePath(this.entity, rawid, filename);
                                                IOHelper.CopyFile(resultList[i].ImgPath, datRelativePath, true);
                                                newscanResultIni.SetRawPageImg(resultList[i].RawNumber, resultList[i].PageNumber, EntityUtility.GetRelativeSourceFilePath(datRelativePath));
                                            }
                                        }
                                        break;

                                    default:
                                        // RawPageInfo.ResultModes.Empty
                                        break;
                                }

                                if (this.reflectCallback != null)
                                {
                                    this.reflectCallback(numOfFilesToProcess, false);
                                }
                            }
                        }

                        this.logger.Debug("[TeldanexSsBookUtility]ReplacePageImage : handled files per page");

                        // The combined PDF is written next to the source with ".new.pdf" appended
                        // and then swapped in. The finally removes the temporary file if it is
                        // still there.
                        string scanPdfFilePathTemp = scanPdfFilePath + ".new.pdf";

                        try
                        {
                            // With more than one page, the split PDFs are combined in key order
                            // 1..Count, skipping pages marked Delete or Empty. With a single page,
                            // that page's PDF replaces the source directly.
                            if (this.dividedPdfList.Count > 1)
                            {
                                // 2つ以上
                                List<string> fileList =
                                    new List<string>();
                                for (int linkpage = 0; linkpage < this.dividedPdfList.Count; linkpage++)
                                {
                                    if (this.dividedPdfList[linkpage + 1].Result != RawPageInfo.ResultModes.Delete &&
                                        this.dividedPdfList[linkpage + 1].Result != RawPageInfo.ResultModes.Empty)
                                    {
                                        fileList.Add(this.dividedPdfList[linkpage + 1].ImgPath);
                                    }
                                }

                                PDFUtility.CombineFiles(fileList.ToArray(), scanPdfFilePathTemp);
                                IOHelper.ReplaceFile(scanPdfFilePath, scanPdfFilePathTemp, true);
                            }
                            else
                            {
                                // 1つしかない場合
                                IOHelper.ReplaceFile(scanPdfFilePath, this.dividedPdfList[1].ImgPath, true);
                            }

                            this.logger.Debug("[TeldanexSsBookUtility]ReplacePageImage : replaced source file");
                        }
                        finally
                        {
                            // 中間ファイル削除
                            if (IOHelper.ExistFile(scanPdfFilePathTemp))
                            {
                                try
                                {
                                    IOHelper.DeleteFile(scanPdfFilePathTemp);
                                }
                                catch
                                {
                                    // 削除に失敗しても中断はさせない
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (this.reflectCallback != null)
                        {
                            this.reflectCallback(numOfFilesToProcess, true);
                        }
                    }
                    break;

                case EntityMaterial.MaterialTypes.IMAGE:
                    // The first result's image replaces the source image. For raw data it also
                    // replaces that entry's raw page image.
                    IOHelper.ReplaceFile(
                        scanPdfFilePath,
                        this.resultListPerPage[1][0].ImgPath,
                        true);

                    if (this.IsBookData)
                    {
                        IOHelper.ReplaceFile(
                            EntityUtility.GetRawAbsoluteFilePath(this.entity, newscanResultIni.GetRawPageImg(this.resultListPerPage[1][0].RawNumber, this.resultListPerPage[1][0].PageNumber)),
                            this.resultListPerPage[1][0].ImgPath,
                            true);
                    }

                    // A second result marked Update means the spread had two sides; the second
                    // side becomes a new material through CreateNewImage.
                    if (this.resultListPerPage.Count > 1
                        && this.resultListPerPage[2][0].Result == RawPageInfo.ResultModes.Update)
                    {
                        this.CreateNewImage(bookini);
                    }

                    this.logger.Debug("[TeldanexSsBookUtility]ReplacePageImage : replaced source file");
                    break;
            }
        }

        /// <summary>
        /// 新規のPDFファイルを作成する
        /// </summary>
        /// <param name="newimgpath">PDF作成の元になる画像ファイル</param>
        /// <returns>作成したPDFファイルのパス</returns>
        private string CreatePdfFile(string newimgpath)
        {
            Rk2PdfEdit r2obj = new Rk2PdfEdit();
            // The PDF is written beside the image with the same base name; for example, "a.jpg"
            // gives "a.pdf".
            string pdfpath = Path.Combine(
                Path.GetDirectoryName(newimgpath),
                Path.GetFileNameWithoutExtension(newimgpath) + ".pdf");

            // PDFの生成
            Rk2PdfGenerateInfo pdfGenerateInfo = new Rk2PdfGenerateInfo();
            // The OCR language list holds only NON, so only that value is passed to the generator.
            pdfGenerateInfo.OcrLanguages = new List<Rk2PdfGenerateInfo.Rk2PdfOcrLanguage>() { Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.NON };

            r2obj.GeneratePDFWithGetPageType(
                newimgpath,
                pdfpath,
                0,
                false,
                null,
                false,
                ImageFormat.Jpeg,
                1,
                1,
                null,
                null,
                new List<Rk2PdfEdit.Rk2PdfGeneratePageType>(),
                pdfGenerateInfo);

            return pdfpath;
        }

        /// <summary>
        /// 画像を新規作成する
        /// </summary>
        /// <param name="bookini">PFU製ブック補正ツールで補正実行した結果の情報</param>
        private void CreateNewImage(TeldanexSsBookIniFileUtility bookini)
        {
            // scanResult作成
            string srcfilename = this.entity.TitleString;
            // A copy of the scan-result ini is placed in a new temp folder. Side 2's image of
            // entry 1 is copied there as "{title}.jpg", and entry 1 is rewritten as a single page
            // from side 2's values.
            string scannerinipath = EntityUtility.GetScanResultIniPath(this.entity);
            string tempdir = IOHelper.CreateTempDir(null, null);
            string getNewScannerIniPath = Path.Combine(tempdir, Path.GetFileName(scannerinipath));
            IOHelper.CopyFile(scannerinipath, getNewScannerIniPath, false);

            // 画像は片側ファイルで作成
            string Rk2createimgpath = Path.Combine(tempdir, srcfilename + ".jpg");
            IOHelper.CopyFile(bookini.GetRawPageImg(1, 2), Rk2createimgpath, false);

            ScannerFileUtility makescannerini
                = new ScannerFileUtility(getNewScannerIniPath);
            makescannerini.SetPageFaceType(1, 1, (int)bookini.GetPageFaceType(1, 2));
            makescannerini.SetPageLinkPage(1, 1, 1);
            makescannerini.SetRawPageCount(1, 1);
            // Raw and .dat paths are made absolute because the copied ini no longer sits next to
            // the material's files.
            makescannerini.SetRawFilePath(1, EntityUtility.GetRawAbsoluteFilePath(this.entity, makescannerini.GetRawFilePath(1)));
            makescannerini.SetDatFilePath(1, EntityUtility.GetRawAbsoluteFilePath(this.entity, makescannerini.GetDatFilePath(1)));
            makescannerini.SetRawPageImg(1, 1, Rk2createimgpath);
            makescannerini.SetRawDivWidth(1, 1, bookini.GetRawDivWidth(1, 2));
            makescannerini.SetRawPageImgWidth(1, 1, bookini.GetRawPageImgWidth(1, 2));
            makescannerini.SetRawPageImgHeight(1, 1, bookini.GetRawPageImgHeight(1, 2));
            makescannerini.SetRawPageRotationAngle(1, 1, bookini.GetRawPageRotationAngle(1, 2));
            makescannerini.SetFilePath(1, Rk2createimgpath);
            makescannerini.Save();

            // The import is posted on the UI dispatcher. Invoke blocks this thread until the post
            // has run, passing the new ini path and its temp folder.
            DispatcherHelper.UIDispatcher.Invoke(
                new Action(() =>
                    {
                        CommunicationProxy.Instance.PostMessage(
                            CommunicationKeyEnum.IMPORT_SCANNER_FILE,
                            new string[2] { getNewScannerIniPath, tempdir });
                    }
            ));
        }

        /// <summary>
        /// 画像ファイル削除リストに登録する
        /// </summary>
        /// <param name="scanResultPath">scanResult.iniファイルパス</param>
        /// <param name="bookini">PFU製ブック補正ツールから返却されたini情報</param>
        private void AddToPageImgListForDeleting(string scanResultPath, TeldanexSsBookIniFileUtility bookini)
        {
            // Reads the original scan-result ini, not the working copy, so the queued paths are
            // the images that existed before the tool ran.
            ScannerFileUtility scannerini
                    = new ScannerFileUtility(scanResultPath);
            List<string> rawImgPathList = new List<string>();
            int booknum = scannerini.GetBookInfoCount();
            for (int booknumber = 1; booknumber <= booknum; booknumber++)
            {
                int regionnum = scannerini.GetRawPageCount(booknumber);
                int regionnum2 = bookini.GetRawPageCount(booknumber);
                // The images are queued only when the tool returned fewer regions than the
                // original. For example, 2 originally and 1 now queues image 2; 0 now queues image
                // 1, plus image 2 if there were at least 2.
                if (regionnum > 0 && regionnum > regionnum2)
                {
                    if (regionnum2 == 1)
                    {
                        this.pageImgListForDeleting.Add(EntityUtility.GetRawAbsoluteFilePath(this.entity, scannerini.GetRawPageImg(booknumber, 2)));
                    }

                    if (regionnum2 == 0)
                    {
                        this.pageImgListForDeleting.Add(EntityUtility.GetRawAbsoluteFilePath(this.entity, scannerini.GetRawPageImg(booknumber, 1)));
                        if (regionnum > 1)
                        {
                            this.pageImgListForDeleting.Add(EntityUtility.GetRawAbsoluteFilePath(this.entity, scannerini.GetRawPageImg(booknumber, 2)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ページ毎の画像ファイルを削除する
        /// </summary>
        private void DeletePageImg()
        {
            // Does nothing if no list exists or it is empty.
            if (this.pageImgListForDeleting == null || this.pageImgListForDeleting.Count == 0)
            {
                return;
            }

            foreach (string item in this.pageImgListForDeleting)
            {
                try
                {
                    // Each failure is logged as a warning and the loop goes on, so one locked file
                    // does not stop the other deletions.
                    IOHelper.DeleteFile(item);
                }
                catch (Exception e)
                {
                    logger.Warn("[TeldanexSsBookUtility]DeletePageImg error : " + ((!string.IsNullOrEmpty(e.Message)) ? e.Message : ""));
                }
            }
        }

        /// <summary>
        /// ファイルの削除対象から外す
        /// </summary>
        /// <param name="image">外したいファイル</param>
        private void CancelDeletePageImage(string image)
        {
            // The name is combined with the application temp path, and the entry is removed only
            // when that string equals a queued path exactly. List.Remove drops only the first
            // match.
            string path = Path.Combine(EntityUtility.AppTempPath, image);

            if (this.pageImgListForDeleting.Exists(item => item == path))
            {
                this.pageImgListForDeleting.Remove(path);
            }
        }

        #endregion

        /// <summary>
        /// ブック補正がサポートするDPIの画像かどうか
        /// </summary>
        /// <param name="filename">画像ファイルパス</param>
        /// <returns>サポートするDPIの場合true</returns>
        public static bool IsRetouchSupportDpi(string filename)
        {
            // Both resolutions start at 0 before the read.
            double hDpi = 0;
            double vDpi = 0;
            RawImageUtility.GetImageDpi(filename, ref hDpi, ref vDpi);

            // Both axes must match and be 150, 200, 300 or 600; for example, 300x300 gives true
            // and 300x600 gives false.
            return hDpi == vDpi && BOOKIMAGEVIEWER_ACCEPTABLE_DPI.Contains(hDpi);
        }
    }
}
