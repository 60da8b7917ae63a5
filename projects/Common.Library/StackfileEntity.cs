/*
 * Carries the working state for one registered material during stack-file output: its entity, the
 * output, image, memo and file folders, the stack-file and serializer objects, an image width and
 * the memo document. It is a plain property bag with no logic, so every value starts null or zero
 * until the caller fills it.
 */
using System.Xml.Serialization;
using System.IO;
using _selmeTro.Common.Wpf.Manager;
using System.Windows.Documents;

namespace Common.Library
{
    /// <summary>
    /// 登録資料情報
    /// </summary>
    public class StackfileEntity
    {
        public int ExecIndexAll { get; set; }

        /// <summary>
        /// ファイル登録順
        /// </summary>
        public int ExecIndex{ get; set; }

        /// <summary>資料エンティティ</summary>
        public EntityMaterial Entity{ get; set; }

        /// <summary>出力フォルダ</summary>
        public DirectoryInfo DirInfo { get; set; }

        /// <summary>画像出力フォルダ</summary>
        public DirectoryInfo ImageDir { get; set; }

        /// <summary>メモ出力フォルダ</summary>
        public DirectoryInfo MemoDir { get; set; }

        /// <summary>ファイル出力フォルダ</summary>
        public DirectoryInfo FilesDir { get; set; }

        /// <summary>Stackfile</summary>
        public Common.Library.EntityOutputStackfile Stackfile { get; set; }

        /// <summary>シリアライズ用オブジェクト</summary>
        public Common.Library.EntityOutputMaterialSerializer Serializer { get; set; }

        /// <summary>画像横幅</summary>
        public int OriginalWidth { get; set; }

        /// <summary>メモ情報</summary>
        public FlowDocument MemoObject { get; set; }

    }
}
