/*
 * Debounces work on a DispatcherTimer. EntryWork replaces any earlier work and starts the
 * countdown, Delayed restarts the countdown, and when the interval passes without a restart the
 * timer stops and runs the work once. Dispose stops the timer and forgets the work, and EntryWork
 * calls it first, so at most one timer is live.
 */
namespace _selmeTro.Common.Wpf.Utility
{
    using System;
    using System.Windows.Threading;

    /// <summary>
    /// 遅延実行タイマー。Delayed() が呼ばれるたびに待ち直し、指定時間呼ばれなかったときに処理を一度実行する
    /// </summary>
    public class DelayTimer : IDisposable
    {
        private DispatcherTimer timer;
        private Action work;

        /// <summary>
        /// 処理を登録し、待ちを開始する
        /// </summary>
        /// <param name="milliseconds">待ち時間（ミリ秒）</param>
        /// <param name="work">処理（登録したスレッドの Dispatcher で実行する）</param>
        public void EntryWork(int milliseconds, Action work)
        {
            this.Dispose();
            this.work = work;
            // A DispatcherTimer ticks on the dispatcher of the thread that creates it, so the work
            // runs on the thread that called EntryWork.
            this.timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            this.timer.Tick += this.TickHandler;
            this.timer.Start();
        }

        /// <summary>
        /// 待ちをやり直す
        /// </summary>
        public void Delayed()
        {
            if (this.timer != null)
            {
                this.timer.Stop();
                // Stop followed by Start resets the countdown. With 300 ms and a Delayed call
                // every 100 ms, the work waits until 300 ms after the last call.
                this.timer.Start();
            }
        }

        /// <summary>
        /// タイマーを止めて処理を破棄する
        /// </summary>
        public void Dispose()
        {
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer.Tick -= this.TickHandler;
                this.timer = null;
            }
            this.work = null;
        }

        private void TickHandler(object sender, EventArgs e)
        {
            // The timer is stopped but kept, so a Delayed call after a tick starts it again and
            // the work runs once more.
            this.timer.Stop();
            this.work();
        }
    }
}
