namespace Desktop.ViewModels.StackFile
{
    /// <summary>
    /// ドラッグアンドドロップデータの受け取り（スタックファイル操作用）
    /// </summary>
    public interface IDropStackFileDataReceivable
    {
        /// <summary>
        /// ドラッグアンドドロップデータ受け取り
        /// </summary>
        /// <param name="droppedData">ドラッグアンドドロップデータ</param>
        /// <returns>true:受け取り成功，false:受け取り失敗</returns>
        bool RecieveDroppedStackFileData(object droppedData);
    }
}
