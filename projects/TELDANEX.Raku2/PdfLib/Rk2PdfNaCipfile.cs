/*
 * Declares the native entry points of the PDF loading engine CIPFile.dll and the page merge call
 * of ImageFileIo.dll, together with the structures they exchange. Paths and fixed text fields are
 * marshaled as ANSI, so they pass through the system code page. The page-loading calls take
 * PDF_PAGE_IMG and PDF_PAGE_TXT from Rk2PdfNaHeaders by reference. Each call returns an int
 * status.
 */
using System;
using System.Runtime.InteropServices;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>
    /// PDF読込・描画エンジン (CIPFile.dll) の宣言
    /// </summary>
    internal class Rk2PdfNaCipfile
    {
        private const string DLL = "CIPFile.dll";

        [StructLayout(LayoutKind.Sequential)]
        public struct CIPDOCINFO
        {
            public int nPageNumber;
            public int nTotalPage;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PDF_DOC_INFO
        {
            /// <summary>
            /// Each ByValTStr field is an inline 256-byte ANSI buffer, so the structure is 1536
            /// bytes and a value keeps at most 255 bytes of text before the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szCreator;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szProducer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szAuthor;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szTitle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szSubTitle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szKeywords;
        }

        /// <summary>ScanSnap で作成された PDF の付加情報</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SSPDF_INFO
        {
            /// <summary>
            /// Sixteen ints, 64 bytes, laid out inline in the structure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public int[] rsv;
        }

        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern int CIPFileLoad_CheckSupported(string pszFilePath, ref CIPDOCINFO docInfo);
        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern int CIPFileLoad_GetFileInfo(string pszFilePath, ref Rk2PdfNaHeaders.PDF_PAGE_IMG pageImg, ref CIPDOCINFO docInfo);
        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern int CIPFileLoad_LoadPage(string pszFilePath, ref CIPDOCINFO docInfo, ref Rk2PdfNaHeaders.PDF_PAGE_IMG pageImg, ref Rk2PdfNaHeaders.PDF_PAGE_TXT pageTxt);
        /// <summary>
        /// Takes, by reference, the same pair of structures that CIPFileLoad_LoadPage fills.
        /// </summary>
        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern int CIPFileLoad_LoadPage_Free(ref Rk2PdfNaHeaders.PDF_PAGE_IMG pageImg, ref Rk2PdfNaHeaders.PDF_PAGE_TXT pageTxt);
        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern int CIPFile_CheckPdfFormat(string pszFilePath, ref uint pdfType);
        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern int CIPFile_GetPDFDocInfo(string pszFilePath, ref PDF_DOC_INFO docInfo);
        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern int CIPFile_GetSSPDFInfo(string pszFilePath, ref SSPDF_INFO ssInfo);
    }

    /// <summary>
    /// ページ合成エンジン (ImageFileIo.dll) の宣言
    /// </summary>
    internal class Rk2PdfNaImageFileIo
    {
        public enum MergeMode
        {
            MERGE_MODE_NORMAL = 0,
            MERGE_MODE_COINCIDE = 1,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PAGE_MERGE_PARA
        {
            /// <summary>
            /// An enum field marshals as its underlying int, so 0 or 1 reaches the DLL.
            /// </summary>
            public MergeMode iMergeMode;
            /// <summary>
            /// 260 is the Windows MAX_PATH; each path is an inline 260-byte ANSI buffer, so longer
            /// paths do not fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPagePath1;
            public int iPageIndex1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPagePath2;
            public int iPageIndex2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szOutputPath;
            public int iOutputTurn;
            /// <summary>
            /// Raw pointers passed through unchanged: IntPtr.Zero sends a null pointer, and any
            /// memory they point to belongs to the caller and must stay valid until
            /// ImageIO_MergeTwoPage returns.
            /// </summary>
            public IntPtr lpBackColor;
            public IntPtr lpdBorderWidth;
            public IntPtr lpBorderColor;
        }

        [DllImport("ImageFileIo.dll", CharSet = CharSet.Ansi)]
        public static extern int ImageIO_MergeTwoPage(ref PAGE_MERGE_PARA para);
    }
}
