/*
 * Static helpers for WPF bitmaps: copying raw pixels out of a BitmapSource, encoding one to a file
 * with an encoder type chosen by the caller, and building a BitmapImage from a file path or an
 * application resource. The loaders set every option between BeginInit and EndInit, because a
 * BitmapImage accepts no option changes after EndInit.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.IO;
using _selmeTro.Common.Wpf.Utility;

namespace selmeTro.Common.Library.Utility
{
    public class ImageUtility
    {
        /// <summary>
        /// BitmapImageからbyte配列を取得する
        /// </summary>
        public static byte[] GetImageByteArray(System.Windows.Media.Imaging.BitmapSource bi)
        {
            // Stride is the number of bytes per row, rounded up to whole bytes with no extra
            // padding. For example, 10 pixels at 24 bits give (240 + 7) / 8 = 30, and 3 pixels at
            // 1 bit give 1.
            int stride = (bi.PixelWidth * bi.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * bi.PixelHeight];

            // The array holds stride * PixelHeight bytes, the size CopyPixels needs for the whole
            // image.
            bi.CopyPixels(pixels, stride, 0);

            return pixels;
        }

        /// <summary>
        /// BitmapSource を指定の画像ファイルとして保存する
        /// </summary>
        /// <param name="bitmapSource">保存するBitmapSource</param>
        /// <param name="fileName">保存先のファイル</param>
        /// <returns>保存に成功した場合はtrue、失敗した場合はfalse</returns>    
        public static bool WriteTransformedBitmapToFile<EncoderType>
        (System.Windows.Media.Imaging.BitmapSource bitmapSource, string fileName) where EncoderType : System.Windows.Media.Imaging.BitmapEncoder, new()
        {
            // A null or empty file name, or a null source, returns false before anything is
            // created.
            if (string.IsNullOrEmpty(fileName) || bitmapSource == null)
            {
                return false;
            }

            System.Windows.Media.Imaging.BitmapFrame frame = System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource);

            // The new() constraint lets the type argument pick any concrete encoder, such as
            // PngBitmapEncoder.
            EncoderType encoder = new EncoderType();

            encoder.Frames.Add(frame);

            FileStream stream = null;

            // Only opening and saving are guarded here. Any exception inside returns false, while
            // an exception from BitmapFrame.Create above propagates to the caller.
            try
            {
                //ファイルに保存
                stream = FileUtility.OpenFileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 4096, false);
                encoder.Save(stream);
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                // Runs on both success and failure, so the stream is closed even when Save throws.
                // FileMode.Create overwrites an existing file.
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }

            return true;
        }

        public static System.Windows.Media.Imaging.BitmapImage LoadBitmapImage(string filePath, BitmapCacheOption option, int decodePixelWidth = -1, int decodePixelHeight = -1)
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();

            bitmap.BeginInit();
            bitmap.CacheOption = option;
            // new Uri requires an absolute path or URI; a relative path throws UriFormatException.
            bitmap.UriSource = new Uri(filePath);

            // ColorProfile警告回避
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;

            // -1 means the decode size is left unset and the image decodes at its own size.
            // Setting only one dimension keeps the aspect ratio.
            if (decodePixelWidth!=-1)
            {
                bitmap.DecodePixelWidth = decodePixelWidth;
            }

            if (decodePixelHeight!=-1)
            {
                bitmap.DecodePixelHeight = decodePixelHeight;
            }

            bitmap.EndInit();

            return bitmap;
        }

        public static System.Windows.Media.Imaging.BitmapImage LoadBitmapImage(
            string filePath,
            BitmapCacheOption cacheOption,
            BitmapCreateOptions createOptions,
            int decodePixelWidth = -1,
            int decodePixelHeight = -1)
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();

            bitmap.BeginInit();
            bitmap.CacheOption = cacheOption;
            bitmap.UriSource = new Uri(filePath);

            // Same steps as the overload above, except that the caller supplies CreateOptions
            // instead of IgnoreColorProfile.
            bitmap.CreateOptions = createOptions;

            if (decodePixelWidth != -1)
            {
                bitmap.DecodePixelWidth = decodePixelWidth;
            }

            if (decodePixelHeight != -1)
            {
                bitmap.DecodePixelHeight = decodePixelHeight;
            }

            bitmap.EndInit();

            return bitmap;
        }

        // 画像フォルダからビットマップイメージを生成する
        public static System.Windows.Media.Imaging.BitmapImage CreateBitmapImage(string resourcePath)
        {
            // RelativeOrAbsolute lets callers pass either a relative resource path or a full pack
            // URI.
            Uri uriSource = new Uri(resourcePath, UriKind.RelativeOrAbsolute);

            System.Windows.Resources.StreamResourceInfo strInfo = System.Windows.Application.GetResourceStream(uriSource);

            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = strInfo.Stream;
            // OnLoad reads the whole stream at EndInit, so the image keeps its pixels without
            // needing the stream afterwards.
            bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();

            return bitmapImage;
        }
    }
}
