/*
 * Bridges the native PDF/image library and managed code for page-level work: loading and caching
 * page information, turning native page pixels into GDI+ bitmaps or packed bitmap memory, and
 * running plugin-based saving and two-page merging. GetPageCacheData fills m_PageCache from
 * m_OpenFilePath, and GetPageBitmap calls it first so that the cached page struct can seed the
 * native page load. PageImgToBitmapStream and PageImgToDIB lay out the same header, palette and
 * pixel sections, one into a managed stream and one into global memory. Most failure paths set
 * m_LastErrorCode, run the Trial checks on the file so a more specific cause can surface, and then
 * throw a generic RunTime error.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace TELDANEX.Raku2.Core.PdfLib
{
    public partial class Rk2PdfEdit :  IDisposable
    {
        #region メソッド

        /// <summary>
        /// Returns the cached data for a 1-based page number, loading it through
        /// CIPFileLoad_GetFileInfo on a miss; throws InvalidPage for out-of-range numbers and
        /// RunTime when the native load fails without a more specific cause.
        /// </summary>
        internal PageCacheData GetPageCacheData(int pageNumber)
        {
            // Page numbers are 1-based, so zero or a negative number is rejected before any native
            // call.
            if (pageNumber <= 0)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);
            }
            PageCacheData oCacheData;
            if (m_PageCache != null)
            {
                // Once the cache exists its length equals the document's page count from the first
                // successful load; for a 5-page file, page 6 is rejected here as InvalidPage.
                if (m_PageCache.Count < pageNumber)
                {
                    m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);
                }
                oCacheData = m_PageCache[pageNumber - 1];
                // Slots start as empty PageCacheData placeholders with a null oInfo, so only pages
                // already loaded return early and all others fall through to a fresh load.
                if (oCacheData != null)
                {
                    if (oCacheData.oInfo != null)
                        return oCacheData;
                }
            }

            oCacheData = new PageCacheData();
            Rk2PdfNaCipfile.CIPDOCINFO stDocInfo = new Rk2PdfNaCipfile.CIPDOCINFO();
            stDocInfo.nPageNumber = pageNumber;
            // GetFileInfo fills oCacheData.stImg, which stays in the cache and later seeds
            // CIPFileLoad_LoadPage in GetPageBitmap; stDocInfo receives the document's total page
            // count.
            int iResult = Rk2PdfNaCipfile.CIPFileLoad_GetFileInfo(m_OpenFilePath, ref oCacheData.stImg, ref stDocInfo);
            Rk2PdfNaHeaders.PDF_PAGE_TXT stTxt;
            if (iResult <= 0)
            {
                // Every branch below throws, so the image-info block and any page data are
                // released first.
                if (oCacheData.stImg.hPdfImgInfos != IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalFree(oCacheData.stImg.hPdfImgInfos);
                    oCacheData.stImg.hPdfImgInfos = IntPtr.Zero;
                }
                stTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();
                Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref oCacheData.stImg, ref stTxt);
                TrialFileExist(m_OpenFilePath);
                TrialOpenPDF(m_OpenFilePath);
                TrialSupportPdf(m_OpenFilePath);
                // A nonzero total means the file could be read far enough to count pages, so a
                // page past the end is reported as InvalidPage rather than RunTime.
                if (stDocInfo.nTotalPage != 0)
                {
                    if (stDocInfo.nTotalPage < pageNumber)
                    {
                        m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);
                    }
                }
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
            List<Rk2PdfPageImage> oImages = new List<Rk2PdfPageImage>(oCacheData.stImg.iPdfImgInfosCount);
            Type pConvType = typeof(Rk2PdfNaHeaders.PDF_IMG_INFO);
            Rk2PdfNaHeaders.PDF_IMG_INFO stInfo;
            // The PDF_IMG_INFO records are read starting after iPdfImgInfosCount pointer-sized
            // slots from the locked start, then one record size at a time.
            IntPtr ipImgInfosPtr = Rk2PdfNaWin32.GlobalLock(oCacheData.stImg.hPdfImgInfos);
            ipImgInfosPtr = ipImgInfosPtr + (Marshal.SizeOf(ipImgInfosPtr) * oCacheData.stImg.iPdfImgInfosCount);
            for (int i = 0; i < oCacheData.stImg.iPdfImgInfosCount; i++)
            {
                stInfo = (Rk2PdfNaHeaders.PDF_IMG_INFO)Marshal.PtrToStructure(ipImgInfosPtr, pConvType);
                int iDepth;
                int iChannel = 1;
                // The channel value comes from the depth: bits per component, tripled for color
                // space type 2. A depth of exactly 1 gives 3; otherwise color space type 1 or 10
                // gives 2, and everything else gives 1. For example 1 bit with type 0 gives 3, 8
                // bits with type 1 gives 2, and 8 bits with type 2 gives depth 24 and so 1.
                iDepth = stInfo.iBitsPerComponent;
                if (stInfo.iColorSpaceType == 2)
                    iDepth *= 3;
                if (iDepth == 1)
                    iChannel = 3;
                else if (stInfo.iColorSpaceType == 1 || stInfo.iColorSpaceType == 10)
                    iChannel = 2;
                else
                    iChannel = 1;
                // Each image entry gets an empty Rect and only the horizontal DPI from the native
                // record.
                oImages.Add(new Rk2PdfPageImage(new Rect(), stInfo.iXDPI, 0, iChannel, 0));
                ipImgInfosPtr = ipImgInfosPtr + Marshal.SizeOf(pConvType);
            }
            // The block is freed once its contents are copied into managed objects; the other
            // stImg fields stay in the cache entry.
            if (oCacheData.stImg.hPdfImgInfos != IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(oCacheData.stImg.hPdfImgInfos);
                oCacheData.stImg.hPdfImgInfos = IntPtr.Zero;
            }

            oCacheData.oInfo = new Rk2PdfPageInfo(
                oCacheData.stImg.pageWidth,
                oCacheData.stImg.pageHeight,
                oCacheData.stImg.iPdfType,
                oImages);
            // The cache is created on the first successful load, sized from nTotalPage and filled
            // with placeholders, so later pages can be stored at pageNumber - 1 in any order.
            if (m_PageCache == null)
            {
                m_PageCache = new List<PageCacheData>(stDocInfo.nTotalPage);
                for (int i = 0; i < stDocInfo.nTotalPage; i++)
                    m_PageCache.Add(new PageCacheData());
            }
            m_PageCache[pageNumber - 1] = oCacheData;
            return oCacheData;
        }

        /// <summary>
        /// Linear search using exact, case-sensitive string equality on MimeType; returns the first
        /// match, or null when no installed encoder matches.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// Loads the page's pixels natively and wraps them in a GDI+ bitmap; deeper-than-8-bit
        /// pages are copied directly, while palettized pages go through an in-memory bitmap file
        /// whose stream is returned in the bag with the bitmap.
        /// </summary>
        private BmpBag GetPageBitmap(int pageNumber, bool setResolution = false)
        {
            PageCacheData oCacheData = GetPageCacheData(pageNumber);
            if (oCacheData == null)
            {
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            Rk2PdfNaCipfile.CIPDOCINFO stDocInfo = new Rk2PdfNaCipfile.CIPDOCINFO();
            // The page struct starts from the values GetFileInfo stored in the cache, and LoadPage
            // fills in the pixel buffer, depth, size and resolution.
            Rk2PdfNaHeaders.PDF_PAGE_IMG stPageImg = oCacheData.stImg;
            Rk2PdfNaHeaders.PDF_PAGE_TXT stTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();
            stDocInfo.nPageNumber = pageNumber;
            BmpBag oBag = new BmpBag();

            int iResult = Rk2PdfNaCipfile.CIPFileLoad_LoadPage(m_OpenFilePath, ref stDocInfo, ref stPageImg, ref stTxt);
            if (iResult <= 0)
            {
                // These checks run before the generic error so that a missing, unreadable or
                // unsupported file can be reported by its own cause.
                TrialFileExist(m_OpenFilePath);// クリアされていたら、「file not exist exception」
                TrialOpenPDF(m_OpenFilePath);// クリアされていたら、「invalid file format exception」
                TrialSupportPdf(m_OpenFilePath);// クリアされていたら、「invalid image encoding exception」
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
            // The finally always releases the native page buffer, so each bitmap below must hold
            // its own pixels before this method returns.
            try
            {
                if (stPageImg.nDepth > 8)
                {
                    // The temporary bitmap only wraps the native buffer, with the stride taken as
                    // nSize divided by the absolute height (2,400,000 bytes over 1000 rows gives
                    // 2400); Clone copies the pixels into a bitmap that no longer depends on that
                    // buffer, and the wrapper is disposed.
                    using (Bitmap oTmp = new Bitmap(
                        (int)oCacheData.stImg.nWidth,
                        (int)oCacheData.stImg.nHeight,
                        stPageImg.nSize / Math.Abs((int)oCacheData.stImg.nHeight),
                        System.Drawing.Imaging.PixelFormat.Format24bppRgb,
                        stPageImg.pbyImg))
                        oBag.oBmp = oTmp.Clone(new System.Drawing.Rectangle(0, 0, oTmp.Width, oTmp.Height), oTmp.PixelFormat);
                    if (setResolution)
                        oBag.oBmp.SetResolution((float)stPageImg.nXReso, (float)stPageImg.nYReso);
                    // Rotate180FlipX is the same as a vertical flip, which turns the bottom-up
                    // native rows upright.
                    oBag.oBmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                }
                else
                {
                    // Without setResolution the header's pixels-per-meter fields stay zero; with
                    // it the page resolution is written to the header and applied again after
                    // loading.
                    BitmapDataFrom eBmpDataFrom = BitmapDataFrom.FileHeaderPpmZero;
                    if (setResolution)
                        eBmpDataFrom = BitmapDataFrom.FileHeader;
                    MemoryStream oStrm = PageImgToBitmapStream(ref stPageImg, eBmpDataFrom);
                    // A GDI+ bitmap built from a stream needs that stream for its whole lifetime,
                    // so the stream is kept in the bag rather than disposed here; no flip is
                    // needed because the header's positive height already declares bottom-up rows.
                    oBag.oBmp = new Bitmap(oStrm);
                    if (setResolution)
                        oBag.oBmp.SetResolution((float)stPageImg.nXReso, (float)stPageImg.nYReso);
                    oBag.oStrm = oStrm;
                }
            }
            finally
            {
                iResult = Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref stPageImg, ref stTxt);
            }
            return oBag;
        }

        /// <summary>
        /// Builds a bitmap in a MemoryStream beginning at the section named by eBmpDataFrom: file
        /// header, info header, palette and pixels, each later section included.
        /// </summary>
        private MemoryStream PageImgToBitmapStream(
            ref Rk2PdfNaHeaders.PDF_PAGE_IMG pageImg, BitmapDataFrom eBmpDataFrom)
        {
            int iFileHeaderSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPFILEHEADER));
            int iInfoHeaderSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            int iQuadSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD));
            int iDepth = pageImg.nDepth;
            // Only depths up to 8 carry a palette of 2^depth entries, e.g. 256 for 8 bits and 2
            // for 1 bit; deeper images get none.
            int iPaletteColor = (iDepth > 8) ? (0) : (1 << iDepth);
            int iPaletteSize = iQuadSize * iPaletteColor;
            int iWidth = (int)pageImg.nWidth;
            int iHeight = (int)pageImg.nHeight;
            int iImageSize = pageImg.nSize;
            // When the native size is zero it is computed from rows padded to 4 bytes: width 100
            // at 1 bit gives (100 + 31) / 32 * 4 = 16 bytes a row, and 50 rows give 800.
            if (iImageSize == 0)
            {
                int iLineSize = (iWidth * iDepth + 31) / 32 * 4;
                iImageSize = iLineSize * iHeight;
            }

            // The PpmZero variants start at the same section as their plain counterparts and only
            // differ in leaving the resolution fields at zero.
            bool bPPMZero = false;
            if (eBmpDataFrom == BitmapDataFrom.FileHeaderPpmZero)
            {
                bPPMZero = true;
                eBmpDataFrom = BitmapDataFrom.FileHeader;
            }
            else if (eBmpDataFrom == BitmapDataFrom.InfoHeaderPpmZero)
            {
                bPPMZero = true;
                eBmpDataFrom = BitmapDataFrom.InfoHeader;
            }

            // These comparisons rely on the enum ordering FileHeader before InfoHeader before
            // Palette before Pixels, so a starting section includes every section after it.
            int iAllocSize = 0;
            if (eBmpDataFrom <= BitmapDataFrom.FileHeader)
                iAllocSize += iFileHeaderSize;
            if (eBmpDataFrom <= BitmapDataFrom.InfoHeader)
                iAllocSize += iInfoHeaderSize;
            if (eBmpDataFrom <= BitmapDataFrom.Palette)
                iAllocSize += iPaletteSize;
            if (eBmpDataFrom <= BitmapDataFrom.Pixels)
                iAllocSize += iImageSize;

            MemoryStream oMemStrm = new MemoryStream(iAllocSize);
            // SetLength makes GetBuffer return a zero-filled array of the full size that can be
            // written by offset; the position stays at 0, so a reader starts at the first byte.
            oMemStrm.SetLength(iAllocSize);
            var bts = oMemStrm.GetBuffer();
            int iOffset = 0;

            if (eBmpDataFrom <= BitmapDataFrom.FileHeader)
            {
                Rk2PdfNaWin32.BITMAPFILEHEADER bfh = new Rk2PdfNaWin32.BITMAPFILEHEADER();
                bfh.bfType = 0x4d42;
                // bfSize counts all four sections, and bfOffBits is everything but the pixels,
                // which is the offset where the pixels begin.
                bfh.bfSize = (uint)(iFileHeaderSize + iInfoHeaderSize + iPaletteSize + iImageSize);
                bfh.bfOffBits = (uint)(bfh.bfSize - iImageSize);
                Rk2PdfNaWin32.UnsafeBfhToDim(bfh, bts, iOffset);
                iOffset += iFileHeaderSize;
            }

            if (eBmpDataFrom <= BitmapDataFrom.InfoHeader)
            {
                Rk2PdfNaWin32.BITMAPINFOHEADER bih = new Rk2PdfNaWin32.BITMAPINFOHEADER();
                bih.biSize = (uint)iInfoHeaderSize;
                bih.biWidth = iWidth;
                bih.biHeight = iHeight;				//逆ビットマップ指定、画を読み込んだら必ず上下反転しているってこと
                bih.biPlanes = 1;
                bih.biBitCount = (ushort)iDepth;
                bih.biSizeImage = (uint)iImageSize;
                if (!bPPMZero)
                {
                    // For example 300 dpi gives (int)(300 * 39.37) = 11811 pixels per meter.
                    bih.biXPelsPerMeter = (int)(pageImg.nXReso * 39.37);	//dpi → dot per meter，39.37 = Meter / Inch
                    bih.biYPelsPerMeter = (int)(pageImg.nYReso * 39.37);
                }
                Rk2PdfNaWin32.UnsafeBihToDim(bih, bts, iOffset);
                iOffset += iInfoHeaderSize;
            }

            // The palette is copied from the managed colorMap array, which must hold at least
            // iPaletteSize bytes when the depth is 8 or less.
            if (eBmpDataFrom <= BitmapDataFrom.Palette && iDepth <= 8)
            {
                Rk2PdfNaWin32.UnsafeCopy(pageImg.colorMap, 0, bts, iOffset, iPaletteSize);
                iOffset += iPaletteSize;
            }

            if (eBmpDataFrom <= BitmapDataFrom.Pixels)
            {
                Rk2PdfNaWin32.UnsafeCopy(pageImg.pbyImg, 0, bts, iOffset, iImageSize);
            }

            return oMemStrm;
        }

        /// <summary>
        /// Lays out the same sections as PageImgToBitmapStream in newly allocated global memory;
        /// returns 0 with the handle in outMemHandle, which the caller then owns, or -3 with a zero
        /// handle when allocation or locking fails.
        /// </summary>
        private unsafe int PageImgToDIB(
            ref Rk2PdfNaHeaders.PDF_PAGE_IMG pageImg, BitmapDataFrom eBmpDataFrom, out IntPtr outMemHandle)
        {
            outMemHandle = IntPtr.Zero;

            int iFileHeaderSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPFILEHEADER));
            int iInfoHeaderSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
            int iQuadSize = Marshal.SizeOf(typeof(Rk2PdfNaWin32.RGBQUAD));
            int iDepth = pageImg.nDepth;
            int iPaletteColor = (iDepth > 8) ? (0) : (1 << iDepth);
            int iPaletteSize = iQuadSize * iPaletteColor;
            int iWidth = (int)pageImg.nWidth;
            int iHeight = (int)pageImg.nHeight;
            int iImageSize = pageImg.nSize;
            if (iImageSize == 0)
            {
                int iLineSize = (iWidth * iDepth + 31) / 32 * 4;
                iImageSize = iLineSize * iHeight;
            }

            int iAllocSize = 0;
            if (eBmpDataFrom <= BitmapDataFrom.FileHeader)
                iAllocSize += iFileHeaderSize;
            if (eBmpDataFrom <= BitmapDataFrom.InfoHeader)
                iAllocSize += iInfoHeaderSize;
            if (eBmpDataFrom <= BitmapDataFrom.Palette)
                iAllocSize += iPaletteSize;
            if (eBmpDataFrom <= BitmapDataFrom.Pixels)
                iAllocSize += iImageSize;

            IntPtr pAllocHandle = IntPtr.Zero;
            IntPtr pMem = IntPtr.Zero;
            // Flags 0 requests fixed, non-zeroed memory; each allocated byte is written by the
            // section copies below.
            pAllocHandle = Rk2PdfNaWin32.GlobalAlloc(0, iAllocSize);
            if (pAllocHandle == IntPtr.Zero)
                return -3;
            pMem = Rk2PdfNaWin32.GlobalLock(pAllocHandle);
            if (pMem == IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(pAllocHandle);
                pAllocHandle = IntPtr.Zero;
                return -3;
            }

            int iOffset = 0;
            if (eBmpDataFrom <= BitmapDataFrom.FileHeader)
            {
                Rk2PdfNaWin32.BITMAPFILEHEADER bfh = new Rk2PdfNaWin32.BITMAPFILEHEADER();
                bfh.bfType = 0x4d42;
                bfh.bfSize = (uint)(iFileHeaderSize + iInfoHeaderSize + iPaletteSize + iImageSize);
                bfh.bfOffBits = (uint)(bfh.bfSize - iImageSize);
                *(Rk2PdfNaWin32.BITMAPFILEHEADER*)(void*)(pMem + iOffset) = bfh;
                iOffset += iFileHeaderSize;
            }

            if (eBmpDataFrom <= BitmapDataFrom.InfoHeader)
            {
                Rk2PdfNaWin32.BITMAPINFOHEADER bih = new Rk2PdfNaWin32.BITMAPINFOHEADER();
                bih.biSize = (uint)iInfoHeaderSize;
                bih.biWidth = iWidth;
                bih.biHeight = iHeight;				//逆ビットマップ指定、画を読み込んだら必ず上下反転しているってこと
                bih.biPlanes = 1;
                bih.biBitCount = (ushort)iDepth;
                bih.biSizeImage = (uint)iImageSize;
                // 1000 / 25.4 converts per-inch to per-meter, so 300 dpi gives (int)11811.02 =
                // 11811.
                bih.biXPelsPerMeter = (int)(pageImg.nXReso * 1000d / 25.4);	//dpi → dot per meter
                bih.biYPelsPerMeter = (int)(pageImg.nYReso * 1000d / 25.4);
                *(Rk2PdfNaWin32.BITMAPINFOHEADER*)(void*)(pMem + iOffset) = bih;
                iOffset += iInfoHeaderSize;
            }

            if (eBmpDataFrom <= BitmapDataFrom.Palette && iDepth <= 8)
            {
                // fixed pins colorMap so the garbage collector cannot move it while RtlMoveMemory
                // reads from it.
                fixed (byte* ptr = pageImg.colorMap)
                {
                    Rk2PdfNaWin32.RtlMoveMemory(pMem + iOffset, (IntPtr)ptr, iPaletteSize);
                }
                iOffset += iPaletteSize;
            }

            if (eBmpDataFrom <= BitmapDataFrom.Pixels)
            {
                Rk2PdfNaWin32.RtlMoveMemory(pMem + iOffset, pageImg.pbyImg, iImageSize);
                iOffset += iImageSize;
            }

            // The block is unlocked before the handle is handed out; the memory stays allocated
            // until the caller frees it.
            Rk2PdfNaWin32.GlobalUnlock(pAllocHandle);
            outMemHandle = pAllocHandle;
            return 0;
        }


        /// <summary>
        /// Always returns false and has no other effect.
        /// </summary>
        private bool ThumbnailCallbackFromExportAndGetBitmapImage()
        {
            return false;
        }

        /// <summary>
        /// ＰＧＤポインタから指定したＰＯＳＴ用画像出力プラグインの情報を取得する
        /// </summary>
        /// <param name="iPimgId">プラグインID</param>
        /// <param name="bAndSaveSupport">「保存対応プラグイン」であることが条件に含まれていればTrueを指定する</param>
        private Rk2PdfNaPgdfile.FUNC_INFO RetrievePgdFuncInfo(int iPimgId, bool bAndSaveSupport)
        {
            Rk2PdfNaPgdfile.FUNC_INFO stInfo;
            Type t = typeof(Rk2PdfNaPgdfile.FUNC_INFO);
            IntPtr p = pgd_openInfo.typeinfo.pFuncInfo;
            Int32 siz = Marshal.SizeOf(t);
            // Walks pgd_openInfo.typeinfo.num FUNC_INFO records laid out back to back from
            // pFuncInfo.
            for (int i = 0; i < pgd_openInfo.typeinfo.num; i++)
            {
                stInfo = (Rk2PdfNaPgdfile.FUNC_INFO)Marshal.PtrToStructure(p, t);
                if (stInfo.id == iPimgId)
                {
                    // With bAndSaveSupport set, an entry whose id matches but whose save value is
                    // zero is skipped, and the scan continues to later entries with the same id.
                    if (!bAndSaveSupport)
                        return stInfo;
                    else
                    {
                        if (stInfo.save != 0)
                            return stInfo;
                    }
                }
                p = p + siz;
            }

            // Reached when no entry qualifies, including when the table has zero entries.
            m_LastErrorCode = Rk2PdfEditException.PdfEdtError.NoPgdPlugin;
            throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.NoPgdPlugin);
        }

        /// <summary>
        /// Concatenates the text field of iCount consecutive PDF_TXT records with no separator; a
        /// count of zero or less gives an empty string.
        /// </summary>
        private string NexusPdfTexts(IntPtr ipText, int iCount)
        {
            string sText = "";
            Rk2PdfNaHeaders.PDF_TXT stText;
            Type t = typeof(Rk2PdfNaHeaders.PDF_TXT);
            Int32 siz = Marshal.SizeOf(t);
            for (int i = 0; i < iCount; i++)
            {
                stText = (Rk2PdfNaHeaders.PDF_TXT)Marshal.PtrToStructure(ipText, t);
                sText = sText + stText.text;
                ipText += siz;
            }
            return sText;
        }

        /// <summary>
        /// 引数で指定された2つのページをマージし、別のPDF文書として出力する
        /// </summary>
        /// <param name="inputPdfFileNames">Input pdf file names.</param>
        /// <param name="inputPages">Input pages.</param>
        /// <param name="outputPdfFileName">Output pdf file name.</param>
        /// <param name="mergePageInfo">Merge page info.</param>
        /// <param name="eMergeMode">E merge mode.</param>
        private void MergePage(
                List<string> inputPdfFileNames,
                List<int> inputPages,
                string outputPdfFileName,
                Rk2PdfMergePageInfo mergePageInfo,
                Rk2PdfNaImageFileIo.MergeMode eMergeMode
            )
        {
            // Only the first two entries of each list are used, so both lists need at least two
            // elements.
            Rk2PdfNaImageFileIo.PAGE_MERGE_PARA stParam = new Rk2PdfNaImageFileIo.PAGE_MERGE_PARA();
            stParam.iMergeMode = eMergeMode;
            stParam.szPagePath1 = inputPdfFileNames[0];
            stParam.iPageIndex1 = inputPages[0];
            stParam.szPagePath2 = inputPdfFileNames[1];
            stParam.iPageIndex2 = inputPages[1];
            stParam.szOutputPath = outputPdfFileName;
            stParam.iOutputTurn = mergePageInfo.PageTurn;

            UInt32 dw1;
            Double d1;
            UInt32 dw2;
            // Each optional value is passed by pointer and allocated only when set: a color with
            // alpha 0 or a negative border width leaves its pointer zero. Alpha only decides
            // presence and is not passed on.
            if (mergePageInfo.BackgroundColor.A != 0)
            {
                dw1 = Rk2PdfNaWin32.RGB(mergePageInfo.BackgroundColor.R, mergePageInfo.BackgroundColor.G, mergePageInfo.BackgroundColor.B);
                stParam.lpBackColor = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)));
                Marshal.StructureToPtr(dw1, stParam.lpBackColor, false);
            }
            if (mergePageInfo.BorderWidth >= 0)
            {
                d1 = mergePageInfo.BorderWidth;
                stParam.lpdBorderWidth = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Double)));
                Marshal.StructureToPtr(d1, stParam.lpdBorderWidth, false);
            }
            if (mergePageInfo.BorderColor.A != 0)
            {
                dw2 = Rk2PdfNaWin32.RGB(mergePageInfo.BorderColor.R, mergePageInfo.BorderColor.G, mergePageInfo.BorderColor.B);
                stParam.lpBorderColor = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)));
                Marshal.StructureToPtr(dw2, stParam.lpBorderColor, false);
            }

            int iResult = Rk2PdfNaImageFileIo.ImageIO_MergeTwoPage(ref stParam);
            // FreeCoTaskMem does nothing for IntPtr.Zero, so the unconditional frees also cover
            // values that were never allocated.
            Marshal.FreeCoTaskMem(stParam.lpBackColor);
            stParam.lpBackColor = IntPtr.Zero;
            Marshal.FreeCoTaskMem(stParam.lpdBorderWidth);
            stParam.lpdBorderWidth = IntPtr.Zero;
            Marshal.FreeCoTaskMem(stParam.lpBorderColor);
            stParam.lpBorderColor = IntPtr.Zero;

            if (iResult != 0)
            {
                Rk2PdfNaCipfile.PDF_DOC_INFO stInfo = new Rk2PdfNaCipfile.PDF_DOC_INFO();
                // m_ErrorDetaile marks which input is being checked, 1 or 2, so an exception
                // thrown during that input's checks leaves the culprit recorded.
                m_ErrorDetaile = 1;
                TrialFileExist(stParam.szPagePath1);// クリアされていたら、「file not exist exception」
                TrialOpenPDF(stParam.szPagePath1);// クリアされていたら、「invalid file format exception」
                TrialSupportPdf(stParam.szPagePath1);// クリアされていたら、「invalid image encoding exception」
                iResult = Rk2PdfNaCipfile.CIPFile_GetPDFDocInfo(stParam.szPagePath1, ref stInfo);
                // The document information result is compared with the requested page index, and a
                // smaller result is reported as InvalidPage for that input.
                if (iResult < stParam.iPageIndex1)
                {
                    m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);
                }
                m_ErrorDetaile = 2;
                TrialFileExist(stParam.szPagePath2);// クリアされていたら、「file not exist exception」
                TrialOpenPDF(stParam.szPagePath2);// クリアされていたら、「invalid file format exception」
                TrialSupportPdf(stParam.szPagePath2);// クリアされていたら、「invalid image encoding exception」
                iResult = Rk2PdfNaCipfile.CIPFile_GetPDFDocInfo(stParam.szPagePath2, ref stInfo);
                if (iResult < stParam.iPageIndex2)
                {
                    m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);
                }
                // Both inputs passed their checks, so no single input is blamed for the generic
                // error.
                m_ErrorDetaile = 0;
                m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }
        }


        /// <summary>
        /// 引数で指定されたファイルリストをPDF文書として出力する
        /// </summary>
        /// <param name="ipFileInfos">タイプが POST_IMG401_FILE_INFO の配列のポインタ</param>
        /// <param name="iPage">配列の要素数</param>
        /// <param name="outputPdfFileName">出力先PDFファイル名（full path）</param>
        private bool PagesToSaveFile(IntPtr ipFileInfos, int iPage, string outputPdfFileName)
        {
            // Throws NoPgdPlugin when no save-capable PDF output plugin is registered.
            Rk2PdfNaPgdfile.FUNC_INFO stInfo = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_PDF, true);
            Rk2PdfNaPgdfile.SAVE_FILE stFile = new Rk2PdfNaPgdfile.SAVE_FILE();

            // multipage is fixed to false here, so the save always uses MODE_NEW.
            bool multipage = false;
            if (multipage)
                stFile.mode = (Int32)Rk2PdfNaPgdfile.SAVE_MODE.MODE_PAGE_ADD;
            else
                stFile.mode = (Int32)Rk2PdfNaPgdfile.SAVE_MODE.MODE_NEW;

            stFile.filename = outputPdfFileName;
            stFile.funcinfo = stInfo;
            stFile.num = iPage;
            stFile.pFileInfo = ipFileInfos;
            stFile.over_write = 1;
            if (stFile.funcinfo.multi == 0 && iPage != 1)		//ページ数が2以上あり、プラグインのファイルタイプが”複数ページ対応でない”場合のみ、ファイル名処理
            {
                // Sequential naming uses 3 digits starting at 1, step 1.
                stFile.seqinfo.save_seq = 1;
                stFile.seqinfo.keta = 3;
                stFile.seqinfo.start_num = 1;
                stFile.seqinfo.increment = 1;

                string folder = stFile.filename;
                string body = stFile.filename;
                // The last backslash splits folder from body, and body keeps its leading backslash
                // so folder + body restores the path. For C:\out\scan_001.pdf the body becomes
                // \scan_001.pdf; cutting from the last underscore and re-adding the extension from
                // the last dot gives C:\out\scan.pdf.
                int pos = body.LastIndexOf('\\');
                if (pos > 0)
                {
                    folder = body.Substring(0, pos);
                    body = body.Substring(pos);
                    pos = body.LastIndexOf('_');
                    if (pos > 0)
                    {
                        string tmp = body;
                        int offset = tmp.LastIndexOf('.');
                        tmp = tmp.Substring(offset);
                        body = body.Substring(0, pos);
                        stFile.filename = folder + body + tmp;
                    }
                }
            }

            int key = GetPgdKey();
            int iResult = Rk2PdfNaPgdfile.PgdFileEntry(
                Rk2PdfNaPgdfile.eFuncId.PGDF_SAVE_FILE, key, ref stFile);
            // The plugin may return an enumfile block from this call; it is freed whatever the
            // result.
            if (stFile.enumfile != IntPtr.Zero)
            {
                Rk2PdfNaWin32.GlobalFree(stFile.enumfile);
                stFile.enumfile = IntPtr.Zero;
            }
            // Returns true when PgdFileEntry gives a nonzero result, and false when it gives zero.
            if (iResult != 0)
                return true;

            return false;
        }
    }
    #endregion
}
