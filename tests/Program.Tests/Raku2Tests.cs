/*
 * Each test works in a fresh temp folder and checks outputs or the error detail of the exception
 * thrown.
 */
using System;
using System.IO;
using Microsoft.Win32;
using TELDANEX.Raku2.ConvertData;
using TELDANEX.Raku2.Core.PdfLib;
using TELDANEX.Raku2.ProductInfo;
using Xunit;

namespace Program.Tests
{
    // TELDANEX.Raku2: zip, binder password, product type, PDF kernel checks.
    public class Raku2Tests : TempFolderTests
    {
        [Fact]
        public void ZipAndUnzipOfAFolderKeepsNamesAndContents()
        {
            string src = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
            // A subfolder and a Japanese file name check that nested paths and non-ASCII names
            // survive Zip followed by Unzip.
            File.WriteAllText(Path.Combine(src, "sub", "メモ.txt"), "beta");
            string zip = Path.Combine(dir, "out.zip");

            // Zip takes either a source folder or a list of files. With the folder and no
            // password, Unzip rebuilds the same tree under dst.
            DotNetZip.Zip(src, null, zip, null, null);
            DotNetZip.Unzip(zip, Path.Combine(dir, "dst"), null, null);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "dst", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(dir, "dst", "sub", "メモ.txt")));
        }

        [Fact]
        public void PasswordZipOpensOnlyWithThePassword()
        {
            string file = Path.Combine(dir, "a.txt");
            File.WriteAllText(file, "alpha");
            string zip = Path.Combine(dir, "p.zip");

            DotNetZip.Zip(null, new[] { file }, zip, "pw", null);

            // A wrong password must throw, with any exception type; the right password then
            // extracts a.txt into a separate folder, y.
            Assert.ThrowsAny<Exception>(() => DotNetZip.Unzip(zip, Path.Combine(dir, "x"), "wrong", null));
            DotNetZip.Unzip(zip, Path.Combine(dir, "y"), "pw", null);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "y", "a.txt")));
        }

        [Fact]
        public void BinderPasswordIsRsaEncryptedWithRandomPadding()
        {
            string once = EncryptClass.EncryptBinderPassword("secret");

            // The 128 bytes of output match the size of a 1024-bit RSA key. A second call giving
            // different text shows random padding, and an empty password gives an empty string
            // rather than ciphertext.
            Assert.Equal(128, Convert.FromBase64String(once).Length);
            Assert.NotEqual(once, EncryptClass.EncryptBinderPassword("secret"));
            Assert.Equal(string.Empty, EncryptClass.EncryptBinderPassword(""));
        }

        [Fact]
        public void ProductTypeWithoutRegistryEntryIsAnInvalidEnvironment()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELDANEX\MagicDesktop"))
            {
                if (key != null) return; // the product is installed on this machine
            }
            Rk2ProductTypeException e = Assert.Throws<Rk2ProductTypeException>(
                () => Rk2ProductType.GetProductType(Rk2ProductType.ProductName.MagicDesktop));
            Assert.Equal(Rk2ProductTypeException.ProdoctTypeError.InvalidEnvironment, e.ErrorDetail);
        }

        [Fact]
        public void OpeningAMissingPdfFailsBeforeTheEngine()
        {
            using (Rk2PdfEdit pdf = new Rk2PdfEdit())
            {
                Rk2PdfEditException e = Assert.Throws<Rk2PdfEditException>(() => pdf.OpenPDF(Path.Combine(dir, "none.pdf")));
                // A missing file is reported as FailedTempDir, not as an unsupported PDF.
                Assert.Equal(Rk2PdfEditException.PdfEdtError.FailedTempDir, e.ErrorDetail);
            }
        }

        [Fact]
        public void NonPdfFileIsNotSearchable()
        {
            string file = Path.Combine(dir, "a.txt");
            File.WriteAllText(file, "text");

            // For a text file and page 1 the check returns false rather than throwing.
            Assert.False(new Rk2PdfEdit().CheckIsSearchablePDF(file, 1));
        }
    }
}
