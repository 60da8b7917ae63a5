/*
 * Rk2PdfEdit wraps a native PDF library for one document at a time. OpenPDF records the file in
 * m_OpenFilePath, sometimes switching it to a temporary copy kept in m_OpenFilePathCopyInfo, and
 * ClosePDF deletes that copy and clears the path and m_PageCache. The query, text, search and
 * image methods in between pass m_OpenFilePath to the native calls and read page parameters
 * through GetPageCacheData. The image methods hand back WPF BitmapImage objects, GDI+ files or BMP
 * streams, and GetAsBitmapStreamResize can first shrink a high-resolution page through a DIB in
 * global memory. MergePage needs no open file and works on its own lists of paths, with most
 * failure paths storing m_LastErrorCode before throwing Rk2PdfEditException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Printing;
using System.Drawing;
using TELDANEX.Raku2.Core.PdfLib;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>
    /// PDFヘッダ修正クラス
    /// </summary>
    public partial class Rk2PdfEdit : IDisposable
    {
        /// <summary>
        /// PDFファイルをオープンする
        /// </summary>
        /// <exception cref="Rk2PdfEditException">ScanSnapPDFファイルでない場合</exception>
        /// <exception cref="Rk2PdfEditException">ファイルのオープンに失敗場合</exception>
        public void OpenPDF(String inputFileName)
        {
            InitErrorCodeVariable();

            // Only one file may be open per instance: a non-null m_OpenFilePath means OpenPDF
            // succeeded earlier and ClosePDF has not run, so a second open fails with HasOpened.
            if (this.m_OpenFilePath != null)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.HasOpened;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.HasOpened);
            }

            // The trimmed path is stored before the copy, and every later native call in this
            // class reads m_OpenFilePath rather than the caller's argument.
            this.m_OpenFilePath = inputFileName.Trim();

            //パスをテンポラリパス(半角)に変換
            int rc = pvmtdCopyFileToTempDir(m_OpenFilePath, false, true, ref m_OpenFilePathCopyInfo, true);
            // -1 is the only result from the copy helper treated as failure here.
            if (rc == -1)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.FailedTempDir;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedTempDir);
            }
            // When the helper created a temporary directory or changed the path, the copy replaces
            // the original as the working path, so later calls read the copy;
            // m_OpenFilePathCopyInfo keeps what ClosePDF needs to delete it.
            if (m_OpenFilePathCopyInfo.bDirCreate || m_OpenFilePathCopyInfo.bPathChange)
            {
                m_OpenFilePath = m_OpenFilePathCopyInfo.filePathName;
            }
        }

        /// <summary>
        /// PDFファイルをクローズする
        /// </summary>
        public void ClosePDF()
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            //テンポラリを削除
            pvmtdDeleteTempDir(ref m_OpenFilePathCopyInfo);

            // Clearing the path lets OpenPDF accept a new file, and clearing the cache drops the
            // old file's pages, whose count GetText and SearchText would otherwise take as the
            // page count.
            m_OpenFilePath = null;
            m_PageCache = null;
        }

        /// <summary>
        /// サポートしているPDFファイルかをチェックする
        /// </summary>
        /// <returns>true:サポートしているPDFファイル、false:サポートしていないPDFファイル</returns>
        /// <exception cref="Rk2PdfEditException">開いているファイルが存在しない場合</exception>
        public bool CheckSupportPDF()
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            // ドキュメント情報
            Rk2PdfNaCipfile.CIPDOCINFO stDocInfo = new Rk2PdfNaCipfile.CIPDOCINFO();

            // Only a zero result counts as unsupported; any other value, negative ones included,
            // makes this return true.
            int rc = Rk2PdfNaCipfile.CIPFileLoad_CheckSupported(m_OpenFilePath, ref stDocInfo);

            if (rc == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PDFに対するセキュリティの情報を取得する
        /// </summary>
        /// <param name="permissionInfo">パーミッション情報(出力)</param>
        /// <returns>true:サポートしています、false:PDFのセキュリティ情報の取得に失敗しました</returns>
        /// <exception cref="Rk2PdfEditException">開いているファイルが存在しない場合</exception>
        /// <exception cref="Rk2PdfEditException">実行時エラーが発生した場合</exception>
        public bool CheckSecurityPDF(Rk2PdfPermissionInfo permissionInfo)
        {
            InitErrorCodeVariable();
            TrialFileOpened();

            // パーミッション値を取得
            int permission = Rk2PdfNaCsecupdf.SecurityGetPermitValue(m_OpenFilePath);
            // A permission value of zero is the native call's failure result, so nothing below is
            // mapped from it.
            if (permission == 0)
            {
                // サポートしているPDFファイルかを最初にチェックした上でここに来ているため
                // 本処理でエラーが発生するなら実行時エラー
                // 二重チェックになっている箇所があるが、不具合取込のため
                TrialFileExist(m_OpenFilePath);
                // The checks run in this order before the RunTime fallback, and RunTime is raised
                // only if none of them throws first.
                TrialOpenPDF(m_OpenFilePath);
                TrialSupportPdf(m_OpenFilePath);
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            // With a null permissionInfo the mapping is skipped, and the call still validates the
            // file and returns a result.
            if (permissionInfo != null)
            {
                // パーミッション値を判定
                // Viewingに関する設定：open password
                permissionInfo.OpenPassword = ((permission & 1) == 1) ? false : true;
                // Printingに関する設定：印刷許可
                permissionInfo.PrintEnable =
                    (((permission & 4) == 4) ||
                     ((permission & 2052) == 2052))
                    ? false : true;
                // Printingに関する設定：印刷許可（高解像度）
                permissionInfo.PrintHighResoEnable =
                    (((permission & 4) == 4) ||
                     ((permission & 2052) == 2052))
                    ? false : true;
                // Editingに関する設定：PDFドキュメントの変更
                permissionInfo.EditEnable =
                    (((permission & 8) == 8) ||
                     ((permission & 40) == 40) ||
                     ((permission & 296) == 296))
                    ? false : true;
                // Editingに関する設定：ページの挿入、削除、回転
                permissionInfo.AssembleEnable =
                    (((permission & 8) == 8) ||
                     ((permission & 40) == 40) ||
                     ((permission & 1024) == 1024) ||
                     ((permission & 296) == 296))
                    ? false : true;
                // Copyingに関する設定：テキストやグラフィックのコピー
                permissionInfo.CopyEnable =
                    (((permission & 16) == 16) ||
                     ((permission & 528) == 528))
                    ? false : true;
                // Copyingに関する設定：視覚障害者用の拡張機能
                permissionInfo.AccessibleEnable =
                    (((permission & 16) == 16) ||
                     ((permission & 512) == 512) ||
                     ((permission & 528) == 528))
                    ? false : true;
                // Page Accessibilityに関する設定：ページの表示
                permissionInfo.PageAccessibleEnable =
                    (((permission & 60) == 60) ||
                     ((permission & 3900) == 3900))
                    ? false : true;
                // Annotatingに関する設定：テキスト注釈
                permissionInfo.AnnotateEnable =
                    (((permission & 32) == 32) ||
                     ((permission & 40) == 40) ||
                     ((permission & 288) == 288) ||
                     ((permission & 296) == 296))
                    ? false : true;
                // Form Field,Signatureに関する設定：フォームフィールドへの入力の指定
                permissionInfo.FormFieldEnable =
                    (((permission & 32) == 32) ||
                     ((permission & 8) == 8) ||
                     ((permission & 40) == 40) ||
                     ((permission & 256) == 256) ||
                     ((permission & 288) == 288) ||
                     ((permission & 296) == 296))
                    ? false : true;
                // Form Field,Signatureに関する設定：署名フィールドへの署名の指定
                permissionInfo.SignatureEnable =
                    (((permission & 32) == 32) ||
                     ((permission & 8) == 8) ||
                     ((permission & 40) == 40) ||
                     ((permission & 256) == 256) ||
                     ((permission & 288) == 288) ||
                     ((permission & 296) == 296))
                    ? false : true;
                // Form Field,Signatureに関する設定：ページテンプレートの作成
                permissionInfo.TemplatePageEnable =
                    (((permission & 32) == 32) ||
                     ((permission & 8) == 8) ||
                     ((permission & 40) == 40) ||
                     ((permission & 256) == 256) ||
                     ((permission & 288) == 288) ||
                     ((permission & 296) == 296))
                    ? false : true;
            }
            // This ORs bit 2 into permission, which is not read again, and stores the result in
            // rc. The result is -1 only when permission was already -1, so false is returned only
            // in that case and any other non-zero value returns true.
            int rc = permission |= 2;

            return (rc == -1) ? false : true;
        }


        /// <summary>
        /// ScanSnapPDFファイルかをチェックする
        /// </summary>
        /// <returns>true:ScanSnapPDFファイルである場合、false：ScanSnapPDFファイルでない場合</returns>
        /// <exception cref="Rk2PdfEditException">開いているファイルが存在しない場合</exception>
        /// <exception cref="Rk2PdfEditException">対象のファイルが存在しない場合</exception>
        /// <exception cref="Rk2PdfEditException">ファイルのオープンに失敗場合</exception>
        /// <exception cref="Rk2PdfEditException">サポートしているPDFファイルでない場合</exception>
        public bool CheckScanSnapPDF()
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            // SSPDF付加情報
            Rk2PdfNaCipfile.SSPDF_INFO stInfo = new Rk2PdfNaCipfile.SSPDF_INFO();

            int rc = Rk2PdfNaCipfile.CIPFile_GetSSPDFInfo(m_OpenFilePath, ref stInfo);

            // Zero means the ScanSnap information could not be read. The checks below throw for a
            // missing, unopenable or unsupported file, and if all of them pass the file is
            // reported as not ScanSnap rather than as an error.
            if (rc == 0)
            {
                //パス、ファイルタイプのチェックを独立して行う
                TrialFileExist(m_OpenFilePath);
                TrialOpenPDF(m_OpenFilePath);
                TrialSupportPdf(m_OpenFilePath);
                return false;
            }

            return true;
        }

        /// <summary>
        /// PDFファイルの情報を取得する
        /// </summary>
        /// <returns>PDFファイルの情報</returns>
        /// <exception cref="Rk2PdfEditException">指定のパスにファイルが存在しない場合</exception>
        /// <exception cref="Rk2PdfEditException">サポートしているPDFファイルでない場合</exception>
        /// <exception cref="Rk2PdfEditException">実行時エラーが発生した場合</exception>
        public Rk2PdfFileInfo GetFileInfo()
        {
            // ドキュメント情報
            Rk2PdfNaCipfile.PDF_DOC_INFO stDocInfo = new Rk2PdfNaCipfile.PDF_DOC_INFO();

            InitErrorCodeVariable();

            TrialFileOpened();

            // On success the native call returns the page count, so rc is used as TotalPage below.
            int rc = Rk2PdfNaCipfile.CIPFile_GetPDFDocInfo(m_OpenFilePath, ref stDocInfo);

            // Only zero is treated as failure; any other value, a negative one included, flows
            // through to TotalPage unchanged.
            switch (rc)
            {
                case 0:
                    //パス、ファイルタイプのチェックを独立して行う
                    TrialFileExist(m_OpenFilePath);
                    TrialOpenPDF(m_OpenFilePath);
                    TrialSupportPdf(m_OpenFilePath);
                    m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            Rk2PdfFileInfo pdfFileInfo = new Rk2PdfFileInfo();
            pdfFileInfo.TotalPage = rc;
            pdfFileInfo.Creator = stDocInfo.szCreator;
            pdfFileInfo.Producer = stDocInfo.szProducer;
            pdfFileInfo.Author = stDocInfo.szAuthor;
            pdfFileInfo.Title = stDocInfo.szTitle;
            pdfFileInfo.SubTitle = stDocInfo.szSubTitle;
            pdfFileInfo.Keywords = stDocInfo.szKeywords;

            return pdfFileInfo;
        }

        /// <summary>
        /// ページ情報取得
        /// </summary>
        /// <param name="pageNumber">ページ番号</param>
        /// <returns>指定ページ数の情報</returns>
        /// <exception cref="Rk2PdfEditException">指定のパスにファイルが存在しない場合</exception>
        /// <exception cref="Rk2PdfEditException">サポートしているPDFファイルでない場合</exception>
        /// <exception cref="Rk2PdfEditException">実行時エラーが発生した場合</exception>
        public Rk2PdfPageInfo GetPageInfo(Int32 pageNumber)
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            // A failed cache lookup returns null to the caller here, whereas GetText, SearchText
            // and GetAsBitmapImage throw RunTime in the same case.
            PageCacheData pageCacheData = GetPageCacheData(pageNumber);
            if (pageCacheData == null)
            {
                return null;
            }

            return pageCacheData.oInfo;
        }

        /// <summary>
        /// PDFが検索可能なPDFファイルかをチェックする
        /// </summary>
        /// <param name="pdfFile">対象のPDFファイル</param>
        /// <param name="pageNumber">0:全部のページ 1:以上のページ番号</param>
        /// <returns> true:検索可能なPDFファイル</returns>
        public bool CheckIsSearchablePDF(String pdfFile, Int32 pageNumber)
        {
            bool retBool = false;
            // Path.GetExtension includes the dot, and string.Equals compares ordinally and
            // case-sensitively, so "scan.PDF" returns false without opening the file.
            if (Path.GetExtension(pdfFile).Equals(".pdf") == false)
            {
                return false;
            }

            try
            {
                // The method opens the file itself, so the instance must have no file open; the
                // finally block closes it again even when GetText throws.
                OpenPDF(pdfFile);

                // (1）ページのイメージとテキスト
                List<String> pages = GetText(pageNumber);

                // For pageNumber 3 on a five-page file, pages[2] decides the result. A page number
                // above the list length, which includes pages after an early stop in GetText,
                // gives false.
                if (0 < pageNumber && pageNumber <= pages.Count)
                {
                    retBool = !String.IsNullOrEmpty(pages[pageNumber - 1]);
                }
                else if (pageNumber == 0)
                {
                    // With pageNumber 0, the result is true if at least one page has non-empty
                    // text.
                    foreach (String page in pages)
                    {
                        retBool |= !String.IsNullOrEmpty(page);
                    }
                }
                else
                {
                    retBool = false;
                }
            }
            finally
            {
                ClosePDF();
            }

            return retBool;
        }

        /// <summary>
        /// テキスト情報取得
        /// </summary>
        /// <param name="pageNumber">ページ番号 １～／０：全てのページを取得</param>
        /// <returns>指定ページ数のテキスト情報</returns>
        /// <exception cref="Rk2PdfEditException">実行時エラーが発生した場合</exception>
        public List<String> GetText(Int32 pageNumber)
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            // ページのキャッシュ格納
            PageCacheData pageCacheData = GetPageCacheData(pageNumber > 0 ? pageNumber : 1);
            if (pageCacheData == null)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            Int32 pageCount = m_PageCache.Count;
            List<String> pageText = new List<String>(pageCount);
            Rk2PdfNaCipfile.CIPDOCINFO docInfo = new Rk2PdfNaCipfile.CIPDOCINFO();
            // Only the text output of the page load is used in this method, so the requested image
            // is cut down to one pixel at depth 1.
            Rk2PdfNaHeaders.PDF_PAGE_IMG stPageImg = pageCacheData.stImg;
            stPageImg.nHeight = 1;
            stPageImg.nWidth = 1;
            stPageImg.nDepth = 1;

            Rk2PdfNaHeaders.PDF_PAGE_TXT stPageTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();
            Int32 rc;
            String localText;

            // The list gets one entry per page in page order, and unselected pages get an empty
            // string. For pageNumber 2 on a three-page file the result is ["", text of page 2,
            // ""].
            for (Int32 etPageNumber = 1; etPageNumber <= pageCount; ++etPageNumber)
            {
                localText = "";
                if (pageNumber == 0 || pageNumber == etPageNumber)
                {
                    docInfo.nPageNumber = etPageNumber;
                    rc = Rk2PdfNaCipfile.CIPFileLoad_LoadPage(m_OpenFilePath, ref docInfo, ref stPageImg, ref stPageTxt);
                    // A failed load ends the loop without throwing, so the returned list can be
                    // shorter than the page count.
                    if (rc <= 0)
                    {
                        break;
                    }
                    localText = NexusPdfTexts(stPageTxt.pbyTxt, stPageTxt.nSize);
                    // The text is converted to a string before the native buffers are released,
                    // and nSize is reset so the next page's load starts from zero.
                    Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref stPageImg, ref stPageTxt);
                    stPageTxt.nSize = 0;
                }
                // 取得結果を積む
                pageText.Add(localText);
            }

            return pageText;
        }

        /// <summary>
        /// テキスト情報取得
        /// </summary>
        /// <param name="pageNumber">ページ番号 １～／０：全てのページを取得</param>
        /// <param name="searchWords">検索キーワード群</param>
        /// <returns>指定ページ数の検索文字ごとの座標(Page x Text x Rect)</returns>
        /// <exception cref="Rk2PdfEditException">実行時エラーが発生した場合</exception>
        public List<Dictionary<String, List<Rect>>> SearchText(Int32 pageNumber, List<String> searchWords)
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            // ページのキャッシュ格納
            PageCacheData pageCacheData = GetPageCacheData(pageNumber > 0 ? pageNumber : 1);
            if (pageCacheData == null)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            // 戻り値
            List<Dictionary<String, List<Rect>>> pageWordRect = new List<Dictionary<String, List<Rect>>>();

            Int32 pageCount = m_PageCache.Count;
            Rk2PdfNaCipfile.CIPDOCINFO docInfo = new Rk2PdfNaCipfile.CIPDOCINFO();

            Rk2PdfNaHeaders.PDF_PAGE_IMG stPageImg;
            Rk2PdfNaHeaders.PDF_PAGE_TXT stPageTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();
            Int32 rc;
            String localText;
            // The searcher and the highlight list are reused for every page and word, so the list
            // is cleared before each word.
            Rk2PdfSerchText searchText = new Rk2PdfSerchText();
            List<Rk2PdfSerchText.HIGHLIGHTINFO> highLights = new List<Rk2PdfSerchText.HIGHLIGHTINFO>();

            for (Int32 etPageNumber = 1; etPageNumber <= pageCount; ++etPageNumber)
            {
                Dictionary<String, List<Rect>> keyWordAndRect = new Dictionary<String, List<Rect>>();

                // Result index i holds page i+1. A null searchWords or an unselected page gets an
                // empty dictionary.
                if (searchWords != null && (pageNumber == 0 || pageNumber == etPageNumber))
                {
                    // The cache is read again for each page because each page has its own image
                    // parameters for the load.
                    pageCacheData = GetPageCacheData(etPageNumber);
                    if (pageCacheData == null)
                    {
                        m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    stPageImg = pageCacheData.stImg;

                    docInfo.nPageNumber = etPageNumber;
                    rc = Rk2PdfNaCipfile.CIPFileLoad_LoadPage(m_OpenFilePath, ref docInfo, ref stPageImg, ref stPageTxt);
                    // As in GetText, a failed load stops the loop, so fewer dictionaries than
                    // pages can be returned.
                    if (rc <= 0)
                    {
                        break;
                    }

                    // The finally block frees the loaded page even when the search throws or a
                    // duplicate keyword makes Dictionary.Add fail.
                    try
                    {
                        localText = NexusPdfTexts(stPageTxt.pbyTxt, stPageTxt.nSize);
                        foreach (string keyWord in searchWords)
                        {
                            highLights.Clear();
                            searchText.GetHighLightArray(localText, stPageTxt.pbyTxt, keyWord, highLights);

                            List<Rect> rectList = new List<Rect>();
                            for (int i = 0; i < highLights.Count; ++i)
                            {
                                // The native left/top/right/bottom box becomes x, y, width and
                                // height: left 10, top 20, right 50, bottom 35 gives Rect(10, 20,
                                // 40, 15).
                                rectList.Add(new Rect(
                                    highLights[i].HighLightRect.left,
                                    highLights[i].HighLightRect.top,
                                    highLights[i].HighLightRect.right - highLights[i].HighLightRect.left,
                                    highLights[i].HighLightRect.bottom - highLights[i].HighLightRect.top
                                    ));
                            }
                            // Dictionary.Add throws ArgumentException if searchWords holds the
                            // same word twice.
                            keyWordAndRect.Add(keyWord, rectList);
                        }
                    }
                    finally
                    {
                        Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref stPageImg, ref stPageTxt);
                    }
                }
                // 取得結果を積む
                pageWordRect.Add(keyWordAndRect);
            }

            return pageWordRect;
        }

        /// <summary>
        /// 指定ページのBitmapImage取得
        /// </summary>
        /// <param name="pageNumber">ページ番号</param>
        /// <param name="sizeWidth">必要な横幅</param>
        /// <param name="sizeHeight">必要な縦幅</param>
        /// <returns>指定ページのBitmapImage</returns>
        /// <exception cref="Rk2PdfEditException">指定のパスにファイルが存在しない場合</exception>
        /// <exception cref="Rk2PdfEditException">サポートしているPDFファイルでない場合</exception>
        /// <exception cref="Rk2PdfEditException">実行時エラーが発生した場合</exception>
        public BitmapImage GetAsBitmapImage(Int32 pageNumber, Int32 sizeWidth, Int32 sizeHeight, bool bFullColor = true)
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            // ページのキャッシュ格納
            PageCacheData pageCacheData = GetPageCacheData(pageNumber);
            if (pageCacheData == null)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            Rk2PdfNaCipfile.CIPDOCINFO docInfo = new Rk2PdfNaCipfile.CIPDOCINFO();
            Rk2PdfNaHeaders.PDF_PAGE_IMG stPageImg = pageCacheData.stImg;

            Rk2PdfNaHeaders.PDF_PAGE_TXT stPageTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();

            docInfo.nPageNumber = pageNumber;
            Int32 rc;

            int desktopDpiX = 96;
            int desktopDpiY = 96;
            // 96 is the value passed in, and GetDesktopDpi receives both values by reference.
            GetDesktopDpi(ref desktopDpiX, ref desktopDpiY);

            // DPIをデスクトップのDPIに変換
            stPageImg.nWidth = (int)(stPageImg.nWidth * (desktopDpiX / stPageImg.nXReso));
            stPageImg.nHeight = (int)(stPageImg.nHeight * (desktopDpiY / stPageImg.nYReso));
            stPageImg.nXReso = desktopDpiX;
            stPageImg.nYReso = desktopDpiY;

            // The smaller ratio makes the page fit inside the requested box. For a page of
            // 800x1000 at 96 dpi and a request of 200x300, the ratios are 0.25 and 0.3, giving
            // width 200, height (int)(250+0.5) = 250 and resolution (int)(24+0.5) = 24.
            double changeWidthRatio = (double)sizeWidth / (double)stPageImg.nWidth;
            double changeHiehtRatio = (double)sizeHeight / (double)stPageImg.nHeight;
            if (changeWidthRatio < changeHiehtRatio)
            {
                stPageImg.nWidth = sizeWidth;
                stPageImg.nHeight = (int)(stPageImg.nHeight * changeWidthRatio + 0.5);
                stPageImg.nXReso = (int)(stPageImg.nXReso * changeWidthRatio + 0.5);
                stPageImg.nYReso = (int)(stPageImg.nYReso * changeWidthRatio + 0.5);
            }
            else
            {
                stPageImg.nWidth = (int)(stPageImg.nWidth * changeHiehtRatio + 0.5);
                stPageImg.nHeight = sizeHeight;
                stPageImg.nXReso = (int)(stPageImg.nXReso * changeHiehtRatio + 0.5);
                stPageImg.nYReso = (int)(stPageImg.nYReso * changeHiehtRatio + 0.5);
            }

            if (bFullColor)
            {
                // ReadGenSettings is given the executing assembly's location. Its failure throws
                // FailedConfigFile without setting m_LastErrorCode.
                string NexusPdfNetUtilsPath = Assembly.GetExecutingAssembly().Location;
                GenSettings stromSettings = new GenSettings();
                if (ReadGenSettings(NexusPdfNetUtilsPath, ref stromSettings) != 0)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedConfigFile);
                }
                if (stromSettings.switchGetAsBitmapImageMethod != 0)
                {
                    // A 1-bit page is requested as 24-bit only when the setting is non-zero and
                    // has bit 1 set; otherwise the cached depth is left as it is.
                    if (stPageImg.nDepth == 1)      // 白黒2値
                    {
                        if ((stromSettings.switchGetAsBitmapImageMethod & 1) != 0)
                        {
                            stPageImg.nDepth = 24;
                            // Each row is padded to a multiple of 4 bytes: width 101 at 24 bits
                            // gives (2424+31)/32*4 = 304 bytes.
                            stPageImg.nBPL = ((int)stPageImg.nWidth * stPageImg.nDepth + 31) / 32 * 4;
                            stPageImg.clrMapSize = 0;
                            int first = stPageImg.colorMap[0] + stPageImg.colorMap[1] + stPageImg.colorMap[2]; // ０番が白：白が1、黒が0
                            int second = stPageImg.colorMap[3] + stPageImg.colorMap[4] + stPageImg.colorMap[5]; // １番が白：白が１、黒が０
                            int numOfContents = 4;          // R(1) + G(1) + B(1) + Alpha(1) = 4
                            // The sums of bytes 0-2 and 3-5 of the existing map decide the ramp
                            // direction. The first 256 four-byte entries are then overwritten with
                            // an ascending grey ramp when first < second, and with a descending
                            // one otherwise.
                            if (first < second)
                            {
                                for (int i = 0; i < 256; ++i)
                                {
                                    stPageImg.colorMap[numOfContents * i + 0] = (Byte)(i);
                                    stPageImg.colorMap[numOfContents * i + 1] = (Byte)(i);
                                    stPageImg.colorMap[numOfContents * i + 2] = (Byte)(i);
                                    stPageImg.colorMap[numOfContents * i + 3] = 0;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < 256; ++i)
                                {
                                    stPageImg.colorMap[numOfContents * i + 0] = (Byte)(255 - i);
                                    stPageImg.colorMap[numOfContents * i + 1] = (Byte)(255 - i);
                                    stPageImg.colorMap[numOfContents * i + 2] = (Byte)(255 - i);
                                    stPageImg.colorMap[numOfContents * i + 3] = 0;
                                }
                            }
                        }
                    }
                }
            }

            BitmapImage img = new BitmapImage();
            // The page is loaded with the size, resolution and depth worked out above rather than
            // the cached ones.
            rc = Rk2PdfNaCipfile.CIPFileLoad_LoadPage(m_OpenFilePath, ref docInfo, ref stPageImg, ref stPageTxt);
            // When the load fails the checks run first and RunTime is raised only if none of them
            // throws; no free call is made on this path.
            if (rc <= 0)
            {
                // パス、ファイルタイプのチェックを独立して行う
                TrialFileExist(m_OpenFilePath);
                TrialOpenPDF(m_OpenFilePath);
                TrialSupportPdf(m_OpenFilePath);
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            try
            {
                // OnLoad makes the BitmapImage read all the pixels during EndInit, so the stream
                // can be disposed when the using block ends. Freeze makes the image read-only so
                // other threads can use it.
                using (MemoryStream bmpDataStream = PageImgToBitmapStream(ref stPageImg, Rk2PdfEdit.BitmapDataFrom.FileHeaderPpmZero))
                {
                    img.BeginInit();
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.StreamSource = bmpDataStream;
                    img.EndInit();
                    img.Freeze();
                }
                return img;
            }
            finally
            {
                // 5.2 圧縮されたイメージを一時ファイルに展開したとき
                // この処理で一時ファイルを削除
                rc = Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref stPageImg, ref stPageTxt);
            }
        }

        /// <summary>
        /// 指定ページのイメージをファイルに出力する
        /// </summary>
        /// <param name="pageNumber">ページ番号</param>
        /// <param name="imageFormat">出力形式</param>
        /// <param name="outputFileName">出力先ファイル名</param>
        /// <param name="setResolution">解像度を設定するか</param>
        /// <exception cref="Rk2PdfEditException">実行時エラーが発生した場合</exception>
        public void ExportImage(Int32 pageNumber, System.Drawing.Imaging.ImageFormat imageFormat, String outputFileName, bool setResolution = false)
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            // setResolution is passed through to GetPageBitmap, and a null result becomes RunTime.
            BmpBag bmpBag = GetPageBitmap(pageNumber, setResolution);
            if (bmpBag == null)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            bmpBag.oBmp.Save(outputFileName, imageFormat);
            // The bitmap is disposed only after Save returns.
            bmpBag.Dispose();
        }

        /// <summary>
        /// 指定ページのイメージをファイルに出力し、縮小したBitmapImageを取得する
        /// </summary>
        /// <param name="pageNumber">ページ番号</param>
        /// <param name="imageFormat">出力形式</param>
        /// <param name="outputFileName">出力先ファイル名</param>
        /// <param name="sizeWidth">必要な横幅</param>
        /// <param name="sizeHeight">必要な縦幅</param>
        /// <returns>指定ページのBitmapImage</returns>
        /// <exception cref="Rk2PdfEditException">実行時エラーが発生した場合</exception>
        public BitmapImage ExportAndGetBitmapImage(Int32 pageNumber, System.Drawing.Imaging.ImageFormat imageFormat, String outputFileName, Int32 sizeWidth, Int32 sizeHeight)
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            // The full-size page bitmap is saved to the file first, and the same bitmap is then
            // shrunk for the returned image.
            BmpBag bmpBag = GetPageBitmap(pageNumber, false);
            if (bmpBag == null)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            bmpBag.oBmp.Save(outputFileName, imageFormat);

            int thumbWidth;
            int thumbHeight;
            double imageWidth = bmpBag.oBmp.Width;
            double imageHeight = bmpBag.oBmp.Height;
            double imageDpiX = bmpBag.oBmp.HorizontalResolution;
            double imageDpiY = bmpBag.oBmp.VerticalResolution;

            int desktopDpiX = 96;
            int desktopDpiY = 96;
            GetDesktopDpi(ref desktopDpiX, ref desktopDpiY);

            // DPIをデスクトップのDPIに変換
            imageWidth = (int)(imageWidth * (desktopDpiX / imageDpiX));
            imageHeight = (int)(imageHeight * (desktopDpiY / imageDpiY));

            double changeWidthRatio = sizeWidth / imageWidth;
            double changeHeightRatio = sizeHeight / imageHeight;
            if (changeWidthRatio < changeHeightRatio)
            {
                thumbWidth = sizeWidth;
                thumbHeight = (int)(imageHeight * changeWidthRatio);
            }
            else
            {
                thumbWidth = (int)(imageWidth * changeHeightRatio);
                thumbHeight = sizeHeight;
            }

            // GetThumbnailImage takes an abort delegate as a required argument, so one is built
            // for the call.
            System.Drawing.Image.GetThumbnailImageAbort thumbnailCallback = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallbackFromExportAndGetBitmapImage);
            System.Drawing.Image thumbnail = bmpBag.oBmp.GetThumbnailImage(thumbWidth, thumbHeight, thumbnailCallback, IntPtr.Zero);
            // The page bitmap is released once the thumbnail exists, and only the thumbnail is
            // encoded below.
            bmpBag.Dispose();
            bmpBag = null;

            BitmapImage img = new BitmapImage();
            using (MemoryStream bmpDataStream = new MemoryStream())
            {
                // The thumbnail is written as a BMP so that its header fields sit at fixed offsets
                // that the code can locate.
                thumbnail.Save(bmpDataStream, System.Drawing.Imaging.ImageFormat.Bmp);

                // 解像度情報を0で上書きする
                int fileHeaderSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPFILEHEADER));
                int xPelsOffset = (int)Marshal.OffsetOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER), "biXPelsPerMeter");
                int yPelsOffset = (int)Marshal.OffsetOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER), "biYPelsPerMeter");
                int valueSize = Marshal.SizeOf(typeof(int));
                byte[] zeroBytes = new byte[valueSize];
                bmpDataStream.Position = fileHeaderSize + xPelsOffset;
                bmpDataStream.Write(zeroBytes, 0, valueSize);
                bmpDataStream.Position = fileHeaderSize + yPelsOffset;
                bmpDataStream.Write(zeroBytes, 0, valueSize);
                bmpDataStream.Position = 0;

                // OnLoad again allows the stream to be disposed right after EndInit; this image is
                // not frozen, unlike the one from GetAsBitmapImage.
                img.BeginInit();
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.StreamSource = bmpDataStream;
                img.EndInit();
            }

            return img;
        }

        /// <summary>
        /// 指定ページのビットマップデータをストリームで取得する
        /// </summary>
        /// <param name="pageNumber">ページ番号</param>
        /// <param name="eBmpDataFrom">ビットマップデータの形式</param>
        /// <returns>ビットマップデータ</returns>
        public MemoryStream GetAsBitmapStream(Int32 pageNumber, Rk2PdfEdit.BitmapDataFrom eBmpDataFrom)
        {
            bool bResize = false;
            // Without resizing, the page is converted at its loaded resolution.
            return GetAsBitmapStreamResize(pageNumber, eBmpDataFrom, bResize);
        }

        /// <summary>
        /// 指定ページのビットマップデータをストリームで取得する(縮小指定あり)
        /// </summary>
        /// <param name="pageNumber">ページ番号</param>
        /// <param name="eBmpDataFrom">ビットマップデータの形式</param>
        /// <param name="bResize">true:OCR基準解像度を超える場合に縮小する</param>
        /// <returns>ビットマップデータ</returns>
        /// <exception cref="Rk2PdfEditException">指定のパスにファイルが存在しない場合</exception>
        /// <exception cref="Rk2PdfEditException">サポートしているPDFファイルでない場合</exception>
        /// <exception cref="Rk2PdfEditException">実行時エラーが発生した場合</exception>
        public MemoryStream GetAsBitmapStreamResize(Int32 pageNumber, Rk2PdfEdit.BitmapDataFrom eBmpDataFrom, bool bResize)
        {
            InitErrorCodeVariable();

            TrialFileOpened();

            // ページのキャッシュ格納
            PageCacheData pageCacheData = GetPageCacheData(pageNumber);
            // A failed cache lookup returns null here instead of throwing.
            if (pageCacheData == null)
            {
                return null;
            }

            Rk2PdfNaCipfile.CIPDOCINFO docInfo = new Rk2PdfNaCipfile.CIPDOCINFO();
            Rk2PdfNaHeaders.PDF_PAGE_IMG stPageImg = pageCacheData.stImg;
            Rk2PdfNaHeaders.PDF_PAGE_TXT stPageTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();

            docInfo.nPageNumber = pageNumber;
            // The page is loaded before the resize decision, and each path below releases it with
            // CIPFileLoad_LoadPage_Free.
            Int32 rc = Rk2PdfNaCipfile.CIPFileLoad_LoadPage(m_OpenFilePath, ref docInfo, ref stPageImg, ref stPageTxt);
            if (rc <= 0)
            {
                // パス、ファイルタイプのチェックを独立して行う
                TrialFileExist(m_OpenFilePath);
                TrialOpenPDF(m_OpenFilePath);
                TrialSupportPdf(m_OpenFilePath);
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            // The settings are read only when resizing is requested, and a read failure throws
            // FailedConfigFile.
            if (bResize)
            {
                string assemblyPath = Assembly.GetExecutingAssembly().Location;
                GenSettings genSettings = new GenSettings();
                if (ReadGenSettings(assemblyPath, ref genSettings) != 0)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedConfigFile);
                }
                double ocrBaseDpi = genSettings.ocrBaseDpi;
                double ocrBaseDpiMargin = genSettings.ocrBaseDpiMgn;

                // OCR基準解像度を超える場合は縮小する
                if (stPageImg.nXReso > ocrBaseDpi + ocrBaseDpiMargin)
                {
                    IntPtr srcImageMemHandle = IntPtr.Zero;
                    IntPtr dstImageMemHandle = IntPtr.Zero;
                    Rk2PdfNaHeaders.PDF_PAGE_IMG dstImg = new Rk2PdfNaHeaders.PDF_PAGE_IMG();

                    try
                    {
                        // メモリ上にDIBを展開
                        rc = PageImgToDIB(ref stPageImg, Rk2PdfEdit.BitmapDataFrom.InfoHeader, out srcImageMemHandle);
                        if (rc < 0)
                        {
                            if (rc == (int)ImageFileIoRc.MEM_ALLOCATE_FAILED)
                            {
                                throw new OutOfMemoryException();
                            }
                            m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                        }
                    }
                    finally
                    {
                        rc = Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref stPageImg, ref stPageTxt);
                    }

                    double scaleDownVal;
                    try
                    {
                        try
                        {
                            // The ratio takes the page down to the base resolution: 300 / 400 =
                            // 0.75.
                            scaleDownVal = ocrBaseDpi / stPageImg.nXReso;
                            rc = GetDownScaleImage(srcImageMemHandle, scaleDownVal, ref dstImg, out dstImageMemHandle);
                            if (rc < 0)
                            {
                                if (rc == (int)ImageFileIoRc.MEM_ALLOCATE_FAILED)
                                {
                                    throw new OutOfMemoryException();
                                }
                                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                            }
                        }
                        catch (Exception)
                        {
                            // On failure both handles are released and set to zero, so the outer
                            // finally block does not free the source handle a second time.
                            if (srcImageMemHandle != IntPtr.Zero)
                            {
                                Rk2PdfNaWin32.GlobalFree(srcImageMemHandle);
                                srcImageMemHandle = IntPtr.Zero;
                            }
                            if (dstImageMemHandle != IntPtr.Zero)
                            {
                                Rk2PdfNaWin32.GlobalUnlock(dstImageMemHandle);
                                Rk2PdfNaWin32.GlobalFree(dstImageMemHandle);
                                dstImageMemHandle = IntPtr.Zero;
                            }
                            throw;
                        }
                    }
                    finally
                    {
                        // The source DIB is not needed once the scaled copy exists, and this frees
                        // it on both the success and failure paths.
                        if (srcImageMemHandle != IntPtr.Zero)
                        {
                            Rk2PdfNaWin32.GlobalFree(srcImageMemHandle);
                            srcImageMemHandle = IntPtr.Zero;
                        }
                    }

                    MemoryStream bmpDataStream;
                    try
                    {
                        // The stream is built while the destination handle is still locked,
                        // because dstImg.pbyImg points into that memory; the handle is unlocked
                        // and freed only afterwards.
                        bmpDataStream = PageImgToBitmapStream(ref dstImg, eBmpDataFrom);
                    }
                    finally
                    {
                        if (dstImageMemHandle != IntPtr.Zero)
                        {
                            Rk2PdfNaWin32.GlobalUnlock(dstImageMemHandle);
                            Rk2PdfNaWin32.GlobalFree(dstImageMemHandle);
                            dstImageMemHandle = IntPtr.Zero;
                        }
                    }
                    return bmpDataStream;
                }
            }

            try
            {
                // This is the path without scaling, taken when bResize is false or the resolution
                // is within base plus margin.
                return PageImgToBitmapStream(ref stPageImg, eBmpDataFrom);
            }
            finally
            {
                rc = Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref stPageImg, ref stPageTxt);
            }
        }

        /// <summary>
        ///  ダウンスケールしたイメージを作る
        /// </summary>
        /// <param name="hInMemHandle"></param>
        /// <param name="scaledown_val"></param>
        /// <param name="outPageImg"></param>
        /// <param name="outMemHandle"></param>
        /// <returns></returns>
        private Int32 GetDownScaleImage(IntPtr hInMemHandle, double scaledown_val, ref Rk2PdfNaHeaders.PDF_PAGE_IMG outPageImg, out IntPtr outMemHandle)
        {
            // outMemHandle stays zero on every failure return, and callers test it for zero before
            // freeing.
            outMemHandle = IntPtr.Zero;
            IntPtr hDib = IntPtr.Zero;
            IntPtr pDib = IntPtr.Zero;
            Int32 rc = 0;
            Int32 errCode = 0;

            // The same key is passed to both PgdFileEntry calls below.
            Int32 key = GetPgdKey();

            Rk2PdfNaWin32.BITMAPINFOHEADER bitmapInfoHeader = new Rk2PdfNaWin32.BITMAPINFOHEADER();

            Rk2PdfNaPgdfile.MAKE_DIB make_dib = new Rk2PdfNaPgdfile.MAKE_DIB();

            make_dib.fileinfo.hBuff = hInMemHandle;
            // 縮小
            make_dib.fileinfo.z_mode = (Int32)Rk2PdfNaPgdfile.eZmode.eZmode_RATIO;
            // 縮小率の値を1000百分率で出力（90%にしたい場合は900指定ということになる。）
            make_dib.fileinfo.z_value = (Int32)(scaledown_val * 1000);

            rc = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, key, ref make_dib);
            // A zero result means failure. The error code is fetched and passed to
            // PgdFileEntryErrDisp before RET_NG_API_ENTRY is returned, and no handle is handed
            // out.
            if (rc == 0)
            {
                rc = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref errCode);
                // ログ用の取得でエラー発生
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errCode);
                return (Int32)ImageFileIoRc.RET_NG_API_ENTRY;
            }

            // 変倍後のDIBメモリ領域ハンドル
            hDib = make_dib.hBuff;

            // ポインタ取得
            pDib = Rk2PdfNaWin32.GlobalLock(hDib);
            // On a lock failure the new block is freed here, because the caller only gets a handle
            // on success.
            if (pDib == IntPtr.Zero)
            {
                // 取得に失敗したときは強制的に開放
                Rk2PdfNaWin32.GlobalFree(hDib);
                return (Int32)Rk2PdfEdit.ImageFileIoRc.MEM_ALLOCATE_FAILED;
            }

            // 上記で取得した変倍後のメモリ領域ポインタをBITMAPINFOHEADERサイズに変換して格納
            bitmapInfoHeader = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(pDib, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));

            // カラーマップサイズの設定
            outPageImg.clrMapSize = (bitmapInfoHeader.biBitCount <= 8) ? (1 << bitmapInfoHeader.biBitCount) : (0);

            // カラーマップが存在する場合
            if (bitmapInfoHeader.biBitCount <= 8)
            {
                // The buffer always holds 256 entries, but only clrMapSize of them are copied from
                // the DIB.
                outPageImg.colorMap = new Byte[256 * Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD))];
                Marshal.Copy(pDib + Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER)), outPageImg.colorMap,
                    ((Int32)0),
                    outPageImg.clrMapSize * Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD))
                );
            }

            // 変倍後画像情報をハンドル構造体に格納
            outPageImg.nBPL = (Int32)((bitmapInfoHeader.biWidth * bitmapInfoHeader.biBitCount + 31) / 32 * 4);
            outPageImg.nDepth = bitmapInfoHeader.biBitCount;        // depthには２４がフルカラーを示す
            outPageImg.nHeight = bitmapInfoHeader.biHeight;
            outPageImg.nWidth = bitmapInfoHeader.biWidth;
            outPageImg.nSize = outPageImg.nBPL * bitmapInfoHeader.biHeight;
            outPageImg.nXReso = ConvertperMtoDPI(bitmapInfoHeader.biXPelsPerMeter);
            // Only biXPelsPerMeter is converted, and the Y resolution is copied from the X value.
            outPageImg.nYReso = outPageImg.nXReso;

            // ピクセルデータ部分だけのイメージを返す
            outPageImg.pbyImg = pDib + Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER)) + outPageImg.clrMapSize * Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD));

            // The handle is returned still locked, and the caller must GlobalUnlock and GlobalFree
            // it after using pbyImg.
            outMemHandle = hDib;

            return (Int32)ImageFileIoRc.RC_OK;
        }

        /// <summary>
        /// マージするページ指定版
        /// 指定ファイルのページ番号指定で新規に作成](PDF)
        /// </summary>
        /// <param name="inputPdfFileNames">駒としなる入力PDFファイル群</param>
        /// <param name="inputPages">駒とするページ群</param>
        /// <param name="outputPdfFileName">出力先PDFファイル名</param>
        /// <exception cref="Rk2PdfEditException">ファイア名リストが2つ以下</exception>
        /// <exception cref="Rk2PdfEditException">ページリストが2つ以下</exception>
        /// <exception cref="Rk2PdfEditException">対象のファイルが存在しない場合</exception>
        /// <exception cref="Rk2PdfEditException">ファイルのオープンに失敗場合</exception>
        /// <exception cref="Rk2PdfEditException">サポートしているPDFファイルでない場合</exception>
        /// <exception cref="Rk2PdfEditException">既に開いているファイルがあった場合</exception>
        /// <exception cref="Rk2PdfEditException">セキュリティ付きでファイルオープンしようとしたときに発生</exception>
        /// <exception cref="Rk2PdfEditException">指定のパスにファイルが存在しない場合</exception>
        /// <exception cref="Rk2PdfEditException">ファイルを指定した後にクローズしようとしていないかを確認</exception>
        /// <exception cref="Rk2PdfEditException">サポートしているPDFファイルでない場合</exception>
        /// <exception cref="Rk2PdfEditException">1ページ目は指定できません</exception>
        /// <exception cref="Rk2PdfEditException">出力元とファイルを書き込む場所を同一にできない</exception>
        /// <exception cref="Rk2PdfEditException">出力先に既存ファイルがある場合</exception>
        /// <exception cref="Rk2PdfEditException">未対応機能呼び出し</exception>
        /// <exception cref="Rk2PdfEditException">パス名エラー</exception>
        /// <exception cref="Rk2PdfEditException">メモリー確保失敗</exception>
        /// <exception cref="Rk2PdfEditException">実行時エラー</exception>
        public void MergePage(
            List<String> inputPdfFileNames,
            List<Int32> inputPages,
            String outputPdfFileName,
            Rk2PdfMergePageInfo mergePageInfo
        )
        {
            InitErrorCodeVariable();

            // TrialInited is used here instead of TrialFileOpened, because the merge reads its own
            // input list rather than the opened file.
            TrialInited();

            // m_ErrorDetaile tells the two FewListItem cases apart: 1 for the file list and 2 for
            // the page list.
            if (inputPdfFileNames.Count < 2)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.FewListItem;
                m_ErrorDetaile = 1;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FewListItem);
            }

            if (inputPages.Count < 2)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.FewListItem;
                m_ErrorDetaile = 2;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FewListItem);
            }

            // Only the first two input names are checked for existence here.
            if (!System.IO.File.Exists(inputPdfFileNames[0]) || !System.IO.File.Exists(inputPdfFileNames[1]))
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.CanNotOpen;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.CanNotOpen);
            }

            List<String> tempFilenames = new List<string>();
            String pdfFileName;
            // マルチバイト文字時の対処のため
            foreach (String fileName in inputPdfFileNames)
            {
                // Each input path is converted in turn, and the converted names keep the input
                // order; a null conversion stops the merge with FailedTempDir.
                pdfFileName = pvmtToAnsiPath(fileName);
                if (pdfFileName == null)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedTempDir);
                }
                tempFilenames.Add(pdfFileName);
            }

            // 複数ファイルをページ毎に統合して1つのファイルにする(PDF)
            // パスをテンポラリパス(半角)に変換
            CopyFileToTempDirInfo get_copy_info = new CopyFileToTempDirInfo();

            // The output goes to the path prepared by the copy helper, and -1 again means failure.
            int rc = pvmtdCopyFileToTempDir(outputPdfFileName, false, false, ref get_copy_info, true);
            if (rc == -1)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedTempDir);
            }

            try
            {
                // This calls the merge overload with normal mode, which writes to the prepared
                // path.
                MergePage(tempFilenames, inputPages, get_copy_info.filePathName, mergePageInfo, Rk2PdfNaImageFileIo.MergeMode.MERGE_MODE_NORMAL);
                // The result is copied onto the caller's output name, overwriting any file there,
                // only when the helper created a temporary directory.
                if (get_copy_info.bDirCreate)
                {
                    System.IO.File.Copy(get_copy_info.filePathName, outputPdfFileName, true);
                }
            }
            finally
            {
                // The temporary location is removed whether the merge succeeded or threw.
                pvmtdDeleteTempDir(ref get_copy_info);
            }
        }
    }
}
