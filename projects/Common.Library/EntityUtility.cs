/*
 * Manages the application's working tree under the roaming ApplicationData folder. It copies
 * imported images, documents and scanner result files into locations named by material GUID, and
 * builds absolute and relative paths into that tree. It also exports materials into a stack
 * folder: memos as RTF, copied files, rebuilt scanner data folders and an index XML. Paths written
 * into scanner ini files are stored relative to AppTempPath and joined back onto it, so every
 * helper that strips AppTempPath.Length assumes its input lies inside the tree. CreateStackFile
 * fills the StackFileExInfo that StoreMaterialFileName then reads, and it expects the image, files
 * and memo folders made by the CreateStackFile*Folder helpers. Most I/O failures are logged and
 * shown in a dialog, and the method then returns an empty string or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using Common.Library.Entity;
using Common.Library.Utility;
using log4net;
using Dorbetra.Common.Library;
using DataFormats = System.Windows.DataFormats;
using FlowDocument = System.Windows.Documents.FlowDocument;
using Image = System.Drawing.Image;

namespace Common.Library
{
    /// <summary>
    /// データアクセスユーティリティクラス
    /// </summary>
    public class EntityUtility
    {
        #region メンバ変数
        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>相対パス-作業フォルダ-画像ファイル作業フォルダ </summary>
        private static readonly string imagePath = @"image\";
        /// <summary>相対パス-作業フォルダ-メモ </summary>
        private static readonly string memoPath = @"memo\";
        /// <summary>相対パス-作業フォルダ-画像ファイル作業フォルダ </summary>
        private static readonly string filesPath = @"files\";
        /// <summary>相対パス-ScanResult.iniフォルダ-ラスタデータフォルダ </summary>
        private static readonly string rawsPath = "Raws";
        /// <summary>相対パス-作業フォルダ-ScanResult.iniフォルダ</summary>
        private static readonly string fileSsPath = "Ss";
        /// <summary>相対パス-作業フォルダ-画像ファイルScanResult.iniフォルダサフィックス</summary>
        private static readonly string imageSsPathSuffix = "_Ss";
        /// <summary>ScanResult.ini ファイル</summary>
        private static readonly string scanResultIni = "ScanResult.ini";
        /// <summary>キーワード情報データファイル </summary>
        private static readonly string ssKeywordIni = "Sskeyword.ini";
        /// <summary>BgImage 処理用 バイナリファイル名 </summary>
        private static readonly string ssDatFilename = "SsCorrection.dat";
        /// <summary>ラスタデータ ファイル名 </summary>
        private static readonly string ssRawFilename = "SsRawImage.raw";
        /// <summary>アプリケーションフォルダ </summary>
        private static readonly string appPath = "\\TELDANEX\\MagicDesktop\\";
        /// <summary>アプリケーション用プログラムデータフォルダパス</summary>
        private static readonly string programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + appPath;
        /// <summary>アウトプットファイル名 固定 </summary>
        private static readonly string RK2OUTPUT_XML_NAME = "OutputFiles.xml";
        /// <summary>
        /// Upper bounds, in WPF device-independent units, for an image embedded in a memo exported
        /// as RTF. Larger images are shrunk by one common factor, so their aspect ratio is kept.
        /// </summary>
        private static readonly double RTF_IMAGE_MAX_WIDTH = 700;
        /// <summary>
        /// Height cap paired with the width cap above. When both are exceeded, the smaller of the
        /// two ratios is used.
        /// </summary>
        private static readonly double RTF_IMAGE_MAX_HEIGHT = 1050;
        /// <summary>スタックファイル名</summary>
        private string outputStackFilename;
        /// <summary>OutputFiles.xml のファイルパス</summary>
        public string rk2XmlFilePath;
        /// <summary>OutputFiles.xml のフォルダパス</summary>
        public string rk2XmlDirecotryPath;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// データアクセスユーティリティクラスコンストラクタ
        /// </summary>
        public EntityUtility()
        {
            // The cast throws if another type is stored under this key. If the store yields null,
            // the next line throws a NullReferenceException.
            EntityConfig userconfig = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG);
            this.outputStackFilename = userconfig.OutputStackFilename;
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// アプリケーション作業フォルダパス(end with \)
        /// </summary>
        public static string AppTempPath { get { return programDataPath; } }
        /// <summary>
        /// 画像作業用フォルダパス
        /// </summary>
        public static string ImageTempPath { get { return AppTempPath + EntityUtility.imagePath; } }
        /// <summary>
        /// メモ作業用フォルダパス
        /// </summary>
        public static string MemopadTempPath { get { return AppTempPath + EntityUtility.memoPath; } }
        /// <summary>
        /// ファイル作業用フォルダパス
        /// </summary>
        public static string FileTempPath { get { return AppTempPath + EntityUtility.filesPath; } }
        /// <summary>
        /// ラスタデータ作業用フォルダパス
        /// </summary>
        public static string RawsPath { get { return AppTempPath + EntityUtility.rawsPath; } }
        #endregion

        #region パブリックメソッド

        /// <summary>
        /// アプリケーション作成画像ファイルフルパス取得
        /// </summary>
        /// <param name="orginalfilepath">変換元ファイルフルパス</param>
        /// <param name="isScaleDown">画像を縮小しているかどうか</param>
        /// <returns>各アプリケーションの作業ファイルパス</returns>
        public string GetNewImagePath(string orginalfilepath, EntityMaterial em, out bool isScaleDown)
        {
            // Copies the source image into ImageTempPath, named by the material's GUID plus the
            // source extension, and shrinks it first when it exceeds the configured MaxImageSize.
            // On an access or I/O error the user sees dialog E00031, and the method returns an
            // empty string with isScaleDown still false. Callers must therefore test for an empty
            // result. Any other exception is rethrown.
            string filepath = string.Empty;
            isScaleDown = false;
            try
            {
                string extension = IOHelper.GetExtensionString(orginalfilepath);
                // The image folder is created before the target path is used, so a first import on
                // a fresh profile still has a folder to write into.
                IOHelper.CreateFolderOfSetName(ImageTempPath);
                string path = ImageTempPath + em.GUID + extension;
                // The same MaxImageSize value is handed both to the size test and to Shrink.
                EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG) as EntityConfig;
                //画像がきわめて大きい？
                if (RawImageUtility.IsLargeImageBySize(orginalfilepath, config.MaxImageSize))
                {
                    // 画像の縮小保存処理
                    IOHelper.CheckDirectoryWritable(ImageTempPath);
                    RawImageUtility.Shrink(orginalfilepath, path, config.MaxImageSize);
                    // Set only after Shrink has returned, so a failure inside Shrink leaves the
                    // flag false.
                    isScaleDown = true;
                }
                else
                {
                    // Images under the limit are copied unchanged to the GUID path.
                    IOHelper.CopyFile(orginalfilepath, path, false);
                }

                // The path is assigned only after the copy or shrink has finished, which is why an
                // empty return means failure.
                filepath = path;
            }
            catch (UnauthorizedAccessException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                // The dialog callback only logs the OK press. The empty path is returned whatever
                // the user does.
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00031,
                    MDCommonDialog.DialogButtonType.OK,
                    ( result ) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00031]");
                        return;
                    },
                    null);
            }
            catch (IOException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00031,
                    MDCommonDialog.DialogButtonType.OK,
                    ( result ) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00031]");
                        return;
                    },
                    null);
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return filepath;
        }

        private void ShrinkImage()
        {
        }

        /// <summary>
        /// アプリケーション作成画像ファイルフルパス取得 サイズチェックしない
        /// </summary>
        /// <param name="orginalfilepath">変換元ファイルフルパス</param>
        /// <returns>各アプリケーションの作業ファイルパス</returns>
        public string GetNewImagePathNoCheck(string orginalfilepath)
        {
            // Performs the same copy as GetNewImagePath but with no size test or shrink. The name
            // comes from the GUID of a freshly created EntityMaterial, which is not returned, so
            // the caller learns only the path. Access and I/O errors show E00031 and return an
            // empty string.
            string filepath = string.Empty;
            EntityMaterial em = new EntityMaterial();
            try
            {
                string extension = IOHelper.GetExtensionString(orginalfilepath);
                IOHelper.CreateFolderOfSetName(ImageTempPath);
                string path = ImageTempPath + em.GUID + extension;
                IOHelper.CopyFile(orginalfilepath, path, false);
                filepath = path;
            }
            catch (UnauthorizedAccessException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00031,
                    MDCommonDialog.DialogButtonType.OK,
                    ( result ) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00031]");
                        return;
                    },
                    null);
            }
            catch (IOException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00031,
                    MDCommonDialog.DialogButtonType.OK,
                    ( result ) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00031]");
                        return;
                    },
                    null);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return filepath;
        }

        /// <summary>
        /// 対象フォルダ内のファイルを対象パスリストへ変換
        /// </summary>
        /// <param name="currentCount">現在記録が行われてる素材数</param>
        /// <param name="folderPath">対象フォルダ</param>
        /// <returns>素材保存先のフルパスのリスト</returns>
        public List<string> GetNewImageList(long currentCount, string folderPath)
        {
            // Keeps the files from GetSubFiles whose lowercased extension is bmp, png, jpg, jpeg,
            // rk2t or pdf and whose size is positive. It then accepts them in order until
            // currentCount plus the number already accepted reaches MaterialMax. Example:
            // currentCount 98, MaterialMax 100 and five valid files give two paths, then dialog
            // W00018 with the limit and an early return. The returned list holds the source paths
            // themselves, not copies.
            List<string> filepaths = new List<string>();
            // 素材最大数取得
            long materialMax = 0;

            // Config情報の取得に失敗した場合は、素材最大数＋1 とする
            EntityConfig userConfig = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG);
            // With no config, materialMax stays 0. The limit check below then fails on the first
            // file, so W00018 is shown and an empty list is returned.
            if(userConfig != null)
            {
                // コンフィグ情報から素材最大数を取得する
                materialMax = userConfig.MaterialMax;
            }
            
            // フォルダ存在チェック
            if (!IOHelper.ExistDirectory(folderPath))
            {
                string msg = "指定のフォルダは存在しませんでした。";
                logger.Error(msg);
                // A missing folder is only logged, with no dialog, and yields an empty list.
                return filepaths;
            }
            // 試行対象ファイル一覧取得
            List<string> paths = IOHelper.GetSubFiles(folderPath, true);
            // 新規ファイルパスリスト作成
            List<string> pathlist = new List<string>();
            //対処可能なファイルチェック
            foreach (string path in paths)
            {
                // ファイル存在チェック
                if (!IOHelper.ExistFile(path))
                {
                    string msg = "指定のファイルは存在しませんでした。[" + path + "]";
                    logger.Warn(msg);
                    continue;
                }
                // 拡張子取得
                string extension = IOHelper.GetExtensionString(path);
                // Files without an extension are skipped before lowercasing, so the comparisons
                // below only see a non-empty extension.
                if (extension == string.Empty)
                {
                    string msg = "拡張子が取得できません。[" + path + "]";
                    logger.Warn(msg);
                    continue;
                }
                // 拡張子判別
                extension = extension.ToLower();
                // 許容ファイル
                if (extension != ".bmp"
                    && extension != ".png"
                    && extension != ".jpg"
                    && extension != ".jpeg"
                    && extension != ".rk2t"
                    && extension != ".pdf")
                {
                    string msg = "拡張子がbmp,png,jpg,jpeg,rk2t,pdf以外です。[" + extension + "]";
                    logger.Warn(msg);
                    continue;
                }
                // ファイル存在チェックする
                long length = IOHelper.FileLength(path);
                // A negative length is treated as "size unknown". Such files, like empty ones
                // below, are skipped with an error log instead of ending the scan.
                if (length < 0)
                {
                    string msg = "ファイルサイズが取得できません。処理を中止します。[" + path + "]";
                    logger.Error(msg);
                    continue;
                }
                if (length == 0)
                {
                    string msg = "ファイルサイズが0バイトです。処理を中止します。[" + path + "]";
                    logger.Error(msg);
                    continue;
                }
                //OKであればファイルパスリストへ
                pathlist.Add(path);
            }
            //1件もファイルがない（現存するファイルパスを取得 = )
            if (pathlist.Count == 0)
            {
                //警告表示
                logger.Warn("処理できるファイルがありません。処理を中断します。");
                // Dialog E00017 tells the user that nothing in the folder was usable. The empty
                // list returned here is the same value a missing folder produces.
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00017,
                    MDCommonDialog.DialogButtonType.OK,
                    ( result ) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00017]");
                        return;
                    });
                return filepaths;
            }

            // 素材保存先のフルパスを取得していく
            foreach (string path in pathlist)
            {
                // 素材最大数チェック
                if (currentCount + filepaths.Count < materialMax)
                {
                    // 素材数がコンフィグの素材最大数未満の場合

                    logger.Debug("ファイルを取り込みます。:" + path);
                    // 拡張子取得
                    string extension = IOHelper.GetExtensionString(path);
                    // 許容ファイル
                    if (extension == ".bmp" ||
                        extension == ".png" ||
                        extension == ".jpg" ||
                        extension == ".jpeg")
                    {
                        // 保存先のフルパスを取得
                        filepaths.Add(path);
                    }
                    else
                    {
                        // 保存先のフルパスを取得
                        filepaths.Add(path);
                    }
                }
                else
                {
                    // 素材数がコンフィグの素材最大数以上の場合

                    string[] args = { materialMax.ToString() };

                    //警告表示
                    logger.Warn("処理できる素材最大数を超えました。処理を中断します。");
                    // Reached when currentCount plus the paths already accepted is at or above
                    // MaterialMax. The limit is passed as the dialog argument and the paths
                    // accepted so far are returned, so later files in the list are not included.
                    MDCommonDialog.ShowDialog(
                        MDCommonMessage.MessageType.W00018,
                        MDCommonDialog.DialogButtonType.OK,
                        (result) =>
                        {
                            logger.Info("OP:OKボタン押下 [W00018]");
                            return;
                        }, args);


                    return filepaths;
                }
            }
            // Every usable path fit under the limit. They are returned in the order GetSubFiles
            // listed them.
            return filepaths;
        }

        /// <summary>
        /// 保存先FlowDocumentを取得
        /// </summary>
        /// <param name="originalfilepath"></param>
        /// <returns></returns>
        public FlowDocument GetNewFlowDocument(string originalfilepath)
        {
            FlowDocument ret = new FlowDocument();
            return ret;
        }

        /// <summary>
        /// Paragraphを取得
        /// </summary>
        /// <returns></returns>
        public static Paragraph GetNewParagraph()
        {
            // Builds a one-run paragraph. The run carries the default TextElement font family and
            // the size of a new FontEntity as local values, so it does not inherit these from its
            // container.
            Run run = new Run();
            run.FontFamily = TextElement.FontFamilyProperty.DefaultMetadata.DefaultValue as FontFamily;
            run.FontSize = (new FontEntity()).Size;
            Paragraph ret = new Paragraph(run);
            return ret;
        }

        /// <summary>
        /// 保存先ファイルパス取得
        /// </summary>
        /// <param name="orginalfilepath"></param>
        /// <returns></returns>
        public string GetNewFilePath(string orginalfilepath)
        {
            // Uses a new EntityMaterial only for its GUID. The GUID is not handed back, so a
            // caller that needs it must use the overload that takes the entity.
            EntityMaterial em = new EntityMaterial();
            return this.GetNewFilePath(orginalfilepath, em);
        }

        /// <summary>
        /// Copies a file into its own folder, FileTempPath plus the GUID, named by the GUID plus
        /// the source extension. For GUID g and report.pdf the result is FileTempPath\g\g.pdf. Only
        /// access and I/O errors are caught: they show dialog E00050 with the source path and
        /// return an empty string.
        /// </summary>
        public string GetNewFilePath(string orginalfilepath, EntityMaterial em)
        {
            string filepath = string.Empty;
            // Declared outside the try so the error callbacks can see whether the folder was
            // created. If creating it threw, it stays null and nothing is deleted.
            DirectoryInfo di = null;
            try
            {
                string extension = IOHelper.GetExtensionString(orginalfilepath);
                di = IOHelper.CreateFolderOfSetName(FileTempPath + em.GUID);
                string path = Path.Combine(di.FullName, em.GUID + extension);
                IOHelper.CopyFile(orginalfilepath, path, false);
                filepath = path;
            }
            catch (UnauthorizedAccessException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.DialogButtonType buttontype = MDCommonDialog.DialogButtonType.OK;
                string message = MDCommonMessage.MessageType.E00050;
                MDCommonDialog.ShowDialog(
                    message,
                    buttontype,
                    ( result ) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00050]");
                        // 一時フォルダの削除
                        if (di != null) {
                            // The cleanup runs in the dialog's OK callback. It removes the GUID
                            // folder, together with any partial copy, when that callback runs.
                            IOHelper.DeleteLocalDirectory(di.FullName);
                        }
                        return;
                    }, new string[]{orginalfilepath});
            }
            catch (IOException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00050,
                    MDCommonDialog.DialogButtonType.OK,
                    ( result ) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00050]");
                        // 一時フォルダの削除
                        if (di != null) {
                            IOHelper.DeleteLocalDirectory(di.FullName);
                        }
                        return;
                    }, new string[]{orginalfilepath});
            }

            return filepath;
        }

        /// <summary>
        /// スキャナI/F で発行された作業フォルダパスから
        /// MagicDesktop で作成している名前のフォルダ名、パスを作成する。
        /// </summary>
        /// <param name="originalfilepath">ファイルパス</param>
        /// <param name="filenumber">(integer) ファイル番号</param>
        /// <param name="em">MagicDesktop で作成している名前のフォルダ名、パス</param>
        /// <param name="newfilepath">素材ファイルパス</param>
        /// <param name="rawId">ラスタデータID</param>
        /// <returns>スキャナI/F による作成</returns>
        public static string GetNewScanResultPath(string originalfilepath, int filenumber, EntityMaterial em, string newfilepath, out Raws rawId)
        {
            // Copies the scanner result ini for one file of a scan into the material's Ss folder.
            // It then rewrites the copy to describe only that file: file count 1, its path
            // relative to AppTempPath, its page count, optional keyword data and the raw book data
            // for its pages. The source ini is edited and saved in place first, so the copy starts
            // from the normalised and possibly raw-stripped content.
            ScannerFileUtility orgini = new ScannerFileUtility(originalfilepath);

            // 複製時にラスタデータを削除するために、パスワード付きかどうか確認する
            bool isPasswordPdf = false;
            // Only FILE materials are tested for a password. An IMAGE material loses its raw
            // information only when the user setting turns raw import off.
            if (em.MaterialType == EntityMaterial.MaterialTypes.FILE) {
                isPasswordPdf = PDFUtility.IsPasswordPdf( newfilepath );
            }

            // Config情報の取得
            EntityUserConfig userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG) as EntityUserConfig;
            // The user config is read with as, so a missing or differently typed entry leaves
            // userConfig null and this line throws.
            bool isImportRawData = userConfig.IsImportRawData;

            // パスワード付きだったら、または取込み設定画面の"ラスタデータを取り込む"がOFFなら~
            if (isPasswordPdf || isImportRawData == false) {
                // Raw information is stripped from the source ini before it is saved and copied,
                // so the copy is made from the stripped content.
                orgini.DeleteAllRawInfos();
            }
            orgini.Normalize();
            // Saving rewrites the original ini on disk. The copy below is taken from this saved
            // file.
            orgini.Save();

            //1.ファイルをコピーして保存（フォルダ作成も行う）
            string newinifilepath = EntityUtility.GetNewScannerFile(originalfilepath, null, em, EntityUtility.scanResultIni);

            //2.コピーしたファイルを配置して、パスを書き換えて保存
            ScannerFileUtility newini = new ScannerFileUtility(newinifilepath);
            // The copy now describes a single file at index 1, whatever index filenumber had in
            // the source scan.
            newini.SetFileCount(1);
            newini.SetFilePath(1, EntityUtility.GetRelativeSourceFilePath(newfilepath));
            // The page count is read with the original file index. When it is positive, it becomes
            // both the total and file 1's count; otherwise the copied values are left as they are.
            int pagecount = newini.GetFilePageCount(filenumber);
            if (pagecount > 0)
            {
                newini.SetTotalPageCount(pagecount);
                newini.SetFilePageCount(1, pagecount);
            }
            // The keyword path comes from the source ini. Keywords are carried over only when that
            // file exists; otherwise the copy's keyword path is cleared.
            string keywordpath = orgini.GetKeywordFilepath();
            string sskeywordfilepath = null;
            if (!string.IsNullOrEmpty(keywordpath) && IOHelper.ExistFile(keywordpath)) {
                sskeywordfilepath = EntityUtility.GetNewScannerFile(keywordpath, null, em, EntityUtility.ssKeywordIni);
                newini.SetKeywordFilepath(GetSsRelativeKeywordFilePath(sskeywordfilepath));
                ScannerFileUtility orgkwdini = new ScannerFileUtility(keywordpath, Encoding.Unicode);
                ScannerFileUtility newkwdini = new ScannerFileUtility(sskeywordfilepath, Encoding.Unicode);
                // Only the keywords of the original file index are taken, and they are stored
                // under index 1 to match the single-file layout of the new result ini.
                Dictionary<string, string> dict = orgkwdini.GetKeywordDictionary(filenumber);
                newkwdini.SetKeyword(1, dict);
                newkwdini.Save();
                // This flag on em is what later makes stack export copy the keyword file and mark
                // the XML entry.
                em.HasScanSnapKeywordData = true; // MagicDesktop独自追加
            }
            else {
                newini.SetKeywordFilepath(null);
            }
            // ラスタデータインフォ
            SetRawInfoAndCopyRawData(orgini, newini, filenumber, em, out rawId);
            // Saved after the raw pass because that pass also edits newini's book and page
            // entries.
            newini.Save();

            // Returns the absolute path of the copied ini. rawId is whatever the raw pass
            // produced, and null when no raw page fell inside the file's pages.
            return newinifilepath;
        }

        /// <summary>
        /// 原稿補正情報をコピーして設定する。
        /// ファイル情報設定済みが前提。
        /// </summary>
        /// <param name="orgini"></param>
        /// <param name="newini"></param>
        /// <param name="filenumber"></param>
        /// <param name="em"></param>
        /// <param name="raws"></param>
        private static void SetRawInfoAndCopyRawData(ScannerFileUtility orgini, ScannerFileUtility newini, int filenumber, EntityMaterial em, out Raws raws)
        {
            // Walks each raw book of the source ini and keeps only raw pages whose linked page
            // lies within the pages of file filenumber. Each book with a kept page gets a new
            // EntityMaterial, whose GUID names its folder under the material's Raws folder. The
            // book's .raw, .dat and page images are copied there. Pages outside the range are
            // removed from newini and the book's page count lowered. Example: start page 5 and 3
            // pages give the range 5 to 7.
            raws = null;
            int mcount = orgini.GetBookInfoCount();
            // Counts books that had a matching page, so a kept book's index in the page-link write
            // is its position among kept books, starting at 1.
            int numberOfmBooks = 1;
            EntityMaterial entity = null;

            for (int mnum = 1; mnum <= mcount; mnum++)
            {
                // ドキュメント開始ページと終了ページの計算
                int startpage = orgini.GetStartPage(filenumber);
                int pagecount = orgini.GetFilePageCount(filenumber);
                // endpage is inclusive: start page 5 with 3 pages gives 5 + 3 - 1 = 7.
                int endpage = startpage + pagecount - 1;
                int rpcount = orgini.GetRawPageCount(mnum);
                bool isFirstRawPage = false;
                bool isTargetBook = false;
                string rawDirPath = null;

                // Reset for each book, so each book with matching pages gets its own GUID and
                // therefore its own raws subfolder.
                entity = null;
                // ページ数分ループ
                for (int rpnum = 1; rpnum <= rpcount; rpnum++)
                {
                    // 該当ラスタデータページ
                    int pagelink = orgini.GetPageLinkPage(mnum, rpnum);
                    if (startpage <= pagelink && pagelink <= endpage)
                    {
                        if (entity == null) {
                            // Only this entity's GUID and MaterialType are used. The GUID names
                            // the folder and becomes the ID recorded in raws.
                            entity = new EntityMaterial();
                            entity.MaterialType = em.MaterialType;
                        }
                        // The .raw and .dat files, the RawID entry and the page relink are handled
                        // once per book, on its first matching page. For example, a page linked to
                        // 6 in the range 5 to 7 is relinked to 6 - 5 + 1 = 2. Later matching pages
                        // only copy their page image.
                        if (!isFirstRawPage)
                        {
                            // 該当ラスタデータブック
                            isFirstRawPage = true;
                            isTargetBook = true;
                            // Save raw data to ss folder.
                            string rawFilename = null;
                            string datFilename = null;
                            // --- .raw
                            string orgRawFilepath = orgini.GetRawFilePath(mnum);
                            if (!string.IsNullOrEmpty(orgRawFilepath) && IOHelper.ExistFile(orgRawFilepath))
                            {
                                // 新規Sサフォルダの作成
                                rawDirPath = GetRawAbsoluteStorePath(em, entity);
                                // With bookcorrect true the copy goes into rawDirPath. The ini
                                // records its path relative to AppTempPath.
                                rawFilename = EntityUtility.GetNewScannerFile(orgRawFilepath, rawDirPath, em, EntityUtility.ssRawFilename, true);
                                newini.SetRawFilePath(mnum, GetRawRelativeFilePath(em, rawFilename));
                            }
                            // --- .dat
                            string orgDatFilepath = orgini.GetDatFilePath(mnum);
                            if (!string.IsNullOrEmpty(orgDatFilepath) && IOHelper.ExistFile(orgDatFilepath))
                            {
                                // 新規Sサフォルダの作成
                                rawDirPath = GetRawAbsoluteStorePath(em, entity);
                                datFilename = EntityUtility.GetNewScannerFile(orgDatFilepath, rawDirPath, em, EntityUtility.ssDatFilename, true);
                                newini.SetDatFilePath(mnum, GetRawRelativeFilePath(em, datFilename));
                            }
                            // EntityMaterial にレスタデータ情報を追加する
                            if (raws == null) {
                                // raws is created lazily, so it stays null unless at least one
                                // page matched in some book.
                                raws = new Raws();
                            }
                            // The stored Path is relative, for example image\g_Ss\Raws\r for an
                            // image. GetCorrectionPath later joins it back onto AppTempPath.
                            raws.RawIDList.Add(new RawID() { Id = entity.GUID, Path = GetRawRelativeStorePath(em, entity) });
                            // 該当ラスタデータブックID
                            // ページ再計算
                            newini.SetPageLinkPage(numberOfmBooks, rpnum, pagelink - startpage + 1);
                        }
                        // ラスタデータページ画像
                        string orgPageImg = orgini.GetRawPageImg(mnum, rpnum);
                        rawDirPath = GetRawAbsoluteStorePath(em, entity);
                        // Page images are named by the raw GUID, an underscore and the page number
                        // plus the source extension, for example r_3.jpg for raw page 3. Pages of
                        // one book therefore never collide in its folder.
                        string imgFilename = EntityUtility.GetNewScannerFile(orgPageImg, rawDirPath, em, string.Format("{0}_{1}{2}", entity.GUID, rpnum, Path.GetExtension(orgPageImg)), true);
                        newini.SetRawPageImg(mnum, rpnum, GetRawRelativeFilePath(em, imgFilename));
                    }
                    else
                    {
                        // 該当ラスタデータページではない場合
                        // 該当ラスタデータページ情報削除
                        TeldanexSsBookIniFileUtility.DeleteRawPageInfo(newini, mnum, rpnum);
                        // ラスタデータブック内ページ枚数を更新
                        newini.SetRawPageCount(mnum, newini.GetRawPageCount(mnum) - 1);
                    }
                }
                // Only books that contributed at least one page advance the counter.
                if (isTargetBook) {
                    numberOfmBooks++;
                }
              }
            // Normalize runs once, after all books have been processed and their pages deleted and
            // counts lowered.
            newini.Normalize();
        }

        /// <summary>
        /// ファイル情報設定済みが前提
        /// </summary>
        /// <param name="originalfilepath"></param>
        /// <param name="rawsdirpath"></param>
        /// <param name="em"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static string GetNewScannerFile(string originalfilepath, string rawsdirpath, EntityMaterial em, string filename, bool bookcorrect = false)
        {
            // Copies one scanner file into the material's tree under the given name. With
            // bookcorrect it goes into rawsdirpath; otherwise it goes into GetSsPath(em). The
            // folder is created first in both cases. IMAGE and FILE take the same steps. Any other
            // MaterialType leaves dirinfo null, copies nothing and returns an empty string. Access
            // and I/O errors show E00031 and also return an empty string.
            string newfilepath = string.Empty;
            try
            {
                DirectoryInfo dirinfo = null;
                string path = null;

                switch (em.MaterialType)
                {
                    case EntityMaterial.MaterialTypes.IMAGE:
                        if (bookcorrect) {
                            dirinfo = IOHelper.CreateFolderOfSetName(rawsdirpath);
                            path = Path.Combine(rawsdirpath, filename);
                        } else {
                            dirinfo = IOHelper.CreateFolderOfSetName(GetSsPath(em));
                            path = Path.Combine(dirinfo.FullName, filename);
                        }
                        break;
                    case EntityMaterial.MaterialTypes.FILE:
                        if (bookcorrect) {
                            dirinfo = IOHelper.CreateFolderOfSetName(rawsdirpath);
                            path = Path.Combine(rawsdirpath, filename);
                        } else {
                            dirinfo = IOHelper.CreateFolderOfSetName(GetSsPath(em));
                            path = Path.Combine(dirinfo.FullName, filename);
                        }
                        break;
                    default:
                        break;
                }

                if (dirinfo != null) {
                    IOHelper.CopyFile(originalfilepath, path, false);
                    newfilepath = path;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00031,
                    MDCommonDialog.DialogButtonType.OK,
                    (result) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00031]");
                        return;
                    },
                    null);
            }
            catch (IOException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00031,
                    MDCommonDialog.DialogButtonType.OK,
                    (result) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00031]");
                        return;
                    },
                    null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return newfilepath;
        }

        /// <summary>
        /// 指定されたエンティティーに保存されているソースファイルへのファイルパスを取得します。
        /// ファイル拡張子まで取得できます。
        /// </summary>
        /// <param name="entity">素材情報エンティティー</param>
        /// <returns>素材情報エンティティーで定義されているソースファイルのファイルパス</returns>
        /// <exception cref="ArgumentException">指定された素材情報エンティティーにより管理されるMaterialTypeは非対応です。</exception>
        public static string GetSourceFilePath(EntityMaterial entity)
        {
            // IMAGE files sit directly in ImageTempPath and FILE files in FileTempPath\GUID. Any
            // other type, MEMO included, throws ArgumentException.
            switch (entity.MaterialType)
            {
                case EntityMaterial.MaterialTypes.IMAGE:
                    return Path.Combine(GetSourceFolderPath(entity), entity.ImageFilename);
                case EntityMaterial.MaterialTypes.FILE:
                    return Path.Combine(GetSourceFolderPath(entity), entity.FileFilename);
                default:
                    break;
            }
            throw new ArgumentException("The specified MaterialType is not supported");
        }

        /// <summary>
        /// MagicDesktop内での絶対パスから相対パスを作る。
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static string GetRelativeSourceFilePath(string filepath)
        {
            // Strips the AppTempPath prefix by length without checking that it is there:
            // AppTempPath + files\g\g.pdf becomes files\g\g.pdf. A string shorter than the prefix
            // throws ArgumentOutOfRangeException, so the input must lie inside the working tree.
            return filepath.Substring(AppTempPath.Length);
        }

        /// <summary>
        /// 指定されたエンティティーに保存されているSskeyword.iniへのファイルパスを取得します。
        /// キーワード読み込み時のみ、設定されます。
        /// </summary>
        /// <param name="entity">素材情報エンティティー</param>
        /// <returns>素材情報エンティティーで定義されているSskeyword.iniのファイルパス</returns>
        public static string GetSsKeywordPath( EntityMaterial entity )
        {
            // The keyword file sits beside ScanResult.ini in the same Ss folder.
            return Path.Combine( GetSsPath( entity ), EntityUtility.ssKeywordIni );
        }

        /// <summary>
        /// 指定されたエンティティーに保存されているScanResult.iniへのファイルパスを取得します。
        /// </summary>
        /// <param name="entity">素材情報エンティティー</param>
        /// <returns>素材情報エンティティーで定義されているScanResult.iniのファイルパス</returns>
        public static string GetSsPath(EntityMaterial entity)
        {
            // For GUID g this is ImageTempPath\g_Ss for an image and FileTempPath\g\Ss for a file.
            // Images share one folder, so the GUID suffix keeps their Ss folders apart, while each
            // file already has its own GUID folder.
            switch (entity.MaterialType)
            {
                case EntityMaterial.MaterialTypes.IMAGE:
                    return Path.Combine(ImageTempPath, GetSsRelativePath(entity));
                case EntityMaterial.MaterialTypes.FILE:
                    return Path.Combine(FileTempPath, entity.GUID, GetSsRelativePath(entity));
                default:
                    break;
            }
            throw new ArgumentException("The specified MaterialType is not supported");
        }

        /// <summary>
        /// 指定されたエンティティーに保存されているScanResult.iniの
        /// 置かれるディレクトリへのファイルパスを取得します。
        /// </summary>
        /// <param name="entity">素材情報エンティティー</param>
        /// <returns>素材情報エンティティーで定義されているS's'フォルダのS'サフィックス</returns>
        private static string GetSsRelativePath(EntityMaterial entity)
        {
            // Returns only the last folder name (g_Ss or Ss), so callers must join it to the right
            // parent: ImageTempPath for images, FileTempPath\g for files.
            switch (entity.MaterialType)
            {
                case EntityMaterial.MaterialTypes.IMAGE:
                    return entity.GUID + EntityUtility.imageSsPathSuffix;
                case EntityMaterial.MaterialTypes.FILE:
                    return EntityUtility.fileSsPath;
                default:
                    break;
            }
            throw new ArgumentException(string.Format("The specified MaterialType{0} is not supported", entity.MaterialType));
        }

        /// <summary>
        /// 指定されたエンティティーに保存されているScanResult.iniへのファイルパスを取得します。
        /// キーワード読み込み時のみ、設定されます。
        /// </summary>
        /// <param name="filepath">素材情報エンティティー</param>
        /// <returns>素材情報エンティティーで定義されているScanResult.iniのファイルパス</returns>
        private static string GetSsRelativeKeywordFilePath(string filepath)
        {
            // Performs the same prefix strip as GetRelativeSourceFilePath, so the keyword path
            // written into the ini is relative to AppTempPath.
            return filepath.Substring(AppTempPath.Length);
        }

        /// <summary>
        /// 指定されたエンティティーに保存されているBookCorrectionファイル名を取得します。
        /// ファイル名配列で返します。。
        /// </summary>
        /// <param name="entity">素材情報エンティティー</param>
        /// <returns>素材情報エンティティーで定義されているBookCorrectionファイル名の配列</returns>
        public static string[] GetCorrectionPath(EntityMaterial entity )
        {
            // Returns null, not an empty array, when there is no raw data, so callers must check
            // for null.
            if (entity.RawList == null || entity.RawList.RawCount == 0) {
                return null;
            }

            // Builds two entries per raw ID, the .raw file then the .dat file. With two IDs the
            // result is raw0, dat0, raw1, dat1, each being AppTempPath joined with the stored
            // relative folder and the fixed file name.
            string[] ret = new string[entity.RawList.RawCount * 2];
            int retIndex = 0;
            List<RawID> rawList = entity.RawList.RawIDList;
            for (int i = 0; i < entity.RawList.RawCount; i++) {
                ret[retIndex++] = Path.Combine(AppTempPath, rawList[i].Path, EntityUtility.ssRawFilename);
                ret[retIndex++] = Path.Combine(AppTempPath, rawList[i].Path, EntityUtility.ssDatFilename);
            }
            return ret;
        }

        /// <summary>
        /// ファイルパスから相対パスを作る。
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private static string GetRawRelativeFilePath(EntityMaterial entity, string filepath)
        {
            // Produces the relative form used in ini files. GetRawAbsoluteFilePath(entity,
            // relativepath) reverses it by joining the result onto AppTempPath.
            return filepath.Substring(AppTempPath.Length);
        }

        /// <summary>
        /// rawsフォルダの相対パスから絶対パスを作る。
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="relativepath"></param>
        /// <returns></returns>
        public static string GetRawAbsoluteFilePath(EntityMaterial entity, string relativepath)
        {
            // Path.Combine returns the second argument when it is rooted, so an absolute path
            // passed here comes back unchanged.
            return Path.Combine(AppTempPath, relativepath);
        }

        /// <summary>
        /// Returns the absolute folder for one raw book: ImageTempPath\g_Ss\Raws\r for an image or
        /// FileTempPath\g\Ss\Raws\r for a file. Here g is the material GUID and r the GUID of
        /// entityForRaw. Returns null for other types.
        /// </summary>
        private static string GetRawAbsoluteStorePath(EntityMaterial entity, EntityMaterial entityForRaw)
        {
            switch (entity.MaterialType)
            {
                case EntityMaterial.MaterialTypes.IMAGE:
                    return Path.Combine(ImageTempPath, entity.GUID + EntityUtility.imageSsPathSuffix, EntityUtility.rawsPath, entityForRaw.GUID);
                case EntityMaterial.MaterialTypes.FILE:
                    return Path.Combine(FileTempPath, entity.GUID, EntityUtility.fileSsPath, EntityUtility.rawsPath, entityForRaw.GUID);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// rawフォルダの絶対パスを作る。
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="rawid"></param>
        /// <returns></returns>
        public static string GetRawAbsoluteStorePath(EntityMaterial entity, string rawid)
        {
            // Uses the same layout as the private overload but takes the raw ID as a string, the
            // form stored in RawID.Id.
            switch (entity.MaterialType)
            {
                case EntityMaterial.MaterialTypes.IMAGE:
                    return Path.Combine(ImageTempPath, entity.GUID + EntityUtility.imageSsPathSuffix, EntityUtility.rawsPath, rawid);
                case EntityMaterial.MaterialTypes.FILE:
                    return Path.Combine(FileTempPath, entity.GUID, EntityUtility.fileSsPath, EntityUtility.rawsPath, rawid);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// ファイル名を指定してファイルパスを作る。
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="rawid"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetRawAbsoluteFilePath(EntityMaterial entity, string rawid, string filename)
        {
            // Adds a file name to the folder that GetRawAbsoluteStorePath builds, for example
            // ImageTempPath\g_Ss\Raws\r\SsRawImage.raw.
            switch (entity.MaterialType)
            {
                case EntityMaterial.MaterialTypes.IMAGE:
                    return Path.Combine(ImageTempPath, entity.GUID + EntityUtility.imageSsPathSuffix, EntityUtility.rawsPath, rawid, filename);
                case EntityMaterial.MaterialTypes.FILE:
                    return Path.Combine(FileTempPath, entity.GUID, EntityUtility.fileSsPath, EntityUtility.rawsPath, rawid, filename);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Relative form of the raw folder, starting at the image\ or files\ folder name. Joining
        /// it onto AppTempPath gives the same folder as the absolute overloads.
        /// </summary>
        public static string GetRawRelativeStorePath(EntityMaterial entity, EntityMaterial entityForRaw)
        {
            switch (entity.MaterialType)
            {
                case EntityMaterial.MaterialTypes.IMAGE:
                    return Path.Combine(EntityUtility.imagePath, entity.GUID + EntityUtility.imageSsPathSuffix, EntityUtility.rawsPath, entityForRaw.GUID);
                case EntityMaterial.MaterialTypes.FILE:
                    return Path.Combine(EntityUtility.filesPath, entity.GUID, EntityUtility.fileSsPath, EntityUtility.rawsPath, entityForRaw.GUID);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// 対象のつくるのフォルダパスを取得
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        private static string GetSourceFolderPath(EntityMaterial material)
        {
            // Unlike GetSsPath, this also handles MEMO, which maps to MemopadTempPath. STACK and
            // any other type throw ArgumentException.
            string result="";
            switch ( material.MaterialType ) {
                case EntityMaterial.MaterialTypes.FILE:
                    result =  Path.Combine(FileTempPath, material.GUID);
                    break;
                case EntityMaterial.MaterialTypes.IMAGE:
                    result = ImageTempPath;
                    break;
                case EntityMaterial.MaterialTypes.MEMO:
                    result = MemopadTempPath;
                    break;
                default:
                    throw new ArgumentException( "The specified MaterialType is not supported" );
            }
            return result;}

        /// <summary>
        /// 対象の素材ファイルのScanResult.iniファイルの存在判定
        /// </summary>
        public static string GetScanResultIniPath(EntityMaterial material)
        {
            // For GUID g this is ImageTempPath\g_Ss\ScanResult.ini or
            // FileTempPath\g\Ss\ScanResult.ini. A MEMO passes the folder lookup but throws in
            // GetSsRelativePath, so every type except IMAGE and FILE throws here.
            return Path.Combine(GetSourceFolderPath(material), GetSsRelativePath(material), EntityUtility.scanResultIni);
        }

        /// <summary>
        /// 対象の素材ファイルのS'フォルダ
        /// </summary>
        public static string GetImageSsPath(string guid)
        {
            // Builds the same g_Ss name that GetSsRelativePath uses for images, from a bare GUID
            // string.
            return guid + EntityUtility.imageSsPathSuffix;
        }

        /// <summary>
        /// スタック情報から素材情報リストを取得
        /// </summary>
        /// <param name="stackGUID"></param>
        /// <param name="listMaterial"></param>
        /// <param name="execMaterial"></param>
        public static void GetStackFiles(string stackGUID, List<EntityMaterial> listMaterial, List<EntityMaterial> execMaterial)
        {
            //スタックファイルの検索
            var retsearch = listMaterial.Where(Material => ((Material.GUID == stackGUID) && (Material.MaterialType == EntityMaterial.MaterialTypes.STACK)));
            // Resolves the member IDs of the stack with this GUID into materials and appends them
            // to execMaterial in member order. IDs not found are logged and skipped. Members that
            // are themselves stacks or stack dummies are skipped, so nested stacks are not
            // expanded. If several STACK entries share the GUID, the members of each are appended,
            // so duplicates can occur.
            if (retsearch.Count() > 0)
            {
                foreach (EntityMaterial search in retsearch)
                {
                    //スタック情報から素材情報を取得
                    foreach (string materialID in search.MaterialList.MaterialID)
                    {
                        // Looks up by exact, case-sensitive GUID match and takes the first
                        // material with that GUID.
                        var ret = listMaterial.Where(material => string.Equals(material.GUID, materialID)).FirstOrDefault();
                        if (ret == null)
                        {
                            logger.Warn("スタックファイル出力時にスタックファイルのマテリアルが見つかりませんでした。");
                            continue;
                        }
                        else if (ret.MaterialType == EntityMaterial.MaterialTypes.STACK || ret.MaterialType == EntityMaterial.MaterialTypes.Stack_DUMMY)
                        {
                            continue;
                        }
                        else
                        {
                            execMaterial.Add(ret);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// スタックファイル作成用の作業フォルダを作る
        /// </summary>
        /// <returns></returns>
        public static DirectoryInfo CreateStackFileFolder()
        {
            // フォルダダイアログの初期値になるフォルダを指定する
            LastDirectoryFile.Instance().SetDirectory(IOHelper.GetWorkPathForMDDataAccess());
            // 作業フォルダパス作成
            return IOHelper.CreateTempFolderForMDDataAccess();
        }

        /// <summary>
        /// スタックファイル作成用の画像フォルダを作る
        /// </summary>
        /// <param name="dirInfo"></param>
        /// <returns></returns>
        public static DirectoryInfo CreateStackFileImageFolder(DirectoryInfo dirInfo)
        {
            // フォルダダイアログの初期値になるフォルダを指定する
            LastDirectoryFile.Instance().SetDirectory(dirInfo.FullName);
            // The image, files and memo helpers each create one subfolder of the stack work
            // folder. Each also records the work folder as the folder dialog's starting directory.
            return IOHelper.CreateFolderOfSetName(Path.Combine(dirInfo.FullName, imagePath));
        }

        /// <summary>
        /// スタックファイル作成用のファイルフォルダを作る
        /// </summary>
        /// <param name="dirInfo"></param>
        /// <returns></returns>
        public static DirectoryInfo CreateStackFileFilesFolder(DirectoryInfo dirInfo)
        {
            // フォルダダイアログの初期値になるフォルダを指定する
            LastDirectoryFile.Instance().SetDirectory(dirInfo.FullName);
            return IOHelper.CreateFolderOfSetName(Path.Combine(dirInfo.FullName, filesPath));
        }

        /// <summary>
        /// スタックファイル作成用のメモフォルダを作る
        /// </summary>
        /// <param name="dirInfo"></param>
        /// <returns></returns>
        public static DirectoryInfo CreateStackFileMemoFolder(DirectoryInfo dirInfo)
        {
            // フォルダダイアログの初期値になるフォルダを指定する
            LastDirectoryFile.Instance().SetDirectory(dirInfo.FullName);
            return IOHelper.CreateFolderOfSetName(Path.Combine(dirInfo.FullName, memoPath));
        }

        /// <summary>
        /// スタックファイルtempファイルパスを指定（RK2OUTPUT_XML_NAMEファイル）
        /// </summary>
        /// <returns></returns>
        public string PrepareRk2XmlFileName()
        {
            // 作業フォルダパス作成
            rk2XmlDirecotryPath = IOHelper.CreateTempFolderNameForMDDataAccess().FullName;

            // OutputFile.xml の絶対フルパス
            rk2XmlFilePath = Path.Combine(rk2XmlDirecotryPath, EntityUtility.RK2OUTPUT_XML_NAME);

            // Sets both public fields on this instance and returns the file path. The XML file
            // itself is not written here, so rk2XmlFilePath and rk2XmlDirecotryPath hold values
            // only after this call.
            return this.rk2XmlFilePath;
        }

        /// <summary>
        /// スタックファイル OutputFile.xml を作成
        /// </summary>
        /// <param name="targetFiles"></param>
        /// <param name="targetExInfo"></param>
        /// <param name="title"></param>
        /// <param name="directoryPath"></param>
        public static string CreateRk2SmartXml(List<string> targetFiles, List<EntityOutputStackfile.MaterialExInfo> targetExInfo, string title, string directoryPath)
        {
            // Writes an index XML into directoryPath: a root element holding a files element. That
            // element contains first an impinfo element with the title, then one file element per
            // entry of targetFiles, in order. targetExInfo is read at the same index, so it needs
            // at least as many entries as targetFiles, or ElementAt throws. Returns the saved
            // path, directoryPath joined with OutputFiles.xml; an existing file there is replaced.
            string ret = string.Empty;
            LastDirectoryFile.Instance().SetDirectory(directoryPath);
#region XML
            // Every element name is qualified with this namespace, so lookups such as the files
            // search below must also use ns.
            XNamespace ns = "http://www.teldanex.co.jp/raku2/";
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                                                                new XElement(ns + "root",
                                                        new XElement(ns + "files")));
            // Picks the single files element just created; all later children go under it.
            XElement filelist = doc.Descendants(ns + "files").Select((p) => p).First();
            // The impinfo element is added before any file element, so it is always the first
            // child of files.
            XElement impinfo = new XElement(ns + "impinfo",new XElement(ns + "idx", title));
            filelist.Add(impinfo);
            int targetFileIdx;
            for (targetFileIdx = 0; targetFileIdx < targetFiles.Count; targetFileIdx++)
            {
                string file = targetFiles.ElementAt(targetFileIdx);
                EntityOutputStackfile.MaterialExInfo info = targetExInfo.ElementAt(targetFileIdx);
                XElement f = new XElement(ns + "file", file);
                if (!string.IsNullOrEmpty(info.title)) {
                    f.SetAttributeValue("title", info.title);
                }
                // Flag attributes are written only when true, so a missing attribute means false.
                if (info.hasScanSnapKeywordData) {
                    f.SetAttributeValue("sskeywordinfo", info.hasScanSnapKeywordData);
                }
                if (info.hasScanSnapRawData) {
                    f.SetAttributeValue("ssbookinfo", info.hasScanSnapRawData);
                }
                // ssinfopath points at the material's copied ScanResult.ini, relative to the stack
                // folder. A .pdf, compared case-insensitively, gets files\ plus resultIniDir;
                // anything else gets image\ plus it, for example image\g.marge\ScanResult.ini.
                if (info.hasScanSnapKeywordData || info.hasScanSnapRawData) {
                    // ファイル名の拡張子チェック
                    if ( Path.GetExtension(file).Equals( ".pdf", StringComparison.CurrentCultureIgnoreCase ) ) {
                        f.SetAttributeValue("ssinfopath", EntityUtility.filesPath + info.resultIniDir + @"\" + EntityUtility.scanResultIni);
                    }
                    else {
                        f.SetAttributeValue("ssinfopath", EntityUtility.imagePath + info.resultIniDir + @"\" + EntityUtility.scanResultIni);
                    }
                }
                filelist.Add(f);
            }

            ret = Path.Combine(directoryPath, EntityUtility.RK2OUTPUT_XML_NAME);
            doc.Save(ret);

            // 代替え経路
            using (StreamReader readfile = IOHelper.OpenStreamReader(ret)) {

            }
#endregion
            return ret;
        }

        /// <summary>
        /// スタック情報取得
        /// </summary>
        /// <param name="stackGUID"></param>
        /// <param name="listMaterial"></param>
        /// <returns></returns>
        public static DateTime GetStackfileCreateDate(string stackGUID, List<EntityMaterial> listMaterial)
        {
            //スタックファイルの検索
            var retsearch = listMaterial.Where(Material => ((Material.GUID == stackGUID) && (Material.MaterialType == EntityMaterial.MaterialTypes.STACK)));
            // Returns the CreateDate of the first STACK with this GUID, or the current time when
            // none matches, so a missing stack is not reported as an error.
            if (retsearch.Count() > 0)
            {
                foreach (EntityMaterial search in retsearch) {
                    return search.CreateDate;
                }
            }
            return DateTime.Now;
        }
        /// <summary>
        /// タイトル取得
        /// </summary>
        /// <param name="guid">保存用素材情報Guid</param>
        /// <param name="listMaterial">保存用素材情報リスト</param>
        /// <returns>タイトル文字列</returns>
        public static string GetTitle(string guid, List<EntityMaterial> listMaterial)
        {
            //スタックファイルの検索
            var retsearch =
                listMaterial.Where(Material => (Material.GUID == guid));
            // Returns the TitleString of the first material of any type with this GUID, or an
            // empty string.
            if (retsearch.Count() > 0) {
                foreach (EntityMaterial search in retsearch) {
                    return search.TitleString;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// メモをRTFに変換して、それを出力する。
        /// </summary>
        /// <param name="option"></param>
        public static string CreateRtf(RtfEntity option)
        {
            // Only MEMO materials are exported; any other type returns null without writing.
            // Before saving, the document font is cleared, lone line feeds in runs become U+2028
            // and large images are scaled down. Only the font is restored afterwards, so the text
            // and image-size changes remain in the caller's FlowDocument.
            if (option.Entity.MaterialType == EntityMaterial.MaterialTypes.MEMO)
            {
                logger.Info("MEMO to RTF");

                string filepath = FileUtility.GetUniquePath(option.OutDirInfo, option.Filename, ".mdrt");
                logger.Debug("export = " + option.OutDirInfo.FullName);

                // 出力前にブロックエレメント内のインラインフォント名を空にしておく
                // 出力したRtfファイル内にフォント名が設定されてると、別PCに持っていったときにフォント名に入っている文字を表現できないことがある
                FlowDocument doc = option.MemoObject;
                FontFamily orgDocFontFamily = doc.FontFamily;
                // An empty FontFamily is set on the document for the save. The original is kept in
                // orgDocFontFamily and put back once the RTF is written.
                doc.FontFamily = new FontFamily();

                // メモパッドの改行の扱いはRtfでは'\n'は動作せず'\u2028'である。
                // ので、すべての'\n'を'\u2028'に置き換える必要がある
                Regex regex = new Regex("(?<!\r)\n");
                // The lookbehind matches a line feed only when no carriage return precedes it, so
                // CRLF pairs stay as they are. A run a LF b becomes a, U+2028, b, while a CR LF b
                // is unchanged. Only runs directly inside top-level paragraphs are visited.
                for (int bIndex = 0; bIndex < doc.Blocks.Count(); bIndex++)
                {
                    if (doc.Blocks.ElementAt(bIndex) is Paragraph)
                    {
                        Paragraph p = (Paragraph)doc.Blocks.ElementAt(bIndex);
                        InlineCollection ic = p.Inlines;
                        for (int iIndex = 0; iIndex < ic.Count(); iIndex++)
                        {
                            Inline i = (ic.ElementAt(iIndex));
                            if (i is Run)
                            {
                                Run r = (Run)i;
                                r.Text = regex.Replace(r.Text, "\u2028");
                            }
                        }
                    }
                }

                using (FileStream stream = IOHelper.OpenFileStream(filepath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    foreach (System.Windows.Documents.Block block in doc.Blocks)
                    {
                        if (block is System.Windows.Documents.Paragraph)
                        {
                            foreach (System.Windows.Documents.Inline Inline in ((System.Windows.Documents.Paragraph)block).Inlines)
                            {
                                //Run
                                System.Type type = Inline.GetType();
                                // Runs need nothing here. Only an InlineUIContainer whose child is
                                // exactly an Image is resized.
                                if (type == typeof(System.Windows.Documents.Run))
                                {
                                }
                                else if (type == typeof(System.Windows.Documents.InlineUIContainer))
                                {
                                    System.Windows.Documents.InlineUIContainer inlineUI = (System.Windows.Documents.InlineUIContainer)Inline;
                                    if (inlineUI.Child.GetType() == typeof(System.Windows.Controls.Image))
                                    {
                                        FrameworkElement img = inlineUI.Child as FrameworkElement;
                                        // One factor for both sides keeps the aspect ratio. For
                                        // 1400 by 1050 the factor is 700/1400 = 0.5, giving 700 by
                                        // 525. For 1000 by 3000 the width gives 0.7, then
                                        // 1050/3000 = 0.35 is smaller and wins, giving 350 by
                                        // 1050.
                                        double scale = 1;
                                        if (img.Width > RTF_IMAGE_MAX_WIDTH)
                                        {
                                            scale = RTF_IMAGE_MAX_WIDTH / img.Width;
                                        }
                                        if (img.Height > RTF_IMAGE_MAX_HEIGHT)
                                        {
                                            scale = (scale > (RTF_IMAGE_MAX_HEIGHT / img.Height))
                                                ? (RTF_IMAGE_MAX_HEIGHT / img.Height)
                                                : (scale);
                                        }
                                        // Sizes are floored, so a scaled side never exceeds its
                                        // cap. An image with no explicit Width has NaN here: every
                                        // comparison fails, scale stays 1 and the size stays
                                        // automatic.
                                        img.Width = Math.Floor(img.Width * scale);
                                        img.Height = Math.Floor(img.Height * scale);
                                    }
                                }

                            }
                        }
                    }
                    System.Windows.Documents.TextRange range = new System.Windows.Documents.TextRange(doc.ContentStart, doc.ContentEnd);
                    // TextRange.Save writes the whole document as RTF into the stream, with the
                    // images at their reduced sizes.
                    range.Save(stream, DataFormats.Rtf);

                    // メモパッドのフォント名を元に戻す
                    doc.FontFamily = orgDocFontFamily;
                }

                return filepath;

            }
            return null;
        }

        /// <summary>
        /// スタックファイル用フォルダへのコピー
        /// </summary>
        /// <param name="option">StackfileOption</param>
        /// <param name="emw">EntityMaterial</param>
        /// <param name="exInfo">StackFileExInfo</param>
        public static void CreateStackFile(StackfileEntity option, out EntityMaterial emw, out StackFileExInfo exInfo)
        {
            // Copies one material into the stack work folder. It returns in emw a copy of the
            // entity whose file names point at the exported files. It returns in exInfo the
            // exported path and the name of the folder holding the material's ScanResult.ini copy.
            // Memos are written as RTF with a .rk2t extension, while images and files are copied
            // under a name derived from the title. When keyword or raw scanner data is present, an
            // Ss folder is rebuilt beside the copy with absolute paths.
            DirectoryInfo rk2tempDir = option.DirInfo;
            //imagefolder
            DirectoryInfo imageDir = option.ImageDir;
            //memofolder
            DirectoryInfo memoDir = option.MemoDir;
            //filesfolder
            DirectoryInfo filesDir = option.FilesDir;
            EntityMaterial em = option.Entity;

            // で加えるレスタデータId用
            emw = new EntityMaterial();

            // emw receives field copies so the export can change its file names without touching
            // em. Group IDs are added one by one into emw's own GroupList.
            emw.CreateDate = em.CreateDate;
            emw.DisplayArrange = em.DisplayArrange;
            exInfo = new StackFileExInfo();
            foreach (string groupid in em.GroupList.GroupID) {
                emw.GroupList.GroupID.Add(groupid);
            }
            emw.GUID = em.GUID;
            emw.ImageFilename = em.ImageFilename;
            emw.FileFilename = em.FileFilename;
            emw.MaterialType = em.MaterialType;
            emw.MemoDocumentString = em.MemoDocumentString;
            emw.Select = em.Select;
            emw.Stackin = em.Stackin;
            emw.Stroke = em.Stroke;
            emw.UpdateDate = em.UpdateDate;
            emw.HasScanSnapKeywordData = em.HasScanSnapKeywordData;

            emw.RawList = em.RawList;
            emw.TitleString = em.TitleString;

            string title = em.TitleString;
            // CheckValidFileName adjusts the title in place before it is used as the exported base
            // name.
            FileUtility.CheckValidFileName(ref title);

            #region コピー処理
            // MEMO to RTF
            if (emw.MaterialType == EntityMaterial.MaterialTypes.MEMO)
            {
                logger.Info("MEMO Export");

                // フォルダダイアログの初期値になるフォルダを指定する
                LastDirectoryFile.Instance().SetDirectory(memoDir.FullName);

                // The memo export takes the same steps as CreateRtf, writing into memoDir under
                // the title with the .rk2t extension.
                String filepath = FileUtility.GetUniquePath(memoDir, title, ".rk2t");
                exInfo.filenameFromTitle = filepath;
                logger.Debug("export = " + filepath);

                // 出力前にブロックエレメント内のインラインフォント名を空にしておく
                // 出力したRtfファイル内にフォント名が設定されてると、別PCに持っていったときにフォント名に入っている文字を表現できないことがある
                FlowDocument doc = option.MemoObject;
                FontFamily orgDocFontFamily = doc.FontFamily;
                doc.FontFamily = new FontFamily();

                // メモパッドの改行の扱いはRtfでは'\n'は動作せず'\u2028'である。
                // ので、すべての'\n'を'\u2028'に置き換える必要がある
                Regex regex = new Regex("(?<!\r)\n");
                for (int bIndex = 0; bIndex < doc.Blocks.Count(); bIndex++)
                {
                    if (doc.Blocks.ElementAt(bIndex) is Paragraph)
                    {
                        Paragraph p = (Paragraph)doc.Blocks.ElementAt(bIndex);
                        InlineCollection ic = p.Inlines;
                        for (int iIndex = 0; iIndex < ic.Count(); iIndex++)
                        {
                            Inline i = (ic.ElementAt(iIndex));
                            if (i is Run)
                            {
                                Run r = (Run)i;
                                r.Text = regex.Replace(r.Text, "\u2028");
                            }
                        }
                    }
                }

                using (FileStream stream = IOHelper.OpenFileStream(filepath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    foreach (System.Windows.Documents.Block block in doc.Blocks)
                    {
                        if (block is System.Windows.Documents.Paragraph)
                        {
                            foreach (System.Windows.Documents.Inline Inline in ((System.Windows.Documents.Paragraph)block).Inlines)
                            {
                                //Run
                                System.Type type = Inline.GetType();
                                if (type == typeof(System.Windows.Documents.Run))
                                {
                                }
                                else if (type == typeof(System.Windows.Documents.InlineUIContainer))
                                {
                                    System.Windows.Documents.InlineUIContainer inlineUI = (System.Windows.Documents.InlineUIContainer)Inline;
                                    if (inlineUI.Child.GetType() == typeof(System.Windows.Controls.Image))
                                    {
                                        FrameworkElement img = inlineUI.Child as FrameworkElement;
                                        double scale = 1;
                                        if(img.Width > RTF_IMAGE_MAX_WIDTH)
                                        {
                                            scale = RTF_IMAGE_MAX_WIDTH / img.Width;
                                        }
                                        if(img.Height > RTF_IMAGE_MAX_HEIGHT)
                                        {
                                            scale = (scale > (RTF_IMAGE_MAX_HEIGHT / img.Height))
                                                ? (RTF_IMAGE_MAX_HEIGHT / img.Height)
                                                : (scale);
                                        }
                                        img.Width = Math.Floor(img.Width * scale);
                                        img.Height = Math.Floor(img.Height * scale);
                                    }
                                }

                            }
                        }
                    }
                    System.Windows.Documents.TextRange range = new System.Windows.Documents.TextRange(doc.ContentStart, doc.ContentEnd);
                    range.Save(stream, DataFormats.Rtf);

                    // メモパッドのフォント名を元に戻す
                    doc.FontFamily = orgDocFontFamily;
                }
            }
            // IMAGE
            else if (emw.MaterialType == EntityMaterial.MaterialTypes.IMAGE)
            {
                logger.Info("IMAGE Export");

                // フォルダダイアログの初期値になるフォルダを指定する
                // (このフォルダの配下に *****_Ss がある場合にそれを選択状態にするために、ラスタデータ複製前に行う必要がある)
                LastDirectoryFile.Instance().SetDirectory(emw.ImageFilename);

                // A reader is opened on the source image and closed again before the copy. If that
                // open throws, the copy is never attempted.
                FileInfo fi = new FileInfo(emw.ImageFilename);
                using (StreamReader readfile = IOHelper.OpenStreamReader(emw.ImageFilename))
                {

                }

                // フォルダダイアログの初期値になるフォルダを指定する
                LastDirectoryFile.Instance().SetDirectory(imageDir.FullName);

                // The extension comes from the source image; the base name comes from the adjusted
                // title.
                String filepath = FileUtility.GetUniquePath(imageDir, title, Path.GetExtension(em.ImageFilename));
                exInfo.filenameFromTitle = filepath;
                IOHelper.CopyFile(fi.FullName, filepath);
                // The copy's read-only attribute is removed so the compose step below can write
                // over it.
                IOHelper.RemoveReadonlyAttribute(filepath);
                // From here on, emw.ImageFilename is the exported copy, so the compose call below
                // reads and writes that same file.
                emw.ImageFilename = filepath;
                // Strokes, or a PNG that passes the pixel-format check, make SaveComposeImage
                // rewrite the copy.
                if(emw.Stroke.Count > 0 || IsRk2SmartUnSupportFile(emw.ImageFilename))
                {
                    // A zero OriginalWidth falls back to the config's ImageViewerImageSizeMax. The
                    // value is written back into option.
                    if (option.OriginalWidth == 0)
                    {
                        EntityConfig userconfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG) as EntityConfig;
                        option.OriginalWidth = userconfig.ImageViewerImageSizeMax;
                    }
                    Common.Library.Utility.ImageUtility.SaveComposeImage(emw.ImageFilename, emw.Stroke, option.OriginalWidth, filepath);
                }
            }
            // FILE
            else if (emw.MaterialType == EntityMaterial.MaterialTypes.FILE)
            {
                logger.Info("FILE Export");

                // フォルダダイアログの初期値になるフォルダを指定する
                // (このフォルダの配下に *****_Ss がある場合にそれを選択状態にするために、ラスタデータ複製前に行う必要がある)
                LastDirectoryFile.Instance().SetDirectory(emw.FileFilename);

                // As for images, a reader is opened and closed on the source before copying.
                FileInfo fi = new FileInfo(emw.FileFilename);
                using (StreamReader readfile = IOHelper.OpenStreamReader(emw.FileFilename))
                {

                }

                // フォルダダイアログの初期値になるフォルダを指定する
                LastDirectoryFile.Instance().SetDirectory(filesDir.FullName);

                String filepath = FileUtility.GetUniquePath(filesDir, title, Path.GetExtension(em.FileFilename));
                exInfo.filenameFromTitle = filepath;
                IOHelper.CopyFile(fi.FullName, filepath);
                IOHelper.RemoveReadonlyAttribute(filepath);
                // emw now names the copied file, which is what file 1 of the rebuilt ini below
                // points to.
                emw.FileFilename = filepath;
            }
            // SC用フォルダ複製
            if (emw.HasScanSnapKeywordData || emw.HasScanSnapRawData) {
                // Rebuilds the material's Ss folder next to the export. ScanResult.ini and the
                // keyword file go into a GUID-named folder, raw files and page images go into its
                // raw subfolder, and each path written into the new ini is absolute. For a FILE
                // with GUID g, the source is FileTempPath\g\Ss and the target is filesDir\g. For
                // an IMAGE, the source is ImageTempPath\g_Ss and the target is imageDir\g, or
                // imageDir\g.marge when the image was composed.
                DirectoryInfo unusedDir = null;
                DirectoryInfo abinitiowkDir = null;
                string sourcessdir = null;
                if( emw.MaterialType == EntityMaterial.MaterialTypes.FILE ) {
                    sourcessdir = Path.Combine( EntityUtility.FileTempPath, emw.GUID, EntityUtility.fileSsPath );
                    unusedDir = IOHelper.CreateFolderOfSetName( Path.Combine( filesDir.FullName, emw.GUID ) );
                    exInfo.resultIniDir = emw.GUID;
                    // The lowercase raw subfolder holds every book's files side by side, told
                    // apart by the prefixes added below.
                    abinitiowkDir = IOHelper.CreateFolderOfSetName( Path.Combine( unusedDir.FullName, "raw" ) );
                } else if( emw.MaterialType == EntityMaterial.MaterialTypes.IMAGE ) {
                    sourcessdir = Path.Combine(EntityUtility.ImageTempPath, emw.GUID + EntityUtility.imageSsPathSuffix);
                    if (emw.Stroke.Count > 0 || IsRk2SmartUnSupportFile(emw.ImageFilename)) {
                        unusedDir = IOHelper.CreateFolderOfSetName(Path.Combine(imageDir.FullName, emw.GUID + ".marge"));
                        // The .marge name follows the same test that triggered SaveComposeImage,
                        // so the folder name shows which images were rewritten.
                        exInfo.resultIniDir = emw.GUID + ".marge";
                    }
                    else {
                        unusedDir = IOHelper.CreateFolderOfSetName(Path.Combine(imageDir.FullName, emw.GUID));
                        exInfo.resultIniDir = emw.GUID;
                    }
                    abinitiowkDir = IOHelper.CreateFolderOfSetName( Path.Combine( unusedDir.FullName, "raw" ) );
                }
                // The ini is copied first and then both files are opened, so newini starts as a
                // copy of the source and only the paths below are changed.
                IOHelper.CopyFile(Path.Combine(sourcessdir, EntityUtility.scanResultIni), Path.Combine(unusedDir.FullName, EntityUtility.scanResultIni), true);
                ScannerFileUtility orgini = new ScannerFileUtility( Path.Combine( sourcessdir, EntityUtility.scanResultIni ) );
                ScannerFileUtility newini = new ScannerFileUtility(Path.Combine(unusedDir.FullName, EntityUtility.scanResultIni));

                // キーワードデータのKeywordファイルを複製する
                if (emw.HasScanSnapKeywordData) {
                    string keywordpath = orgini.GetKeywordFilepath();
                    // A relative keyword path is taken as relative to AppTempPath; a rooted path
                    // is used as it is.
                    if (!Path.IsPathRooted(keywordpath)) {
                        keywordpath = Path.Combine(EntityUtility.AppTempPath, keywordpath);
                    }

                    IOHelper.CopyFile(keywordpath, Path.Combine(unusedDir.FullName, Path.GetFileName(keywordpath)), true);
                    newini.SetKeywordFilepath(Path.Combine(unusedDir.FullName, Path.GetFileName(keywordpath)));
                    // Rawデータが無いのにキーワードファイルを書き込む、RK2側がクラッシュするので、Rawデータが無ければキーワード情報もiniには書き込まない
                    if (emw.HasScanSnapRawData == false || orgini.GetBookInfoCount() == 0) {
                        newini.SetBookInfoCount(0);
                    }
                }
                int orgcount = orgini.GetFileCount();
                // The exported material sits in the parent of the GUID folder, so file 1 of the
                // new ini is that parent joined with the copied file name.
                DirectoryInfo parent = unusedDir.Parent;
                if (emw.MaterialType == EntityMaterial.MaterialTypes.IMAGE) {
                    int numberOfImageFile = 1;
                    newini.SetFilePath(numberOfImageFile, Path.Combine(parent.FullName, Path.GetFileName(emw.ImageFilename)));
                }
                else {
                    int numberOfImageFile = 1;
                    newini.SetFilePath(numberOfImageFile, Path.Combine(parent.FullName, Path.GetFileName(emw.FileFilename)));
                }

                // Raw Data のパスを変更して保持
                int orgrawcount = orgini.GetBookInfoCount();
                // Each book's files get a four-digit book prefix. Book 3's raw file becomes 0003_
                // followed by its original name, and its page 2 image gets 0003_2_, so books never
                // overwrite each other in the shared raw folder.
                for (int numEachBook = 1; numEachBook <= orgrawcount; numEachBook++) {
                    //Save raw data to ss folder.
                    // --- .raw
                    string orgRawFile = orgini.GetRawFilePath(numEachBook);
                    // Path.Combine keeps a rooted path unchanged, so both relative and absolute
                    // paths stored in the source ini work here.
                    orgRawFile = Path.Combine(EntityUtility.AppTempPath,orgRawFile);
                    string rawFile = Path.Combine(abinitiowkDir.FullName,
                         string.Format("{0:D4}_", numEachBook) + Path.GetFileName(orgRawFile));
                    IOHelper.CopyFile(orgRawFile, rawFile, true);
                    newini.SetRawFilePath(numEachBook, rawFile);
                    // --- .dat
                    string orgDatFile = orgini.GetDatFilePath(numEachBook);
                    orgDatFile = Path.Combine(EntityUtility.AppTempPath, orgDatFile);
                    string datFile = Path.Combine(abinitiowkDir.FullName,
                         string.Format("{0:D4}_", numEachBook) + Path.GetFileName(orgDatFile));
                    IOHelper.CopyFile(orgDatFile, datFile, true);
                    newini.SetDatFilePath(numEachBook, datFile);

                    // Page images are copied for every raw page listed in the source ini, keeping
                    // the original book and page numbers.
                    int rpagecnt = orgini.GetRawPageCount(numEachBook);
                    for (int numEachPages = 1; numEachPages <= rpagecnt; numEachPages++) {
                        string orgPgImgPath = orgini.GetRawPageImg(numEachBook, numEachPages);
                        orgPgImgPath = Path.Combine(EntityUtility.AppTempPath, orgPgImgPath);
                        string pgImgPath = Path.Combine(abinitiowkDir.FullName,
                            string.Format("{0:D4}_{1}_", numEachBook, numEachPages) + Path.GetFileName(orgPgImgPath));
                        IOHelper.CopyFile(orgPgImgPath, pgImgPath, true);
                        newini.SetRawPageImg(numEachBook, numEachPages, pgImgPath);
                    }
                }

                // Only the new ini is saved; the source Ss folder is left as it was.
                newini.Save();
            }
#endregion
        }

        /// <summary>
        /// RK2Smartマテリアルでは読めない指定種の反射型画像を判定する
        /// </summary>
        /// <param name="imageFile">対象画像</param>
        /// <returns>
        /// true:アプリケーションサポートしない反射型画像（スタック群や複合化して出力しなければならない）
        /// false:アプリケーションサポートする画像（スタック群や複合化をしなくても良い）
        /// </returns>
        public static bool IsRk2SmartUnSupportFile(string imageFile)
        {
            // Returns true exactly when the bitmap's format is PNG and its pixel format is not 24
            // bits per pixel. A 32-bit ARGB PNG gives true; a 24-bit PNG, a JPEG or a BMP gives
            // false. The bitmap is disposed before returning.
            bool isAppsSupport = true;
            using (System.Drawing.Bitmap bm = Common.Library.Utility.ImageUtility.CreateBitmap(imageFile)) {

                /*
                 * 貼り付け・描画した後に透過種Pngを出力する。
                 * 出力制限は
                 * Png対象外、透過あり（RK2Smartアプリケーション対応範囲。ほかは対象外）
                 */
                isAppsSupport = ( bm.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Png.Guid)
                                && (System.Drawing.Image.GetPixelFormatSize(bm.PixelFormat) != 24);
            }

            return isAppsSupport;
        }

        /// <summary>
        /// スタックファイルの素材情報ファイル群を保存する。
        /// </summary>
        /// <param name="option">呼び出し元が渡す情報</param>
        /// <param name="emw">処理用素材情報</param>
        /// <param name="exInfo">処理用素材情報</param>
        public static void StoreMaterialFileName(StackfileEntity option, EntityMaterial emw, StackFileExInfo exInfo)
        {
            // マテリアル情報格納部へ保存
            String filepath = null;

            // Records one exported material in option.Stackfile. Each call adds one entry to
            // Material, the exported path, and one to MaterialExtendInfo: the scanner flags, raw
            // list, title and ini folder name. exInfo must be the one CreateStackFile filled for
            // the same material, since its filenameFromTitle is the path opened and stored.
            filepath = exInfo.filenameFromTitle;

            EntityOutputStackfile stackfile = option.Stackfile;
#region ファイル格納
            // テキストを読み込みオープンする
            using (StreamReader readfile = IOHelper.OpenStreamReader(filepath))
            {

            }
#endregion
            // コマンド出力用スタックファイル名格納
            stackfile.Material.Add(filepath);
            // コマンド出力用スタックファイル拡張情報格納
            EntityOutputStackfile.MaterialExInfo info = new EntityOutputStackfile.MaterialExInfo();
            info.hasScanSnapKeywordData = emw.HasScanSnapKeywordData;
            info.hasScanSnapRawData = emw.HasScanSnapRawData;
            info.RawList = emw.RawList;
            info.title = emw.TitleString;
            info.resultIniDir = exInfo.resultIniDir;
            stackfile.MaterialExtendInfo.Add(info);
        }

        /// <summary>
        /// スタックファイル用取り込み情報（XMLファイル）作成
        /// </summary>
        /// <param name="option">呼び出し元が渡す情報</param>
        /// <param name="emw">処理用素材情報</param>
        public static void CreateMagicDesktopSubXmlFile(StackfileEntity option, EntityMaterial emw)
        {
            // Serializes emw through the option's serializer under the name GUID.xml. It then adds
            // option.DirInfo\GUID.xml to stackfile.Material and opens and closes a reader on that
            // path.
            EntityOutputStackfile stackfile = option.Stackfile;
            EntityOutputMaterialSerializer serializer = option.Serializer;

            // マテリアル情報をマテリアル毎にXMLに書出して、スタック格納先に詰める
            serializer.SyncSerializer( emw, emw.GUID + ".xml");

            // マテリアル情報格納部へ保存
            stackfile.Material.Add(option.DirInfo.FullName + @"\" + emw.GUID + ".xml");
            // テキストを読み込みオープンする
            using (StreamReader readfile = IOHelper.OpenStreamReader(option.DirInfo.FullName + @"\" + emw.GUID + ".xml"))
            {

            }
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// ファイルチェック
        /// </summary>
        /// <param name="filePath">対象のフルパス</param>
        /// <returns>結果(true:正常,false:異常)</returns>
        public bool CheckMaterialFile(string filePath)
        {
            // Validates one candidate file and shows a dialog for the first problem found: E00014
            // missing, E00013 unsupported or absent extension, E00016 size unknown, E00012 empty,
            // and E00051 for a .mdrt not starting with {\rtf. Any exception gives E00011. Returns
            // true only when every check passed. Unlike GetNewImageList, it also accepts mdrt,
            // docx, doc, xlsx, xls, pptx and ppt.
            try
            {
                // ファイル存在チェック
                if (!IOHelper.ExistFile(filePath))
                {
                    string[] args = { filePath };
                    string msg = "指定のファイルは存在しませんでした。[" + filePath + "]";
                    logger.Warn(msg);
                    MDCommonDialog.ShowDialog(
                        MDCommonMessage.MessageType.E00014,
                        MDCommonDialog.DialogButtonType.OK,
                        (result) =>
                        {
                            logger.Info("OP:OKボタン押下 [E00014]");
                            return;
                        }, args);
                    return false;
                }
                // 拡張子取得
                string extension = IOHelper.GetExtensionString(filePath);
                // Lowercased before comparing, so .PNG and .png are treated alike.
                extension = extension.ToLower();
                // 許容ファイル
                if (extension == string.Empty
                    || (extension != ".bmp"
                        && extension != ".png"
                        && extension != ".jpg"
                        && extension != ".jpeg"
                        && extension != ".rk2t"
                        && extension != ".mdrt"
                        && extension != ".pdf"
                        && extension != ".docx"
                        && extension != ".doc"
                        && extension != ".xlsx"
                        && extension != ".xls"
                        && extension != ".pptx"
                        && extension != ".ppt"))
                {
                    string msg = "拡張子がpdf,bmp,png,jpg,jpeg,docx,doc,xlsx,xls,pptx,ppt,mdrt以外です。[" + extension + "]";
                    logger.Warn(msg);
                    MDCommonDialog.ShowDialog(
                        MDCommonMessage.MessageType.E00013,
                        MDCommonDialog.DialogButtonType.OK,
                        (result) =>
                        {
                            logger.Info("OP:OKボタン押下 [E00013]");
                            return;
                        });
                    return false;
                }
                // ファイル存在チェックする
                long length = IOHelper.FileLength(filePath);
                if (length < 0)
                {
                    string[] args = { filePath };
                    // ファイルサイズが取得でけない場合
                    string msg = "ファイルサイズが取得できません。処理を中止します。[" + filePath + "]";
                    logger.Error(msg);
                    MDCommonDialog.ShowDialog(
                        MDCommonMessage.MessageType.E00016,
                        MDCommonDialog.DialogButtonType.OK,
                        (result) =>
                        {
                            logger.Info("OP:OKボタン押下 [E00016]");
                            return;
                        }, args);
                    return false;
                }
                if (length == 0)
                {
                    string msg = "ファイルサイズが0バイトです。処理を中止します。[" + filePath + "]";
                    logger.Error(msg);
                    MDCommonDialog.ShowDialog(
                        MDCommonMessage.MessageType.E00012,
                        MDCommonDialog.DialogButtonType.OK,
                        (result) =>
                        {
                            logger.Info("OP:OKボタン押下 [E00012]");
                            return;
                        });
                    return false;
                }
                // 指定サイズ超えていた場合にも、メモリエラー
                // bmp,png,jpg,jpegはチェック
                if (extension == ".bmp" || extension == ".png" || extension == ".jpg" || extension == ".jpeg")
                {
                    // Java版と同様の判定に変更
                    try
                    {
                        // Loading the image with embedded colour management shows that it decodes.
                        // It is disposed straight away.
                        Image image = Image.FromFile(filePath,true);

                        image.Dispose();
                        image = null;
                    }
                    catch (OutOfMemoryException ex)
                    {
                        // 画像のバイト数でautoRotateが失敗したのか判定する
                        EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG) as EntityConfig;
                        // GDI+ raises OutOfMemoryException for images it cannot load. A file over
                        // MaxImageSize is let through, because the import shrinks it later. Any
                        // other file rethrows into the outer catch, which shows E00011 and returns
                        // false.
                        if (Common.Library.Utility.RawImageUtility.IsLargeImageBySize(filePath, config.MaxImageSize))
                        {
                            // 指定サイズを超える大容量ファイルの場合、エラーとしない
                            // 画像の縮小処理は後で実施する
                            logger.Info(String.Format("[EntityUtility]CheckMaterialFile large file={0}", filePath));
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }

                // Java版で使用しているRtfファイルのチェックロジック
                // 中身を見て、{\rtf が最初の5文字か見ているだけ
                if (extension == ".mdrt")
                {
                    // Reads the first five characters, which must be {\rtf. A file starting
                    // {\rtf1\ansi passes; a shorter file leaves NUL characters in the buffer and
                    // fails.
                    char[] chkRtfStringBuff = new char[5];
                    using (FileStream fs = IOHelper.OpenFileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        sr.Read(chkRtfStringBuff, 0, 5);
                    }
                    String chkRtfString = new String(chkRtfStringBuff);
                    if (!"{\\rtf".Equals(chkRtfString))
                    {// MyDeskTop ver1.0用のrtf形式
                        logger.Error("ファイルフォーマット（RTF)が不正です。");
                        MDCommonDialog.ShowDialog(
                            MDCommonMessage.MessageType.E00051,
                            MDCommonDialog.DialogButtonType.OK,
                            (result) =>
                            {
                                logger.Info("OP:OKボタン押下");
                                return;
                            });
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                // The file path is passed as the dialog argument, and the method then returns
                // false instead of rethrowing.
                string[] args = new string[1];
                args[0] = filePath;
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00011,
                    MDCommonDialog.DialogButtonType.OK,
                    (result) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00011]");
                        return;
                    }, args);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 日本語のファイルパスを相対パスに変換
        /// </summary>
        /// <param name="absolute">絶対パス</param>
        /// <returns>相対パス</returns>
        public static string ConvertRelativePath(string absolute)
        {
            // Drops the programDataPath prefix by length and prefixes .\, so AppTempPath +
            // memo\g\a.png becomes .\memo\g\a.png. The input must start with that prefix; a
            // shorter string throws.
            String appDataDir = programDataPath;
            String result = absolute.Substring(appDataDir.Length, absolute.Length - (appDataDir.Length));
            result = @".\" + result;
            return result;
        }

        /// <summary>
        /// 日本語のファイルパスを絶対パスに変換
        /// </summary>
        /// <param name="relative">相対パス</param>
        /// <returns>絶対パス</returns>
        public static string ConvertAbsolutePath(string relative)
        {
            String appDataDir = programDataPath;
            // Reverses ConvertRelativePath: it drops exactly two leading characters, the .\ added
            // there, and prepends the working folder again.
            return appDataDir + relative.Substring(2, relative.Length - 2);
        }

        //BitmapImageフォーマット文字列取得
        public static String SerachBitmapImageUriSource(
            String document,
            String key,
            ref int start,
            ref int end)
        {
            // Finds the next occurrence of key at or after end and returns it through the closing
            // quote, updating start and end so repeated calls walk the document. The quote search
            // starts one character past the key, skipping the opening quote. With key UriSource=
            // the result is the whole UriSource="a.png" text. Returns null when end is at or past
            // the end of the document, or when key is not found. In both cases end is unchanged.
            // If no closing quote follows, end becomes -1.
            String source = null;
            if (document.Length <= end)
            {
                return null;
            }
            start = document.IndexOf(key, end);
            if (start != -1)
            {
                end = document.IndexOf("\"", start + key.Length + 1);
                if (end != -1)
                {
                    source = document.Substring(start, (end - start + 1));
                }
            }
            return source;
        }

        /// <summary>
        /// メモ内に配置された画像ファイルを保存する
        /// </summary>
        /// <param name="document"> 保存先FlowDocument </param>
        /// <param name="guid"> 素材情報GUID </param>
        public static void FlowDocumentInnerPictureFileSave(FlowDocument document, string guid)
        {
            // Saves the memo's embedded images under MemopadTempPath\guid\, then deletes each file
            // in that folder that is missing from savefiles, the list handed to the save call. The
            // cleanup also runs after an error dialog, using whatever names were collected.
            string savepath = MemopadTempPath + guid + @"\";
            List<string> savefiles = new List<string>();
            try
            {
                FlowDocumentUtility.OutputFlowDocumentImage(document, savepath, savefiles);
            }
            catch (UnauthorizedAccessException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00031,
                    MDCommonDialog.DialogButtonType.OK,
                    (result) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00031]");
                        return;
                    },
                    null);
            }
            catch (IOException ex)
            {
                var msg = ex.Message;
                logger.Error(msg);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog(
                    MDCommonMessage.MessageType.E00031,
                    MDCommonDialog.DialogButtonType.OK,
                    (result) =>
                    {
                        logger.Info("OP:OKボタン押下 [E00031]");
                        return;
                    },
                    null);
            }

            // メモ内画像のファイルから参照されていないものを削除する
            DeleteUnUsedFile(savepath, savefiles);
        }

        /// <summary>
        /// メモ内画像のファイルから参照されていないものを削除する
        /// </summary>
        /// <param name="savepath"> メモ内画像のディレクトリ </param>
        /// <param name="savefiles"> メモ内画像の相対パスリスト </param>
        private static void DeleteUnUsedFile(string savepath, List<string> savefiles)
        {
            // 保存先フォルダ一覧
            if (!Directory.Exists(savepath))
            {
                return;
            }
            // Except compares whole path strings exactly, case included. The savefiles entries
            // must match the full paths Directory.GetFiles returns, subfolders included; any file
            // not listed is deleted.
            string[] filesindirectory = Directory.GetFiles(savepath, "*", SearchOption.AllDirectories);
                var files = filesindirectory.Except(savefiles.ToArray());
                foreach (var delfile in files)
                {
                    // A file that cannot be deleted is left in place, and the loop continues with
                    // the rest.
                    try
                    {
                        // 無いものとして処理する
                        IOHelper.DeleteFile(delfile);
                    }
                    catch (Exception ex)
                    {
                        //  ファイル削除失敗時はそのまま残しておく
                    }
                }
        }

        /// <summary>
        /// 指定した素材のキャッシュ画像ファイルを削除する
        /// </summary>
        /// <param name="entity"></param>
        public static void DeleteCacheImageFiles(EntityMaterial entity)
        {
            // Only FILE materials have cache files; other types do nothing. Each failed deletion
            // is logged as a warning, and the remaining files are still tried.
            switch (entity.MaterialType)
            {
                case EntityMaterial.MaterialTypes.FILE:
                    string[] cache_files = GetCacheFilePathList(entity.GUID);
                    if(cache_files != null)
                    {
                        foreach(string file in cache_files)
                        {
                            try
                            {
                                IOHelper.DeleteFile(file);
                            }
                            catch(Exception e)
                            {
                                logger.Warn(String.Format("キャッシュファイル削除失敗:{0}", e.Message));
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// キャッシュファイルのファイルパス一覧を取得する
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private static string[] GetCacheFilePathList(string guid)
        {
            // Builds the same folder as FileTempPath joined with the GUID, directly from the
            // ApplicationData path. Cache files are those named by the GUID, then _c_, then
            // anything, for example g_c_1.png.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                        "TELDANEX\\MagicDesktop\\files",
                                        guid);
            // Null, not an empty array, means no folder, no matching files or a listing error.
            if(!Directory.Exists(folder))
            {
                return null;
            }
            try
            {
                string[] files = Directory.GetFiles(folder, String.Format("{0}_c_*", guid));
                if (files != null && files.Length > 0)
                {
                    return files;
                }
                return null;
            }
            catch(Exception e)
            {
                logger.Warn(String.Format("キャッシュファイル一覧取得失敗:{0}", e.Message));
                return null;
            }

        }

        /// <summary>
        /// 指定した素材で原稿修正を行えるかどうか判定する
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static bool CanBookCorrection(EntityMaterial entity)
        {
            // ScanResult.iniが存在しなければ操作しない
            try
            {
                // Returns true only when the ini from GetScanResultIniPath exists and its scanner
                // type is OVERHEAD. MEMO, STACK and other types throw in the path lookup, and that
                // exception is caught here, logged as a warning and turned into false.
                string result_ini = GetScanResultIniPath(entity);
                if (String.IsNullOrEmpty(result_ini) || !IOHelper.ExistFile(result_ini))
                {
                    return false;
                }

                // The ini is opened through the entity-based constructor, not from result_ini, so
                // ScannerFileUtility decides which file it reads.
                ScannerFileUtility ini = new ScannerFileUtility(entity);
                ScannerFileUtility.ScannerTypes scanner =  ini.GetScannerType();
                if (scanner == ScannerFileUtility.ScannerTypes.OVERHEAD)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                logger.Warn("読み取り結果ファイル読込み失敗", e);
                return false;
            }
        }

        /// <summary>
        /// ScanResult.iniのファイル存在確認
        /// </summary>
        /// <param name="folderPath">対象フォルダ</param>
        /// <returns>結果</returns>
        public static bool IsThereScanResultIni(string folderPath)
        {
            // _Ssのフォルダ名を作成
            return IOHelper.ExistFile(Path.Combine(folderPath, EntityUtility.fileSsPath, EntityUtility.scanResultIni));
        }
        #endregion

        /// <summary>
        /// Per-material output of CreateStackFile, read by StoreMaterialFileName. filenameFromTitle
        /// is the exported file's full path. resultIniDir is the name of the folder, under the
        /// stack's image or files folder, that holds the copied ScanResult.ini; it stays null when
        /// the material has no keyword or raw scanner data.
        /// </summary>
        public class StackFileExInfo
        {
            public string resultIniDir;
            public string filenameFromTitle;
        }
    }
}
