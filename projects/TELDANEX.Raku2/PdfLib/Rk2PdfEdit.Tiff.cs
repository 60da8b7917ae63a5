/*
 * Writes bitmaps to TIFF files and starts a per-page A3/B4 division. One path copies GDI+ pixels
 * into a WPF BitmapSource and encodes it as 1-bit CCITT Group 4. Another path encodes through a
 * System.Drawing TIFF codec with a given colour depth. The division method packs its inputs into
 * one argument string for ExecuteRk2PdfLibExe.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using TELDANEX.Raku2.Core.OcrLib;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;

namespace TELDANEX.Raku2.Core.PdfLib
{
    public partial class Rk2PdfEdit : IDisposable
    {
        /// <summary>
        /// 白黒2値TIFF形式で保存する
        /// </summary>
        private void	SaveMonochromeTiffFile( Bitmap bitmap , string outFile )
        {
            // The lock exposes the raw rows so WPF can read them directly; it stays held until the
            // BitmapSource has been built from Scan0.
            var data = bitmap.LockBits(
                new System.Drawing.Rectangle( 0 , 0 , bitmap.Width , bitmap.Height ) ,
                System.Drawing.Imaging.ImageLockMode.ReadOnly ,
                bitmap.PixelFormat );
            var ptr = data.Scan0;
            var stride = data.Stride;

            // The buffer size is stride times height; for a 1-bit image 2480 pixels wide, a stride
            // of 312 and a height of 3508 give 1,094,496 bytes.
            var bitmapSource = BitmapSource.Create(
                    bitmap.Width ,
                    bitmap.Height ,
                    bitmap.HorizontalResolution ,
                    bitmap.VerticalResolution ,
                    System.Windows.Media.PixelFormats.BlackWhite ,
                    BitmapPalettes.BlackAndWhite ,
                    ptr ,
                    ( stride * bitmap.Height ) ,
                    stride );
            // Unlocking only after BitmapSource.Create keeps Scan0 valid while WPF reads it.
            bitmap.UnlockBits( data );

            using ( var fs = new FileStream( outFile , FileMode.Create ) )
            {
                var encoder = new TiffBitmapEncoder();
                // CCITT Group 4 is a compression scheme for bilevel images, matching the
                // BlackWhite format above.
                encoder.Compression = TiffCompressOption.Ccitt4;
                encoder.Frames.Add( BitmapFrame.Create( bitmapSource ) );
                encoder.Save( fs );
            }
        }

        /// <summary>
        /// 指定されたビット深度でTIFF形式保存する - System.Drawing版
        /// </summary>
	        private void	SaveTiffFile( Bitmap bitmap , string outFile , long colorDepth )
	        {
	            ImageCodecInfo encoder = null;
	            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
	            // The loop does not stop at a match, so if several codecs report image/tiff, the
	            // last one is used.
	            foreach ( ImageCodecInfo item in encoders )
	            {
	                if ( item.MimeType == "image/tiff" )
	                {
	                    encoder = item;
	                }
	            }

                {
                    // Both parameters travel together to the codec: colorDepth as given, with
                    // CCITT4 compression.
                    EncoderParameters	encoderParam	= new EncoderParameters( 2 );
                    encoderParam.Param[0] = new EncoderParameter( Encoder.ColorDepth , colorDepth );
                    encoderParam.Param[1] = new EncoderParameter( Encoder.Compression , (long)EncoderValue.CompressionCCITT4 );
                    bitmap.Save( outFile , encoder , encoderParam );
                }
            }

        /// <summary>
        /// 指定ページのA3B4分離を行う
        /// </summary>
	        private	void	ExecCreateDevideA3B4PerPage( string outDir , string tmpBaseDir , A3B4page A3B4pageInfo , int pageIndex , bool IsTurnDivideA3B4 , Rk2OcrLanguage OcrLanguage )
	        {
	            int overWhiteThr = 0;
	            // The external process receives the flag as 1 or 0, with the language as its
	            // integer value, at the end of the argument string.
	            int isTurn = (IsTurnDivideA3B4 == true) ? 1 : 0;

                // 分割バッチ起動
                string argStr = string.Format( "{0} \"{1}\" \"{2}\" \"{3}\" {4} {5} {6} {7}" , overWhiteThr , outDir , tmpBaseDir , A3B4pageInfo.fileName , A3B4pageInfo.pageNo , pageIndex , isTurn , (int)OcrLanguage );
	            // 外部exeを呼び出す
	            ExecuteRk2PdfLibExe( argStr );
            }
    }
}
