/*
 * Runs the update check behind a startup splash window and either offers an update or signals that
 * startup may go on. ConfirmUpdateFromConfig is the entry point: it starts an asynchronous web
 * download only when the weekly interval has passed for a non-trial install, or when a check is
 * forced; otherwise it raises ConfirmUpdated at once. The download handler parses the XML into
 * entityUpdate and compares its VL list with the installed version. A match switches the bound
 * properties to the offer state. No match or any error raises ConfirmUpdated. The Update,
 * UpdateCancel and ConfirmUpdate commands act on that state afterwards, and ConfirmUpdate reads
 * the entityUpdate the handler left.
 */
namespace Desktop.ViewModels.SplashWindow
{
	#region Using リージョン
        #region
        using System;
        using System.Data;
        using System.Diagnostics;
        using System.IO;
        using System.Linq;
        using System.Net;
        using System.Reflection;
        using System.Text;
        using System.Timers;
        using System.Windows;
        using System.Windows.Automation;
        using System.Windows.Automation.Peers;
        using System.Windows.Forms;
        using System.Windows.Interop;
        using System.Windows.Threading;
        using System.Xml;
        using Common.Library;
        using Common.Library.External;
        using Common.Library.Mvvm;
        using Livet;
        using Livet.Commands;
        using _Application.Resource.Properties;
        using log4net;
        using _selmeTro.Common.Wpf.Manager;
        #endregion
	#endregion

        public class SplashWindowViewModel : ViewModelBase
        {
               #region Loggerの初期化
                /// <summary>
                /// One logger shared by all instances. Button presses are logged with an "OP:"
                /// prefix, and failures are logged as errors.
                /// </summary>
                private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
               #endregion

               #region ViewModel Properties
                #region Command
                    #region UpdateCancelCommand
                    private ViewModelCommand updateCancelCommand;
                    /// <summary>
                    /// The command is created on first read and then cached, so the view always
                    /// gets the same instance, bound to UpdateCancel.
                    /// </summary>
                    public ViewModelCommand UpdateCancelCommand
                    {
                        get
                        {
                            if (updateCancelCommand == null)
                            {
                                updateCancelCommand = new ViewModelCommand(UpdateCancel);
                            }
                            return updateCancelCommand;
                        }
                    }

                    /// <summary>
                    /// Declining the update is handled like a finished check: raising
                    /// ConfirmUpdated lets listeners continue startup and also deletes the update
                    /// XML folder.
                    /// </summary>
                    public void UpdateCancel()
                    {
                        logger.Info("OP:スプラッシュウィンドウ 更新キャンセルボタン押下");
                        OnConfirmUpdated(this,new EventArgs());
                    }
                    #endregion

                    #region UpdateCommand
                    private ViewModelCommand updateCommand;
                    public ViewModelCommand UpdateCommand
                    {
                        get
                        {
                            if (updateCommand == null)
                            {
                                updateCommand = new ViewModelCommand(Update);
                            }
                            return updateCommand;
                        }
                    }

                    public void Update()
                    {
                        logger.Info("OP:スプラッシュウィンドウ 更新実行ボタン押下");
                        IntPtr hwnd;
                        // Starts the external updater with a splash-mode argument. The handle
                        // returned in hwnd is not used here.
                        bool boolResult = ExternalAppHelper.StartMagicUpdate("/splashMode ", out hwnd);
                        if (!boolResult)
                        {
                            //MagicUpdateアプリケーションの起動に失敗しました。
                            logger.ErrorFormat("{0}", "MagicUpdateアプリケーションの起動に失敗しました。");
                            System.Windows.MessageBox.Show(Resource.E00020, "MagicDesktop", MessageBoxButton.OK, MessageBoxImage.Hand);
                            // Returning skips the shutdown, so this process keeps running with the
                            // splash still shown after the error box.
                            return;
                        }

                        //直接モジュールをクリアするため、アプリケーションは自分自身を終了させます
                        System.Windows.Application.Current.Shutdown();
                    }
                    #endregion

