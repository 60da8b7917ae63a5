/*
 * Wraps one 30-second DispatcherTimer and one cancel flag for a single request. A caller starts
 * TimeOutTimer, and if it ticks before the reply, outTimer_Tick sets IsCancelFlag, stops the timer
 * and raises TimeOuted without any dialog, leaving the reaction entirely to subscribers.
 */
using System;
using System.Windows.Threading;

namespace Facebook.Models
{
    /// <summary>
    /// 各通信処理のタイムアウト用クラス
    /// 各処理で値を取得してイベントにてタイムアウトする場合は、IsCancelFlagがtrueであるかの判定を行い、値を取得しないようにしてください。
    /// </summary>
    internal class TimeOutUtility : Livet.NotificationObject
    {
        /// <summary>コールバック処理がタイムアウトした場合に動作するメソッドを格納するイベント定義</summary>
        public event EventHandler TimeOuted;
        /// <summary>タイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer TimeOutTimer;
        /// <summary>取消判定</summary>
        public bool IsCancelFlag;

        /// <summary>タイムアウトミリ秒数</summary> 
        private readonly int timeOutMillisecond = 30000;

        /// <summary>セットアップスクリプト</summary> 
        public TimeOutUtility()
        {
            TimeOutTimer = new DispatcherTimer();
            TimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutMillisecond);
            TimeOutTimer.Tick += new EventHandler(outTimer_Tick);
        }

        /// <summary>フィナライザ</summary>  
        ~TimeOutUtility()
        {
            // Removing a new delegate for the same method and instance unsubscribes the one added
            // in the constructor, since delegates compare equal by target and method.
            TimeOutTimer.Tick -= new EventHandler(outTimer_Tick);
        }

        /// <summary>アップデートタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void outTimer_Tick(object sender, EventArgs e)
        {
            // The flag is set before TimeOuted is raised, so handlers already see the request as
            // cancelled.
            this.IsCancelFlag = true;
            TimeOutTimer.Stop();
            this.TimeOuted(this, EventArgs.Empty);
        }
    }
}
