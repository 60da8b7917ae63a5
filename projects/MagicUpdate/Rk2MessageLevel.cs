/*
 * Severity levels passed with update errors to choose between logging and display.
 */
namespace TELDANEX.MagicUpdate.Update
{
    /// <summary>
    /// 表示メッセージレベルの定義
    /// </summary>
    public enum Rk2MessageLevel
    {
        Error = 0,
        Warning = 1,
        Information = 2,
        None = 3,
    }
}
