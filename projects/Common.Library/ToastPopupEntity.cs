/*
 * Holds the settings for one toast popup: auto-hide, a display term, a resource key with optional
 * parameters, and whether a close button shows. The constructor supplies the defaults.
 */
namespace Common.Library
{
    /// <summary>
    /// ToastPopupContorl用のEntity
    /// </summary>
    public class ToastPopupEntity
    {
        #region プロパティ

        /// <summary>
        /// Control内のタイマにより、自動非表示するかを設定
        /// </summary>
        public bool IsAutoRemove { get; set; }

        /// <summary>
        /// 表示時間を指定する
        /// </summary>
        public double Term { get; set; }

        /// <summary>
        /// リソースキー情報を格納.
        /// </summary>
        public string ResourceKey { get; set; }

        /// <summary>
        /// リソースの置き換え異情報.
        /// </summary>
        public string[] MessageParameter { get; set; }


        #endregion

        #region IsCloseButton
        /// <summary>
        /// Xボタン有無
        /// </summary>
        public bool IsCloseButton { get; set; }
        #endregion

        #region コンストラクタ
        public ToastPopupEntity()
        {
            this.IsAutoRemove = true;
            this.IsCloseButton = true;
            // The default term is 10 * 1000 = 10000, in whatever unit the popup timer reads.
            this.Term = 10 * 1000;

            this.ResourceKey = string.Empty;
            // Null rather than an empty array when there are no parameters.
            this.MessageParameter = null;
        }
        #endregion

    }
}
