/*
 * Writes a one-page PDF by hand. Dot positions are scaled to points and flipped to a bottom-left
 * origin. Each text run becomes a hex string of UTF-16 code units inside a single text object.
 * Seven numbered objects are then written, followed by a cross-reference table of their byte
 * offsets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>
    /// 文字だけの1ページのPDFを作る (既存ページとの重ね合わせ用)。
    /// フォントは埋め込まず、言語に合った CJK 定義済み CMap (UCS-2) で参照する。
    /// </summary>
    internal class Rk2PdfAddText
    {
        /// <param name="outputFileName">出力PDF</param>
        /// <param name="pageHeight">ページの高さ (ドット)</param>
        /// <param name="pageWidth">ページの幅 (ドット)</param>
        /// <param name="dpiX">横方向の解像度 (72 ならポイント)</param>
        /// <param name="dpiY">縦方向の解像度</param>
        /// <param name="language">テキストの言語 (フォントの文字集合を決める)</param>
        /// <param name="fontName">フォント名</param>
        /// <param name="fontSize">文字の大きさ (ポイント)。0 以下なら各文字の高さ</param>
        /// <param name="texts">1文字ずつの位置 (左上原点、ドット)</param>
        /// <param name="isInvisible">透明テキスト (OCR の検索用) にする</param>
        public void CreateTextPdf(string outputFileName, int pageHeight, int pageWidth, int dpiX, int dpiY,
            Rk2PdfGenerateInfo.Rk2PdfOcrLanguage language, string fontName, int fontSize,
            List<Rk2PdfNaHeaders.PDF_TXT> texts, bool isInvisible)
        {
            // Points per dot: at 300 dpi sx is 0.24, so posX 600 becomes 144 pt.
            double sx = 72.0 / dpiX;
            double sy = 72.0 / dpiY;
            // Page height in points, needed to flip y because PDF places the origin at the
            // bottom-left.
            double height = pageHeight * sy;
            // Japanese settings are the default. Only simplified Chinese, traditional Chinese and
            // Korean override them.
            string ordering = "Japan1", cmap = "UniJIS-UCS2-H";
            switch (language)
            {
                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangChineseSimplified:
                    ordering = "GB1"; cmap = "UniGB-UCS2-H"; break;
                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangChineseTraditional:
                    ordering = "CNS1"; cmap = "UniCNS-UCS2-H"; break;
                case Rk2PdfGenerateInfo.Rk2PdfOcrLanguage.OcrLangKorean:
                    ordering = "Korea1"; cmap = "UniKS-UCS2-H"; break;
            }
            // Spaces are removed because a space would end the PDF name token.
            string baseFont = string.IsNullOrEmpty(fontName) ? "MS-Gothic" : fontName.Replace(" ", "");

            StringBuilder content = new StringBuilder();
            // Rendering mode 3 draws nothing but keeps the text in the page, while 0 fills
            // normally. The mode is set once for the whole block.
            content.Append("BT\n").Append(isInvisible ? "3" : "0").Append(" Tr\n");
            foreach (Rk2PdfNaHeaders.PDF_TXT txt in texts)
            {
                if (string.IsNullOrEmpty(txt.text))
                {
                    continue;
                }
                // The size is fixed when fontSize is positive; otherwise it is the character's
                // height in points.
                double size = fontSize > 0 ? fontSize : txt.height * sy;
                double x = txt.posX * sx;
                // Baseline y: with a 3508-dot page at 300 dpi (841.92 pt), posY 300 and size 12, y
                // = 841.92 - 72 - 12 = 757.92.
                double y = height - txt.posY * sy - size;
                // Invariant culture keeps '.' as the decimal point, and 0.## keeps at most two
                // decimals, e.g. 757.92.
                content.AppendFormat(CultureInfo.InvariantCulture, "/F1 {0:0.##} Tf 1 0 0 1 {1:0.##} {2:0.##} Tm <", size, x, y);
                foreach (char c in txt.text)
                {
                    // Each UTF-16 code unit becomes four hex digits, matching the two-byte codes
                    // of the UCS-2 CMap. For example, U+3042 is written 3042.
                    content.Append(((int)c).ToString("X4"));
                }
                content.Append("> Tj\n");
            }
            content.Append("ET\n");
            // All content is ASCII, so the byte count equals the character count used for /Length.
            byte[] stream = Encoding.ASCII.GetBytes(content.ToString());

            // Index i is object i+1, and the references 2 0 R to 7 0 R depend on this order. The
            // null at index 3 marks object 4, the content stream, which is written from the stream
            // bytes.
            string[] objects = new string[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                string.Format(CultureInfo.InvariantCulture,
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                    pageWidth * sx, height),
                null,
                string.Format("<< /Type /Font /Subtype /Type0 /BaseFont /{0} /Encoding /{1} /DescendantFonts [6 0 R] >>", baseFont, cmap),
                string.Format("<< /Type /Font /Subtype /CIDFontType0 /BaseFont /{0} /CIDSystemInfo << /Registry (Adobe) /Ordering ({1}) /Supplement 2 >> /FontDescriptor 7 0 R /DW 1000 >>", baseFont, ordering),
                string.Format("<< /Type /FontDescriptor /FontName /{0} /Flags 4 /FontBBox [0 -141 1000 859] /ItalicAngle 0 /Ascent 859 /Descent -141 /CapHeight 769 /StemV 80 >>", baseFont),
            };

            using (FileStream fs = new FileStream(outputFileName, FileMode.Create, FileAccess.Write))
            {
                long[] offsets = new long[objects.Length];
                Write(fs, "%PDF-1.4\n");
                for (int i = 0; i < objects.Length; i++)
                {
                    // Records the offset of each object's start, which the cross-reference table
                    // needs.
                    offsets[i] = fs.Position;
                    if (objects[i] == null)
                    {
                        Write(fs, string.Format("{0} 0 obj\n<< /Length {1} >>\nstream\n", i + 1, stream.Length));
                        fs.Write(stream, 0, stream.Length);
                        Write(fs, "endstream\nendobj\n");
                    }
                    else
                    {
                        Write(fs, string.Format("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]));
                    }
                }
                long xref = fs.Position;
                StringBuilder trailer = new StringBuilder();
                // The count is the number of objects plus the free entry 0. Each entry line is
                // exactly 20 bytes, as the table format requires.
                trailer.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Length + 1);
                foreach (long offset in offsets)
                {
                    trailer.AppendFormat("{0:D10} 00000 n \n", offset);
                }
                // Size 8 covers the seven objects plus entry 0, and startxref points at the xref
                // keyword.
                trailer.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Length + 1, xref);
                Write(fs, trailer.ToString());
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
