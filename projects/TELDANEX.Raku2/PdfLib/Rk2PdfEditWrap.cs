/*
 * Runs single PDF and image edit operations through Rk2PdfEdit. Each static method brackets its
 * work with Rk2PdfEdit.Init and Rk2PdfEdit.Exit in a try/finally, so Exit runs even when the edit
 * throws. Three of the methods then report page geometry through an existing named memory-mapped
 * file. The edit fills Rk2PdfSpreadPageInfo objects, and their width, height and resolution are
 * written as consecutive 4-byte ints from offset 0. The mapping is opened only after Exit, so
 * nothing is written if the edit throws, and OpenExisting throws if no mapping with that name
 * exists.
 */
using System;
using System.Drawing.Imaging;
using TELDANEX.Raku2.Core.PdfLib;
using TELDANEX.Raku2.Core.OcrLib;
using System.IO.MemoryMappedFiles;
using System.Reflection;

namespace TELDANEX.Raku2.Core.PdfLib
{
    public class Rk2PdfEditWrap
    {
        /// <summary>
        /// Divides one page with CreateDevideA3B4PdfPerPage after reading general settings, passing
        /// this assembly's file location. A non-zero result from ReadGenSettings aborts with
        /// FailedConfigFile before any page work, and Exit still runs. OcrLanguage is cast to
        /// Rk2OcrLanguage without a check, so an int outside that enum is passed on unchanged.
        /// </summary>
        public static void CreateDevideA3B4PerPageByOtherProc(string outDir, string tmpBaseDir
            , string filename, int pageNo, int pageIndex, bool IsTurnDivideA3B4, int OcrLanguage)
        {
            String curExePath = Assembly.GetExecutingAssembly().Location;
            Rk2PdfEdit.A3B4page ap = new Rk2PdfEdit.A3B4page();
            ap.fileName = filename; ap.pageNo = pageNo;
            Rk2PdfEdit.GenSettings gs = new Rk2PdfEdit.GenSettings();
            try
            {
                Rk2PdfEdit.Init();
                Rk2PdfEdit rk2PdfEdit = new Rk2PdfEdit();

                if (rk2PdfEdit.ReadGenSettings(curExePath, ref gs) != 0)
                {
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedConfigFile);
                }
                rk2PdfEdit.CreateDevideA3B4PdfPerPage(outDir, tmpBaseDir, ap, pageIndex, IsTurnDivideA3B4, (Rk2OcrLanguage)OcrLanguage, gs);
            }
            finally
            {
                Rk2PdfEdit.Exit();
            }
        }

