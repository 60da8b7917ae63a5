/*
 * Reads PDF-generation settings, works out how a PDF's pages map to output files and to B4-sized
 * halves, splits one page image into two single-page PDFs, and re-encodes or extracts page images.
 * xmlDocRead fills a GenSettings with built-in defaults, then overrides each field whose element
 * appears under /Settings/GeneratePDF in the file named by the assembly path plus ".config".
 * ReadGenSettings reduces any failure there to -1, and GetConvertedFileName relies on it before it
 * makes the temporary folder. MakeA3B4pageInfo emits one entry per page, or two entries (devideOn
 * 1 and 2) when CheckB4Over flags the page. CreateDevideA3B4PdfPerPage takes such an entry, passes
 * native DIB handles through rotation and division, and frees each handle when it is replaced or
 * in its finally block. SaveImageOriginalResolution loads one page through the CIPFileLoad
 * functions into a GDI+ Bitmap and writes it as JPEG or TIFF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security;
using System.Runtime.InteropServices;
using System.Drawing;

namespace TELDANEX.Raku2.Core.PdfLib
{
    public partial class Rk2PdfEdit : IDisposable
    {
        /// <summary>
        /// Xmlファイル読み込み
        /// </summary>
        /// <param name="dllpath"></param>
        /// <param name="rtn_genSettings"></param>
        private void xmlDocRead(string dllpath, ref GenSettings rtn_genSettings)
        {
            // Every field gets a default first, so a missing config file, a missing GeneratePDF
            // section or any missing element leaves these values in force.
            rtn_genSettings.switchDIBmethod = 0;				//DIB作成メソッド切替
            rtn_genSettings.ignoreDeskew	= 0;				//DESKEWのトルツメを無効にする
            // Sizes are integers in thousandths of a millimetre: 257000 is 257 mm and 364000 is
            // 364 mm. They travel inside the settings that MakeA3B4pageInfo passes to CheckB4Over.
            rtn_genSettings.mmB4WidthX1000	= 257000;			//B4幅(mmX1000)
            rtn_genSettings.mmB4HeightX1000	= 364000;			//B4高さ(mmX1000)
            // CreateDevideA3B4PdfPerPage uses this value as the angle for RotateDIBByPgd on both
            // halves of a page that was split top/bottom.
            rtn_genSettings.turnLandscape	= 270;				//横画像表示方向 270:時計逆回り90:時計回り
            rtn_genSettings.isOCRMonoOff	= 0;				//OCR実行時モノクロ化しない
            rtn_genSettings.ocrBaseDpi		= 400;				//OCR基準Dpi(モノクロ化する原稿のゆがみの原因となるため)
            rtn_genSettings.ocrBaseDpiMgn	= 5;				//OCR基準Dpi(モノクロ化する原稿のゆがみの原因となるため)±Dpi
            // Each extension list is one string with entries separated by '/'. It is stored here
            // as written, with no splitting or case change.
            rtn_genSettings.exceptExtends1  = ".J2K/.HTM/.HTML/.GIF/.EMF";
            rtn_genSettings.exceptExtends2  = ".lnk/.url/.rk2";
            rtn_genSettings.pdfExtends      = ".pdf";
            rtn_genSettings.excelExtends    = ".xls/.xlsx";
            rtn_genSettings.wordExtends     = ".doc/.docx";
            rtn_genSettings.powerpointExtends = ".ppt/.pptx";
            rtn_genSettings.switchImageWriter = 0;                      //ImageWriter切替
            rtn_genSettings.rk2PrinterName  = cnstRk2PRINTERNAMESmart;  //RakuPDF専用プリンタ名称
            rtn_genSettings.rk2IWrtREGKEY = cnstRk2IWrtREGKEY;
            rtn_genSettings.rk2IWrtINISubfolder0 = cnstRk2IWrtINISubfolder0;
            rtn_genSettings.rk2IWrtINISubfolder1 = cnstRk2IWrtINISubfolder1;
            rtn_genSettings.rk2IWrtININame  = cnstRk2IWrtININame;
            // Each retry count is paired with the wait value on the line after it. This method
            // only stores them; how a count and its wait combine is decided by the code that reads
            // them.
            rtn_genSettings.retryCountSetDefPrt = 3;
            rtn_genSettings.waitTimeSetDefPrt = 100;            //SetDefaultPrinter:(返り値が失敗の場合の)リトライ待ち時間
            rtn_genSettings.retryCountProcIWRT = 1200;
            rtn_genSettings.waitTimeProcIWRT = 100;             //Process完了:(監視対象Imagewriterプロセスが存在する時の)リトライ待ち時間
            rtn_genSettings.retryCountFinIWRT = 60;
            rtn_genSettings.waitTimeFinIWRT = 1000;             //ImageWriter仮想プリンタのジョブ完了を検出するまでのリトライ待ち時間
            rtn_genSettings.retryCountLockIWRT = 3;
            rtn_genSettings.waitTimeLockIWRT = 1000;            //PS/RIP処理中等ImagewriterがBusyの場合 : 本キーをキャンセルしリトライする前の待ち時間
            rtn_genSettings.waitTimeCancelIWRT = 20000;         //監視対象Imagewriterプロセスを強制終了する場合 : 発行した凍結状態にあるジョブをキャンセルする前の待ち時間
            rtn_genSettings.waitTimeProcAfter = 2000;           //ImageWriter仮想プリンタのジョブ完了を検出後の待ち時間
            rtn_genSettings.switchGetAsBitmapImageMethod = 3;   //Bitmap取得メソッドの切り替え 0ずらし・1クリッピング・2常にImageWriter・3条件によりクリッピング/ずらし/Imagewriter
            // The ratio is kept as an integer times 1000, so 750 stands for a comparison rate of
            // 0.75.
            rtn_genSettings.JdgRateGetAsBitmapImageMethodX1000 = 750;    //Bitmap取得メソッドの切り替え比較値(rate*1000)
            rtn_genSettings.retryCountPptPrintOut = 5;
            rtn_genSettings.waitTimePptPrintOut = 500;           //Power Point 1ページを印刷中リトライ完了まで


            // The config path is the DLL path with ".config" appended, so Foo.dll is read from
            // Foo.dll.config. When that file is absent the method returns normally with only the
            // defaults set.
            string xmlpath = dllpath + ".config";
            if (File.Exists(xmlpath) == false) return;
            
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            // With a null XmlResolver, Load does not fetch external DTDs or external entities that
            // the file refers to.
            xmldoc.XmlResolver = null;
            try
            {
                // A malformed file makes Load throw. The exception passes through the catch below
                // to ReadGenSettings, which turns it into -1.
                xmldoc.Load(xmlpath);
                {
                    // Only children of the GeneratePDF element under the Settings root are read.
                    // If that path is missing, nothing is overridden and no error is raised.
                    System.Xml.XmlNode xmlnIn = xmldoc.SelectSingleNode("/Settings/GeneratePDF");
                    if (xmlnIn != null)
                    {
                        System.Xml.XmlNode node;
                        string val;
                        // Every setting follows one pattern: the child element's name picks the
                        // field and its Val attribute holds the value. An element with no Val
                        // attribute makes the .Value access throw, and a non-numeric Val makes
                        // Convert.ToInt32 throw FormatException. In either case parsing stops
                        // there, and the fields already read keep their new values.
                        node = xmlnIn.SelectSingleNode("SwitchDIBmethod");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.switchDIBmethod = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("IgnoreDeskew");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.ignoreDeskew = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("MmB4WidthX1000");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.mmB4WidthX1000 = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("MmB4HeightX1000");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.mmB4HeightX1000 = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("TurnLandscape");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.turnLandscape = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("IsOCRMonoOff");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.isOCRMonoOff = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("OcrBaseDpi");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.ocrBaseDpi = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("OcrBaseDpiMgn");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.ocrBaseDpiMgn = System.Convert.ToInt32(val);
                        }
                        // String settings are copied verbatim. An empty Val gives an empty string,
                        // not the default.
                        node = xmlnIn.SelectSingleNode("ExceptExtends1");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.exceptExtends1 = val;
                        }
                        node = xmlnIn.SelectSingleNode("ExceptExtends2");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.exceptExtends2 = val;
                        }
                        node = xmlnIn.SelectSingleNode("PdfExtends");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.pdfExtends = val;
                        }
                        node = xmlnIn.SelectSingleNode("ExcelExtends");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.excelExtends = val;
                        }
                        node = xmlnIn.SelectSingleNode("WordExtends");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.wordExtends = val;
                        }
                        node = xmlnIn.SelectSingleNode("PowerpointExtends");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.powerpointExtends = val;
                        }
                        node = xmlnIn.SelectSingleNode("SwitchImageWriter");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.switchImageWriter = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("Rk2PrinterName");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.rk2PrinterName = val;
                        }
                        node = xmlnIn.SelectSingleNode("Rk2IWrtREGKEY");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.rk2IWrtREGKEY = val;
                        }
                        node = xmlnIn.SelectSingleNode("Rk2IWrtINISubfolder0");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.rk2IWrtINISubfolder0 = val;
                        }
                        node = xmlnIn.SelectSingleNode("Rk2IWrtINISubfolder1");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.rk2IWrtINISubfolder1 = val;
                        }
                        node = xmlnIn.SelectSingleNode("Rk2IWrtININame");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.rk2IWrtININame = val;
                        }
                        // Element names are matched exactly and are case-sensitive. Several of
                        // them abbreviate the field name as RtryCnt, so the config must use
                        // RtryCntSetDefPrt, not RetryCountSetDefPrt.
                        node = xmlnIn.SelectSingleNode("RtryCntSetDefPrt");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.retryCountSetDefPrt = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("WaitTimeSetDefPrt");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.waitTimeSetDefPrt = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("RtryCntProcIWRT");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.retryCountProcIWRT = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("WaitTimeProcIWRT");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.waitTimeProcIWRT = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("RtryCntFinIWRT");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.retryCountFinIWRT = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("WaitTimeFinIWRT");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.waitTimeFinIWRT = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("RtryCntLockIWRT");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.retryCountLockIWRT = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("WaitTimeLockIWRT");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.waitTimeLockIWRT = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("WaitTimeCancelIWRT");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.waitTimeCancelIWRT = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("WaitTimeProcAfter");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.waitTimeProcAfter = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("SwitchGetAsBitmapImageMethod");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.switchGetAsBitmapImageMethod = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("JdgRateGetAsBitmapImageMethodX1000");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.JdgRateGetAsBitmapImageMethodX1000 = System.Convert.ToInt32(val);
                        }
                        // Unlike the other retry elements, this element spells RetryCount out in
                        // full.
                        node = xmlnIn.SelectSingleNode("RetryCountPptPrintOut");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.retryCountPptPrintOut = System.Convert.ToInt32(val);
                        }
                        node = xmlnIn.SelectSingleNode("WaitTimePptPrintOut");
                        if (node != null)
                        {
                            val = node.Attributes["Val"].Value;
                            rtn_genSettings.waitTimePptPrintOut = System.Convert.ToInt32(val);
                        }
                    }
                }
            }
            catch
            {
                // The bare rethrow keeps the original exception and stack trace for
                // ReadGenSettings to catch.
                throw;
            }
        }

        /// <summary>
        /// PDF生成情報読み込み処理
        /// </summary>
        internal int ReadGenSettings(string dllpath, ref GenSettings rtn_genSettings)
        {
            // Any exception from loading or parsing becomes -1, so callers see only 0 or -1.
            // Because the settings are passed by ref, a failed read can still leave some fields
            // already overwritten from the file.
            try
            {
                this.xmlDocRead(dllpath, ref rtn_genSettings);
            }
            catch
            {
                return (-1);
            }
            return (0);
        }

        /// <summary>
        /// A3B4分割PDFファイル名とページ数情報作成
        /// </summary>
        /// <param name="outputFileName"></param>
        /// <param name="totalPage"></param>
        /// <param name="separatePages"></param>
        /// <returns></returns>
        private A3B4page[] MakeA3B4pageInfo(string outputFileName, Int32 totalPage, Int32 separatePages, GenSettings genSettings)
        {
            // The capacity totalPage * 2 covers the case where every page is split into two
            // entries.
            List<A3B4page> pagesList = new List<A3B4page>(totalPage * 2);

            Int32 ret = 0;
            Int32 errcode = 0;
            // The same key is passed to every PgdFileEntry call made for this page list.
            Int32 key = GetPgdKey();
            Rk2PdfNaPgdfile.FILE_INFO data = new Rk2PdfNaPgdfile.FILE_INFO();
            data = new Rk2PdfNaPgdfile.FILE_INFO();
            string directory = System.IO.Path.GetDirectoryName(outputFileName);
            // Only the directory part goes through pvmtToAnsiPathWithNoErr. The base name, and
            // outputFileName in the single-file branch, are used unchanged.
            directory = pvmtToAnsiPathWithNoErr(directory);
            string baseName = System.IO.Path.GetFileNameWithoutExtension(outputFileName);
            string pdfName;
            A3B4page a3b4page = new A3B4page();

            for (int ix = 0; ix < totalPage; ++ix)
            {
                // With separatePages > 0, pages are grouped into numbered files. For separatePages
                // = 10, indexes 0 to 9 go to file 1 as pages 1 to 10, and index 12 goes to file 2
                // as page 3 (12 / 10 + 1 = 2, 12 % 10 + 1 = 3), named base_0002.pdf in the same
                // directory. With 0 or less, every page stays in outputFileName at its own
                // position and fileNo is 0.
                if (separatePages > 0)
                {
                    a3b4page.fileNo = ix / separatePages + 1;
                    a3b4page.pageNo = ix % separatePages + 1;
                    pdfName = System.IO.Path.Combine(directory, String.Format("{0}_{1:D4}.pdf", baseName, a3b4page.fileNo));
                }
                else
                {
                    a3b4page.fileNo = 0;
                    a3b4page.pageNo = ix + 1;
                    pdfName = outputFileName;
                }

                // Only the bare file name is kept. CreateDevideA3B4PdfPerPage later joins it with
                // its outDir argument.
                a3b4page.fileName = System.IO.Path.GetFileName(pdfName);

                data = new Rk2PdfNaPgdfile.FILE_INFO();
                data.filename = pdfName;
                data.page = a3b4page.pageNo;
                // PGDF_GET_PDFFILEINFO fills data for this file and page, including the bitmap
                // header in data.bih. A return of 0 means failure: the error code is fetched,
                // handed to PgdFileEntryErrDisp, and a RunTime exception ends the whole list.
                ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_PDFFILEINFO, key, ref data);
                if (ret == 0)
                {
                    ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref errcode);
                    Rk2PdfNaPgdfile.PgdFileEntryErrDisp(errcode);
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }
                // pgd_MemFree runs once per page, before data is replaced on the next iteration.
                pgd_MemFree(ref data);

                // The horizontal resolution in pixels per metre is converted to DPI and truncated
                // to int. Only the X resolution is passed to CheckB4Over.
                double dpi = ConvertperMtoDPI(data.bih.biXPelsPerMeter);

                //A3高さがB4高さを超えていたら半裁
                // 0:B4分割不要　1:上半分　2:下半分
                Int32 devide = CheckB4Over(data.bih.biWidth, data.bih.biHeight, (int)dpi, genSettings);
                // A page that fits gives one entry with devideOn 0. A page that needs dividing
                // gives two entries, devideOn 1 and then 2, with the same file and page number.
                // The returned array can therefore be longer than totalPage.
                if (devide == 0)
                {
                    a3b4page.devideOn = 0;
                    pagesList.Add(a3b4page);
                }
                else
                {
                    a3b4page.devideOn = 1;
                    pagesList.Add(a3b4page);

                    a3b4page.devideOn = 2;
                    pagesList.Add(a3b4page);
                }
            }

            return pagesList.ToArray();
        }

        /// <summary>
        /// 一時フォルダ内の変換先ファイルパスを取得する
        /// </summary>
        /// <param name="srcFilePath">変換前ファイル</param>
        /// <returns>一時フォルダ内のファイルパス</returns>
        private string GetConvertedFileName(string srcFilePath)
        {
            // ファイル変換結果を格納する一時ファイルフォルダ作成
            // ※本一時フォルダは後処理でまとめて削除する
            string dllpath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The settings are read again from the config beside the executing assembly on every
            // call. A failed read is reported with the same FailedTempDir error as a failed folder
            // creation.
            Rk2PdfEdit.GenSettings genSettings = new GenSettings();
            Int32 callret = this.ReadGenSettings(dllpath, ref genSettings);
            if (callret != 0)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedTempDir);
            }

            // A null result from pvmtdMakeTempDir is treated as a failure to create the folder.
            string tmpDir = pvmtdMakeTempDir(ref genSettings);
            if (tmpDir == null)
            {
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.FailedTempDir);
            }

            // Only the source file name is kept. Two sources with the same name in different
            // folders therefore map to the same path in the temporary folder.
            return Path.Combine(tmpDir, Path.GetFileName(srcFilePath));
        }

        /// <summary>
        /// RakuPDF内部で各ページの解像度が異なると作成できないので
        /// 24ビット画像に全て変換する
        /// </summary>
        /// <param name="srcFilePath">入力画像ファイル</param>
        /// <param name="saveFilePath">出力画像ファイル</param>
        private void ConvertImageTo24bit(string srcFilePath, string saveFilePath)
        {
            // CreateBitmapEncoder decodes the image and converts its pixels; this method only
            // writes the finished encoder to a file.
            System.Windows.Media.Imaging.BitmapEncoder encoder = null;
            try
            {
                //画像を24ビットに変換する
                encoder = this.CreateBitmapEncoder(srcFilePath);
                // File.Create creates the file, or truncates an existing one, before the encoded
                // image is written.
                using (Stream fs = System.IO.File.Create(saveFilePath))
                {
                    encoder.Save(fs);
                }
                
            }
            catch (Exception ex)
            {
                // IOException and InvalidOperationException, whether raised while building the
                // encoder or while saving, are both reported as DiskNotEnough. Any other exception
                // is rethrown.
                if (ex is System.IO.IOException || ex is System.InvalidOperationException)
                {
                    //ディスク容量エラー
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.DiskNotEnough);
                }
                
                throw ex;
            }
        }

        /// <summary>
        /// 指定した画像の真のデータ形式での画像ファイルのデータ(BitmapEncoder型)生成
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        private System.Windows.Media.Imaging.BitmapEncoder CreateBitmapEncoder(string imagePath)
        {
            System.Windows.Media.Imaging.BitmapEncoder encoder = null;

            // The image is fully decoded when EndInit runs. With OnLoad caching, the source file
            // is not held open after that.
            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            bitmapImage.BeginInit();
            //読み込み時にキャッシュする(画像ファイルのロック対策)
            bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            // new Uri needs an absolute path; a relative path makes the Uri constructor throw
            // UriFormatException.
            bitmapImage.UriSource = new Uri(imagePath);
            bitmapImage.EndInit();

            // Freezing makes the decoded image read-only and usable from other threads. The
            // CanFreeze check skips images that cannot be frozen.
            if (bitmapImage.CanFreeze)
            {
                bitmapImage.Freeze();
            }

            try
            {
                // Width and Height are in device-independent units of 1/96 inch, not pixels. The
                // render target below uses pixel counts and the source DPI, so the drawing fills
                // it exactly. For example, a 2000-pixel-wide image at 200 DPI is 960 units wide
                // and renders back to 2000 pixels.
                System.Windows.Size size = new System.Windows.Size(bitmapImage.Width, bitmapImage.Height);

                System.Windows.Rect dvRect = new System.Windows.Rect(0, 0, size.Width, size.Height);
                System.Windows.Media.DrawingVisual dv = new System.Windows.Media.DrawingVisual();
                System.Windows.Media.DrawingContext dc = dv.RenderOpen();
                // The rectangle starts at the origin, so this translation is by zero.
                dc.PushTransform(new System.Windows.Media.TranslateTransform(-dvRect.X, -dvRect.Y));
                dc.DrawImage(bitmapImage, dvRect);
                // The drawing context is closed before Render, so the recorded drawing is complete
                // when it is rendered.
                dc.Close();
                System.Windows.Media.Imaging.RenderTargetBitmap rtb =
                    new System.Windows.Media.Imaging.RenderTargetBitmap(bitmapImage.PixelWidth, bitmapImage.PixelHeight,
                    bitmapImage.DpiX, bitmapImage.DpiY, System.Windows.Media.PixelFormats.Default);
                rtb.Render(dv);

                // The encoder follows the file extension, not the content. Upper-casing makes the
                // match case-insensitive: .BMP, .JPEG/.JPG and .PNG get their own encoders, and
                // any other extension, such as .TIF, falls back to PNG encoding while the output
                // keeps its original name.
                string ext = System.IO.Path.GetExtension(imagePath).ToUpper();
                switch (ext)
                {
                    case ".BMP":
                        {
                            encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                            break;
                        }
                    case ".JPEG":
                    case ".JPG":
                        {
                            encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                            break;
                        }
                    case ".PNG":
                        {
                            encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                            break;
                        }
                    default:
                        {
                            encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                            break;
                        }
                }// switch (ext)

                System.Windows.Media.Imaging.BitmapSource source = (System.Windows.Media.Imaging.BitmapSource)rtb;
                
                // BitsPerPixel を変換
                source = new System.Windows.Media.Imaging.FormatConvertedBitmap(
                    (System.Windows.Media.Imaging.BitmapSource)rtb,
                    System.Windows.Media.PixelFormats.Bgr24,
                    null,
                    0.0d);

                // BitmapImage decodes one frame, so the encoder receives exactly one frame.
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(source));

            }
            catch (FileNotFoundException e)
            {
                throw (e);
            }

            return encoder;
        }

        /// <summary>
        /// 指定ページを分割して実施
        /// </summary>
        /// <param name="outDir"></param>
        /// <param name="tmpBaseDir"></param>
        /// <param name="A3B4pageInfo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="IsTurnDivideA3B4"></param>
        /// <param name="OcrLanguage"></param>
        internal void CreateDevideA3B4PdfPerPage(string outDir, string tmpBaseDir, A3B4page A3B4pageInfo, Int32 pageIndex, bool IsTurnDivideA3B4, TELDANEX.Raku2.Core.OcrLib.Rk2OcrLanguage OcrLanguage, GenSettings genSettings)
        {
            Int32 ret;
            Int32 ecode = 0;
            // key identifies the session for every PgdFileEntry call in this method.
            Int32 key = GetPgdKey();
            MemoryStream ms = null;
            Rk2PdfNaPgdfile.FILE_INFO data = new Rk2PdfNaPgdfile.FILE_INFO();
            Rk2PdfNaPgdfile.SAVE_FILE sfile = new Rk2PdfNaPgdfile.SAVE_FILE();
            // The DIB handles are held in separate locals so the finally block can free whichever
            // one this method still owns if a step throws. Each local is set to IntPtr.Zero once
            // its handle is freed.
            IntPtr hMem = IntPtr.Zero;
            IntPtr hMem0 = IntPtr.Zero;
            IntPtr hMem1 = IntPtr.Zero;
            IntPtr lp = IntPtr.Zero;
            // The function info is fetched once and reused for both halves saved below.
            Rk2PdfNaPgdfile.FUNC_INFO info = RetrievePgdFuncInfo(Rk2PdfNaPgdfile.PIMG_PDF, true);

            try
            {
                //=========================================================
                //回転方向判定
                System.Drawing.RotateFlipType direction;
                int iTurn = 0;

                // Orientation is detected only when IsTurnDivideA3B4 is set. Otherwise iTurn stays
                // 0 and the page is split as stored.
                if (IsTurnDivideA3B4)
                {
                    int iSearchType = 1;
                    int iRet = 0;
                    // The page image is loaded into a memory stream for GetImageDirection. The
                    // stream is closed and a full garbage collection is forced before the page DIB
                    // itself is fetched.
                    ms = GetImageMemStreamByPgdfile(Path.Combine(outDir, A3B4pageInfo.fileName), A3B4pageInfo.pageNo, false, false, iSearchType, true, ref iRet, genSettings);

                    direction = TELDANEX.Raku2.Core.OcrLib.Rk2Ocr.GetImageDirection(ms, OcrLanguage);
                    ms.Close();
                    ms = null;
                    GC.Collect();

                    // The detected rotation is mapped to the angle passed to PGDF_MAKE_DIB:
                    // Rotate180 gives 180, Rotate270 gives 90 and Rotate90 gives 270. Any other
                    // value, including the flipped variants and RotateNoneFlipNone, gives 0, and
                    // the rotation step is skipped.
                    switch (direction)
                    {
                        case System.Drawing.RotateFlipType.Rotate180FlipNone:
                            iTurn = 180;

                            break;
                        case System.Drawing.RotateFlipType.Rotate270FlipNone:
                            iTurn = 90; //時計逆回り -> 時計方向に修正
                            
                            break;
                        case System.Drawing.RotateFlipType.Rotate90FlipNone:
                            iTurn = 270; //時計方向 -> 時計逆回りに修正
                            
                            break;
                        default:
                            iTurn = 0;
                            
                            break;
                    }
                }
                //=========================================================
                //情報取得
                data.filename = Path.Combine(outDir, A3B4pageInfo.fileName);
                data.page = A3B4pageInfo.pageNo;
                // PGDF_GET_DIB returns the page as a global-memory DIB in data.hBuff. The handle
                // moves to hMem and data.hBuff is zeroed before pgd_MemFree, so from here on hMem
                // is the only reference to the DIB.
                ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_DIB, key, ref data);
                if (ret == 0)
                {
                    ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref ecode);
                    Rk2PdfNaPgdfile.PgdFileEntryErrDisp(ecode);
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }

                hMem = data.hBuff;
                data.hBuff = IntPtr.Zero;

                pgd_MemFree(ref data);
                // data is reset so that the pgd_MemFree in the finally block acts on an empty
                // structure.
                data = new Rk2PdfNaPgdfile.FILE_INFO();


                //=========================================================
                //判定した文字方向に合わせて回転する
                if (iTurn != 0)
                {
                    // PGDF_MAKE_DIB with a turn angle creates a new rotated DIB in its hBuff.
                    // After success the unrotated DIB is freed and hMem switches to the new
                    // handle. On failure the old handle is still in hMem for the finally block to
                    // free.
                    Rk2PdfNaPgdfile.MAKE_DIB md = new Rk2PdfNaPgdfile.MAKE_DIB();
                    md.fileinfo.hBuff = hMem;
                    md.fileinfo.turn = iTurn;
                    ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MAKE_DIB, key, ref md);
                    if (ret == 0)
                    {
                        ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref ecode);
                        Rk2PdfNaPgdfile.PgdFileEntryErrDisp(ecode);
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    Rk2PdfNaWin32.GlobalFree(hMem);
                    hMem = md.hBuff;
                }

                //==========================================================
                //分割情報の作成
                Rk2PdfNaPgdfile.MARGE_DEVIDE md2 = new Rk2PdfNaPgdfile.MARGE_DEVIDE();
                // PGDF_MARGE_DEVIDE takes the source DIB in hBuff1. On success it returns the two
                // parts in hBuff2 and hBuff3, which are saved below as the first and second page.
                md2.hBuff1 = hMem;
                md2.mode = 0;
                
                Rk2PdfNaWin32.BITMAPINFOHEADER biw = new Rk2PdfNaWin32.BITMAPINFOHEADER();
                // The DIB is locked only long enough to copy its leading BITMAPINFOHEADER. lp is
                // cleared after the unlock so the finally block does not unlock again. A zero
                // pointer from the lock is reported as OutOfMemoryException.
                lp = Rk2PdfNaWin32.GlobalLock(hMem);
                if (lp == IntPtr.Zero)
                {
                    throw new System.OutOfMemoryException();
                }
                biw = (Rk2PdfNaWin32.BITMAPINFOHEADER)Marshal.PtrToStructure(lp, typeof(Rk2PdfNaWin32.BITMAPINFOHEADER));
                Rk2PdfNaWin32.GlobalUnlock(hMem);
                lp = IntPtr.Zero;

                //高さの方が大きい場合は上下方向に分割
                if (biw.biHeight >= biw.biWidth)
                {
                    // Equal sides count as tall: a 3000 x 3000 page takes position 1, while one
                    // 4000 wide and 3000 high takes position 3. biHeight is compared as signed, so
                    // a negative (top-down) height always selects 3.
                    md2.position = 1;
                }
                else
                {
                    md2.position = 3;
                }

                ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_MARGE_DEVIDE, key, ref md2);
                if (ret == 0)
                {
                    ret = Rk2PdfNaPgdfile.PgdFileEntry(Rk2PdfNaPgdfile.eFuncId.PGDF_GET_ERROR_CODE, key, ref ecode);
                    Rk2PdfNaPgdfile.PgdFileEntryErrDisp(ecode);
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                }

                //==========================================================
                //分割したDIB1ページを回転して戻す
                hMem0 = md2.hBuff2;
                hMem1 = md2.hBuff3;

                Rk2PdfNaWin32.GlobalFree(hMem);
                hMem = IntPtr.Zero;
                
                //90度回転
                if (md2.position == 1)
                {
                    IntPtr dibHandle = IntPtr.Zero;

                    dibHandle = this.RotateDIBByPgd(md2.hBuff2, genSettings.turnLandscape, key);
                    // RotateDIBByPgd reports failure with IntPtr.Zero. In that case the unrotated
                    // part is still referenced by hMem0 or hMem1 and is freed in finally.
                    if (dibHandle == IntPtr.Zero)
                    {
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    Rk2PdfNaWin32.GlobalFree(md2.hBuff2);
                    md2.hBuff2 = dibHandle;
                    hMem0 = md2.hBuff2;

                    dibHandle = IntPtr.Zero;
                    dibHandle = this.RotateDIBByPgd(md2.hBuff3, genSettings.turnLandscape, key);
                    if (dibHandle == IntPtr.Zero)
                    {
                        throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
                    }
                    Rk2PdfNaWin32.GlobalFree(md2.hBuff3);
                    md2.hBuff3 = dibHandle;
                    hMem1 = md2.hBuff3;
                }

                //=========================================================
                //上のPDF登録
                string tmpPdfName = string.Format("N_{0:D4}.pdf", (pageIndex + 1));
                // Each part is written to its own one-page PDF, then freed at once, and its
                // tracking handle is cleared.
                this.SavePdfByPgdFromHDIB(md2.hBuff2, Path.Combine(tmpBaseDir, tmpPdfName), ref info);
                Rk2PdfNaWin32.GlobalFree(md2.hBuff2);
                hMem0 = IntPtr.Zero;
                pageIndex++;

                //=========================================================
                //下のPDF登録
                tmpPdfName = string.Format("N_{0:D4}.pdf", (pageIndex + 1));
                this.SavePdfByPgdFromHDIB(md2.hBuff3, Path.Combine(tmpBaseDir, tmpPdfName), ref info);
                Rk2PdfNaWin32.GlobalFree(md2.hBuff3);
                hMem1 = IntPtr.Zero;
                pageIndex++;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // This block runs on success and on failure. After a successful run every handle
                // is already zero, so only the pgd_MemFree on the reset data does anything.
                if (hMem != IntPtr.Zero)
                {
                    if (lp != IntPtr.Zero)
                    {
                        Rk2PdfNaWin32.GlobalUnlock(hMem);
                        lp = IntPtr.Zero;
                    }
                    Rk2PdfNaWin32.GlobalFree(hMem);
                    hMem = IntPtr.Zero;
                }
                if (hMem0 != IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalFree(hMem0);
                    hMem0 = IntPtr.Zero;
                }
                if (hMem1 != IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalFree(hMem1);
                    hMem1 = IntPtr.Zero;
                }
                if (sfile.enumfile != IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalFree(sfile.enumfile);
                    sfile.enumfile = IntPtr.Zero;
                }
                pgd_MemFree(ref data);
            }
        }

        /// <summary>
        /// 指定ページの画像を解像度ロスなく保存する
        /// </summary>
        /// <param name="srcFile">変換元ファイルパス</param>
        /// <param name="pageNo">変換するページ番号</param>
        /// <param name="outFile">書き出しファイルパス</param>
        /// <param name="outFormat">書き出し画像形式</param>
        internal void SaveImageOriginalResolution(string srcFile, int pageNo, string outFile, System.Drawing.Imaging.ImageFormat outFormat)
        {
            // Error state is reset first. Each failure path below stores in m_LastErrorCode the
            // same code it throws.
            this.InitErrorCodeVariable();

            // Page numbers start at 1. Zero or a negative number is rejected before the file is
            // touched.
            if (pageNo <= 0)
            {
                this.m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);
            }

            Rk2PdfNaCipfile.CIPDOCINFO docinfo = new Rk2PdfNaCipfile.CIPDOCINFO();
            Rk2PdfNaHeaders.PDF_PAGE_IMG pdfPageImg = new Rk2PdfNaHeaders.PDF_PAGE_IMG();
            pdfPageImg.iJpegMode = 1;

            //ファイルチェック
            docinfo.nPageNumber = pageNo;
            // CIPFileLoad_GetFileInfo fills pdfPageImg and docinfo for the requested page. A
            // result of 0 or less means failure.
            int result = Rk2PdfNaCipfile.CIPFileLoad_GetFileInfo(srcFile, ref pdfPageImg, ref docinfo);
            if (result <= 0)
            {
                // On failure, the image-info handle and any page buffers are released before the
                // Trial checks look for a more specific cause. If none of them throws, a known
                // total page count below pageNo gives InvalidPage (a 3-page file asked for page
                // 5), and anything else gives RunTime. A total of 0 is treated as unknown.
                if (pdfPageImg.hPdfImgInfos != IntPtr.Zero)
                {
                    Rk2PdfNaWin32.GlobalFree(pdfPageImg.hPdfImgInfos);
                    pdfPageImg.hPdfImgInfos = IntPtr.Zero;
                }
                Rk2PdfNaHeaders.PDF_PAGE_TXT pdfPageTxt = new Rk2PdfNaHeaders.PDF_PAGE_TXT();
                Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref pdfPageImg, ref pdfPageTxt);

                this.TrialFileExist(srcFile);
                this.TrialOpenPDF(srcFile);
                this.TrialSupportPdf(srcFile);
                if (docinfo.nTotalPage != 0 && docinfo.nTotalPage < pageNo)
                {
                    this.m_LastErrorCode = Rk2PdfEditException.PdfEdtError.InvalidPage;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.InvalidPage);
                }
                this.m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            // #5177 2値化画像を取り出して白黒逆になっているときは直す
            if (pdfPageImg.nDepth == 1 && pdfPageImg.colorMap.Count() > 8)
            {
                // Palette entries take 4 bytes each, so bytes 0 to 2 are entry 0 and bytes 4 to 6
                // are entry 1. Count() > 8 guarantees those indexes exist. When entry 0 is white
                // (255,255,255) and entry 1 is black (0,0,0), the two are swapped so that entry 0
                // becomes black and entry 1 white.
                if (pdfPageImg.colorMap[0] == 255 && pdfPageImg.colorMap[1] == 255 && pdfPageImg.colorMap[2] == 255
                    && pdfPageImg.colorMap[4] == 0 && pdfPageImg.colorMap[5] == 0 && pdfPageImg.colorMap[6] == 0)
                {
                    pdfPageImg.colorMap[0] = 0;
                    pdfPageImg.colorMap[1] = 0;
                    pdfPageImg.colorMap[2] = 0;
                    pdfPageImg.colorMap[4] = 255;
                    pdfPageImg.colorMap[5] = 255;
                    pdfPageImg.colorMap[6] = 255;
                }
            }//if (pdfPageImg.nDepth == 1 && pdfPageImg.colorMap.Count() > 8)

            Rk2PdfNaHeaders.PDF_PAGE_TXT pdfPageTxt0 = new Rk2PdfNaHeaders.PDF_PAGE_TXT();
            // CIPFileLoad_LoadPage loads the page pixels into pdfPageImg. On failure its buffers
            // are freed before RunTime is thrown.
            result = Rk2PdfNaCipfile.CIPFileLoad_LoadPage(srcFile, ref docinfo, ref pdfPageImg, ref pdfPageTxt0);
            if (result <= 0)
            {
                Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref pdfPageImg, ref pdfPageTxt0);
                this.m_LastErrorCode = Rk2PdfEditException.PdfEdtError.RunTime;
                throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.RunTime);
            }

            // The depth is kept in a local and later passed to SaveJpegFile as the JPEG colour
            // depth.
            int depth = pdfPageImg.nDepth;

            Bitmap bitmap = null;
            try
            {
                try
                {
                    if (depth > 8)
                    {
                        // Above 8 bits the native buffer is wrapped as 24-bit RGB, with the stride
                        // computed as nSize over the absolute height: 3,000,000 bytes over 1000
                        // rows gives 3000 bytes per row. The wrapper reads pbyImg directly, so the
                        // Clone is taken inside the using block while the buffer is still loaded.
                        using (Bitmap wrapped = new Bitmap((int)pdfPageImg.nWidth, (int)pdfPageImg.nHeight,
                            pdfPageImg.nSize / Math.Abs((int)pdfPageImg.nHeight), System.Drawing.Imaging.PixelFormat.Format24bppRgb, pdfPageImg.pbyImg))
                        {
                            bitmap = wrapped.Clone(new System.Drawing.Rectangle(0, 0, wrapped.Width, wrapped.Height), wrapped.PixelFormat);
                        }
                        bitmap.SetResolution((float)pdfPageImg.nXReso, (float)pdfPageImg.nYReso);
                        // Rotate180FlipX is the same as a vertical flip, so the row order of the
                        // image is reversed.
                        bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                    }
                    else
                    {
                        // At 8 bits or less, PageImgToBitmapStream builds a bitmap stream from the
                        // page data and GDI+ decodes it. In both branches the resolution is set
                        // from nXReso and nYReso.
                        MemoryStream ms = this.PageImgToBitmapStream(ref pdfPageImg, BitmapDataFrom.FileHeader);
                        bitmap = new Bitmap(ms);
                        bitmap.SetResolution((float)pdfPageImg.nXReso, (float)pdfPageImg.nYReso);
                    }
                    
                }
                finally
                {
                    // The native page buffers are freed whether or not building the Bitmap
                    // succeeds.
                    result = Rk2PdfNaCipfile.CIPFileLoad_LoadPage_Free(ref pdfPageImg, ref pdfPageTxt0);
                }

                // ImageFormat is compared by reference, so only the static Jpeg and Tiff instances
                // match. Any other format is reported as Unexpected after the bitmap has been
                // built.
                if (outFormat == System.Drawing.Imaging.ImageFormat.Jpeg)
                {
                    //JPEG
                    this.SaveJpegFile(bitmap, outFile, depth);
                }
                else if (outFormat == System.Drawing.Imaging.ImageFormat.Tiff)
                {
                    //TIFF
                    this.SaveMonochromeTiffFile(bitmap, outFile);
                }
                else
                {
                    this.m_LastErrorCode = Rk2PdfEditException.PdfEdtError.Unexpected;
                    throw new Rk2PdfEditException(Rk2PdfEditException.PdfEdtError.Unexpected);
                }
            }
            finally
            {
                // The bitmap is disposed on every exit, including the Unexpected path.
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// JPEGで指定されたカラー情報で保存する
        /// </summary>
        /// <param name="bitmap">イメージ</param>
        /// <param name="outFile">保存ファイル名</param>
        /// <param name="colorDepth">JPEGカラー情報</param>
        private void SaveJpegFile(Bitmap bitmap, string outFile, long colorDepth)
        {
            //JPEGのImageCodecInfoを取得
            System.Drawing.Imaging.ImageCodecInfo jpegCi = null;
            // The loop keeps the last encoder whose MIME type is image/jpeg. If there is none,
            // jpegCi stays null.
            System.Drawing.Imaging.ImageCodecInfo[] cis =
                System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            
            foreach (System.Drawing.Imaging.ImageCodecInfo ici in cis)
            {
                if (ici.MimeType == "image/jpeg")
                    jpegCi = ici;
            }
            
            //画質を指定するパラメータを設定
            System.Drawing.Imaging.EncoderParameters encParams = new System.Drawing.Imaging.EncoderParameters(2);
            
            //画質の設定
            long quality = 90;
            // Quality 90 is on the 0 to 100 scale used by the JPEG encoder.
            encParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

            // colorDepth is the source page depth from SaveImageOriginalResolution, passed through
            // unchanged as the ColorDepth parameter.
            encParams.Param[1] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, colorDepth);

            //条件に合ったコーデックで保存する
            bitmap.Save(outFile, jpegCi, encParams);
        }

    }
}
