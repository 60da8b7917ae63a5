using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System;

namespace Common.Library {
    /// <summary>
    /// 見出し一覧の作成に使用するデータのクラス
    /// </summary>
    public class BookOffsetCommunicator {
        /// <summary>
        /// タイトル
        /// </summary>
        public string Title = string.Empty;
        /// <summary>
        /// GUID
        /// </summary>
        public string GUID = string.Empty;
        /// <summary>
        /// Rawデータの数
        /// </summary>
        public Raws RawID;
        /// <summary>
        /// レイヤーソートが有効かどうか
        /// </summary>
        public bool IsChecked;
        /// <summary>
        /// ページのRawdataサイズ
        /// </summary>
        public Hashtable RawIdSizeHashTable = new Hashtable();
        /// <summary>
        /// Rawdataサイズ
        /// </summary>
        public long RawDataSize;
        /// <summary>
        /// 見出しリストの背景色
        /// </summary>
        public ObservableCollection<SolidColorBrush> BookOffsetListItemGroupColor;
        /// <summary>
        /// ファイル作成日
        /// </summary>
        public DateTime FileCreateDate;
        /// <summary>
        /// ロードエラーの有無
        /// </summary>
        public bool IsLoadingError;
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrorMessage;

    }
}
