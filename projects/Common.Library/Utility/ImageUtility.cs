/*
 * Draws ink strokes over an image file and returns the result either as an in-memory BitmapImage
 * or as a saved file. Each public compose method calls CreateBitmapEncoder, which loads the base
 * image (optionally shrunk through RawImageUtility) and paints it and the strokes into a
 * DrawingVisual. It then renders that visual to a RenderTargetBitmap and wraps the render in one
 * encoder frame, which the callers save into a stream. In-app results are PNG in the rendered
 * pixel format, while saved files pick an encoder from the source extension and are converted to
 * 24-bit BGR. CreateBitmap loads a System.Drawing bitmap with retries, and IsJpegExtension checks
 * a file name's extension.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using log4net;
using Common.Library.Setting;

namespace Common.Library.Utility
{
	/// <summary>
	/// 画像処理ユーティリティクラス
	/// </summary>
	public class ImageUtility
	{
        #region スタティックメンバ変数

        /// <summary>
        /// ログを取得します。
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        #region 静的メソッド
        #region 合成後の画像を返します

        /// <summary>
        /// 画像ファイルと書き込みデータ群を元に手書きを追記した画像を生成します。
        /// </summary>
        /// <param name="imagePath">画像ファイルのパス</param>
        /// <param name="strokeData">手書き文字データ群</param>
        /// <param name="pixelWidth">baseImage.Widthに合わせた時の手書きデータから抽出した文字列の大きさ</param>
        /// <returns>合成処理された画像</returns>
        public static BitmapImage CreateComposeImage(string imagePath, StrokeCollection strokeData, int pixelWidth)
        {
            BitmapImage baseImage = new BitmapImage();
            try
            {
                // pixelWidth is the width the strokes were captured against; true selects PNG and
                // keeps the rendered pixel format.
                BitmapEncoder encoder = CreateBitmapEncoder(imagePath, strokeData, pixelWidth, true);
                // The stream stays open here because the BitmapImage reads from it during EndInit.
                Stream stream = new MemoryStream();
                encoder.Save( stream );

                // ビットマップソースにストリームを指定
                baseImage.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image does not depend on
                // later reads from the stream.
                baseImage.CacheOption = BitmapCacheOption.OnLoad;
                baseImage.StreamSource = stream;
                baseImage.EndInit();
            }
            catch (FileNotFoundException fe)
            {
                throw fe;
            }

            return baseImage;
        }

        /// <summary>
        /// 画像ファイルと書き込みデータ群を元に手書きを追記した画像を生成します。
        /// </summary>
        /// <param name="imagePath">画像ファイルのパス</param>
        /// <param name="strokeData">手書き文字データ群</param>
        /// <param name="decodePixelWidth">読み込み時に圧縮する幅サイズ</param>
        /// <returns>合成処理された画像</returns>
        public static BitmapImage CreateComposeImageDecodePixel(string imagePath, StrokeCollection strokeData, int decodePixelWidth)
        {
            BitmapImage baseImage = new BitmapImage();
            try
            {
                // Passing 0 as pixelWidth skips stroke scaling, so the strokes are drawn at their
                // stored coordinates over the shrunk image.
                BitmapEncoder encoder = CreateBitmapEncoder(imagePath, strokeData, 0, true, decodePixelWidth);
                Stream stream = new MemoryStream();
                encoder.Save( stream );

                // ビットマップソースにストリームを指定
                baseImage.BeginInit();
                baseImage.CacheOption = BitmapCacheOption.OnLoad;
                baseImage.StreamSource = stream;
                baseImage.EndInit();
            }
            catch (FileNotFoundException fe)
            {
                throw fe;
            }

            return baseImage;
        }

	    /// <summary>
	    /// 画像ファイルと書き込みデータ群を元に手書きを追記した画像を生成します。
	    /// </summary>
	    /// <param name="imagePath">画像ファイルのパス</param>
	    /// <param name="strokeData">手書き文字データ群</param>
	    /// <param name="pixelWidth">baseImage.Widthに合わせた時の手書きデータから抽出した文字列の大きさ</param>
	    /// <param name="decodePixelWidth">読み込み時に圧縮する幅サイズ</param>
	    /// <returns>合成処理された画像</returns>
	    public static BitmapImage CreateComposeImageDecodePixelForThumnail(string imagePath, StrokeCollection strokeData, int pixelWidth, int decodePixelWidth)
        {
            BitmapImage baseImage = new BitmapImage();
            try
            {
                // Both sizes are used: the image is shrunk to decodePixelWidth, and the strokes
                // are scaled by the shrunk image's PixelWidth divided by pixelWidth. Example: if
                // the shrunk image is 200 pixels wide and the strokes were captured at 800, the
                // scale is 0.25.
                BitmapEncoder encoder = CreateBitmapEncoder(imagePath, strokeData, pixelWidth, true, decodePixelWidth);
                Stream stream = new MemoryStream();
                encoder.Save( stream );

                // ビットマップソースにストリームを指定
                baseImage.BeginInit();
                baseImage.CacheOption = BitmapCacheOption.OnLoad;
                baseImage.StreamSource = stream;
                baseImage.EndInit();
            }
            catch( FileNotFoundException fe )
            {
                throw fe;
            }

            return baseImage;
        }

        /// <summary>
        /// 画像ファイルと書き込みデータ群を元に手書きを追記した画像を生成します。
        /// </summary>
        /// <param name="imagePath">画像ファイルのパス</param>
        /// <param name="strokeData">手書き文字データ群</param>
        /// <param name="pixelWidth">baseImage.Widthに合わせた時の手書きデータから抽出した文字列の大きさ</param>
        /// <param name="savePath">画像の保存先パス</param>
        public static void SaveComposeImage( string imagePath, StrokeCollection strokeData, int pixelWidth, string savePath )
        {
            BitmapEncoder encoder = null;
            try
            {
                // false makes the encoder follow the source extension and converts the render to
                // Bgr24 for output to a file.
                encoder = CreateBitmapEncoder( imagePath, strokeData, pixelWidth, false );

                // The using block closes the output stream once the encoder has written into it.
                using (Stream output = IOHelper.CreateFile(savePath))
                {
                    encoder.Save( output );
                }
            }
            catch ( FileNotFoundException fe )
            {
                throw fe;
            }
        }

        /// <summary>
        /// 画像に書き込みデータを書き込んだ画像のビットマップエンコーダを取得します。
        /// </summary>
        /// <param name="imagePath">画像ファイルのパス</param>
        /// <param name="strokeData">手書き文字データ群</param>
        /// <param name="pixelWidth">baseImage.Widthに合わせた時の手書きデータから抽出した文字列の大きさ</param>
        /// <param name="isApplicationLocal">アプリケーション内部のみで使用するかどうか</param>
        /// <param name="decodePixelWidth">読み込み時に指定画像のサイズにする</param>
        /// <returns>ビットマップエンコーダ</returns>
        private static BitmapEncoder CreateBitmapEncoder( string imagePath, StrokeCollection strokeData, int pixelWidth, bool isApplicationLocal, int decodePixelWidth = -1 )
        {
            BitmapEncoder encoder = null;

            // 背景となる撮影画像をBitmapImageで生成
            BitmapImage baseImage = new BitmapImage();

            // -1 is the default that means no shrinking; any other value loads the image through
            // RawImageUtility.ShrinkImageByWidth and casts the result to BitmapImage.
            if (decodePixelWidth != -1)
            {
                baseImage = (BitmapImage)RawImageUtility.ShrinkImageByWidth(imagePath, decodePixelWidth);
            }
            else
            {
            baseImage.BeginInit();
            // IgnoreColorProfile skips the embedded color profile. OnLoad reads the whole file
            // during EndInit, so the file is not held open afterward.
            baseImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            baseImage.CacheOption = BitmapCacheOption.OnLoad;
            baseImage.UriSource = new Uri(imagePath);
            if (decodePixelWidth != -1)
            {
                baseImage.DecodePixelWidth = decodePixelWidth;
            }
            baseImage.EndInit();

            if (baseImage.CanFreeze)
            {
                // Freeze()するとスレッド間の共有使用が可能になり、高速化します
                // ※書き込み(writing)ができなくなり、書き込もうとすると InvalidOperationException が発生します
                baseImage.Freeze();
            }
            }

            try
            {
            // 画像のサイズを取得
            System.Windows.Size imageSize = new System.Windows.Size( baseImage.Width, baseImage.Height );

            // DrwingVisualのWidthやHeightを使う場合は、描画したいサイズの矩形を取得
            Rect rect = new Rect(0, 0, imageSize.Width, imageSize.Height);

            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();

            // 画像に合わせた描画位置
            // 画像が(0, 0)からだとは限らないので、画像の位置情報としてrect.X・rect.Yを使用
            // Topが5でLeftが10だとすると、(10, 5)を(0, 0)にして描画
            dc.PushTransform( new TranslateTransform( -rect.X, -rect.Y ) );

            // 画像を描画
            ImageBrush brsh = new ImageBrush(baseImage);
            // The brush fills the whole rectangle with the image, and the null pen means no
            // outline is drawn.
            dc.DrawRectangle(brsh, null, rect);

            // A positive pixelWidth means the strokes were captured on a view that many pixels
            // wide, so they are scaled to the image's pixel width. Zero or a negative value draws
            // them unscaled.
            if (pixelWidth > 0)
            {
                // Example: a 4000-pixel-wide image with strokes captured at 800 gives a scale of
                // 5, so a point at (100, 40) moves to (500, 200).
                double drawingScale = (double)baseImage.PixelWidth / pixelWidth;

                // The strokes are cloned so that the caller's collection keeps its original
                // coordinates and pen sizes.
                StrokeCollection drawStrokes = strokeData.Clone();

                // 書写の幅は写真の幅に応じて拡大する必要があるので、書写にも拡大・縮小の計算を行う
                Matrix m = new Matrix(1, 0, 0, 1, 0, 0);
                m.Scale(drawingScale, drawingScale);
                // false leaves the pen tips untouched by the matrix, so the pen sizes are scaled
                // separately in the loop below.
                drawStrokes.Transform(m, false);

                // 線が太くなったりしないように・・
                foreach (Stroke stroke in drawStrokes)
                {
                    // Example: with scale 5, a pen 2 wide and 2 high becomes 10 by 10, so line
                    // thickness stays in proportion to the enlarged image.
                    stroke.DrawingAttributes.Width *= drawingScale;
                    stroke.DrawingAttributes.Height *= drawingScale;
                }

                // 手書きデータを描画
                drawStrokes.Draw(dc);
            }
            else
            {
                // 手書きデータを描画
                strokeData.Draw(dc);
            }

            // Closing the context finishes the visual's drawing content, and this must happen
            // before the visual is rendered.
            dc.Close();

            RenderTargetBitmap bmp;
            try
            {
                // The target matches the base image's pixel size and DPI, so the output has the
                // same pixel dimensions as the source.
                bmp = new RenderTargetBitmap(baseImage.PixelWidth, baseImage.PixelHeight, baseImage.DpiX, baseImage.DpiY, PixelFormats.Default );
            }
            catch (OutOfMemoryException)
            {
                //ガベコレしてみる。
                GC.Collect();
                // There is only one retry after a forced collection; if the allocation fails
                // again, the OutOfMemoryException propagates to the caller.
                bmp = new RenderTargetBitmap(baseImage.PixelWidth, baseImage.PixelHeight, baseImage.DpiX, baseImage.DpiY, PixelFormats.Default );
            }

            bmp.Render( dv );

            // ローカルのアプリケーションで使用する場合
            if ( isApplicationLocal )
            {
                encoder = new PngBitmapEncoder();
            }
            else
            {
                // 拡張子の取得
                string extension = Path.GetExtension( imagePath ).ToUpper();

                // 拡張子に合わせて作成するエンコーダを変更
                switch ( extension )
                {
                    // The match uses the upper-cased extension, so .jpg and .JPG select the same
                    // encoder; an unknown or missing extension falls back to PNG.
                    case ".BMP":
                        encoder = new BmpBitmapEncoder();
                        break;
                    case ".JPEG":
                    case ".JPG":
                        encoder = new JpegBitmapEncoder();
                        break;
                    case ".PNG":
                        encoder = new PngBitmapEncoder();
                        break;
                    default:
                        encoder = new PngBitmapEncoder();
                        break;
                }
            }

            // 外部で使用する場合はFormatをRBGに変更しておく。（他サンプルではPbgra32で保存されている）
            BitmapSource baseImageBitmapRgb = bmp;
            if ( !isApplicationLocal )
            {
                // Bgr24 drops the alpha channel, giving 3 bytes per pixel in the saved BMP, JPEG
                // or PNG.
                baseImageBitmapRgb = new FormatConvertedBitmap( bmp, PixelFormats.Bgr24, null, 0 );
            }

            // 描画結果を保存
            encoder.Frames.Add( BitmapFrame.Create( baseImageBitmapRgb ) );
            }
            catch (FileNotFoundException fe)
            {
                throw fe;
            }

            // The encoder holds one frame and has not written anything yet; each caller chooses
            // the stream it is saved to.
            return encoder;
        }

        /// <summary>
        /// 参照渡しでBitmapを生成する
        /// </summary>
        /// <param name="filepath">ファイルパス</param>
        /// <returns>Bitmap</returns>
        public static Bitmap CreateBitmap(string filepath)
        {
            try
            {
                return new Bitmap(filepath);
            }
            catch(Exception ex)
            {
                logger.Error("failed CreateBitmap : " + ex.Message);

                // After the first failure is logged, loading is retried using the count and
                // interval that ApplicationConfig supplies, with a sleep before each attempt.
                int retryCount = ApplicationConfig.FA_RETRY_COUNT;
                int retryInterval = ApplicationConfig.FA_RETRY_INTERVAL;
                Exception exception = null;

                // Example: a count of 3 and an interval of 500 gives up to four attempts in all,
                // with three waits of 500 milliseconds between them.
                for (int count = 0; count < retryCount; count++)
                {
                    Thread.Sleep(retryInterval);

                    try
                    {
                        return new Bitmap(filepath);
                    }
                    catch (Exception ex2)
                    {
                        logger.Error(string.Format("failed CreateBitmap (retry {0}) : {1}", count + 1, ex2.Message));

                        exception = ex2;
                    }
                }

                // Only the last retry's message is kept, and it is rethrown as an IOException.
                throw new IOException(exception.Message);
            }
        }
        #endregion

        #region 拡張子を調べてjpegかどうか判定する
        /// <summary>
        /// 拡張子を調べてjpeg形式かどうか判定する
        /// </summary>
        /// <param name="filename">画像パス</param>
        /// <returns>
        /// JPEG形式なら true
        /// そうでないなら false
        /// </returns>
        public static bool IsJpegExtension(string filename)
        {
            // 拡張子の取得
            string extension = Path.GetExtension(filename).ToUpper();

            bool isJpeg = false;

            // The comparison is on the upper-cased extension, so photo.Jpg and photo.JPEG both
            // return true, while a name with no extension yields an empty string and returns
            // false.
            switch (extension)
            {
                case ".JPEG":
                case ".JPG":
                    isJpeg = true;
                    break;
                default:
                    isJpeg = false;
                    break;
            }

            return isJpeg;
        }

        #endregion
        #endregion

    }
}
