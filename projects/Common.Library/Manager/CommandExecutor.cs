/*
 * Wraps one delegate as a command. The delegate receives the executor itself, so it can read data
 * set through SetData and report its end by calling DoComplete or one of the DoAbort overloads,
 * each of which raises Complete. Execution only invokes the delegate, so the work may finish
 * later, and if the delegate never reports, Complete is never raised.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;

    /// <summary>
    /// 一つの処理を ICommandExecutor として実行する。処理は終わったら DoComplete / DoAbort を呼ぶ
    /// </summary>
    public class CommandExecutor : ICommandExecutor, INotifyComplete
    {
        private readonly Action<ICommandExecutor> action;
        private object data;

        /// <param name="action">処理（引数はこの実行者）</param>
        public CommandExecutor(Action<ICommandExecutor> action)
        {
            this.action = action;
        }

        /// <summary>完了通知イベント</summary>
        public event CompleteEventHandler Complete;

        /// <summary>処理に渡すデータを設定する</summary>
        /// <returns>この実行者</returns>
        public CommandExecutor SetData(object data)
        {
            this.data = data;
            // Returning this lets construction and SetData be chained in one expression, as
            // LoopExecutor does.
            return this;
        }

        /// <summary>処理に渡すデータ</summary>
        public object GetData()
        {
            return this.data;
        }

        /// <summary>実行</summary>
        public void Execution()
        {
            this.action(this);
        }

        /// <summary>処理完了</summary>
        public void DoComplete()
        {
            this.OnComplete(false, null);
        }

        /// <summary>処理中断</summary>
        public void DoAbort()
        {
            this.OnComplete(true, null);
        }

        /// <summary>例外による処理中断</summary>
        public void DoAbort(Exception ex)
        {
            this.OnComplete(true, ex);
        }

        private void OnComplete(bool isAbort, Exception ex)
        {
            // Copying the delegate to a local means the null check and the call both use the same
            // subscriber list.
            var handler = this.Complete;
            if (handler != null)
            {
                // DoComplete passes (false, null), DoAbort passes (true, null) and DoAbort(ex)
                // passes (true, ex).
                handler(this, new CompleteEventArgs(isAbort, ex));
            }
        }
    }
}
