/*
 * Downloads the installer named by MainWindow.Url into MainWindow.UpdateDir, showing progress, and
 * returns true from ShowDialog only when the download succeeds. A DispatcherTimer acts as a
 * watchdog that restarts on every progress event and cancels the download after five minutes
 * without one. The completion handler sorts the outcome into cancelled, disk full, other error or
 * success. CLOSE_FLG tells Window_Closing whether an unfinished download still needs cancelling.
 * InstFilePath is static so MainWindow.ActiveCheck can launch the saved file.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Reflection;
using Rk2IOHelper = Common.Library.IOHelper;
using TELDANEX.Raku2.Resources;


namespace TELDANEX.MagicUpdate.Update
{
    /// <summary>
    /// Rk2DLProgressBarDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class Rk2DLProgressBarDialog : Window
    {
        // log4net ロガー
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created once per dialog so the event handlers are attached only once.
        /// </summary>
        private WebClient _DownloadClient;
        private DispatcherTimer WDtimer = new DispatcherTimer();

        /// <summary>
        /// Five minutes, measured from the start or from the latest progress event.
        /// </summary>
        private TimeSpan TimeoutTime = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Stays true while closing the window should still cancel the download; the cancel,
        /// cancelled and error paths clear it.
        /// </summary>
        private bool CLOSE_FLG = true;
        public static string InstFilePath;

        public Rk2DLProgressBarDialog()
        {
            InitializeComponent();
        }

        #region "Window_Loaded"
        /// <summary>
        /// ダウンロード処理開始処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Info("メソッドの開始:" + MethodBase.GetCurrentMethod());

            Uri url = new Uri(MainWindow.Url);
            string fileExtension = Path.GetExtension(MainWindow.Url);
            string fileNameNoExtension = Path.GetFileNameWithoutExtension(MainWindow.Url);

            // For a URL ending in /setup.exe this gives setup.exe inside UpdateDir; the extension
            // is taken from the URL text as is.
            Rk2DLProgressBarDialog.InstFilePath = Path.ChangeExtension(Path.Combine(MainWindow.UpdateDir.di.FullName, fileNameNoExtension), fileExtension);

            try
            {
                // Repeats the free space check against the same folder before any bytes are
                // fetched.
                MainWindow.CheckDiskSize();

                if (this._DownloadClient == null)
                {
                    this._DownloadClient = new WebClient();
                    this._DownloadClient.DownloadProgressChanged += downloadClient_DownloadProgressChanged;
                    this._DownloadClient.DownloadFileCompleted += downloadClient_DownloadFileCompleted;
                    this.WDtimer.Tick += TimeOut_CancelDownLoad;
                }

                WDtimer.Interval = TimeoutTime;
                // The download runs asynchronously; results arrive through the two handlers
                // attached above.
                this._DownloadClient.DownloadFileAsync(url, Rk2DLProgressBarDialog.InstFilePath);
                WDtimer.Start();
            }
            catch (Rk2UpdateException)
            {
                // Only CheckDiskSize throws Rk2UpdateException here, so the disk-full message is
                // shown.
                Rk2ErrorMessageBox.Show(Rk2MessageLevel.Warning, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_GET_XML_DISKFULL);
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception)
            {
                WDtimer.Stop();
                Rk2ErrorMessageBox.Show(Rk2MessageLevel.Warning, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_GET_INSTALLER);
                this.DialogResult = false;
                this.Close();
            }
            finally
            {
                logger.Info("メソッドの終了:" + MethodBase.GetCurrentMethod());
            }
        }
        #endregion

        #region "TimeOut_CancelDownLoad"
        private void TimeOut_CancelDownLoad(object sender, EventArgs e)
        {
            WDtimer.Stop();
            logger.Info("メソッドの開始:" + MethodBase.GetCurrentMethod());

            // Cancelling raises DownloadFileCompleted with Cancelled set, which clears CLOSE_FLG.
            _DownloadClient.CancelAsync();

            Rk2ErrorMessageBox.Show(Rk2MessageLevel.Warning, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_GET_INSTALLER);
            this.DialogResult = false;
            this.Close();

            logger.Info("メソッドの終了:" + MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// キャンセルボタンクリック時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            WDtimer.Stop();
            logger.Info("メソッドの開始:" + MethodBase.GetCurrentMethod());

            _DownloadClient.CancelAsync();
            // Cleared so Window_Closing does not cancel a second time.
            CLOSE_FLG = false;
            this.DialogResult = false;
            this.Close();

            logger.Info("メソッドの終了:" + MethodBase.GetCurrentMethod());
        }

        #region "downloadClient_DownloadProgressChanged"
        /// <summary>
        /// ダウンロードの進捗状況を更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void downloadClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Restarting the timer on each progress event makes the timeout measure inactivity,
            // not total download time.
            WDtimer.Stop();

            progressBarDownload.Minimum = 0;
            progressBarDownload.Maximum = e.TotalBytesToReceive;
            progressBarDownload.Value = e.BytesReceived;

            WDtimer.Interval = TimeoutTime;
            WDtimer.Start();
        }
        #endregion

        #region "downloadClient_DownloadFileCompleted"
        /// <summary>
        /// ダウンロード終了時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void downloadClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WDtimer.Stop();
            logger.Info("メソッドの開始:" + MethodBase.GetCurrentMethod());

            // Cancellation comes from the timeout or Cancel button, which have already closed the
            // window.
            if (e.Cancelled)
            {
                this.CLOSE_FLG = false;
            }
            else if (e.Error != null)
            {
                if (e.Error is System.IO.IOException ||
                    (e.Error.InnerException != null && e.Error.InnerException.GetType() == typeof(IOException)))
                {
                    var evalue = e.Error;
                    if (!(e.Error is IOException))
                    {
                        evalue = e.Error.InnerException;
                    }

                    // Same HResult extraction as MainWindow.Download_UpdateInfo: the low byte 112
                    // marks a full disk.
                    var errno = Convert.ToInt32(typeof(Exception).InvokeMember("HResult",
                        System.Reflection.BindingFlags.GetProperty |
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic,
                        null, evalue, null, System.Globalization.CultureInfo.InvariantCulture));

                    var sysno = errno & 0xFF;
                    const int ERROR_DISK_FULL = 112;

                    if (sysno == ERROR_DISK_FULL)
                    {
                        Rk2ErrorMessageBox.Show(Rk2MessageLevel.Warning, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_GET_XML_DISKFULL);
                        this.CLOSE_FLG = false;
                        this.Close();
                        return;
                    }
                }

                // The error paths close without setting DialogResult, so ShowDialog returns a
                // value that is not true and MainWindow stops.
                Rk2ErrorMessageBox.Show(Rk2MessageLevel.Warning, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_GET_INSTALLER);
                this.CLOSE_FLG = false;
                this.Close();
            }
            else
            {
                // Only this path yields true, which lets MainWindow go on to the install dialog.
                this.DialogResult = true;
                this.Close();
            }

            logger.Info("メソッドの終了:" + MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// Indicates the Window_Closing method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            WDtimer.Stop();
            logger.Info("メソッドの開始:" + MethodBase.GetCurrentMethod());

            // Covers closing through the window frame during a download: no success result, and
            // CLOSE_FLG still set.
            if (this.DialogResult == null || this.DialogResult == false)
            {
                if (CLOSE_FLG)
                {
                    if (_DownloadClient != null)
                    {
                        _DownloadClient.CancelAsync();
                        this.DialogResult = false;
                    }
                }
            }

            logger.Info("メソッドの終了:" + MethodBase.GetCurrentMethod());
        }
    }
}
