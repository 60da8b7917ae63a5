/*
 * Static helpers around the Rk2PdfEdit library for splitting and merging PDF files, checking
 * whether a PDF needs a password to open, and exporting one page as an image. The image methods
 * open the PDF, read page and file information, and choose how to export. A single-image page from
 * a scanned PDF is rendered at its embedded image resolution and shrunk to a maximum edge length,
 * while other pages go straight to the library's export. Each public method creates its own
 * Rk2PdfEdit in a using block, and several pair OpenPDF with a ClosePDF in a finally block guarded
 * by a flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using TELDANEX.Raku2.Core.PdfLib;
using Dorbetra.Common.Library.IO;

namespace Common.Library.Utility
{
    /// <summary>
    /// PDFに関するUtilityクラス
    /// </summary>
    public class PDFUtility
    {
        // ScanSnap Home作成のPDFかチェックするときに使用
        private static readonly string SUPPORT_CREATOR_SCANSNAP = "ScanSnap";

        #region 共通

        #region PDF分割

        /// <summary>
        /// PDF分割する
        /// </summary>
        /// <param name="srcFilePath">分割元ファイルパス</param>
        /// <param name="outDirPath">出力先ディレクトリパス</param>
        /// <returns>出力パス配列</returns>
        public static string[] DivideFile(string srcFilePath, string outDirPath)
        {
            using (Rk2PdfEdit pdfEdit = new Rk2PdfEdit())
            {
                bool exceptionFlag = false;

                try
                {
                    // ページ数取得
                    int pageCount = 0;
                    pdfEdit.OpenPDF(srcFilePath);
                    // The flag is set only once the file is open and cleared after the explicit
                    // close, so the finally block closes the PDF only if reading the page count
                    // failed.
                    exceptionFlag = true;
                    pageCount = pdfEdit.GetFileInfo().TotalPage;
                    pdfEdit.ClosePDF();
                    exceptionFlag = false;

                    // 切り出しファイルパス作成
                    string[] outFiles = new string[pageCount];
                    string outFileName = Path.Combine(outDirPath, Path.GetFileNameWithoutExtension(srcFilePath) + "_div");
                    // SeparateFile receives a base name without extension, and the paths returned
                    // below are built from that same base.
                    pdfEdit.SeparateFile(srcFilePath, outFileName, 1);

                    for (int i = 0; i < pageCount; i++)
                    {
                        // The paths are computed, not read back from disk, using a four-digit
                        // one-based suffix. For example, "C:\in\a.pdf" with outDirPath "C:\out"
                        // gives "C:\out\a_div_0001.pdf" for the first page, and the array length
                        // equals the page count read earlier.
                        outFiles[i] = string.Format(outFileName + "_{0:D4}.pdf", i + 1);
                    }

                    return outFiles;
                }
                finally
                {
                    if (exceptionFlag)
                    {
                        pdfEdit.ClosePDF(); // エラーの場合ここに入ってくる
                    }
                }
            }
        }

        #endregion 

        #region PDF結合

        /// <summary>
        /// PDFファイルを結合する
        /// </summary>
        /// <param name="files">ファイルパス</param>
        /// <param name="outFilePath">結合PDFパス</param>
        public static void CombineFiles(string[] files, string outFilePath)
        {
            using (Rk2PdfEdit pdfEdit = new Rk2PdfEdit())
            {
                pdfEdit.MergeFiles(new List<string>(files), outFilePath);
            }
        }

        #endregion

        #region 暗号化チェック

        /// <summary>
        /// PDFが暗号化PDFかどうかチェックします。
        /// </summary>
        /// <param name="filepath">チェック対象ファイルパス</param>
        public static bool IsPasswordPdf(string filepath)
        {
            using (Rk2PdfEdit pdfEdit = new Rk2PdfEdit())
            {
                bool exceptionFlag = false;

                try
                {
                    pdfEdit.OpenPDF(filepath);
                    // The flag is never cleared afterwards, so once the file has opened, the
                    // finally block closes it on both return paths and on any exception.
                    exceptionFlag = true;

                    // 利用条件取得
                    Rk2PdfPermissionInfo permission = new Rk2PdfPermissionInfo();
                    // CheckSecurityPDF fills permission, and only its OpenPassword value is
                    // returned to the caller.
                    if (pdfEdit.CheckSecurityPDF(permission))
                    {

                        // 開くPWの有無を返す
                        return permission.OpenPassword;
                    }

                    // 処理に失敗した場合は非暗号化PDFをして返す
                    return false;
                }
                finally
                {
                    if (exceptionFlag)
                    {
                        pdfEdit.ClosePDF(); // エラーの場合ここに入ってくる
                    }
                }
            }
        }

        #endregion

        #endregion

        #region 画像作成共通
        /// <summary>
        /// pdfから各種画像を作成
        /// </summary>
        public class CreateRequestEntity {
            /// <summary>
            /// PDFファイルのパス
            /// </summary>
            public string OpenFilePath { get; set; }

            /// <summary>
            /// 保存先のパス
            /// </summary>
            public string SaveFilePath { get; set; }

            /// <summary>
            /// ページ番号
            /// </summary>
            public int PageNumber { get; set; }

            /// <summary>
            /// 指定の最大画像サイズ（サムネイル以外は）
            /// </summary>
            public int MaxImageSize { get; set; }
        }

        /// <summary>
        /// Working values for one page image: its pixel width and height and its resolution.
        /// GetSize fills them, and CalcSize scales width and height in place.
        /// </summary>
        private class ImageEntity {
            /// <summary>
            /// 幅
            /// </summary>
            public double Width { get; set; }

            /// <summary>
            /// 高さ
            /// </summary>
            public double Height { get; set; }

            /// <summary>
            /// 解像度
            /// </summary>
            public double Resolution { get; set; }
        }

        #endregion

        #region 画像作成（部分html）

        /// <summary>
        /// pdfから各種画像を作成(対象外pdfはform_renewで読み替え)
        /// </summary>
        /// <param name="createEntity">作成情報</param>
        /// <param name="isShrink">リサイズを行ったか</param>
        public static void CreateJpgFromSupportPdf(CreateRequestEntity createEntity, out bool isShrink)
        {
            new List<string>();
            using (Rk2PdfEdit pdfEdit = new Rk2PdfEdit())
            {
                // ユーティリティクラスのエンティティを定義してください
                ImageEntity imageEntity = new ImageEntity();

                // メーカー製の判定とよくわからないpdfとで、横縦のサイズをリサイズするか判定とります
                pdfEdit.OpenPDF(createEntity.OpenFilePath);
                // The page information supplies the image count, type and size, and the file
                // information supplies the Creator text; both feed the scanned-page test below.
                Rk2PdfPageInfo pageInfo = pdfEdit.GetPageInfo(createEntity.PageNumber);
                Rk2PdfFileInfo fileInfo = pdfEdit.GetFileInfo();

                double ratio;

                // スキャナ製pdfならリサイズ適用しない、それ以外なら適用
                if (IsOnePicturePage(pageInfo, fileInfo) && IsScannedPdf(fileInfo, Path.GetDirectoryName(createEntity.OpenFilePath)))
                {
                    // 操作対象となるPDFの大きさを計算(幅、高さ)
                    GetSize(pageInfo, createEntity.PageNumber, ref imageEntity);

                    // 取得したサイズ内で最大値以内かどうかの判定
                    ratio = CalcSize(createEntity.MaxImageSize, ref imageEntity);
                }
                else
                {
                    // Any other page keeps ratio 1 and takes the direct export branch below at the
                    // library's own size.
                    ratio = 1; // 解像度の割合比（比較用）
                }

                // ratio is exactly 1 both when no resize was computed and when the larger edge
                // equals the maximum. For example, 1600 x 1200 pixels with MaxImageSize 1600 gives
                // 1600/1600 = 1 and takes the direct export.
                if (ratio != 1)
                {
                    string tempDir = null;
                    try
                    {
                        // ファイルを一時ディレクトリに作成
                        isShrink = true;
                        // The scaled image is written to a new temp folder first and re-saved with
                        // the adjusted resolution to SaveFilePath. SaveFilePath therefore only
                        // receives the finished file, and finally removes the folder even if the
                        // export throws.
                        tempDir = IOHelper.CreateTempDir(null, null);
                        FileInfo tempFileInfo = Dorbetra.Common.Library.IO.IOHelper.CreateUniqueFileName(tempDir, ".jpg");
                        // Width and Height are the scaled pixel sizes from CalcSize. Multiplying
                        // the resolution by the same ratio keeps the physical size: 2479 x 3508 at
                        // 300 dpi with ratio 0.456 becomes 1130 x 1600 at about 136.8 dpi, still
                        // 842/72 = 11.7 inches tall.
                        ExportImage(pdfEdit, createEntity.PageNumber, ImageFormat.Jpeg, imageEntity.Width, imageEntity.Height, tempFileInfo.FullName);

                        //解像度を変換して保存(描画用のテンポラリに直接保存しない)
                        RawImageUtility.SetResolution(tempFileInfo.FullName, createEntity.SaveFilePath, imageEntity.Resolution * ratio);
                    }
                    finally
                    {
                        if (tempDir != null)
                        {
                            IOHelper.DeleteLocalDirectory(tempDir);
                        }
                    }
                }
                else
                {
                    // isShrink is assigned on both branches because it is an out parameter; false
                    // tells the caller the page was exported without scaling.
                    isShrink = false;
                    pdfEdit.ExportImage(createEntity.PageNumber, ImageFormat.Jpeg, createEntity.SaveFilePath, true);
                }
            }
        }

        /// <summary>
        /// 1枚画像のpdfかどうか検査する
        /// </summary>
        /// <param name="pageInfo">ページ情報</param>
        /// <param name="fileInfo">ファイル情報</param>
        /// <returns></returns>
        private static bool IsOnePicturePage(Rk2PdfPageInfo pageInfo, Rk2PdfFileInfo fileInfo)
        {
            // A page counts as a single picture only if it holds exactly one image and its PdfType
            // is not 3.
            return pageInfo.PageImages.Count == 1 && pageInfo.PdfType != 3;
        }

        /// <summary>
        /// スキャナで作成したpdfかどうか検査する
        /// </summary>
        /// <param name="fileInfo">ファイル情報</param>
        /// <param name="pdfFolderPath">pdfルートフォルダパス（ScanResult.iniが置いてあるディレクトリ）</param>
        /// <returns></returns>
        private static bool IsScannedPdf(Rk2PdfFileInfo fileInfo, string pdfFolderPath)
        {
            // Creator is checked for null or empty before Contains. The match is case-sensitive,
            // so only the exact spelling of the constant counts.
            bool cretorFlg = !string.IsNullOrEmpty(fileInfo.Creator) && fileInfo.Creator.Contains(SUPPORT_CREATOR_SCANSNAP);
            // Either test alone marks the PDF as scanned, so a file with a matching Creator needs
            // no ScanResult.ini in its folder.
            bool scanResultFlg = EntityUtility.IsThereScanResultIni(pdfFolderPath);
            //NOTE Officeのpdf出力ではなぜか「Creator」に製品名がはいってくるため、1枚絵ならScanResult.iniが置いてあるかどうかで判定とっている

            return cretorFlg || scanResultFlg;
        }
        
        /// <summary>
        /// 取得する画像（pdf）に表示するサイズを求める
        /// </summary>
        /// <param name="pageInfo">ページ情報</param>
        /// <param name="pageNumber">ページ番号</param>
        /// <param name="imageEntity"></param>
        private static void GetSize(Rk2PdfPageInfo pageInfo, int pageNumber, ref ImageEntity imageEntity)
        {
            // 解像度を取得
            imageEntity.Resolution = pageInfo.PageImages.Count > 0 ? pageInfo.PageImages[0].Resolution : 0;

            // 取得したい解像度に合わせた幅と高さを取得
            imageEntity.Width = pageInfo.Width / 72.0 * imageEntity.Resolution;
            // Page sizes in points are divided by 72 points per inch and multiplied by the image
            // resolution. For example, an A4 page of 595 x 842 points at 300 dpi gives about 2479
            // x 3508 pixels. A page without images gets resolution 0, and both sizes become 0.
            imageEntity.Height = pageInfo.Height / 72.0 * imageEntity.Resolution;
        }

        /// <summary>
        /// 実際に取得する画像（pdf）に表示するサイズを求める
        /// </summary>
        /// <param name="maxImageSize">最大サイズ</param>
        /// <param name="imageEntity"></param>
        /// <returns>リサイズ比率</returns>
        private static double CalcSize(int maxImageSize, ref ImageEntity imageEntity)
        {
            // Scaling happens when either edge reaches maxImageSize: the longer edge is set to the
            // maximum and the other is scaled by the same ratio. For example, 2479 x 3508 with a
            // maximum of 1600 gives ratio 1600/3508 = 0.456 and a size of 1130 x 1600.
            double ratio = 1; // 解像度の割合比（比較用）
            // 画像表示エリアの広さを上回る場合
            if (imageEntity.Width >= maxImageSize || imageEntity.Height >= maxImageSize)
            {
                // 画像の幅のほうが大きい場合
                if (imageEntity.Width > imageEntity.Height)
                {
                    // 広さから倍率をもとめて、解像度をさげる
                    ratio = maxImageSize / imageEntity.Width;
                    imageEntity.Width = maxImageSize;
                    imageEntity.Height = imageEntity.Height * ratio;
                }
                else
                {
                    // 広さから倍率をもとめて、解像度をさげる
                    ratio = maxImageSize / imageEntity.Height;
                    // Square images fall into this branch too, because the width branch needs
                    // Width strictly greater than Height.
                    imageEntity.Height = maxImageSize;
                    imageEntity.Width = imageEntity.Width * ratio;
                }
            }

            // Returns 1 when no scaling was needed. Otherwise, for a positive maxImageSize, it
            // returns a factor of at most 1 that the caller also applies to the resolution.
            return ratio;
        }

        #endregion

        #region 画像作成（Rk独自jpg）

        /// <summary>
        /// pdfから各種画像を作成(対象外pdfはform_renewで読み替え)
        /// NOTE dllがもてるまでの一時的な対応
        /// </summary>
        /// <param name="createEntity">作成情報</param>
        public static void CreateImageFromSupportPdf(CreateRequestEntity createEntity)
        {
            using (Rk2PdfEdit pdfEdit = new Rk2PdfEdit())
            {
                // ユーティリティクラスのエンティティを定義してください
                ImageEntity imageEntity = new ImageEntity();

                pdfEdit.OpenPDF(createEntity.OpenFilePath);
                bool exceptionFlag = false;
                // The flag is set straight after OpenPDF and never cleared, so the finally block
                // closes the PDF after success and after an exception alike.
                exceptionFlag = true;
                try
                {
                    // 対象を含む操作対象となるPDFの大きさを計算
                    Rk2PdfPageInfo pageInfo = pdfEdit.GetPageInfo(createEntity.PageNumber);
                    Rk2PdfFileInfo fileInfo = pdfEdit.GetFileInfo();
                    GetSize(pageInfo, createEntity.PageNumber, ref imageEntity);

                    // jpgかtiffか判定
                    int colerType = pageInfo.PageImages[0].ColorType;
                    ImageFormat imageFormat;
                    string newExtension;
                    // The first page image decides the format, so the page must contain at least
                    // one image: ColorType 3 selects TIFF and every other value selects JPEG.
                    if (colerType == 3)
                    {
                        // tiff
                        imageFormat = ImageFormat.Tiff;
                        newExtension = ".tif";
                        // SaveFilePath is rewritten on the caller's entity, so after the call it
                        // holds the real output path. For example, "out\p1.png" becomes
                        // "out\p1.tif" or "out\p1.jpg".
                        createEntity.SaveFilePath = Path.Combine(Path.GetDirectoryName(createEntity.SaveFilePath), Path.GetFileNameWithoutExtension(createEntity.SaveFilePath) + newExtension);
                    }
                    else
                    {
                        //jpg
                        imageFormat = ImageFormat.Jpeg;
                        newExtension = ".jpg";
                        createEntity.SaveFilePath = Path.Combine(Path.GetDirectoryName(createEntity.SaveFilePath), Path.GetFileNameWithoutExtension(createEntity.SaveFilePath) + newExtension);
                    }

                    // The source path and page number are passed to this call directly, apart from
                    // the PDF opened above, together with the adjusted output path and chosen
                    // format.
                    pdfEdit.CreateSatisfactoryImageForSsBook(createEntity.OpenFilePath, createEntity.PageNumber,
                        createEntity.SaveFilePath, imageFormat);
                    System.GC.Collect();
                }
                finally
                {
                    if (exceptionFlag)
                    {
                        pdfEdit.ClosePDF();
                    }
                }
            }
        }

        /// <summary>
        /// 縦横を指定するとき用（TiffやJpgの色の圧縮率など設定する場合はこちら）
        /// </summary>
        /// <param name="pdfEdit"></param>
        /// <param name="pageNumber"></param>
        /// <param name="imageFormat"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="saveFilePath"></param>
        private static void ExportImage(Rk2PdfEdit pdfEdit, int pageNumber, ImageFormat imageFormat, double width, double height, string saveFilePath)
        {
            // Renders the page at the requested pixel size, truncating fractions, so 1130.6
            // becomes 1130. The caller sets the resolution on the saved file afterwards.
            BitmapImage bitmapImage = pdfEdit.GetAsBitmapImage(pageNumber, (int)width, (int)height, true);
            byte[] jpgData = RawImageUtility.GetEncodedImageData(bitmapImage, ".jpg");
            // 解像度の変更はtempで行う
            RawImageUtility.SaveImageData(jpgData, saveFilePath);
        }

        /// <summary>
        /// 縦横を指定しないとき用（とりあえずかな）
        /// </summary>
        /// <param name="pdfEdit"></param>
        /// <param name="pageNumber"></param>
        /// <param name="imageFormat"></param>
        /// <param name="ev"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="saveFilePath"></param>
        private static void ExportImage(Rk2PdfEdit pdfEdit, int pageNumber, ImageFormat imageFormat, EncoderValue ev, double width, double height, string saveFilePath)
        {
            Stream bmpStream = null;
            Stream tiffStream = null;
            Image saveImage = null;

            try
            {
                // ビットマップを取得する
                bmpStream = pdfEdit.GetAsBitmapStream(pageNumber, Rk2PdfEdit.BitmapDataFrom.RenderingImage);
                // For TIFF output, the bitmap stream is first copied into memory with its pixel
                // data inverted.
                if (imageFormat == ImageFormat.Tiff)
                {
                    // モノクロはそのままでは上下反転しているため表示の際は反転フラグを使っている
                    // tiffのため反転しないように自分でする
                    // http://okwave.jp/qa/q9180307.html
                    tiffStream = new MemoryStream();
                    int b;
                    // ファイルヘッダをそのままコピー
                    for (int i = 1; i <= 0x36; i++)
                    {
                        b = bmpStream.ReadByte();
                        tiffStream.WriteByte((byte)b);
                    }
                    // パレットをそのままコピー
                    for (int i = 1; i <= 4 * 2; i++)
                    {
                        b = bmpStream.ReadByte();
                        tiffStream.WriteByte((byte)b);
                    }

                    // イメージデータを反転しながらコピー
                    long count = bmpStream.Length - (0x36 + 8);
                    for (long i = 0; i < count; i++)
                    {
                        b = bmpStream.ReadByte();
                        tiffStream.WriteByte((byte)((byte)b ^ 0xFF));
                    }

                    bmpStream.Dispose();
                    tiffStream.Seek(0, SeekOrigin.Begin);
                    // The inverted copy replaces bmpStream, and tiffStream is cleared so the
                    // finally block disposes that memory stream only once.
                    bmpStream = tiffStream;
                    tiffStream = null;
                }

                // イメージを作成する
                saveImage = Image.FromStream(bmpStream);

                // 保存する
                if (imageFormat == ImageFormat.Jpeg)
                {
                    ImageCodecInfo ici = GetEncoderInfo("image/jpeg");
                    var ep = new EncoderParameters(1);
                    // JPEG is saved with a Compression parameter of CompressionNone, and TIFF
                    // below with CCITT4.
                    var ep1 = new EncoderParameter(Encoder.Compression, (long)EncoderValue.CompressionNone);
                    ep.Param[0] = ep1;

                    saveImage.Save(saveFilePath, ici, ep);
                }
                else
                {
                    ImageCodecInfo ici = GetEncoderInfo("image/tiff");
                    var ep = new EncoderParameters(1);
                    // CCITT Group 4 compression is for bilevel images, which matches the two-entry
                    // palette carried over from the bitmap.
                    var ep1 = new EncoderParameter(Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                    ep.Param[0] = ep1;

                    saveImage.Save(saveFilePath, ici, ep);
                }

            }
            finally
            {
                if (bmpStream != null)
                {
                    // 切り出し用メモリストリームを開放
                    bmpStream.Close();
                    bmpStream.Dispose();
                    bmpStream = null;
                }

                if (tiffStream != null)
                {
                    // 切り出し用メモリストリームを開放
                    tiffStream.Close();
                    tiffStream.Dispose();
                    tiffStream = null;
                }

                // The image is disposed last. GDI+ needs the stream an Image was loaded from to
                // stay open while the image is used, and Save has finished by this point.
                if (saveImage != null)
                {
                    saveImage.Dispose();
                    saveImage = null;
                }
            }
        }

        /// <summary>
        /// imgeのencorderを取得する
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                // Returns the first installed encoder whose MIME type matches exactly, or null
                // when none does.
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        #endregion

    }
}
