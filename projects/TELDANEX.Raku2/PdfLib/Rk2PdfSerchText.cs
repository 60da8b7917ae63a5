/*
 * Finds a keyword in a page's text and turns each match into a bounding rectangle. The native
 * PDF_TXT array is first expanded into one entry per character of text, so that index i in text
 * and in that list agree. Each case-insensitive match then unions the boxes of its characters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>
    /// ページのテキスト (PDF_TXT の配列) からキーワードの位置を求める
    /// </summary>
    internal class Rk2PdfSerchText
    {
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        public struct HIGHLIGHTINFO
        {
            public RECT HighLightRect;
        }

        /// <summary>
        /// text (pbyTxt の文字を連結した文字列) 中の keyWord の出現ごとに、その文字を囲む矩形を highLights に追加する
        /// </summary>
        public void GetHighLightArray(string text, IntPtr pbyTxt, string keyWord, List<HIGHLIGHTINFO> highLights)
        {
            // An empty keyWord must stop here: IndexOf of an empty string returns the start index,
            // so the search loop would not advance.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(keyWord) || pbyTxt == IntPtr.Zero)
            {
                return;
            }

            // 文字位置 → PDF_TXT の並び
            List<Rk2PdfNaHeaders.PDF_TXT> chars = new List<Rk2PdfNaHeaders.PDF_TXT>(text.Length);
            int size = Marshal.SizeOf(typeof(Rk2PdfNaHeaders.PDF_TXT));
            IntPtr p = pbyTxt;
            // A record whose text has n characters is added n times, and one with empty text adds
            // nothing but is still stepped over. For text "abc" from records "ab" and "c", the
            // list is r0, r0, r1. The native array must cover text.Length characters.
            while (chars.Count < text.Length)
            {
                Rk2PdfNaHeaders.PDF_TXT txt = (Rk2PdfNaHeaders.PDF_TXT)Marshal.PtrToStructure(p, typeof(Rk2PdfNaHeaders.PDF_TXT));
                int len = string.IsNullOrEmpty(txt.text) ? 0 : txt.text.Length;
                for (int i = 0; i < len && chars.Count < text.Length; i++)
                {
                    chars.Add(txt);
                }
                p += size;
            }

            int index = text.IndexOf(keyWord, StringComparison.CurrentCultureIgnoreCase);
            while (index >= 0)
            {
                RECT rect = new RECT();
                rect.left = int.MaxValue;
                rect.top = int.MaxValue;
                rect.right = int.MinValue;
                rect.bottom = int.MinValue;
                for (int i = index; i < index + keyWord.Length; i++)
                {
                    Rk2PdfNaHeaders.PDF_TXT txt = chars[i];
                    rect.left = Math.Min(rect.left, txt.posX);
                    rect.top = Math.Min(rect.top, txt.posY);
                    rect.right = Math.Max(rect.right, txt.posX + txt.width);
                    rect.bottom = Math.Max(rect.bottom, txt.posY + txt.height);
                }
                HIGHLIGHTINFO info = new HIGHLIGHTINFO();
                info.HighLightRect = rect;
                highLights.Add(info);

                // The next search starts after the whole match, so overlapping matches are not
                // reported: "aa" in "aaa" gives one rectangle.
                index = text.IndexOf(keyWord, index + keyWord.Length, StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }
}
