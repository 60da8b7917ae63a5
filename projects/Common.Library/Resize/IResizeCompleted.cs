namespace Common.Library.Resize
{
    /// <summary>
    /// Common.Library.Resize.IResizeCompleted :
    /// リサイズ終了シグナルを通知する為のインターフェイス
    /// </summary>
    public interface IResizeCompleted
    {
        /// <summary>
        /// リサイズ終了通知
        /// </summary>
        void ResizeCompleted();

        /// <summary>
        /// リサイズスタート時に呼び出すメソッド
        /// </summary>
        void ResizeStarted();
    }
}
