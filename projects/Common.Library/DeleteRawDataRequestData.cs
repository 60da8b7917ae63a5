/*
 * Carries one raw-data delete request: the entries keyed per target, a flag for also updating the
 * scan result file, and a callback that takes a list of strings.
 */
using System;
using System.Collections.Generic;

namespace Common.Library
{
    /// <summary>
    /// 生データ削除要求情報
    /// </summary>
    public class DeleteRawDataRequestData
    {
        /// <summary>
        /// 要求メッセージ情報(送信先ユーザ単位で分割されたデータ)
        /// </summary>
        public Dictionary<EntityMaterial, Raws> Entry { get; set; }
        public bool ReflectToScanResultFile { get; set; }
        public Action<List<string>> callbackAction { get; set; }
    }
}
