using System;
using System.Windows.Media.Imaging;

namespace Common.Library
{
    /// <summary>
    /// サムネイル即時作成リクエスト用クラス
    /// </summary>
    public class MakeThumbnailRequestData
    {
        /// <summary>
        /// GUID
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// 作成完了処理用コールバックメソッド
        /// </summary>
        public Action<BitmapImage, bool> callbackAction { get; set; }
    }
}
