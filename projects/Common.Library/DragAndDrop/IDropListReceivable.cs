namespace _selmeTro.Common.Wpf.DragAndDrop
{
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// ドロップリストデータを受け取る際に使用するインターフェース
    /// </summary>
    public interface IDropListReceivable
    {
        /// <summary>
        /// ドロップリストを受取ませます。
        /// </summary>
        /// <param name="droppedList">ドロップデータ</param>
        /// <param name="sender">センダーオブジェクト</param>
        /// <param name="e">DragEventArgs</param>
        void RecieveDroppedList(List<DataObject> droppedList, object sender, DragEventArgs e);
    }
}
