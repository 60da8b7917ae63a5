namespace Desktop.ViewModels.StackFile
{
    /// <summary>
    /// ドロップ可能なスタック画面のビューモデルのインターフェース。
    /// </summary>
    public interface IDropStackFileWindow
    {
        #region プロパティ

        /// <summary>
        /// ドロップ中かどうかを示す値を取得または設定します。
        /// </summary>
        /// <value><c>true</c> ドロップ中である; <c>false</c> ドロップ中ではない。</value>
        bool IsDrop { get; set; }

        #endregion
    }
}
