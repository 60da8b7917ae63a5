/*
 * Runs the update check for the installed desktop application from a window that stays hidden,
 * with App.Mode choosing the path: mode 0 silently downloads the update XML, mode 2 parses an XML
 * from a prepared folder and goes straight to the installer download, and modes 1 and 3 ask the
 * user first. The interactive path reads the installed version from the registry, then downloads
 * and parses the XML into static fields. It checks free disk space and compares versions before
 * handing over to the download dialog, the install dialog and finally the installer process. Url,
 * Html, UpdateDir and InstFlg are static so the dialogs and Window_Closing can read them. Failures
 * travel as Rk2UpdateException, which Window_Loaded turns into a process exit code plus either a
 * message box or, in mode 0, a log entry.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel;
using Rk2IOHelper = Common.Library.IOHelper;
using TELDANEX.Raku2.Resources;
using TELDANEX.Raku2.Setting;


namespace TELDANEX.MagicUpdate.Update
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Becomes true only after the installer process has started, and Window_Closing then
        /// releases UpdateDir instead of disposing it.
        /// </summary>
        public static bool InstFlg = false;

        # region "DefinedConst"

        /// <summary>
        /// Matches the Version element of the downloaded XML, meaning the latest offered version,
        /// not the installed one.
        /// </summary>
        private const string CURRENT_VL = "Version";
        private const string REGISTRY_URI = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{310986E7-8661-4969-BF91-1B11BD11C370}";
        
        private const string NAME = "Name";
        private const string VERSION = "Version";
        private const string CONFIG = "Config";
        private const string KEY = "key";
        private const string URL = "URL";
        private const string HTML = "HTML";
        /// <summary>
        /// Config key whose value is the installer size in megabytes, used for the disk space check
        /// and shown in the download prompt.
        /// </summary>
        private const string FILE_SIZE = "FILESIZE";
        /// <summary>
        /// Each VL element names one installed version from which this update may be applied.
        /// </summary>
        private const string VL = "VL";
        /// <summary>
        /// File name of the update XML inside UpdateDir.
        /// </summary>
        private const string XML_NAME = "MagicUpdate.xml";

        /// <summary>
        /// Exit code for any exception that is not an Rk2UpdateException.
        /// </summary>
        private const int ERROR_EXIT_CODE = -99;

        #endregion

        # region "DefinedParams"

        /// <summary>
        /// Versions from every VL element in document order; an instance field, so it starts empty
        /// for each window.
        /// </summary>
        private List<string> _VlArray = new List<string>();
        /// <summary>
        /// Process names without extension, as Process.GetProcessesByName expects; ActiveCheck
        /// waits while any of them runs.
        /// </summary>
        private string[] _ExeName = new string[] { "MagicDesktop" };
        /// <summary>
        /// Full XML path, set by set_xmlFilePath and read by Parse_UpdateInfo.
        /// </summary>
        private static string _FilePath;
        /// <summary>
        /// Working folder shared with Rk2DLProgressBarDialog, which saves the installer into it.
        /// </summary>
        public static Rk2IOHelper.DisposableDir UpdateDir;

        # endregion

        # region "DefinedProperty"

        /// <summary>
        /// Installer download address from the Config element with key URL, read by the download
        /// dialog.
        /// </summary>
        public static string Url { get; private set; }
        /// <summary>
        /// Address from the Config element with key HTML, opened by the install dialog's info
        /// button.
        /// </summary>
        public static string Html { get; private set; }
        /// <summary>
        /// Installed version from the registry, compared against _Version and the VL list.
        /// </summary>
        private static string _CurrentVersion { get; set; }
        private static string _Name { get; set; }
        private static string _Version { get; set; }
        private static string _FileSize { get; set; }
        /// <summary>
        /// Numeric form of _FileSize in megabytes, read by CheckDiskSize.
        /// </summary>
        private static int IntFileSize { get; set; }

        #endregion

        # region "Constructor"
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            AppSetting.logRecordUpd.Debug("START MainWindow.MainWindow", "00000000");

            InitializeComponent();

            AppSetting.logRecordUpd.Debug("END MainWindow.MainWindow", "00000000");
        }
        # endregion

        # region "Window_Loaded"
        /// <summary>
        /// 画面表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                // Only message boxes and the child dialogs are shown to the user.
                this.Visibility = System.Windows.Visibility.Hidden;
                switch (App.Mode)
                {
                    // Mode 0 only fetches the XML; it does no parsing or version check.
                    case 0:
                        this.Download_UpdateInfo();
                        this.Close();
                        break;

                    // Mode 2 downloads no XML and skips the version comparison, so the XML must
                    // already be in the folder chosen by set_xmlFilePath.
                    case 2:
                        this.set_xmlFilePath();
                        this.Parse_UpdateInfo();
                        this.Show_Rk2DLProgressBarDialog();
                        break;

                    case 3:
                        this.Show_messageBoxStart();
                        break;

                    case 1:
                        this.Show_messageBoxStart();
                        break;
                }
            }
            catch(Rk2UpdateException rke)
            {

                // The exception's own code becomes the process exit code so a calling process can
                // tell the outcome.
                System.Environment.ExitCode = (int)rke.UpdateErrorCode;
                // Mode 0 runs unattended, so errors are logged rather than shown.
                if (App.Mode != 0)
                {
                    Rk2ErrorMessageBox.Show(rke.Level, rke.UpdateMessage);
                }
                else
                {
                    if ((int)rke.Level == (int)Rk2MessageLevel.Error)
                    {
                        AppSetting.logRecordUpd.Error("MainWindow", "Window_Loaded", rke.UpdateMessage, "00000000");
                    }
                    else
                    {
                        AppSetting.logRecordUpd.Warning("MainWindow", "Window_Loaded", rke.UpdateMessage, "00000000");
                    }
                }
            }
            catch (Exception e1)
            {

                System.Environment.ExitCode = ERROR_EXIT_CODE;
                if (App.Mode != 0)
                {
                    Rk2ErrorMessageBox.Show(Rk2MessageLevel.Error, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_UNEXPECTED, e1);
                }
                else
                {
                    AppSetting.logRecordUpd.Error("MainWindow", "Window_Loaded", "Unexpected Error - Message:" + e1.Message, "00000000");
                }
            }
            finally
            {
                
                // Closing here on every path, including errors, raises Window_Closing, which
                // cleans up UpdateDir.
                this.Close();
                AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
            }
        }
        #endregion

        /// <summary>
        /// Picks the working folder: App.DownloadFilePath when it is non-empty, otherwise a fresh
        /// temporary folder, and derives the XML path inside it.
        /// </summary>
        private void set_xmlFilePath()
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());

            if (!string.IsNullOrEmpty(App.DownloadFilePath))
            {
                DirectoryInfo dirinfo = new DirectoryInfo(App.DownloadFilePath);
                UpdateDir = new Rk2IOHelper.DisposableDir(dirinfo);
            }
            else
            {
                UpdateDir = new Rk2IOHelper.DisposableDir(Rk2IOHelper.CreateTempFolderForRk2Update());
            }

            _FilePath = UpdateDir.di.FullName + @"\" + XML_NAME;

            AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
        }

        #region "Show_messageBoxStart"
        /// <summary>
        /// メッセージボックスを表示
        /// </summary>
        private void Show_messageBoxStart()
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());

            string currentVersion = string.Empty;
            // Returns false when the installed version cannot be found in the registry, which
            // stops the update with an Error level message.
            var existsVersion = Common.Library.External.ExternalAppHelper.GetMagicDesktopVersionRegistryKeyString(
                        out currentVersion);
            if (!existsVersion)
            {
                throw new Rk2UpdateException(null, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_REGISTRY_KEY, Rk2UpdateException.ErrorCode.NG, Rk2MessageLevel.Error);
            }

            _CurrentVersion = currentVersion;
            
            string messageString = TELDANEX.Raku2.Resources.Resources.UPD_MB_START;
            // Resource strings hold a literal backslash-r-backslash-n sequence, which is turned
            // into a real line break before formatting.
            messageString = messageString.Replace("\\r\\n", "\r\n");
            messageString = string.Format(messageString, TELDANEX.Raku2.Resources.Resources.COM_PRODUCT_NAME);

            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(messageString, TELDANEX.Raku2.Resources.Resources.UPD_WINDOW_TITLE, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // The order is required: the download sets UpdateDir, and the parse fills
                // IntFileSize and _Version, which CheckDiskSize and VersionCheck read.
                this.Download_UpdateInfo();
                this.Parse_UpdateInfo();
                CheckDiskSize();

                this.VersionCheck();
            }
            else
            {
                this.Close();
            }

            AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
        }
        #endregion

        #region "VersionCheck"
        /// <summary>
        /// 現在のバージョンと最新のバージョンを比較
        /// </summary>
        private void VersionCheck()
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());

            // A plain string comparison with no ordering, so any difference leads to TargetCheck;
            // for example, "2.0" against "2.0" shows the no-update message.
            if (_CurrentVersion != _Version)
            {
                TargetCheck();
            }
            else
            {
                string messageString = TELDANEX.Raku2.Resources.Resources.UPD_MB_NO_UPDATE;
                messageString = messageString.Replace("\\r\\n", "\r\n");
                MessageBox.Show(messageString, TELDANEX.Raku2.Resources.Resources.UPD_WINDOW_TITLE, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                this.Close();
            }

            AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
        }
        #endregion


        #region "Download_UpdateInfo"
        /// <summary>
        /// XMLファイルを取得試行
        /// </summary>
        private void Download_UpdateInfo()
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                string DOWNLOAD_URI = "";
                DOWNLOAD_URI = TELDANEX.Raku2.Resources.Resources.MagicDesktopUpdateXml;

                // Creates UpdateDir before the download, so every later step in this run uses the
                // same folder.
                this.set_xmlFilePath();

                using (WebClient client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    client.DownloadFile(DOWNLOAD_URI, _FilePath);
                    client.Dispose();
                }
            }
            catch (Exception ex)
            {
                // An exact type match, so subclasses of UnauthorizedAccessException fall through
                // to the later branches.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(UnauthorizedAccessException))
                {
                    var fpath = Path.Combine(
                         Path.GetTempPath(),
                         "TELDANEX",
                         "MagicDesktop");

                    throw new Rk2UpdateException(
                        ex.InnerException,
                        string.Format(TELDANEX.Raku2.Resources.Resources.ERROR_UPD_UNAUTHORIZED_ACCESS, fpath),
                        Rk2UpdateException.ErrorCode.NG,
                        Rk2MessageLevel.Warning);
                }

                if (ex is IOException ||
                    (ex.InnerException != null && ex.InnerException.GetType() == typeof(IOException)))
                {
                    var evalue = ex;
                    if (!(ex is IOException))
                    {
                        evalue = ex.InnerException;
                    }

                    // Reads HResult through reflection with both Public and NonPublic flags, so
                    // the getter is found whatever its accessibility.
                    var errno = Convert.ToInt32(typeof(Exception).InvokeMember("HResult",
                        System.Reflection.BindingFlags.GetProperty |
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic,
                        null, evalue, null, System.Globalization.CultureInfo.InvariantCulture));

                    // Keeps only the low byte, so an HResult of 0x80070070 gives 0x70, which is
                    // 112.
                    var sysno = errno & 0xFF;
                    const int ERROR_DISK_FULL = 112;

                    if (sysno == ERROR_DISK_FULL)
                    {
                        throw new Rk2UpdateException(
                            ex.InnerException,
                            TELDANEX.Raku2.Resources.Resources.ERROR_UPD_GET_XML_DISKFULL,
                            Rk2UpdateException.ErrorCode.NG,
                            Rk2MessageLevel.Warning);
                    }
                }
                // Any failure not handled above, including IO errors other than a full disk, ends
                // here with a Warning.
                throw new Rk2UpdateException(ex, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_GET_XML, Rk2UpdateException.ErrorCode.NG, Rk2MessageLevel.Warning);
            }
            finally
            {
                AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
            }
        }
        #endregion

        #region "Parse_UpdateInfo"
        /// <summary>
        /// XMLファイルを読み込んで各変数に格納
        /// </summary>
        private void Parse_UpdateInfo()
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());

            using (XmlTextReader reader = new XmlTextReader(_FilePath))
            {
                // With no resolver, external resources that the XML references are not fetched.
                reader.XmlResolver = null;
                try
                {
                    while (reader.Read())
                    {
                        //React to the node accordingly
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.LocalName == NAME)
                            {
                                // ReadString returns the element's text content; if an element
                                // repeats, later values overwrite earlier ones.
                                _Name = reader.ReadString();
                            }
                            else if (reader.LocalName == CURRENT_VL)
                            {
                                _Version = reader.ReadString();
                            }
                            else if (reader.LocalName == CONFIG)
                            {
                                if (reader.HasAttributes)
                                {
                                    if (reader.GetAttribute(KEY) == URL)
                                    {
                                        Url = reader.ReadString();
                                    }
                                    else if (reader.GetAttribute(KEY) == HTML)
                                    {
                                        Html = reader.ReadString();
                                    }
                                    else if (reader.GetAttribute(KEY) == FILE_SIZE)
                                    {
                                        _FileSize = reader.ReadString();
                                        // "150" becomes 150; a non-numeric value throws, and the
                                        // catch below reports it as an unreadable XML.
                                        IntFileSize = int.Parse(_FileSize);
                                    }
                                }
                            }
                            else if (reader.LocalName == VL)
                            {

                                // VL values accumulate rather than overwrite.
                                _VlArray.Add(reader.ReadString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every parse failure is reported at Error level with the XML read message,
                    // and the original exception is kept as the inner one.
                    throw new Rk2UpdateException(ex, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_READ_XML, Rk2UpdateException.ErrorCode.NG, Rk2MessageLevel.Error);
                }
                finally
                {
                    reader.Close();
                }
            }

            AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// Static so the download dialog can repeat the check; it needs UpdateDir set and the XML
        /// already parsed.
        /// </summary>
        public static void CheckDiskSize()
        {
            // FILESIZE is in megabytes, so 150 becomes 150 * 1024 * 1024 = 157,286,400 bytes.
            long length = IntFileSize * 1024 * 1024;

            int result = Common.Library.IOHelper.CheckDiskFreeSpace(length, UpdateDir.di.FullName);
            // Any helper result other than 1 is reported as a full disk.
            if (1 != result)
            {
                throw new Rk2UpdateException(null, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_GET_XML_DISKFULL, Rk2UpdateException.ErrorCode.NG, Rk2MessageLevel.Warning);
            }
        }

        /// <summary>
        /// 現在のバージョンと最新のバージョン内のバージョン一覧を比較
        /// </summary>
        private void TargetCheck()
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());

            bool existFlg = false;

            // Update is offered only if the installed version matches one VL entry exactly.
            foreach (string version in _VlArray)
            {
                if (_CurrentVersion == version)
                {
                    existFlg = true;
                    break;
                }
            }

            if (existFlg)
            {
                string messageString = TELDANEX.Raku2.Resources.Resources.UPD_MB_DOWNLOAD_START;
                messageString = messageString.Replace("\\r\\n", "\r\n");
                // {0} receives the offered name and version, and {1} receives the raw FILESIZE
                // text.
                messageString = string.Format(messageString, _Name + " " + _Version, _FileSize);

                MessageBoxResult result = System.Windows.MessageBox.Show(messageString, TELDANEX.Raku2.Resources.Resources.UPD_MB_DOWNLOAD_START_WINDOW_TITLE, MessageBoxButton.OKCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.OK)
                {
                    this.Show_Rk2DLProgressBarDialog();
                }
                else
                {
                    this.Close();
                }
            }
            else
            {
                string messageString = TELDANEX.Raku2.Resources.Resources.UPD_MB_REINSTALL;
                messageString = messageString.Replace("\\r\\n", "\r\n");
                // The first VL entry is shown as the version to reinstall; if the XML has no VL
                // entries, indexing throws and Window_Loaded reports an unexpected error with exit
                // code -99.
                messageString = string.Format(messageString, _Name + " " + _CurrentVersion, _Name + " " + _VlArray[0]);

                MessageBox.Show(messageString, TELDANEX.Raku2.Resources.Resources.UPD_WINDOW_TITLE, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                this.Close();
            }

            AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
        }
        #region "Show_Rk2DLProgressBarDialog"
        /// <summary>
        /// ダウンロードプログレスバー表示ダイアログを表示
        /// </summary>
        private void Show_Rk2DLProgressBarDialog()
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());

            Rk2DLProgressBarDialog rk2bpbd = new Rk2DLProgressBarDialog();
            var dlg = rk2bpbd.ShowDialog();

            // Continues only when the download dialog returns true, meaning the download finished;
            // cancel, timeout and errors all return here.
            if (!dlg.GetValueOrDefault() || dlg == null)
            {
                return;
            }

            Rk2InstallDialog rk2id = new Rk2InstallDialog();
            var dlg2 = rk2id.ShowDialog();

            // The installer starts only if the install dialog was confirmed.
            if (dlg2.GetValueOrDefault() && dlg != null)
            {
                this.ActiveCheck();
            }

            AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
        }
        #endregion

        #region "ActiveCheck"
        /// <summary>
        /// アクティブをチェック
        /// </summary>
        private void ActiveCheck()
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());

            bool active = true;

            // Repeats the running-process check after each OK until the application has exited or
            // the user cancels.
            do
            {
                bool checkFlg = false;

                foreach (string exeNameString in _ExeName)
                {
                    if (Process.GetProcessesByName(exeNameString).Length >= 1)
                    {
                        checkFlg = true;
                        break;
                    }
                }
                if (checkFlg)
                {
                    string messageString = TELDANEX.Raku2.Resources.Resources.UPD_MB_ACTIVE_CHECK;
                    messageString = messageString.Replace("\\r\\n", "\r\n");

                    MessageBoxResult result = MessageBox.Show(messageString, TELDANEX.Raku2.Resources.Resources.UPD_WINDOW_TITLE, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                    // Cancel ends the loop without starting the installer, so InstFlg stays false
                    // and the folder is disposed on close.
                    if (result != MessageBoxResult.OK)
                    {
                        active = false;
                        this.Close();
                    }
                }
                else
                {
                    active = false;
                    try
                    {
                        // Starts the downloaded installer through the shell, then closes this
                        // window.
                        Process.Start(Rk2DLProgressBarDialog.InstFilePath);
                        InstFlg = true;
                    }
                    catch (Exception e)
                    {
                        InstFlg = false;
                        // A start failure clears InstFlg so the folder is still disposed, and
                        // reports an Error level message.
                        throw new Rk2UpdateException(e, TELDANEX.Raku2.Resources.Resources.ERROR_UPD_INSTALL, Rk2UpdateException.ErrorCode.NG, Rk2MessageLevel.Error);
                    }
                    this.Close();
                }
            }
            while (active);

            AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
        }
        #endregion

        #region "Window_Closing"
        /// <summary>
        /// Indicates the Window_Closing method.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            AppSetting.InfoLogStart(System.Reflection.MethodBase.GetCurrentMethod());

            try
            {
                // In mode 0 the working folder holding the XML is left in place.
                if (App.Mode != 0)
                {
                    if (!InstFlg)
                    {
                        UpdateDir.Dispose();
                    }
                    else
                    {
                        // After the installer has started, the folder is released instead of
                        // disposed.
                        UpdateDir.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                // Cleanup failures are only logged, so closing always completes.
                AppSetting.logRecordUpd.Warning("MainWindow", "Window_Closing", "Failed to remove Directory. - Message:" + ex.Message + " - StackTrace:" + ex.StackTrace, "00000000");
            }

            AppSetting.InfoLogEnd(System.Reflection.MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
