namespace _selmeTro.Common.Wpf.DragAndDrop
{
    /// <summary>
    /// ドラックドロップアイテムがアクティブに変わっているかのコントロールと判定に用います
    /// </summary>
    public interface IDragDropItemActiveControl
    {
        /// <summary>
        /// キャンセラが有効かどうか
        /// </summary>
        bool ActiveCanceller { get; set; }
    }
}
