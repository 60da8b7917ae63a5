/*
 * Declares the managed side of PgdFileEntry, the single entry point of pgd_file.dll. Its func_id
 * selects the operation and its third argument carries that operation's data. The overloads differ
 * only in how that argument is marshaled: a raw IntPtr, an int by reference, or one of the
 * sequential structs below by reference, which the native side can read and fill. The structs
 * mirror native layouts field for field, so their order, types and fixed sizes must match the DLL
 * exactly. eFuncId supplies the operation ids and eFuncErrCode the result codes.
 */
using System;
using System.Runtime.InteropServices;

namespace TELDANEX.Raku2.Core.PdfLib
{
internal partial class Rk2PdfNaPgdfile
{
    /// <summary>
    /// MAX_PATH and MAX_PARAMETER equal the fixed sizes used below for file names (260) and
    /// parameter arrays (0x10, which is 16 ints).
    /// </summary>
    private const int MAX_PATH = 260;
    private const int MAX_PARAMETER = 0x10;
    private const int MAX_POINT = 0x400;
    public const int PDFFORMAT_II = 0x5025;
    /// <summary>
    /// The image type codes step by 10: BMP 10, TIFF 20, JPEG 30, JBIG 40 and PDF 50.
    /// </summary>
    public const int PIMG_BMP = 10;
    public const int PIMG_JBIG = 40;
    public const int PIMG_JPEG = 30;
    public const int PIMG_PDF = 50;
    public const int PIMG_TIFF = 20;

