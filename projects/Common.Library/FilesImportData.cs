/*
 * Parameter object carrying one import request: the files and titles to import, a busy indicator,
 * the starting page, the source kind, and the result and temporary paths.
 */
using System.Collections.Generic;

namespace Common.Library
{
    /// <summary>
    /// 取り込みデータ
    /// </summary>
    public class FilesImportData
    {
        /// <summary>
        /// 取り込みファイルパスリスト
        /// </summary>
        public List<string> FilePaths { get; set; }

        /// <summary>
        /// タイトルリスト
        /// </summary>
        public List<string> Titles { get; set; }

        /// <summary>
        /// インジケータ
        /// </summary>
        public BusyCountdownIndicatorEntity Indicator { get; set; }

        /// <summary>
        /// -1 is the starting value, held until a page number is assigned.
        /// </summary>
        private int importPageNumber = -1;

        /// <summary>
        /// 取り込み開始 ページ数
        /// </summary>
        public int ImportPageNumber
        {
            get { return importPageNumber; }
            set
            {
                // Assigning the current value returns early; the end state is the same as a plain
                // store.
                if (importPageNumber == value) return;
                importPageNumber = value;
            }
        }

        /// <summary>
        /// 取り込みソースタイプ
        /// </summary>
        public ImportSourceTypeEnum ImportSourceType { get; set; }

        /// <summary>
        /// 取り込み結果ファイルパス
        /// </summary>
        public string ResultFilePath { get; set; }

        /// <summary>
        /// スキャンスナップから取り込みかどうかのフラグ
        /// </summary>
        public bool IsInputFromScanSnap
        {
            get
            {
                // True exactly when ResultFilePath is non-null and non-empty; any result path,
                // from any source, makes this flag true.
                if (string.IsNullOrEmpty(ResultFilePath)) return false;

                return true;
            }
        }
        /// <summary>
        /// 取り込み一時メモ情報中間ディレクトリパス
        /// </summary>
        public string TempDirPath { get; set; }
    }
}
