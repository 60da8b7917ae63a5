using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using log4net;

namespace Common.Library
{
    /// <summary>
    /// 増減 要求データ クラス
    /// </summary>
    public class MaterialEditingRequestData
    {
        /// <summary>画像増減用GUID</summary>
        public string GUID { get; set; }

        /// <summary>画像増減要求後に行うコールバック</summary>
        public Action CallbackAction;
    }
}
