/*
 * Imports a permission query from CSECUPDF.dll and adds a bit test for the flags it returns.
 */
using System;
using System.Runtime.InteropServices;

namespace TELDANEX.Raku2.Core.PdfLib
{
    internal class Rk2PdfNaCsecupdf
    {
        [DllImport("CSECUPDF.dll", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SecurityGetPermitValue(String pszPdfFilePath);

        public static bool CutOutBitFlag(int flags, int bitPos)
        {
            // bitPos is 1-based: bitPos 3 tests mask 4, so flags 5 gives true.
            return ((flags & (1 << (bitPos - 1))) > 0);
        }
    }
}
