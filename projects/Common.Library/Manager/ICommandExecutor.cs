namespace _selmeTro.Common.Wpf.Manager
{
    using _selmeTro.Common.Wpf.DragAndDrop;
    using System;
    using System.Windows;

    /// <summary>
    /// ExpandWindowどこでも統括してしまおうデリゲート
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void CompleteEventHandler(object sender, CompleteEventArgs e);

    /// <summary>
    /// 統合命令処理インターフェース
    /// </summary>
    public interface ICommandExecutor
    {
        /// <summary>処理完了の処理</summary>
        void DoComplete();

        /// <summary>処理缶聴取りの処理</summary>
        void DoAbort();

        /// <summary>Abort を例外付きで行う</summary>
        void DoAbort(Exception ex);

        /// <summary>
        /// 最終的に渡しておきたいデータを返す
        /// </summary>
        /// <returns></returns>
        object GetData();
    }

    /// <summary>完了通知インターフェース</summary>
    public interface INotifyComplete
    {
        /// <summary>完了通知イベント</summary>
        event CompleteEventHandler Complete;

        /// <summary>実行</summary>
        void Execution();
    }
}
