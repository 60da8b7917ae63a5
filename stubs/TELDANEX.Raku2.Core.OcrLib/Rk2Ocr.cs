// Stand-in for the maker's OCR engine TELDANEX.Raku2.Core.OcrLib (Rk2Ocr, not in this repository):
// only the members the PDF kernel calls. The engine is not rebuilt: it recognises no text
// and detects no rotation, so the kernel takes its "page without OCR text" path.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;

namespace TELDANEX.Raku2.Core.OcrLib
{
    /// <summary>Languages of the OCR engine (the kernel also casts them from int).</summary>
    public enum Rk2OcrLanguage
    {
        Local,
        EnglishAmerican,
        French,
        German,
        Italian,
        Spanish,
        Russian,
        PortugueseBrazilian,
        ChineseSimplified,
        ChineseTraditional,
        Korean,
        Japanese,
    }

    public class Rk2Ocr : IDisposable
    {
        [Flags]
        public enum Rk2RecogInfo
        {
            EnableDetectImageDirectionLR = 1,
        }

        /// <summary>Direction of the text on the image; without the engine the image is taken as upright.</summary>
        public static RotateFlipType GetImageDirection(Stream image, Rk2OcrLanguage language)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            return RotateFlipType.RotateNoneFlipNone;
        }

        /// <summary>Recognises the image; without the engine no text is found and no searchable PDF is written.</summary>
        public void RecogImage(Stream image, PixelFormat format, Rect area, RotateFlipType direction,
            Rk2RecogInfo info, Dictionary<Rk2OcrLanguage, string> outputPdf)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
        }

        public string GetResultText(Rk2OcrLanguage language)
        {
            return string.Empty;
        }

        /// <summary>Direction found by the last recognition in degrees (0: upright).</summary>
        public int GetResultDirection(Rk2OcrLanguage language)
        {
            return 0;
        }

        public void Dispose()
        {
        }
    }
}
