/*
 * Manages the native PDF engine's lifetime, the path handling needed before files reach it, and
 * PDF generation. Init and Exit keep a count under sm_oMethodLock, so only the first Init opens
 * the engine and only the matching last Exit closes it, while Dispose closes what one instance
 * opened. Paths that the system code page cannot represent are shortened to 8.3 names or staged in
 * a temporary folder. GeneratePDFWithGetPageType holds objLockGeneratePDF and runs
 * StartGeneratePdf for settings, checks and conversion. It then optionally exports generated pages
 * as images and raises the end progress event.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Media.Imaging;

namespace TELDANEX.Raku2.Core.PdfLib
{
    // Rk2PdfEdit: 初期化・終了、進捗イベント、一時フォルダ/ANSIパスの補助、GeneratePDFWithGetPageType
    public partial class Rk2PdfEdit : IDisposable
    {
        /// <summary>ImageFileIo 系処理の戻り値</summary>
        internal enum ImageFileIoRc
        {
            RC_OK = 0,
            RET_NG_API_ENTRY = -1,
            MEM_ALLOCATE_FAILED = -3,
        }

        /// <summary>進捗通知 (GeneratePDF)</summary>
        public event ProgressEventHandler a;

        /// <summary>
        /// Set by the first Dispose so later calls return at once.
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        /// PDF編集エンジンを初期化する (初期化したスレッドで使用すること)。Exit と対で呼ぶ。
        /// </summary>
        public static void Init()
        {
            lock (sm_oMethodLock)
            {
                // Only the first call opens the engine, and later calls just raise the count. For
                // example, two Init calls need two Exit calls before the engine closes.
                if (sm_InitCount == 0)
                {
                    Rk2PdfNaPgdfile.PGDF_OPEN pgdOpen = new Rk2PdfNaPgdfile.PGDF_OPEN();
                    pgdOpen.appname = "TELDANEX.Raku2.Core.PdfLib";
                    pgdOpen.typeinfo.mode = 1;
                    int iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_DLL_OPEN, 0, ref pgdOpen);
                    // A zero result or zero key throws UnInitialize and leaves the count and
                    // stored state untouched.
                    if (iF == 0 || pgdOpen.key == 0)
                    {
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnInitialize);
                    }
                    pgd_openInfo = pgdOpen;
                    // Records the opening thread's id, which Exit resets to 0.
                    sm_InitThreadId = Thread.CurrentThread.ManagedThreadId;
                }
                sm_InitCount++;
            }
        }

        /// <summary>
        /// PDF編集エンジンを終了する
        /// </summary>
        public static void Exit()
        {
            lock (sm_oMethodLock)
            {
                // Extra Exit calls beyond the Init count are ignored.
                if (sm_InitCount <= 0)
                {
                    return;
                }
                sm_InitCount--;
                if (sm_InitCount == 0)
                {
                    // The key is copied before the stored open info is cleared, and the copy is
                    // then used for the close call.
                    int key = pgd_openInfo.key;
                    pgd_openInfo = new Rk2PdfNaPgdfile.PGDF_OPEN();
                    sm_InitThreadId = 0;
                    Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_DLL_CLOSE, key, IntPtr.Zero);
                }
            }
        }

        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
            // An open document is closed first, before the engine keys are closed.
            if (m_OpenFilePath != null)
            {
                ClosePDF();
            }
            // スレッドごとに開いたエンジンを閉じる
            foreach (int key in m_pgdKey.Values)
            {
                Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_DLL_CLOSE, key, IntPtr.Zero);
            }
            m_pgdKey.Clear();
        }

        /// <summary>
        /// ANSI (システムのコードページ) で表せるパスか
        /// </summary>
        private static bool IsAnsiPath(string path)
        {
            // Round-trips the path through the system code page. Characters the code page lacks
            // come back changed, so the comparison fails.
            Encoding ansi = Encoding.Default;
            return ansi.GetString(ansi.GetBytes(path)) == path;
        }

        /// <summary>
        /// ANSIで表せないパスを短い名前 (8.3形式) に変換する。変換できない場合は null
        /// </summary>
        internal string pvmtToAnsiPath(string path)
        {
            return ToAnsiPath(path);
        }

        /// <summary>
        /// pvmtToAnsiPath と同じ。変換できない場合は元のパスを返す
        /// </summary>
        internal static string pvmtToAnsiPathWithNoErr(string path)
        {
            return ToAnsiPath(path) ?? path;
        }

        /// <summary>this. で呼ぶためのインスタンス版</summary>
        internal string pvmtToAnsiPathWithNoErr(string path, int unused = 0)
        {
            // Gives the same result as the static overload. The unused parameter only gives this
            // overload a distinct signature.
            return ToAnsiPath(path) ?? path;
        }

        private static string ToAnsiPath(string path)
        {
            // Null and already representable paths are returned unchanged.
            if (path == null || IsAnsiPath(path))
            {
                return path;
            }
            string shortPath = GetShortPath(path);
            // GetShortPath returns null for a path that does not exist, e.g. an output file not
            // yet written.
            if (shortPath == null)
            {
                // まだ存在しないファイル：フォルダだけを短い名前にする
                string dir = GetShortPath(Path.GetDirectoryName(path));
                string name = Path.GetFileName(path);
                if (dir != null && IsAnsiPath(name))
                {
                    shortPath = Path.Combine(dir, name);
                }
            }
            // The result is checked again because a shortened path can still contain characters
            // outside the code page. If that check fails, the result is null.
            return (shortPath != null && IsAnsiPath(shortPath)) ? shortPath : null;
        }

        private static string GetShortPath(string path)
        {
            // Empty or nonexistent paths give null without calling the system.
            if (string.IsNullOrEmpty(path) || !(File.Exists(path) || Directory.Exists(path)))
            {
                return null;
            }
            try
            {
                StringBuilder sb = new StringBuilder(1024);
                int len = Rk2PdfNaWin32.GetShortPathName(path, sb, sb.Capacity);
                // A return of 0 means failure, and one not smaller than the buffer means the
                // result did not fit. Both give null.
                return (len > 0 && len < sb.Capacity) ? sb.ToString() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// ファイルをネイティブライブラリで扱えるパス (ANSI) の一時フォルダに置く
        /// </summary>
        /// <param name="filePath">対象ファイル</param>
        /// <param name="bForceTempDir">ANSIで表せるパスでも一時フォルダを使う</param>
        /// <param name="bCopyFile">入力ファイル：一時フォルダにコピーする (出力ファイルはパスのみ作る)</param>
        /// <param name="copyInfo">結果 (作成したフォルダ、変更後のパス)</param>
        /// <param name="bUseShortPath">一時フォルダを使う前に短い名前への変換を試す</param>
        /// <returns>0:成功、-1:失敗 (入力ファイルが無い、一時フォルダを作れない、コピーできない)</returns>
        internal int pvmtdCopyFileToTempDir(string filePath, bool bForceTempDir, bool bCopyFile, ref CopyFileToTempDirInfo copyInfo, bool bUseShortPath)
        {
            // copyInfo starts fresh with the original path, so the early returns report no change.
            copyInfo = new CopyFileToTempDirInfo();
            copyInfo.filePathName = filePath;
            // Only input files must exist. An output path is handled even though the file is
            // absent.
            if (bCopyFile && !File.Exists(filePath))
            {
                // 入力ファイルが無い (変換もコピーもできない)
                return -1;
            }
            if (!bForceTempDir)
            {
                // A representable path needs no work: the method returns 0 with bPathChange false.
                if (IsAnsiPath(filePath))
                {
                    return 0;
                }
                // When allowed, short-name conversion avoids a copy: the file stays in place and
                // only the path changes.
                string shortPath = bUseShortPath ? pvmtToAnsiPath(filePath) : null;
                if (shortPath != null)
                {
                    copyInfo.bPathChange = true;
                    copyInfo.filePathName = shortPath;
                    return 0;
                }
            }

            GenSettings genSettings = new GenSettings();
            string tempDir = pvmtdMakeTempDir(ref genSettings);
            if (tempDir == null)
            {
                return -1;
            }
            copyInfo.bDirCreate = true;
            copyInfo.bPathChange = true;
            string name = Path.GetFileName(filePath);
            // A non-representable file name is replaced by the cs_LeadstrTempFile prefix plus the
            // original extension.
            if (!IsAnsiPath(name))
            {
                name = cs_LeadstrTempFile + Path.GetExtension(filePath);
            }
            copyInfo.filePathName = Path.Combine(tempDir, name);
            // Without bCopyFile, only the path inside the new folder is set and nothing is copied.
            if (bCopyFile)
            {
                try
                {
                    File.Copy(filePath, copyInfo.filePathName, true);
                }
                catch (Exception)
                {
                    // On a failed copy, the folder is removed and copyInfo is reset before
                    // returning -1.
                    pvmtdDeleteTempDir(ref copyInfo);
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>pvmtdCopyFileToTempDir で作ったフォルダを削除する</summary>
        internal void pvmtdDeleteTempDir(ref CopyFileToTempDirInfo copyInfo)
        {
            // Only folders this class created are deleted, found as the parent of filePathName.
            // copyInfo is reset afterwards, so a second call does nothing.
            if (copyInfo.bDirCreate && copyInfo.filePathName != null)
            {
                pvmtdDeleteTempDirByName(Path.GetDirectoryName(copyInfo.filePathName));
            }
            copyInfo = new CopyFileToTempDirInfo();
        }

        /// <summary>一時フォルダを中身ごと削除する (失敗は無視)</summary>
        internal void pvmtdDeleteTempDirByName(string tempDir)
        {
            try
            {
                if (!string.IsNullOrEmpty(tempDir) && Directory.Exists(tempDir))
                {
                    // Deletes recursively, and any error, such as a file still in use, is
                    // swallowed.
                    Directory.Delete(tempDir, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 指定フォルダ内で使われていないファイルパスを返す (メモリマップ名にも使う)
        /// </summary>
        internal string GetUniqueFilePath(string dir)
        {
            string path;
            do
            {
                // The N format gives 32 hex digits without hyphens. The loop retries while a file
                // or folder of that name already exists.
                path = Path.Combine(dir, cs_LeadstrTempFile + Guid.NewGuid().ToString("N"));
            } while (File.Exists(path) || Directory.Exists(path));
            return path;
        }

        /// <summary>
        /// PDF生成の前半 (設定の読込、初期化と引数の確認、開始通知、形式とセキュリティの確認、変換) を行い、進捗通知の引数を返す
        /// </summary>
        private Rk2PdfProgressEventArgs StartGeneratePdf(ref string inputFileName, ref string outputFileName, int separatePages,
            bool isOutputText, List<string> listText, List<Rk2PdfGeneratePageType> listPageType, Rk2PdfGenerateInfo generatePdfInfo,
            out GenSettings genSettings, out int pgdKey)
        {
            // exePath is passed both to ReadGenSettings and to the conversion.
            string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            genSettings = default(GenSettings);
            if (ReadGenSettings(exePath, ref genSettings) != 0)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedConfigFile);
            }
            // Checks run in order: settings, engine key, then generatePdfInfo. Each throws its own
            // error before any progress event is raised.
            pgdKey = GetPgdKey();
            if (pgdKey == 0)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnInitialize);
            }
            if (generatePdfInfo == null)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidParameter);
            }

            LastErrorCodeGeneratePDF = 0;
            // Both names are passed by ref, so the caller sees the converted paths and later
            // builds image names from them. A path with no ANSI form is kept as given.
            inputFileName = pvmtToAnsiPathWithNoErr(inputFileName);
            outputFileName = pvmtToAnsiPathWithNoErr(outputFileName);

            Rk2PdfProgressEventArgs eventArgs = new Rk2PdfProgressEventArgs();
            eventArgs.Status = Rk2PdfProgressEventArgs.EventStatus.StartGenerate;
            // StartGenerate is raised before the format and security checks, so a listener can see
            // a start that is followed by an exception.
            OnProgress(eventArgs);

            if (CheckExceptFileExt(inputFileName, genSettings) != 0)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnSupportedFormat);
            }
            if (CheckPDFSecurity(inputFileName, genSettings) != 0)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.ProhibitedPrintOutPDF);
            }

            try
            {
                GeneratePdfByConvert(inputFileName, outputFileName, separatePages, isOutputText, listText, listPageType,
                    generatePdfInfo, eventArgs, exePath, genSettings);
            }
            catch (Rk2PdfEditException e)
            {
                // The continuable variant is turned into plain UnSupportedFormat. Any other engine
                // error passes through unchanged.
                if (e.ErrorDetail == Rk2PdfEditException.PdfEdtError.UnSupportedFormatAndContinue)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnSupportedFormat);
                }
                throw;
            }
            catch (Exception e)
            {
                // Out-of-memory passes through unwrapped. Every other exception becomes
                // Unexpected, with the original as the inner exception.
                if (e is OutOfMemoryException)
                {
                    throw;
                }
                throw new Rk2PdfEditException(e, Rk2PdfEditException.PdfEdtError.Unexpected);
            }
            return eventArgs;
        }

        /// <summary>
        /// 画像/PDFからPDFを生成し、生成した各ページの種類 (通常/A3B4分割の1枚目/2枚目) を返す
        /// </summary>
        public void GeneratePDFWithGetPageType(string inputFileName, string outputFileName, int separatePages,
            bool isOutputText, List<string> listText, bool isReturnImage, ImageFormat returnImageFormat,
            int startPageNumber, int nReturnImage, List<string> listReturnImageFile, List<BitmapImage> listBitmapImage,
            List<Rk2PdfGeneratePageType> listPageType, Rk2PdfGenerateInfo generatePdfInfo)
        {
            // This lock serializes generation calls and is held through image export and the end
            // event.
            lock (objLockGeneratePDF)
            {
                GenSettings genSettings;
                int pgdKey;
                Rk2PdfProgressEventArgs eventArgs = StartGeneratePdf(ref inputFileName, ref outputFileName, separatePages,
                    isOutputText, listText, listPageType, generatePdfInfo, out genSettings, out pgdKey);

                if (isReturnImage)
                {
                    // 生成したPDFのページを画像ファイルとして出力する
                    try
                    {
                        string outputBase = Path.Combine(Path.GetDirectoryName(outputFileName), Path.GetFileNameWithoutExtension(outputFileName));
                        // Stops after nReturnImage images or at the last generated page, whichever
                        // comes first.
                        for (int i = 0; i < nReturnImage && startPageNumber + i <= generatePdfInfo.TotalPage; ++i)
                        {
                            int p = startPageNumber + i;
                            string genPdfName = outputFileName;
                            if (separatePages > 0)
                            {
                                // With split output, the page is looked up in the split files.
                                // With separatePages 10 and startPageNumber 12, i = 0 gives page 2
                                // of base_0002.pdf, while the image is still named by the overall
                                // page, base_0012.
                                p = ((startPageNumber - 1 + i) % separatePages) + 1;
                                genPdfName = string.Format("{0}_{1:D4}.pdf", outputBase, ((startPageNumber - 1 + i) / separatePages) + 1);
                            }
                            // The extension is the format name in lower case, e.g. png for
                            // ImageFormat.Png.
                            string imageFile = string.Format("{0}_{1:D4}.{2}", outputBase, startPageNumber + i, returnImageFormat.ToString().ToLowerInvariant());
                            // A separate instance opens each generated file, and ClosePDF runs in
                            // finally even if the export throws.
                            using (Rk2PdfEdit pdf = new Rk2PdfEdit())
                            {
                                pdf.OpenPDF(genPdfName);
                                try
                                {
                                    pdf.ExportImage(p, returnImageFormat, imageFile, true);
                                }
                                finally
                                {
                                    pdf.ClosePDF();
                                }
                            }
                            if (listReturnImageFile != null)
                            {
                                listReturnImageFile.Add(imageFile);
                            }
                            if (listBitmapImage != null)
                            {
                                listBitmapImage.Add(new BitmapImage(new Uri(imageFile)));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Out-of-memory is rethrown as is. Any other failure in export or bitmap
                        // loading becomes FailedGenExportOrBitmapImage.
                        if (e is OutOfMemoryException)
                        {
                            throw;
                        }
                        throw new Rk2PdfEditException(e, Rk2PdfEditException.PdfEdtError.FailedGenExportOrBitmapImage);
                    }
                }

                // The end event is raised only when nothing threw. It reports every generated page
                // as done, however many images were exported.
                eventArgs.Status = Rk2PdfProgressEventArgs.EventStatus.EndGenerate;
                eventArgs.PageDoned = generatePdfInfo.TotalPage;
                eventArgs.PageTotal = generatePdfInfo.TotalPage;
                OnProgress(eventArgs);
            }
        }
    }
}
