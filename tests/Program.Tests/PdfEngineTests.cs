/*
 * Writes small PDFs as plain text in the test's own folder, so each test sets its page sizes and
 * extra objects itself. It then checks results by page counts, by page sizes read back through
 * Rk2PdfEdit and by the JPEG files written.
 */
using System.Drawing;
using System.IO;
using System.Text;
using Common.Library.Utility;
using TELDANEX.Raku2.Core.PdfLib;
using Xunit;
using PdfUtility = selmeTro.Common.Library.Utility.PdfUtility;

namespace Program.Tests
{
    // The PDF kernel over the engine stand-in (stubs/Rk2PdfEngine), as the program calls it: the viewer's page
    // count (PdfUtility), its page images (PDFUtility.CreateJpgFromSupportPdf), book correction's split and merge
    // (PDFUtility.DivideFile, CombineFiles), the PDF/A check before an edit. The engine is initialised as the program's
    // start does (Rk2PdfEdit.Init) and closed as its end does (Exit).
    public class PdfEngineTests : TempFolderTests
    {
        public PdfEngineTests()
        {
            Rk2PdfEdit.Init();
        }

        public override void Dispose()
        {
            // Exit comes before base.Dispose, so the engine is closed while the folder and its
            // files still exist.
            Rk2PdfEdit.Exit();
            base.Dispose();
        }

        /// <summary>Writes a PDF whose pages have the sizes given (points, width and height in turn), with more objects
        /// and trailer entries.</summary>
        private string MakePdf(string name, string extra, string trailer, params int[] sizes)
        {
            // Object 1 is the catalog and object 2 the page tree, and pages are numbered from 3.
            // Extra objects use 9, which stays clear of the page objects for up to six pages.
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n2 0 obj\n<< /Type /Pages /Kids [");
            // sizes holds width and height pairs, so the page count is sizes.Length / 2. For 200,
            // 300, 400, 250 the Kids list is 3 0 R 4 0 R and Count is 2.
            for (int i = 0; i < sizes.Length / 2; i++)
            {
                pdf.AppendFormat(" {0} 0 R", i + 3);
            }
            pdf.AppendFormat(" ] /Count {0} >>\nendobj\n", sizes.Length / 2);
            for (int i = 0; i < sizes.Length / 2; i++)
            {
                pdf.AppendFormat("{0} 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {1} {2}] >>\nendobj\n", i + 3, sizes[2 * i], sizes[2 * i + 1]);
            }
            // Extra objects go after the pages, and trailer text goes into the trailer dictionary
            // after /Root, as the encrypted case adds /Encrypt 9 0 R.
            pdf.Append(extra).Append("trailer\n<< /Root 1 0 R ").Append(trailer).Append(" >>\n%%EOF\n");
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, pdf.ToString());
            return path;
        }

