using System;
namespace TELDANEX.Raku2.ProductInfo{
    /// <summary>
    /// アセンブリ情報管理 例外クラス
    /// </summary>
    public class Rk2ProductTypeException : Exception   {
       #region プロパティ
        /// <summary>
        /// 例外詳細取得
        /// </summary>
        public ProdoctTypeError ErrorDetail {
          get;
          // Only code inside this assembly can reassign the error code; callers elsewhere can only
          // read it.
          internal set;
        }
        #endregion

       #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="errCode">エラーコード</param>
        /// <param name="message">メッセージ</param>
        public Rk2ProductTypeException(ProdoctTypeError errCode, string message) : base(message) {
            // The code is kept apart from the message so handlers can branch on it; any value is
            // accepted, including None.
            ErrorDetail = errCode;
        }
        #endregion

       #region 列挙型定義
        /// <summary>
        /// エラーコードの定義
        /// </summary>
        public enum ProdoctTypeError {
            /// <summary>エラーなし</summary>
            None,
            /// <summary>環境不正</summary>
            InvalidEnvironment,
        }
        #endregion
    }
}
