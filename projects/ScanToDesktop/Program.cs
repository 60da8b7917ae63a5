/*
 * Command-line entry point that hands a scanner-produced INI file to MagicDesktopMediator and then
 * removes the INI file, the files it lists and any rawtmp folders they sit in under the temp path.
 * Main sets up log4net, picks the resource culture, validates the INI argument and collects the
 * file list through ScannerFileUtility before any send, so cleanup knows what to delete even when
 * sending fails. Each known exception type is mapped to a localized message box, and the finally
 * block deletes in every case once the argument has been accepted.
 */
using Common.Library;
using Common.Library.External;
using System;
using System.Windows.Forms;
using log4net;
using System.Reflection;
using System.IO;
using log4net.Config;
using System.Collections.Generic;
using ScanToDesktop.Properties;
using Dorbetra.Common.Library;
using Common.Library.Utility;
using Common.Library.CommonException;
using TELDANEX.Raku2.ProductInfo;

namespace ScanToDesktop
{
    class Program
    {
        public static readonly string SEC_FILES = "FILES";
        public static readonly string KYENAME_FILE = "File";
        public static readonly string KEYNAME_FILECOUNT = "FileCount";

        /// <summary>
        /// Lowercased so GetRawTempPath can compare case-insensitively by lowercasing both sides;
        /// it has no trailing separator, so any directory in the temp folder whose name begins with
        /// rawtmp matches.
        /// </summary>
        private static readonly string rawTempPrefix = Path.Combine(Path.GetTempPath().ToLower(), "rawtmp");
        
        private static readonly int RETRY_DELETE_INTERVAL = 1000;

        private static readonly int RETRY_DELETE_TIMEOUT = 10000;

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int EXIT_SUCESS = 0;

        private const int EXIT_FAILD = (-1);

