namespace Dorbetra.Common.Library.Ios
{
    /// <summary>
    /// メモの種類
    /// </summary>
    public enum MemoTypes
    {
        /// <summary>
        /// With no explicit values, File is 0 and Memo is 1.
        /// </summary>
        File,   //ファイルを開く
        Memo,   //メモを開く(テンポラリ)
    }
}