    /// <summary>
    /// SetLastError = true makes the runtime save the native last error after each call, so
    /// Marshal.GetLastWin32Error can be read right after it. CharSet.Ansi makes embedded strings
    /// one-byte ANSI buffers.
    /// </summary>
    [DllImport("pgd_file.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    public static extern int PgdFileEntry(int func_id, int key, IntPtr pVoid);
    /// <summary>
    /// eFuncId is int-based, so this overload passes the same value as the int overload above. It
    /// only adds type checking of func_id.
    /// </summary>
    [DllImport("pgd_file.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    public static extern int PgdFileEntry(eFuncId func_id, int key, IntPtr pVoid);
    /// <summary>
    /// A ref argument passes the address of the caller's variable. For the struct overloads, the
    /// marshaler copies the fields in and back out, so values the DLL writes appear in the caller's
    /// struct after return.
    /// </summary>
    [DllImport("pgd_file.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    public static extern int PgdFileEntry(eFuncId func_id, int key, ref int pInt);
    [DllImport("pgd_file.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    public static extern int PgdFileEntry(eFuncId func_id, int key, ref PGDF_OPEN pOPEN_INFO);
    [DllImport("pgd_file.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    public static extern int PgdFileEntry(eFuncId func_id, int key, ref VER_INFO pVER_INFO);
    [DllImport("pgd_file.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    public static extern int PgdFileEntry(eFuncId func_id, int key, ref FILE_INFO pFILE_INFO);
    [DllImport("pgd_file.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    public static extern int PgdFileEntry(eFuncId func_id, int key, ref SAVE_FILE pSAVE_INFO);
    [DllImport("pgd_file.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    public static extern int PgdFileEntry(eFuncId func_id, int key, ref MAKE_DIB pMAKE_DIB);
    [DllImport("pgd_file.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    public static extern int PgdFileEntry(eFuncId func_id, int key, ref MARGE_DEVIDE pMARGE_DEVIDE_DIB);
    internal static void PgdFileEntryErrDisp(int errorCode)
    {
    }

    /// <summary>
    /// filename is an inline 260-character buffer, and a longer string is truncated when marshaled.
    /// The handle and pointer fields (hAnt, hBuff, hText, hPdfImgInfos) pass through as raw values;
    /// the marshaler neither allocates nor frees what they point to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FILE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string filename;
        public int page;
        public int ant_size;
        public IntPtr hAnt;
        public IntPtr hBuff;
        public Rk2PdfNaWin32.BITMAPINFOHEADER bih;
        public int total;
        public int gray;
        public int turn;
        public int h_rev;
        public int v_rev;
        public int deskew;
        public int sweep;
        public int invert;
        public int z_mode;
        public int z_value;
        public int prm_num;
        /// <summary>
        /// parameter and point_array are laid out inline with 16 and 0x800 (2048) ints. An array
        /// shorter than that fails to marshal, so allocate them at full length before passing the
        /// struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
        public int[] parameter;
        public int id;
        public int halftone;
        public int width;
        public int height;
        public int tiffcomp;
        public int fax_change;
        public int anotation;
        public int save_id;
        /// <summary>
        /// threshold and dither take 2 bytes each, and the offset of every later field depends on
        /// that. Changing either type moves all the fields after it.
        /// </summary>
        public short threshold;
        public short dither;
        public int inoutdel;
        public int triming;
        public int rect_left;
        public int rect_top;
        public int rect_width;
        public int rect_height;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x800)]
        public int[] point_array;
        public int iPoint;
        public int anno_merge;
        public int scaledown_dpimode;
        public int iTextSize;
        public IntPtr hText;
        public IntPtr hPdfImgInfos;
        public int iPdfImgInfosCount;
        public int iPdfType;
        public int iJpegMode;
    }

    /// <summary>
    /// The inline layout is ten FUNC_INFO_EXTSTRING entries of 16 bytes each, a 256-character
    /// typestring, 16 parameter ints and 14 rsv ints. Each array must be allocated at its declared
    /// length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FUNC_INFO
    {
        public int id;
        public int open;
        public int save;
        public int multi;
        public int pixel_zoom_in;
        public int pixel_zoom_out;
        public int max_zoom;
        public int min_zoom;
        public int max_bin_zoom;
        public int min_bin_zoom;
        public int ext_num;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public FUNC_INFO_EXTSTRING[] extstring;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x100)]
        public string typestring;
        public int prm_num;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
        public int[] parameter;
        public int save_mode;
        public uint anotation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public int[] rsv;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FUNC_INFO_EXTSTRING
    {
        /// <summary>
        /// Each entry is a fixed 16-byte buffer with no string conversion, so any text is handled
        /// as raw bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
        public byte[] extstringElem;
    }

    /// <summary>
    /// Embeds a whole FILE_INFO by value, including its 2048-int point_array, so MAKE_DIB is larger
    /// than FILE_INFO. The same array-length rules apply to the nested struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MAKE_DIB
    {
        public IntPtr hBuff;
        public FILE_INFO fileinfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
        public int[] rsv;
    }

    /// <summary>
    /// Holds three buffer handles passed as raw values, a mode, a position and two POINT values,
    /// followed by 12 reserved ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MARGE_DEVIDE
    {
        public IntPtr hBuff1;
        public IntPtr hBuff2;
        public IntPtr hBuff3;
        public int mode;
        public int position;
        public Rk2PdfNaWin32.POINT pntDevide1;
        public Rk2PdfNaWin32.POINT pntDevide2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public int[] rsv;
    }

    /// <summary>
    /// Carries a FUNC_INFO by value, so its size includes that struct's nested extension and
    /// parameter arrays.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct OPEN_INFO
    {
        public IntPtr hWnd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x100)]
        public string appname;
        public int errdisp;
        public int available;
        public int key;
        public FUNC_INFO funcinfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
        public int[] rsv;
    }

    /// <summary>
    /// Passed by reference through the PGDF_OPEN overload. The embedded TYPE_INFO's pFuncInfo is a
    /// raw pointer that the marshaler does not follow.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PGDF_OPEN
    {
        public IntPtr hWnd;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x100)]
        public string appname;
        public int errdisp;
        public int key;
        public int pixel_zoom_in;
        public int pixel_zoom_out;
        public int max_zoom;
        public int min_zoom;
        public int max_bin_zoom;
        public int min_bin_zoom;
        public TYPE_INFO typeinfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
        public int[] rsv;
    }

    /// <summary>
    /// pFileInfo, disablefile and enumfile are raw pointers, and only their values are copied. Any
    /// data they refer to must be allocated and kept alive by the caller for the duration of the
    /// call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SAVE_FILE
    {
        public int mode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string filename;
        public int num;
        public IntPtr pFileInfo;
        public int enable_func;
        public int enable_seq;
        public FUNC_INFO funcinfo;
        public SEQ_INFO seqinfo;
        public int over_write;
        public int disable_num;
        public IntPtr disablefile;
        public int result_num;
        public IntPtr enumfile;
        public int pdf_compflg;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
        public int[] rsv;
    }

    /// <summary>
    /// Nested by value in SAVE_FILE and TYPE_INFO, with four ints followed by 16 reserved ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SEQ_INFO
    {
        public int save_seq;
        public int keta;
        public int start_num;
        public int increment;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
        public int[] rsv;
    }

    /// <summary>
    /// The 8-int rsv1 and rsv2 arrays sit on either side of result, so both must have 8 elements.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SUP_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string filename;
        public int lead_id;
        public int type_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] rsv1;
        public int result;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] rsv2;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TYPE_INFO
    {
        public int mode;
        public int num;
        public int id;
        public IntPtr pFuncInfo;
        public SEQ_INFO seqinfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
        public int[] rsv;
    }

    /// <summary>
    /// Four int version parts followed by 16 reserved ints. It is passed through the VER_INFO
    /// overload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VER_INFO
    {
        public int ver1;
        public int ver2;
        public int ver3;
        public int ver4;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x10)]
        public int[] rsv;
    }

    /// <summary>
    /// Codes fall into three bands: invalid-argument codes from 0x3E9 (1001), operation failures
    /// from 0x5DD (1501), and messages from 0x7D1 (2001).
    /// </summary>
    public enum eFuncErrCode
    {
        PGDF_ERR_INVALID_KEY = 0x3e9,
        PGDF_ERR_INVALID_APPLICATION_NAME = 0x3ea,
        PGDF_ERR_INVALID_ERROR_DISPLAY = 0x3eb,
        PGDF_ERR_INVALID_VALUE = 0x3ec,
        PGDF_ERR_INVALID_FUNCTION = 0x3ed,
        PGDF_ERR_INVALID_BMP = 0x3ee,
        PGDF_ERR_GET_PATH = 0x5dd,
        PGDF_ERR_GET_VERSION = 0x5de,
        PGDF_ERR_GET_FILEINFO = 0x5df,
        PGDF_ERR_OPEN_FILE = 0x5e0,
        PGDF_ERR_READ_FILE = 0x5e1,
        PGDF_ERR_SAVE_FILE = 0x5e2,
        PGDF_ERR_GET_MEMORY = 0x5e3,
        PGDF_ERR_LOCK_MEMORY = 0x5e4,
        PGDF_ERR_CHECK_SUPPORTED = 0x5e5,
        PGDF_ERR_DISPLAY_DIALOG = 0x5e6,
        PGDF_ERR_TRANSERATE_DIB = 0x5e7,
        PGDF_ERR_GET_DIB = 0x5e8,
        PGDF_ERR_MAKE_DIB = 0x5e9,
        PGDF_ERR_ROTATE_DIB = 0x5ea,
        PGDF_ERR_REVERSE_DIB = 0x5eb,
        PGDF_ERR_FLIP_DIB = 0x5ec,
        PGDF_ERR_INVERT_DIB = 0x5ed,
        PGDF_ERR_SCALE_DOWN_DIB = 0x5ee,
        PGDF_ERR_SWEEP = 0x5ef,
        PGDF_ERR_DESKEW = 0x5f0,
        PGDF_ERR_NO_SUPPORTED = 0x5f1,
        PGDF_ERR_LOAD_DLL = 0x5f2,
        PGDF_ERR_GET_MOFINFO = 0x5f3,
        PGDF_ERR_MAKE_MOF = 0x5f4,
        PGDF_ERR_GET_FOLDER = 0x5f5,
        PGDF_ERR_MAKE_FOLDER = 0x5f6,
        PGDF_ERR_CANCELED = 0x5f7,
        PGDF_ERR_HALFTONE_DIB = 0x5f8,
        PGDF_ERR_TRIM_DIB = 0x5f9,
        PGDF_ERR_CREATE_DIB = 0x5fa,
        PGDF_ERR_COMBINE_DIB = 0x5fb,
        PGDF_ERR_NO_FILE = 0x5fc,
        PGDF_ERR_GET_REGKEY = 0x5fd,
        PGDF_ERR_GET_FILEINFO2 = 0x5fe,
        PGDF_ERR_GET_FILEDATA = 0x5ff,
        PGDF_ERR_SAVE_FILE2 = 0x600,
        PGDF_ERR_PAGE_MERGE = 0x601,
        /// <summary>
        /// Members without an explicit value continue from the previous one, giving
        /// PAGE_MERGE_INFOS_FREE = 0x602, PAGE_MERGE_OPEN = 0x603 and SAVE_FILE_EX = 0x604.
        /// </summary>
        PGDF_ERR_PAGE_MERGE_INFOS_FREE,
        PGDF_ERR_PAGE_MERGE_OPEN,
        PGDF_ERR_SAVE_FILE_EX,
        PGDF_MSG_OVER_WRITE = 0x7d1,
        /// <summary>
        /// In the same way, CHECK_WRITE is 0x7D2 and so on through CHECK_SEQ_HTML at 0x7D6.
        /// </summary>
        PGDF_MSG_CHECK_WRITE,
        PGDF_MSG_CHECK_SEQ_INCREMENT,
        PGDF_MSG_CHECK_SEQ_START,
        PGDF_MSG_CHECK_SEQ_INCREMENT2,
        PGDF_MSG_CHECK_SEQ_HTML
    }

    /// <summary>
    /// Contiguous operation ids 1 to 28, passed as func_id. Each value must equal the id the DLL
    /// expects, so the members must not be renumbered.
    /// </summary>
    public enum eFuncId
    {
        PGDF_DLL_OPEN = 1,
        PGDF_DLL_CLOSE = 2,
        PGDF_GET_VERSION = 3,
        PGDF_GET_ERROR_CODE = 4,
        PGDF_PARAMETER = 5,
        PGDF_SELECT_FILE = 6,
        PGDF_SELECT_FILETYPE = 7,
        PGDF_SAVE_FILE = 8,
        PGDF_GET_DIB = 9,
        PGDF_GET_FILEINFO = 10,
        PGDF_MAKE_DIB = 11,
        PGDF_GET_MOF_CONTENTS = 12,
        PGDF_CHECK_WHITE = 13,
        PGDF_MARGE_DEVIDE = 14,
        PGDF_SELECT_SAVE = 15,
        PGDF_DIRECT_PARAM = 16,
        PGDF_GET_FILEINFO2 = 17,
        PGDF_GET_FILEDATA = 18,
        PGDF_SAVE_FILE2 = 19,
        PGDF_GET_PDFFILEINFO = 20,
        PGDF_CHECK_SUPPORTED = 21,
        PGDF_PAGE_MERGE = 22,
        PGDF_PAGE_MERGE_INFOS_FREE = 23,
        PGDF_PAGE_MERGE_OPEN = 24,
        PGDF_SAVE_FILE_EX = 25,
        PGDF_PAGE_CONV_CHECK = 26,
        PGDF_PAGE_CONV = 27,
        PGDF_GET_FILEINFO3 = 28
    }
}
}