        /// <summary>
        /// ScanToDesktopのメイン処理.
        /// </summary>
        /// <param name="args"></param>
        [STAThread]
        static void Main(string[] args)
        {
            string iniFile = null;
            List<string> deleteTargetFiles = null;
            List<string> rawTempDirPath = null;
            // Starts as failure; only the skipped-send path and a send that returns normally
            // change it, so any caught exception exits with -1.
            int exitCode = ScanToDesktop.Program.EXIT_FAILD;

            // Log4net設定
            Log4netSetting();

            logger.Info("ScanToDesktop Start.");

            // SetCulture runs first inside try so every message box below, including the error
            // handlers, uses the chosen resource culture.
            try
            {
                // リソースの取得
				SetCulture();

				// 引数のチェック
                if (!IsCorrectArgs(args))
                {
                    // Invalid arguments return before iniFile is set, so the finally block deletes
                    // nothing on this path.
                    ShowMessage(
                        Properties.ScanToDesktopResources.STD_ERROR_UNKNOWN,
                        "STD_ERROR_UNKNOWN",
						MessageBoxIcon.Error);
                    // A return inside try runs the finally block and then leaves Main, so the
                    // closing log line and Environment.Exit at the end are not reached on this
                    // path or the product-check path below.
                    return;
                }
                // From here on the finally block deletes this file whatever happens, together with
                // the list GetScannedFile builds next.
                iniFile = args[0];

                // 削除対象ファイルの取得
                deleteTargetFiles = GetScannedFile(iniFile, out rawTempDirPath);

				// 送信処理
				if (!Rk2ProductType.IsExecute(Rk2ProductType.ProductName.MagicDesktop, true))
				{
					// When IsExecute returns false nothing is sent, yet the run counts as success
					// and the collected files are still deleted.
					exitCode = EXIT_SUCESS;
					return;
				}

                MagicDesktopMediator magicDesktopMediator = new MagicDesktopMediator();
                // ClientOpen comes after the mediator has built its communicator and before the
                // send, with ClientClose after it.
                ApplicationCommunicator.ClientOpen();
                magicDesktopMediator.SendToMagicDestkop(iniFile);
                ApplicationCommunicator.ClientClose();
                exitCode = magicDesktopMediator.exitCode;

            }
            catch (ApplicationCommunicatorTargetExecutionFailedException e)
			{
				// MessageBoxIcon.Exclamation has the same value as Warning, so ShowMessage takes
				// its Warning branch for this message.
				ShowMessage(
					Properties.ScanToDesktopResources.STD_WARNING_MD_LAUNCH,
					"STD_WARNING_MD_LAUNCH",
					MessageBoxIcon.Exclamation,
					e);
			}
			catch (ApplicationCommunicatorLostTargetException e)
			{
                ShowMessage(
                    Properties.ScanToDesktopResources.STD_ERROR_MD_COMMUNICATION, 
                    "STD_ERROR_MD_COMMUNICATION",
                    MessageBoxIcon.Error,
					e);
            }
            catch (JpgMakerUnSupportFileException e)
            {
                // The unsupported-file and unsupported-PDF exceptions share one message resource.
                ShowMessage(
                    Properties.ScanToDesktopResources.STD_WARNING_INPUT_UNSUPPORTED_PDF, 
                    "STD_WARNING_INPUT_UNSUPPORTED_PDF",
                    MessageBoxIcon.Warning,
                    e
                );
            }
            catch (JpgMakerUnSupportPdfException e)
            {
                ShowMessage(
                    Properties.ScanToDesktopResources.STD_WARNING_INPUT_UNSUPPORTED_PDF,
                    "STD_WARNING_INPUT_UNSUPPORTED_PDF",
                    MessageBoxIcon.Warning,
                    e
                );
            }
            catch (AccessedUnauthorizedDirectoryException traceback)
            {
                // The path recorded on the exception is formatted into the resource text.
                ShowMessage(
                    string.Format(Properties.ScanToDesktopResources.STD_WARNING_ACCESSED_UNAUTHORIZED_DIRECTORY, traceback.filePath),
                    "STD_WARNING_ACCESSED_UNAUTHORIZED_DIRECTORY",
                    MessageBoxIcon.Warning,
                    traceback
                );
            }
            catch (AccessedUnauthorizedFileException traceback)
            {
                ShowMessage(
                    string.Format(Properties.ScanToDesktopResources.STD_WARNING_ACCESSED_UNAUTHORIZED_FILE, traceback.filePath),
                    "STD_WARNING_ACCESSED_UNAUTHORIZED_FILE",
                    MessageBoxIcon.Warning,
                    traceback
                );
            }
            catch (OutOfMemoryException traceback)
            {
                ShowMessage(
                    Properties.ScanToDesktopResources.STD_WARNING_INSUFFICIENT_DISK_MEMORY,
                    "STD_WARNING_INSUFFICIENT_DISK_MEMORY",
                    MessageBoxIcon.Warning,
                    traceback
                );
            }
            catch (IOExceptionWrapperException traceback)
            {
                // When raised by GetScannedFile, folderPath is the INI file's directory rather
                // than the file itself.
                ShowMessage(
                    string.Format(Properties.ScanToDesktopResources.STD_WARNING_IOEXCEPTION_OCCURED, traceback.folderPath),
                    "STD_WARNING_IOEXCEPTION_OCCURED",
                    MessageBoxIcon.Warning,
                    traceback
                );
            }
            catch (Exception traceback)
            {
                // Catches everything else, including failures from SetCulture or
                // ScannerFileUtility.
                ShowMessage(Properties.ScanToDesktopResources.STD_ERROR_UNKNOWN,
                            "STD_ERROR_UNKNOWN",
                            MessageBoxIcon.Error,
                            traceback);
            }
            finally
            {
                // テンポラリファイル・ｆｏｌｄｅｒ削除
                if ( iniFile != null )
                {
                    // The INI path goes first, then the scanned files; DeleteFiles ignores
                    // per-file failures so one locked file does not stop the rest.
                    List<string> work = new List<string>();
                    work.Add( iniFile );
                    if ( deleteTargetFiles != null && deleteTargetFiles.Count > 0 ) {
                        work.AddRange( deleteTargetFiles );
                    }
                    DeleteFiles( work );
                    // rawTempDirPath stays null if GetScannedFile threw before assigning it, which
                    // DeleteDirs treats as nothing to delete.
                    DeleteDirs( rawTempDirPath );
                }
            }

			logger.Info("ScanToDesktop End.");

			// Ends the process with the mediator's code after a send, or -1 after a caught
			// exception.
			Environment.Exit(exitCode);
        }

