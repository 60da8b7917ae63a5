using System.IO;
using System.Windows.Documents;

namespace Common.Library
{
    /// <summary>
    /// メモリッチテキスト作成処理共通用データクラス
    /// </summary>
    public class RtfEntity
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public string Filename { get; set; }
        /// <summary>
        /// EntityMaterial型のオブジェクト
        /// </summary>
        public EntityMaterial Entity { get; set; }
        /// <summary>
        /// 出力ダイレクトリオブジェクト
        /// </summary>
        public DirectoryInfo OutDirInfo { get; set; }
        /// <summary>
        /// FlowDocument型のオブジェクト
        /// </summary>
        public FlowDocument MemoObject { get; set; }
    }
}
