/*
 * Holds more common-dialog message IDs, each equal to its constant name.
 */
namespace Common.Library
{
    /// <summary>
    /// 汎用ダイアログのメッセージID（リソースのキー名）
    /// </summary>
    public static class MessageIDConst
    {
        public const string E00010 = "E00010";
        public const string E00019 = "E00019";
        public const string W00030 = "W00030";
    }
}
