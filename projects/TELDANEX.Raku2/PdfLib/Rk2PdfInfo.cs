/*
 * Plain data holders passed between the PDF layer and its callers: page size and type with the
 * images on a page, permission flags, image page and bitmap header values, text to place on a
 * page, and instructions for splitting or combining book-scan spreads. Page and image information
 * is fixed through constructors with private setters. The other classes are open property bags
 * whose numbers start at 0 and whose strings start at null until a caller fills them.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>ページ情報 (ページサイズはポイント単位)</summary>
    public class Rk2PdfPageInfo
    {
        /// <summary>
        /// The list is stored by reference, so changes the caller makes to pageImages afterwards
        /// show through PageImages, and a null list stays null.
        /// </summary>
        public Rk2PdfPageInfo(double width, double height, int pdfType, List<Rk2PdfPageImage> pageImages)
        {
            Width = width;
            Height = height;
            PdfType = pdfType;
            PageImages = pageImages;
        }

        public double Width { get; private set; }
        public double Height { get; private set; }
        /// <summary>PDFの種類 (3: テキストのみのページ)</summary>
        public int PdfType { get; private set; }
        /// <summary>ページに埋め込まれたイメージ</summary>
        public List<Rk2PdfPageImage> PageImages { get; private set; }
    }

    /// <summary>ページに埋め込まれたイメージの情報</summary>
    public class Rk2PdfPageImage
    {
        public Rk2PdfPageImage(Rect area, int resolution, int depth, int colorType, int compression)
        {
            Resolution = resolution;
            ColorType = colorType;
        }

        public int Resolution { get; private set; }
        /// <summary>1: カラー、2: グレー、3: 白黒</summary>
        public int ColorType { get; private set; }
    }

    /// <summary>PDFのパーミッション情報</summary>
    public class Rk2PdfPermissionInfo
    {
        /// <summary>
        /// A new instance reports every flag as false, meaning no open password and nothing
        /// permitted, until the properties are set one by one.
        /// </summary>
        public bool OpenPassword { get; set; }
        public bool PrintEnable { get; set; }
        public bool PrintHighResoEnable { get; set; }
        public bool EditEnable { get; set; }
        public bool AssembleEnable { get; set; }
        public bool CopyEnable { get; set; }
        public bool AccessibleEnable { get; set; }
        public bool PageAccessibleEnable { get; set; }
        public bool AnnotateEnable { get; set; }
        public bool FormFieldEnable { get; set; }
        public bool SignatureEnable { get; set; }
        public bool TemplatePageEnable { get; set; }
    }

    /// <summary>画像ページの情報 (ピクセル、dpi)</summary>
    public class Rk2PdfImagePageInfo
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Resolution { get; set; }
    }

    /// <summary>ビットマップ情報ヘッダの内容 (解像度は dpi)</summary>
    public class Rk2PdfBmpInfo
    {
        /// <summary>
        /// Same fields as BITMAPINFOHEADER in Rk2PdfNaWin32, except that biXDpi and biYDpi hold
        /// dots per inch rather than pixels per meter; 200 dpi corresponds to about 7874 pixels per
        /// meter (200 / 0.0254).
        /// </summary>
        public int biWidth { get; set; }
        public int biHeight { get; set; }
        public int biBitCount { get; set; }
        public uint biCompression { get; set; }
        public uint biSizeImage { get; set; }
        public int biXDpi { get; set; }
        public int biYDpi { get; set; }
        public uint biClrUsed { get; set; }
        public uint biClrImportant { get; set; }
    }

    /// <summary>ページに追加するテキスト (位置・サイズはポイント単位)</summary>
    public class Rk2PdfAddTextInfo
    {
        public int PageNumber { get; set; }
        public string Text { get; set; }
        public Rect Rect { get; set; }
        public double FontSize { get; set; }
        public string FontName { get; set; }
    }

    /// <summary>ブックスキャン画像の見開きの分割・結合の指示</summary>
    public class Rk2PageDivideInfo
    {
        public enum Rk2BookPageDivideType
        {
            NoInfo,
            Left,
            Right,
            PairDivided,
            PairNotDivided,
            CombineToLeft,
            CombineToRight,
        }

        public enum Rk2PagePairState
        {
            NoPair,
            HavePair,
        }

        public enum Rk2PageStatus
        {
            NotUpdated,
            Add,
            Updated,
        }

        public string ImageFile1 { get; set; }
        public string ImageFile2 { get; set; }
        public string OrgImageFile1 { get; set; }
        public string OrgImageFile2 { get; set; }
        public int ImageFile1PageNo { get; set; }
        public int ImageFile2PageNo { get; set; }
        public int ImageFile1PageID { get; set; }
        public int ImageFile2PageID { get; set; }
        public int StartPointX { get; set; }
        public int StartPointY { get; set; }
        public int EndPointX { get; set; }
        public int EndPointY { get; set; }
        /// <summary>
        /// The three nested enums start at 0, so a new instance is NoInfo, NoPair and NotUpdated
        /// until set; RestoreSide starts at 0, which is neither 1 nor 2.
        /// </summary>
        public Rk2BookPageDivideType PageDivideType { get; set; }
        public Rk2PdfSpreadPageInfo.Rk2PageType PageType { get; set; }
        public Rk2PagePairState PairState { get; set; }
        /// <summary>保存する側 (1: 左のみ、2: 右のみ)</summary>
        public int RestoreSide { get; set; }
        public Rk2PageStatus Status { get; set; }
    }

    /// <summary>ブックスキャンの元画像</summary>
    public class Rk2SSBookRawData
    {
        public string ImgFile { get; set; }
        public string ImgFile1 { get; set; }
        public string ImgFile2 { get; set; }
    }

    /// <summary>Rk2PdfLibExe.exe のコマンド番号 (0: A3B4分割、4: 画像結合)</summary>
    public enum Rk2PdfEditorUtilityKeys
    {
        PdfDevide = 1,
        ConvertToPdf = 2,
        ConbinePdf = 3,
    }
}
