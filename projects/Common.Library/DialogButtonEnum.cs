/*
 * Byte-backed dialog button results; the later names are aliases, so Left, Ok and Open all equal
 * OK (2), and OK_CHECK_ON equals CHECK (7).
 */
namespace Common.Library
{
    /// <summary>
    /// ボタンの状態にするもの一覧
    /// </summary>
    public enum DialogButtonEnum : byte
    {
        CLOSE = 1 ,
        OK = 2 ,
        CANCEL = 4 ,
        YES = 5 ,
        NO = 6 ,
        CHECK = 7 ,
        UNCHECK = 8 ,
        Left = OK ,
        Ok = OK ,
        Open = OK ,
        Yes = YES ,
        No = NO ,
        Cancel = CANCEL ,
        OK_CHECK_ON = CHECK ,
        OK_CHECK_NG = UNCHECK
    }
}
