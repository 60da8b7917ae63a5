/*
 * Loads, measures, shrinks, re-encodes, splits and joins image files, using both WPF imaging and
 * System.Drawing. Size and DPI checks read only metadata through NoCacheLoad. Shrinking has two
 * paths. ShrinkImage resizes with GetThumbnailImage in one GDI+ pass. Shrink has ShrinkImageRaw
 * decode at reduced size into a temporary file, then rewrites it with SetResolutionImage so the
 * DPI drops by the same factor. LoadImageData, CreateImage, GetEncodedImageData and SaveImageData
 * carry data between file bytes, decoded images and encoded bytes.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Media;

using TELDANEX.Raku2.Core.WaitDataFileEdit;
using Common.Library;

namespace Common.Library.Utility
{
    /// <summary>
    /// Only static helpers; each call opens the files it needs, and nothing is kept between calls.
    /// </summary>
    public class RawImageUtility
    {
        /// <summary>
        /// Returns true when either pixel dimension is strictly greater than the threshold. With
        /// 2000, a 2000x1500 image gives false and a 2001x1500 image gives true.
        /// </summary>
        public static bool IsLargeImageBySize(string imageFile, int thresholdSize)
        {
            BitmapImage bi = NoCacheLoad(imageFile);
            if (bi.PixelWidth > thresholdSize
             || bi.PixelHeight > thresholdSize)
            {
                //大きすぎるのでリサイズが必要
                return true;
            }
            else
            {
                //大きくないのでリサイズは不要
                return false;
            }
        }


        /// <summary>
        /// Unlike the size check, this one is inclusive and either axis is enough. With threshold
        /// 300, an image at 300 x 72 DPI already returns true.
        /// </summary>
        public static bool IsLargeImageByDpi(string imageFile, int thresholdDpi)
        {
            BitmapImage bi = NoCacheLoad(imageFile);
            if (bi.DpiX >= thresholdDpi
             || bi.DpiY >= thresholdDpi)
            {
                //ImageBox描画モードが過負荷
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Both ref arguments are overwritten with the file's horizontal and vertical DPI; their
        /// incoming values are ignored.
        /// </summary>
        public static void GetImageDpi(string imageFile, ref double dpiX, ref double dpiY)
        {
            BitmapImage bi = NoCacheLoad(imageFile);
            dpiX = bi.DpiX;
            dpiY = bi.DpiY;
        }

        /// <summary>
        /// 画像を指定された幅に縮小する
        /// </summary>
        /// <param name="inFile">画像パス</param>
        /// <param name="width">最大幅</param>
        public static ImageSource ShrinkImageByWidth(string inFile, double width)
        {
            //サイズをもとに戻して固める。
            byte[] imageData = RawImageUtility.LoadImageData(inFile);
            // A height of 0 leaves DecodePixelHeight unset in CreateImage, so WPF keeps the aspect
            // ratio while decoding to the given width. The int cast drops any fraction of width.
            ImageSource srcBmp = CreateImage(imageData, (int)width, 0);
            // Freezing makes the image read-only and usable from threads other than the one that
            // created it.
            if (srcBmp.CanFreeze)
            {
                srcBmp.Freeze();
            }

            return srcBmp;
        }

        /// <summary>
        /// 指定された画像を縮小しMemoryStreamとして返却する
        /// </summary>
        public static System.IO.Stream ShrinkImageOnMemoryByWidth(string inFile, double width)
        {
            byte[] imageData = RawImageUtility.LoadImageData(inFile);
            // The cast holds because CreateImage builds a BitmapImage whenever the data is not
            // null.
            BitmapImage srcBmp = (BitmapImage)CreateImage(imageData, (int)width, 0);
            // The image is re-encoded in the format that matches the input's extension. The
            // returned MemoryStream starts at position 0.
            byte[] imageData2 = RawImageUtility.GetEncodedImageData(srcBmp, Path.GetExtension(inFile));
            return new MemoryStream(imageData2);
        }


        /// <summary>
        /// 画像を縮小してファイルに保存する
        /// </summary>
        public static void Shrink(string inFile, string outFile, double size = 0)
        {
            string tempDir = IOHelper.CreateTempDir(null, null);
            // The intermediate file gets a unique name in a fresh temporary directory and keeps
            // the input's extension, so ShrinkImageRaw encodes it in the input's format.
            FileInfo outFI = Dorbetra.Common.Library.IO.IOHelper.CreateUniqueFileName(tempDir, Path.GetExtension(inFile));

            // The scale returned by ShrinkImageRaw is passed on, so SetResolutionImage multiplies
            // the DPI by the same factor and the physical size stays the same. Example: 4000x3000
            // at 300 DPI with size 1000 gives scale 0.25, a 1000x750 image and 75 DPI, both 13.3
            // inches wide.
            double scale = ShrinkImageRaw(inFile, outFI.FullName, (int)size);
            SetResolutionImage(outFI.FullName, outFile, scale);


            //--一時フォルダの削除
            IOHelper.DeleteLocalDirectory(tempDir);
        }


        /// <summary>
        /// This single-pass GDI+ version sets the longer side to size, or halves both sides when
        /// size is 0, and scales the output DPI by the same factor.
        /// </summary>
        public static void ShrinkImage(string inFile, string outFile, double size = 0)
        {
            double w = 0, h = 0, scale = 0;

            Bitmap org = null;

            try
            {
                // On OutOfMemoryException the load is tried once more after a forced collection; a
                // second failure propagates. GDI+ also reports unreadable image data this way, so
                // such a file fails on both attempts.
                org = System.Drawing.Image.FromFile(inFile, true) as Bitmap;
            }
            catch (OutOfMemoryException)
            {
                GC.Collect();    //一度全てのメモリを開放する
                org = System.Drawing.Image.FromFile(inFile, true) as Bitmap;
            }

            w = org.Width;
            h = org.Height;

            // A size of 0 halves both sides: 4000x3000 becomes 2000x1500 with scale 0.5.
            if (size == 0)
            {
                scale = 0.5f;
                w = (int)(w * scale);
                h = (int)(h * scale);
            }
            else
            {
                // Otherwise the longer side becomes size and the other follows the ratio; a square
                // image takes the height branch. Example: size 1000 on 3000x4000 gives scale 0.25,
                // h 1000 and w 750.
                if (w > h)
                {
                    scale = size / w;
                    w = (float)size;
                    h = (int)(h * scale);
                }
                else
                {
                    scale = size / h;
                    h = (float)size;
                    w = (int)(w * scale);
                }
            }

            Bitmap target = null;
            try
            {
                // Produces a resized copy at exactly (w, h). This uses the same single retry after
                // a collection as the load above.
                target = org.GetThumbnailImage((int)w, (int)h, null, IntPtr.Zero) as Bitmap; ;
            }
            catch (OutOfMemoryException)
            {
                GC.Collect();    //一度全てのメモリを開放する
                target = org.GetThumbnailImage((int)w, (int)h, null, IntPtr.Zero) as Bitmap;
            }

            // Scaling the DPI by the pixel scale keeps the physical size: 300 DPI at scale 0.25
            // becomes 75.
            float resHoizontal = (float)(org.HorizontalResolution * scale);
            float resVertical = (float)(org.VerticalResolution * scale);

            // The target is an independent copy, so the source can be disposed before saving,
            // which releases the file that Image.FromFile holds open.
            org.Dispose();

            target.SetResolution(resHoizontal, resVertical);

            // Quality 25, on GDI+'s 0 to 100 scale, is passed to whichever codec matches the input
            // extension.
            System.Drawing.Imaging.EncoderParameters encoder = new System.Drawing.Imaging.EncoderParameters();
            //圧縮率
            encoder.Param[0] = new System.Drawing.Imaging.EncoderParameter(
                                        System.Drawing.Imaging.Encoder.Quality, (long)25);
            // The codec is chosen from inFile's extension, not outFile's.
            System.Drawing.Imaging.ImageCodecInfo info = GetEncoderInfo(Path.GetExtension(inFile));
            // This saves with a single attempt, without the retry loop of SaveImageData.
            target.Save(outFile, info, encoder);

            target.Dispose();
        }

        /// <summary>
        /// Rewrites the image with both DPI values set to resolution; the pixels themselves are
        /// unchanged.
        /// </summary>
        public static void SetResolution(string inFile, string outFile, double resolution)
        {
            Bitmap org = null;
            try
            {
                org = System.Drawing.Image.FromFile(inFile, true) as Bitmap;
            }
            catch (OutOfMemoryException)
            {
                GC.Collect();    //一度全てのメモリを開放する
                org = System.Drawing.Image.FromFile(inFile, true) as Bitmap;
            }


            Bitmap target = null;
            try
            {
                // Copying into a new Bitmap lets org be disposed before saving. Image.FromFile
                // keeps the source file open until disposal, so this way outFile can be the same
                // path as inFile.
                target = new System.Drawing.Bitmap(org);
            }
            catch (OutOfMemoryException)
            {
                GC.Collect();    //一度全てのメモリを開放する
                target = new System.Drawing.Bitmap(org);
            }

            float resHoizontal = (float)resolution;
            float resVertical = (float)resolution;

            org.Dispose();

            target.SetResolution(resHoizontal, resVertical);

            System.Drawing.Imaging.EncoderParameters encoder = new System.Drawing.Imaging.EncoderParameters();
            //圧縮率
            encoder.Param[0] = new System.Drawing.Imaging.EncoderParameter(
                                        System.Drawing.Imaging.Encoder.Quality, (long)25);
            System.Drawing.Imaging.ImageCodecInfo info = GetEncoderInfo(Path.GetExtension(inFile));
            // Saving goes through SaveImageData, which retries after a failed write.
            SaveImageData(target, outFile, info, encoder);

            target.Dispose();
        }


        /// <summary>
        /// Works like SetResolution, but multiplies each original DPI by scale instead of setting a
        /// fixed value. Scale 0.5 turns 300x300 DPI into 150x150.
        /// </summary>
        public static void SetResolutionImage(string inFile, string outFile, double scale)
        {
            Bitmap org = null;
            try
            {
                org = System.Drawing.Image.FromFile(inFile, true) as Bitmap;
            }
            catch (OutOfMemoryException)
            {
                GC.Collect();    //一度全てのメモリを開放する
                org = System.Drawing.Image.FromFile(inFile, true) as Bitmap;
            }

            Bitmap target = null;
            try
            {
                target = new System.Drawing.Bitmap(org);
            }
            catch (OutOfMemoryException)
            {
                GC.Collect();    //一度全てのメモリを開放する
                target = new System.Drawing.Bitmap(org);
            }

            float resHoizontal = (float)(org.HorizontalResolution * scale);
            float resVertical = (float)(org.VerticalResolution * scale);

            org.Dispose();

            target.SetResolution(resHoizontal, resVertical);

            System.Drawing.Imaging.EncoderParameters encoder = new System.Drawing.Imaging.EncoderParameters();
            //圧縮率
            encoder.Param[0] = new System.Drawing.Imaging.EncoderParameter(
                                        System.Drawing.Imaging.Encoder.Quality, (long)25);
            System.Drawing.Imaging.ImageCodecInfo info = GetEncoderInfo(Path.GetExtension(inFile));
            SaveImageData(target, outFile, info, encoder);

            target.Dispose();
        }

        /// <summary>
        /// Maps the extension, ignoring case, to a MIME type, then returns the first installed GDI+
        /// encoder with that MIME type, or null when none matches. ".JPG" and ".jpeg" both resolve
        /// to image/jpeg.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string extension)
        {
            string mineType = null;

            switch (extension.ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    mineType = "image/jpeg";
                    break;
                case ".bmp":
                    mineType = "image/bmp";
                    break;
                case ".png":
                    mineType = "image/png";
                    break;
                case ".tif":
                case ".tiff":
                    mineType = "image/tiff";
                    break;
                case ".gif":
                    mineType = "image/gif";
                    break;
            }

            System.Drawing.Imaging.ImageCodecInfo[] info =
                System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            foreach (System.Drawing.Imaging.ImageCodecInfo ici in info)
            {
                if (ici.MimeType == mineType)
                {
                    return ici;
                }
            }

            return null;

        }

        /// <summary>
        /// Decodes the image at reduced size with WPF, writes it to outFile in the format of
        /// outFile's extension, and returns the scale factor for callers that adjust DPI.
        /// </summary>
        public static double ShrinkImageRaw(string inFile, string outFile, int size = 0)
        {
            double w = 0, h = 0, scale = 0;

            // Only the pixel size is read here; the reference is dropped right after.
            BitmapImage org = NoCacheLoad(inFile);

            w = org.PixelWidth;
            h = org.PixelHeight;
            org = null;

            // A size of 0 halves only the longer side and passes 0 for the other. CreateImage then
            // sets one decode dimension and WPF derives the other from the aspect ratio: 4000x3000
            // gives w 2000 and h 0.
            if (size == 0)
            {
                scale = 0.5f;
                if (w > h)
                {
                    w = (int)(w * scale);
                    h = 0;
                }
                else
                {
                    w = 0;
                    h = (int)(h * scale);
                }
            }
            else
            {
                // With a size, both dimensions are given explicitly. Size 1000 on 4000x3000 gives
                // scale 0.25, w 1000 and h 750; size is divided by a double, so there is no
                // integer truncation.
                if (w > h)
                {
                    scale = size / w;
                    w = (int)size;
                    h = (int)(h * scale);
                }
                else
                {
                    scale = size / h;
                    h = (int)size;
                    w = (int)(w * scale);
                }
            }


            byte[] imageData = LoadImageData(inFile);
            ImageSource target = CreateImage(imageData, (int)w, (int)h);

            byte[] targetData = RawImageUtility.GetEncodedImageData(target, Path.GetExtension(outFile));
            SaveImageData(targetData, outFile);

            // References are dropped and a collection is forced so the full-size byte array and
            // the decoded bitmap are freed before returning.
            targetData = null;
            target = null;
            imageData = null;
            GC.Collect();

            return scale;
        }

        /// <summary>
        /// Loads through a file URI with no caching and with colour profiles ignored; callers use
        /// only the pixel size and DPI. new Uri needs an absolute path and throws
        /// UriFormatException for a relative one.
        /// </summary>
        private static BitmapImage NoCacheLoad(string imageFile)
        {
            BitmapImage initialBitmap = new BitmapImage();
            initialBitmap.BeginInit();
            initialBitmap.CacheOption = BitmapCacheOption.None;
            initialBitmap.CreateOptions |= BitmapCreateOptions.IgnoreColorProfile;
            initialBitmap.UriSource = new Uri(imageFile);
            initialBitmap.EndInit();
            if (initialBitmap.CanFreeze)
            {
                initialBitmap.Freeze();
            }

            return initialBitmap;
        }


        /// <summary>
        /// Reads the whole file into one byte array. FileShare.Read lets other readers open the
        /// file at the same time.
        /// </summary>
        private static byte[] LoadImageData(string filePath)
        {
            FileStream stream = null;
            BinaryReader reader = null;
            try
            {
                stream = IOHelper.OpenFileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read,
                                          4096, false);
                reader = new BinaryReader(stream);
                return reader.ReadBytes((int)stream.Length);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }

                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. FileShare.Read lets others read it while it
        /// is written.
        /// </summary>
        public static void SaveImageData(byte[] imageData, string filePath)
        {
            FileStream stream = null;
            BinaryWriter writer = null;
            try
            {
                stream = IOHelper.OpenFileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, false);
                writer = new BinaryWriter(stream);
                writer.Write(imageData);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }

                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns null for null data. Only positive decode sizes are applied: both 0 decodes at
        /// full size, and one alone keeps the aspect ratio. With CacheOption None the pixels are
        /// read from the MemoryStream over imageData when the image is used.
        /// </summary>
        private static ImageSource CreateImage(byte[] imageData, int decodePixelWidth, int decodePixelHeight)
        {
            if (imageData == null)
            {
                return null;
            }

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            if (decodePixelWidth > 0)
            {
                image.DecodePixelWidth = decodePixelWidth;
            }
            if (decodePixelHeight > 0)
            {
                image.DecodePixelHeight = decodePixelHeight;
            }
            image.StreamSource = new MemoryStream(imageData);
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            image.CacheOption = BitmapCacheOption.None;
            image.EndInit();
            return image;
        }

        public static byte[] GetEncodedImageData(ImageSource image, string extension)
        {
            byte[] data = null;
            BitmapEncoder encoder = null;


            // The encoder is picked from the extension, ignoring case. ".wmp" selects
            // WmpBitmapEncoder, which has no entry in GetEncoderInfo.
            switch (extension.ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case ".png":
                    encoder = new PngBitmapEncoder();
                    break;
                case ".tif":
                case ".tiff":
                    encoder = new TiffBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                case ".wmp":
                    encoder = new WmpBitmapEncoder();
                    break;
                default:
                    break;
            }

            // Only BitmapSource images are encoded; any other ImageSource gives null.
            if (image is BitmapSource)
            {

                MemoryStream stream = null;
                BinaryReader reader = null;

                try
                {
                    stream = new MemoryStream();

                    // The image is encoded as one frame into memory, then the stream is rewound
                    // and copied into a byte array of exactly its length.
                    encoder.Frames.Add(BitmapFrame.Create(
                                    image as BitmapSource));
                    encoder.Save(stream);
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    data = new byte[stream.Length];
                    reader = new BinaryReader(stream);
                    reader.Read(data, 0, (int)stream.Length);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (stream != null)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Tries Save once. On any exception it retries up to FA_RETRY_COUNT times, sleeping
        /// FA_RETRY_INTERVAL milliseconds before each try. The first success returns, and if all
        /// retries fail the last exception is thrown. Example: count 3 and interval 500 allow four
        /// attempts with 1.5 seconds of waiting.
        /// </summary>
        public static void SaveImageData(System.Drawing.Bitmap bitmap, string filepath, System.Drawing.Imaging.ImageCodecInfo codec, System.Drawing.Imaging.EncoderParameters encoders)
        {
            try
            {
                bitmap.Save(filepath, codec, encoders);
                return;
            }
            catch (Exception)
            {
                int retryCount = Setting.ApplicationConfig.FA_RETRY_COUNT;
                int waitTimeSpparkMsec = Setting.ApplicationConfig.FA_RETRY_INTERVAL;

                Exception exp = null;
                for (int i = 0; i < retryCount; i++)
                {
                    System.Threading.Thread.Sleep(waitTimeSpparkMsec);
                    try
                    {
                        bitmap.Save(filepath, codec, encoders);
                        return;
                    }
                    catch (Exception ex2)
                    {
                        exp = ex2;
                    }
                }
                throw exp;
            }
        }

        /// <summary>
        /// 指定された画像ファイルを分割する
        /// </summary>
        /// <param name="srcFilePath">対象画像パス</param>
        /// <param name="outDirPath">出力ディレクトリパス</param>
        /// <param name="cutWidth">分割位置</param>
        /// <returns>分割されたデータのパス配列（左・右分割）</returns>
        public static string[] DivideImage(string srcFilePath, string outDirPath, int cutWidth)
        {
            // Splits at cutWidth: the left part covers columns 0 to cutWidth-1 and the right part
            // the rest. Width 1000 with cut 400 gives halves 400 and 600 wide. Both rectangles are
            // valid only when cutWidth is between 1 and the width minus 1.
            Bitmap source = System.Drawing.Image.FromFile(srcFilePath, true) as Bitmap;

            int sourceWidth = source.Width;
            int sourceHeight = source.Height;

            string orgName = System.IO.Path.GetFileNameWithoutExtension(srcFilePath);
            string extension = System.IO.Path.GetExtension(srcFilePath);

            string[] outFilePath = new string[2];

            //left
            System.Drawing.Image destLeft = source.Clone(new System.Drawing.Rectangle(0, 0, cutWidth, sourceHeight), source.PixelFormat);
            // Output names add "_left" or "_right" to the source file name and keep its extension:
            // "page.jpg" becomes "page_left.jpg" in outDirPath.
            outFilePath[0] = Path.Combine(outDirPath, orgName + "_left" + extension);
            // Both halves are encoded as JPEG.
            destLeft.Save(outFilePath[0], System.Drawing.Imaging.ImageFormat.Jpeg);
            destLeft.Dispose();
            destLeft = null;

            //right
            destLeft = source.Clone(new System.Drawing.Rectangle(cutWidth, 0, sourceWidth - cutWidth, sourceHeight), source.PixelFormat);
            // The right half reuses the destLeft variable; the path array always holds left first,
            // then right.
            outFilePath[1] = Path.Combine(outDirPath, orgName + "_right" + extension);
            destLeft.Save(outFilePath[1], System.Drawing.Imaging.ImageFormat.Jpeg);
            destLeft.Dispose();

            source.Dispose();

            destLeft = null;
            source = null;
            // The source and clones are already disposed; the forced collection frees what is left
            // before returning.
            GC.Collect();

            return outFilePath;
        }

        /// <summary>
        /// 左右の画像を連結して合体させる
        /// </summary>
        public static void CombineImage(string leftFilePath, string rightFilePath, string outFilePath)
        {
            // Sizes are read through NoCacheLoad. The output is the sum of both widths by the
            // smaller height, so the taller image is cut at the bottom: 800x600 left and 700x580
            // right give 1500x580.
            BitmapImage org = NoCacheLoad(leftFilePath);
            int pixelWidth = org.PixelWidth;
            int pixelHeight = org.PixelHeight;
            org = null;

            org = NoCacheLoad(rightFilePath);
            int rightWidth = org.PixelWidth;
            pixelHeight = Math.Min(pixelHeight, org.PixelHeight);
            org = null;

            Bitmap leftBMP = System.Drawing.Image.FromFile(leftFilePath) as Bitmap;
            Bitmap combined = new Bitmap(pixelWidth + rightWidth, pixelHeight);
            // Pixels are copied one by one with GetPixel and SetPixel; the left image fills
            // columns 0 to pixelWidth-1.
            for (int x = 0; x < pixelWidth; x++)
            {
                for (int y = 0; y < pixelHeight; y++)
                {
                    combined.SetPixel(x, y, leftBMP.GetPixel(x, y));
                }
            }
            leftBMP.Dispose();
            leftBMP = null;


            Bitmap rightBMP = System.Drawing.Image.FromFile(rightFilePath) as Bitmap;
            for (int x = 0; x < rightWidth; x++)
            {
                for (int y = 0; y < pixelHeight; y++)
                {
                    // The right image is offset by the left image's width, so its column 0 lands
                    // at pixelWidth.
                    combined.SetPixel(pixelWidth + x, y, rightBMP.GetPixel(x, y));
                }
            }
            rightBMP.Dispose();
            rightBMP = null;


            // The combined image is written only after both sources have been copied and disposed.
            combined.Save(outFilePath);
            combined.Dispose();
            combined = null;
            GC.Collect();
        }


    }
}
