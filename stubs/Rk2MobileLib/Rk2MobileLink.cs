// Stand-in for Rk2MobileLib.Rk2MobileLink (the maker's iPhone link library, not in this repository).
// No phone is ever connected: the link accepts (evsAcceptStarted / evsAcceptStopped) but never reports a device,
// and a transfer ends with CmdDisConnected.
using System;
using System.Collections.Generic;
using System.Threading;
using Rk2MobileLib.Command;
using Rk2MobileLib.EventArg;

namespace Rk2MobileLib
{
    /// <summary>
    /// Link to the phone app.
    /// </summary>
    public class Rk2MobileLink : IDisposable
    {
        private bool accepting;

        public event EventHandler<Rk2EvaDeviceConnected> evDeviceConnected;
        public event EventHandler<Rk2EvaCompleted> evGetComplete;
        public event EventHandler<Rk2EvaCompleted> evPutComplete;
        public event EventHandler<Rk2EvaProgressChanged> evProgressChanged;
        public event EventHandler evsAcceptStarted;
        public event EventHandler evsAcceptStopped;

        public Rk2MobileLink()
            : this(ECmdAcdMode.WiFi)
        {
        }

        /// <param name="mode">the only mode is Wi-Fi</param>
        public Rk2MobileLink(ECmdAcdMode mode)
        {
        }

        /// <summary>
        /// Starts waiting for phones, until Close.
        /// </summary>
        public void OpenAsContinuous()
        {
            if (this.accepting)
            {
                return;
            }
            this.accepting = true;
            EventHandler started = this.evsAcceptStarted;
            if (started != null)
            {
                started(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Takes the link for the settings window; fails with BusyDeviceExists while a phone is transferring.
        /// No phone is ever connected here, so it always succeeds.
        /// </summary>
        /// <param name="timeout">milliseconds</param>
        public void OpenAsSetting(int timeout)
        {
        }

        /// <summary>
        /// Receives the files of the phone into dir; ends with evGetComplete.
        /// </summary>
        public void GetFileAsync(Rk2MobDeviceInfo deviceInfo, EDivisionCode division, string dir)
        {
            this.CompleteDisconnected(this.evGetComplete);
        }

        /// <summary>
        /// Sends files to the phone; ends with evPutComplete.
        /// </summary>
        public void PutFileAsync(Rk2MobDeviceInfo deviceInfo, List<SendFile> files)
        {
            this.CompleteDisconnected(this.evPutComplete);
        }

        /// <summary>
        /// Stops waiting for phones.
        /// </summary>
        public void Close()
        {
            if (!this.accepting)
            {
                return;
            }
            this.accepting = false;
            EventHandler stopped = this.evsAcceptStopped;
            if (stopped != null)
            {
                stopped(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            this.Close();
        }

        private void CompleteDisconnected(EventHandler<Rk2EvaCompleted> completed)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                if (completed != null)
                {
                    completed(this, new Rk2EvaCompleted { err = new Rk2MobException(Rk2MobException.EnumError.CmdDisConnected, "No phone is connected.") });
                }
            });
        }
    }
}