		/// <summary>
		/// 表示メッセージを設定する。
		/// </summary>
		private static void SetCulture()
		{
			Common.Library.External.ExternalAppHelper.MagicDesktopType magicDesktopType = default(ExternalAppHelper.MagicDesktopType);
			// A failed product-type query falls through to the else branch, the same as a
			// non-DOMESTIC type.
			if( Common.Library.External.ExternalAppHelper.GetMagicDesktopProductType(out magicDesktopType) && 
					magicDesktopType == ExternalAppHelper.MagicDesktopType.DOMESTIC )
			{
				// Domestic product always uses Japanese resources, whatever the OS culture.
				ScanToDesktopResources.Culture = System.Globalization.CultureInfo.GetCultureInfo("ja-JP");
				logger.Info("国内版リソース設定");
			}
			else
			{
				// All other cases follow the thread's current culture.
				ScanToDesktopResources.Culture = System.Globalization.CultureInfo.CurrentCulture;
				logger.Info("海外版リソース設定");
			}
		}

        /// <summary>
        /// メッセージの表示
        /// </summary>
        /// <param name="message">表示メッセージ</param>
        /// <param name="ErrorLevel">表示レベル</param>
        private static void ShowMessage(String message, String messageKey, MessageBoxIcon ErrorLevel, Exception ex = null)
        {
            string caption;
            // Icon values alias: Exclamation equals Warning, Hand and Stop equal Error, Asterisk
            // equals Information; Question and None reach the default branch.
            switch (ErrorLevel)
            {
                case MessageBoxIcon.Warning:
                    logger.Warn(messageKey + "-" + message, ex);
                    caption = ScanToDesktopResources.STD_CAPTION_WARNING;
                    break;
                case MessageBoxIcon.Error:
                    logger.Error(messageKey + "-" + message, ex);
                    caption = ScanToDesktopResources.STD_CAPTION_ERROR;
                    break;
                case MessageBoxIcon.Information:
                    logger.Info(messageKey + "-" + message, ex);
                    caption = ScanToDesktopResources.STD_CAPTION_INFORMATION;
                    break;
                default:
                    logger.Error(messageKey + "-" + message, ex);
                    caption = ScanToDesktopResources.STD_CAPTION_ERROR;
                    break;
            }
            // A warning, for example, gets the caption "<STD_CAPTION_WARNING> - <STD_CAPTION>".
            caption = string.Format("{0} - {1}", caption, ScanToDesktopResources.STD_CAPTION);
            // Blocks until the user presses OK, so Main's cleanup waits for the dialog to close.
            MessageBox.Show(message, caption, MessageBoxButtons.OK, ErrorLevel);
        }

        /// <summary>
        /// 引数の確認
        /// </summary>
        /// <param name="input">chcekArgs</param>
        private static bool IsCorrectArgs(string[] input)
        {
            // Null and empty both give 0; only the first argument is checked and further ones are
            // ignored; its extension test is case-insensitive, so SCAN.INI passes while
            // scan.ini.bak fails.
            int argsLength = (input == null || input.Length == 0) ? 0 : input.Length;

            // 引数の存在確認
            if (argsLength == 0)
            {
                logger.Error("パラメータが入力されていません。");
                return false;
            }

            // iniファイル確認
            if (!input[0].ToLower().EndsWith(".ini"))
            {
                logger.Error("入力ファイルがini形式ではありません。");
                return false;
            }

			// ファイル存在確認
			if (!IOHelper.ExistFile(input[0]))
			{
				logger.Error("ファイルが存在しません。");
				return false;
			}

            return true;
        }