        /// <summary>
        /// Splits a page at the line from (StartPointX, StartPointY) to (EndPointX, EndPointY) into
        /// saveFile1 and saveFile2, then publishes the result to the mapping named mapFile. Both
        /// flags start false and CreatePdfWithPageDivide updates them by reference before they are
        /// written.
        /// </summary>
        public static void CreatePdfWithPageDivideByOtherProc(string srcImage, int srcPageNo, int StartPointX, int StartPointY
            , int EndPointX, int EndPointY, string saveFile1, string saveFile2, string mapFile)
        {
            Rk2PageDivideInfo dvdInfo = new Rk2PageDivideInfo();
            dvdInfo.StartPointX = StartPointX;
            dvdInfo.StartPointY = StartPointY;
            dvdInfo.EndPointX = EndPointX;
            dvdInfo.EndPointY = EndPointY;

            Rk2PdfSpreadPageInfo newPage1 =new Rk2PdfSpreadPageInfo();
            Rk2PdfSpreadPageInfo newPage2 = new Rk2PdfSpreadPageInfo();
            bool IsTurnDivideA3B4 = false;
            bool IsCutTop = false;

            try
            {
                Rk2PdfEdit.Init();
                Rk2PdfEdit rk2PdfEdit = new Rk2PdfEdit();
                rk2PdfEdit.CreatePdfWithPageDivide(srcImage, srcPageNo, dvdInfo, saveFile1, saveFile2,
                    newPage1, newPage2, ref IsTurnDivideA3B4, ref IsCutTop);
            }
            finally
            {
                Rk2PdfEdit.Exit();
            }

            // map equiv. file param.
            MemoryMappedFile mmFile = MemoryMappedFile.OpenExisting(mapFile);
            MemoryMappedViewAccessor viewAccessor = mmFile.CreateViewAccessor();

            // The mapping layout is as follows. Bytes 0-11 hold page 1's width, height and
            // resolution, and bytes 12-23 hold the same for page 2. Byte 24 holds IsTurnDivideA3B4
            // and byte 25 holds IsCutTop, since sizeof(bool) is 1. That makes 26 bytes, so a
            // smaller mapping makes Write throw.
            int offset = 0;
            viewAccessor.Write(offset, newPage1.PageWidth); offset += sizeof(int);
            viewAccessor.Write(offset, newPage1.PageHeight); offset += sizeof(int);
            viewAccessor.Write(offset, newPage1.Resolution); offset += sizeof(int);
            viewAccessor.Write(offset, newPage2.PageWidth); offset += sizeof(int);
            viewAccessor.Write(offset, newPage2.PageHeight); offset += sizeof(int);
            viewAccessor.Write(offset, newPage2.Resolution); offset += sizeof(int);
            viewAccessor.Write(offset, IsTurnDivideA3B4); offset += sizeof(bool);
            viewAccessor.Write(offset, IsCutTop);
        }
        /// <summary>
        /// Copies one page to outFile without splitting it. It then writes the page's width, height
        /// and resolution as ints at offsets 0, 4 and 8, so the mapping needs at least 12 bytes.
        /// </summary>
        public static void CreatePdfWithNoPageDivideByOtherProc(string srcFile, int pageNo, string outFile, string mapFile)
        {
            Rk2PdfSpreadPageInfo newPage = new Rk2PdfSpreadPageInfo();
            try
            {
                Rk2PdfEdit.Init();
                Rk2PdfEdit rk2PdfEdit = new Rk2PdfEdit();
                rk2PdfEdit.CreatePdfWithNoPageDivide(srcFile, pageNo, outFile, newPage);
            }
            finally
            {
                Rk2PdfEdit.Exit();
            }
            // map equiv. file param.
            MemoryMappedFile mmFile = MemoryMappedFile.OpenExisting(mapFile);
            MemoryMappedViewAccessor viewAccessor = mmFile.CreateViewAccessor();

            int offset = 0;
            viewAccessor.Write(offset, newPage.PageWidth); offset += sizeof(int);
            viewAccessor.Write(offset, newPage.PageHeight); offset += sizeof(int);
            viewAccessor.Write(offset, newPage.Resolution); offset += sizeof(int);
        }


        /// <summary>
        /// Combines page pageNo1 of srcFile1 with page pageNo2 of srcFile2 into outFile. The merged
        /// page's width, height and resolution are written with the same 12-byte layout used by the
        /// no-divide method.
        /// </summary>
        public static void CreatePdfWithPageMergeByOtherProc(string srcFile1, int pageNo1, string srcFile2, int pageNo2, string outFile, string mapFile)
        {
            Rk2PdfSpreadPageInfo newPage = new Rk2PdfSpreadPageInfo();

            try
            {
                Rk2PdfEdit.Init();
                Rk2PdfEdit rk2PdfEdit = new Rk2PdfEdit();
                rk2PdfEdit.CreatePdfWithPageMerge(srcFile1, pageNo1, srcFile2, pageNo2, outFile, newPage);
            }
            finally
            {
                Rk2PdfEdit.Exit();
            }

            // map equiv. file param.
            MemoryMappedFile mmFile = MemoryMappedFile.OpenExisting(mapFile);
            MemoryMappedViewAccessor viewAccessor = mmFile.CreateViewAccessor();

            int offset = 0;
            viewAccessor.Write(offset, newPage.PageWidth); offset += sizeof(int);
            viewAccessor.Write(offset, newPage.PageHeight); offset += sizeof(int);
            viewAccessor.Write(offset, newPage.Resolution); offset += sizeof(int);
        }


        public static void MergeImageByOtherProc(string srcFile1, string srcFile2, string outFile, string outFormat, bool considerResolution)
        {
            // Only a case-insensitive "tif" selects TIFF. Any other outFormat, including "tiff",
            // an empty string or null, keeps JPEG. This method writes no mapping.
            System.Drawing.Imaging.ImageFormat saveFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            if (0 == String.Compare(outFormat, "tif", true))
            {
                saveFormat = ImageFormat.Tiff;
            }
            try
            {
                Rk2PdfEdit.Init();
                Rk2PdfEdit rk2PdfEdit = new Rk2PdfEdit();
                rk2PdfEdit.MergeImage(srcFile1, srcFile2, outFile, saveFormat, considerResolution);
            }
            finally
            {
                Rk2PdfEdit.Exit();
            }
        }

    }
}
