using System.Windows.Media;

namespace Common.Library.Entity
{
    /// <summary>
    /// フォント情報を管理するエンティティクラス
    /// </summary>
    public class FontEntity
    {
        //コンストラクタ
        public FontEntity()
        {
            // Defaults to 14 so text has a usable size before one is set. Name and Family stay
            // null until assigned.
            Size = 14;
        }

        /// <summary>
        /// フォント名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// FontFamilyプロパティ
        /// </summary>
        public FontFamily Family { get; set; }

        /// <summary>
        /// フォントサイズ
        /// </summary>
        public double Size { get; set; }
    }
}
