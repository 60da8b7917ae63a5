/*
 * Runs one WaitDataFileEdit call on a new RK2WaitDataFileEdit object. It passes the file path and
 * both intervals straight through, with defaults 1000 and 2000, and returns that call's boolean
 * result.
 */
using TELDANEX.Raku2.Core.WaitDataFileEdit;

namespace Common.Library.Utility
{
    /// <summary>
    /// ファイル編集計ユーティリティクラス
    /// </summary>
    public class FileEditUtility
    {

        /// <summary>
        /// ファイル編集を実施する
        /// </summary>
        /// <param name="filepath">対象ファイルパス</param>
        /// <param name="checkInterval">チェックで使用する間隔</param>
        /// <param name="waitLockTimeSpan">ファイル解放チェックで使用する間隔</param>
        public static bool Edit(string filepath, int checkInterval = 1000, int waitLockTimeSpan = 2000)
        {
            RK2WaitDataFileEdit edit = new RK2WaitDataFileEdit();
            return edit.WaitDataFileEdit(filepath, checkInterval, waitLockTimeSpan);
        }
    }
}
