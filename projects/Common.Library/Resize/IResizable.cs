using System.Windows;

namespace Common.Library.Resize
{
    /// <summary>
    /// Common.Library.Resize.IResizable :
    /// リサイズ可否を判定する為のインターフェイス
    /// </summary>
    public interface IResizable
    {
        /// <summary>
        /// CanSizeChange :
        /// リサイズを可能かどうかを返す
        /// </summary>
        bool CanSizeChange { get; }

        /// <summary>
        /// MaxSize :
        /// 最大サイズを返却する
        /// </summary>
        Size MaxSize { get; }
    }
}
