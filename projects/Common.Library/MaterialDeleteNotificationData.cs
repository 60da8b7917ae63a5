using System;
using System.Collections.Generic;

namespace Common.Library {
    /// <summary>
    /// 素材データ削除リクエスト用クラス
    /// </summary>
    public class MaterialDeleteNotificationData {
        /// <summary>
        /// 削除対象の素材IDリスト
        /// </summary>
        public List<String> MaterialIdList { get; set; }
    }
}
