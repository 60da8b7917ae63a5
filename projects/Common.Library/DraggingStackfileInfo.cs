using System;

namespace Common.Library
{
    /// <summary>
    /// 中間ファイル格納情報
    /// </summary>
    public class DraggingStackfileInfo
    {
        /// <summary>綴り込みファイルID</summary>
        public string Guid { get; set; }

        /// <summary>欠損中間ファイルパス</summary>
        public string XmlPath { get; set; }
    }
}
