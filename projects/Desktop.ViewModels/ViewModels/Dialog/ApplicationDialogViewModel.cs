/*
 * Backs the application settings dialog, which edits the cloud mobile password and port, the
 * background colour and the raw-data import flag, opens culture-specific documents and runs an
 * online update check. The constructor wires the CommunicationProxy-attributed handlers through an
 * EventSweep and then sets which link buttons are enabled from the registry entity's product type
 * and trial flag. An "open" message reloads password and port from the stored user settings and
 * refreshes the raw-data flags from the shared user config. OK validates and saves before posting
 * "close", while Cancel restores the stored values and posts "close". Shared state lives in
 * GlobalVariableManager, read and written back under the UserConfig and APPINFO_DATA keys. The
 * update path downloads an XML descriptor, matches the installed version against its list, and may
 * launch the updater process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using _Application.Resource;
using _Application.Resource.Properties;
using Common.Library;
using Common.Library.External;
using Common.Library.Utility;
using Livet;
using Livet.Commands;
using log4net;
using TELDANEX.Raku2.CloudMobileLib;
using Resource = _Application.Resource.Properties.Resource;

namespace Desktop.ViewModels.Dialog
{
    /// <summary>
    /// View model bound to the settings dialog. Most setters call RaisePropertyChanged, so values
    /// assigned from code, as in LoadPasswordAndPort, also reach the bound controls.
    /// </summary>
    public class ApplicationDialogViewModel : ViewModel
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Kept for the lifetime of the view model and handed to
        /// CommunicationProxyAttribute.Construction together with this instance in the constructor.
        /// </summary>
        private EventSweep esweep;

        /// <summary>
        /// Only the "open" message is acted on here; any other message, such as the "close" that OK
        /// and Cancel post, does nothing in this handler.
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.ApplicationDialog)]
        public void ApplicationDialogHandler(object sender, MessageReceiveEventArgs e)
        {
            if (e.Message == "open")
            {
                // Reloading first means a reopened dialog starts from the stored password and
                // port, not from text typed earlier and never saved.
                LoadPasswordAndPort();
                EntityUserConfig userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfig) as EntityUserConfig;
                IsImportRawData = userConfig.IsImportRawData;
                // Nothing in this class resets IsImportedRawData to false. Once the finalize
                // button has been visible at an opening, the flag is stored as true and the
                // raw-data checkbox stays shown on later openings too.
                if (IsVisibleFinalizeButton && !userConfig.IsImportedRawData)
                {
                    userConfig.IsImportedRawData = true;
                    GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.UserConfig, userConfig);
                }
                IsShowCheckboxRawData = userConfig.IsImportedRawData;
            }
        }

        /// <summary>
        /// Backing fields for the command properties below. Each one is created on the first read
        /// of its property and the same instance is returned afterwards.
        /// </summary>
        private ViewModelCommand okbuttonCommand;

        private ViewModelCommand cancelbuttonCommand;

        private ViewModelCommand userregistrationCommand;

        private ViewModelCommand prouductinformationCommand;

        private ViewModelCommand userGuideCommand;

        private ViewModelCommand licenseagreementCommand;

        private ViewModelCommand onlineupdateCommand;


        private ViewModelCommand bookoffsetdialogCommand;

        private ViewModelCommand defaultbuttonCommand;

        /// <summary>
        /// On OK this is compared with the stored background colour, and only a difference marks
        /// the user config for saving.
        /// </summary>
        private Color selectcolor;

        /// <summary>
        /// Set by ConfirmUpdateFromWeb to true only when the installed version appears in the
        /// downloaded version list and the XML was saved. OnlineUpdate then offers to start the
        /// updater.
        /// </summary>
        private bool isCurrentVersion;

        private string version;

        /// <summary>
        /// Taken from the first FILESIZE entry of the downloaded descriptor for the update prompt.
        /// It keeps its previous value when the descriptor has no such entry.
        /// </summary>
        private string filesize;

        private string currentVersion;

        /// <summary>
        /// Reset at the start of OnlineUpdate and set by each failure branch of
        /// ConfirmUpdateFromWeb, so OnlineUpdate can stop without showing further prompts.
        /// </summary>
        private bool isOnlineUpdateError = false;

        public IntPtr WindowHandle { get; set; }

        /// <summary>
        /// SetPasswordAndPort requires these two to be equal. The check uses the string !=
        /// operator, an ordinal comparison in which two nulls count as equal.
        /// </summary>
        private string password;
        private string checkPassword;

        /// <summary>
        /// Held as text for binding and parsed with int.Parse only when saving. A non-numeric or
        /// too-large value fails there and is reported as a range warning.
        /// </summary>
        private string port;

        EntityConfig entityConfig;
        /// <summary>
        /// The handlers are wired first and SetDisplayItem runs last. An unrecognised product type
        /// makes SetDisplayItem show a modal error box, so building this view model can block on
        /// that dialog.
        /// </summary>
        public ApplicationDialogViewModel()
        {
            esweep = new EventSweep();
            CommunicationProxyAttribute.Construction(this, esweep);

            entityConfig = (GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPINFO_DATA) as EntityConfig);

            SetDisplayItem();
        }

        /// <summary>
        /// Fills the version text and the three link flags from the registry component entity.
        /// Trial installs get the trial label instead of the registry version, and online update is
        /// disabled for them in every recognised product type. User registration is enabled only
        /// for non-trial installs of the first two product types. Product information is enabled
        /// only for the first type, trial or not.
        /// </summary>
        private void SetDisplayItem()
        {
            var regdata = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Rk2Component) as RegistryEntity;

            //メインテナンスバージョン取得
            this.version = string.Empty;

            if (regdata.MagicDestkop.IsTrial)
            {
                this.version = _Application.Resource.Properties.Resource.appdialog_trial_version;
            }
            else
            {
                // The out argument writes the field directly rather than going through the Version
                // setter, so no PropertyChanged is raised for Version here.
                ExternalAppHelper.GetMagicDesktopVersionRegistryKeyString(out this.version);
            }

            // リージョン毎に取得する
            switch (regdata.MagicDestkop.ProductType)
            {
                case ProductType.FUJ:
                    IsProductInformationEnable = true;
                    if (regdata.MagicDestkop.IsTrial)
                    {
                        this.IsOnlineUpdateEnable = false;
                        this.IsUserRegistrationEnable = false;
                    }
                    else
                    {
                        this.IsOnlineUpdateEnable = true;
                        this.IsUserRegistrationEnable = true;
                    }
                    break;

                case ProductType.TELDANEX:
                    IsProductInformationEnable = false;
                    if (regdata.MagicDestkop.IsTrial)
                    {
                        this.IsOnlineUpdateEnable = false;
                        this.IsUserRegistrationEnable = false;
                    }
                    else
                    {
                        this.IsOnlineUpdateEnable = true;
                        this.IsUserRegistrationEnable = true;
                    }
                    break;

                case ProductType.TELDANEX_EMBEDDED:
                    IsProductInformationEnable = false;
                    IsUserRegistrationEnable = false;
                    if (regdata.MagicDestkop.IsTrial)
                    {
                        this.IsOnlineUpdateEnable = false;
                    }
                    else
                    {
                        this.IsOnlineUpdateEnable = true;
                    }
                    break;

                // An unrecognised product type disables all three links, writes a debug log entry
                // and shows an error box. It leaves the version text as already set.
                default:
                    logger.Debug("製品タイプの判定に失敗しました。");
                    IsOnlineUpdateEnable = false;
                    IsProductInformationEnable = false;
                    IsUserRegistrationEnable = false;

                    MessageBox.Show(
                        Resource.E00022
                        , "Magic Desktop"
                        , MessageBoxButton.OK
                        , MessageBoxImage.Error);
                    break;
            }

        }

        /// <summary>
        /// 確定ボタンイベント発生
        /// </summary>
        public event EventHandler<EventArgs> ConfirmUpdated;

        public ViewModelCommand OkButtonCommand
        {
            get
            {
                if (okbuttonCommand == null)
                    okbuttonCommand = new ViewModelCommand(OkButton);
                return okbuttonCommand;
            }
        }

        public ViewModelCommand CancelButtonCommand
        {
            get
            {
                if (cancelbuttonCommand == null)
                    cancelbuttonCommand = new ViewModelCommand(CancelButton);
                return cancelbuttonCommand;
            }
        }

        public ViewModelCommand UserRegistrationCommand
        {
            get
            {
                if (userregistrationCommand == null)
                    userregistrationCommand = new ViewModelCommand(UserRegistration);
                return userregistrationCommand;
            }
        }

        public ViewModelCommand ProuductInformationCommand
        {
            get
            {
                if (prouductinformationCommand == null)
                    prouductinformationCommand = new ViewModelCommand(ProuductInformation);
                return prouductinformationCommand;
            }
        }

        public ViewModelCommand UserGuideCommand
        {
            get
            {
                if (userGuideCommand == null)
                    userGuideCommand = new ViewModelCommand(UserGuide);
                return userGuideCommand;
            }
        }

        public ViewModelCommand LicenseAgreementCommand
        {
            get
            {
                if (licenseagreementCommand == null)
                    licenseagreementCommand = new ViewModelCommand(LicenseAgreement);
                return licenseagreementCommand;
            }
        }

        public ViewModelCommand OnlineUpdateCommand
        {
            get
            {
                if (onlineupdateCommand == null)
                    onlineupdateCommand = new ViewModelCommand(OnlineUpdate);
                return onlineupdateCommand;
            }
        }

        /// <summary>
        /// Recomputed on every read as the negation of CultureResources.IsCultureFrench(). No
        /// change notification is raised, so a culture switch while the dialog is open is not
        /// pushed to the view.
        /// </summary>
        public bool IsCultureNotFrench
        {
            get
            {
                if (CultureResources.IsCultureFrench() == true)
                    return false;
                else
                    return true;
            }
        }

        public ViewModelCommand BookOffsetDialogCommand
        {
            get
            {
                if (bookoffsetdialogCommand == null)
                    bookoffsetdialogCommand = new ViewModelCommand(DisplayBookOffsetDialog);
                return bookoffsetdialogCommand;
            }
        }

        public ViewModelCommand DefaultButtonCommand
        {
            get
            {
                if (defaultbuttonCommand == null)
                    defaultbuttonCommand = new ViewModelCommand(DefaultButton);
                return defaultbuttonCommand;
            }
        }

        public Color SelectColor
        {
            get { return selectcolor; }
            set
            {
                selectcolor = value;
                RaisePropertyChanged(() => SelectColor);
            }
        }
        /// <summary>
        /// Exposes the same flag that ConfirmUpdateFromWeb sets. Its setter raises no change
        /// notification.
        /// </summary>
        public bool IsCurrentVersion
        {
            get { return isCurrentVersion; }
            set { isCurrentVersion = value; }

        }
        public bool IsOnlineUpdateEnable
        {
            get { return isOnlineUpdateEnable; }
            set
            {
                isOnlineUpdateEnable = value;
                RaisePropertyChanged(() => IsOnlineUpdateEnable);
            }
        }
        public bool IsUserRegistrationEnable
        {
            get { return isUserRegistrationEnable; }
            set
            {
                isUserRegistrationEnable = value;
                RaisePropertyChanged(() => IsUserRegistrationEnable);
            }
        }

        public bool IsProductInformationEnable
        {
            get { return isProductInformationEnable; }
            set
            {
                isProductInformationEnable = value;
                RaisePropertyChanged(() => IsProductInformationEnable);
            }
        }

        bool isOnlineUpdateEnable;
        bool isUserRegistrationEnable;
        bool isProductInformationEnable;

        /// <summary>
        /// 最新バージョン
        /// </summary>
        public string CurrentVersion
        {
            get { return currentVersion; }
            set
            {
                currentVersion = value;
            }
        }

        public string Version
        {
            get { return version; }
            set
            {
                version = value;
                RaisePropertyChanged(() => Version);
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                RaisePropertyChanged("Password");
            }
        }
        public string CheckPassword
        {
            get { return checkPassword; }
            set
            {
                checkPassword = value;
                RaisePropertyChanged("CheckPassword");
            }
        }
        public string Port
        {
            get { return port; }
            set
            {
                port = value;
                RaisePropertyChanged("Port");
            }
        }

        private bool isVisibleFinalizeButton;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes. The open handler reads it
        /// to decide whether raw data counts as imported. DisplayBookOffsetDialog clears it, and
        /// CloseBookOffsetDialog sets it from the message parameter.
        /// </summary>
        public bool IsVisibleFinalizeButton
        {
            get
            {
                return isVisibleFinalizeButton;
            }
            set
            {
                if (isVisibleFinalizeButton != value)
                {
                    isVisibleFinalizeButton = value;
                    RaisePropertyChanged(() => IsVisibleFinalizeButton);
                }
            }
        }

        private bool isHelpShowChecked;
        public bool IsHelpShowChecked
        {
            get
            {
                return isHelpShowChecked;
            }
            set
            {
                isHelpShowChecked = value;
                RaisePropertyChanged(() => IsHelpShowChecked);
            }
        }

        private bool isHelpShowCheckBoxEnable;
        public bool IsHelpShowCheckBoxEnable
        {
            get
            {
                return isHelpShowCheckBoxEnable;
            }
            set
            {
                isHelpShowCheckBoxEnable = value;
                RaisePropertyChanged(() => IsHelpShowCheckBoxEnable);
            }
        }

        /// <summary>
        /// True until the open handler copies the stored preference from the user config.
        /// </summary>
        private bool isImportRawData = true;
        public bool IsImportRawData
        {
            get
            {
                return isImportRawData;
            }
            set
            {
                isImportRawData = value;
                RaisePropertyChanged(() => IsImportRawData);
            }
        }

        /// <summary>
        /// True until the open handler sets it from the stored IsImportedRawData flag.
        /// </summary>
        private bool isShowCheckboxRawData = true;
        public bool IsShowCheckboxRawData
        {
            get
            {
                return isShowCheckboxRawData;
            }
            set
            {
                isShowCheckboxRawData = value;
                RaisePropertyChanged(() => IsShowCheckboxRawData);
            }
        }

        /// <summary>
        /// OKボタン命令
        /// </summary>
        public void OkButton()
        {
            // Set when the colour or the raw-data flag differs from the stored config, so an
            // unchanged dialog writes nothing back.
            bool isConfigSave = false;

            logger.Info("OP:アプリケーション設定ダイアログ OKボタン押下");
            // Password and port are checked and saved first. On any failure the method returns
            // before the colour, help or raw-data handling, and since "close" is never posted the
            // dialog stays open.
            if (!SetPasswordAndPort())
            {
                return;
            }

            EntityUserConfig em = (GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfig) as EntityUserConfig);
            // The stored config object is changed in place here, but it is handed back to
            // GlobalVariableManager only if isConfigSave ends up true.
            if (em.BackGroundColor != this.SelectColor)
            {
                isConfigSave = true;
                em.BackGroundColor = this.SelectColor;
            }

            // Help is requested only when the checkbox is both checked and enabled. The check is
            // then cleared so the next OK does not open help again.
            if (this.IsHelpShowChecked && this.IsHelpShowCheckBoxEnable)
            {
                logger.Info("OP:アプリケーション設定ダイアログ ヘルプ表示");
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.HelpMenu);
                this.IsHelpShowChecked = false;
            }

            // A changed raw-data import choice also marks the config for saving.
            if (em.IsImportRawData != this.IsImportRawData)
            {
                isConfigSave = true;
                em.IsImportRawData = this.IsImportRawData;
            }

            if (isConfigSave)
            {
                GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPINFO_DATA);
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.UserConfig, em);
            }

            // Posted last, so the dialog closes only after every setting above has been applied.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ApplicationDialog, "close");
        }

        /// <summary>
        /// パスワードとポート番号を更新する
        /// </summary>
        /// <returns>判定（true:問題なし、false:エラー）</returns>
        private bool SetPasswordAndPort()
        {
            //クラウド通信部
            Rk2CloudMobile cloudMobile = new Rk2CloudMobile(IntPtr.Zero, Rk2CloudMobile.Rk2CloudMobileKind.CloudIOS, null,
                 Rk2CloudMobile.Rk2CloudMobileSettingsKind.User);

            // パスワードが一致していない場合
            if (this.password != this.checkPassword)
            {
                // A mismatch reverts password, confirmation and port to the stored values, so the
                // user has to enter both password fields again.
                LoadPasswordAndPort();
                MessageBox.Show(Resource.IOS_WARNING_PASSWORD,
                    "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // ポート番号のチェック
            try
            {
                // int.Parse runs before CheckPort. Text such as "abc" or "99999999999" throws
                // FormatException or OverflowException, which is caught below, and CheckPort is
                // never reached. CheckPort reports its own rejections as Rk2CloudMobileException.
                Rk2CloudMobile.CheckPort(Rk2CloudMobile.Rk2CloudMobileKind.CloudIOS, int.Parse(this.port));
            }
            catch (Rk2CloudMobileException rte)
            {
                // Every rejection first restores the stored password and port, so the fields never
                // keep an invalid value after the message box.
                LoadPasswordAndPort();
                // OPEN and RANGE each get their own warning text, and any other error detail is
                // shown as an error box.
                if (rte.ErrorDetail == Rk2CloudMobileException.Rk2CloudMobileError.OPEN)
                {
                    MessageBox.Show(Resource.IOS_WARNING_PORT_USED,
                        "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (rte.ErrorDetail == Rk2CloudMobileException.Rk2CloudMobileError.RANGE)
                {
                    MessageBox.Show(Resource.IOS_WARNING_PORT_RANGE,
                        "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    MessageBox.Show(Resource.IOS_ERROR_PORT,
                        "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                // Port text that is non-numeric or outside the Int32 range gets the same range
                // warning as a port that CheckPort rejects with RANGE.
                LoadPasswordAndPort();
                MessageBox.Show(Resource.IOS_WARNING_PORT_RANGE,
                    "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // パスワード、ポート番号のいずれかが更新された場合はユーザー設定ファイルを更新する
            if (cloudMobile.Password != this.password || cloudMobile.Port != int.Parse(this.port))
            {
                // This runs only when a value differs from what the settings object loaded. For
                // example, a stored port 5000 with typed "5000" and an unchanged password writes
                // nothing. The second int.Parse cannot fail, because the same text already parsed
                // above.
                cloudMobile.Password = this.password;
                cloudMobile.Port = int.Parse(this.port);
                cloudMobile.SaveInfomation = true;
                try
                {
                    cloudMobile.SaveInitialSetting();
                }
                catch
                {
                    // Any exception from the save restores the stored values and is reported with
                    // the IOS_WARNING_PASSWORD_EMPTY message, whatever its type.
                    LoadPasswordAndPort();
                    MessageBox.Show(Resource.IOS_WARNING_PASSWORD_EMPTY,
                        "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            // Reached when the values were either unchanged or saved without error.
            return true;
        }

        /// <summary>
        ///　パスワードとポート番号をアプリケーション設定から読み込む
        /// </summary>
        private void LoadPasswordAndPort()
        {
            //クラウド通信部
            Rk2CloudMobile cloudMobile = new Rk2CloudMobile(IntPtr.Zero, Rk2CloudMobile.Rk2CloudMobileKind.CloudIOS, null,
                 Rk2CloudMobile.Rk2CloudMobileSettingsKind.User);

            // The stored settings are read through a new settings object of User kind on each
            // call. The confirmation field gets the same password, so an untouched dialog passes
            // the equality check in SetPasswordAndPort.
            Password = cloudMobile.Password;
            CheckPassword = cloudMobile.Password;
            Port = cloudMobile.Port.ToString();
        }

        public void CancelButton()
        {
            logger.Info("OP:アプリケーション設定ダイアログ Cancelボタン押下");
            // Reverting the bound password and port before closing means this session's unsaved
            // edits are not shown the next time the dialog opens.
            LoadPasswordAndPort();
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ApplicationDialog, "close");
        }

        public void DefaultButton()
        {
            logger.Info("OP:アプリケーション設定ダイアログ デフォルトボタン押下");
            try
            {
                //クラウド通信部
                Rk2CloudMobile cloudMobile = new Rk2CloudMobile(IntPtr.Zero, Rk2CloudMobile.Rk2CloudMobileKind.CloudIOS, null,
                     Rk2CloudMobile.Rk2CloudMobileSettingsKind.Initial);

                // Only the port is replaced, with the value from the Initial settings kind. The
                // password is left alone, and nothing is stored until OK runs SetPasswordAndPort.
                Port = cloudMobile.Port.ToString();
            }
            catch
            {
                // If reading the initial settings throws, the current port text stays as it was.
                MessageBox.Show(Resource.IOS_ERROR_PORT_DEFAULT,
                        "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// ユーザー登録
        /// </summary>
        public void UserRegistration()
        {
            // The four document links all work the same way. The resource string is a template
            // whose {%lang%} placeholder CultureDocumentPath replaces with the current culture
            // name, and DocumentExecute then opens the result.
            logger.Info("OP:アプリケーション設定ダイアログ ユーザー登録リンク押下");
            // ドキュメントのパス取得
            string path = CultureDocumentPath(_Application.Resource.Properties.Resource.UsersRegistration);

            // 実行
            DocumentExecute(path);
        }

        /// <summary>
        /// 製品情報
        /// </summary>
        public void ProuductInformation()
        {
            logger.Info("OP:アプリケーション設定ダイアログ 製品情報リンク押下");
            // ドキュメントのパス取得
            string path = CultureDocumentPath(_Application.Resource.Properties.Resource.ProductInformation);

            // 実行
            DocumentExecute(path);
        }

        /// <summary>
        /// ユーザーガイド
        /// </summary>
        public void UserGuide()
        {
            logger.Info("OP:アプリケーション設定ダイアログ ユーザーガイドリンク押下");

            // ドキュメントのパス取得
            string path = CultureDocumentPath(_Application.Resource.Properties.Resource.UsersGuide);

            // 実行
            DocumentExecute(path);
        }

        /// <summary>
        /// 使用許諾表
        /// </summary>
        public void LicenseAgreement()
        {
            logger.Info("OP:アプリケーション設定ダイアログ 使用許諾表リンク押下");
            // ドキュメントのパス取得
            string path = CultureDocumentPath(_Application.Resource.Properties.Resource.Licensing);

            // 実行
            DocumentExecute(path);
        }

        /// <summary>
        /// オンラインアップデート
        /// </summary>
        public void OnlineUpdate()
        {
            // Both flags are reset so that a result left over from an earlier check cannot affect
            // this one.
            this.isOnlineUpdateError = false;
            this.isCurrentVersion = false; //更新フラグ初期化
            logger.Info("OP:アプリケーション設定ダイアログ オンラインアップデートボタン押下");
            if (MessageBox.Show(
                  string.Format(Resource.appdialog_updatemessage_1, Resource.magicdesktop)
                , Resource.magicdesktop
                , MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // ConfirmUpdateFromWeb returns nothing. It reports its outcome only through
                // isOnlineUpdateError, isCurrentVersion, currentVersion and filesize.
                ConfirmUpdateFromWeb();

                // 更新確認中に何らかのエラーが発生したら終了
                if (this.isOnlineUpdateError)
                {
                    return;
                }

                // 最新でなかったらアップデートを起動する
                if (this.isCurrentVersion)
                {
                    // When isCurrentVersion is true, the prompt shows the new version and file
                    // size, and OK starts the updater. When it is false, the information box in
                    // the else branch is shown.
                    if (MessageBox.Show(
                        string.Format(Resource.appdialog_updatemessage_2,
                            Resource.magicdesktop, this.currentVersion, this.filesize)
                        , Resource.magicdesktop
                        , MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        Update();
                    }
                }
                // 最新だったら表示してダイアログ終了
                else
                {
                    MessageBox.Show(
                        Resource.appdialog_updatemessage_3
                          , Resource.magicdesktop
                          , MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        public void DisplayBookOffsetDialog()
        {
            logger.Info("OP:アプリケーション設定ダイアログ ブック補正完了ダイアログ表示ボタン押下");
            // The button is hidden while the book offset dialog is open. CloseBookOffsetDialog
            // then sets it from that dialog's close message, which decides whether it reappears.
            this.IsVisibleFinalizeButton = false;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BookOffsetComplete, "open");
        }

        [CommunicationProxy(CommunicationKeyEnum.CloseBookOffsetDialog)]
        public void CloseBookOffsetDialog(object sender, MessageReceiveEventArgs e)
        {
            // The cast needs the close message to carry a boolean parameter, or it throws.
            this.IsVisibleFinalizeButton = (bool)e.Parameter;
        }

        /// <summary>
        /// Subscribers are checked first because invoking a null event would throw.
        /// ConfirmUpdateFromWeb raises this at the end of every path except a matched version,
        /// which returns early.
        /// </summary>
        virtual protected void OnConfirmUpdated(object sender, EventArgs e)
        {
            if (ConfirmUpdated != null)
            {
                ConfirmUpdated(sender, e);
            }
        }

        /// <summary>ヘルプドキュメントを開く</summary>
        /// <param name="url_filepath">ヘルプドキュメントのパス</param>
        private void DocumentExecute(String url_filepath)
        {
            try
            {
                // A failed start is logged in full and shown through the E00028 common dialog. The
                // callers get no result, so they carry on the same way whether or not the document
                // opened.
                Process.Start(url_filepath);
                logger.DebugFormat("ドキュメント {0}を起動しました。", url_filepath);
            }
            catch (Exception ex)
            {
                logger.DebugFormat("ドキュメント {0}の起動に失敗しました。", url_filepath);
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog("E00028", MDCommonDialog.DialogButtonType.OK, result =>
                {
                    logger.Info("OP:OKボタン押下 [E00028]");
                });
                return;
            }
        }


        /// <summary>
        /// カルチャにあわせたドキュメントのパスを返却する。
        /// </summary>
        /// <param name="url_filepath">取得するパス</param>
        private String CultureDocumentPath(String url_filepath)
        {
            // カルチャによって表示ドキュメントを変更する。
            var config = CultureResources.GetCulture();
            // For example, with culture name "fr-FR" the template ".../{%lang%}/guide.pdf" becomes
            // ".../fr-FR/guide.pdf". A template without the placeholder comes back unchanged.
            string path = url_filepath.Replace("{%lang%}", config.Name);
            return path;
        }

        #region online update

        /// <summary>
        /// 更新Exeを起動
        /// </summary>
        private void Update()
        {
            // プロセスハンドラ
            IntPtr processHandle;

            // アップデートを起動できているか
            bool isOperateOK = ExternalAppHelper.StartMagicUpdate("/splashMode ", out processHandle);
            // Only a failed start is reported. On success, nothing further happens in this dialog.
            if (!isOperateOK) // アップデートを落とすプロセスを起動出来なければエラー
            {
                logger.ErrorFormat("{0}", Resource.E00021);
                // エラーメッセージを表示する
                MessageBox.Show(Resource.E00021, "MagicDesktop", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 更新試行
        /// </summary>
        private void ConfirmUpdateFromWeb()
        {
            System.Net.WebClient wc = new System.Net.WebClient();
            // Forcing UTF-8 makes DownloadString decode the descriptor the same way whatever
            // encoding the response headers declare.
            wc.Encoding = System.Text.Encoding.UTF8;

            var userconfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfig) as EntityUserConfig;

            // With no user config, no request is made and only ConfirmUpdated is raised. Both
            // flags stay as OnlineUpdate reset them, so OnlineUpdate goes on to its information
            // box.
            if (userconfig != null)
            {
                // Catch order matters here. UnauthorizedAccessException and WebException get their
                // own messages, and anything else, including URI, XML and deserialization errors,
                // ends in the general handler with E00026.
                try
                {
                    // The configured URL has to be absolute. A relative or malformed value throws
                    // before any download happens.
                    System.Uri uri = new Uri(userconfig.UrlMagicDesktopDownload, UriKind.Absolute);
                    string downloadstring = wc.DownloadString(uri);

                    EntityConfig entityConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPINFO_DATA) as EntityConfig;
                    EntityUpDateSerializer sr = new EntityUpDateSerializer(entityConfig.DelayWriteTime);

                    using (XmlReader xr = XmlReader.Create(new StringReader(downloadstring)))
                    {
                        var upd = new EntityUpDate();
                        sr.Deserialize(out upd, xr);

                        // ポップアップ用のサイズを取得
                        GetFileSize(upd);

                        // 対象バージョンにMagicDesktop本体が含まれていない場合はアップデート対象ではない。
                        string version = string.Empty;
                        // The version is read from the registry again rather than from Version,
                        // which holds the trial label on trial installs.
                        ExternalAppHelper.GetMagicDesktopVersionRegistryKeyString(out version);

                        if (upd != null && upd.VL != null)
                        {
                            var sameVersionList = upd.VL.Where(o => o == version).Count();
                            // バージョン情報同じであるとき
                            if (sameVersionList > 0)
                            {
                                // The downloaded XML must be stored through IOHelper.SaveUpdateXML
                                // before the updater is offered. If that fails, the check ends as
                                // an error.
                                if (!IOHelper.SaveUpdateXML(downloadstring))
                                {
                                    MessageBox.Show(Resource.E00026, "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Error);
                                    logger.ErrorFormat("{0}", Resource.E00026);
                                    this.isOnlineUpdateError = true;
                                }
                                else
                                {
                                    // 最新確認日時更新
                                    UpdateLastUpdateTime();
                                    this.isCurrentVersion = true;
                                    this.currentVersion = upd.ProductProp.NewVersion;
                                }
                                // Returning here skips both the trailing UpdateLastUpdateTime call
                                // and the ConfirmUpdated event.
                                return;
                            }
                        }
                    }
                    // Reached when the descriptor has no version list or no matching entry. The
                    // check time is still recorded.
                    UpdateLastUpdateTime();
                    // 終了処理
                    this.isCurrentVersion = false;
                    OnConfirmUpdated(this, new EventArgs());
                }
                catch (UnauthorizedAccessException ue)
                {
                    // The message box shows a sub-folder of the temp path, while the log records
                    // only the temp path itself.
                    string appdir = Path.Combine(Path.GetTempPath(), "ExampleVendor", "MagicDesktop");
                    MessageBox.Show(string.Format(Resource.ERROR_UPD_UNAUTHORIZED_ACCESS, appdir), "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Error);
                    logger.ErrorFormat("{0}", string.Format(Resource.ERROR_UPD_UNAUTHORIZED_ACCESS, Path.GetTempPath()));
                    LogUtility.OutputErrorVerboseLog(logger, ue);
                    this.isOnlineUpdateError = true;

                    OnConfirmUpdated(this, new EventArgs());
                }
                catch (System.Net.WebException webex)
                {
                    MessageBox.Show(Resource.ERROR_UPD_GET_INSTALLER, "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Error);
                    logger.ErrorFormat("{0}", Resource.ERROR_UPD_GET_INSTALLER);
                    LogUtility.OutputErrorVerboseLog(logger, webex);
                    this.isOnlineUpdateError = true;

                    OnConfirmUpdated(this, new EventArgs());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Resource.E00026, "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Error);
                    logger.ErrorFormat("{0}", Resource.E00026);
                    LogUtility.OutputErrorVerboseLog(logger, ex);
                    this.isOnlineUpdateError = true;

                    OnConfirmUpdated(this, new EventArgs());
                }
            }
            else
            {
                OnConfirmUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// サーバから取得したデータからインストーラサイズを取得する。
        /// </summary>
        /// <param name="entityUpdate"></param>
        private void GetFileSize(EntityUpDate entityUpdate)
        {
            // A missing ConfigProp leaves filesize as it was. Otherwise the first entry keyed
            // exactly "FILESIZE" is taken and any later ones are ignored.
            if (entityUpdate.ConfigProp == null)
            {
                return;
            }
            // キーがFILESIZEのプロパティから、サイズを取得
            var data = entityUpdate.ConfigProp.Where(o => o.Key == "FILESIZE");
            foreach (EntityUpDate.Configuration conf in data)
            {
                this.filesize = conf.Value;
                break;
            }
        }

        #endregion

        /// <summary>
        /// アップデートの最新日時更新を行う
        /// </summary>
        private void UpdateLastUpdateTime()
        {
            // Nothing happens when no user config is stored. Otherwise the local DateTime.Now goes
            // into ConfirmLastUpdateTime and the config is written back.
            EntityUserConfig em = (GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UserConfig) as EntityUserConfig);
            if (em == null)
            {
                return;
            }

            GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPINFO_DATA);
            em.ConfirmLastUpdateTime = DateTime.Now;
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.UserConfig, em);
        }
    }
}
