namespace _selmeTro.Common.Wpf.DragAndDrop
{
    using System.Windows;

    /// <summary>
    /// ドラック座標受け付けるインターフェース
    /// </summary>
    public interface IDragPositionChangedReceivable
    {
        /// <summary>
        /// ドラック座標の更新を促す指示をする
        /// ※座標受け取りをキャッチしたいならこのインターフェースを実装して利用
        /// 利用する場合のawake/start系にドラック座標受け取り人の追加処置を挿入すること
        /// </summary>
        /// <param name="cursorPosition"></param>
        /// <param name="dragItemPosition"></param>
        /// <param name="dragItem"></param>
        void UpdatePosition(Point cursorPosition, Point dragItemPosition, object dragItem);
    }
}
