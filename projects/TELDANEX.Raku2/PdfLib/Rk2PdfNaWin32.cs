/*
 * Gathers Win32 declarations from kernel32, user32, gdi32 and winspool with the BMP header
 * structures, plus small helpers for building a BMP in a byte array. The helpers write a
 * BITMAPFILEHEADER or BITMAPINFOHEADER at a given offset by raw pointer. They also copy bytes from
 * managed arrays or from native memory. In the standard file layout the file header sits at 0 and
 * the info header at 14.
 */
using System;
using System.Runtime.InteropServices;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>
    /// Win32 API の宣言 (DIB のメモリ操作、画面DPI、ブロードキャスト) と BMP ヘッダ構造体
    /// </summary>
    internal class Rk2PdfNaWin32
    {
        /// <summary>
        /// GetDeviceCaps indexes for pixels per logical inch, horizontally and vertically.
        /// </summary>
        public const int LOGPIXELSX = 88;
        public const int LOGPIXELSY = 90;

        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
        }

        /// <summary>
        /// Pack = 2 keeps the 14-byte on-disk size (2+4+2+2+4); default packing would pad after
        /// bfType and make it 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct BITMAPFILEHEADER
        {
            public ushort bfType;
            public uint bfSize;
            public ushort bfReserved1;
            public ushort bfReserved2;
            public uint bfOffBits;
        }

        /// <summary>
        /// 40 bytes with natural layout, the size biSize holds for this header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFOHEADER
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RGBQUAD
        {
            public byte rgbBlue;
            public byte rgbGreen;
            public byte rgbRed;
            public byte rgbReserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalAlloc(uint uFlags, int dwBytes);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalFree(IntPtr hMem);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalLock(IntPtr hMem);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GlobalUnlock(IntPtr hMem);
        [DllImport("kernel32.dll")]
        public static extern void RtlMoveMemory(IntPtr dest, IntPtr src, int size);
        /// <summary>
        /// Returns the needed length, including the terminator, when lpszShortPath is too small,
        /// and 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetShortPathName(string lpszLongPath, System.Text.StringBuilder lpszShortPath, int cchBuffer);
        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam,
            SendMessageTimeoutFlags fuFlags, uint uTimeout, out UIntPtr lpdwResult);

        /// <summary>COLORREF (0x00BBGGRR) を作る</summary>
        public static uint RGB(byte r, byte g, byte b)
        {
            // Red lands in the low byte: r 0x12, g 0x34 and b 0x56 give 0x00563412.
            return (uint)(r | (g << 8) | (b << 16));
        }

        /// <summary>BITMAPFILEHEADER をバイト列の指定位置に書き込む</summary>
        public static unsafe void UnsafeBfhToDim(BITMAPFILEHEADER bfh, byte[] dst, int offset)
        {
            // The structure's bytes are copied straight into dst starting at dst[offset]: 14 bytes
            // here, 40 for the info header below.
            fixed (byte* p = &dst[offset])
            {
                *(BITMAPFILEHEADER*)p = bfh;
            }
        }

        /// <summary>BITMAPINFOHEADER をバイト列の指定位置に書き込む</summary>
        public static unsafe void UnsafeBihToDim(BITMAPINFOHEADER bih, byte[] dst, int offset)
        {
            fixed (byte* p = &dst[offset])
            {
                *(BITMAPINFOHEADER*)p = bih;
            }
        }

        public static void UnsafeCopy(byte[] src, int srcIndex, byte[] dst, int dstIndex, int count)
        {
            // Indexes and count are in bytes; Buffer.BlockCopy throws ArgumentException when a
            // range runs past either array.
            Buffer.BlockCopy(src, srcIndex, dst, dstIndex, count);
        }

        public static void UnsafeCopy(IntPtr src, int srcIndex, byte[] dst, int dstIndex, int count)
        {
            // Reads count bytes starting srcIndex bytes past src; the native side has no length,
            // so the caller must know that many bytes are readable there.
            Marshal.Copy(src + srcIndex, dst, dstIndex, count);
        }
    }

    /// <summary>既定のプリンタの変更 (winspool)</summary>
    internal class Rk2PdfNaWin32Printer
    {
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetDefaultPrinterW(string pszPrinter);
    }
}
