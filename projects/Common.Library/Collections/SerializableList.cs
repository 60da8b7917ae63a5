namespace Infrastracture.Library.Collections
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// シリアライズ可能なリスト（ドラッグアンドドロップのデータ用）
    /// </summary>
    [Serializable]
    public class SerializableList<T> : List<T>
    {
        /// <summary>ドロップ先で使う追加データのファイルパス</summary>
        public string Filepath { get; set; }
    }
}
