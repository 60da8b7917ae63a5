namespace _selmeTro.Common.Wpf.DragAndDrop
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// ドラッグアンドドロップ中の不正な操作
    /// </summary>
    public class DragDropInvalidOperationException : InvalidOperationException
    {
        /// <param name="message">メッセージ</param>
        /// <param name="innerException">原因</param>
        public DragDropInvalidOperationException(string message, InvalidOperationException innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// ドラッグアンドドロップのデータのシリアライズ失敗
    /// </summary>
    public class DragDropSerializationException : SerializationException
    {
        /// <param name="message">メッセージ</param>
        /// <param name="innerException">原因</param>
        public DragDropSerializationException(string message, SerializationException innerException)
            : base(message, innerException)
        {
        }
    }
}