                    #region UpdateConfirmCommand
                    private ViewModelCommand confirmUpdateCommand;
                    public ViewModelCommand UpdateConfirmCommand
                    {
                        get
                        {
                            if (confirmUpdateCommand == null)
                            {
                                confirmUpdateCommand = new ViewModelCommand(ConfirmUpdate);
                            }
                            return confirmUpdateCommand;
                        }
                    }

                    /// <summary>
                    /// Works only after a download has filled entityUpdate; before that it does
                    /// nothing. Each ConfigProp entry keyed "HTML" is opened on its own, so two
                    /// such entries open two pages.
                    /// </summary>
                    public void ConfirmUpdate()
                    {
                        logger.Info("OP:スプラッシュウィンドウ 更新確認ボタン押下");

                        EntityConfig config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;

                        if (entityUpdate != null && entityUpdate.ConfigProp != null)
                        {
                            foreach (var pair in entityUpdate.ConfigProp)
                            {
                                if (pair.Key == "HTML")
                                {
                                    Uri htmlUri;
                                    // Only absolute http or https addresses are opened. A relative
                                    // address, or a scheme such as file, is only written to the
                                    // error log.
                                    if (Uri.TryCreate(pair.Value, UriKind.Absolute, out htmlUri)
                                        && (htmlUri.Scheme == Uri.UriSchemeHttp || htmlUri.Scheme == Uri.UriSchemeHttps))
                                    {
                                        // Passes the URL to Process.Start, which hands it to the
                                        // shell so the system's default handler opens it.
                                        System.Diagnostics.Process.Start(htmlUri.AbsoluteUri);
                                    }
                                    else
                                    {
                                        logger.ErrorFormat("{0}", pair.Value);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                #endregion

                private string statusMessage;
                private string updateModuleMessage;

                /// <summary>
                /// Starts as true so the view shows the checking state from construction. Only the
                /// download handler sets it to false, when an update is offered.
                /// </summary>
                private bool isConfirmUpdating = true;

                /// <summary>
                /// Stays null until a download parses. ConfirmUpdate reads it later, and so does
                /// the version comparison.
                /// </summary>
                private EntityUpDate entityUpdate;

                public SplashWindowViewModel()
                {
                    IsConfirmUpdating = true;
                    StatusMessage = Resource.confirm_update_initialize;
                }

                protected override void OnUninitialize()
                {
                    base.OnUninitialize();
                }


                #region ConfirmUpdateイベント

                public event EventHandler<EventArgs> ConfirmUpdated;

                /// <summary>
                /// Listeners are notified before cleanup, so their handlers run while the saved
                /// update XML still exists. The folder is removed after every raise, whether from
                /// cancel, an error or no update.
                /// </summary>
                protected virtual void OnConfirmUpdated(object sender, EventArgs e)
                {
                    // 登録されているイベントハンドラに通知
                    if (ConfirmUpdated != null)
                    {
                        ConfirmUpdated(sender, e);
                    }

                    // 更新XMLのフォルダがあれば削除
                    string xmlFile = IOHelper.GetUpdateXMLFilePath();

                    // The update XML path is tested as a directory and deleted as one, so it names
                    // a folder rather than a single file.
                    if (Directory.Exists(xmlFile))
                    {
                        //フォルダを削除する
                        IOHelper.DeleteLocalDirectory(xmlFile);
                    }
                }
                #endregion
                /// <summary>
                /// Empty until an update is offered. Then it holds the product name and the new
                /// version separated by a space, for example "Name 2.1".
                /// </summary>
                public string UpdateModuleMessage
                {
                    get
                    {
                        return updateModuleMessage;
                    }
                    set
                    {
                        if (updateModuleMessage != value)
                        {
                            updateModuleMessage = value;
                            RaisePropertyChanged(() => UpdateModuleMessage);
                        }
                    }
                }

                public string StatusMessage
                {
                    get
                    {
                        return this.statusMessage;
                    }
                    set
                    {
                        if (this.statusMessage != value)
                        {
                            this.statusMessage = value;
                            RaisePropertyChanged(() => StatusMessage);
                        }
                    }
                }

                public bool IsConfirmUpdating
                {
                    get
                    {
                        return this.isConfirmUpdating;
                    }
                    set
                    {
                        if (this.isConfirmUpdating != value)
                        {
                            this.isConfirmUpdating = value;
                            RaisePropertyChanged(() => IsConfirmUpdating);
                        }
                    }
                }

                /// <summary>
                /// Set by the caller before ConfirmUpdateFromConfig. True runs the web check
                /// whatever the elapsed time or trial state, and keeps UpdateLastUpdateTime from
                /// writing the timestamp.
                /// </summary>
                public bool IsForcedUpdateShow
                {
                    get;
                    set;
                }

               #endregion

                public enum UpdateMessage
                {
                    Update,
                    UpdateConfirm,
                    UpdateCancel
                }

                /// <summary>
                /// Configから、更新確認を行う。
                /// </summary>
                public void ConfirmUpdateFromConfig()
                {
                    logger.Info("ConfirmUpdateFromConfig()");

                    //1週間以上たっていたら、確認処理を行う
                    RegistryEntity registry = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.RegistoryEntity) as RegistryEntity;
                    EntityUserConfig entity = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfig) as EntityUserConfig;

                    if (entity == null)
                    {
                        return;
                    }
                    // && binds tighter than ||, so this reads as (at least 7 days and not a trial)
                    // or forced. TimeSpan.Days counts only whole days: a check 6 days 23 hours ago
                    // gives 6 and is skipped. An 8-day gap on a trial install also skips unless
                    // forced.
                    if ((DateTime.Now - entity.ConfirmLastUpdateTime).Days >= 7 && registry.MagicDestkop.IsTrial == false || IsForcedUpdateShow)
                    {
                        ConfirmUpdateFromWeb();
                    }
                    else
                    {
                        //続行可能
                        OnConfirmUpdated(this, new EventArgs());
                    }
                }

                /// <summary>
                /// Webから、更新確認を行う。
                /// </summary>
                private void ConfirmUpdateFromWeb()
                {
                    // Changes the splash text from the initialising message to the checking
                    // message while the download runs.
                    StatusMessage = Resource.confirm_update;

                    // ダウンロードする
                    WebClient webClient = new WebClient();

                    // The handler is attached before the download starts. WebClient raises the
                    // completed event through the synchronization context captured at the call, so
                    // a call from the UI thread lets the handler set bound properties directly.
                    webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(Wc_downloadstringcompleted);

                    webClient.Encoding = Encoding.UTF8;
                    EntityUserConfig entity = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfig) as EntityUserConfig;
                    if (entity != null)
                    {
                        try
                        {
                            // The Uri constructor throws on a relative or malformed address. The
                            // catch below treats that, and any failure to start the download, as
                            // "no update", so startup continues.
                            Uri uri = new Uri(entity.UrlMagicDesktopDownload, UriKind.Absolute);
                            webClient.DownloadStringAsync(uri);
                        }
                        catch
                        {
                            OnConfirmUpdated(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // Without a user config there is no download address, so startup simply
                        // continues.
                        OnConfirmUpdated(this, new EventArgs());
                    }
                }

                private void Wc_downloadstringcompleted(object sender, DownloadStringCompletedEventArgs e)
                {
                    // Network and HTTP failures don't block startup. The timestamp isn't updated,
                    // so the next start checks again.
                    if (e.Error != null)
                    {
                        OnConfirmUpdated(this, new EventArgs());
                        return;
                    }
                    EntityConfig entity = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;
                    EntityUpDateSerializer updateSerializer = new EntityUpDateSerializer(entity.DelayWriteTime);
                    using (XmlReader reader = XmlReader.Create(new StringReader(e.Result)))
                    {
                        //updateを比較する
                        entityUpdate = new EntityUpDate();
                        updateSerializer.Deserialize(out entityUpdate, reader);

                        string version = String.Empty;
                        // Reads the installed version string. It is compared below by exact string
                        // equality, so "1.2" and "1.2.0" do not match.
                        bool result = ExternalAppHelper.GetMagicDesktopVersionRegistryKeyString(out version);
                        if (!result)
                        {
                            logger.ErrorFormat("{0}", "MagicUpdateアプリケーション情報の取得に失敗しました。");
                            System.Windows.MessageBox.Show(Resource.E00022,Resource.E00022_caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                            System.Windows.Application.Current.Shutdown();
                        }
                        if (entityUpdate != null && entityUpdate.VL != null)
                        {
                           // Counts the VL entries equal to the installed version. Example:
                           // installed "1.2.0" and VL ["1.1.0","1.2.0"] gives 1, so an update is
                           // offered. An installed "1.3.0" gives 0.
                           int intVerifyversion = entityUpdate.VL.Where(o => o == version).Count();

                            if (intVerifyversion > 0)
                            {
                                bool execResult = true;
                                try
                                {
                                    // Saves the raw downloaded text unchanged, not a re-serialized
                                    // form of entityUpdate. An exception shows an access error
                                    // naming a folder under the user's temp path and shuts the
                                    // application down.
                                    execResult = IOHelper.SaveUpdateXML(e.Result);
                                }
                                catch
                                {
                                    string userTemp = Path.Combine(Path.GetTempPath(), "TELDANEX", "MagicDesktop");
                                    System.Windows.MessageBox.Show(
                                        string.Format(Resource.ERROR_UPD_UNAUTHORIZED_ACCESS, userTemp),
                                        "Magic Desktop",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                                    logger.ErrorFormat("{0}", string.Format(Resource.ERROR_UPD_UNAUTHORIZED_ACCESS, Path.GetTempPath()));
                                    System.Windows.Application.Current.Shutdown();
                                }

                                // A false result returns without raising ConfirmUpdated or
                                // changing the bound messages, so listeners are never told to
                                // continue.
                                if (!execResult)
                                {
                                    //スプラッシュウィンドウを閉じる
                                    return;
                                }

                                // Switches the view from checking to the offer state. The user
                                // then picks Update or UpdateCancel. The timestamp is still
                                // recorded, so an unforced recheck waits another week.
                                IsConfirmUpdating = false;
                                StatusMessage = string.Empty;
                                UpdateModuleMessage = string.Format("{0} {1}", entityUpdate.ProductProp.Name, entityUpdate.ProductProp.NewVersion);
                                UpdateLastUpdateTime();
                                return;
                            }
                            else
                            {   //新バージョンが取得できず
                                // The downloaded list doesn't include this version, so the check
                                // counts as done for the week, and control falls through to
                                // continue startup.
                                UpdateLastUpdateTime();
                            }
                        }
                    }
                    // Also reached when the XML gives a null entity or no VL list. In that case no
                    // timestamp is written.
                    OnConfirmUpdated(this, new EventArgs());
                }

                /// <summary>
                /// Records the check time only for unforced checks, so a forced check never
                /// postpones the weekly one. The user config is written to disk at once through the
                /// serializer's no-delay path, then stored back in the global variables.
                /// </summary>
                private void UpdateLastUpdateTime()
                {
                    //最新バージョンの取得ができたため、UserConfig.xmlを更新
                    if (!IsForcedUpdateShow)
                    {
                        EntityUserConfig userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfig) as EntityUserConfig;

                        // Without a user config in the global variables nothing is saved, and the
                        // next start checks again.
                        if (userConfig == null)
                        {
                            //グローバル変数にない場合エラー。ビルド時に作成されるはずなので、なしはありえない。
                            return;
                        }

                        //初期化
                        EntityConfig entityConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Config) as EntityConfig;

                        // This is the value that the 7-day comparison in ConfirmUpdateFromConfig
                        // reads on the next start.
                        userConfig.ConfirmLastUpdateTime = DateTime.Now;

                        //更新
                        EntityUserConfigSerializer userConfigSerializer = new EntityUserConfigSerializer();
                        userConfigSerializer.ErrorMessageKey = "E00034";
                        userConfigSerializer.IsWithoutDelay = true;

                        userConfigSerializer.SerializeWithoutDelay(userConfig, entityConfig.UserConfigXMLFilename);
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.UserConfig, userConfig);
                    }
                }
        }
}