        [Fact]
        public void Viewer_PageCountAndAPageImageOfItsPageSize()
        {
            // Page 2 is 400 by 250 points, and its JPEG must be 400 by 250 pixels under a
            // MaxImageSize of 2000.
            string pdf = MakePdf("a.pdf", "", "", 200, 300, 400, 250);
            string jpg = Path.Combine(dir, "a_c_2");

            bool isShrink;
            PDFUtility.CreateJpgFromSupportPdf(new PDFUtility.CreateRequestEntity { OpenFilePath = pdf, SaveFilePath = jpg, PageNumber = 2, MaxImageSize = 2000 }, out isShrink);

            Assert.Equal(2, PdfUtility.GetTotalPage(pdf));
            using (Image image = Image.FromFile(jpg))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);
                Assert.Equal(new Size(400, 250), image.Size);
            }
        }

        [Fact]
        public void BookCorrection_SplitsIntoOneFileAPageAndMergesBack()
        {
            // Pages are 200x300, 400x250 and 100x100. Merging the third page and then the first
            // gives page 1 a width of 100 and page 2 a height of 300, so the input order is kept.
            string pdf = MakePdf("book.pdf", "", "", 200, 300, 400, 250, 100, 100);

            string[] pages = PDFUtility.DivideFile(pdf, dir);
            string merged = Path.Combine(dir, "merged.pdf");
            PDFUtility.CombineFiles(new[] { pages[2], pages[0] }, merged);

            Assert.Equal(new[] { 1, 1, 1 }, System.Array.ConvertAll(pages, PdfUtility.GetTotalPage));
            // Split files take the source name plus _div_ and a four-digit page number.
            Assert.Equal(Path.Combine(dir, "book_div_0003.pdf"), pages[2]);
            Assert.Equal(2, PdfUtility.GetTotalPage(merged));
            using (Rk2PdfEdit edit = new Rk2PdfEdit())
            {
                edit.OpenPDF(merged);
                Assert.Equal(100, edit.GetPageInfo(1).Width);
                Assert.Equal(300, edit.GetPageInfo(2).Height);
                edit.ClosePDF();
            }
        }

        [Fact]
        public void BookCorrection_APageSplitFromAScanKeepsItsImage()
        {
            // its page again, with a 300 dpi image (a later definition, as an update of the file writes it)
            string pdf = MakePdf("scan.pdf", "3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 144 216] /Resources << /XObject << /Im0 9 0 R >> >> >>\nendobj\n"
                + "9 0 obj\n<< /Type /XObject /Subtype /Image /Width 600 /Height 900 /ColorSpace /DeviceRGB /BitsPerComponent 8 /Length 0 >>\nstream\n\nendstream\nendobj\n", "", 144, 216);

            // The extra object 3 redefines the page as 144 by 216 points with a 600 by 900 pixel
            // image. The JPEG must be 600 by 900, following the image's pixels, not the point
            // size.
            string page = PDFUtility.DivideFile(pdf, dir)[0];
            PDFUtility.CreateRequestEntity request = new PDFUtility.CreateRequestEntity { OpenFilePath = page, SaveFilePath = Path.Combine(dir, "scan_div_0001_correct.jpg"), PageNumber = 1 };
            PDFUtility.CreateImageFromSupportPdf(request);

            using (Image image = Image.FromFile(request.SaveFilePath))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);
                Assert.Equal(new Size(600, 900), image.Size);
            }
        }

        [Fact]
        public void EditWarning_TellsPdfAFromOtherPdf()
        {
            // The pdfaid:part entry in the metadata stream is what separates this file from b.pdf.
            string pdfA = MakePdf("a.pdf", "9 0 obj\n<< /Type /Metadata >>\nstream\n<pdfaid:part>2</pdfaid:part>\nendstream\nendobj\n", "", 100, 100);

            Assert.True(PdfUtility.IsPDFAFormat(pdfA));
            Assert.False(PdfUtility.IsPDFAFormat(MakePdf("b.pdf", "", "", 100, 100)));
        }

        [Fact]
        public void Import_SupportedPdfAndTheOpenPasswordOfAnEncryptedOne()
        {
            string plain = MakePdf("a.pdf", "", "", 100, 100);
            // Only the /Encrypt trailer entry and its object 9 separate b.pdf from a.pdf.
            string locked = MakePdf("b.pdf", "9 0 obj\n<< /Filter /Standard /V 1 /R 2 /P -4 >>\nendobj\n", "/Encrypt 9 0 R", 100, 100);

            Assert.True(PdfUtility.CheckSupportPDF(plain));
            Assert.False(PDFUtility.IsPasswordPdf(plain));
            Assert.True(PDFUtility.IsPasswordPdf(locked));
        }

        [Fact]
        public void FileThatIsNoPdf_FailsAsUnsupported()
        {
            string file = Path.Combine(dir, "note.pdf");
            File.WriteAllText(file, "not a PDF");

            // Plain text under a .pdf name makes DivideFile throw with UnSupportPDF.
            Rk2PdfEditException e = Assert.Throws<Rk2PdfEditException>(() => PDFUtility.DivideFile(file, dir));
            Assert.Equal(Rk2PdfEditException.PdfEdtError.UnSupportPDF, e.ErrorDetail);
        }
    }
}
