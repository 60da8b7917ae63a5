/*
 * Holds per-page data: ids, page and spread numbers, side, pixel size, resolution, image paths,
 * status and type, each as a plain property. In Rk2PdfEditWrap, the edit calls fill PageWidth,
 * PageHeight and Resolution, which are then copied into a memory-mapped file.
 */
namespace TELDANEX.Raku2.Core.PdfLib
{
    public class Rk2PdfSpreadPageInfo
    {
        #region メンバ変数
        /// <summary>
        /// Fields start at their defaults: ints at 0, strings null, HavePair false, and each enum
        /// at its 0 member (NotUpdated, NoInfo, Normal).
        /// </summary>
        private int m_pageID;
        private int m_pageNo;
        private Rk2PageStatus m_status;
        private bool m_havePair;
        private int m_spreadNo;
        private Rk2BookPageSide m_pageSide;
        private int m_pageWidth;
        private int m_pageHeight;
        private int m_resolution;
        private string m_pageImage;
        private string m_originalImage;
        private Rk2PageType m_pageType;
        #endregion メンバ変数

        #region フレンドリ プロパティ
        public int PageID
        {
            get { return m_pageID; }
            set { m_pageID = value; }
        }

        public int PageNo
        {
            get { return m_pageNo; }
            set { m_pageNo = value; }
        }

        public Rk2PageStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public bool HavePair
        {
            get { return m_havePair; }
            set { m_havePair = value; }
        }

        public int SpreadNo
        {
            get { return m_spreadNo; }
            set { m_spreadNo = value; }
        }

        public Rk2BookPageSide PageSide
        {
            get { return m_pageSide; }
            set { m_pageSide = value; }
        }

        public int PageWidth
        {
            get { return m_pageWidth; }
            set { m_pageWidth = value; }
        }

        public int PageHeight
        {
            get { return m_pageHeight; }
            set { m_pageHeight = value; }
        }

        public int Resolution
        {
            get { return m_resolution; }
            set { m_resolution = value; }
        }

        public string PageImage
        {
            get { return m_pageImage; }
            set { m_pageImage = value; }
        }

        public string OriginalImage
        {
            get { return m_originalImage; }
            set { m_originalImage = value; }
        }

        public Rk2PageType PageType
        {
            get { return m_pageType; }
            set { m_pageType = value; }
        }
        #endregion プロパティ

        #region 列挙体定義
        /// <summary>
        /// ページの状態
        /// </summary>
        public enum Rk2PageStatus
        {
            /// <summary>
            /// The values run implicitly from NotUpdated = 0 to Deleted = 3.
            /// </summary>
            NotUpdated,
            Add,
            Updated,
            Deleted
        }

        public enum Rk2BookPageSide
        {
            /// <summary>
            /// The values are not contiguous: Deleted -1, NoInfo 0, Left 2 and Right 3. Value 1 is
            /// not a named side, so numeric comparisons must use these exact values.
            /// </summary>
            Deleted = -1,
            NoInfo = 0,
            Left = 2,
            Right = 3
        }

        public enum Rk2PageType
        {
            /// <summary>
            /// The values are Normal 0, Cover 1 and Cut 2.
            /// </summary>
            Normal,
            Cover,
            Cut
        }
        #endregion 列挙体定義
    }
}
