/*
 * Runs queued commands one after another. Execution dequeues a command, attaches a one-shot
 * Complete handler and starts the command. A normal completion calls Execution again for the next
 * command, while an abort clears the queue and reports the abort with its exception. Once the
 * queue is empty, Complete is raised with no abort.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 登録した処理を順番に実行する。各処理の完了で次へ進み、中断したら残りを実行せずに完了通知する
    /// </summary>
    public class SerialExecutor : INotifyComplete
    {
        private readonly Queue<ICommandExecutor> actions = new Queue<ICommandExecutor>();

        /// <summary>完了通知イベント</summary>
        public event CompleteEventHandler Complete;

        /// <summary>処理を登録する（INotifyComplete を実装した実行者、CommandExecutor など）</summary>
        public void EntryAction(ICommandExecutor action)
        {
            this.actions.Enqueue(action);
        }

        /// <summary>実行</summary>
        public void Execution()
        {
            if (this.actions.Count == 0)
            {
                this.OnComplete(false, null);
                return;
            }

            // The cast throws InvalidCastException for a queued command that does not also
            // implement INotifyComplete.
            var action = (INotifyComplete)this.actions.Dequeue();
            CompleteEventHandler handler = null;
            handler = (sender, e) =>
            {
                // The handler detaches itself first, so a command that reports completion more
                // than once advances the queue only once.
                action.Complete -= handler;
                if (e.IsAbort)
                {
                    this.OnComplete(true, e.AbortException);
                }
                else
                {
                    // A command that completes synchronously inside its own Execution makes this
                    // recursion one call deeper per command.
                    this.Execution();
                }
            };
            action.Complete += handler;
            action.Execution();
        }

        /// <summary>
        /// 終了する（残りの処理は実行しない）
        /// </summary>
        /// <param name="isAbort">中断かどうか</param>
        /// <param name="ex">中断の原因の例外</param>
        public void OnComplete(bool isAbort, Exception ex)
        {
            // Because this method is public, a caller can also end the run early; the queued
            // commands are dropped without being executed.
            this.actions.Clear();
            var complete = this.Complete;
            if (complete != null)
            {
                complete(this, new CompleteEventArgs(isAbort, ex));
            }
        }
    }
}
