namespace selmeTro.Common.Library.Utility.Interface
{
    using System.Windows.Media.Imaging;

    /// <summary>
    /// PDF のページ画像を読み込むときの指定
    /// </summary>
    public class LoadBitmapImageOption
    {
        /// <summary>ファイルパス</summary>
        public string Filepath { get; set; }

        /// <summary>サポートしている PDF かどうか</summary>
        public bool IsSupportPdf { get; set; }

        /// <summary>ページ番号（1 から）</summary>
        public int PageNumber { get; set; }

        /// <summary>キャッシュ方法</summary>
        public BitmapCacheOption CacheOption { get; set; }

        /// <summary>最大の幅</summary>
        public int MaxWidth { get; set; }

        /// <summary>最大の高さ</summary>
        public int MaxHeight { get; set; }
    }
}
