namespace _selmeTro.Common.Wpf.Manager
{
    using System;
    using System.Collections;

    /// <summary>
    /// 要素ごとに同じ処理を順番に実行する。処理は host.GetData() で要素を受け取り、終わったら host.DoComplete() を呼ぶ
    /// </summary>
    public class LoopExecutor : INotifyComplete
    {
        private readonly SerialExecutor executor = new SerialExecutor();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LoopExecutor()
        {
            this.executor.Complete += (sender, e) =>
            {
                var complete = this.Complete;
                if (complete != null)
                {
                    complete(this, e);
                }
            };
        }

        /// <summary>完了通知イベント</summary>
        public event CompleteEventHandler Complete;

        /// <summary>
        /// 要素と処理を登録する
        /// </summary>
        public void EntryAction(IEnumerable items, Action<ICommandExecutor> action)
        {
            foreach (object item in items)
            {
                this.executor.EntryAction(new CommandExecutor(action).SetData(item));
            }
        }

        /// <summary>実行</summary>
        public void Execution()
        {
            this.executor.Execution();
        }
    }
}
