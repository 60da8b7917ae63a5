/*
 * Describes how a merged page is drawn: a background colour and a border colour as WPF colours,
 * plus a border width and a page turn value. Defaults are a white background, a black border of
 * width 0 and turn 0, and the setters are unchecked.
 */
using System.Windows.Media;

namespace TELDANEX.Raku2.Core.PdfLib
{
    public class Rk2PdfMergePageInfo
    {
        private Color m_BackgroundColor = System.Windows.Media.Color.FromRgb(255, 255, 255);
        private int m_PageTurn = 0;
        private double m_BorderWidth = 0;
        private Color m_BorderColor = System.Windows.Media.Color.FromRgb(0, 0, 0);

        #region フレンド プロパティ

        public Color BackgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value; }
        }

        public int PageTurn
        {
            get { return m_PageTurn; }
            set { m_PageTurn = value; }
        }

        public double BorderWidth
        {
            get { return m_BorderWidth; }
            set { m_BorderWidth = value; }
        }

        public Color BorderColor
        {
            get { return m_BorderColor; }
            set { m_BorderColor = value; }
        }
        #endregion プロパティ
    }
}
