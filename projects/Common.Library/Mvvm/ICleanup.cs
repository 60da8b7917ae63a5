namespace _pelreFen.Common.Library.Mvvm
{
    /// <summary>
    /// クリーンアップする処理が必要なクラスに実装してください
    /// </summary>
    public interface ICleanup
    {
        /// <summary>
        /// 初期化処理
        /// </summary>
        void Initialize();

        /// <summary>
        /// 終了時処理
        /// </summary>
        void Uninitialize();
    }
}
