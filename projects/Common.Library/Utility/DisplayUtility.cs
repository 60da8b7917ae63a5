/*
 * Lets the current thread's dispatcher run its pending work before returning.
 */
namespace _selmeTro.Common.Wpf.Utility
{
    using System.Windows.Threading;

    /// <summary>
    /// 画面表示のユーティリティ
    /// </summary>
    public static class DisplayUtility
    {
        /// <summary>
        /// 溜まっている描画などの処理を今すぐ実行させて画面を更新する
        /// </summary>
        public static void UpdateView()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new DispatcherOperationCallback(f =>
                {
                    ((DispatcherFrame)f).Continue = false;
                    return null;
                }),
                frame);
            // PushFrame runs a nested message loop that processes queued operations with priority
            // above Background, such as layout and rendering. The loop ends when the Background
            // callback queued above sets Continue to false.
            Dispatcher.PushFrame(frame);
        }
    }
}
