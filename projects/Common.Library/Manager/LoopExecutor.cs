/*
 * Queues one CommandExecutor per item, each running the same delegate with its item as data, so
 * that SerialExecutor runs them in enumeration order.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;
    using System.Collections;

    /// <summary>
    /// 要素ごとに同じ処理を順番に実行する。処理は host.GetData() で要素を受け取り、終わったら host.DoComplete() を呼ぶ
    /// </summary>
    public class LoopExecutor : SerialExecutor
    {
        /// <summary>
        /// 要素と処理を登録する
        /// </summary>
        public void EntryAction(IEnumerable items, Action<ICommandExecutor> action)
        {
            foreach (object item in items)
            {
                // An empty sequence queues nothing, so Execution completes at once.
                this.EntryAction(new CommandExecutor(action).SetData(item));
            }
        }
    }
}
