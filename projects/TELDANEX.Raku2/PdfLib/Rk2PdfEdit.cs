/*
 * Wraps a native image library that is reached through Rk2PdfNaPgdfile.PgdFileEntry, which takes a
 * function id, a library key and a structure passed by ref, and it also launches a helper
 * executable that does the same work out of process. MergeImage, DivideImageVertical and
 * ConvertImageFormat all follow one sequence. They get a key from GetPgdKey, load page 1 of a file
 * as a DIB in global memory, run a library operation on it, and save the result with
 * PGDF_SAVE_FILE from a FILE_INFO array in CoTaskMem. Each native handle is freed by the method
 * that received it, on success and on each error branch. GetPgdKey returns the static key for the
 * thread in sm_InitThreadId, and opens and caches a key for any other thread in the instance's
 * m_pgdKey. ExecuteRk2PdfLibExe runs the helper, and ExecMergeImage builds its argument string.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Printing;
using TELDANEX.Raku2.Core.OcrLib;
using System.Reflection;
using ReachFramework = System.Windows.Xps;
using System.IO.Packaging;
using System.Xml.XPath;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>
    /// Rk2PdfLib.Plg を使用するクラスです。
    /// </summary>
    public partial class Rk2PdfEdit : IDisposable
    {
        /// <summary>
        /// イベントハンドラ
        /// </summary>
        public delegate void ProgressEventHandler(object sender, Rk2PdfProgressEventArgs e);

        /// <summary>
        /// Pdf生成タイプ
        /// </summary>
        public enum Rk2PdfGeneratePageType
        {
            /// <summary>1ページ</summary>
            Normal,         // 1ページ
            /// <summary>1ページ目</summary>
            Piece1,         // 複数ページの1ページ目
            /// <summary>1ページ目以外</summary>
            Piece2          // 複数ページの1ページ目以外
        }

        /// <summary>
        /// Pdf生成クラス
        /// </summary>
        /// 処理数が増えると関数での引数が増大するため、クラスでまとめて引数として渡す
        internal class PageCacheData
        {
            /// <summary>ページ情報</summary>
            public Rk2PdfPageInfo oInfo;     // ページ情報
            /// <summary>画像データ</summary>
            public Rk2PdfNaHeaders.PDF_PAGE_IMG stImg;     // 画像データ
        }
        /// <summary>
        /// BMPを破棄する為のクラス
        /// </summary>
        private class BmpBag : IDisposable
        {
            /// <summary>Bitmap資源</summary>
            public Bitmap oBmp = null;
            /// <summary>Stream資源</summary>
            public System.IO.Stream oStrm = null;

            /// <summary>
            /// Bitmap資源とStream資源を解放します。
            /// </summary>
            public void Dispose()
            {
                // Both public disposal and any other caller funnel through Dispose(bool), so the
                // null-and-clear logic lives in one place.
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Bitmap、Streamを解放します。
            /// </summary>
            /// <param name="disposing">true:資源を解放する, false:資源は解放しない</param>
            protected virtual void Dispose(bool disposing)
            {
                // With disposing false nothing is touched. Each field is set to null after
                // disposal, so a second Dispose call skips it. The bitmap goes before the stream,
                // which matters if the bitmap was built from that stream, since GDI+ may read such
                // a stream for the bitmap's whole life.
                if (!disposing) return;
                if (this.oBmp != null)
                {
                    this.oBmp.Dispose();
                    this.oBmp = null;
                }
                if (this.oStrm != null)
                {
                    this.oStrm.Dispose();
                    this.oStrm = null;
                }
            }
        }

        /// <summary>
        /// ビットマップが格納される方法
        /// </summary>
        public enum BitmapDataFrom
        {
            /// <summary>Bitmap.FileHeaderに格納されている場合</summary>
            FileHeader = 0,         // Bitmap.FileHeaderに格納されている場合
            /// <summary>Bitmap.InfoHeaderに格納されている場合</summary>
            InfoHeader,             // Bitmap.InfoHeaderに格納されている場合
            /// <summary>Bitmap.ColorMapに格納されている場合</summary>
            ColorMap,               // Bitmap.ColorMapに格納されている場合
            /// <summary>Bitmap.Imageに格納されている場合</summary>
            DIB,                    // Bitmap.Imageに格納されている場合
            FileHeaderPpmZero,      // Bitmap.FileHeaderに格納されているがPpm=0の場合    // RK-129
            InfoHeaderPpmZero,      // Bitmap.InfoHeaderに格納されているがPpm=0の場合    // RK-129
            /// <summary>
            /// These aliases add no new values: File and RenderingImage equal FileHeader (0),
            /// Palette equals ColorMap (2) and Pixels equals DIB (3). A switch on them lands in the
            /// same case as the original names. FileHeaderPpmZero and InfoHeaderPpmZero take the
            /// implicit values 4 and 5.
            /// </summary>
            File = FileHeader, Palette = ColorMap, Pixels = DIB, RenderingImage = FileHeader,   // 別名
        }

        /// <summary>
        /// A3B4処理のページ情報
        /// </summary>
        internal struct A3B4page
        {
            /// <summary>0:分割しない 1:左半分 2:右半分</summary>
            internal int devideOn; /* 0:分割しない 1:左半分 2:右半分 */
            /// <summary>Pdfファイルの配列の通し番号</summary>
            internal int fileNo;     /* 配列の通し番号 */
            /// <summary>Pdfファイルのページ番号</summary>
            internal int pageNo;     /* ページ番号 */
            /// <summary>Pdfファイルの名前</summary>
            internal string fileName;    /* ファイル名 */
        }

        /// <summary>
        /// 一時フォルダへのファイルコピー情報
        /// </summary>
        internal struct CopyFileToTempDirInfo
        {
            /// <summary>フォルダを作成したか</summary>
            internal bool bDirCreate;
            /// <summary>パスを変更したか</summary>
            internal bool bPathChange;
            /// <summary>ファイルパス名</summary>
            internal string filePathName;
        }

        /// <summary>
        /// ランドスケープ処理のページ情報
        /// </summary>
        internal struct LandscPage
        {
            /// <summary>1:ポートレート 2:ランドスケープ</summary>
            internal int portraitOn; /* 1:ポートレート 2:ランドスケープ */
            /// <summary>Pdfファイルの配列の通し番号</summary>
            internal int fileNo;     /* 配列の通し番号 */
            /// <summary>Pdfファイルのページ番号</summary>
            internal int pageNo;     /* ページ番号 */
            /// <summary>Pdfファイルの名前</summary>
            internal string fileName;    /* ファイル名 */
        }

        /// <summary>
        /// GenSettings
        /// </summary>
        internal struct GenSettings
        {
            /// <summary>0:GetDIBモード、1:GetAsBitmapImageモード</summary>
            internal int switchDIBmethod;   /* 0:GetDIBモード 1:GetAsBitmapImageモード */
            /// <summary>0:非修正です。1:修整です。</summary>
            internal int ignoreDeskew;   /* 0:非修正    1:修整 */
            /// <summary>0:判定幅をDPMで切り捨てる 1500:0.0015倍に切り上げ</summary>
            internal int mmB4WidthX1000;    /* 0:判定幅をDPMで切り捨て    1500:0.0015倍に切り上げ */
            /// <summary>0:判定高をDPMで切り捨てる 1500:0.0015倍に切り上げ</summary>
            internal int mmB4HeightX1000;   /* 0:判定高をDPMで切り捨て    1500:0.0015倍に切り上げ */
            /// <summary>ランドスケープ処理をreserved</summary>
            internal int turnLandscape;     /* ランドスケープ処理をreserved */
            /// <summary>0:非カラーD&D有効 1:カラーD&D完全 2:カラーD&D無効化 3:カラーD&D最小値 4:カラーD&D白黒こだわり 5:カラーD&D超安定</summary>
            internal int isOCRMonoOff;       /* 0:非カラーD&D有効   1:カラーD&D完全 2:カラーD&D無効化 3:カラーD&D最小値 4:カラーD&D白黒こだわり 5:カラーD&D超安定*/
            /// <summary>Pdfファイルを開くときのDPI</summary>
            internal int ocrBaseDpi;        /* Pdfファイルを開くときのDPI */
            /// <summary>GetAsBitmapImageでのDPI値を補正する : 閾値</summary>
            internal int ocrBaseDpiMgn;     /* GetAsBitmapImageでのDPI値を補正する : 閾値 */
            /// <summary>ラスタライズしない拡張子 1つ目</summary>
            internal string exceptExtends1; /* ラスタライズしない拡張子 1つ目 */
            /// <summary>ラスタライズしない拡張子 2つ目</summary>
            internal string exceptExtends2; /* ラスタライズしない拡張子 2つ目 */
            /// <summary>PDFファイルの拡張子</summary>
            internal string pdfExtends;     /* PDFファイルの拡張子 */
            /// <summary>Excelファイルの拡張子</summary>
            internal string excelExtends;   /* Excelファイルの拡張子 */
            /// <summary>Wordファイルの拡張子</summary>
            internal string wordExtends;    /* Wordファイルの拡張子 */
            /// <summary>PowerPointファイルの拡張子</summary>
            internal string powerpointExtends;  /* PowerPointファイルの拡張子 */


            /// <summary>0:IWrt無効、1:IWrt DLL、2:IWrt Printer</summary>
            internal int switchImageWriter;  /* 0:IWrt無効  1:IWrt DLL  2:IWrt Printer */
            /// <summary>IWrtのprinter名(ログ用)</summary>
            internal string rk2PrinterName; /* IWrtのprinter名(ログ用) */
            /// <summary>imagewriter_port_info <--この値でレジストリパス生成</summary>
            internal string rk2IWrtREGKEY;  /* imagewriter_port_info <--この値でレジストリパス生成*/
            /// <summary>サブフォルダ名0(今は空)</summary>
            internal string rk2IWrtINISubfolder0;   /* サブフォルダ名0(今は空)*/
            /// <summary>サブフォルダ名1(空にすると<CommonApplicationData>\<ApplicationName>\imgin)</summary>
            internal string rk2IWrtINISubfolder1;   /* サブフォルダ名1(空にすると<CommonApplicationData>\<ApplicationName>\imgin)*/
            /// <summary>ファイル名 本当は常に固定(空にしても無視) Rk2IWrtPrinter.ini</summary>
            internal string rk2IWrtININame; /* ファイル名 本当は常に固定(空にしても無視) Rk2IWrtPrinter.ini*/
            /// <summary>既定のプリンタ設定のリトライ回数</summary>
            internal int retryCountSetDefPrt;  /* 既定のプリンタ設定のリトライ回数*/
            /// <summary>既定のプリンタ設定のリトライ間の待機時間</summary>
            internal int waitTimeSetDefPrt;    /* 既定のプリンタ設定のリトライ間の待機時間*/
            /// <summary>IWRT印刷処理のリトライ回数</summary>
            internal int retryCountProcIWRT;   /* IWRT印刷処理のリトライ回数*/
            /// <summary>IWRT印刷処理のリトライ間の待機時間</summary>
            internal int waitTimeProcIWRT;     /* IWRT印刷処理のリトライ間の待機時間*/
            /// <summary>IWRTの印刷終了処理のリトライ回数</summary>
            internal int retryCountFinIWRT;    /* IWRTの印刷終了処理のリトライ回数*/
            /// <summary>IWRTの印刷終了処理のリトライ間の待機時間</summary>
            internal int waitTimeFinIWRT;      /* IWRTの印刷終了処理のリトライ間の待機時間*/
            /// <summary>排他制御のリトライ回数</summary>
            internal int retryCountLockIWRT;   /* 排他制御のリトライ回数*/
            /// <summary>排他制御のリトライ間の待機時間</summary>
            internal int waitTimeLockIWRT;     /* 排他制御のリトライ間の待機時間*/
            /// <summary>IWRTの印刷キャンセル待ち時間(WritePagesの時だけ機能)</summary>
            internal int waitTimeCancelIWRT;   /*IWRTの印刷キャンセル待ち時間(WritePagesの時だけ機能)*/
            /// <summary>印刷処理終了後の待機時間</summary>
            internal int waitTimeProcAfter;    /* 印刷処理終了後の待機時間*/

            /// <summary>1か2か0</summary>
            internal int switchGetAsBitmapImageMethod;  /* 1か2か0*/
            /// <summary>2なら有効</summary>
            internal int JdgRateGetAsBitmapImageMethodX1000;

            /// <summary> PPT用リトライ回数</summary>
            internal int retryCountPptPrintOut;
            /// <summary> PPT用リトライ間の待機時間</summary>
            internal int waitTimePptPrintOut;

        }

        /// <summary>シングルスレッドで受けるためのロックオブジェクト</summary>
        private static object objLockGeneratePDF = new object();
        /// <summary>内部で保持している情報(必要に応じ拡張しています)</summary>
        private Dictionary<int, int> m_pgdKey = new Dictionary<int, int>();
        private int m_LogLevel = 1;
        private string m_LogFilePath = "";
        /// <summary>
        /// Static, so it is shared by every instance. GetPgdKey returns its key to the thread
        /// recorded in sm_InitThreadId instead of opening a new one.
        /// </summary>
        private static Rk2PdfNaPgdfile.PGDF_OPEN pgd_openInfo;
        private static object sm_oMethodLock = new Object();
        /// <summary />
        public Rk2PdfEdit() { }

        /// <summary>
        /// Loads page 1 of two image files, optionally rescales the higher-resolution one, merges
        /// the two with PGDF_MARGE_DEVIDE and writes the result to outFile, overwriting any
        /// existing file. Failure cases: UnInitialize when no library key is available, RunTime
        /// when a library call returns 0, and OutOfMemoryException when a DIB cannot be locked.
        /// Each error path frees the DIB handles held at that point before it throws.
        /// </summary>
        internal void MergeImage(string srcFile1, string srcFile2, string outFile, ImageFormat outFormat, bool considerResolution = true)
        {
            int hLib = 0;          // pgd動作ハンドル
            // GetPgdKey throws on its own if it cannot open the library. The zero check below
            // covers a key that comes back as 0 without an exception.
            hLib = this.GetPgdKey();

            if (hLib == 0)
            {
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.UnInitialize);
                throw rk2exception;
            }

            Rk2PdfNaPgdfile.FILE_INFO FileInfo1 = new Rk2PdfNaPgdfile.FILE_INFO();
            Rk2PdfNaPgdfile.FILE_INFO FileInfo2 = new Rk2PdfNaPgdfile.FILE_INFO();
            Rk2PdfNaPgdfile.FUNC_INFO FuncInfo;
            // Only TIFF is treated specially; every other ImageFormat, PNG or BMP included, is
            // saved through the JPEG function info.
            if (outFormat == ImageFormat.Tiff)
            {
                FuncInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_TIFF, true);
            }
            else
            {
                FuncInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_JPEG, true);
            }
            int iF;
            int errorCode = 0;

            // パスを開く
            string srcPath1 = this.pvmtToAnsiPathWithNoErr(srcFile1);
            string srcPath2 = this.pvmtToAnsiPathWithNoErr(srcFile2);
            string outPath = this.pvmtToAnsiPathWithNoErr(outFile);

            IntPtr hDib1 = IntPtr.Zero;
            IntPtr hDib2 = IntPtr.Zero;

            // DIBを取得する
            FileInfo1.filename = srcPath1;
            // Only page 1 is read, so a multi-page source adds just its first page to the merge.
            FileInfo1.page = 1;
            // A return of 0 means failure. The library's error code is fetched and passed to
            // PgdFileEntryErrDisp, then a RunTime exception is raised; nothing is allocated yet,
            // so nothing needs freeing.
            iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, hLib, ref FileInfo1);
            if (iF == 0)
            {
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                throw rk2exception;
            }

            // From here hDib1 owns the returned global memory handle, and every later exit path
            // must free it.
            hDib1 = FileInfo1.hBuff;
            Rk2PdfNaWin32.BITMAPINFOHEADER info1 = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            // The locked pointer is the start of a packed DIB, so its first bytes are a
            // BITMAPINFOHEADER. If the lock fails, the handle is freed and the failure is reported
            // as out of memory.
            IntPtr infoHeaderBmp1 = Rk2PdfNaWin32.GlobalLock(hDib1);
            if (infoHeaderBmp1.Equals(IntPtr.Zero))
            {
                Rk2PdfNaWin32.GlobalFree(hDib1);
                hDib1 = IntPtr.Zero;
                OutOfMemoryException oomE = new OutOfMemoryException();
                throw oomE;
            }
            info1 = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(infoHeaderBmp1, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            // Only the horizontal resolution is used; it is converted by ConvertperMtoDPI and
            // truncated to int. The same reading is taken for the second image below.
            int dpi1 = (int)ConvertperMtoDPI(info1.biXPelsPerMeter);
            // The header has been copied out, so the block is unlocked. Next, FileInfo1.hBuff is
            // cleared before pgd_MemFree, so that freeing the struct's own allocations does not
            // release the DIB now held in hDib1.
            Rk2PdfNaWin32.GlobalUnlock(hDib1);
            // FILE_INFOの持っている取得ビットマップハンドルの初期化
            FileInfo1.hBuff = IntPtr.Zero;
            // FILE_INFOの持っている取得ビットマップの確保メモリの開放
            pgd_MemFree(ref FileInfo1);

            // The second file follows the same steps. From here on, every failure must also free
            // hDib1, which is already owned.
            FileInfo2.filename = srcPath2;
            FileInfo2.page = 1;
            iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, hLib, ref FileInfo2);
            if (iF == 0)
            {
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                // hDib1 is released here because the second load failed and the exception leaves
                // the method.
                Rk2PdfNaWin32.GlobalFree(hDib1);
                hDib1 = IntPtr.Zero;
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                throw rk2exception;
            }

            hDib2 = FileInfo2.hBuff;
            Rk2PdfNaWin32.BITMAPINFOHEADER info2 = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            // A lock failure on the second DIB frees both handles, since each is owned by this
            // method at this point.
            IntPtr infoHeaderBmp2 = Rk2PdfNaWin32.GlobalLock(hDib2);
            if (infoHeaderBmp2.Equals(IntPtr.Zero))
            {
                Rk2PdfNaWin32.GlobalFree(hDib1);
                hDib1 = IntPtr.Zero;
                Rk2PdfNaWin32.GlobalFree(hDib2);
                hDib2 = IntPtr.Zero;
                OutOfMemoryException oomE = new OutOfMemoryException();
                throw oomE;
            }
            info2 = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(infoHeaderBmp2, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            int dpi2 = (int)ConvertperMtoDPI(info2.biXPelsPerMeter);
            // As with the first file, hBuff is cleared before pgd_MemFree so that hDib2 stays
            // valid.
            Rk2PdfNaWin32.GlobalUnlock(hDib2);
            // FILE_INFOの持っている取得ビットマップハンドルの初期化
            FileInfo2.hBuff = IntPtr.Zero;
            // FILE_INFOの持っている取得ビットマップの確保メモリの開放
            pgd_MemFree(ref FileInfo2);

            // 2つの画像の解像度をなるべく合わせる
            if (considerResolution)
            {
                // When considerResolution is false, this whole block is skipped and the DIBs are
                // merged at their stored sizes.
                double ratio = 0.0;
                int dpi = 0;
                IntPtr hTarget = IntPtr.Zero;
                IntPtr infoHeaderBmpTarget = IntPtr.Zero;
                bool isTarget1 = false;     //image1を変更する場合はtrue

                // The higher-resolution image becomes the target to shrink, and ratio is always
                // lower/higher. Example: dpi1=400 and dpi2=200 give ratio 0.5, target image 1, and
                // the new resolution taken from dpi2. Equal resolutions take the else branch with
                // ratio 1.0.
                if (dpi1 > dpi2)
                {
                    ratio = (double)dpi2 / (double)dpi1;
                    // Despite its name, dpi holds the per-meter value from ConvertperDPItoDPM. It
                    // is written straight into biXPelsPerMeter and biYPelsPerMeter further down.
                    dpi = (int)ConvertperDPItoDPM(dpi2);
                    hTarget = hDib1;
                    isTarget1 = true;
                }
                else
                {
                    ratio = (double)dpi1 / (double)dpi2;
                    dpi = (int)ConvertperDPItoDPM(dpi1);
                    hTarget = hDib2;
                    isTarget1 = false;
                }

                // 差が閾値以上の場合、差が小さい方に変更
                if (ratio < 0.9)
                {
                    // PGDF_MAKE_DIB reads the target DIB and returns a new one in MakeDib.hBuff.
                    // z_value carries the ratio in thousandths, truncated, so 0.667 becomes 666.
                    // The original target handle stays valid and is freed only after the swap
                    // below.
                    Rk2PdfNaPgdfile.MAKE_DIB MakeDib = new Rk2PdfNaPgdfile.MAKE_DIB();
                    MakeDib.fileinfo.hBuff = hTarget;
                    MakeDib.fileinfo.z_mode = 1;
                    MakeDib.fileinfo.z_value = (int)(ratio * 1000);
                    // On failure, only the two source DIBs exist, so only they are freed before
                    // the exception.
                    iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, hLib, ref MakeDib);
                    if (iF == 0)
                    {
                        iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                        Rk2PdfNaWin32.GlobalFree(hDib1);
                        hDib1 = IntPtr.Zero;
                        Rk2PdfNaWin32.GlobalFree(hDib2);
                        hDib2 = IntPtr.Zero;
                        TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                        throw rk2exception;
                    }

                    // The new DIB is locked so its header can be edited in place. If the lock
                    // fails, all three handles are released.
                    infoHeaderBmpTarget = Rk2PdfNaWin32.GlobalLock(MakeDib.hBuff);
                    if (infoHeaderBmpTarget.Equals(IntPtr.Zero))
                    {
                        Rk2PdfNaWin32.GlobalFree(hDib1);
                        hDib1 = IntPtr.Zero;
                        Rk2PdfNaWin32.GlobalFree(hDib2);
                        hDib2 = IntPtr.Zero;
                        Rk2PdfNaWin32.GlobalFree(MakeDib.hBuff);
                        OutOfMemoryException oomE = new OutOfMemoryException();
                        throw oomE;
                    }

                    Rk2PdfNaWin32.BITMAPINFOHEADER infoTarget = new Rk2PdfNaWin32.BITMAPINFOHEADER();
                    infoTarget = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(infoHeaderBmpTarget, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                    // The rescaled image is stamped with the lower image's resolution on both
                    // axes, so the two inputs of the merge report the same value.
                    infoTarget.biXPelsPerMeter = dpi;
                    infoTarget.biYPelsPerMeter = dpi;
                    // This writes the edited header back over the locked memory. It passes false
                    // because the header fields are plain numbers with nothing to release first.
                    Marshal.StructureToPtr(infoTarget, infoHeaderBmpTarget, false);

                    Rk2PdfNaWin32.GlobalUnlock(MakeDib.hBuff);

                    // The swap frees the original full-size DIB and puts the rescaled handle in
                    // its place. The merge and the final frees then use the new one, and each
                    // handle is still freed exactly once.
                    if (isTarget1)
                    {
                        Rk2PdfNaWin32.GlobalFree(hDib1);
                        hDib1 = MakeDib.hBuff;
                    }
                    else
                    {
                        Rk2PdfNaWin32.GlobalFree(hDib2);
                        hDib2 = MakeDib.hBuff;
                    }
                }
            }

            // 2つの画像を合成する
            Rk2PdfNaPgdfile.MARGE_DEVIDE pgdMarge = new Rk2PdfNaPgdfile.MARGE_DEVIDE();
            // The inputs go in hBuff2 and hBuff3, and the merged image comes back in hBuff1, which
            // is read after the call. The library decides how modes 3 and 3 place the two images;
            // both division points are left at zero.
            pgdMarge.hBuff2 = hDib1;
            pgdMarge.hBuff3 = hDib2;
            pgdMarge.mode = 3;
            pgdMarge.pntDevide1.x = 0;
            pgdMarge.pntDevide1.y = 0;
            pgdMarge.pntDevide2.x = 0;
            pgdMarge.pntDevide2.y = 0;
            pgdMarge.position = 3;
            iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MARGE_DEVIDE, hLib, ref pgdMarge);
            if (iF == 0)
            {
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                Rk2PdfNaWin32.GlobalFree(hDib1);
                hDib1 = IntPtr.Zero;
                Rk2PdfNaWin32.GlobalFree(hDib2);
                hDib2 = IntPtr.Zero;
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                throw rk2exception;
            }

            // Both inputs are released as soon as the merge succeeds; only the merged DIB in
            // pgdMarge.hBuff1 remains owned.
            Rk2PdfNaWin32.GlobalFree(hDib1);
            hDib1 = IntPtr.Zero;
            Rk2PdfNaWin32.GlobalFree(hDib2);
            hDib2 = IntPtr.Zero;

            IntPtr Bmp = IntPtr.Zero;
            Bmp = pgdMarge.hBuff1;

            //合成した画像を保存する
            IntPtr FilePtr = IntPtr.Zero;
            // Unmanaged memory is allocated for two FILE_INFO entries, but num is 1, so the
            // library reads only the first entry, which carries the merged DIB.
            int sizeS = Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO));
            FilePtr = Marshal.AllocCoTaskMem(2 * sizeS);
            IntPtr tmpPtr = FilePtr;
            FileInfo1 = new Rk2PdfNaPgdfile.FILE_INFO();
            FileInfo1.hBuff = Bmp;
            Marshal.StructureToPtr(FileInfo1, tmpPtr, false);

            Rk2PdfNaPgdfile.SAVE_FILE SvFile = new Rk2PdfNaPgdfile.SAVE_FILE();
            // Mode 2 with over_write 1 saves to outPath and replaces an existing file, and
            // save_seq 0 is passed as the sequence setting. FuncInfo selects the TIFF or JPEG
            // writer chosen at the top.
            SvFile.mode = 2;     // 常にセーブファイル
            SvFile.filename = outPath;
            SvFile.num = 1;
            SvFile.pFileInfo = FilePtr;
            SvFile.funcinfo = FuncInfo;
            SvFile.over_write = 1;	// 上書きする
            SvFile.seqinfo.save_seq = 0;
            iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, hLib, ref SvFile);

            if (iF == 0)
            {
                // 保存エラー
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);

                // If the library filled enumfile, that global block is freed here on the error
                // path too.
                if (SvFile.enumfile != IntPtr.Zero)
                {		// puts_num>1の場合は、puts_numの数値を必要なバッファサイズと看做し、
                    // enum_fileに領域を確保して、呼び直す。ただし、この機能は、api_mode=2のみで使用可能。
                    Rk2PdfNaWin32.GlobalFree(SvFile.enumfile);
                    SvFile.enumfile = IntPtr.Zero;
                }
                Marshal.FreeCoTaskMem(FilePtr);
                FilePtr = IntPtr.Zero;
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                throw rk2exception;
            }

            // After a successful save, any enumfile block from the library and the FILE_INFO
            // buffer are released before the merged DIB itself.
            if (SvFile.enumfile != IntPtr.Zero)
            {		// puts_num>1の場合は、puts_numの数値を必要なバッファサイズと看做し、
                // enum_fileに領域を確保して、呼び直す。ただし、この機能は、api_mode=2のみで使用可能。
                Rk2PdfNaWin32.GlobalFree(SvFile.enumfile);
                SvFile.enumfile = IntPtr.Zero;
            }
            Marshal.FreeCoTaskMem(FilePtr);
            FilePtr = IntPtr.Zero;
            Rk2PdfNaWin32.GlobalUnlock(pgdMarge.hBuff1);
            // The merged DIB is released last, once the file has been written from it.
            Rk2PdfNaWin32.GlobalFree(pgdMarge.hBuff1);
            Bmp = IntPtr.Zero;
        }

        /// <summary>
        /// Cuts page 1 of srcFile along the vertical line x=divWidth and saves the left and right
        /// parts to the given paths. It returns false, writing nothing, when divWidth is not
        /// positive or the image is not wider than divWidth. Example: a 2000-pixel-wide page with
        /// divWidth 1000 is cut into two parts at x=1000 and the method returns true. Error
        /// handling matches MergeImage: UnInitialize, RunTime or OutOfMemoryException.
        /// </summary>
        internal bool DivideImageVertical(string srcFile, string outFileLeft, string outFileRight, int divWidth)
        {
            int hLib = 0;          // pgd動作ハンドル
            hLib = this.GetPgdKey();

            if (hLib == 0)
            {
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.UnInitialize);
                throw rk2exception;
            }

            Rk2PdfNaPgdfile.FILE_INFO FileInfo1 = new Rk2PdfNaPgdfile.FILE_INFO();
            // The output format follows the source's extension, not the output names. .tif and
            // .tiff in any letter case give TIFF and everything else gives JPEG. A null srcFile
            // gives a null extension, and the Equals call then throws.
            string extension = Path.GetExtension(srcFile);

            Rk2PdfNaPgdfile.FUNC_INFO FuncInfo;
            if (extension.Equals(".tif", StringComparison.OrdinalIgnoreCase) ||
                extension.Equals(".tiff", StringComparison.OrdinalIgnoreCase))
            {
                FuncInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_TIFF, true);
            }
            else
            {
                FuncInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_JPEG, true);
            }
            int iF;
            int errorCode = 0;
            IntPtr hDib = IntPtr.Zero;
            IntPtr hLeftDib = IntPtr.Zero;
            IntPtr hRightDib = IntPtr.Zero;

            // パスを開く
            string srcPath = null;
            string outPathLeft = null;
            string outPathRight = null;

            srcPath = this.pvmtToAnsiPathWithNoErr(srcFile);
            // Each output is optional; a null or empty name leaves that path null, and that side
            // is split but not saved.
            if (!String.IsNullOrEmpty(outFileLeft))
            {
                outPathLeft = this.pvmtToAnsiPathWithNoErr(outFileLeft);
            }
            else { outPathLeft = null; }

            if (!String.IsNullOrEmpty(outFileRight))
            {
                outPathRight = this.pvmtToAnsiPathWithNoErr(outFileRight);
            }
            else { outPathRight = null; }

            // DIBを取得する
            FileInfo1.filename = srcPath;
            FileInfo1.page = 1;
            iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, hLib, ref FileInfo1);
            if (iF == 0)
            {
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                throw rk2exception;
            }

            // hDib owns the loaded DIB from here. As in MergeImage, hBuff is cleared before
            // pgd_MemFree so the DIB survives.
            hDib = FileInfo1.hBuff;

            // FILE_INFOの持っている取得ビットマップハンドルの初期化
            FileInfo1.hBuff = IntPtr.Zero;
            // FILE_INFOの持っている取得ビットマップの確保メモリの開放
            pgd_MemFree(ref FileInfo1);

            // 縦の長さにあわせて分割対象になるサイズを決定する
            Rk2PdfNaWin32.BITMAPINFOHEADER info = new Rk2PdfNaWin32.BITMAPINFOHEADER();
            // The header stays locked until the split is done, and each exit below unlocks it
            // before freeing.
            IntPtr infoHeaderBmp = Rk2PdfNaWin32.GlobalLock(hDib);
            if (infoHeaderBmp.Equals(IntPtr.Zero))
            {
                Rk2PdfNaWin32.GlobalFree(hDib);
                hDib = IntPtr.Zero;
                OutOfMemoryException oomE = new OutOfMemoryException();
                throw oomE;
            }
            info = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(infoHeaderBmp, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            int width = info.biWidth;
            // Width and height are read straight from the header; height also gives the lower end
            // of the cut line.
            int height = info.biHeight;
            int dpi = (int)ConvertperMtoDPI(info.biXPelsPerMeter);
            // 縦の長さに分割対象にならなかった => 処理終了
            if (divWidth <= 0 || width <= divWidth)
            {
                Rk2PdfNaWin32.GlobalUnlock(hDib);
                Rk2PdfNaWin32.GlobalFree(hDib);
                infoHeaderBmp = IntPtr.Zero;
                hDib = IntPtr.Zero;
                return false;
            }

            // The source goes in hBuff1. The cut runs from (divWidth, 0) to (divWidth, height)
            // with mode 2 and position 1, and the two parts come back in hBuff2 and hBuff3.
            Rk2PdfNaPgdfile.MARGE_DEVIDE pgdMargeDevide = new Rk2PdfNaPgdfile.MARGE_DEVIDE();
            pgdMargeDevide.hBuff1 = hDib;
            pgdMargeDevide.mode = 2;
            pgdMargeDevide.pntDevide1.x = divWidth;
            pgdMargeDevide.pntDevide1.y = 0;
            pgdMargeDevide.pntDevide2.x = divWidth;
            pgdMargeDevide.pntDevide2.y = height;
            pgdMargeDevide.position = 1;
            iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MARGE_DEVIDE, hLib, ref pgdMargeDevide);
            if (iF == 0)
            {
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                // On a failed split, only the source DIB is owned, so it is unlocked and freed
                // before throwing.
                Rk2PdfNaWin32.GlobalUnlock(hDib);
                Rk2PdfNaWin32.GlobalFree(hDib);
                infoHeaderBmp = IntPtr.Zero;
                hDib = IntPtr.Zero;
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                throw rk2exception;
            }

            // Following the variable names, hBuff2 is used as the left part and hBuff3 as the
            // right.
            hLeftDib = pgdMargeDevide.hBuff2;
            hRightDib = pgdMargeDevide.hBuff3;

            // The source is no longer needed once both parts exist, so it is released before
            // either save.
            Rk2PdfNaWin32.GlobalUnlock(hDib);
            Rk2PdfNaWin32.GlobalFree(hDib);
            infoHeaderBmp = IntPtr.Zero;
            hDib = IntPtr.Zero;


            //左側を保存する
            // 左側のファイル名がNullか空の時は保存しない
            if (!String.IsNullOrEmpty(outPathLeft))
            {
                IntPtr FilePtr = IntPtr.Zero;
                int sizeS = Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO));
                FilePtr = Marshal.AllocCoTaskMem(2 * sizeS);
                IntPtr tmpPtr = FilePtr;
                FileInfo1 = new Rk2PdfNaPgdfile.FILE_INFO();
                FileInfo1.hBuff = hLeftDib;
                Marshal.StructureToPtr(FileInfo1, tmpPtr, false);

                Rk2PdfNaPgdfile.SAVE_FILE saveFile = new Rk2PdfNaPgdfile.SAVE_FILE();
                saveFile.mode = 2;     // 常にセーブファイル
                saveFile.filename = outPathLeft;
                saveFile.num = 1;
                saveFile.pFileInfo = FilePtr;
                saveFile.funcinfo = FuncInfo;
                saveFile.over_write = 1;	// 上書きする
                saveFile.seqinfo.save_seq = 0;
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, hLib, ref saveFile);

                // If the left save fails, both halves are freed before throwing, because the right
                // half has not been released yet.
                if (iF == 0)
                {
                    iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                    Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);

                    if (saveFile.enumfile != IntPtr.Zero)
                    {		// puts_num>1の場合は、puts_numの数値を必要なバッファサイズと看做し、
                        // enum_fileに領域を確保して、呼び直す。ただし、この機能は、api_mode=2のみで使用可能。
                        Rk2PdfNaWin32.GlobalFree(saveFile.enumfile);
                        saveFile.enumfile = IntPtr.Zero;
                    }
                    Marshal.FreeCoTaskMem(FilePtr);
                    FilePtr = IntPtr.Zero;
                    Rk2PdfNaWin32.GlobalFree(pgdMargeDevide.hBuff2);
                    hLeftDib = IntPtr.Zero;
                    Rk2PdfNaWin32.GlobalFree(pgdMargeDevide.hBuff3);
                    hRightDib = IntPtr.Zero;
                    TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                    throw rk2exception;
                }

                if (saveFile.enumfile != IntPtr.Zero)
                {		// puts_num>1の場合は、puts_numの数値を必要なバッファサイズと看做し、
                    // enum_fileに領域を確保して、呼び直す。ただし、この機能は、api_mode=2のみで使用可能。
                    Rk2PdfNaWin32.GlobalFree(saveFile.enumfile);
                    saveFile.enumfile = IntPtr.Zero;
                }
                Marshal.FreeCoTaskMem(FilePtr);
                FilePtr = IntPtr.Zero;
            }

            // The left half is freed whether or not it was saved, so a call with only a right path
            // still releases it.
            Rk2PdfNaWin32.GlobalFree(pgdMargeDevide.hBuff2);
            hLeftDib = IntPtr.Zero;


            //右側も保存する
            // 右側のファイル名がNullか空の時は保存しない
            if (!String.IsNullOrEmpty(outPathRight))
            {
                IntPtr FilePtr = IntPtr.Zero;
                int sizeS = Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO));
                FilePtr = Marshal.AllocCoTaskMem(2 * sizeS);
                IntPtr tmpPtr = FilePtr;
                FileInfo1 = new Rk2PdfNaPgdfile.FILE_INFO();
                FileInfo1.hBuff = hRightDib;
                Marshal.StructureToPtr(FileInfo1, tmpPtr, false);

                Rk2PdfNaPgdfile.SAVE_FILE saveFile = new Rk2PdfNaPgdfile.SAVE_FILE();
                saveFile.mode = 2;     // 常にセーブファイル
                saveFile.filename = outPathRight;
                saveFile.num = 1;
                saveFile.pFileInfo = FilePtr;
                saveFile.funcinfo = FuncInfo;
                saveFile.over_write = 1;	// 上書きする
                saveFile.seqinfo.save_seq = 0;
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, hLib, ref saveFile);

                if (iF == 0)
                {
                    iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                    Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                    if (saveFile.enumfile != IntPtr.Zero)
                    {		// puts_num>1の場合は、puts_numの数値を必要なバッファサイズと看做し、
                        // enum_fileに領域を確保して、呼び直す。ただし、この機能は、api_mode=2のみで使用可能。
                        Rk2PdfNaWin32.GlobalFree(saveFile.enumfile);
                        saveFile.enumfile = IntPtr.Zero;
                    }
                    Marshal.FreeCoTaskMem(FilePtr);
                    FilePtr = IntPtr.Zero;
                    Rk2PdfNaWin32.GlobalFree(pgdMargeDevide.hBuff3);
                    hRightDib = IntPtr.Zero;
                    TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                    throw rk2exception;
                }

                if (saveFile.enumfile != IntPtr.Zero)
                {		// puts_num>1の場合は、puts_numの数値を必要なバッファサイズと看做し、
                    // enum_fileに領域を確保して、呼び直す。ただし、この機能は、api_mode=2のみで使用可能。
                    Rk2PdfNaWin32.GlobalFree(saveFile.enumfile);
                    saveFile.enumfile = IntPtr.Zero;
                }
                Marshal.FreeCoTaskMem(FilePtr);
                FilePtr = IntPtr.Zero;
            }
            // As with the left side, the right half is always released, and true reports that a
            // cut was made.
            Rk2PdfNaWin32.GlobalFree(pgdMargeDevide.hBuff3);
            hRightDib = IntPtr.Zero;

            return true;
        }

        /// <summary>
        /// Reads page 1 of srcFile and writes it to outFile as TIFF when outFormat is
        /// ImageFormat.Tiff, otherwise as JPEG, overwriting any existing file. Example: a
        /// three-page TIFF source yields a one-page output. It throws UnInitialize without a key
        /// and RunTime when loading or saving fails.
        /// </summary>
        internal void ConvertImageFormat(string srcFile, string outFile, ImageFormat outFormat)
        {
            int hLib = 0;          // pgd動作ハンドル
            hLib = this.GetPgdKey();

            if (hLib == 0)
            {
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.UnInitialize);
                throw rk2exception;
            }

            Rk2PdfNaPgdfile.FILE_INFO FileInfo1 = new Rk2PdfNaPgdfile.FILE_INFO();
            // The same TIFF-or-JPEG choice as in MergeImage, written as a conditional expression.
            Rk2PdfNaPgdfile.FUNC_INFO FuncInfo = RetrievePgdFuncInfo(outFormat == ImageFormat.Tiff ? Rk2PdfNaPgdfile.PIMG_TIFF : Rk2PdfNaPgdfile.PIMG_JPEG, true);
            int iF;
            int errorCode = 0;

            // パスを開く
            string srcPath = this.pvmtToAnsiPathWithNoErr(srcFile);
            string outPath = this.pvmtToAnsiPathWithNoErr(outFile);

            IntPtr hDibSrc = IntPtr.Zero;

            // DIBを取得する
            FileInfo1.filename = srcPath;
            FileInfo1.page = 1;
            // On a failed load nothing is owned yet, so the error is shown and RunTime thrown with
            // no cleanup.
            iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, hLib, ref FileInfo1);
            if (iF == 0)
            {
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                throw rk2exception;
            }

            // The handle moves into hDibSrc and is cleared from FileInfo1 before pgd_MemFree, so
            // the DIB outlives the struct's cleanup.
            hDibSrc = FileInfo1.hBuff;
            FileInfo1.hBuff = IntPtr.Zero;
            // FILE_INFOの持っている取得ビットマップの確保メモリの開放
            pgd_MemFree(ref FileInfo1);


            //保存する
            IntPtr FilePtr = IntPtr.Zero;
            int sizeS = Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO));
            // As in the other save paths, space for two entries is allocated and only the first is
            // filled.
            FilePtr = Marshal.AllocCoTaskMem(2 * sizeS);
            IntPtr tmpPtr = FilePtr;
            FileInfo1 = new Rk2PdfNaPgdfile.FILE_INFO();
            FileInfo1.hBuff = hDibSrc;
            Marshal.StructureToPtr(FileInfo1, tmpPtr, false);

            Rk2PdfNaPgdfile.SAVE_FILE SvFile = new Rk2PdfNaPgdfile.SAVE_FILE();
            SvFile.mode = 2;     // 常にセーブファイル
            SvFile.filename = outPath;
            SvFile.num = 1;
            SvFile.pFileInfo = FilePtr;
            SvFile.funcinfo = FuncInfo;
            SvFile.over_write = 1;	// 上書きする
            SvFile.seqinfo.save_seq = 0;
            iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, hLib, ref SvFile);

            if (iF == 0)
            {
                // 保存エラー
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, hLib, ref errorCode);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errorCode);

                // リソースを解放
                Rk2PdfNaWin32.GlobalFree(hDibSrc);
                hDibSrc = IntPtr.Zero;

                if (SvFile.enumfile != IntPtr.Zero)
                {		// puts_num>1の場合は、puts_numの数値を必要なバッファサイズと看做し、
                    // enum_fileに領域を確保して、呼び直す。ただし、この機能は、api_mode=2のみで使用可能。
                    Rk2PdfNaWin32.GlobalFree(SvFile.enumfile);
                    SvFile.enumfile = IntPtr.Zero;
                }
                Marshal.FreeCoTaskMem(FilePtr);
                FilePtr = IntPtr.Zero;
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.RunTime);
                throw rk2exception;
            }

            // リソースを解放
            Rk2PdfNaWin32.GlobalFree(hDibSrc);
            hDibSrc = IntPtr.Zero;

            if (SvFile.enumfile != IntPtr.Zero)
            {		// puts_num>1の場合は、puts_numの数値を必要なバッファサイズと看做し、
                // enum_fileに領域を確保して、呼び直す。ただし、この機能は、api_mode=2のみで使用可能。
                Rk2PdfNaWin32.GlobalFree(SvFile.enumfile);
                SvFile.enumfile = IntPtr.Zero;
            }

            Marshal.FreeCoTaskMem(FilePtr);
            FilePtr = IntPtr.Zero;
        }

        /// <summary>
        /// Reads the desktop's logical pixels per inch into iDpiX and iDpiY through the desktop
        /// window's device context. If the window or DC handle is zero, it returns false and leaves
        /// both ref arguments as they were. The DC is released only on the success path, because it
        /// exists only there.
        /// </summary>
        private bool GetDesktopDpi(ref int iDpiX, ref int iDpiY)
        {
            IntPtr hDesktop;
            IntPtr hDc;
            hDesktop = Rk2PdfNaWin32.GetDesktopWindow();
            if (hDesktop.Equals(IntPtr.Zero))
            { return (false); }/* error */
            hDc = Rk2PdfNaWin32.GetDC(hDesktop);
            if (hDc.Equals(IntPtr.Zero))
            { return (false); }/* error */
            iDpiX = Rk2PdfNaWin32.GetDeviceCaps(hDc, Rk2PdfNaWin32.LOGPIXELSX);
            iDpiY = Rk2PdfNaWin32.GetDeviceCaps(hDc, Rk2PdfNaWin32.LOGPIXELSY);
            Rk2PdfNaWin32.ReleaseDC(hDesktop, hDc);
            return (true);
        }

        /// <summary>
        /// 起動中の判別子を戻します。無い場合は起動します。
        /// </summary>
        /// <returns>起動中の判別子</returns>
        /// <remarks>スレッドIDが初期化したスレッドと等しい場合はリターン、
        /// 辞書を検索してあればキーから取得、
        /// PDFライブラリからオープンして辞書に追加</remarks>
        private int GetPgdKey()
        {
            // Keys are tied to the managed thread id. The thread in sm_InitThreadId always gets
            // the static pgd_openInfo.key, and any other thread gets a key cached in this
            // instance's dictionary.
            int threadID = Thread.CurrentThread.ManagedThreadId;
            //初期化スレッドとキーが同じだったら優先（新規でつくるとハンドルリークしますので）
            if (threadID == sm_InitThreadId)
            {
                return pgd_openInfo.key;
            }
            // A thread that already opened a key through this instance reuses it. Another
            // Rk2PdfEdit instance on the same thread has its own dictionary and opens again.
            if (m_pgdKey.ContainsKey(threadID))
                return m_pgdKey[threadID];

            int iF = 0;          // pgd動作用関数リターンコード
            Rk2PdfNaPgdfile.PGDF_OPEN pgdOpen = new Rk2PdfNaPgdfile.PGDF_OPEN();
            // The open is called with key 0, since no handle exists yet; the library returns the
            // new key in pgdOpen.key.
            pgdOpen.appname = "TELDANEX.Raku2.Core.PdfLib";
            pgdOpen.typeinfo.mode = 1;

            try
            {
                // An exception from the native call, for instance when the DLL cannot be loaded,
                // is wrapped in a FileOpen error tagged "PgdFile" with the original as inner
                // exception.
                iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_DLL_OPEN, 0, ref pgdOpen);
            }
            catch (Exception e)
            {
                throw new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(e
                    , TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.FileOpen
                    , "PgdFile", string.Empty);
            }

            if (iF == 0)
            {
                int errCode = 0;
                // The error code can be asked for only if the failed open still produced a key.
                // Errors from that query are swallowed, so the FileOpen exception below always
                // goes out, with "0" as detail when no code was read.
                if (pgdOpen.key != 0)
                {
                    try
                    {
                        iF = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgdOpen.key, ref errCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errCode);
                    }
                    catch { }
                }
                throw new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.FileOpen, "PgdFile", errCode.ToString());
            }
            // Only successful opens are cached, so a failed thread tries again on its next call.
            m_pgdKey.Add(threadID, pgdOpen.key);
            return pgdOpen.key;
        }

        /// <summary>
        /// Rk2PdfLibExe.exeを呼び出します。
        /// </summary>
        /// <param name="Arguments">Rk2PdfLibExe.exeに渡す引数</param>
        internal void ExecuteRk2PdfLibExe(string Arguments)
        {
            // The helper is looked for in the directory of the executing assembly under the name
            // in RK2PDFLIBEXE_EXE. If it is absent, the call fails with NoPgdPlugin before any
            // process starts.
            var assemblyDllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var rk2PdfLibExePath = Path.Combine(assemblyDllPath, RK2PDFLIBEXE_EXE);
            if (!File.Exists(rk2PdfLibExePath))
            {
                // Rk2PdfLibExe.exeが存在しない為、処理を終了
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError.NoPgdPlugin);
                throw rk2exception;
            }

            // The helper runs without the shell and without a window. WaitForExit has no timeout,
            // so this call blocks for as long as the helper runs.
            var info = new ProcessStartInfo();
            info.FileName = rk2PdfLibExePath;
            info.Arguments = Arguments;
            info.UseShellExecute = false;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;

            var p = Process.Start(info);
            p.WaitForExit();
            Int32 exitCode = p.ExitCode;

            // 旧名称の別名は同じ値なので数えない
            int pdfEditErrorLength = Enum.GetValues(typeof(TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError)).Cast<TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError>().Distinct().Count();
            // Exit code 0 is success. Codes from the distinct-value count upward are treated as
            // fatal and raised as OutOfMemoryException. Any other code is cast to PdfEdtError, so
            // this mapping depends on the enum's values running from 0 without gaps. Example: with
            // 12 distinct values, codes 1 to 11 become Rk2PdfEditException and 12 or more become
            // OutOfMemoryException.
            if (exitCode == 0)
            {
                // 0はエラーなしなので特に何もしない
                return;
            }
            else if (exitCode >= pdfEditErrorLength)
            {
                // エラーコードが定義されていない値
                // 致命的なエラーとしてOutOfMemoryExceptionをスローする
                throw new System.OutOfMemoryException();
            }
            else
            {
                // エラーコードが定義されている値
                TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException rk2exception = new TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException((TELDANEX.Raku2.Core.PdfLib.Rk2PdfEditException.PdfEdtError)exitCode);
                throw rk2exception;
            }
        }

        /// <summary>
        /// 2つの画像を合成するためのRk2PdfLibExe用メソッドです。
        /// </summary>
        internal void ExecMergeImage(string srcFile1, string srcFile2, string outFile, ImageFormat outFormat, bool considerResolution)
        {
            // 処理区分
            const int RK2PDFLIB_Process = 4;

            // As in MergeImage, TIFF maps to "tif" and every other format to "jpg", and the
            // resolution flag is passed as "1" or "0".
            string outFormatString = "jpg";
            if (outFormat == ImageFormat.Tiff)
            {
                outFormatString = "tif";
            }

            string considerResolutionString = "1";
            if (considerResolution == false)
            {
                considerResolutionString = "0";
            }

            // Example: merging a.tif and b.tif into c.tif with considerResolution true gives the
            // arguments 4 "a.tif" "b.tif" "c.tif" tif 1. The quotes keep paths with spaces as
            // single arguments, and 4 is the process code the helper reads first.
            string Arguments = string.Format("{0} \"{1}\" \"{2}\" \"{3}\" {4} {5}", 
                RK2PDFLIB_Process, srcFile1, srcFile2, outFile, outFormatString, considerResolutionString);

            ExecuteRk2PdfLibExe(Arguments);
        }

    }
}
