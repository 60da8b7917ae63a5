/*
 * Wraps DispatcherTimer in three helpers: a one-shot delay, a loop that repeats while a callback
 * returns true, and a paced walk over an enumerator. Each call creates its own timer on the
 * calling thread's dispatcher, so every callback runs on that thread. The first run comes one
 * interval after the call.
 */
namespace _selmeTro.Common.Wpf.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;

    /// <summary>
    /// DispatcherTimer を使った遅延・繰り返し処理（呼び出したスレッドの Dispatcher で実行する）
    /// </summary>
    public static class TimerUtility
    {
        /// <summary>
        /// 指定時間後に一度だけ実行する
        /// </summary>
        /// <param name="milliseconds">待ち時間（ミリ秒）</param>
        /// <param name="action">処理</param>
        /// <returns>実行前に呼ぶと実行を取り消す</returns>
        public static Action DelayAction(double milliseconds, Action action)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (sender, e) =>
            {
                // 停止（取り消し）後に届いた Tick では実行しない
                if (!timer.IsEnabled)
                {
                    return;
                }
                // Stopping before action keeps it to a single run even if action is slow or pumps
                // the dispatcher.
                timer.Stop();
                action();
            };
            timer.Start();
            // The returned delegate is timer.Stop. For example, DelayAction(500, f) cancelled at
            // 300 ms never calls f, and calling the delegate after f ran does nothing more.
            return timer.Stop;
        }

        /// <summary>
        /// 指定間隔で tick が true を返す間繰り返す
        /// </summary>
        public static void IntervalAction(double milliseconds, Func<bool> tick)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (sender, e) =>
            {
                // The timer keeps ticking until tick first returns false.
                if (!tick())
                {
                    timer.Stop();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// 指定間隔で要素を一つずつ処理し、すべて処理したら completed を呼ぶ
        /// </summary>
        /// <param name="milliseconds">間隔（ミリ秒）</param>
        /// <param name="items">要素</param>
        /// <param name="action">要素ごとの処理（false で中断）</param>
        /// <param name="completed">完了時の処理</param>
        /// <param name="failed">例外発生時の処理（null なら例外をそのまま投げる）</param>
        public static void IntervalListAction<T>(double milliseconds, IEnumerator<T> items, Func<T, bool> action, Action completed, Action<Exception> failed)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (sender, e) =>
            {
                try
                {
                    // One element is handled per tick. With three items at 100 ms they are handled
                    // at about 100, 200 and 300 ms, and completed runs on the fourth tick. An
                    // empty enumerator completes on the first tick.
                    if (!items.MoveNext())
                    {
                        timer.Stop();
                        if (completed != null)
                        {
                            completed();
                        }
                    }
                    else if (!action(items.Current))
                    {
                        // A false from action stops the walk without calling completed.
                        timer.Stop();
                    }
                }
                catch (Exception ex)
                {
                    timer.Stop();
                    if (failed == null)
                    {
                        // With no failed handler, the exception is rethrown out of the Tick
                        // handler after the timer has already been stopped.
                        throw;
                    }
                    failed(ex);
                }
            };
            timer.Start();
        }
    }
}
