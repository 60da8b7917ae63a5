/*
 * Holds the state of a countdown busy indicator: a busy flag, a message, a maximum and a current
 * value. Each setter raises PropertyChanged only when the value really changes, so bound views
 * refresh only on real changes. Key starts as BUSY_COUNTDOWN_INDICATOR and can be reassigned.
 */
using _selmeTro.Common.Wpf.Manager;
using System;
using System.ComponentModel;

namespace Common.Library
{
    /// <summary>
    /// 走査中のカウントダウン表示Entity
    /// </summary>
    public class BusyCountdownIndicatorEntity :INotifyPropertyEntity, INotifyPropertyChanged
    {
        private Enum key = GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR;
        /// <summary>
        /// キー(プロパティ全消去時に識別するために使用)
        /// </summary>
        public Enum Key { get { return key; } set { key = value; } }

        private bool isBusyCountdownIndicator;
        /// <summary>
        /// 待機中か状態
        /// </summary>
        public bool IsBusyCountdownIndicator
        {
            get
            {
                return this.isBusyCountdownIndicator;
            }
            set
            {
                // Returning early on an equal value suppresses a redundant change notification.
                if (this.isBusyCountdownIndicator == value) return;
                this.isBusyCountdownIndicator = value;
                NotifyPropertyChanged("IsBusyCountdownIndicator");
            }
        }

        private string countdownIndicatorMessage = String.Empty;
        public string CountdownIndicatorMessage
        {
            get
            {
                return this.countdownIndicatorMessage;
            }
            set
            {
                if (this.countdownIndicatorMessage == value) return;
                this.countdownIndicatorMessage = value;
                NotifyPropertyChanged("CountdownIndicatorMessage");
            }
        }

        /// <summary>
        /// Zero, the default, puts no upper bound on CountdownIndicatorValue.
        /// </summary>
        private double countdownIndicatorMaximum = 0;
        public double CountdownIndicatorMaximum
        {
            get
            {
                return this.countdownIndicatorMaximum;
            }
            set
            {
                if (this.countdownIndicatorMaximum == value) return;
                this.countdownIndicatorMaximum = value;
                NotifyPropertyChanged("CountdownIndicatorMaximum");
            }
        }

        private double countdownIndicatorValue = 0;
        public double CountdownIndicatorValue
        {
            get
            {
                return this.countdownIndicatorValue;
            }
            set
            {
                if (this.countdownIndicatorValue == value) return;
                // A value above the maximum is ignored only while the maximum is positive. For
                // example, with maximum 10 a value of 12 is dropped without a notification, while
                // with maximum 0 the value 12 is stored. Lowering the maximum later does not clamp
                // a value already stored.
                if (value > this.countdownIndicatorMaximum && this.countdownIndicatorMaximum > 0) return;
                this.countdownIndicatorValue = value;
                NotifyPropertyChanged("CountdownIndicatorValue");
            }
        }

        #region INotifyPropertyChanged メンバ

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // The null check lets a property be set before any view has subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

    }
}