        /// <summary>
        /// スキャンファイル取得
        /// </summary>
        /// <param name="iniFile">起動引数</param>
        /// <returns>ファイルパスの取得</returns>
        private static List<string> GetScannedFile(string iniFile, out List<string> rawTempDirPath)
        {
            logger.Debug("GetScannedFile Start.");

            List<string> returnFilePathList = new List<string>();
            ScannerFileUtility scannerFileUtility = new ScannerFileUtility(iniFile);
            rawTempDirPath = new List<string>();

			// INIファイルへのアクセス権チェック
            try
            {
                // Opening and immediately disposing a reader only probes access, turning access
                // and I/O failures into the wrapped exceptions that Main maps to messages.
                using (IOHelper.OpenStreamReader(iniFile, null)) {};
            }
			catch (UnauthorizedAccessException e)
			{
				AccessedUnauthorizedFileException traceback = new AccessedUnauthorizedFileException("ファイル権限エラーが発生しました。", e);
				traceback.filePath = iniFile;
				throw traceback;
			}
			catch (IOException e)
			{
				IOExceptionWrapperException traceback = new IOExceptionWrapperException("IOExceptionが発生しました。", e);
				// The message reports the containing folder, not the file.
				traceback.folderPath = Path.GetDirectoryName(iniFile);
				throw traceback;
			}

			// iniファイルの中身取得
			int count = scannerFileUtility.GetFileCount();
			// Entries are 1-based and inclusive, so a count of 0 adds nothing; these paths are
			// added without an existence check, unlike those below.
			for (int i = 1; i <= count; i++)
			{
                returnFilePathList.Add(scannerFileUtility.GetFilePath(i));
			}
			
			
			// AC_CAPTURE対応
			// キーワードDB取得
            string keywordfile = scannerFileUtility.GetKeywordFilepath();
            // Optional entry, added only when set and present on disk.
            if (!string.IsNullOrEmpty(keywordfile) && IOHelper.ExistFile(keywordfile) ) {
                returnFilePathList.Add(keywordfile);
            }

			// ブックファイル取得
			int bookinfoCount = scannerFileUtility.GetBookInfoCount();
			// For each book, in order: its dat file, its raw file, then its page images, each
			// added only if present and each passed to GetRawTempPath so their rawtmp folders are
			// removed afterwards.
			for (int bookinfoIndex = 1; bookinfoIndex <= bookinfoCount; bookinfoIndex++)
			{
                string filepath = scannerFileUtility.GetDatFilePath(bookinfoIndex);
				if (!string.IsNullOrEmpty(filepath) && IOHelper.ExistFile(filepath))
				{
					returnFilePathList.Add(filepath);
                    GetRawTempPath( filepath, ref rawTempDirPath );
				}

				filepath = scannerFileUtility.GetRawFilePath(bookinfoIndex);
				if (!string.IsNullOrEmpty(filepath) && IOHelper.ExistFile(filepath))
				{
					returnFilePathList.Add(filepath);
                    GetRawTempPath( filepath, ref rawTempDirPath );
				}
				
				// 画像ファイル取得
				int pageCount = scannerFileUtility.GetRawPageCount(bookinfoIndex);
				for (int pageIndex = 1; pageIndex <= pageCount; pageIndex++)
				{
					filepath = scannerFileUtility.GetRawPageImg(bookinfoIndex, pageIndex);
					if (!string.IsNullOrEmpty(filepath) && IOHelper.ExistFile(filepath))
					{
						returnFilePathList.Add(filepath);
						GetRawTempPath( filepath, ref rawTempDirPath );
					}
				}
			}

			// Order is listed files, keyword file, then per-book entries; duplicates are not
			// removed, and a second delete of the same path is swallowed by DeleteFiles.
			return returnFilePathList;
        }

