namespace _selmeTro.Common.Library.DragAndDrop
{
    /// <summary>
    /// スタック済みかどうか
    /// </summary>
    public interface ICompositionAwareDragDropDataItem
    {
        /// <summary>
        /// 結合スタック済み？
        /// </summary>
        bool IsStackIn { get; set; }

        /// <summary>
        /// 結合スタック場外描画中？
        /// </summary>
        bool IsInViewer { get; set; }
    }
}
