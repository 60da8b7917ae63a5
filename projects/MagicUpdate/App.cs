// アップデーターの起動：引数を Mode / DownloadFilePath（MainWindow が読む）に読み込み、MainWindow を開く
using System;
using System.Windows;

namespace TELDANEX.MagicUpdate.Update
{
    /// <summary>
    /// MagicUpdate のエントリポイント
    /// </summary>
    public static class App
    {
        /// <summary>
        /// 0：サイレント確認（/silentMode）、1：対話での確認（引数なし）、
        /// 2：MagicDesktop が準備した更新（/splashMode "&lt;MagicUpdate.XML のフォルダ&gt;"）
        /// </summary>
        public static int Mode { get; private set; }

        /// <summary>
        /// MagicDesktop が保存した更新 XML のフォルダ（Mode 2）
        /// </summary>
        public static string DownloadFilePath { get; private set; }

        [STAThread]
        public static void Main(string[] args)
        {
            // Arguments are parsed before the window is constructed.
            ReadArguments(args);
            // Run returns when the window closes, which ends Main.
            new Application().Run(new MainWindow());
        }

        public static void ReadArguments(string[] args)
        {
            // Defaults are reset on every call, so an unknown first argument leaves Mode 1 and no
            // path.
            Mode = 1;
            DownloadFilePath = null;
            if (args.Length == 0)
            {
                return;
            }
            // Only the first argument picks the mode, ignoring case. For example, {"/SPLASHMODE"}
            // alone gives Mode 2 with a null path.
            if (string.Equals(args[0], "/silentMode", StringComparison.OrdinalIgnoreCase))
            {
                Mode = 0;
            }
            else if (string.Equals(args[0], "/splashMode", StringComparison.OrdinalIgnoreCase))
            {
                Mode = 2;
                // Anything after the folder argument is ignored.
                DownloadFilePath = args.Length > 1 ? args[1] : null;
            }
        }
    }
}
