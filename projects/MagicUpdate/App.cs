// The updater's start, missing from the first commit: reads the arguments into Mode / DownloadFilePath
// (which MainWindow reads) and opens MainWindow.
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
        /// 0: silent check (/silentMode), 1: interactive check (no argument),
        /// 2: update prepared by MagicDesktop (/splashMode "&lt;folder of MagicUpdate.XML&gt;")
        /// </summary>
        public static int Mode { get; private set; }

        /// <summary>
        /// Folder holding the update XML that MagicDesktop saved (Mode 2).
        /// </summary>
        public static string DownloadFilePath { get; private set; }

        [STAThread]
        public static void Main(string[] args)
        {
            ReadArguments(args);
            new Application().Run(new MainWindow());
        }

        public static void ReadArguments(string[] args)
        {
            Mode = 1;
            DownloadFilePath = null;
            if (args.Length == 0)
            {
                return;
            }
            if (string.Equals(args[0], "/silentMode", StringComparison.OrdinalIgnoreCase))
            {
                Mode = 0;
            }
            else if (string.Equals(args[0], "/splashMode", StringComparison.OrdinalIgnoreCase))
            {
                Mode = 2;
                DownloadFilePath = args.Length > 1 ? args[1] : null;
            }
        }
    }
}
