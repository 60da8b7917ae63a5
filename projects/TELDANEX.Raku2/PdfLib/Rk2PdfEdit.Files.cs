/*
 * Implements the file-level operations of the PDF editor: reading per-page image sizes, checking
 * whether a file is supported, merging, splitting, stamping text onto one page, and reading bitmap
 * headers and PDF format codes. Most operations follow one pattern. Paths go through
 * pvmtToAnsiPathWithNoErr, Cipfile supplies the page count, and an unmanaged array of FILE_INFO
 * entries (one per output page, in output order) is handed to the Pgdfile engine through
 * PgdFileEntry or PagesToSaveFile under the key from GetPgdKey. Failures are recorded in
 * m_LastErrorCode and m_ErrorDetaile before a Rk2PdfEditException is thrown. The Trial helpers
 * narrow a failed load down to a missing, unopenable or unsupported file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Threading;

namespace TELDANEX.Raku2.Core.PdfLib
{
    //============================================================================
    // PDF編集クラス
    //============================================================================
    public partial class Rk2PdfEdit : IDisposable
    {
        //------------------------------------------------------------------------
        // ページ情報の取得
        // File:       圧縮TIFF・PDFファイル名
        //------------------------------------------------------------------------
        public List<Rk2PdfImagePageInfo> GetImagePageInfo(string fileName)
        {
            // パフォーマンスチューニング（電子帳票）
            lock (objLockGeneratePDF)
            {
                // Returns one Rk2PdfImagePageInfo per page, in page order, read from the Pgdfile
                // engine. The whole call holds objLockGeneratePDF, so this method and
                // CheckSupportFile never run at the same time on that lock.
                int ret = 0;

                // 環境情報の取得
                string fileExeName = System.Reflection.Assembly.GetExecutingAssembly().Location;
                GenSettings genSettings = new GenSettings();
                // A non-zero result from ReadGenSettings aborts with FailedConfigFile before any
                // input file is touched.
                if (ReadGenSettings(fileExeName, ref genSettings) != 0)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedConfigFile);
                }

                // 内部通番取得
                int pgdKey = GetPgdKey();
                // A key of 0 is treated as not initialized and reported as UnInitialize, since
                // every PgdFileEntry call below needs the key.
                if (pgdKey == 0)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnInitialize);
                }

                // ErrorCode 初期化
                LastErrorCodeGeneratePDF = 0;

                // ファイル名をマルチバイト文字列に変換
                string multiPathName = pvmtToAnsiPathWithNoErr(fileName);

                // ファイル情報の取得
                int pageCount = 0;
                // Only a .pdf extension, in any letter case, is counted as multi-page. Every other
                // extension yields exactly one entry, including a TIFF that holds several pages.
                if (Path.GetExtension(fileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    // A separate temporary Rk2PdfEdit counts the pages, so this instance's own
                    // opened file is not replaced. The finally block closes the PDF even when
                    // GetFileInfo throws, and the using block disposes the instance afterwards.
                    using (Rk2PdfEdit tmpPdfEdit = new Rk2PdfEdit())
                    {
                        Rk2PdfFileInfo fileInfo = new Rk2PdfFileInfo();
                        tmpPdfEdit.OpenPDF(fileName);
                        try
                        {
                            fileInfo = tmpPdfEdit.GetFileInfo();
                        }
                        finally
                        {
                            tmpPdfEdit.ClosePDF();
                        }
                        pageCount = fileInfo.TotalPage;
                    }
                }
                else
                {
                    pageCount = 1;	// TIFFの場合は1固定
                }

                // 画像ページ情報の取得
                int errorDetail = 0;
                // fileInfo2 is reused for every page and only its page field changes between
                // calls. It carries fileName as passed, not the converted multibyte path, and the
                // engine's answer is read back from its bih header.
                Rk2PdfNaPgdfile.FILE_INFO fileInfo2 = new Rk2PdfNaPgdfile.FILE_INFO();
                fileInfo2.filename = fileName;
                List<Rk2PdfImagePageInfo> imagePageInfos = new List<Rk2PdfImagePageInfo>();
                for (int pageNo = 1; pageNo <= pageCount; pageNo++)
                {
                    fileInfo2.page = pageNo;
                    ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_FILEINFO, pgdKey, ref fileInfo2);
                    // PgdFileEntry returns 0 on failure. The engine's detailed error code is
                    // fetched and passed to PgdFileEntryErrDisp, and only then is the generic
                    // RunTime exception thrown, so the exception itself does not carry the detail.
                    if (ret == 0)
                    {
                        ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref errorDetail);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorDetail);
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    Rk2PdfImagePageInfo imagePageInfo = new Rk2PdfImagePageInfo();
                    imagePageInfo.Width = fileInfo2.bih.biWidth;
                    // Width and height are copied straight from the bitmap header. The resolution
                    // is derived from the horizontal pixels-per-metre alone, so a page with
                    // different X and Y resolutions reports its X value.
                    imagePageInfo.Height = fileInfo2.bih.biHeight;
                    // パフォーマンスチューニング（電子帳票）
                    imagePageInfo.Resolution = (Int32)ConvertperMtoDPI(fileInfo2.bih.biXPelsPerMeter);
                    imagePageInfos.Add(imagePageInfo);
                }
                return imagePageInfos;
            }
        }

        //------------------------------------------------------------------------
        // 引数のPDFファイルがサポート可能な形式かどうかチェック
        // fileName : チェックファイル
        //------------------------------------------------------------------------
        public int CheckSupportFile(string fileName)
        {
            // パフォーマンスチューニング（電子帳票）
            lock (objLockGeneratePDF)
            {
                // Returns 1 only when the file passes all three checks (extension, security,
                // engine probe) and 0 otherwise. Configuration and initialization failures are
                // thrown rather than folded into 0, so a caller must handle both outcomes.
                int ret = 0;

                string fileExeName = System.Reflection.Assembly.GetExecutingAssembly().Location;

                GenSettings genSettings = new GenSettings();

                if (ReadGenSettings(fileExeName, ref genSettings) != 0)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedConfigFile);
                }

                int pgdKey = GetPgdKey();
                if (pgdKey == 0)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnInitialize);
                }

                // ErrorCode 初期化
                LastErrorCodeGeneratePDF = 0;

                string pdfFileName = fileName;
                string multiPathName = pvmtToAnsiPathWithNoErr(fileName);

                // Extension filtering uses the path as given, while the security check and the
                // engine probe use the converted multibyte path. A non-zero result from either
                // filter ends the check with 0 without asking the engine.
                if (CheckExceptFileExt(pdfFileName, genSettings) != 0)
                {
                    return 0;
                }

                ret = CheckPDFSecurity(multiPathName, genSettings);
                if (ret != 0)
                {
                    return 0;
                }

                Rk2PdfNaPgdfile.FILE_INFO fileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
                fileInfo.filename = multiPathName;
                fileInfo.page = 1;

                // The engine probe receives the multibyte path with page set to 1. A return of 0
                // means unsupported and maps to 0; any other value maps to 1.
                ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_CHECK_SUPPORTED, pgdKey, ref fileInfo);

                if (ret == 0)
                {
                    return 0;
                }
                return 1;
            }
        }

        //------------------------------------------------------------------------
        // PDF/TIFFファイルの結合
        //  inputPdfFileNames :入力PDF/TIFFファイル
        //  outputPdfFileName :出力PDFファイル
        //------------------------------------------------------------------------
        public void MergeFiles(List<string> inputPdfFileNames, string outputPdfFileName)
        {
            // エラーコード初期化
            InitErrorCodeVariable();
            // Rk2PdfEditインスタンスのチェック
            TrialInited();

            // 入力pdfファイルリストが空の場合
            if (inputPdfFileNames.Count < 1)
            {
                // An empty list is rejected with FewListItem, with an error detail of 1, before
                // any native call is made.
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.FewListItem;
                m_ErrorDetaile = 1;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FewListItem);
            }
            int ret = 0;

            // 入力PDFの総ページ数
            int totalPageCount = 0;
            // In the first pass, each input's page count is read through Cipfile, stored in
            // pageCountList in input order and summed into totalPageCount. The second pass uses
            // these counts to size and fill the native page array.
            List<int> pageCountList = new List<int>(inputPdfFileNames.Count);

            Rk2PdfNaHeaders.PDF_PAGE_IMG pdfPageImg = new Rk2PdfNaHeaders.PDF_PAGE_IMG();
            // pdfPageImg and cipDocInfo are reused across all inputs, so nPageNumber is set back
            // to 1 before each query.
            Rk2PdfNaCipfile.CIPDOCINFO cipDocInfo = new Rk2PdfNaCipfile.CIPDOCINFO();
            for (int index = 0; index < inputPdfFileNames.Count; index++)
            {
                // The same conversion is repeated in the second pass, so both passes work with
                // identical multibyte names.
                string multiPdfFileName = pvmtToAnsiPathWithNoErr(inputPdfFileNames[index]);

                // ページ数取得
                cipDocInfo.nPageNumber = 1;
                // Only document-level information is wanted, so page 1 is requested and the image
                // data returned for it is released at once. The image-info handle is freed with
                // GlobalFree and zeroed so pdfPageImg no longer refers to it, and then
                // LoadPage_Free releases the rest together with an empty text block.
                ret = Rk2PdfNaCipfile.CIPFileLoad_GetFileInfo(multiPdfFileName, ref pdfPageImg, ref cipDocInfo);
                if (pdfPageImg.hPdfImgInfos != IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalFree(pdfPageImg.hPdfImgInfos);
                    pdfPageImg.hPdfImgInfos = IntPtr.Zero;
                }

                Rk2PdfNaHeaders.PDF_PAGE_TXT pdfPageTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();
                Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref pdfPageImg, ref pdfPageTxt);

                // Error処理
                if (ret <= 0)
                {
                    // A return of 0 or less is a load failure. m_ErrorDetaile records the 1-based
                    // position of the failing file (the third file gives 3). The Trial checks
                    // throw NotExist, CanNotOpen or UnSupportPDF when one applies, and RunTime is
                    // thrown only when all three checks pass.
                    m_ErrorDetaile = index + 1;
                    TrialFileExist(multiPdfFileName);
                    TrialOpenPDF(multiPdfFileName);
                    TrialSupportPdf(multiPdfFileName);
                    m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }
                // A negative page count is clamped to 0, so that file adds no entries to the merge
                // rather than lowering the total.
                if (cipDocInfo.nTotalPage < 0)
                {
                    cipDocInfo.nTotalPage = 0;
                }
                totalPageCount += cipDocInfo.nTotalPage;
                pageCountList.Add(cipDocInfo.nTotalPage);
            }

            // インプットファイル格納用メモリの確保
            IntPtr iFPtr = new IntPtr();
            Type iType = typeof(Rk2PdfNaPgdfile.FILE_INFO);
            // The native block holds one FILE_INFO per output page. For input A with 2 pages and
            // input B with 3 pages, totalPageCount is 5 and the block is filled as A1, A2, B1, B2,
            // B3, which is the page order of the merged PDF.
            int iSize = Marshal.SizeOf(iType) * totalPageCount;
            iFPtr = Marshal.AllocCoTaskMem(iSize);

            // [in]検証用の結合対象ファイル配列 フォーマット
            IntPtr basePtr = iFPtr;
            int totalPageNo = 0;
            int iSize2 = Marshal.SizeOf(iType);
            // fileInfo is reused: filename is set once per input and page once per entry, and
            // totalPageNo ends equal to totalPageCount.
            Rk2PdfNaPgdfile.FILE_INFO fileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
            for (int index = 0; index < inputPdfFileNames.Count; index++)
            {
                string multiPdfFileName = pvmtToAnsiPathWithNoErr(inputPdfFileNames[index]);

                fileInfo.filename = multiPdfFileName;
                for (int pageNo = 1; pageNo <= pageCountList[index]; pageNo++)
                {
                    fileInfo.page = pageNo;
                    // Each entry is written at basePtr, which then advances by one structure size.
                    // fDeleteOld is false because the memory comes fresh from AllocCoTaskMem and
                    // holds no earlier structure to release.
                    Marshal.StructureToPtr(fileInfo, basePtr, false);
                    basePtr += iSize2;
                    totalPageNo++;
                }
            }

            // 一時出力先ディレクトリへの出力
            CopyFileToTempDirInfo copyFileToTempDirInfo = new CopyFileToTempDirInfo();
            // Both flags are set before the try block, so the finally block's pvmtdDeleteTempDir
            // sees a defined state even when the temporary copy step fails.
            copyFileToTempDirInfo.bDirCreate = false;
            copyFileToTempDirInfo.bPathChange = false;
            try
            {
                // マルチパスに変換
                outputPdfFileName = pvmtToAnsiPathWithNoErr(outputPdfFileName);

                // pvmtdCopyFileToTempDir supplies filePathName, the path that is actually written,
                // which can differ from the requested output path. A return of -1 is reported as
                // FailedTempDir.
                if (pvmtdCopyFileToTempDir(outputPdfFileName, false, false, ref copyFileToTempDirInfo, false) == -1)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedTempDir);
                }

                // PDFの生成を行う
                bool result = PagesToSaveFile(iFPtr, totalPageCount, copyFileToTempDirInfo.filePathName);

                // The page array is freed as soon as PagesToSaveFile returns and before its result
                // is checked, so the error paths below need not free it.
                Marshal.FreeCoTaskMem(iFPtr);

                if (result == false)
                {
                    int pgdKey = GetPgdKey();
                    // On failure the engine's error code is stored in m_ErrorDetaile. The value
                    // 1506 maps to FailedOutputPDF and any other value maps to RunTime.
                    ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref m_ErrorDetaile);
                    if (m_ErrorDetaile == 1506)  //1506 = ApiError ファイル出力先が指定されていない等
                    {
                        m_LastErrorCode = Rk2PdfEditException.PdfEdtError.FailedOutputPDF;
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedOutputPDF);
                    }
                    m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }

                // 一時ディレクトリを作成していたら最終ファイル出力先へコピーする
                if (copyFileToTempDirInfo.bDirCreate == true)
                {
                    // When a temporary directory was created, the PDF was written there and is
                    // copied onto the final output, replacing any existing file. Otherwise it was
                    // written to its final place directly.
                    System.IO.File.Copy(copyFileToTempDirInfo.filePathName, outputPdfFileName, true);
                }
            }
            finally
            {
                // 一時出力先ディレクトリの削除
                pvmtdDeleteTempDir(ref copyFileToTempDirInfo);
            }
        }

        //------------------------------------------------------------------------
        // PDFの分割
        //  inputPdfFileName   :入力PDF
        //  outputPdfFileName  :出力PDF
        //  separatePageCount  :ページ数
        //------------------------------------------------------------------------
        public void SeparateFile(string inputPdfFileName, string outputPdfFileName, int separatePageCount)
        {
            // エラーコード初期化
            InitErrorCodeVariable();
            // Rk2PdfEditインスタンスのチェック
            TrialInited();

            // 出力ページ数の数値チェック
            if (separatePageCount <= 0)
            {
                // A page count of zero or less is rejected with InvalidPage before any path
                // conversion or native call.
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);
            }

            // マルチパスに変換
            inputPdfFileName = pvmtToAnsiPathWithNoErr(inputPdfFileName);
            // Both paths are converted once here. Every later use, including the numbered
            // per-chunk file names, is built from the converted output path.
            outputPdfFileName = pvmtToAnsiPathWithNoErr(outputPdfFileName);

            int ret = 0;

            // 元のPDFファイルの総ページ数
            int totalPageCount = 0;

            Rk2PdfNaHeaders.PDF_PAGE_IMG pdfPageImg = new Rk2PdfNaHeaders.PDF_PAGE_IMG();
            Rk2PdfNaCipfile.CIPDOCINFO cipDocInfo = new Rk2PdfNaCipfile.CIPDOCINFO();
            cipDocInfo.nPageNumber = 1;
            // The page count is read the same way as in MergeFiles: page 1 is loaded for its
            // document information and its image data is released immediately.
            ret = Rk2PdfNaCipfile.CIPFileLoad_GetFileInfo(inputPdfFileName, ref pdfPageImg, ref cipDocInfo);
            if (pdfPageImg.hPdfImgInfos != IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(pdfPageImg.hPdfImgInfos);
                pdfPageImg.hPdfImgInfos = IntPtr.Zero;
            }
            Rk2PdfNaHeaders.PDF_PAGE_TXT pdfPageTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();
            Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref pdfPageImg, ref pdfPageTxt);
            if (ret <= 0)
            {
                TrialFileExist(inputPdfFileName);
                TrialOpenPDF(inputPdfFileName);
                TrialSupportPdf(inputPdfFileName);
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
            // A negative count is an InvalidPage error here, whereas MergeFiles clamps it to 0.
            if (cipDocInfo.nTotalPage < 0)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);

            }
            totalPageCount = cipDocInfo.nTotalPage;

            // The writer's function information is fetched once and attached to every save
            // request. Its multi field is tested below.
            Rk2PdfNaPgdfile.FUNC_INFO funcInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_PDF, true);

            Type iType = typeof(Rk2PdfNaPgdfile.FILE_INFO);
            int iSize = Marshal.SizeOf(iType);
            // The block lists every input page in order, one FILE_INFO each. A chunk is later
            // selected by moving pFileInfo forward inside this block rather than by building a new
            // array.
            IntPtr iFPtr = Marshal.AllocCoTaskMem(iSize * totalPageCount);

            Rk2PdfNaPgdfile.FILE_INFO fileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
            fileInfo.filename = inputPdfFileName;
            IntPtr basePtr = iFPtr;
            int pageCount = 0;
            for (int pageNo = 1; pageNo <= totalPageCount; pageNo++)
            {
                fileInfo.page = pageNo;
                Marshal.StructureToPtr(fileInfo, basePtr, false);
                basePtr += iSize;
                pageCount++;
            }

            Rk2PdfNaPgdfile.SAVE_FILE saveFile = new Rk2PdfNaPgdfile.SAVE_FILE();
            // With this flag false, saveFile.mode becomes 4.
            bool iWriteControlInfo = false;		// 制御情報の保存フラグ
            if (iWriteControlInfo == true)
            {
                saveFile.mode = 2;
            }
            else
            {
                saveFile.mode = 4;
            }
            saveFile.filename = outputPdfFileName;
            saveFile.funcinfo = funcInfo;
            saveFile.num = totalPageCount;
            saveFile.pFileInfo = iFPtr;
            // num starts at the full page count, and the chunked branch below replaces it for each
            // chunk.
            saveFile.over_write = 1;
            // When multi is 0 and there is more than one page, sequential numbering is turned on
            // and a trailing underscore part is removed from the file name. For C:\dir\name_x.pdf,
            // val1 becomes C:\dir, val2 becomes \name, and .pdf is kept, giving C:\dir\name.pdf.
            // This rename only reaches the output when separatePageCount is 1, because the chunked
            // branch sets its own name for each chunk.
            if (saveFile.funcinfo.multi == 0 && totalPageCount != 1)
            {
                // 違う場合は単独出力に変更
                saveFile.seqinfo.save_seq = 1;
                saveFile.seqinfo.keta = 3;
                saveFile.seqinfo.start_num = 1;
                saveFile.seqinfo.increment = 1;

                string val1 = saveFile.filename;
                string val2 = saveFile.filename;

                int i = val2.LastIndexOf('\\');
                if (i > 0)
                {
                    val1 = val2.Substring(0, i);
                    val2 = val2.Substring(i);

                    i = val2.LastIndexOf('_');
                    if (i > 0)
                    {
                        string strtmp = val2;
                        // The extension is taken from the last dot in the file part, and val2 is
                        // cut at its last underscore, so everything from the underscore up to that
                        // dot is dropped.
                        int extIndex = strtmp.LastIndexOf('.');
                        strtmp = strtmp.Substring(extIndex);
                        val2 = val2.Substring(0, i);
                        saveFile.filename = val1 + val2 + strtmp;
                    }
                }
            }

            // セーブファイルフォーマットを格納
            int pgdKey = GetPgdKey();
            // With one page per file, a single save request covers all pages with sequential
            // numbering set to start 1 and step 1. On failure the page array is freed first, then
            // the engine error code is read into m_ErrorDetaile and RunTime is thrown.
            if (separatePageCount == 1)
            {
                saveFile.seqinfo.save_seq = 1;
                saveFile.seqinfo.keta = 4;
                saveFile.seqinfo.start_num = 1;
                saveFile.seqinfo.increment = 1;
                ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, pgdKey, ref saveFile);
                // enumfile is released with GlobalFree and zeroed after every save, whether or not
                // the save succeeded.
                if (saveFile.enumfile != IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalFree(saveFile.enumfile);
                    saveFile.enumfile = IntPtr.Zero;
                }
                if (ret == 0)
                {
                    Marshal.FreeCoTaskMem(iFPtr);		//SetSaveFileFormatで確保
                    ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref m_ErrorDetaile);
                    m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }
            }
            else
            {
                string fname = outputPdfFileName;
                string ext = "";
                // The extension is split off only when the last dot comes after the last
                // backslash, so a dot in a folder name is not taken as an extension. Without such
                // a dot, ext stays empty. For C:\out\report.pdf the base is C:\out\report and the
                // extension is .pdf, giving C:\out\report_0001.pdf and so on.
                if (outputPdfFileName.LastIndexOf('\\') < outputPdfFileName.LastIndexOf('.'))
                {
                    fname = outputPdfFileName.Substring(0, outputPdfFileName.LastIndexOf('.'));
                    ext = outputPdfFileName.Substring(outputPdfFileName.LastIndexOf('.'));
                }
                int step = separatePageCount;
                int num = totalPageCount;
                int no = 1;
                saveFile.num = step;
                // Each pass writes one chunk of up to step pages. For 10 pages and
                // separatePageCount 4, _0001 receives pages 1-4 and _0002 receives pages 5-8. On
                // the third pass num is 2, which is less than step, so saveFile.num drops to 2 and
                // _0003 receives pages 9-10. num then becomes -2 and the loop ends.
                while (num > 0)
                {
                    saveFile.filename = fname + String.Format("_{0:0000}", no) + ext;
                    if (step > num)
                    {
                        saveFile.num = num;
                    }
                    ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, pgdKey, ref saveFile);
                    if (saveFile.enumfile != IntPtr.Zero)
                    {
                        Rk2PdfNaWin32.GlobalFree(saveFile.enumfile);
                        saveFile.enumfile = IntPtr.Zero;
                    }
                    if (ret == 0)
                    {
                        Marshal.FreeCoTaskMem(iFPtr);		//SetSaveFileFormatで確保
                        ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref m_ErrorDetaile);
                        m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    num -= step;
                    no++;
                    // pFileInfo moves forward by step entries within the one page array, so the
                    // next request starts at the first page not yet written. iFPtr stays at the
                    // start of the block for the final free.
                    saveFile.pFileInfo = (IntPtr)saveFile.pFileInfo + iSize * step;
                }
            }

            // This free is reached only after every save request has succeeded.
            Marshal.FreeCoTaskMem(iFPtr);
        }

        //------------------------------------------------------------------------
        // Pdfへのテキスト追加
        //------------------------------------------------------------------------
        public void AddText(string inputPdfFileName, Rk2PdfAddTextInfo addTextInfo)
        {
            // ファイル名をマルチパスに変換
            string postFileName = inputPdfFileName;
            // postFileName keeps the path as the caller passed it. The converted path is used for
            // all reading, and postFileName is the file overwritten at the end.
            inputPdfFileName = pvmtToAnsiPathWithNoErr(inputPdfFileName);

            int ret = 0;

            Rk2PdfNaHeaders.PDF_PAGE_IMG pdfPageImg = new Rk2PdfNaHeaders.PDF_PAGE_IMG();
            Rk2PdfNaCipfile.CIPDOCINFO cipDocInfo = new Rk2PdfNaCipfile.CIPDOCINFO();
            // The requested page is loaded here, rather than page 1, so that page's size in
            // pdfPageImg can size the text PDF below.
            cipDocInfo.nPageNumber = addTextInfo.PageNumber;
            ret = Rk2PdfNaCipfile.CIPFileLoad_GetFileInfo(inputPdfFileName, ref pdfPageImg, ref cipDocInfo);
            if (pdfPageImg.hPdfImgInfos != IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(pdfPageImg.hPdfImgInfos);
                pdfPageImg.hPdfImgInfos = IntPtr.Zero;
            }
            Rk2PdfNaHeaders.PDF_PAGE_TXT pdfPageTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();
            Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref pdfPageImg, ref pdfPageTxt);

            // Error処理
            if (ret <= 0)
            {
                TrialFileExist(inputPdfFileName);
                TrialOpenPDF(inputPdfFileName);
                TrialSupportPdf(inputPdfFileName);

                // After the Trial checks, a known total smaller than PageNumber gives InvalidPage.
                // A total of 0 skips that test and ends in RunTime.
                if ((cipDocInfo.nTotalPage != 0) && (cipDocInfo.nTotalPage < addTextInfo.PageNumber))
                {
                    m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);
                }

                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            // テキスト情報Nullの場合
            if (string.IsNullOrEmpty(addTextInfo.Text))
            {
                // 何もしない
                return;
            }

            // テキストを含んだPDFの生成
            Rk2PdfAddText raku2PdfAddText;
            // The temporary base name joins a dash, the input's file name and a random name inside
            // the system temp folder, so repeated calls on the same file are unlikely to share
            // temporary files. Three suffixes then name the text-only PDF, the overlaid page and
            // the rebuilt document.
            string outFileName = Path.GetFileName(inputPdfFileName);
            string randomFileName = Path.GetRandomFileName();
            string tmpPathName = pvmtToAnsiPathWithNoErr(Path.GetTempPath());

            // テキストを含んだPDFの一時出力先
            string tmpFileName = Path.Combine(tmpPathName, "-" + outFileName + randomFileName);

            // テキスト単独PDFの一時出力名
            string tmpFileName1 = tmpFileName + "-AddTextTmp1.pdf";
            // マージ対象PDFとテキストを含んだPDFのマージ後PDFの一時出力名
            string tmpFileName2 = tmpFileName + "-AddTextTmp2.pdf";
            // マージ対象PDFの一時出力名
            string tmpFileName3 = tmpFileName + "-AddTextTmp3.pdf";

            // 既存の一時出力先を削除
            File.Delete(tmpFileName1);
            // File.Delete does not fail when a file does not exist, so removing leftovers with the
            // same names works on a first run too.
            File.Delete(tmpFileName2);
            File.Delete(tmpFileName3);

            // テキストを含んだPDFの生成
            string text = addTextInfo.Text;
            // textLength is at least 1 here because empty text returned earlier, so the divisions
            // below always have a non-zero divisor.
            int textLength = text.Length;
            int textXUnitDist = Math.Abs((int)(addTextInfo.Rect.Width / textLength));
            int textYUnitDist = Math.Abs((int)(addTextInfo.Rect.Height));
            // Characters are first spread evenly across the rectangle width on one line. If that
            // step is narrower than the font size, the text wraps: the line count is the rectangle
            // height over the font size, and both steps are recomputed, with 0 replaced by 1 in
            // each divisor. Example: a 100 by 20 rectangle, 10 characters and size 12 give a first
            // step of 10, below 12. That yields 1 line, 10 characters per line, an X step of 10
            // and a Y step of 20.
            if (textXUnitDist < addTextInfo.FontSize)
            {
                int textYLine = (int)(addTextInfo.Rect.Height / addTextInfo.FontSize);
                int textXLine = textLength / (textYLine == 0 ? 1 : textYLine);
                textXUnitDist = Math.Abs((int)(addTextInfo.Rect.Width / (textXLine == 0 ? 1 : textXLine)));
                textYUnitDist = Math.Abs((int)(addTextInfo.Rect.Height / (textYLine == 0 ? 1 : textYLine)));
            }
            List<Rk2PdfNaHeaders.PDF_TXT> txtDataList = new List<Rk2PdfNaHeaders.PDF_TXT>(textLength);
            Rk2PdfNaHeaders.PDF_TXT txtData = new Rk2PdfNaHeaders.PDF_TXT();
            txtData.posX = (int)addTextInfo.Rect.X;
            txtData.posY = (int)addTextInfo.Rect.Y;
            // height takes the smaller of the horizontal step and the font size, and width the
            // smaller of the vertical step and the font size. With the example above, height is 10
            // and width is 12.
            txtData.height = Math.Min(textXUnitDist, (int)addTextInfo.FontSize);
            txtData.width = Math.Min(textYUnitDist, (int)addTextInfo.FontSize);
            // 1行のテキスト表示制御用
            int textLineDist = txtData.posX + (int)(addTextInfo.Rect.Width);
            for (int i = 0; i < textLength; i++)
            {
                txtData.text = text.Substring(i, 1);
                txtDataList.Add(txtData);

                txtData.posX += textXUnitDist;
                if (txtData.posX > textLineDist)
                {
                    // 行を更新する
                    txtData.posX = (int)addTextInfo.Rect.X;
                    txtData.posY += textYUnitDist;
                }
            }

            raku2PdfAddText = new Rk2PdfAddText();
            // The text-only PDF takes the target page's height and width from pdfPageImg, so its
            // single page has the same size as the page it is overlaid on. The OCR language
            // argument is fixed to Japanese.
            raku2PdfAddText.CreateTextPdf(tmpFileName1,
                    (int)pdfPageImg.pageHeight, (int)pdfPageImg.pageWidth,
                    72 /*文字データはPointで渡すのでDPI変換を行わないように動かす*/, 72,
                    Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangJapanese,
                    addTextInfo.FontName, (int)addTextInfo.FontSize,
                    txtDataList, false);

            // マージするページを作成
            List<string> tmpPdfFileList = new List<string>(2);
            // MergePage receives two sources, PageNumber of the input and page 1 of the text PDF,
            // and writes their combination to tmpFileName2. That file is then used below as a
            // single page.
            tmpPdfFileList.Add(inputPdfFileName);
            tmpPdfFileList.Add(tmpFileName1);
            List<int> tmpPageList = new List<int>(2);
            tmpPageList.Add(addTextInfo.PageNumber);
            tmpPageList.Add(1);
            Rk2PdfMergePageInfo mergePageInfo = new Rk2PdfMergePageInfo();
            mergePageInfo.BackgroundColor = new System.Windows.Media.Color();
            mergePageInfo.BorderWidth = -1;
            mergePageInfo.BorderColor = new System.Windows.Media.Color();

            // 対象ページとテキストを含んだPDFをマージする
            MergePage(tmpPdfFileList, tmpPageList, tmpFileName2, mergePageInfo, Rk2PdfNaImageFileIo.MergeMode.MERGE_MODE_COINCIDE);

            // インプットファイル格納用メモリの確保
            IntPtr mFPtr = new IntPtr();
            Type mType = typeof(Rk2PdfNaPgdfile.FILE_INFO);
            int mSize = Marshal.SizeOf(mType);
            // The rebuilt document has exactly nTotalPage entries. Every page comes from the input
            // except PageNumber, which is replaced by page 1 of tmpFileName2. For a 3-page input
            // with PageNumber 2, the order is input page 1, tmpFileName2 page 1, input page 3.
            mFPtr = Marshal.AllocCoTaskMem(mSize * cipDocInfo.nTotalPage);

            // [in]検証用の結合対象ファイル配列 フォーマット
            IntPtr basePtr = mFPtr;
            Rk2PdfNaPgdfile.FILE_INFO fileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
            for (int pageNo = 1; pageNo <= cipDocInfo.nTotalPage; pageNo++)
            {
                // 追加対象ページの場合はそのページを、それ以外は追加前のページを対象にパスを構築する
                if (pageNo == addTextInfo.PageNumber)
                {
                    fileInfo.filename = tmpFileName2;
                    fileInfo.page = 1;
                }
                else
                {
                    fileInfo.filename = inputPdfFileName;
                    fileInfo.page = pageNo;
                }

                Marshal.StructureToPtr(fileInfo, basePtr, false);
                basePtr += mSize;
            }

            // 対象ページが結合されたPDFを生成する
            bool result = PagesToSaveFile(mFPtr, cipDocInfo.nTotalPage, tmpFileName3);

            Marshal.FreeCoTaskMem(mFPtr);

            // 呼び出し元のファイルに上書きする
            if (result == true)
            {
                // Only a successful rebuild overwrites the caller's original file. The temporary
                // files are deleted on both paths, and the error is raised only after that
                // cleanup.
                File.Copy(tmpFileName3, postFileName, true);
            }

            // 一時ファイルの削除
            File.Delete(tmpFileName1);
            File.Delete(tmpFileName2);
            File.Delete(tmpFileName3);

            if (result == false)
            {
                int pgdKey = GetPgdKey();
                ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdKey, ref m_ErrorDetaile);
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
        }

        //--------------------------------------------------------------------
        //  プログレスイベントの発行
        //--------------------------------------------------------------------
        protected virtual void OnProgress(Rk2PdfProgressEventArgs e)
        {
            // a is called with this instance and e only when it is not null, so raising progress
            // with nothing assigned does nothing.
            if (a != null)
            {
                a(this, e);
            }
        }

        //--------------------------------------------------------------------
        //  エラーコード変数の初期化
        //--------------------------------------------------------------------
        internal void InitErrorCodeVariable()
        {
            // エラーコード変数(m_LastErrorCode)の初期化
            m_LastErrorCode = Rk2PdfEditException.PdfEdtError.None;
            // エラーコード変数(m_ErrorDetaile)の初期化
            m_ErrorDetaile = 0;
        }

        //--------------------------------------------------------------------
        //  PDF編集オブジェクトの初期化の試験
        //--------------------------------------------------------------------
        internal void TrialInited()
        {
            // A pgd_openInfo.key of 0 is treated as uninitialized and throws. A call from a thread
            // other than sm_InitThreadId only sets DiffThread in m_LastErrorCode without throwing,
            // so the operation continues and a caller must read the code to notice.
            if (pgd_openInfo.key == 0)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.UnInitialize;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnInitialize);
            }

            int iCurrentThreadId = Thread.CurrentThread.ManagedThreadId;
            if (iCurrentThreadId != sm_InitThreadId)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.DiffThread;
            }
        }

        //--------------------------------------------------------------------
        //  オープン済みファイルの試験
        //--------------------------------------------------------------------
        internal void TrialFileOpened()
        {
            // A null or an empty m_OpenFilePath both count as no file being open.
            if ((m_OpenFilePath == null) || (m_OpenFilePath.Length <= 0))
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.NotOpen;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.NotOpen);
            }
        }

        //--------------------------------------------------------------------
        //  ファイルの存在チェック
        //--------------------------------------------------------------------
        internal void TrialFileExist(string fileName)
        {
            // File.Exists also returns false for a null, invalid or inaccessible path, so all of
            // these are reported as NotExist.
            if (!File.Exists(fileName))
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.NotExist;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.NotExist);
            }
        }

        //--------------------------------------------------------------------
        //  ファイルオープンのテスト
        //--------------------------------------------------------------------
        internal void TrialOpenPDF(string fileName)
        {
            try
            {
                // The file is opened for reading and closed immediately only to prove it can be
                // opened. Any exception, whether from sharing, permissions or the path, becomes
                // CanNotOpen and is passed along to the new exception.
                using (FileStream fs = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                }
            }
            catch (Exception e)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.CanNotOpen;
                throw new Rk2PdfEditException(e, Rk2PdfEditException.PdfEdtError.CanNotOpen);
            }
        }

        //--------------------------------------------------------------------
        //  ファイルが、サポートしているＰＤＦ形式かどうかのチェック
        //--------------------------------------------------------------------
        internal void TrialSupportPdf(string fileName)
        {
            try
            {
                Rk2PdfNaCipfile.CIPDOCINFO pdfDocInfo = new Rk2PdfNaCipfile.CIPDOCINFO();
                // A non-zero result means supported and returns quietly. A zero result, or any
                // exception from the native call, falls through to UnSupportPDF.
                int iRet = Rk2PdfNaCipfile.CIPFileLoad_CheckSupported(fileName, ref pdfDocInfo);
                if (iRet != 0)
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            m_LastErrorCode = Rk2PdfEditException.PdfEdtError.UnSupportPDF;
            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnSupportPDF);
        }

        //------------------------------------------------------------------------
        #region "ビットマップ情報構造体"
        //------------------------------------------------------------------------
        public static Rk2PdfBmpInfo GetBitmapInfo(MemoryStream bitmapData, BitmapDataFrom bitmapDataFrom)
        {

            // ColorMap and DIB input give null, as does any value not handled below. Every
            // failure, including an exception while reading, is returned as null rather than
            // thrown.
            if (bitmapDataFrom == BitmapDataFrom.ColorMap || bitmapDataFrom == BitmapDataFrom.DIB)
            {
                // サポートしていない
                return null;
            }

            BinaryReader reader = null;
            MemoryStream membuffer = null;
            Int64 basePosition = -1;

            try
            {
                Rk2PdfBmpInfo bmpInfo = new Rk2PdfBmpInfo();

                // ビットマップファイルヘッダのサイズ
                int iBitmapFileHeaderSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPFILEHEADER));
                // ビットマップヘッダのサイズ
                int iBitmapInfoHeaderSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));

                int iReadIniPosition = 0;
                // With a file header, the info header starts right after BITMAPFILEHEADER; with
                // InfoHeader input it starts at offset 0. The position is absolute from the start
                // of the stream, not relative to the caller's current position.
                if (bitmapDataFrom == BitmapDataFrom.File || bitmapDataFrom == BitmapDataFrom.FileHeaderPpmZero)
                {
                    // ビットマップが入っている位置から読み込む
                    iReadIniPosition = iBitmapFileHeaderSize;
                }
                else if (bitmapDataFrom == BitmapDataFrom.InfoHeader || bitmapDataFrom == BitmapDataFrom.InfoHeaderPpmZero)
                {
                    iReadIniPosition = 0;
                }
                else
                {
                    return null;
                }

                // ビットマップ情報ヘッダの取得
                byte[] bmiBitmapInfo = new byte[iBitmapInfoHeaderSize + 24];

                // The caller's position is saved before seeking, and the finally block restores it
                // once it has been saved, so the stream is left where it was on every return path
                // after this point.
                basePosition = bitmapData.Position;
                bitmapData.Position = iReadIniPosition;
                bitmapData.Read(bmiBitmapInfo, 0, iBitmapInfoHeaderSize);

                // ストリームを再作成
                membuffer = new MemoryStream(bmiBitmapInfo);
                membuffer.Position = 0;
                reader = new BinaryReader(membuffer);

                // The first field of BITMAPINFOHEADER holds its own size. A value other than the
                // expected structure size means the bytes do not have this header layout, and null
                // is returned.
                uint result = reader.ReadUInt32();
                // ビットマップ情報ヘッダとして正しく読み込めているか確認する
                if (result != iBitmapInfoHeaderSize)
                {
                    return null;
                }
                Rk2PdfNaWin32.BITMAPINFOHEADER bitmapInfoHeader = new Rk2PdfNaWin32.BITMAPINFOHEADER();
                bitmapInfoHeader.biSize = result;
                // The fields are read in the header's declaration order, little-endian as
                // BinaryReader always reads them.
                bitmapInfoHeader.biWidth = reader.ReadInt32();
                bitmapInfoHeader.biHeight = reader.ReadInt32();
                bitmapInfoHeader.biPlanes = reader.ReadUInt16();
                bitmapInfoHeader.biBitCount = reader.ReadUInt16();
                bitmapInfoHeader.biCompression = reader.ReadUInt32();
                bitmapInfoHeader.biSizeImage = reader.ReadUInt32();
                bitmapInfoHeader.biXPelsPerMeter = reader.ReadInt32();
                bitmapInfoHeader.biYPelsPerMeter = reader.ReadInt32();
                bitmapInfoHeader.biClrUsed = reader.ReadUInt32();
                bitmapInfoHeader.biClrImportant = reader.ReadUInt32();

                // BITMAPINFOHEADERの構造体をRk2PdfBmpInfoに格納する
                bmpInfo.biWidth = bitmapInfoHeader.biWidth;
                bmpInfo.biHeight = bitmapInfoHeader.biHeight;
                bmpInfo.biBitCount = bitmapInfoHeader.biBitCount;
                bmpInfo.biCompression = bitmapInfoHeader.biCompression;
                bmpInfo.biSizeImage = bitmapInfoHeader.biSizeImage;

                // dpi 単位 小数点以下四捨五入
                // 25.4 / 1000 はメートルからインチへの換算値
                bmpInfo.biXDpi = (Int32)Math.Floor((double)bitmapInfoHeader.biXPelsPerMeter * 25.4 / 1000 + 0.5);
                // Example: 11811 pixels per metre gives 11811 × 25.4 / 1000 = 299.9994, and adding
                // 0.5 then taking the floor gives 300 dpi. Both axes are converted the same way.
                bmpInfo.biYDpi = (Int32)Math.Floor((double)bitmapInfoHeader.biYPelsPerMeter * 25.4 / 1000 + 0.5);

                bmpInfo.biClrUsed = bitmapInfoHeader.biClrUsed;
                bmpInfo.biClrImportant = bitmapInfoHeader.biClrImportant;


                return bmpInfo;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Closing the BinaryReader also closes membuffer, so membuffer is closed directly
                // only when the reader was never created.
                if (reader != null)
                {
                    reader.Close();
                }
                else if (membuffer != null)
                {
                    membuffer.Close();
                }

                if (basePosition != -1)
                {
                    // ストリームを呼び元の状態に戻す
                    bitmapData.Position = basePosition;
                    basePosition = -1;
                }
            }
        }
        //------------------------------------------------------------------------
        #endregion
        //------------------------------------------------------------------------
        #region "Rk2PdfCheckPdfFormat"
        //------------------------------------------------------------------------
        public static uint Rk2PdfCheckPdfFormat(string pdfFileName)
        {
            // The static Init and Exit bracket a single native format check, and Exit runs on both
            // the failure path and the success path.
            pdfFileName = pvmtToAnsiPathWithNoErr(pdfFileName);

            uint pdfType = 0;
            int ret = 0;
            Init();
            ret = Rk2PdfNaCipfile.CIPFile_CheckPdfFormat(pdfFileName, ref pdfType);
            // A non-zero return from CIPFile_CheckPdfFormat counts as failure and yields 0.
            // Otherwise the value written into pdfType is returned unchanged.
            if (ret != 0)
            {
                Exit();
                return 0;
            }
            Exit();
            // 判定結果
            return pdfType;
        }
        //------------------------------------------------------------------------
        #endregion
        //------------------------------------------------------------------------
    }
}
