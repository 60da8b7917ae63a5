/*
 * Tests the export-file list serializer, the stack export, the iOS memo request and response
 * exchange, and the JPG maker, all against files in the temp folder dir. RequestZip builds a zip
 * holding one memo folder whose request.xml names a content path, so the two request tests differ
 * only in that path. The stack export writes into its own Tmpdir, which the test deletes in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dorbetra.Common.Library;
using Dorbetra.Common.Library.Entity;
using Dorbetra.Common.Library.Export;
using Dorbetra.Common.Library.Ios;
using TELDANEX.Raku2.ConvertData;
using Xunit;

namespace Program.Tests
{
    // Dorbetra.Common.Library: XML entities, stack export, iOS memo exchange, JPG maker.
    public class DorbetraTests : TempFolderTests
    {
        // rk_memoData.zip as the iOS app sends it: one request XML per memo, beside its files.
        private string RequestZip(string content)
        {
            // The zipped tree is src/m1/request.xml beside src/m1/docs/a.pdf, so a content path
            // like docs/a.pdf is resolved from the memo's own folder.
            string src = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(src, "m1", "docs"));
            File.WriteAllText(Path.Combine(src, "m1", "docs", "a.pdf"), "%PDF-1.4");
            // The request names device ipad and one memo m1 of type file. The content is spliced
            // into the XML unescaped, so callers pass a plain path.
            File.WriteAllText(Path.Combine(src, "m1", "request.xml"),
                "<root><dataformat version=\"1\" patch=\"2\"/><application id=\"app\" version=\"1.0\"/><device id=\"ipad\"/>"
                + "<memo type=\"file\" id=\"m1\"><content type=\"pdf\">" + content + "</content></memo></root>");
            string zip = Path.Combine(dir, "rk_memoData.zip");
            // The whole src tree goes into rk_memoData.zip in dir.
            DotNetZip.Zip(src, null, zip, null, null);
            return zip;
        }

        [Fact]
        public void ExportFilesListSurvivesSerializeAndDeserialize()
        {
            XmlExportFiles files = new XmlExportFiles();
            files.Files.Paths = new[] { "a.jpg", "b.rtf" };
            string path = Path.Combine(dir, "OutputFiles.xml");
            EntityExportFilesSerializer serializer = new EntityExportFilesSerializer();

            // Round trip through one file: Serialize writes to path, and Deserialize fills read
            // through its out parameter.
            serializer.Serialize(files, path);
            XmlExportFiles read;
            serializer.Deserialize(out read, path);

            Assert.Equal(new[] { "a.jpg", "b.rtf" }, read.Files.Paths);
        }

        [Fact]
        public void StackExportWritesTheMemoAndTheFileList()
        {
            ExportStackFiles export = new ExportStackFiles();
            // Called before Export so the export has a folder; the finally deletes Tmpdir together
            // with what was written there.
            export.SetExportFolderPath();
            try
            {
                ContainerItem memo = new ContainerItemFactory().Create(ContainerItemFactory.FileType.Rtf, "memo text");
                export.Export(new List<ContainerItem> { memo });

                Assert.True(export.IsPathValid);
                // The name is today's date as yyyyMMdd plus a two-digit sequence, so the first
                // item of a run becomes yyyyMMdd_01.rtf.
                Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + "_01.rtf", Path.GetFileName(memo.ExportFilePath));
                Assert.Equal("memo text", File.ReadAllText(memo.ExportFilePath));
                XmlExportFiles list;
                // The list file at export.FilePath holds each item's full export path.
                new EntityExportFilesSerializer().Deserialize(out list, export.FilePath);
                Assert.Equal(new[] { memo.ExportFilePath }, list.Files.Paths);
            }
            finally
            {
                Directory.Delete(export.Tmpdir, true);
            }
        }

        [Fact]
        public void IosFileRequestIsUnzippedAndItsFileHandedOver()
        {
            RequestIosMemos requests = new RequestIosMemos(RequestZip("docs/a.pdf"));
            string output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;

            // ToFiles resolves the memo's content and copies the file flat into output, so
            // docs/a.pdf lands as output/a.pdf.
            requests.ToFiles(output);

            Assert.Equal("ipad", requests.DeviceId);
            RequestIosMemo memo = requests.Memos.Single();
            Assert.Equal("m1", memo.MemoId);
            Assert.Equal(ResponseMemoContent.ResultTypes.Success, memo.Result);
            Assert.Equal("%PDF-1.4", File.ReadAllText(Path.Combine(output, "a.pdf")));
        }

        [Fact]
        public void IosRequestPathOutsideItsDirectoryFailsThatMemo()
        {
            // ../../outside.pdf climbs above the memo's folder. That memo ends Failed with an
            // InvalidXmlException, and nothing is copied.
            RequestIosMemos requests = new RequestIosMemos(RequestZip("../../outside.pdf"));
            string output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;

            requests.ToFiles(output);

            RequestIosMemo memo = requests.Memos.Single();
            Assert.Equal(ResponseMemoContent.ResultTypes.Failed, memo.Result);
            Assert.IsType<InvalidXmlException>(memo.LastException);
            Assert.Empty(Directory.GetFiles(output));
        }

        [Fact]
        public void IosResponseIsZippedXmlWithEachMemoResult()
        {
            ResponseIosMemo response = new ResponseIosMemo { DeviceId = "ipad" };
            response.Memos.Add(new ResponseMemoContent { MemoId = "m1", Result = ResponseMemoContent.ResultTypes.Success });
            response.Memos.Add(new ResponseMemoContent { MemoId = "m2", Result = ResponseMemoContent.ResultTypes.Failed });

            // Serialize returns a zip path. Unzipping it gives response.xml with dataformat
            // version 1, the device id, and one memo element per entry with its result in
            // lowercase.
            string zip = response.Serialize(Path.Combine(dir, "response.xml"));
            DotNetZip.Unzip(zip, Path.Combine(dir, "out"), null, null);

            XElement root = XDocument.Load(Path.Combine(dir, "out", "response.xml")).Root;
            Assert.Equal("1", (string)root.Element("dataformat").Attribute("version"));
            Assert.Equal("ipad", (string)root.Element("device").Attribute("id"));
            Assert.Equal(new[] { "m1:success", "m2:failed" },
                root.Element("memos").Elements("memo").Select(m => (string)m.Attribute("id") + ":" + (string)m.Attribute("result")));
        }

        [Fact]
        public void JpgMakerRejectsAFileThatIsNeitherPdfNorJpeg()
        {
            // a.txt is never written, and the test expects the unsupported-file exception rather
            // than a missing-file error.
            Assert.Throws<JpgMakerUnSupportFileException>(() => JpgMaker.MakeJpg(Path.Combine(dir, "a.txt"), dir));
        }
    }
}
