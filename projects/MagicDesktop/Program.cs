/*
 * Starts the desktop application as a single instance: a second launch passes its file arguments
 * to the running process and exits. The first instance builds the application object, its
 * resources and the UI dispatcher, and starts the PDF engine on this thread. It then fills the
 * global variables that view models read and shows a splash whose update check opens the main
 * window. Run blocks until the main window closes, after which the PDF engine is shut down.
 */
namespace Desktop.Views
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    using _Application.Resource;
    using _selmeTro.Common.Wpf.Manager;
    using ApplicationResource;
    using Common.Library;
    using Desktop.ViewModels;
    using Desktop.ViewModels.SplashWindow;
    using Livet;
    using log4net;
    using TELDANEX.Raku2.ProductInfo;

    /// <summary>
    /// MagicDesktop の起動
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 多重起動の判定（プロセスの終了まで保持する）
        /// </summary>
        private static Mutex instanceMutex;

        /// <summary>
        /// MagicDesktop のメイン処理
        /// </summary>
        /// <param name="args">取り込むファイル（.mdrt）</param>
        [STAThread]
        public static void Main(string[] args)
        {
            // When this check fails, startup stops before the mutex is created or any window
            // appears.
            if (!Rk2ProductType.IsExecute(Rk2ProductType.ProductName.MagicDesktop, true))
            {
                return;
            }

            // 起動済みなら、ファイルを起動中の MagicDesktop に渡して終了する
            bool createdNew;
            // createdNew is false when another process already created a mutex of this name.
            instanceMutex = new Mutex(true, "TELDANEX.MagicDesktop", out createdNew);
            if (!createdNew)
            {
                // Without arguments the second launch just exits. With arguments it opens a client
                // connection, hands the paths over and closes the connection.
                if (args.Length > 0)
                {
                    var selfMediator = new SelfMediator();
                    ApplicationCommunicator.ClientOpen();
                    selfMediator.DelegateToMagicDestkop(args);
                    ApplicationCommunicator.ClientClose();
                }
                return;
            }

            var app = new Dorbetra.Common.Library.App { ShutdownMode = ShutdownMode.OnMainWindowClose };
            app.Resources["ResourcesInstance"] = new ObjectDataProvider { ObjectType = typeof(CultureResources), MethodName = "GetResourceInstance" };
            // Livet view models marshal work to this dispatcher, so it is set before any view
            // model exists.
            DispatcherHelper.UIDispatcher = app.Dispatcher;
            TELDANEX.Raku2.Core.PdfLib.Rk2PdfEdit.Init(); // PDF エンジン（このスレッドで初期化し、終了時に Exit）
            // This must run before the splash and main view models are created, because they read
            // these values.
            SetGlobalVariables(args);

            // スプラッシュで更新を確認し、終わったらメインウインドウを開く
            var splashViewModel = new SplashWindowViewModel();
            var splash = new SplashWindow.SplashWindow { DataContext = splashViewModel };
            splashViewModel.ConfirmUpdated += (sender, e) => ShowMainWindow(app, splash);
            // The update check starts only after the splash has first rendered, so the splash is
            // visible while the check runs.
            splash.ContentRendered += (sender, e) => splashViewModel.ConfirmUpdateFromConfig();
            splash.Show();
            app.Run();
            TELDANEX.Raku2.Core.PdfLib.Rk2PdfEdit.Exit();
        }

        /// <summary>
        /// 起動時にビューモデルが読む値を GlobalVariableManager に置く
        /// </summary>
        /// <param name="args">取り込むファイル</param>
        public static void SetGlobalVariables(string[] args)
        {
            // 設定（埋め込みリソース Desktop.Views.MagicDesktop.config）
            EntityConfig config = new ResourceConfig().Config;
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG, config);

            // ユーザー設定（%APPDATA%\TELDANEX\MagicDesktop\UserConfig.XML、初回は既定値）
            EntityUserConfig userConfig;
            if (!new EntityUserConfigSerializer().Deserialize(out userConfig, config.UserConfigXMLFilename) || userConfig == null)
            {
                logger.Info("ユーザー設定無し");
                // A missing or unreadable user file gives a new config whose background comes from
                // the config's default color string.
                userConfig = new EntityUserConfig { BackGroundColor = (Color)ColorConverter.ConvertFromString(config.DefaultBackGroundColor) };
            }
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.USER_CONFIG, userConfig);

            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.REGISTRY_ENTITY, new RegistryEntity());
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.COMMAND_ARGS, args);
            // Both lists start empty and are stored as single shared instances.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CLOSE_CANCEL_TASK_LIST, new List<string>());
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST, new List<string>());
        }

        /// <summary>
        /// メインウインドウを開き、表示されたら素材を読み込ませる
        /// </summary>
        private static void ShowMainWindow(Application app, Window splash)
        {
            var viewModel = new MainWindowViewModel();
            var window = new MainWindow { DataContext = viewModel };
            // Handlers are attached before Show so the Loaded and first ContentRendered events are
            // not missed. ContentRendered sets MaterialLoaded to true.
            window.Loaded += (sender, e) => viewModel.LoadedCommand.Execute(null);
            window.ContentRendered += (sender, e) => GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MaterialLoaded, true);
            // This must come before splash.Close. The splash was created first and so became the
            // application's MainWindow, and with OnMainWindowClose, closing it would end the
            // application.
            app.MainWindow = window;
            window.Show();
            splash.Close();
        }
    }
}
