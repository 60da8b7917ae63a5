namespace _selmeTro.Common.Wpf.DragAndDrop
{
    /// <summary>マルチドラックドロップデータアイテム。</summary>
    public interface IDragDropMultiDataItem : IDragDropDataItem
    {
        /// <summary>被選択状態フラグ</summary>
        bool IsSelected { get; set; }
    }
}
