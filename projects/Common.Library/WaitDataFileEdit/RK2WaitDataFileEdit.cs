/*
 * Opens a data file with its associated program through the shell. It then blocks the calling
 * thread until that program exits and no process holds the file open. Start failures are wrapped
 * in Rk2EDataFileEditException, whose ErrorDetail tells a missing association apart from any other
 * start failure. Neither wait has a timeout.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TELDANEX.Raku2.Core.WaitDataFileEdit
{
    /// <summary>
    /// データファイルを関連付けられたアプリケーションで開き、編集が終わるまで待機するクラスです。
    /// </summary>
    public class RK2WaitDataFileEdit
    {
        /// <summary>関連付けが無い場合の Win32 エラー (ERROR_NO_ASSOCIATION)</summary>
        private const int ERROR_NO_ASSOCIATION = 1155;

        /// <summary>
        /// ファイルを関連付けられたアプリケーションで開き、アプリケーションの終了とファイルの解放を待ちます。
        /// </summary>
        /// <param name="filepath">対象ファイルパス</param>
        /// <param name="checkInterval">アプリケーション終了チェックの間隔(ms)</param>
        /// <param name="waitLockTimeSpan">ファイル解放チェックの間隔(ms)</param>
        /// <returns>編集が終了した（ファイルが更新された可能性がある）場合 true</returns>
        public bool WaitDataFileEdit(string filepath, int checkInterval, int waitLockTimeSpan)
        {
            Process process;
            try
            {
                // Process.Start can return null when no new process is started, for example when a
                // running instance takes the file; the exit wait below is then skipped.
                process = Process.Start(new ProcessStartInfo(filepath) { UseShellExecute = true });
            }
            catch (Win32Exception e) when (e.NativeErrorCode == ERROR_NO_ASSOCIATION)
            {
                // This filtered catch comes before the general one, so only error 1155 becomes
                // REGISTERD_APPLICATION_IS_NOTHING.
                throw new Rk2EDataFileEditException(Rk2EDataFileEditException.WaitDataFileEditError.REGISTERD_APPLICATION_IS_NOTHING, e);
            }
            catch (Exception e)
            {
                throw new Rk2EDataFileEditException(Rk2EDataFileEditException.WaitDataFileEditError.REGISTERD_APPLICATION_EXCUTE_FAIL, e);
            }

            // 起動したアプリケーションの終了を待つ
            if (process != null)
            {
                using (process)
                {
                    // checkInterval only sets how often the loop wakes up; the loop ends only when
                    // the process exits.
                    while (!process.WaitForExit(checkInterval))
                    {
                    }
                }
            }

            // 既に起動中のアプリケーションに渡された場合もあるので、ファイルを開く時間を待ってから解放を待つ
            Thread.Sleep(waitLockTimeSpan);
            // Polls every waitLockTimeSpan ms. With 500, a file held until 1.2 s is locked at 0.5
            // s and 1.0 s and is seen free at 1.5 s.
            while (IsLocked(filepath))
            {
                Thread.Sleep(waitLockTimeSpan);
            }
            // Always true when it returns; a failure to start throws instead.
            return true;
        }

        /// <summary>
        /// ファイルが他のプロセスに使用されているか調べます。
        /// </summary>
        private static bool IsLocked(string filepath)
        {
            // A missing file counts as unlocked, so deleting the file during the wait ends the
            // wait.
            if (!File.Exists(filepath))
            {
                return false;
            }
            try
            {
                // Opening with FileShare.None fails while any other handle is open. That
                // IOException is read as locked; other exception types reach the caller.
                using (new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// データファイル編集待ちの例外です。
    /// </summary>
    public class Rk2EDataFileEditException : Exception
    {
        /// <summary>エラーの種類</summary>
        public enum WaitDataFileEditError
        {
            /// <summary>関連付けられたアプリケーションが無い</summary>
            REGISTERD_APPLICATION_IS_NOTHING,
            /// <summary>関連付けられたアプリケーションの起動に失敗した</summary>
            REGISTERD_APPLICATION_EXCUTE_FAIL,
        }

        /// <summary>エラーの詳細</summary>
        public WaitDataFileEditError ErrorDetail { get; private set; }

        /// <summary>
        /// The exception message is the enum member's name.
        /// </summary>
        public Rk2EDataFileEditException(WaitDataFileEditError detail, Exception inner)
            : base(detail.ToString(), inner)
        {
            this.ErrorDetail = detail;
        }
    }
}
