/*
 * Gives managed, sequential layouts of the structures that the CIPFile.dll page loader fills. The
 * pointer fields refer to native buffers that are read separately, as Rk2PdfSerchText does with
 * pbyTxt.
 */
using System;
using System.Runtime.InteropServices;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>
    /// PDF読込エンジン (Rk2PdfNaCipfile) とやり取りする構造体
    /// </summary>
    internal class Rk2PdfNaHeaders
    {
        /// <summary>ページのイメージ (DIB) と PDF ページ情報</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PDF_PAGE_IMG
        {
            public int nWidth;
            public int nHeight;
            public double nXReso;
            public double nYReso;
            public int nDepth;
            public int nBPL;
            public int nSize;
            public int clrMapSize;
            /// <summary>
            /// 1024 bytes is room for 256 four-byte RGBQUAD palette entries.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] colorMap;
            public IntPtr pbyImg;
            public IntPtr hPdfImgInfos;
            public int iPdfImgInfosCount;
            public int iPdfType;
            public int iJpegMode;
            public double pageWidth;
            public double pageHeight;
        }

        /// <summary>ページのテキスト (PDF_TXT の配列)</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PDF_PAGE_TXT
        {
            public int nSize;
            public IntPtr pbyTxt;
        }

        /// <summary>1文字分のテキストと位置</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PDF_TXT
        {
            public int posX;
            public int posY;
            public int width;
            public int height;
            /// <summary>
            /// An inline buffer of 4 UTF-16 units including the terminator, so one entry holds up
            /// to 3 characters. The structure takes 24 bytes, the step Rk2PdfSerchText uses to walk
            /// the array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string text;
        }

        /// <summary>ページに埋め込まれたイメージの情報</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PDF_IMG_INFO
        {
            public int iBitsPerComponent;
            public int iColorSpaceType;
            public int iXDPI;
        }
    }
}
