/*
 * Produces searchable PDF files from one page of a master image through the native Pgd library: a
 * page as it is, a page split in two at a dividing line, or two pages joined side by side; it also
 * re-saves a page as TIFF or JPEG. Each in-process method gets the library key from GetPgdKey,
 * loads the page as a global-memory DIB with PGDF_GET_DIB, and hands the DIB to
 * SavePdfByPgdFromHDIB. It then reads the DIB's BITMAPINFOHEADER to fill width, height and DPI
 * into the caller's Rk2PdfSpreadPageInfo, and releases the handle with GlobalUnlock/GlobalFree.
 * The Exec* variants do the same work in a separate process started by ExecuteRk2PdfLibExe and
 * read the page sizes back from a named memory-mapped file that they create before the process
 * runs.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>
    /// 検索可能なPDF/TIFFの編集機能を提供する
    /// </summary>
    public partial class Rk2PdfEdit : IDisposable
    {
        #region メソッド(private)

        /// <summary>
        /// 2分割して検索可能なPDFファイルを作成する
        /// </summary>
        /// <param name="srcFile">分割する元になるマスタ画像</param>
        /// <param name="pageNo">分割する元になるマスタ画像の面付け位置(複数ページの場合のインデックス)</param>
        /// <param name="divInfo">分割情報</param>
        /// <param name="outFileLeft">左側ページを出力するファイル名</param>
        /// <param name="outFileRight">右側ページを出力するファイル名</param>
        /// <param name="spreadInfoLeft">左側のページ面の情報</param>
        /// <param name="spreadInfoRight">右側のページ面の情報</param>
        /// <param name="createdLeft">左側ページのファイル作成したか</param>
        /// <param name="createdRight">右側ページのファイル作成したか</param>
        internal void CreatePdfWithPageDivide(string srcFile, int pageNo,
                                        Rk2PageDivideInfo divInfo, string outFileLeft, string outFileRight,
                                        Rk2PdfSpreadPageInfo spreadInfoLeft, Rk2PdfSpreadPageInfo spreadInfoRight,
                                        ref bool createdLeft, ref bool createdRight)
        {
            // A zero key means the library session is not initialised, so the method fails before
            // it touches any native memory.
            int key = GetPgdKey();
            if (key == 0)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnInitialize);
            }

            Rk2PdfNaPgdfile.FILE_INFO pdfInfo = new Rk2PdfNaPgdfile.FILE_INFO();
            // The PDF function info is fetched once and used for both halves.
            Rk2PdfNaPgdfile.FUNC_INFO pdfFuncInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_PDF, true);

            IntPtr srcBuff = IntPtr.Zero;
            IntPtr hDib = IntPtr.Zero;
            IntPtr hDib1 = IntPtr.Zero;
            int rst = 0;
            int pgderr = 0;
            // Paths go through pvmtToAnsiPathWithNoErr for the native calls, but the no-divide
            // fallbacks below receive the original srcFile and output names, because that method
            // converts them itself.
            string srcfile = pvmtToAnsiPathWithNoErr(srcFile);
            string outfileLeft = pvmtToAnsiPathWithNoErr(outFileLeft);
            string outfileRight = pvmtToAnsiPathWithNoErr(outFileRight);

            // srcfile を読み込む
            pdfInfo.filename = srcfile;
            // pageNo selects which page of a multi-page master is loaded; on failure the library's
            // own error code is fetched and shown before the exception is thrown.
            pdfInfo.page = pageNo;
            rst = Rk2PdfNaPgdfile.PgdFileEntry(
                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, key, ref pdfInfo);
            if (rst == 0)
            {
                rst = Rk2PdfNaPgdfile.PgdFileEntry(
                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref pgderr);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgderr);
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
            // The DIB handle moves into srcBuff and is cleared in pdfInfo before pgd_MemFree, so
            // the image stays alive and this method releases it itself with GlobalFree.
            srcBuff = pdfInfo.hBuff;
            pdfInfo.hBuff = IntPtr.Zero;
            this.pgd_MemFree(ref pdfInfo);

            Rk2PdfNaWin32.BITMAPINFOHEADER bmpInfo = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            // The handle is locked only to read the bitmap header at its start; a zero pointer
            // means the lock failed, so the handle is freed and OutOfMemoryException is thrown.
            IntPtr lpSrcData = Rk2PdfNaWin32.GlobalLock(srcBuff);
            if (lpSrcData == IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(srcBuff);
                srcBuff = IntPtr.Zero;
                throw new System.OutOfMemoryException();
            }

            // 画像ヘッダをコピーする
            bmpInfo = (Rk2PdfNaWin32.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(
                lpSrcData, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            // Only the source width matters here: it bounds the dividing X position checked below.
            int width = bmpInfo.biWidth;
            ConvertperMtoDPI(bmpInfo.biXPelsPerMeter);
            // 分割開始位置が0以下の場合、分割を行わないページ作成を行う
            if (0 >= divInfo.StartPointX)
            {
                // A dividing X at or left of 0 leaves nothing for the left page, so the whole page
                // goes to the right file; with width 2000, StartPointX 0 gives right only. That
                // method reloads the source itself, so the buffer loaded here is only unlocked and
                // freed.
                CreatePdfWithNoPageDivide(srcFile, pageNo, outFileRight, spreadInfoRight);
                createdLeft = false;
                createdRight = true;

                Rk2PdfNaWin32.GlobalUnlock(srcBuff);
                Rk2PdfNaWin32.GlobalFree(srcBuff);
                lpSrcData = IntPtr.Zero;
                srcBuff = IntPtr.Zero;
                return;
            }

            // 分割開始位置が画像の幅以上の場合、分割を行わないページ作成を行う
            if (width <= divInfo.StartPointX)
            {
                // A dividing X at or beyond the width leaves nothing for the right page; with
                // width 2000, StartPointX 2000 or more writes the whole page to the left file
                // only, while 1000 falls through to a real split.
                CreatePdfWithNoPageDivide(srcFile, pageNo, outFileLeft, spreadInfoLeft);
                createdLeft = true;
                createdRight = false;

                Rk2PdfNaWin32.GlobalUnlock(srcBuff);
                Rk2PdfNaWin32.GlobalFree(srcBuff);
                lpSrcData = IntPtr.Zero;
                srcBuff = IntPtr.Zero;
                return;
            }

            // MARGE_DEVIDE in DIV_MODE takes the source DIB in hBuff1 and returns the two halves
            // in hBuff2 (left) and hBuff3 (right); the dividing line runs from the start point to
            // the end point of divInfo.
            Rk2PdfNaPgdfile.MARGE_DEVIDE divInfo2 = new Rk2PdfNaPgdfile.MARGE_DEVIDE();
            divInfo2.hBuff1 = srcBuff;
            divInfo2.mode = (int)Rk2PdfNaPgdfile.eFunctionDefinition.DIV_MODE;
            divInfo2.pntDevide1.x = divInfo.StartPointX;
            divInfo2.pntDevide1.y = divInfo.StartPointY;
            divInfo2.pntDevide2.x = divInfo.EndPointX;
            divInfo2.pntDevide2.y = divInfo.EndPointY;
            if (divInfo2.pntDevide1.x == divInfo2.pntDevide2.x)
            {
                divInfo2.position = (int)Rk2PdfNaPgdfile.eFunctionDefinition.DIV_POSITION_LEFT;
            }
            else
            {
                divInfo2.position = (int)Rk2PdfNaPgdfile.eFunctionDefinition.DIV_POSITION_LEFT;
            }

            // If the split fails, the source DIB is released before throwing; no half buffers are
            // touched on this path.
            rst = Rk2PdfNaPgdfile.PgdFileEntry(
                    Rk2PdfNaPgdfile.eFuncId.PGDF_MARGE_DEVIDE, key, ref divInfo2);
            if (rst == 0)
            {
                rst = Rk2PdfNaPgdfile.PgdFileEntry(
                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref pgderr);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgderr);
                Rk2PdfNaWin32.GlobalUnlock(srcBuff);
                Rk2PdfNaWin32.GlobalFree(srcBuff);
                lpSrcData = IntPtr.Zero;
                srcBuff = IntPtr.Zero;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            // After a successful split only the two halves are needed, so the source DIB is freed
            // before any PDF is written.
            Rk2PdfNaWin32.GlobalUnlock(srcBuff);
            Rk2PdfNaWin32.GlobalFree(srcBuff);
            lpSrcData = IntPtr.Zero;
            srcBuff = IntPtr.Zero;

            // 分割したものを使ってページを作成する。
            SavePdfByPgdFromHDIB(divInfo2.hBuff2, outfileLeft, ref pdfFuncInfo);

            Rk2PdfNaWin32.BITMAPINFOHEADER bmpInfo3 = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            // The left half is saved first and is only then locked to read its header; the order
            // does not matter for the header, which the save does not change.
            IntPtr lpDstData = Rk2PdfNaWin32.GlobalLock(divInfo2.hBuff2);
            if (lpDstData == IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(divInfo2.hBuff2);
                hDib = IntPtr.Zero;
                Rk2PdfNaWin32.GlobalFree(divInfo2.hBuff3);
                hDib1 = IntPtr.Zero;
                throw new System.OutOfMemoryException();
            }

            // 画像ヘッダ情報を取得して、ページ面の画像情報にコピーする。
            bmpInfo3 = (Rk2PdfNaWin32.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(
                lpDstData, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            // The left page's size and DPI come from the left half's header, not from the source;
            // DPI is taken from the horizontal pixels-per-meter value.
            spreadInfoLeft.PageWidth = bmpInfo3.biWidth;
            spreadInfoLeft.PageHeight = bmpInfo3.biHeight;
            spreadInfoLeft.Resolution = (int)this.ConvertperMtoDPI(bmpInfo3.biXPelsPerMeter);

            Rk2PdfNaWin32.GlobalUnlock(divInfo2.hBuff2);
            Rk2PdfNaWin32.GlobalFree(divInfo2.hBuff2);
            lpDstData = IntPtr.Zero;
            hDib = IntPtr.Zero;

            // 分割したものを使ってページを作成する。
            SavePdfByPgdFromHDIB(divInfo2.hBuff3, outfileRight, ref pdfFuncInfo);

            // The right half follows the same save, read-header, free sequence, filling
            // spreadInfoRight.
            Rk2PdfNaWin32.BITMAPINFOHEADER bmpInfo2 = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            lpDstData = Rk2PdfNaWin32.GlobalLock(divInfo2.hBuff3);
            if (lpDstData == IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(divInfo2.hBuff3);
                hDib1 = IntPtr.Zero;
                throw new System.OutOfMemoryException();
            }

            // 画像ヘッダ情報を取得して、ページ面の画像情報にコピーする。
            bmpInfo2 = (Rk2PdfNaWin32.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(
                 lpDstData, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            spreadInfoRight.PageWidth = bmpInfo2.biWidth;
            spreadInfoRight.PageHeight = bmpInfo2.biHeight;
            spreadInfoRight.Resolution = (int)this.ConvertperMtoDPI(bmpInfo2.biXPelsPerMeter);

            Rk2PdfNaWin32.GlobalUnlock(divInfo2.hBuff3);
            Rk2PdfNaWin32.GlobalFree(divInfo2.hBuff3);
            lpDstData = IntPtr.Zero;
            hDib1 = IntPtr.Zero;
            // Both flags are set only after both halves are written and released; the early-return
            // branches set exactly one of them.
            createdLeft = true;
            createdRight = true;
        }

        /// <summary>
        /// 分割しないで検索可能なPDFファイルを作成する
        /// </summary>
        /// <param name="srcFile">変換する元になるマスタ画像</param>
        /// <param name="pageNo">分割する元になるマスタ画像の面付け位置(複数ページの場合のインデックス)</param>
        /// <param name="outFile">検索可能PDFファイル</param>
        /// <param name="spreadInfo">ページ面の情報</param>
        internal void CreatePdfWithNoPageDivide(string srcFile, int pageNo, string outFile,
                                                Rk2PdfSpreadPageInfo spreadInfo)
        {
            // Same load sequence as the divide path, without any split: the loaded DIB is saved
            // directly as the output PDF.
            int key = this.GetPgdKey();
            if (key == 0)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnInitialize);
            }

            Rk2PdfNaPgdfile.FILE_INFO pdfInfo = new Rk2PdfNaPgdfile.FILE_INFO();
            // The PDF function info is requested the same way as in the divide path, so both
            // produce PDFs with the same settings.
            Rk2PdfNaPgdfile.FUNC_INFO pdfFuncInfo = this.RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_PDF, true);

            IntPtr srcBuff = IntPtr.Zero;
            IntPtr lpSrcData = IntPtr.Zero;
            int rst;
            int pgderr = 0;
            string srcfile = pvmtToAnsiPathWithNoErr(srcFile);
            string outfile = pvmtToAnsiPathWithNoErr(outFile);

            // srcfile を読み込む
            pdfInfo.filename = srcfile;
            pdfInfo.page = pageNo;
            rst = Rk2PdfNaPgdfile.PgdFileEntry(
                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, key, ref pdfInfo);
            if (rst == 0)
            {
                rst = Rk2PdfNaPgdfile.PgdFileEntry(
                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref pgderr);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgderr);
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
            // The DIB is detached from pdfInfo before pgd_MemFree, so this method owns it and
            // frees it at the end.
            srcBuff = pdfInfo.hBuff;
            pdfInfo.hBuff = IntPtr.Zero;
            this.pgd_MemFree(ref pdfInfo);

            // 出力対象ページに変換したらページ作成する
            SavePdfByPgdFromHDIB(srcBuff, outfile, ref pdfFuncInfo);

            // The header is read after the save, from the same DIB that was written, so the
            // reported size matches the output page.
            Rk2PdfNaWin32.BITMAPINFOHEADER bmpInfo = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            lpSrcData = Rk2PdfNaWin32.GlobalLock(srcBuff);
            if (lpSrcData == IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(srcBuff);
                srcBuff = IntPtr.Zero;
                throw new System.OutOfMemoryException();
            }

            // 画像ヘッダをコピーする
            bmpInfo = (Rk2PdfNaWin32.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(
                lpSrcData, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            // PageWidth and PageHeight are copied as stored in the header; Resolution is the
            // horizontal pixels-per-meter value converted to DPI and truncated to int.
            spreadInfo.PageWidth = bmpInfo.biWidth;
            spreadInfo.PageHeight = bmpInfo.biHeight;
            spreadInfo.Resolution = (int)this.ConvertperMtoDPI(bmpInfo.biXPelsPerMeter);

            // Unlock comes before GlobalFree, matching the lock taken just above.
            Rk2PdfNaWin32.GlobalUnlock(srcBuff);
            Rk2PdfNaWin32.GlobalFree(srcBuff);
            lpSrcData = IntPtr.Zero;
            srcBuff = IntPtr.Zero;
        }

        /// <summary>
        /// 2つのファイルを統合して検索可能なPDFファイルを作成する
        /// </summary>
        /// <param name="srcFile1">統合する1つ目のファイル</param>
        /// <param name="pageNo1">最初に結合する画像を出力する開始ページINDEX</param>
        /// <param name="srcFile2">統合する2つ目のファイル</param>
        /// <param name="pageNo2">次に結合する画像を出力する開始ページINDEX</param>
        /// <param name="outFile">出力対象ファイル</param>
        /// <param name="spreadInfo">ページ面の情報</param>
        internal void CreatePdfWithPageMerge(
            string srcFile1, int pageNo1, string srcFile2, int pageNo2, string outFile,
            Rk2PdfSpreadPageInfo spreadInfo)
        {
            // The join loads both pages, brings the sharper one down to the other's resolution
            // when they differ by more than 10 %, joins them side by side, and saves the result as
            // one PDF.
            int key = this.GetPgdKey();
            if (key == 0)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnInitialize);
            }

            Rk2PdfNaPgdfile.FILE_INFO pdfInfo1 = new Rk2PdfNaPgdfile.FILE_INFO();
            Rk2PdfNaPgdfile.FILE_INFO pdfInfo2 = new Rk2PdfNaPgdfile.FILE_INFO();
            // pdfInfo1 and pdfInfo2 are kept apart so each load has its own structure for
            // pgd_MemFree.
            Rk2PdfNaPgdfile.FUNC_INFO pdfFuncInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_PDF, true);
            int rst;
            int pgderr = 0;
            string srcfile1 = pvmtToAnsiPathWithNoErr(srcFile1);
            string srcfile2 = pvmtToAnsiPathWithNoErr(srcFile2);
            string outfile = pvmtToAnsiPathWithNoErr(outFile);
            IntPtr srcBuff1 = IntPtr.Zero;
            IntPtr srcBuff2 = IntPtr.Zero;

            // srcFile1を読み込む
            pdfInfo1.filename = srcfile1;
            pdfInfo1.page = pageNo1;
            rst = Rk2PdfNaPgdfile.PgdFileEntry(
                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, key, ref pdfInfo1);
            if (rst == 0)
            {
                rst = Rk2PdfNaPgdfile.PgdFileEntry(
                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref pgderr);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgderr);
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
            // srcBuff1 takes ownership of the first page's DIB; it stays allocated until after the
            // join, because the join reads from it.
            srcBuff1 = pdfInfo1.hBuff;

            Rk2PdfNaWin32.BITMAPINFOHEADER bmpInfo1 = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            IntPtr lpSrcData = Rk2PdfNaWin32.GlobalLock(srcBuff1);
            if (lpSrcData == IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(srcBuff1);
                srcBuff1 = IntPtr.Zero;
                throw new OutOfMemoryException();
            }

            // 画像ヘッダをコピーする
            bmpInfo1 = (Rk2PdfNaWin32.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(
                lpSrcData, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            // The first page's DPI, from its horizontal pixels-per-meter, decides below which page
            // gets scaled.
            int resY1 = (int)this.ConvertperMtoDPI(bmpInfo1.biXPelsPerMeter);

            // The buffer is unlocked but not freed; hBuff is cleared so pgd_MemFree leaves the DIB
            // in srcBuff1.
            Rk2PdfNaWin32.GlobalUnlock(srcBuff1);
            pdfInfo1.hBuff = IntPtr.Zero;
            this.pgd_MemFree(ref pdfInfo1);

            // srcFile2を読み込む
            pdfInfo2.filename = srcfile2;
            pdfInfo2.page = pageNo2;
            rst = Rk2PdfNaPgdfile.PgdFileEntry(
                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, key, ref pdfInfo2);
            if (rst == 0)
            {
                rst = Rk2PdfNaPgdfile.PgdFileEntry(
                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref pgderr);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgderr);
                // If the second page fails to load, the first page's DIB is already owned here and
                // is freed before throwing.
                Rk2PdfNaWin32.GlobalFree(srcBuff1);
                srcBuff1 = IntPtr.Zero;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
            // From here on both DIBs are owned by this method, so every error path below frees
            // both.
            srcBuff2 = pdfInfo2.hBuff;

            Rk2PdfNaWin32.BITMAPINFOHEADER bmpInfo2 = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            lpSrcData = Rk2PdfNaWin32.GlobalLock(srcBuff2);
            if (lpSrcData == IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(srcBuff1);
                srcBuff1 = IntPtr.Zero;
                Rk2PdfNaWin32.GlobalFree(srcBuff2);
                srcBuff2 = IntPtr.Zero;
                throw new OutOfMemoryException();
            }

            // 画像ヘッダをコピーする
            bmpInfo2 = (Rk2PdfNaWin32.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(
                lpSrcData, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            // The second page's DPI is taken the same way as the first.
            int resY2 = (int)this.ConvertperMtoDPI(bmpInfo2.biXPelsPerMeter);

            Rk2PdfNaWin32.GlobalUnlock(srcBuff2);
            pdfInfo2.hBuff = IntPtr.Zero;
            this.pgd_MemFree(ref pdfInfo2);

            // ratio is always the lower DPI divided by the higher, so it is at most 1; dpm is the
            // lower DPI converted back to the per-meter unit used by BITMAPINFOHEADER.
            double ratio = 0;
            int dpm = 0;
            IntPtr hDibBig = IntPtr.Zero;
            IntPtr hDibSml = IntPtr.Zero;
            bool isFile1Big = false;
            // より小さい解像度のものへサイズを合わせる
            if (resY1 > resY2)
            {
                // Example: resY1 600 and resY2 300 give ratio 0.5 and mark srcBuff1 as the page to
                // shrink. Equal resolutions take the else branch with ratio 1.0, so nothing is
                // scaled.
                ratio = (double)resY2 / resY1;
                dpm = (int)ConvertperDPItoDPM(resY2);
                hDibBig = srcBuff1;
                hDibSml = srcBuff2;
                isFile1Big = true;
            }
            else
            {
                ratio = (double)resY1 / resY2;
                dpm = (int)ConvertperDPItoDPM(resY1);
                hDibBig = srcBuff2;
                hDibSml = srcBuff1;
                isFile1Big = false;
            }

            // Scaling happens only when the resolutions differ by more than 10 %: 400 and 380 give
            // ratio 0.95 and are joined unchanged, while 600 and 300 give 0.5 and are scaled.
            if (ratio < 0.9)
            {
                Rk2PdfNaPgdfile.MAKE_DIB renInfo = new Rk2PdfNaPgdfile.MAKE_DIB();
                renInfo.fileinfo.hBuff = hDibBig;
                renInfo.fileinfo.z_mode = (int)Rk2PdfNaPgdfile.eResolutionValue.FIXED_RATIO;
                // The fixed ratio is passed as thousandths and truncated: 0.5 becomes 500, and
                // 200/300 becomes 666.
                renInfo.fileinfo.z_value = (int)(ratio * 1000d);
                rst = Rk2PdfNaPgdfile.PgdFileEntry(
                        Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, key, ref renInfo);
                if (rst == 0)
                {
                    rst = Rk2PdfNaPgdfile.PgdFileEntry(
                            Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref pgderr);
                    Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgderr);
                    Rk2PdfNaWin32.GlobalFree(srcBuff1);
                    srcBuff1 = IntPtr.Zero;
                    Rk2PdfNaWin32.GlobalFree(srcBuff2);
                    srcBuff2 = IntPtr.Zero;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }

                // The scaled DIB is locked so its header can be rewritten; if the lock fails, all
                // three buffers are freed.
                IntPtr lpDstData = Rk2PdfNaWin32.GlobalLock(renInfo.hBuff);
                if (lpDstData == IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalFree(srcBuff1);
                    srcBuff1 = IntPtr.Zero;
                    Rk2PdfNaWin32.GlobalFree(srcBuff2);
                    srcBuff2 = IntPtr.Zero;
                    Rk2PdfNaWin32.GlobalFree(renInfo.hBuff);
                    throw new OutOfMemoryException();
                }

                Rk2PdfNaWin32.BITMAPINFOHEADER bmpHeader = new Rk2PdfNaWin32.BITMAPINFOHEADER();
                bmpHeader = (Rk2PdfNaWin32.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(
                    lpDstData, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                // Both pixels-per-meter fields of the scaled image are set to the lower
                // resolution, so it matches the other page; the header is then written back into
                // the DIB in place.
                bmpHeader.biXPelsPerMeter = bmpHeader.biYPelsPerMeter = dpm;
                System.Runtime.InteropServices.Marshal.StructureToPtr(bmpHeader, lpDstData, false);

                Rk2PdfNaWin32.GlobalUnlock(renInfo.hBuff);
                // The original high-resolution DIB is freed and replaced by the scaled one in
                // srcBuff1 or srcBuff2. Later cleanup then releases the scaled buffer, and the
                // join uses the matched pair.
                if (isFile1Big)
                {
                    Rk2PdfNaWin32.GlobalFree(srcBuff1);
                    srcBuff1 = renInfo.hBuff;
                }
                else
                {
                    Rk2PdfNaWin32.GlobalFree(srcBuff2);
                    srcBuff2 = renInfo.hBuff;
                }
            }

            // マージ
            Rk2PdfNaPgdfile.MARGE_DEVIDE marge = new Rk2PdfNaPgdfile.MARGE_DEVIDE();
            // In MARGE_MODE the inputs go in hBuff2 (first file) and hBuff3 (second file), and the
            // joined image comes back in hBuff1; the dividing points are set to zero here.
            marge.hBuff2 = srcBuff1;
            marge.hBuff3 = srcBuff2;
            marge.mode = (int)Rk2PdfNaPgdfile.eFunctionDefinition.MARGE_MODE;
            marge.pntDevide1.x = 0;
            marge.pntDevide1.y = 0;
            marge.pntDevide2.x = 0;
            marge.pntDevide2.y = 0;
            // The LEFT_RIGHT position puts the two images side by side, with srcFile1 passed in
            // the first slot.
            marge.position = (int)Rk2PdfNaPgdfile.eFunctionDefinition.MARGE_POSITION_LEFT_RIGHT;
            rst = Rk2PdfNaPgdfile.PgdFileEntry(
                    Rk2PdfNaPgdfile.eFuncId.PGDF_MARGE_DEVIDE, key, ref marge);
            if (rst == 0)
            {
                rst = Rk2PdfNaPgdfile.PgdFileEntry(
                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref pgderr);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgderr);
                Rk2PdfNaWin32.GlobalFree(srcBuff1);
                srcBuff1 = IntPtr.Zero;
                Rk2PdfNaWin32.GlobalFree(srcBuff2);
                srcBuff2 = IntPtr.Zero;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            // Once joined, both input DIBs are freed; only marge.hBuff1 is still owned.
            Rk2PdfNaWin32.GlobalFree(srcBuff1);
            srcBuff1 = IntPtr.Zero;
            Rk2PdfNaWin32.GlobalFree(srcBuff2);
            srcBuff2 = IntPtr.Zero;

            IntPtr srcBuff = IntPtr.Zero;
            // The joined DIB is saved as the output PDF, and its header is read afterwards to
            // report the size of the joined page.
            srcBuff = marge.hBuff1;
            // 統合したものを使ってページを作成する。
            SavePdfByPgdFromHDIB(srcBuff, outfile, ref pdfFuncInfo);

            Rk2PdfNaWin32.BITMAPINFOHEADER bmpInfo = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            lpSrcData = Rk2PdfNaWin32.GlobalLock(srcBuff);
            if (lpSrcData == IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(srcBuff);
                srcBuff = IntPtr.Zero;
                throw new OutOfMemoryException();
            }

            bmpInfo = (Rk2PdfNaWin32.BITMAPINFOHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(
                lpSrcData, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            // The reported DPI is that of the joined image; after any scaling above, this is the
            // lower of the two source resolutions.
            spreadInfo.PageWidth = bmpInfo.biWidth;
            spreadInfo.PageHeight = bmpInfo.biHeight;
            spreadInfo.Resolution = (int)ConvertperMtoDPI(bmpInfo.biXPelsPerMeter);

            // marge.hBuff1 is the same handle as srcBuff, so this unlock and free release the
            // joined image.
            Rk2PdfNaWin32.GlobalUnlock(marge.hBuff1);
            Rk2PdfNaWin32.GlobalFree(marge.hBuff1);
            lpSrcData = IntPtr.Zero;
            srcBuff = IntPtr.Zero;
        }
        #endregion

        #region メソッド(public)

        /// <summary>
        /// SS電子書籍取込用に画像を作成する
        /// </summary>
        /// <param name="srcFile">作成元画像ファイル名</param>
        /// <param name="pageNo">作成元画像のページ番号</param>
        /// <param name="outFile">作成する画像ファイル名</param>
        /// <param name="outFormat">画像のフォーマット</param>
        public void CreateSatisfactoryImageForSsBook(string srcFile, int pageNo, string outFile, System.Drawing.Imaging.ImageFormat outFormat)
        {
            // All work is passed to SaveImageOriginalResolution with the same arguments.
            SaveImageOriginalResolution(srcFile, pageNo, outFile, outFormat);
        }

        /// <summary>
        /// ある画像ファイルに面付けされている画像を取得し、ある画像ファイルを別の画像ファイルに変換する
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="pageNo"></param>
        /// <param name="outFile"></param>
        /// <param name="outFormat"></param>
        public void GetImageByPgdfile(string srcFile, int pageNo, string outFile, ImageFormat outFormat)
        {
            // Loads one page through the native library and writes it to outFile as a single-page
            // TIFF or JPEG.
            int key = this.GetPgdKey();
            if (key == 0)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.UnInitialize);
            }

            Rk2PdfNaPgdfile.FILE_INFO pdfInfo = new Rk2PdfNaPgdfile.FILE_INFO();
            Rk2PdfNaPgdfile.FUNC_INFO funcInfo;
            // Only ImageFormat.Tiff selects the TIFF writer; every other format, PNG included, is
            // saved with the JPEG function info.
            if (outFormat == System.Drawing.Imaging.ImageFormat.Tiff)
            {
                funcInfo = this.RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_TIFF, true);
            }
            else
            {
                funcInfo = this.RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_JPEG, true);
            }

            IntPtr hDib = IntPtr.Zero;
            IntPtr lpSrcData = IntPtr.Zero;
            int rst;
            int pgderr = 0;
            string srcfile = pvmtToAnsiPathWithNoErr(srcFile);
            string outfile = pvmtToAnsiPathWithNoErr(outFile);

            // srcfile を読み込む
            pdfInfo.filename = srcfile;
            pdfInfo.page = pageNo;
            rst = Rk2PdfNaPgdfile.PgdFileEntry(
                    Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, key, ref pdfInfo);
            if (rst == 0)
            {
                rst = Rk2PdfNaPgdfile.PgdFileEntry(
                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref pgderr);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgderr);
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
            // hDib takes ownership of the loaded page before pgd_MemFree, and is freed after the
            // save whether it succeeds or fails.
            hDib = pdfInfo.hBuff;
            pdfInfo.hBuff = IntPtr.Zero;
            this.pgd_MemFree(ref pdfInfo);

            IntPtr lpdfInfo = Marshal.AllocCoTaskMem(2 * Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO)));
            //中身のある領域のサイズは FILE_INFO 1つ分だが、
            //Marshalメソッドの使用を考慮して、先頭の Marshal.AllocCoTaskMem に渡すサイズは FILE_INFO の倍にしている
            IntPtr tmpListPdfInfo = lpdfInfo;
            // SAVE_FILE expects a pointer to a list of FILE_INFO entries; the list here holds one
            // entry, and only its hBuff is set, to the loaded DIB.
            Marshal.StructureToPtr(new Rk2PdfNaPgdfile.FILE_INFO() { hBuff = hDib }, tmpListPdfInfo, false);

            Rk2PdfNaPgdfile.SAVE_FILE saveInfo = new Rk2PdfNaPgdfile.SAVE_FILE();
            // MEM_1_TO_FILE with num = 1 writes the single in-memory image in the list to one
            // output file.
            saveInfo.mode = (int)Rk2PdfNaPgdfile.eBufferType.MEM_1_TO_FILE;
            saveInfo.filename = outfile;
            saveInfo.num = 1;
            saveInfo.pFileInfo = lpdfInfo;  //リストの先頭の要素のポインターを渡す
            saveInfo.funcinfo = funcInfo;
            // Each call writes one page with the ONE_PAGE_OVERWRITE mode and keeps the pages in
            // their given order.
            saveInfo.over_write = (int)Rk2PdfNaPgdfile.eOverWriteMode.ONE_PAGE_OVERWRITE;
            saveInfo.seqinfo.save_seq = (int)Rk2PdfNaPgdfile.eFileType.SAVE_AS_IS_ORDER;
            rst = Rk2PdfNaPgdfile.PgdFileEntry(
                    Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, key, ref saveInfo);
            if (rst == 0)
            {
                rst = Rk2PdfNaPgdfile.PgdFileEntry(
                        Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref pgderr);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgderr);
                Rk2PdfNaWin32.GlobalFree(hDib);
                hDib = IntPtr.Zero;

                // The library may return an enumfile handle even when the save fails, so it is
                // freed when it is non-zero, along with the DIB and the co-task list.
                if (saveInfo.enumfile != IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalFree(saveInfo.enumfile);
                    saveInfo.enumfile = IntPtr.Zero;
                }

                Marshal.FreeCoTaskMem(lpdfInfo);
                lpdfInfo = IntPtr.Zero;

                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            // The success path does the same cleanup as the failure path: the DIB, enumfile if it
            // was set, then the FILE_INFO list.
            Rk2PdfNaWin32.GlobalFree(hDib);
            hDib = IntPtr.Zero;

            if (saveInfo.enumfile != IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(saveInfo.enumfile);
                saveInfo.enumfile = IntPtr.Zero;
            }

            Marshal.FreeCoTaskMem(lpdfInfo);
            lpdfInfo = IntPtr.Zero;
        }

        #endregion

        #region メソッド(internal・プロセス通信版)

        /// <summary>
        /// Pdfページを分割して2つのPdfファイルを生成する(Execプロセス通信版)
        /// </summary>
        /// <param name="srcFile">分割する元になる画像ファイル名</param>
        /// <param name="pageNo">分割する元になるマスタ画像の面付け位置(複数ページの場合のインデックス)</param>
        /// <param name="divInfo">ページ分割情報</param>
        /// <param name="outFileLeft">分割して検索可能なPDFファイルに変換した左半分画像の出力ファイル名</param>
        /// <param name="outFileRight">分割して検索可能なPDFファイルに変換した右半分画像の出力ファイル名</param>
        /// <param name="spreadInfoLeft">左半分の画像情報</param>
        /// <param name="spreadInfoRight">右半分の画像情報</param>
        /// <param name="createdLeft">outFileLeftの出力ファイル生成フラグ</param>
        /// <param name="createdRight">outFileRigtの出力ファイル生成フラグ</param>
        internal void ExecCreatePdfWithPageDivide(string srcFile, int pageNo,
            Rk2PageDivideInfo divInfo, string outFileLeft, string outFileRight,
            Rk2PdfSpreadPageInfo spreadInfoLeft, Rk2PdfSpreadPageInfo spreadInfoRight,
            ref bool createdLeft, ref bool createdRight)
        {
            // The command id tells the child process which operation to run; the arguments that
            // follow depend on that id.
            int utilityId = (int)Rk2PdfEditorUtilityKeys.PdfDevide; //利用するコマンド

            //一時ファイルパス生成
            string memmapFilePath = GetUniqueFilePath(Path.GetDirectoryName(outFileLeft));
            // Only the file name part of a unique path in the output folder is used, as the name
            // of a 1 MiB (1 << 20) memory map created before the child starts, so the child can
            // open it and write its results there.
            string memmapFileName = Path.GetFileName(memmapFilePath);

            //メモリマップ生成
            using (MemoryMappedFile memoryMappedFile = MemoryMappedFile.CreateNew(memmapFileName, 1 << 20))
            {
                //引数列
                string paramList = "{0} \"{1}\" {2} {3} {4} {5} {6} \"{7}\" \"{8}\" \"{9}\"";
                // Paths are quoted so that spaces survive on the command line; the numbers are
                // written unquoted. Example: "<id> \"a.tif\" 0 1000 0 1000 2000 \"l.pdf\"
                // \"r.pdf\" \"<map>\"".
                string args = string.Format(paramList, utilityId, srcFile, pageNo,
                    divInfo.StartPointX, divInfo.StartPointY, divInfo.EndPointX, divInfo.EndPointY, outFileLeft, outFileRight, memmapFileName);

                // The results are read only after this call returns, so the child is expected to
                // have finished writing the map by then.
                ExecuteRk2PdfLibExe(args);

                //異常が発生しなかった場合は、結果を受け取る
                MemoryMappedViewAccessor mmViewAccessor = memoryMappedFile.CreateViewAccessor(); //アクセサ生成
                // ix is the running byte offset into the map, advanced by 4 after each Int32 and
                // by 1 after each Boolean.
                int ix = 0;

                #region 左ページ画像情報を取得
                // Left page: width, height and DPI at bytes 0, 4 and 8.
                spreadInfoLeft.PageWidth = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                spreadInfoLeft.PageHeight = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                spreadInfoLeft.Resolution = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                #endregion

                #region 右ページ画像情報を取得
                // Right page: width, height and DPI at bytes 12, 16 and 20.
                spreadInfoRight.PageWidth = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                spreadInfoRight.PageHeight = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                spreadInfoRight.Resolution = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                #endregion

                // The created flags are single bytes at offsets 24 (left) and 25 (right),
                // mirroring the ref flags of the in-process divide.
                createdLeft = mmViewAccessor.ReadBoolean(ix);
                ix++;
                createdRight = mmViewAccessor.ReadBoolean(ix);
            }
        }

        /// <summary>
        /// Pdfページを分割しないで1つのPdfファイルを生成する(Execプロセス通信版)
        /// </summary>
        /// <param name="srcFile">分割する元になる画像ファイル名</param>
        /// <param name="pageNo">分割する元になるマスタ画像の面付け位置(複数ページの場合のインデックス)</param>
        /// <param name="outFile">検索可能なPDFファイルの出力ファイル名</param>
        /// <param name="spreadInfo">面付け対象画像情報</param>
        internal void ExecCreatePdfWithNoPageDivide(string srcFile, int pageNo,
            string outFile, Rk2PdfSpreadPageInfo spreadInfo)
        {
            // The no-divide command sends the source path, the page index, the output path and the
            // map name, in that order.
            int utilityId = (int)Rk2PdfEditorUtilityKeys.ConvertToPdf; //利用するコマンド

            //一時ファイルパス生成
            string memmapFilePath = GetUniqueFilePath(Path.GetDirectoryName(outFile));
            string memmapFileName = Path.GetFileName(memmapFilePath);

            //メモリマップ生成
            using (MemoryMappedFile memoryMappedFile = MemoryMappedFile.CreateNew(memmapFileName, 1 << 20))
            {
                //引数列
                string paramList = "{0} \"{1}\" {2} \"{3}\" \"{4}\"";
                // Example: "<id> \"a.tif\" 0 \"out.pdf\" \"<map>\""; the map is already created
                // when this line runs, so the child can open it by name.
                string args = string.Format(paramList, utilityId, srcFile, pageNo, outFile, memmapFileName);

                ExecuteRk2PdfLibExe(args);

                //異常が発生しなかった場合は、結果を受け取る
                MemoryMappedViewAccessor mmViewAccessor = memoryMappedFile.CreateViewAccessor(); //アクセサ生成
                int ix = 0;

                #region 画像情報を取得
                // The map holds width, height and DPI at bytes 0, 4 and 8; there are no created
                // flags, because a single file is always produced.
                spreadInfo.PageWidth = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                spreadInfo.PageHeight = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                spreadInfo.Resolution = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                #endregion
            }
        }

        /// <summary>
        /// 2つのファイルを統合して検索可能なPDFファイルを作成する(Execプロセス通信版)
        /// </summary>
        /// <param name="srcFile1">統合する1つ目のファイル</param>
        /// <param name="pageNo1">最初に結合する画像を出力する開始ページINDEX</param>
        /// <param name="srcFile2">統合する2つ目のファイル</param>
        /// <param name="pageNo2">次に結合する画像を出力する開始ページINDEX</param>
        /// <param name="outFile">出力対象ファイル</param>
        /// <param name="spreadInfo">ページ面の情報</param>
        internal void ExecCreatePdfWithPageMerge(
            string srcFile1, int pageNo1, string srcFile2, int pageNo2, string outFile,
            Rk2PdfSpreadPageInfo spreadInfo)
        {
            // The join command passes both source paths with their page indexes, then the output
            // path and the map name.
            int utilityId = (int)Rk2PdfEditorUtilityKeys.ConbinePdf; //利用するコマンド

            //一時ファイルパス生成
            string memmapFilePath = GetUniqueFilePath(Path.GetDirectoryName(outFile));
            string memmapFileName = Path.GetFileName(memmapFilePath);

            //引数列
            string paramList = "{0} \"{1}\" {2} \"{3}\" {4} \"{5}\" \"{6}\"";
            // The argument string is built before the map is created here, but the map still
            // exists before the child process starts.
            string args = string.Format(paramList, utilityId, srcFile1, pageNo1, srcFile2, pageNo2, outFile, memmapFileName);

            //メモリマップ生成
            using (MemoryMappedFile memoryMappedFile = MemoryMappedFile.CreateNew(memmapFileName, 1 << 20))
            {
                // The child runs while the map is open; the using block keeps the map alive until
                // the results are read, and disposes it afterwards.
                ExecuteRk2PdfLibExe(args);

                //異常が発生しなかった場合は、結果を受け取る
                MemoryMappedViewAccessor mmViewAccessor = memoryMappedFile.CreateViewAccessor(); //アクセサ生成
                int ix = 0;

                #region 統合ページ画像情報を取得
                // The joined page's width, height and DPI are read from bytes 0, 4 and 8, the same
                // layout as the no-divide result.
                spreadInfo.PageWidth = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                spreadInfo.PageHeight = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                spreadInfo.Resolution = mmViewAccessor.ReadInt32(ix);
                ix += sizeof(int);
                #endregion
            }
        }
        #endregion
    }
}
