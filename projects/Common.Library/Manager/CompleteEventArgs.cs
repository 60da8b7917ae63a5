/*
 * Carries the outcome that CommandExecutor and SerialExecutor report through Complete: whether the
 * work was aborted and, where given, the exception behind the abort.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;

    /// <summary>
    /// 完了通知の情報
    /// </summary>
    public class CompleteEventArgs : EventArgs
    {
        /// <param name="isAbort">中断したかどうか</param>
        /// <param name="abortException">中断の原因の例外</param>
        public CompleteEventArgs(bool isAbort, Exception abortException)
        {
            // AbortException can be null even when IsAbort is true, because DoAbort() without an
            // argument passes null.
            this.IsAbort = isAbort;
            this.AbortException = abortException;
        }

        /// <summary>中断したかどうか</summary>
        public bool IsAbort { get; private set; }

        /// <summary>中断の原因の例外（無ければ null）</summary>
        public Exception AbortException { get; private set; }
    }
}
