namespace _selmeTro.Common.Wpf.DragAndDrop
{
    /// <summary>
    /// ドロップデータを受取ることができるインターフェースです
    /// </summary>
    public interface IDropDataReceivable
    {
        /// <summary>
        /// ドロップデータを受取ませます。
        /// </summary>
        /// <param name="droppedData">ドロップデータ</param>
        /// <returns>ドロップデータを受け取ったかどうか</returns>
        bool RecieveDroppedData(object droppedData);
    }
}
