/*
 * Defines the resource key names for the messages the common dialog shows. Each constant's value
 * is spelled the same as its name.
 */
namespace Common.Library
{
    /// <summary>
    /// 汎用ダイアログで表示するメッセージの定義
    /// </summary>
    public static class MDCommonMessage
    {
        /// <summary>
        /// メッセージ本文取得キー（リソースのキー名）
        /// </summary>
        public static class MessageType
        {
            /// <summary>
            /// Keys are matched as strings, so each value must equal its resource entry exactly.
            /// </summary>
            public const string E00011 = "E00011";
            public const string E00012 = "E00012";
            public const string E00013 = "E00013";
            public const string E00014 = "E00014";
            public const string E00016 = "E00016";
            public const string E00017 = "E00017";
            public const string E00031 = "E00031";
            public const string E00050 = "E00050";
            public const string E00051 = "E00051";
            public const string W00018 = "W00018";
        }
    }
}
