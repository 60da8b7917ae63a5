using System;
using Common.Library.Enums;

namespace Common.Library
{
    /// <summary>
    /// 資料取り込みで取り込んだファイルの情報を保持するエンティティクラス
    /// </summary>
    public class MaterialWindowCreateData
    {
        /// <summary>
        /// 表示済みかどうか
        /// </summary>
        private bool isUnshown = false;

        /// <summary>
        /// 表示済みかどうかを取得・設定します
        /// </summary>
        public bool IsUnshown
        {
            // Defaults to false. The setter only stores the value and raises no change
            // notification, so a binding on IsUnshown will not see later changes.
            get { return isUnshown; }
            set { isUnshown = value; }
        }

        /// <summary>
        /// ファイルの種類。
        /// </summary>
        public EntityMaterial.MaterialTypes Type { get; set; }

        /// <summary>
        /// 取込みファイルパス
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 取込みファイルの開始ページ番号
        /// </summary>
        public int ImportPageNumber { get; set; }

        /// <summary>
        /// タイトルバー（資料名）
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// スキャンソース種別（自動取り込みにより追加するか否かを判定）
        /// </summary>
        public ImportSourceTypeEnum ImportSourceType { get; set; }

        /// <summary>
        /// スキャン結果ファイルパス（ファイル名の保存で利用）
        /// </summary>
        public string ScanResultFilePath { set; get; }

        /// <summary>
        /// 同時に取り込まれるファイルの番号
        /// </summary>
        public int FileNumber { get; set; }

        /// <summary>
        /// 資料ウィンドウを作成する前に実行する処理
        /// </summary>
        public Action<bool> action;
    }
}
