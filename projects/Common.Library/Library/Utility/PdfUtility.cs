/*
 * Answers questions about PDF files: the page count, whether the extension is .pdf, whether
 * Rk2PdfEdit classes the file as PDF/A, and whether the engine supports it. Each method that opens
 * a file creates its own Rk2PdfEdit, calls ClosePDF in a finally block and disposes the engine, so
 * calls share no engine state.
 */
namespace selmeTro.Common.Library.Utility
{
    using System;
    using System.IO;
    using TELDANEX.Raku2.Core.PdfLib;

    /// <summary>
    /// PDF の判定・情報取得（PDF エンジン Rk2PdfEdit を使う）
    /// </summary>
    public static class PdfUtility
    {
        /// <summary>Rk2PdfEdit.Rk2PdfCheckPdfFormat の PDF/A の判定値（Rk2PdfGenerateInfo.TargetPdfType の 2 = PDF/A）</summary>
        private const uint PdfTypePdfA = 2;

        /// <summary>
        /// 総ページ数を取得する
        /// </summary>
        public static int GetTotalPage(string filepath)
        {
            using (Rk2PdfEdit pdfEdit = new Rk2PdfEdit())
            {
                pdfEdit.OpenPDF(filepath);
                // The try starts after OpenPDF, so ClosePDF runs only once opening has succeeded;
                // an opening failure reaches the caller after disposal.
                try
                {
                    return pdfEdit.GetFileInfo().TotalPage;
                }
                finally
                {
                    pdfEdit.ClosePDF();
                }
            }
        }

        /// <summary>
        /// 拡張子が PDF かどうか
        /// </summary>
        public static bool IsPdf(string filepath)
        {
            // Checks only the extension, ignoring case: "a.PDF" gives true and "a.pdf.txt" gives
            // false, and the file is never read.
            return string.Equals(Path.GetExtension(filepath), ".pdf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// PDF/A 形式かどうか
        /// </summary>
        public static bool IsPDFAFormat(string filepath)
        {
            return Rk2PdfEdit.Rk2PdfCheckPdfFormat(filepath) == PdfTypePdfA;
        }

        /// <summary>
        /// PDF エンジンが表示・編集をサポートしている PDF かどうか（PDF でない、開けない場合は false）
        /// </summary>
        public static bool CheckSupportPDF(string filepath)
        {
            // Files without a .pdf extension return false before any engine is created.
            if (!IsPdf(filepath))
            {
                return false;
            }

            using (Rk2PdfEdit pdfEdit = new Rk2PdfEdit())
            {
                try
                {
                    pdfEdit.OpenPDF(filepath);
                }
                catch (Rk2PdfEditException)
                {
                    // Only Rk2PdfEditException becomes false here; any other exception from
                    // OpenPDF reaches the caller.
                    return false;
                }

                try
                {
                    return pdfEdit.CheckSupportPDF();
                }
                finally
                {
                    pdfEdit.ClosePDF();
                }
            }
        }
    }
}
