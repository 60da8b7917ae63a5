/*
 * Plain data holder for a ScrollViewer snapshot. RaiseScrollViewerBehavior fills every property
 * from the viewer and reads back only the two offsets, to restore a position.
 */
namespace selmeTro.Common.Wpf.Extension
{
    /// <summary>
    /// スクロールビューワーの情報のクラス
    /// </summary>
    public class ScrollViewerInfo
    {
        #region プロパティ

        /// <summary>
        ///  スクロールビューワーの幅を取得または設定します
        /// </summary>
        public double Width
        {
            // Filled from ActualWidth, the rendered width.
            get;
            set;
        }

        /// <summary>
        /// スクロールビューワーの高さを取得または設定します
        /// </summary>
        public double Height
        {
            // Filled from ActualHeight, the rendered height.
            get;
            set;
        }

        /// <summary>
        /// スクロールビューワーの上側のオフセットを取得または設定します
        /// </summary>
        public double VerticalOffset
        {
            // Read back by SetScrollViewerInfo to restore the vertical position.
            get;
            set;
        }

        /// <summary>
        /// スクロールビューワーの左側のオフセットを取得または設定します
        /// </summary>
        public double HorizontalOffset
        {
            // Read back by SetScrollViewerInfo to restore the horizontal position.
            get;
            set;
        }

        /// <summary>
        /// スクロールビューワーの表示高さを取得または設定します
        /// </summary>
        public double ViewportHeight
        {
            get;
            set;
        }

        /// <summary>
        /// スクロールビューワーの表示幅を取得または設定します
        /// </summary>
        public double ViewportWidth
        {
            get;
            set;
        }

        /// <summary>
        /// スクロールビューワーのスクロールできる高さを取得または設定します
        /// </summary>
        public double ScrollableHeight
        {
            // Extent height minus viewport height, so it is zero when the content fits.
            get;
            set;
        }

        /// <summary>
        /// スクロールビューワーのスクロールできる幅を取得または設定します
        /// </summary>
        public double ScrollableWidth
        {
            get;
            set;
        }

        #endregion プロパティ
    }
}
