/*
 * Turns image files and pages into device-independent bitmaps, and bitmaps and PDF pages into PDF
 * or TIFF files, using a native PGD file library and Win32 memory calls.
 * GetImageMemStreamByPgdfile loads one page as a DIB, optionally runs it through deskew, zoom and
 * halftone steps, and packs the result into an in-memory BMP. The SavePdfByPgd methods fill
 * FILE_INFO records in unmanaged memory and hand them to a PGDF_SAVE_FILE call. SaveFromDIB flips
 * a packed DIB in place with v_reversDIB, writes it as TIFF through WPF, then flips it back. The
 * remaining methods check extensions and PDF metadata and convert between dots per meter, DPI and
 * millimeters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace TELDANEX.Raku2.Core.PdfLib
{
    public partial class Rk2PdfEdit : IDisposable
    {
        /// <summary>
        /// tiffファイルからPGDFを使用して独自定義のメモリストリームを作成。
        /// </summary>
        /// <returns>作成したMemoryStream</returns>
        internal MemoryStream GetImageMemStreamByPgdfile(string tgtFileName, int tgtPage,
                                                         bool doDeskew, bool dpiZero,
                                                         int isMonoOff, bool bResize,
                                                         ref int bitCount, GenSettings genSettings)
        {
            int pgd_Ret;
            int pgd_ErrCode = 0;

            // One key is fetched per call and passed to every PgdFileEntry call below, including
            // the error-code query that follows a failed step.
            int pgd_openInfo_key = GetPgdKey();

            // basePdfDpi is the resolution that zooming aims for, and the margin is added to it
            // only in the test that decides whether to zoom, so images just above the base
            // resolution are left as they are.
            double basePdfDpi = genSettings.ocrBaseDpi;
            double ocrpdfMgn = genSettings.ocrBaseDpiMgn;

            MemoryStream ms = null;

            // The same FILE_INFO goes in and out of PGDF_GET_DIB: filename and page are set before
            // the call, and the bitmap header (bih) and the DIB handle (hBuff) are read back from
            // it.
            Rk2PdfNaPgdfile.FILE_INFO pgd_openInfo = new Rk2PdfNaPgdfile.FILE_INFO();
            // MakeDIBFileInfoBuffPtr holds the single DIB handle this method owns at any moment.
            // The offsetted pointer is nonzero only while that handle is locked, which tells the
            // finally block whether to unlock before freeing.
            IntPtr MakeDIBFileInfoBuffPtr = IntPtr.Zero;
            IntPtr MakeDIBFileInfoArrayPtrOffsetted = IntPtr.Zero;

            try
            {
                Rk2PdfNaWin32.BITMAPINFOHEADER irbih;
                pgd_openInfo.filename = tgtFileName;
                pgd_openInfo.page = tgtPage;
                // PgdFileEntry returns 0 on failure. Every step here then asks for the library's
                // error code, reports it through PgdFileEntryErrDisp and throws a RunTime
                // Rk2PdfEditException, so the caller never sees a partial stream.
                pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, pgd_openInfo_key, ref pgd_openInfo);
                if (pgd_Ret == 0)
                {
                    pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgd_openInfo_key, ref pgd_ErrCode);
                    Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }

                // The handle is copied to the local and cleared in the struct before pgd_MemFree
                // runs, so from here on the DIB is held only by MakeDIBFileInfoBuffPtr and is
                // released by this method's own GlobalFree calls.
                irbih = pgd_openInfo.bih;
                MakeDIBFileInfoBuffPtr = pgd_openInfo.hBuff;
                pgd_openInfo.hBuff = IntPtr.Zero;
                pgd_MemFree(ref pgd_openInfo);

                // Deskew runs only when the caller asks for it and the settings do not switch it
                // off (ignoreDeskew must be 0).
                if (doDeskew && genSettings.ignoreDeskew == 0)
                {
                    Rk2PdfNaPgdfile.MAKE_DIB mdibfile = new Rk2PdfNaPgdfile.MAKE_DIB();
                    mdibfile.fileinfo.hBuff = MakeDIBFileInfoBuffPtr;
                    mdibfile.fileinfo.deskew = 1;
                    // PGDF_MAKE_DIB returns a new DIB in mdibfile.hBuff. The input is freed only
                    // after the call succeeds; on failure it is still in MakeDIBFileInfoBuffPtr
                    // and the finally block frees it.
                    pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, pgd_openInfo_key, ref mdibfile);
                    if (pgd_Ret == 0)
                    {
                        pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgd_openInfo_key, ref pgd_ErrCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    Rk2PdfNaWin32.GlobalFree(MakeDIBFileInfoBuffPtr);
                    MakeDIBFileInfoBuffPtr = mdibfile.hBuff;
                    // The header is read again from the new DIB because its size, resolution and
                    // bit depth can change, and the zoom test, the halftone test and the BMP
                    // sizing below all read irbih. The handle is unlocked and the pointer cleared
                    // at once.
                    MakeDIBFileInfoArrayPtrOffsetted = Rk2PdfNaWin32.GlobalLock(MakeDIBFileInfoBuffPtr);
                    if (MakeDIBFileInfoArrayPtrOffsetted == IntPtr.Zero)
                    {
                        throw new OutOfMemoryException();
                    }
                    irbih = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(MakeDIBFileInfoArrayPtrOffsetted, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                    Rk2PdfNaWin32.GlobalUnlock(MakeDIBFileInfoBuffPtr);
                    MakeDIBFileInfoArrayPtrOffsetted = IntPtr.Zero;
                }

                // Zoom
                if (bResize)
                {
                    // Zooming happens only when the image resolution exceeds base plus margin. For
                    // example, with a base of 300, a margin of 10 and a 600 dpi image, 600 > 310,
                    // so z_value is 300 * 1000 / 600 = 500. A 305 dpi image is kept as it is.
                    if (ConvertperMtoDPI(irbih.biXPelsPerMeter) > (basePdfDpi + ocrpdfMgn))
                    {
                        Rk2PdfNaPgdfile.MAKE_DIB mdibfile = new Rk2PdfNaPgdfile.MAKE_DIB();
                        mdibfile.fileinfo.hBuff = MakeDIBFileInfoBuffPtr;
                        mdibfile.fileinfo.z_mode = 1;
                        // z_value is the target-to-source resolution ratio in thousandths,
                        // truncated by the int cast.
                        mdibfile.fileinfo.z_value = (int)(basePdfDpi * 1000 / ConvertperMtoDPI(irbih.biXPelsPerMeter));
                        pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, pgd_openInfo_key, ref mdibfile);
                        if (pgd_Ret == 0)
                        {
                            pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgd_openInfo_key, ref pgd_ErrCode);
                            Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                        }
                        Rk2PdfNaWin32.GlobalFree(MakeDIBFileInfoBuffPtr);
                        MakeDIBFileInfoBuffPtr = mdibfile.hBuff;
                        MakeDIBFileInfoArrayPtrOffsetted = Rk2PdfNaWin32.GlobalLock(MakeDIBFileInfoBuffPtr);
                        if (MakeDIBFileInfoArrayPtrOffsetted == IntPtr.Zero)
                        {
                            throw new OutOfMemoryException();
                        }
                        irbih = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(MakeDIBFileInfoArrayPtrOffsetted, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                        Rk2PdfNaWin32.GlobalUnlock(MakeDIBFileInfoBuffPtr);
                        MakeDIBFileInfoArrayPtrOffsetted = IntPtr.Zero;
                    }
                }

                // Gray
                if ((isMonoOff == 0) && (irbih.biBitCount != 1))
                {
                    // The halftone step runs only when isMonoOff is 0 and the image is not already
                    // 1 bit per pixel. It follows the same pattern: make a new DIB, free the old
                    // one, then reread the header so biBitCount reflects the result.
                    Rk2PdfNaPgdfile.MAKE_DIB mdibfile = new Rk2PdfNaPgdfile.MAKE_DIB();
                    mdibfile.fileinfo.hBuff = MakeDIBFileInfoBuffPtr;

                    mdibfile.fileinfo.halftone = 6;
                    pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, pgd_openInfo_key, ref mdibfile);
                    if (pgd_Ret == 0)
                    {
                        pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgd_openInfo_key, ref pgd_ErrCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    Rk2PdfNaWin32.GlobalFree(MakeDIBFileInfoBuffPtr);
                    MakeDIBFileInfoBuffPtr = mdibfile.hBuff;
                    MakeDIBFileInfoArrayPtrOffsetted = Rk2PdfNaWin32.GlobalLock(MakeDIBFileInfoBuffPtr);
                    if (MakeDIBFileInfoArrayPtrOffsetted == IntPtr.Zero)
                    {
                        throw new OutOfMemoryException();
                    }
                    irbih = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(MakeDIBFileInfoArrayPtrOffsetted, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                    Rk2PdfNaWin32.GlobalUnlock(MakeDIBFileInfoBuffPtr);
                    MakeDIBFileInfoArrayPtrOffsetted = IntPtr.Zero;
                }

                // bitCount reports the final depth after all optional steps, so the caller learns
                // whether the stream is monochrome, indexed or full colour.
                bitCount = irbih.biBitCount;
                {
                    int getFileSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPFILEHEADER));
                    int getInfoHeaderSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                    int getQuadSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD));
                    int bitCountVal = irbih.biBitCount;
                    // Depths of 8 bits or less carry a palette of 1 << bitCount entries (1 bit
                    // gives 2 entries, 8 bits gives 256). Deeper images get no palette.
                    int getColorarraySize = bitCountVal > 8 ? 0 : 1 << bitCountVal;
                    int getPaletteSize = getQuadSize * getColorarraySize;
                    // Each row is padded to a multiple of 4 bytes. For example, a 1-bit image 1001
                    // pixels wide gives (1001 + 31) / 32 * 4 = 128 bytes per row, and a 24-bit
                    // image 100 pixels wide gives 300.
                    int getInfobitsSize = ((irbih.biWidth * bitCountVal + 31) / 32 * 4) * irbih.biHeight;
                    // Capacity and length are both set to the exact BMP size, so GetBuffer returns
                    // an array of exactly that size that can be written directly. Position stays
                    // at 0 for the caller.
                    ms = new MemoryStream(getFileSize + getInfoHeaderSize + getPaletteSize + getInfobitsSize);
                    ms.SetLength(getFileSize + getInfoHeaderSize + getPaletteSize + getInfobitsSize);
                    byte[] buffer = ms.GetBuffer();
                    //FileHeader構造体に設定
                    Rk2PdfNaWin32.BITMAPFILEHEADER irbfh = new Rk2PdfNaWin32.BITMAPFILEHEADER();
                    irbfh.bfType = 0x4D42;  //BM
                    irbfh.bfSize = (uint)(getFileSize + getInfoHeaderSize + getPaletteSize + getInfobitsSize);
                    // The pixel data starts after the file header, the info header and the
                    // palette, which equals the total size minus the pixel bytes.
                    irbfh.bfOffBits = irbfh.bfSize - (uint)getInfobitsSize;
                    // The file header takes offset 0. The DIB (info header, palette and rows,
                    // assumed to lie in that order in the locked block) is copied right after it
                    // at offset getFileSize.
                    Rk2PdfNaWin32.UnsafeBfhToDim(irbfh, buffer, 0);
                    //byte[]配列にコピー
                    MakeDIBFileInfoArrayPtrOffsetted = Rk2PdfNaWin32.GlobalLock(MakeDIBFileInfoBuffPtr);
                    if (MakeDIBFileInfoArrayPtrOffsetted == IntPtr.Zero)
                    {
                        throw new OutOfMemoryException();
                    }
                    Rk2PdfNaWin32.UnsafeCopy(MakeDIBFileInfoArrayPtrOffsetted, 0, buffer, getFileSize, (getInfoHeaderSize + getPaletteSize + getInfobitsSize));
                    Rk2PdfNaWin32.GlobalUnlock(MakeDIBFileInfoBuffPtr);
                    MakeDIBFileInfoArrayPtrOffsetted = IntPtr.Zero;
                    // Once copied, the DIB is freed and its handle zeroed so the finally block
                    // does not free it a second time.
                    Rk2PdfNaWin32.GlobalFree(MakeDIBFileInfoBuffPtr);
                    MakeDIBFileInfoBuffPtr = IntPtr.Zero;
                }
                return ms;
            }
            catch
            {
                // On any failure the partly built stream is closed before the exception is
                // rethrown, so the caller gets either a complete BMP stream or an exception.
                if (ms != null)
                {
                    ms.Close();
                    ms = null;
                }
                throw;
            }
            finally
            {
                // The cleanup covers an exception thrown between GlobalLock and GlobalUnlock
                // (unlock first, then free) and an exception thrown before the last DIB was freed.
                if (MakeDIBFileInfoBuffPtr != IntPtr.Zero)
                {
                    if (MakeDIBFileInfoArrayPtrOffsetted != IntPtr.Zero)
                    {
                        Rk2PdfNaWin32.GlobalUnlock(MakeDIBFileInfoBuffPtr);
                        MakeDIBFileInfoArrayPtrOffsetted = IntPtr.Zero;
                    }

                    Rk2PdfNaWin32.GlobalFree(MakeDIBFileInfoBuffPtr);
                    MakeDIBFileInfoBuffPtr = IntPtr.Zero;
                }

                pgd_MemFree(ref pgd_openInfo);
            }
        }

        /// <summary>
        /// Reverses the row order of a bitmap in place by swapping row i with row height-1-i
        /// through a one-row temporary buffer. Returns 0 on success and -1 if an exception is
        /// caught (for example if the buffer allocation fails). SaveFromDIB calls it twice so the
        /// image ends up unchanged.
        /// </summary>
        internal int v_reversDIB(IntPtr b_top, int b_bpl, int b_height)
        {
            IntPtr cmp1,cmp2,buf = IntPtr.Zero;

            try
            {
                buf = Marshal.AllocCoTaskMem(b_bpl);
                cmp1 = b_top;
                // cmp2 starts at the last row. With a height of 0 or 1 the loop body never runs.
                cmp2 = b_top + (b_height - 1) * b_bpl;

                // For height 5 the loop runs twice, swapping rows 0 and 4, then rows 1 and 3. The
                // middle row stays where it is.
                for (int loop = 0; loop < b_height / 2; loop++)
                {
                    Rk2PdfNaWin32.RtlMoveMemory(buf, cmp1, b_bpl);
                    Rk2PdfNaWin32.RtlMoveMemory(cmp1, cmp2, b_bpl);
                    Rk2PdfNaWin32.RtlMoveMemory(cmp2, buf, b_bpl);
                    cmp1 += b_bpl;
                    cmp2 -= b_bpl;
                }
            }
            catch
            {
                return -1;
            }
            finally
            {
                if (buf != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(buf);
                    buf = IntPtr.Zero;
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes the DIB behind hDIB to OutputFilename with one PGDF_SAVE_FILE call that describes
        /// one input record. hDIB is only referenced through FILE_INFO.hBuff and is not freed here,
        /// so it stays with the caller.
        /// </summary>
        internal void SavePdfByPgdFromHDIB(IntPtr hDIB, string OutputFilename, ref Rk2PdfNaPgdfile.FUNC_INFO savePdfFuncInfo)
        {
            int pgd_Ret;

            int PgdKey = GetPgdKey();

            // The FILE_INFO array passed to the library must be in unmanaged memory. This block is
            // freed either on the error path or in the finally block, never in both.
            IntPtr FileInfoBuffPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO)) * 2);

            try
            {
                Rk2PdfNaPgdfile.FILE_INFO inputFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
                IntPtr FileInfoArrayPtrOffsetted = FileInfoBuffPtr;
                inputFileInfo.hBuff = hDIB;
                // fDeleteOld is false because the memory was just allocated and holds no earlier
                // structure.
                Marshal.StructureToPtr(inputFileInfo, FileInfoArrayPtrOffsetted, false);

                {
                    Rk2PdfNaPgdfile.SAVE_FILE inputSaveFile = new Rk2PdfNaPgdfile.SAVE_FILE();
                    //次に、保存に関わる情報をpgd_save_fileに入れる
                    inputSaveFile.mode = 4;
                    //通常ファイル保存処理のときは、情報を入れるメモリの確保は、ユーザー側で行う。
                    inputSaveFile.filename = OutputFilename;
                    // num gives the number of FILE_INFO records at pFileInfo. Here it is one
                    // record, the DIB written above.
                    inputSaveFile.num = 1;
                    inputSaveFile.pFileInfo = FileInfoBuffPtr;
                    inputSaveFile.funcinfo = savePdfFuncInfo;
                    inputSaveFile.over_write = 1;
                    inputSaveFile.seqinfo.save_seq = 0;
                    //ファイル保存呼び出し
                    pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, PgdKey, ref inputSaveFile);
                    //戻り値が0の時は、エラー処理
                    if (pgd_Ret == 0)
                    {
                        // On failure the error code is reported, any enumfile block is freed, and
                        // the FILE_INFO buffer is freed and zeroed before throwing, so the finally
                        // block skips it.
                        int pgd_ErrCode = 0;
                        pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, PgdKey, ref pgd_ErrCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                        //ファイルを書き込むためのメモリを指定した時は、enumfileに返してきていないので、解放しない。
                        if (inputSaveFile.enumfile != IntPtr.Zero)
                        {
                            Rk2PdfNaWin32.GlobalFree(inputSaveFile.enumfile);
                            inputSaveFile.enumfile = IntPtr.Zero;
                        }
                        Marshal.FreeCoTaskMem(FileInfoBuffPtr);
                        FileInfoBuffPtr = IntPtr.Zero;
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }

                    // On success the library may still return an enumfile block. It is released
                    // with GlobalFree because this method does not use it.
                    if (inputSaveFile.enumfile != IntPtr.Zero)
                    {
                        Rk2PdfNaWin32.GlobalFree(inputSaveFile.enumfile);
                        inputSaveFile.enumfile = IntPtr.Zero;
                    }
                }
            }
            finally
            {
                if (FileInfoBuffPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(FileInfoBuffPtr);
                    FileInfoBuffPtr = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Same save sequence as SavePdfByPgdFromHDIB, except that the single input record names a
        /// page of an existing file plus a rotation value, so the library reads the page itself
        /// instead of taking a DIB handle.
        /// </summary>
        internal void SavePdfByPgdFromPdf(string InputFilename, string OutputFilename, int TgtPageNo, int RotationVal, ref Rk2PdfNaPgdfile.FUNC_INFO savePdfFuncInfo)
        {
            int pgd_Ret;

            int PgdKey = GetPgdKey();

            IntPtr FileInfoBuffPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO)) * 2);

            try
            {
                Rk2PdfNaPgdfile.FILE_INFO inputFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
                IntPtr FileInfoArrayPtrOffsetted = FileInfoBuffPtr;
                inputFileInfo.filename = InputFilename;
                inputFileInfo.page = TgtPageNo;
                // RotationVal is passed unchanged in turn.
                inputFileInfo.turn = RotationVal;
                Marshal.StructureToPtr(inputFileInfo, FileInfoArrayPtrOffsetted, false);

                {
                    Rk2PdfNaPgdfile.SAVE_FILE inputSaveFile = new Rk2PdfNaPgdfile.SAVE_FILE();
                    //次に、保存に関わる情報をpgd_save_fileに入れる
                    inputSaveFile.mode = 4;
                    //通常ファイル保存処理のときは、情報を入れるメモリの確保は、ユーザー側で行う。
                    inputSaveFile.filename = OutputFilename;
                    inputSaveFile.num = 1;
                    inputSaveFile.pFileInfo = FileInfoBuffPtr;
                    inputSaveFile.funcinfo = savePdfFuncInfo;
                    inputSaveFile.over_write = 1;
                    inputSaveFile.seqinfo.save_seq = 0;
                    //ファイル保存呼び出し
                    pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, PgdKey, ref inputSaveFile);
                    //戻り値が0の時は、エラー処理
                    if (pgd_Ret == 0)
                    {
                        int pgd_ErrCode = 0;
                        pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, PgdKey, ref pgd_ErrCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                        //ファイルを書き込むためのメモリを指定した時は、enumfileに返してきていないので、解放しない。
                        if (inputSaveFile.enumfile != IntPtr.Zero)
                        {
                            Rk2PdfNaWin32.GlobalFree(inputSaveFile.enumfile);
                            inputSaveFile.enumfile = IntPtr.Zero;
                        }
                        Marshal.FreeCoTaskMem(FileInfoBuffPtr);
                        FileInfoBuffPtr = IntPtr.Zero;
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    if (inputSaveFile.enumfile != IntPtr.Zero)
                    {
                        Rk2PdfNaWin32.GlobalFree(inputSaveFile.enumfile);
                        inputSaveFile.enumfile = IntPtr.Zero;
                    }
                }
            }
            finally
            {
                if (FileInfoBuffPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(FileInfoBuffPtr);
                    FileInfoBuffPtr = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Runs one PGDF_MAKE_DIB step with the turn field set and returns the new DIB handle. On
        /// failure it reports the error and returns IntPtr.Zero instead of throwing. The input
        /// handle is not freed here, so on success the caller owns both handles.
        /// </summary>
        private IntPtr RotateDIBByPgd(IntPtr InputDIBHandle, int RotationVal, int pgd_openInfo_key)
        {
            int pgd_Ret;
            int pgd_ErrCode = 0;

            Rk2PdfNaPgdfile.MAKE_DIB mdibfile = new Rk2PdfNaPgdfile.MAKE_DIB();
            mdibfile.fileinfo.hBuff = InputDIBHandle;
            mdibfile.fileinfo.turn = RotationVal;
            pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, pgd_openInfo_key, ref mdibfile);
            if (pgd_Ret == 0)
            {
                pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, pgd_openInfo_key, ref pgd_ErrCode);
                Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                return IntPtr.Zero;
            }

            return mdibfile.hBuff;
        }

        /// <summary>
        /// Builds a FILE_INFO record for every page of InputFilename (if given), then one more for
        /// page TgtPageNo of AddPageFilename, and saves them all to OutputFilename in one
        /// PGDF_SAVE_FILE call. The added page therefore comes after the existing pages.
        /// </summary>
        internal void SavePdfByPgdAddPage(string InputFilename, string AddPageFilename, int TgtPageNo, string OutputFilename, ref Rk2PdfNaPgdfile.FUNC_INFO savePdfFuncInfo)
        {
            int pgd_Ret;
            int pgd_ErrCode = 0;

            int PgdKey = GetPgdKey();

            IntPtr FileInfoBuffPtr = IntPtr.Zero;
            int FileInfoArraysCreateCnt = 0;

            // inputFileInfo holds a record filled by the library but not yet written into the
            // array, so that the finally block can pass it to pgd_MemFree if an exception occurs
            // in between. It is reset to null as soon as the record is written.
            Rk2PdfNaPgdfile.FILE_INFO? inputFileInfo = null;
            // doRollBack is set only after a successful save, and tells the finally block to
            // release the enumfile block returned by that save.
            bool doRollBack = false;
            Rk2PdfNaPgdfile.SAVE_FILE inputSaveFile = new Rk2PdfNaPgdfile.SAVE_FILE();

            try
            {
                int fileCount = 0;
                if (InputFilename != null)
                {
                    {
                        Rk2PdfNaPgdfile.FILE_INFO getPgdFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
                        getPgdFileInfo.filename = InputFilename;
                        getPgdFileInfo.page = 1; // 1始まり
                        // Pages are numbered from 1. Querying page 1 also gives the total page
                        // count, which sizes the array.
                        pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_PDFFILEINFO, PgdKey, ref getPgdFileInfo);
                        if (pgd_Ret == 0)
                        {
                            pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, PgdKey, ref pgd_ErrCode);
                            Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                        }
                        inputFileInfo = getPgdFileInfo;
                        // The array has one slot per existing page plus one for the added page.
                        // For example, a 3-page input gives 4 slots: pages 1 to 3 in slots 0 to 2
                        // and the added page in slot 3.
                        fileCount = getPgdFileInfo.total;

                        // ポインタ確保
                        FileInfoBuffPtr = Marshal.AllocCoTaskMem(((fileCount + 1) * Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO))));
                        IntPtr FileInfoArrayPtrOffsetted = FileInfoBuffPtr;
                        Marshal.StructureToPtr(getPgdFileInfo, FileInfoArrayPtrOffsetted, false);
                        // FileInfoArraysCreateCnt counts the records written so far, so that
                        // pgd_FileInfoArrayFree releases exactly those records even if a later
                        // query fails.
                        FileInfoArraysCreateCnt++;
                        inputFileInfo = null;
                        FileInfoArrayPtrOffsetted = FileInfoArrayPtrOffsetted + Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO));

                        // The loop covers pages 2 to total, since page 1 was already written to
                        // slot 0.
                        for (int fileIdx = 1; fileIdx < fileCount; fileIdx++)
                        {
                            {
                                Rk2PdfNaPgdfile.FILE_INFO getPgdFileInfo2 = new Rk2PdfNaPgdfile.FILE_INFO();
                                getPgdFileInfo2.filename = InputFilename;
                                getPgdFileInfo2.page = fileIdx + 1; // 1始まり
                                pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_PDFFILEINFO, PgdKey, ref getPgdFileInfo2);
                                if (pgd_Ret == 0)
                                {
                                    pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, PgdKey, ref pgd_ErrCode);
                                    Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                                }
                                inputFileInfo = getPgdFileInfo2;

                                Marshal.StructureToPtr(getPgdFileInfo2, FileInfoArrayPtrOffsetted, false);
                                FileInfoArraysCreateCnt++;
                                inputFileInfo = null;
                                FileInfoArrayPtrOffsetted = FileInfoArrayPtrOffsetted + Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO));
                            }
                        }
                    }
                }
                else
                {
                    // Without an input file the array has a single slot, and the added page
                    // becomes the only page of the output.
                    fileCount = 0;
                    // ポインタ確保
                    FileInfoBuffPtr = Marshal.AllocCoTaskMem(((fileCount + 1) * Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO))));
                }

                {
                    Rk2PdfNaPgdfile.FILE_INFO addPageFileInfo = new Rk2PdfNaPgdfile.FILE_INFO();
                    addPageFileInfo.filename = AddPageFilename;
                    addPageFileInfo.page = TgtPageNo;
                    pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_PDFFILEINFO, PgdKey, ref addPageFileInfo);
                    if (pgd_Ret == 0)
                    {
                        pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, PgdKey, ref pgd_ErrCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    inputFileInfo = addPageFileInfo;

                    IntPtr FileInfoArrayPtrOffsetted = FileInfoBuffPtr;
                    // The added record goes into slot fileCount, after the existing pages.
                    FileInfoArrayPtrOffsetted = FileInfoArrayPtrOffsetted + (fileCount * Marshal.SizeOf(typeof(Rk2PdfNaPgdfile.FILE_INFO)));
                    Marshal.StructureToPtr(addPageFileInfo, FileInfoArrayPtrOffsetted, false);
                    FileInfoArraysCreateCnt++;
                    inputFileInfo = null;
                }

                {
                    inputSaveFile = new Rk2PdfNaPgdfile.SAVE_FILE();
                    //次に、保存に関わる情報をpgd_save_fileに入れる
                    inputSaveFile.mode = 4;
                    //通常ファイル保存処理のときは、情報を入れるメモリの確保は、ユーザー側で行う。
                    inputSaveFile.filename = OutputFilename;
                    // num is fileCount + 1, matching every slot written above.
                    inputSaveFile.num = fileCount + 1;
                    inputSaveFile.pFileInfo = FileInfoBuffPtr;
                    inputSaveFile.funcinfo = savePdfFuncInfo;
                    inputSaveFile.over_write = 1;
                    inputSaveFile.seqinfo.save_seq = 0;
                    //ファイル保存呼び出し
                    pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, PgdKey, ref inputSaveFile);
                    //戻り値が0の時は、エラー処理
                    if (pgd_Ret == 0)
                    {
                        pgd_Ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, PgdKey, ref pgd_ErrCode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(pgd_ErrCode);
                        //ファイルを書き込むためのメモリを指定した時は、enumfileに返してきていないので、解放しない。
                        if (inputSaveFile.enumfile != IntPtr.Zero)
                        {
                            Rk2PdfNaWin32.GlobalFree(inputSaveFile.enumfile);
                            inputSaveFile.enumfile = IntPtr.Zero;
                        }
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }

                    // Reached only after a successful save, so the finally block frees enumfile on
                    // this path. The failure path frees it before throwing.
                    doRollBack = true;
                }
            }
            finally
            {
                if (doRollBack)
                {
                    if (inputSaveFile.enumfile != IntPtr.Zero)
                    {
                        Rk2PdfNaWin32.GlobalFree(inputSaveFile.enumfile);
                        inputSaveFile.enumfile = IntPtr.Zero;
                    }
                    doRollBack = false;
                }

                // A record left here was returned by the library but never written into the array,
                // so it is freed on its own.
                if (inputFileInfo != null)
                {
                    Rk2PdfNaPgdfile.FILE_INFO inputFileInfoVal = (Rk2PdfNaPgdfile.FILE_INFO)inputFileInfo;
                    pgd_MemFree(ref inputFileInfoVal);
                    inputFileInfo = null;
                }
                // Written records are freed first, then the array memory that holds them, so the
                // records must still be readable when pgd_FileInfoArrayFree runs.
                if (FileInfoArraysCreateCnt != 0)
                {
                    pgd_FileInfoArrayFree(FileInfoArraysCreateCnt, FileInfoBuffPtr);
                    FileInfoArraysCreateCnt = 0;
                }
                if (FileInfoBuffPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(FileInfoBuffPtr);
                    FileInfoBuffPtr = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Saves the packed DIB at b_top (BITMAPINFOHEADER, then the palette for 8 bits or less,
        /// then the rows) as a single-frame TIFF. It returns 0 on success, -1 if the first row flip
        /// fails and -3 for an unsupported indexed depth. The DIB is flipped back before returning,
        /// so the caller's memory is left as it was.
        /// </summary>
        internal int SaveFromDIB(IntPtr b_top, string OutputFilename)
        {
            bool needrestore = false;
            int CoversizeBIbits = 0;
            int ImagesizeBIbitsX = 0;
            int HeadersizeBIbits = 0;
            int ret;
            Rk2PdfNaWin32.BITMAPINFOHEADER irbih = new Rk2PdfNaWin32.BITMAPINFOHEADER();

            try
            {
                // 左っ下開始に変更
                irbih = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(b_top, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                // The stride uses the same 4-byte row padding as the BMP writer above.
                // CoversizeBIbits is the full pixel area passed to BitmapSource.Create.
                ImagesizeBIbitsX = (irbih.biWidth * irbih.biBitCount + 31) / 32 * 4;
                CoversizeBIbits = ImagesizeBIbitsX * irbih.biHeight;
                HeadersizeBIbits = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                if (irbih.biBitCount <= 8)
                {
                    // The palette adds the size of one RGBQUAD shifted left by the bit count, i.e.
                    // multiplied by 2^bitCount entries (256 entries for 8 bits). Rows start right
                    // after it.
                    HeadersizeBIbits += Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD)) << irbih.biBitCount;
                }
                // A DIB with a positive height stores its bottom row first, while
                // BitmapSource.Create reads the first row as the top, so the rows are reversed in
                // place before the image is built.
                ret = v_reversDIB(b_top + HeadersizeBIbits, ImagesizeBIbitsX, irbih.biHeight);
                if (ret != 0)
                {
                    //v_reversDIBを内部でしか動作させていないので、ここに処理を入れていません。
                    return -1;
                }
                // From here on every exit, including the -3 return and any exception, passes
                // through the finally block that reverses the rows back.
                needrestore = true;

                // Bit counts of 24 or more are all passed as Bgr24. Below 24, only 1, 2, 4 and 8
                // are mapped to indexed formats, and any other count returns -3.
                System.Windows.Media.PixelFormat pixelformat = PixelFormats.Bgr24;
                if (irbih.biBitCount < 24)
                {
                    {
                        if (irbih.biBitCount == 1)
                        {
                            pixelformat = PixelFormats.Indexed1;
                        }
                        else if (irbih.biBitCount == 2)
                        {
                            pixelformat = PixelFormats.Indexed2;
                        }
                        else if (irbih.biBitCount == 4)
                        {
                            pixelformat = PixelFormats.Indexed4;
                        }
                        else if (irbih.biBitCount == 8)
                        {
                            pixelformat = PixelFormats.Indexed8;
                        }
                        else
                        {
                            return -3;
                        }
                    }
                }

                System.Windows.Media.Imaging.BitmapPalette palette = null;
                if (irbih.biBitCount < 24)
                {
                    List<System.Windows.Media.Color> palcolor = new List<System.Windows.Media.Color>();
                    unsafe
                    {
                        // Palette entries are read straight after the info header in blue, green,
                        // red order, which is why offset 2 is passed as red and offset 0 as blue.
                        // There are 2^bitCount entries, matching the header size computed above.
                        byte* pPalette = (byte*)(b_top + Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER)));
                        for (int i = 0; i < (1 << irbih.biBitCount); i++)
                        {
                            palcolor.Add(System.Windows.Media.Color.FromRgb(*(pPalette + 2), *(pPalette + 1), *(pPalette)));
                            pPalette += Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD));
                        }
                    }
                    palette = new System.Windows.Media.Imaging.BitmapPalette(palcolor);
                }

                // Zoom DPIの場合は、イメージを作った後にdpiを指定して
                // ここでサイズを決める
                double h_ppm = ConvertperMtoDPI(irbih.biXPelsPerMeter);
                // The TIFF resolution is taken from the DIB's pixels per meter, rounded to whole
                // DPI by ConvertperMtoDPI, so a zoomed DIB keeps its new physical size.
                double v_ppm = ConvertperMtoDPI(irbih.biYPelsPerMeter);

                // Create copies the pixel data out of the DIB, so reversing the rows back
                // afterwards does not change the encoded image.
                BitmapSource imageSource = System.Windows.Media.Imaging.BitmapSource.Create(irbih.biWidth,
                                                    irbih.biHeight,
                                                    h_ppm,
                                                    v_ppm,
                                                    pixelformat,
                                                    palette,
                                                    b_top + HeadersizeBIbits,
                                                    CoversizeBIbits,
                                                    ImagesizeBIbitsX);
                // Bitmapオブジェクトを作成
                System.Windows.Media.Imaging.TiffBitmapEncoder encoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();
                // 保存用のImageオブジェクトを作ってフレームに加えます
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(imageSource));
                // 保存するファイルのパスを指定して、ファイルオープン
                using (FileStream fs = new FileStream(OutputFilename, FileMode.Create))
                {
                    // ファイルオープンしているストリームを渡し、保存を行います。
                    encoder.Save(fs);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The restore runs only if the first flip succeeded. If it fails, a RunTime
                // exception is thrown from this finally block, replacing any exception already in
                // flight.
                if (needrestore)
                {
                    ret = v_reversDIB(b_top + HeadersizeBIbits, ImagesizeBIbitsX, irbih.biHeight);
                    if (ret != 0)
                    {
                        //v_reversDIBを内部でしか動作させていないので、ここに処理を入れていません。
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    needrestore = false;
                }
            }
            return 0;
        }

        /// <summary>
        /// 拡張子の判定 (除外対象でなければ0。除外対象であれば0以外を返す)
        /// </summary>
        internal int CheckExceptFileExt(string inputFileName, GenSettings genSettings)
        {
            // Returns 1 if the extension appears in exceptExtends1, otherwise 2 if it appears in
            // exceptExtends2, otherwise 0, so the first list wins when both contain the extension.
            // Entries are separated by '/'.
            char[] delimiters = new char[] { '/' };

            string srcExt = Path.GetExtension(inputFileName);//拡張子
            string[] exceptExt1 = (genSettings.exceptExtends1).Split(delimiters);
            foreach (string st in exceptExt1)
            {
                // Path.GetExtension keeps the leading dot, so list entries must include it
                // (".tif", not "tif"). The comparison ignores case using the current culture.
                if (srcExt.Equals(st, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 1;
                }
            }

            string[] exceptExt2 = (genSettings.exceptExtends2).Split(delimiters);
            foreach (string st in exceptExt2)
            {
                if (srcExt.Equals(st, StringComparison.CurrentCultureIgnoreCase))
                {
                    return 2;
                }
            }
            return 0;
        }

        /// <summary>
        /// True if the extension of inputFileName matches any '/'-separated entry of extendsStr,
        /// with the same dot and case rules as CheckExceptFileExt.
        /// </summary>
        private bool CheckFileExt(string inputFileName, string extendsStr)
        {
            char[] delimiters = new char[] { '/' };

            string srcExt = Path.GetExtension(inputFileName);//拡張子
            string[] targetExt = extendsStr.Split(delimiters);
            foreach (string st in targetExt)
            {
                if (srcExt.Equals(st, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 入力ファイルが印刷OKのPDFファイルか
        /// </summary>
        /// <returns>1:セキュリティ情報取得済みかつ印刷可のPDF 0:それ以外</returns>
        internal int CheckPDFSecurity(string inputFileName, GenSettings genSettings)
        {
            // Only the extension is checked here. A .pdf file whose content is not PDF is handled
            // by the UnSupportPDF case below.
            if (!Path.GetExtension(inputFileName).Equals(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return 0;
            }

            bool getSecOK = false;
            Rk2PdfPermissionInfo perInfo = new Rk2PdfPermissionInfo();
            using (Rk2PdfEdit PDFObj = new Rk2PdfEdit())
            {
                // The check uses a separate Rk2PdfEdit so the current instance's open document is
                // not touched. OpenPDF is outside the try, so if it throws, ClosePDF is skipped
                // but the using block still disposes the object.
                PDFObj.OpenPDF(inputFileName);
                try
                {
                    getSecOK = PDFObj.CheckSecurityPDF(perInfo);
                }
                catch (Rk2PdfEditException ex)
                {
                    // UnSupportPDF counts as "not printable" and gives 0. Every other error is
                    // rethrown to the caller.
                    if (ex.ErrorDetail == Rk2PdfEditException.PdfEdtError.UnSupportPDF)
                    {
                        // 拡張子は.pdfだが中身がPDFでないもの
                        getSecOK = false;
                    }
                    else
                    {
                        throw;
                    }
                }
                finally
                {
                    PDFObj.ClosePDF();
                }
            }
            // The result is 1 only when the security information was read and printing is
            // permitted. Any other outcome gives 0.
            if (getSecOK)
            {
                if (perInfo.PrintEnable)
                {
                    return 1;
                }
            }
            return 0;
        }

        //ファイル情報
        internal int GetPDFInfo(string inputFileName, Rk2PdfGenerateInfo rk2PdfGenerateInfo, GenSettings genSettings)
        {
            // Files without a .pdf extension return 0 and leave rk2PdfGenerateInfo unchanged. A
            // .pdf file returns 1 after its Creator and Producer are copied, and open or read
            // errors propagate as exceptions.
            if (!Path.GetExtension(inputFileName).Equals(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return 0;
            }

            Rk2PdfFileInfo PDFInfo = new Rk2PdfFileInfo();
            using (Rk2PdfEdit PDFObj = new Rk2PdfEdit())
            {
                PDFObj.OpenPDF(inputFileName);
                try
                {
                    PDFInfo = PDFObj.GetFileInfo();
                }
                finally
                {
                    PDFObj.ClosePDF();
                }
            }

            rk2PdfGenerateInfo.OriginalCreator = PDFInfo.Creator;
            rk2PdfGenerateInfo.OriginalProducer = PDFInfo.Producer;
            return 1;
        }

        /// <summary>
        /// dot/M を DPIに換算（小数点以下四捨五入）します。
        /// </summary>
        internal double ConvertperMtoDPI(int valPerMeter)
        {
            // Converts pixels per meter to DPI, rounded half up. For example, 11811 gives 11811 *
            // 25.4 / 1000 = 299.9994, and floor(300.4994) = 300.
            double val_ppm = (double)(valPerMeter * 25.4) / 1000;
            val_ppm = Math.Floor(val_ppm + 0.5);
            return val_ppm;
        }

        /// <summary>
        /// DPIを dot/Mに換算
        /// </summary>
        internal double ConvertperDPItoDPM(int dpi)
        {
            // The reverse conversion, rounded half up. For example, 300 dpi gives 300000 / 25.4 =
            // 11811.02, which rounds to 11811. dpi * 1000 is computed in int before the division.
            double dpm = (dpi * 1000) / 25.4;
            dpm = Math.Floor(dpm + 0.5);
            return dpm;
        }

        /// <summary>
        /// Returns 0 when the page fits inside the B4 size from the settings in either orientation,
        /// and 1 otherwise. Limits are stored in thousandths of a millimeter.
        /// </summary>
        internal int CheckB4Over(int pixelWidth, int pixelHeight, int dpi, GenSettings genSettings)
        {
            int b4OverErr = 0;
            double b4_w = genSettings.mmB4WidthX1000 / 1000d;
            double b4_h = genSettings.mmB4HeightX1000 / 1000d;
            // Pixels are converted to millimeters as pixels / dpi * 25.4. For example, 3000 px at
            // 300 dpi is 254 mm. A dpi of 0 gives an infinite or NaN size, which fails both tests
            // and yields 1.
            double width = ((double)pixelWidth) / (((double)dpi)) * 25.4d;
            double height = ((double)pixelHeight) / (((double)dpi)) * 25.4d;
            if ((width <= b4_w) && (height <= b4_h))
            {
                b4OverErr = 0;
            }
            else if ((height <= b4_w) && (width <= b4_h))
            {
                // The second test swaps width and height, so a landscape page that fits when
                // rotated also passes.
                b4OverErr = 0;
            }
            else
            {
                b4OverErr = 1;
            }
            return b4OverErr;
        }
    }
}
