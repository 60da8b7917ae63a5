/*
 * Reads and writes an INI file through the WinIniFileUtility kept in the public WinIni field. The
 * file has sections INFO, Total, Book and SCAN, plus one Raw section per book number;
 * TeldanexSsBookParameter and RawPageInfo are plain data holders. Every setter changes only the
 * in-memory data through SetValueOnMemory, so callers set all values first and call Save last. Raw
 * sections are named with SEC_FORMAT_RAW and per-page keys with the Page{0:D4}_ formats, so the
 * image of book 3, page 2 is key Page0002_Img in section Raw0003. Static helpers copy or delete
 * entries between the WinIni of a ScannerFileUtility and an instance of this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Library.Utility
{
    /// <summary>
    /// マジデスから起動するSSBOOKのパラメータ
    /// </summary>
    public class TeldanexSsBookParameter
    {
        /// <summary>マジデスから渡されるラズファイルリスト</summary>
        public EntityMaterial Material { get; set; }

        /// <summary>テンポラリフォルダパス</summary>
        public string TempDir { get; set; }

        /// <summary>iniファイルパス</summary>
        public string IniPath { get; set; }
    }

    /// <summary>
    /// PFUヘッダを持つiniファイルへのアクセスを行うためのユーティリティクラスです。
    /// </summary>
    internal class TeldanexSsBookIniFileUtility
    {
        #region 定数
        /// <summary>
        /// SECTION-INFO
        /// </summary>
        private static readonly string SEC_INFO = "INFO";
        /// <summary>
        /// KEY-NAME-FILEDESC
        /// </summary>
        private static readonly string KEYNAME_FILEDESC = "FileDesc";
        /// <summary>
        /// KEY-NAME-VERSION
        /// </summary>
        private static readonly string KEYNAME_VERSION = "Version";

        /// <summary>
        /// SECTION-TOTAL
        /// </summary>
        private static readonly string SEC_TOTAL = "Total";
        /// <summary>
        /// KEY-NAME-CROPTYPE
        /// </summary>
        private static readonly string KEYNAME_CROPTYPE = "CropType";
        /// <summary>
        /// KEY-NAME-APPID
        /// </summary>
        private static readonly string KEYNAME_APPID = "AppId";
        /// <summary>
        /// KEY-NAME-APPNAME
        /// </summary>
        private static readonly string KEYNAME_APPNAME = "AppName";
        /// <summary>
        /// KEY-NAME-FILENAME
        /// </summary>
        private static readonly string KEYNAME_FILENAME = "FileName";
        /// <summary>
        /// KEY-NAME-WORKFOLDER
        /// </summary>
        private static readonly string KEYNAME_WORKFOLDER = "WorkFolder";
        /// <summary>
        /// KEY-NAME-TOTALPAGECOUNT
        /// </summary>
        public static readonly string KEYNAME_TOTALPAGECOUNT = "TotalPageCount";

        /// <summary>
        /// SECTION-BOOK
        /// </summary>
        private static readonly string SEC_BOOK = "Book";
        /// <summary>
        /// KEY-NAME-INFOCOUNT
        /// </summary>
        private static readonly string KEYNAME_INFOCOUNT = "InfoCount";
        /// <summary>
        /// KEY-NAME-CURRENTPAGE
        /// </summary>
        private static readonly string KEYNAME_CURRENTPAGE = "CurrentPage";
        /// <summary>
        /// KEY-NAME-STARTUPMODE
        /// </summary>
        private static readonly string KEYNAME_STARTUPMODE = "StartupMode";
        /// <summary>
        /// KEY-NAME-EDITMODE
        /// </summary>
        private static readonly string KEYNAME_EDITMODE = "EditMode";
        /// <summary>
        /// KEY-NAME-PAGEDELETEMODE
        /// </summary>
        private static readonly string KEYNAME_PAGEDELETEMODE = "PageDeleteMode";
        /// <summary>
        /// KEY-NAME-PAGEREPLACEMODE
        /// </summary>
        private static readonly string KEYNAME_PAGEREPLACEMODE = "PageReplaceMode";
        /// <summary>
        /// KEY-NAME-PAGEOUTPUTMODE
        /// </summary>
        private static readonly string KEYNAME_PAGEOUTPUTMODE = "PageOutputMode";

        /// <summary>
        /// SECTION-RAW
        /// </summary>
        private static readonly string SEC_FORMAT_RAW = "Raw{0:D4}";
        /// <summary>
        /// KEY-NAME-PAGETYPE
        /// </summary>
        private static readonly string KEYNAME_PAGETYPE = "PageType";
        /// <summary>
        /// KEY-NAME-RAW
        /// </summary>
        private static readonly string KEYNAME_RAW = "Raw";
        /// <summary>
        /// KEY-NAME-DAT
        /// </summary>
        private static readonly string KEYNAME_DAT = "Dat";
        /// <summary>
        /// KEY-NAME-DIVWIDTH
        /// </summary>
        private static readonly string KEYNAME_DIVWIDTH = "DivWidth";
        /// <summary>
        /// KEY-NAME-IMG
        /// </summary>
        private static readonly string KEYNAME_IMG = "Img";
        /// <summary>
        /// KEY-NAME-PAGECOUNT
        /// </summary>
        private static readonly string KEYNAME_PAGECOUNT = "PageCount";
        /// <summary>
        /// KEY-NAME-MODIFY
        /// </summary>
        private static readonly string KEYNAME_MODIFY = "Modify";
        /// <summary>
        /// KEY-NAME-FORMAT-IMG
        /// </summary>
        private static readonly string KEYNAME_FORMAT_IMG = "Page{0:D4}_Img";
        /// <summary>
        /// KEY-NAME-FORMAT-DAT
        /// </summary>
        private static readonly string KEYNAME_FORMAT_DAT = "Page{0:D4}_Dat";
        /// <summary>
        /// KEY-NAME-FORMAT-FACETYPE
        /// </summary>
        private static readonly string KEYNAME_FORMAT_FACETYPE = "Page{0:D4}_FaceType";
        /// <summary>
        /// KEY-NAME-FORMAT-LINKPAGE
        /// </summary>
        private static readonly string KEYNAME_FORMAT_LINKPAGE = "Page{0:D4}_LinkPage";
        /// <summary>
        /// KEY-NAME-FORMAT-APPPAGENUMBER
        /// </summary>
        private static readonly string KEYNAME_FORMAT_APPPAGENUMBER = "Page{0:D4}_AppPageNumber";
        /// <summary>
        /// KEY-NAME-FORMAT-DIVWIDTH
        /// </summary>
        private static readonly string KEYNAME_FORMAT_DIVWIDTH = "Page{0:D4}_DivWidth";
        /// <summary>
        /// KEY-NAME-FORMAT-IMGWIDTH
        /// </summary>
        private static readonly string KEYNAME_FORMAT_IMGWIDTH = "Page{0:D4}_ImgWidth";
        /// <summary>
        /// KEY-NAME-FORMAT-IMGHEIGHT
        /// </summary>
        private static readonly string KEYNAME_FORMAT_IMGHEIGHT = "Page{0:D4}_ImgHeight";
        /// <summary>
        /// KEY-NAME-FORMAT-ROTATIONANGLE
        /// </summary>
        private static readonly string KEYNAME_FORMAT_ROTATIONANGLE = "Page{0:D4}_RotationAngle";

        /// <summary>
        /// SECTION-SCAN
        /// </summary>
        private static readonly string SEC_SCAN = "SCAN";
        /// <summary>
        /// KEY-NAME-SCANNERNAME
        /// </summary>
        private static readonly string KEYNAME_SCANNERNAME = "ScannerName";
        /// <summary>
        /// KEY-NAME-BOOKDIVIDETYPE
        /// </summary>
        public static readonly string KEYNAME_BOOKDIVIDETYPE = "BookDivideType";

        /// <summary>
        /// VALUE-1.0
        /// </summary>
        private const string VALUE_1_0 = "1.0";
        /// <summary>
        /// VALUE-PFUCROPFILELISTFORMAT
        /// </summary>
        private const string VALUE_PFUCROPFILELISTFORMAT = "PFUCROPFILELISTFORMAT";

        /// <summary>
        /// VALUE-AppName-MD
        /// </summary>
        private const string VALUE_APPNAME_MD = "Magic Desktop";
        #endregion

        #region 列挙型
        /// <summary>
        /// アプリケーションID
        /// </summary>
        public enum AppIds
        {
            /// <summary>ファイラー</summary>
            SSManager = 1,
            /// <summary>Organizer</summary>
            Organizer = 2,
            /// <summary>Smart</summary>
            Smart = 3,
            /// <summary>MagicDesktop</summary>
            MagicDesktop = 4
        }
        /// <summary>
        /// 取込モード
        /// </summary>
        public enum StartupModes
        {
            /// <summary>表示モード</summary>
            PREVIEW = 0,
            /// <summary>両面、OCRなし</summary>
            BOTH = 1,
            /// <summary>片面、OCRなし(指取り込みモード)</summary>
            FINGER = 2,
            /// <summary>片面、OCRあり</summary>
            LEFTTORIGHT = 3,
            /// <summary>片面、OCRあり、(指取り込みモード)、2回原稿取込後のみ</summary>
            RIGHTTOLEFT = 4,
        }
        /// <summary>
        /// ファイル切り出し方法
        /// </summary>
        public enum CropTypes
        {
            /// <summary>断裁</summary>
            CUT = 1,
            /// <summary>見開き</summary>
            BOOK = 2,
        }
        /// <summary>
        /// ページタイプ
        /// </summary>
        public enum PageTypes
        {
            /// <summary>断裁</summary>
            CUT = 0,
            /// <summary>見開き</summary>
            BOOK = 1,
        }

        /// <summary>
        /// 編集モード
        /// </summary>
        public enum EditModes
        {
            /// <summary>補正モード</summary>
            CORRECTION = 1,
            /// <summary>指取りモード</summary>
            FINGER = 2,
            /// <summary>全ての編集を可能にする</summary>
            ALL = 3
        }
        /// <summary>
        /// Raw画像面区分
        /// </summary>
        public enum RawFaceTypes
        {
            /// <summary>断裁</summary>
            CUT = 0,
            /// <summary>両面</summary>
            BOTH = 1,
            /// <summary>左面</summary>
            LEFT = 2,
            /// <summary>右面</summary>
            RIGHT = 3,
            /// <summary>表紙</summary>
            COVER = 4,
        }
        /// <summary>
        /// 本分割方法
        /// </summary>
        public enum BookDivideTypes
        {
            /// <summary>一分割(見開きのまま保存する)</summary>
            ONE = 0,
            /// <summary>左→右</summary>
            LEFTTORIGHT = 1,
            /// <summary>右→左</summary>
            RIGHTTOLEFT = 2,
        }
        /// <summary>
        /// 見開き画像単位削除モード
        /// </summary>
        public enum BookPageDeleteModes
        {
            /// <summary>除外</summary>
            INVALID = 0,
            /// <summary>有効</summary>
            VALID = 1,
        }
        /// <summary>
        /// 見開き画像単位差し替えモード
        /// </summary>
        public enum BookPageReplaceModes
        {
            /// <summary>除外</summary>
            INVALID = 0,
            /// <summary>有効</summary>
            VALID = 1,
        }
        /// <summary>
        /// 見開き画像出力モード
        /// </summary>
        public enum BookPageOutputModes
        {
            /// <summary>両面</summary>
            BOTH = 1,
            /// <summary>左→右</summary>
            LEFTTORIGHT = 2,
            /// <summary>右→左</summary>
            RIGHTTOLEFT = 4,
            /// <summary>全て</summary>
            ALL = 7,
        }

        #endregion

        /// <summary>
        /// Public so that the static helpers and other callers can reach the same INI data. Every
        /// read and write in this class goes through this object.
        /// </summary>
        public WinIniFileUtility WinIni;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="inipath">iniファイルパスを設定します。</param>
        public TeldanexSsBookIniFileUtility(string inipath)
        {
            // Each instance is bound to exactly one inipath for its whole lifetime; all later Get,
            // Set and Save calls act on this one wrapper.
            this.WinIni = new WinIniFileUtility(inipath);
        }

        #region ファイル情報セクション
        /// <summary>
        /// iniファイルの種類を設定する。
        /// </summary>
        /// <param name="fileDesc">ファイルの種類</param>
        public void SetFileDesc(string fileDesc = VALUE_PFUCROPFILELISTFORMAT)
        {
            // With no argument it writes PFUCROPFILELISTFORMAT to INFO/FileDesc. Any string the
            // caller passes is stored unchanged.
            this.WinIni.SetValueOnMemory(SEC_INFO, TeldanexSsBookIniFileUtility.KEYNAME_FILEDESC, fileDesc);
        }

        /// <summary>
        /// formatのバージョンを設定する。
        /// </summary>
        /// <param name="version">formatバージョン</param>
        public void SetVersion(string version = VALUE_1_0)
        {
            // With no argument it writes "1.0" to INFO/Version.
            this.WinIni.SetValueOnMemory(SEC_INFO, TeldanexSsBookIniFileUtility.KEYNAME_VERSION, version);
        }
        #endregion

        #region 総合情報セクション
        /// <summary>
        /// ファイル切り出し方法を設定する。
        /// </summary>
        /// <param name="cropType">ファイル切り出し方法</param>
        public void SetCropType(CropTypes cropType = CropTypes.BOOK)
        {
            // Enum values are written as their integers: the default CropTypes.BOOK is stored as
            // "2" and CUT as "1", not as their names.
            this.WinIni.SetValueOnMemory(SEC_TOTAL, TeldanexSsBookIniFileUtility.KEYNAME_CROPTYPE, ((int)cropType).ToString());
        }
        /// <summary>
        /// アプリケーションIDを設定する。
        /// </summary>
        /// <param name="appId">アプリケーションID</param>
        public void SetAppId(AppIds appId = AppIds.MagicDesktop)
        {
            // The default AppIds.MagicDesktop is stored as "4"; SSManager would be "1".
            this.WinIni.SetValueOnMemory(SEC_TOTAL, TeldanexSsBookIniFileUtility.KEYNAME_APPID, ((int)appId).ToString());
        }
        /// <summary>
        /// アプリケーション名を設定する。
        /// </summary>
        /// <param name="appName">アプリケーション名</param>
        public void SetAppName(string appName = VALUE_APPNAME_MD)
        {
            // With no argument it writes VALUE_APPNAME_MD to Total/AppName; the text is stored
            // unchanged.
            this.WinIni.SetValueOnMemory(SEC_TOTAL, TeldanexSsBookIniFileUtility.KEYNAME_APPNAME, appName);
        }
        /// <summary>
        /// ファイル名を設定する。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        public void SetFileName(string fileName)
        {
            // Stored unchanged under Total/FileName. The path is not checked and nothing is
            // converted.
            this.WinIni.SetValueOnMemory(SEC_TOTAL, TeldanexSsBookIniFileUtility.KEYNAME_FILENAME, fileName);
        }
        /// <summary>
        /// 取込原稿組み立て先のフォルダ名を設定する。
        /// </summary>
        /// <param name="folder">組み立て先フォルダ名</param>
        public void SetWorkFolder(string folder)
        {
            // Stored unchanged under Total/WorkFolder; the folder need not exist for this call to
            // succeed.
            this.WinIni.SetValueOnMemory(SEC_TOTAL, TeldanexSsBookIniFileUtility.KEYNAME_WORKFOLDER, folder);
        }
        /// <summary>
        /// 見開き画像総ページ数を設定する。
        /// </summary>
        /// <param name="pagecount">見開き画像総ページ数</param>
        public void SetTotalPageCount(int pagecount)
        {
            // The count is written with int.ToString, so 12 is stored as "12" under
            // Total/TotalPageCount.
            this.WinIni.SetValueOnMemory(SEC_TOTAL, TeldanexSsBookIniFileUtility.KEYNAME_TOTALPAGECOUNT, pagecount.ToString());
        }
        #endregion

        #region 見開き編集情報セクション
        /// <summary>
        /// 本データ数を設定する。
        /// </summary>
        /// <param name="infoCount">本データ数</param>
        public void SetBookInfoCount(int infoCount)
        {
            // Written to Book/InfoCount; GetBookInfoCount reads the same key back.
            this.WinIni.SetValueOnMemory(SEC_BOOK, TeldanexSsBookIniFileUtility.KEYNAME_INFOCOUNT, infoCount.ToString());
        }
        /// <summary>
        /// 編集画面停止ページを設定する。
        /// </summary>
        /// <param name="currentPage">編集画面停止ページ</param>
        public void SetCurrentPage(int currentPage)
        {
            // Written to Book/CurrentPage as a decimal string. The value is not checked against
            // TotalPageCount.
            this.WinIni.SetValueOnMemory(SEC_BOOK, TeldanexSsBookIniFileUtility.KEYNAME_CURRENTPAGE, currentPage.ToString());
        }
        /// <summary>
        /// 取込モードを設定する。
        /// </summary>
        /// <param name="startupMode">取込モード</param>
        public void SetStartupMode(StartupModes startupMode = StartupModes.PREVIEW)
        {
            // The default PREVIEW is stored as "0" and FINGER as "2"; the numeric form is what
            // goes into the file.
            this.WinIni.SetValueOnMemory(SEC_BOOK, TeldanexSsBookIniFileUtility.KEYNAME_STARTUPMODE, ((int)startupMode).ToString());
        }
        /// <summary>
        /// 編集モードを設定する。
        /// </summary>
        /// <param name="editMode">編集モード</param>
        public void SetEditMode(EditModes editMode = EditModes.ALL)
        {
            // The default ALL is stored as "3", CORRECTION as "1" and FINGER as "2".
            this.WinIni.SetValueOnMemory(SEC_BOOK, TeldanexSsBookIniFileUtility.KEYNAME_EDITMODE, ((int)editMode).ToString());
        }
        /// <summary>
        /// 見開き画像単位削除モードを設定する。
        /// </summary>
        /// <param name="mode">見開き画像単位削除モード</param>
        public void SetPageDeleteMode(BookPageDeleteModes mode = BookPageDeleteModes.VALID)
        {
            // The default VALID is stored as "1" and INVALID as "0".
            this.WinIni.SetValueOnMemory(SEC_BOOK, TeldanexSsBookIniFileUtility.KEYNAME_PAGEDELETEMODE, ((int)mode).ToString());
        }
        /// <summary>
        /// 見開き画像単位差し替えモードを設定する。
        /// </summary>
        /// <param name="mode">見開き画像単位差し替えモード</param>
        public void SetPageReplaceMode(BookPageReplaceModes mode = BookPageReplaceModes.VALID)
        {
            // Same 0/1 encoding as the delete mode, but written under Book/PageReplaceMode.
            this.WinIni.SetValueOnMemory(SEC_BOOK, TeldanexSsBookIniFileUtility.KEYNAME_PAGEREPLACEMODE, ((int)mode).ToString());
        }
        /// <summary>
        /// 見開き画像出力モードを設定する。
        /// </summary>
        /// <param name="mode">見開き画像出力モード</param>
        public void SetPageOutputMode(BookPageOutputModes mode = BookPageOutputModes.ALL)
        {
            // The default ALL is stored as "7", which is the sum of BOTH 1, LEFTTORIGHT 2 and
            // RIGHTTOLEFT 4.
            this.WinIni.SetValueOnMemory(SEC_BOOK, TeldanexSsBookIniFileUtility.KEYNAME_PAGEOUTPUTMODE, ((int)mode).ToString());
        }
        #endregion

        #region 画像情報セクション
        /// <summary>
        /// 本データ数を取得する。
        /// </summary>
        /// <returns></returns>
        public int GetBookInfoCount()
        {
            // A missing or empty value gives 0. A present non-numeric value goes to int.Parse with
            // no catch, so its FormatException reaches the caller, unlike the per-page getters
            // further down.
            string val = WinIni.GetValue(SEC_BOOK, KEYNAME_INFOCOUNT);
            if (true == (!string.IsNullOrEmpty(val)))
            {
                return int.Parse(val);
            }
            return 0;
        }
        #endregion

        #region 画像情報セクション
        /// <summary>
        /// PageType設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageType">PageType</param>
        public void SetPageType(int infoNumber, PageTypes pageType)
        {
            // infoNumber is formatted with four digits, so 3 gives section Raw0003 and 12 gives
            // Raw0012.
            string secname = string.Format(SEC_FORMAT_RAW, infoNumber);
            this.WinIni.SetValueOnMemory(secname, KEYNAME_PAGETYPE, ((int)pageType).ToString());
        }
        /// <summary>
        /// 回転・切出し情報の更新有無取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <returns>回転・切出し情報の更新有無</returns>
        public bool IsModifiedImage(int infoNumber)
        {
            string secname = string.Format(SEC_FORMAT_RAW, infoNumber);
            // Reads the Modify key of the Raw section; NormalizeRawPageInfo writes the same key.
            string val = WinIni.GetValue(secname, KEYNAME_MODIFY);
            if (true == (!string.IsNullOrEmpty(val)))
            {
                try
                {
                    // Any value that parses to 1, such as "1" or "01", means modified. Other
                    // numbers, unparsable text and a missing value all mean not modified.
                    return ((int.Parse(val) == 1) ? true : false);
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Raw画像№毎の本数取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <returns>Raw画像№毎の本数</returns>
        public int GetRawPageInfoNum(int infoNumber)
        {
            string secname = string.Format(SEC_FORMAT_RAW, infoNumber);
            // A null or empty key list means the section has no entries, and the result is 0.
            string[] keys = WinIni.GetKeys(secname);
            if (keys == null || 0 == keys.Length)
            {
                return 0;
            }
            int infonum = 0;
            List<string> keyList = new List<string>(keys);
            // Counts at most two pages: page 1 and page 2 each add one when at least three keys
            // start with that page's prefix. Example: keys Page0001_Img, Page0001_FaceType and
            // Page0001_LinkPage, with only Page0002_Img for page 2, give 1.
            if (3 <= keyList.FindAll(o => o.StartsWith("Page0001_")).Count)
            {
                infonum++;
            }
            if (3 <= keyList.FindAll(o => o.StartsWith("Page0002_")).Count)
            {
                infonum++;
            }
            return infonum;
        }
        /// <summary>
        /// Raw画像情報のコピー
        /// </summary>
        /// <param name="scannerini">ScannerIniFileUtility(コピー元)</param>
        /// <param name="srccount">Raw画像№(コピー元)</param>
        /// <param name="tgtini">TeldanexSsBookIniFileUtility(コピー先)</param>
        /// <param name="tgtcount">Raw画像№(コピー先)</param>
        /// <param name="entity">EntityMaterial</param>
        public static void CopyRawInfo(
            ScannerFileUtility scannerini,
            int srccount,
            TeldanexSsBookIniFileUtility tgtini,
            int tgtcount,
            EntityMaterial entity)
        {
            // Takes every key of the scanner's Raw{srccount} section and writes it into
            // Raw{tgtcount} of tgtini, in memory only. Target keys with other names stay as they
            // are, and the caller must Save tgtini.
            string[] keys = scannerini.WinIni.GetKeys(string.Format(SEC_FORMAT_RAW, srccount));
            foreach (string key in keys)
            {
                string val = scannerini.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, srccount), key);
                // 相対パスのはずなので絶対パスに変更
                if (key == KEYNAME_RAW)
                {
                    // Only the Raw key is rewritten, through EntityUtility.GetRawAbsoluteFilePath
                    // with entity. All other values are copied unchanged.
                    val = EntityUtility.GetRawAbsoluteFilePath(entity, val);
                }
                // The source section name is formatted from srccount and the target name from
                // tgtcount, so copying 1 into 4 reads Raw0001 and writes Raw0004.
                tgtini.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, tgtcount), key, val);
            }
        }
        /// <summary>
        /// SCANセクション情報のコピー
        /// </summary>
        /// <param name="scannerini">ScannerIniFileUtility(コピー元)</param>
        /// <param name="tgtini">TeldanexSsBookIniFileUtility(コピー先)</param>
        public static void CopyScanInfo(ScannerFileUtility scannerini, TeldanexSsBookIniFileUtility tgtini)
        {
            string[] keys = scannerini.WinIni.GetKeys(SEC_SCAN);
            if (keys == null || 0 == keys.Length)
            {
                // A missing or empty SCAN section in the source throws ArgumentException before
                // anything is written to the target.
                throw new ArgumentException();
            }
            foreach (string key in keys)
            {
                // Copies SCAN key by key. Target values with the same names are overwritten in
                // memory and are written to disk only when tgtini is saved.
                tgtini.WinIni.SetValueOnMemory(SEC_SCAN, key, scannerini.WinIni.GetValue(SEC_SCAN, key));
            }
        }
        /// <summary>
        /// Raw画像情報のコピー
        /// </summary>
        /// <param name="srccount">Raw画像№(コピー元)</param>
        /// <param name="tgtcount">Raw画像№(コピー先)</param>
        /// <param name="tgtini">ScannerIniFileUtility(コピー先)</param>
        /// <remarks>tgtini保存はしないので呼び出し側で保存すること</remarks>
        public void CopyRawInfo(
            int srccount,
            int tgtcount,
            ScannerFileUtility tgtini)
        {
            // Before any key is copied, writes a null key and value to the target section. The
            // copy runs from this instance into a ScannerFileUtility, the reverse of the static
            // overload, and Raw paths are not converted.
            tgtini.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, tgtcount), null, null);
            string[] keys = this.WinIni.GetKeys(string.Format(SEC_FORMAT_RAW, srccount));
            foreach (string key in keys)
            {
                // Each source value is read and written straight away, so the target gets exactly
                // the source's key names, including the Page{0:D4}_ keys.
                tgtini.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, tgtcount), key, this.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, srccount), key));
            }
        }
        /// <summary>
        /// Dat画像№ファイルパス取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <returns>Dat画像№のファイルパス</returns>
        public string GetDatFilePath(int infoNumber)
        {
            // Returns the stored Dat value as it is; it is neither parsed nor replaced by a
            // default.
            return WinIni.GetValue(string.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_DAT);
        }
        /// <summary>
        /// Dat画像№ファイルパス設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="filepath">Dat画像№のファイルパス</param>
        public void SetDatFilePath(int infoNumber, string filepath)
        {
            // Written to Raw{infoNumber}/Dat; GetDatFilePath reads it back unchanged.
            this.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_DAT, filepath);
        }
        /// <summary>
        /// Raw画像ページ数取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <returns>Raw画像ページ数</returns>
        public int GetRawPageCount(int infoNumber)
        {
            // Same rule as GetBookInfoCount: missing or empty gives 0, and int.Parse is not inside
            // a catch.
            string val = this.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_PAGECOUNT);
            if (true == (!string.IsNullOrEmpty(val)))
            {
                return int.Parse(val);
            }
            return 0;
        }
        /// <summary>
        /// Raw画像ページ数設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pagecount">Raw画像ページ数</param>
        public void SetRawPageCount(int infoNumber, int pagecount)
        {
            // Written to Raw{infoNumber}/PageCount as a decimal string.
            this.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_PAGECOUNT, pagecount.ToString());
        }
        /// <summary>
        /// Raw画像ページファイルパス取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <returns></returns>
        public string GetRawPageImg(int infoNumber, int pageNumber)
        {
            // For infoNumber 3 and pageNumber 2 this reads key Page0002_Img in section Raw0003.
            return this.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_IMG, pageNumber));
        }
        /// <summary>
        /// Raw画像ページファイルパス設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <param name="filePath">Raw画像ページファイルパス</param>
        public void SetRawPageImg(int infoNumber, int pageNumber, string filePath)
        {
            // Uses the same section and key formats as GetRawPageImg, so a value set here is read
            // back with the same two numbers.
            this.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_IMG, pageNumber), filePath);
        }
        /// <summary>
        /// Raw画像ページ面種別取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="rawpagenumber">Raw画像ページ№</param>
        /// <returns>Raw画像面区分</returns>
        public RawFaceTypes GetPageFaceType(int infoNumber, int rawpagenumber)
        {
            string val = this.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_FACETYPE, rawpagenumber));
            if (true == (!string.IsNullOrEmpty(val)))
            {
                try
                {
                    // Enum.Parse accepts a name or a number: "2" and "LEFT" both give LEFT, and an
                    // undefined number such as "9" comes back as that numeric value. Missing or
                    // unparsable text falls back to BOTH, not CUT.
                    return (RawFaceTypes)Enum.Parse(typeof(RawFaceTypes), val);
                }
                catch
                {
                    return RawFaceTypes.BOTH;
                }
            }
            return RawFaceTypes.BOTH;
        }
        /// <summary>
        /// Raw画像ページ面種別設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="rawpagenumber">Raw画像ページ№</param>
        /// <param name="faceType">Raw画像面区分</param>
        public void SetPageFaceType(int infoNumber, int rawpagenumber, RawFaceTypes faceType)
        {
            // Written as a number; for example RIGHT becomes "3", which GetPageFaceType parses
            // back to RIGHT.
            this.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_FACETYPE, rawpagenumber), ((int)faceType).ToString());
        }
        /// <summary>
        /// Raw画像ページ連動ページ取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <returns>Raw画像ページ連動ページ</returns>
        public int GetPageLinkPage(int infoNumber, int pageNumber)
        {
            string val = this.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_LINKPAGE, pageNumber));
            if (true == (!string.IsNullOrEmpty(val)))
            {
                try
                {
                    // A missing, empty or non-integer value gives 0, so a stored link page of 0
                    // cannot be told apart from no link.
                    return int.Parse(val);
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// Raw画像ページ連動ページ設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <param name="linkPage">Raw画像ページ連動ページ</param>
        public void SetPageLinkPage(int infoNumber, int pageNumber, int linkPage)
        {
            // Written under Page{pageNumber}_LinkPage in the book's Raw section.
            this.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_LINKPAGE, pageNumber), linkPage.ToString());
        }
        /// <summary>
        /// 見開き編集画像ページ単位表示用分割横幅取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <returns>見開き編集画像ページ単位表示用分割横幅</returns>
        public int GetRawDivWidth(int infoNumber, int pageNumber)
        {
            string val = this.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_DIVWIDTH, pageNumber));
            if (true == (!string.IsNullOrEmpty(val)))
            {
                try
                {
                    // This per-page Page{n}_DivWidth key is separate from the section-level
                    // DivWidth key. Missing or unparsable values give 0.
                    return int.Parse(val);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// 見開き編集画像ページ単位表示用分割横幅設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <param name="width">見開き編集画像ページ単位表示用分割横幅</param>
        public void SetRawDivWidth(int infoNumber, int pageNumber, int width)
        {
            // The width is stored as a decimal string under the page-specific key.
            this.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_DIVWIDTH, pageNumber), width.ToString());
        }
        /// <summary>
        /// Raw画像ページ単位画像横幅取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <returns>Raw画像ページ単位画像横幅</returns>
        public int GetRawPageImgWidth(int infoNumber, int pageNumber)
        {
            string val = this.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_IMGWIDTH, pageNumber));
            if (true == (!string.IsNullOrEmpty(val)))
            {
                try
                {
                    // A missing, empty or non-integer width gives 0, so callers cannot tell a zero
                    // width from an absent one.
                    return int.Parse(val);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// Raw画像ページ単位画像横幅設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <param name="width">Raw画像ページ単位画像横幅</param>
        public void SetRawPageImgWidth(int infoNumber, int pageNumber, int width)
        {
            // Written as a decimal string under Page{pageNumber}_ImgWidth.
            this.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_IMGWIDTH, pageNumber), width.ToString());
        }
        /// <summary>
        /// Raw画像ページ単位画像高さ取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <returns>Raw画像ページ単位画像高さ</returns>
        public int GetRawPageImgHeight(int infoNumber, int pageNumber)
        {
            string val = this.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_IMGHEIGHT, pageNumber));
            if (true == (!string.IsNullOrEmpty(val)))
            {
                try
                {
                    // Same fallback as the width getter: a missing or unparsable height gives 0.
                    return int.Parse(val);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// Raw画像ページ単位画像高さ設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <param name="height">Raw画像ページ単位画像高さ</param>
        public void SetRawPageImgHeight(int infoNumber, int pageNumber, int height)
        {
            // Written as a decimal string under Page{pageNumber}_ImgHeight.
            this.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_IMGHEIGHT, pageNumber), height.ToString());
        }
        /// <summary>
        /// Raw画像ページ単位回転情報取得
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <returns>Raw画像ページ単位回転</returns>
        public int GetRawPageRotationAngle(int infoNumber, int pageNumber)
        {
            string val = this.WinIni.GetValue(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_ROTATIONANGLE, pageNumber));
            if (true == (!string.IsNullOrEmpty(val)))
            {
                try
                {
                    // A rotation of 0 looks the same as a missing or unparsable value, because
                    // both return 0. The value is returned as stored and is not normalised to any
                    // range.
                    return int.Parse(val);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// Raw画像ページ単位回転情報設定
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="pageNumber">Raw画像ページ№</param>
        /// <param name="rotationAngle">Raw画像ページ単位回転</param>
        public void SetRawPageRotationAngle(int infoNumber, int pageNumber, int rotationAngle)
        {
            // The angle is stored as given, so -90 is written as "-90".
            this.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), string.Format(KEYNAME_FORMAT_ROTATIONANGLE, pageNumber), rotationAngle.ToString());
        }
        /// <summary>
        /// Raw画像内ページ情報削除
        /// </summary>
        /// <param name="infoNumber">本№</param>
        /// <param name="rawpagenumber">Raw画像ページ№</param>
        public static void DeleteRawPageInfo(ScannerFileUtility ini, int infoNumber, int rawpagenumber)
        {
            // Prefix for one whole page: page 2 gives Page0002_, which matches Page0002_Img and
            // Page0002_FaceType but not Page0020_Img.
            string pageKey = string.Format("Page{0:D4}_", rawpagenumber);
            string[] keys = ini.WinIni.GetKeys(string.Format(SEC_FORMAT_RAW, infoNumber));
            // A missing or empty section is left untouched.
            if (keys != null && 0 < keys.Length)
            {
                List<string> keyList = new List<string>(keys);
                List<string> pageKeyList = keyList.FindAll(o => o.StartsWith(pageKey));
                if (pageKeyList != null)
                {
                    foreach (string key in pageKeyList)
                    {
                        // Each matching key is written with a null value in the ini passed in, not
                        // in this instance; that ini must be saved by the caller.
                        ini.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), key, null);
                    }
                }
            }
        }
        /// <summary>
        /// Raw画像情報更新フラグをクリアします。
        /// </summary>
        /// <param name="infoNumber">本№</param>
        public static void NormalizeRawPageInfo(ScannerFileUtility ini, int infoNumber)
        {
            // Writes a null value for Modify in the given ini's Raw section; Modify is the key
            // that IsModifiedImage reads.
            ini.WinIni.SetValueOnMemory(string.Format(SEC_FORMAT_RAW, infoNumber), KEYNAME_MODIFY, null);
        }
        #endregion
        /// <summary>
        /// iniファイルに書き込みます。
        /// </summary>
        public void Save()
        {
            // The Set methods above only call SetValueOnMemory, so this call is the step that
            // hands their values to WinIni.Save.
            this.WinIni.Save();
        }
    }

    #region 見開き編集情報クラス

    /// <summary>
    /// Raw画像№単位の情報↓
    /// </summary>
    internal class RawPageInfo
    {
        /// <summary>
        /// Result Mode
        /// </summary>
        public enum ResultModes
        {
            /// <summary>未設定</summary>
            Unset = 0,
            /// <summary>NOP</summary>
            None = 1,
            /// <summary>画像更新</summary>
            Update = 2,
            /// <summary>画像削除</summary>
            Delete = 3,
            /// <summary>未設定 (別名)</summary>
            Empty = Unset,
        }
        /// <summary>
        /// Raw画像№
        /// </summary>
        public int RawNumber { get; set; }
        /// <summary>
        /// Raw画像ページ№
        /// </summary>
        public int PageNumber { get; set; }
        /// <summary>
        /// Raw画像ページ連動ページ
        /// </summary>
        public int LinkPage { get; set; }
        /// <summary>
        /// 参照モード
        /// </summary>
        public ResultModes Result { get; set; }
        /// <summary>
        /// Raw画像ページファイルパス
        /// </summary>
        public string ImgPath { get; set; }
        /// <summary>
        ///流用できなかった取込画像かどうか true:流用できなかった
        /// </summary>
        public bool UnuseForCreatingPdf { get; set; }
    }
    #endregion
}
