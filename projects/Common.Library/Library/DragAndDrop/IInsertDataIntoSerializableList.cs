namespace _selmeTro.Common.Library.DragAndDrop
{
    using Infrastracture.Library.Collections;
    using System.Windows;

    /// <summary>
    /// シリアライズ可能なリストの一番目にデータを追加するかどうか
    /// </summary>
    public interface IInsertDataIntoSerializableList
    {
        /// <summary>
        /// データの挿入
        /// </summary>
        /// <param name="serializableList"></param>
        void InsertData(SerializableList<DataObject> serializableList);
    }
}
