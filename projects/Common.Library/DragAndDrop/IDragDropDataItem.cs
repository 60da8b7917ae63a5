/*
 * Contracts for a draggable data item. IDragDropDataItem holds the drag and drop eligibility flags
 * plus callbacks for during the drop, after the drop and when a drag-drop runs. IDragDropItem adds
 * preview mouse and drag hooks that take WPF event arguments.
 */
namespace _selmeTro.Common.Wpf.DragAndDrop
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Extends IDragDropDataItem, so code needing only the flags and drop callbacks accepts either
    /// interface.
    /// </summary>
    public interface IDragDropItem : IDragDropDataItem
    {
        void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e);

        /// <summary>
        /// The DragEventArgs is passed through, so an implementation can set Effects or Handled for
        /// the ongoing drag.
        /// </summary>
        void OnPreviewDragOver(DragEventArgs e);

        void OnPreviewDragLeave(DragEventArgs e);

        void OnPreviewDragEnter(DragEventArgs e);
    }

    /// <summary>
    /// ドラッグアンドドロップのインターフェースです。
    /// </summary>
    public interface IDragDropDataItem
    {
        /// <summary>ドラッグに引っかかるかどうか</summary>
        bool CanDrag { get; set; }

        /// <summary>ドロップ設定に引っかかるかどうか</summary>
        bool CanDrop { get; set; }

        /// <summary>ドラッグ中フラグ フラグセット中はドラック中へ</summary>
        bool IsDraging { get; set; }

        /// <summary>
        /// ドロップが行われたときの処理を委譲し、処理を進行させるためのメソッドです。
        /// ドロップ毎に振る舞いが異なることもあるのを考慮すること。
        /// ドロップが複数対応するならswitch文で吸収可能。
        /// ここを叩けばまた振る舞いが可能。
        /// </summary>
        void ExecuteDropping(object obj);                           // ドラ不ドロップ中に叩かれる

        /// <summary>ドロップ後叩かれる処理を委譲するためのメソッドです。</summary>
        void ExecuteDropped();                                      // ドロップ確定されたら叩かれる

        /// <summary>ドラッグドロップを利用する際叩かれるメソッド</summary>
        void ExecuteDoDragDropped();                                // ドラックドロップ中に叩かれる 
    }
}