        /// <summary>
        /// 上書き後削除対象のフォルダを取得
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="rawTempDirPath"></param>
        private static void GetRawTempPath(string filepath, ref List<string> rawTempDirPath)
        {
            // With temp path C:\Temp\ the prefix is c:\temp\rawtmp, so a page at
            // C:\Temp\RawTmp01\p1.jpg gives c:\temp\rawtmp01, recorded once; a file in C:\Scans is
            // ignored.
            string dir = Path.GetDirectoryName(filepath).ToLower();
            if (dir.StartsWith(rawTempPrefix) && !rawTempDirPath.Contains(dir))
            {
                rawTempDirPath.Add(dir);
            }
        }

        /// <summary>
        /// ファイルの削除
        /// </summary>
        /// <param name="fileList"></param>
        public static void DeleteFiles(List<string> fileList)
        {
            DeleteFiles(fileList.ToArray());
        }

        /// <summary>
        /// ファイルの削除
        /// </summary>
        /// <param name="fileList"></param>
        public static void DeleteFiles(string[] files)
        {
            foreach (string file in files)
            {
                try
                {
                    // Exceptions are swallowed per file, so this method never reports a failure.
                    IOHelper.DeleteFile(file);
                }
                catch (Exception)
                {
                }
            }            
        }

        /// <summary>
        /// フォルダーの削除
        /// </summary>
        /// <param name="fileList"></param>
        private static void DeleteDirs(List<string> rawTempDirPaths)
        {
            if (rawTempDirPaths == null || rawTempDirPaths.Count == 0)
            {
                return;
            }

            foreach (string rawTempDirPath in rawTempDirPaths)
            {
                IOHelper.DeleteLocalDirectory(rawTempDirPath);
            }
        }

        /// <summary>
        /// Log4net出力設定
        /// </summary>
        static private void Log4netSetting()
        {
            // Any failure here is swallowed, so a logging setup problem never stops the scan
            // handling.
            try
            {
                // Configuration comes from log4net.setting.xml beside the entry assembly; with no
                // entry assembly, logging stays unconfigured.
                Assembly thisAssembly = Assembly.GetEntryAssembly();
                if (thisAssembly != null)
                {
                    string sAppDir = Path.GetDirectoryName(thisAssembly.Location);
                    XmlConfigurator.Configure(new FileInfo(Path.Combine(sAppDir, "log4net.setting.xml")));

                    // ログファイルのパスを変更
                    string destDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string procName = "MagicDesktop";
                    foreach (log4net.Repository.ILoggerRepository repository in LogManager.GetAllRepositories())
                    {
                        foreach (log4net.Appender.IAppender appender in repository.GetAppenders())
                        {
                            // Only an appender named AppRollingFileAppender that is a FileAppender
                            // with a configured File is moved; others keep their settings.
                            if (appender.Name.Equals("AppRollingFileAppender"))
                            {
                                log4net.Appender.FileAppender fileAppender = appender as log4net.Appender.FileAppender;
                                if (fileAppender != null)
                                {
                                    String logPath = fileAppender.File;

                                    if (!string.IsNullOrEmpty(logPath))
                                    {
                                        // Target folder sits under the user's roaming application
                                        // data and is created before use.
                                        String pathLog = destDir + @"\ExampleVendor\" + procName + @"\logs";
                                        IOHelper.CreateDirectory(pathLog);

                                        fileAppender.File = pathLog + @"\scanToDesktop.log";
                                        // log4net applies the changed File only after
                                        // ActivateOptions, which reopens the appender at the new
                                        // path.
                                        fileAppender.ActivateOptions();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
