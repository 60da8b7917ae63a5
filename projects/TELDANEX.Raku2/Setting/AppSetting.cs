namespace TELDANEX.Raku2.Setting
{
    using System;
    using System.Reflection;
    using TELDANEX.Raku2.Utility;
    using System.Diagnostics;
    using System.Security;
    using System.Security.Permissions;
    using System.IO;

    /// <summary>
    /// Class AppSetting.
    /// </summary>
    public class AppSetting
    {
        #region Variables
        /// <summary>
        /// This is used when a caller passes no code. An empty string is not null and is passed on
        /// unchanged.
        /// </summary>
        private const string DEFAULT_CODE = "0x000000";
        public const string COMPANY_NAME = "TELDANEX";
        public const string PRODUCT_NAME = "Raku2Smart";
        /// <summary>
        /// The single instance is created by Instance(); the constructor is private.
        /// </summary>
        private static AppSetting instance = null;
        /// <summary>
        /// This is static but is only assigned by the constructor, so it stays null until
        /// Instance() has run once.
        /// </summary>
        private static Rk2LogRecord log;
        /// <summary>
        /// This is only changed under lockObj by the increment and decrement methods.
        /// </summary>
        public static int CountInProcess = 0;

        private static object lockObj = new object();

        private static string filename = null;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <value>The log.</value>
        public Rk2LogRecord Log
        {
            get { return log; }
        }
        /// <summary>
        /// Gets the log record.
        /// </summary>
        /// <value>The log record.</value>
        public static Rk2LogRecord logRecord { get { return AppSetting.Instance().Log; } }
        /// <summary>
        /// Gets the log record viewer.
        /// </summary>
        /// <value>The log record viewer.</value>
        public static Rk2LogRecord logRecordVwr { get { return AppSetting.Instance().Log; } }

        /// <summary>
        /// Gets the log record stream.
        /// </summary>
        /// <value>The log record stream.</value>
        public static Rk2LogRecord logRecordStr { get { return AppSetting.Instance().Log; } }

        /// <summary>
        /// Gets the log record mdp.
        /// </summary>
        /// <value>The log record mdp.</value>
        public Rk2LogRecord logRecordMdp { get { return AppSetting.Instance().Log; } }

        /// <summary>
        /// Gets the log record std.
        /// </summary>
        /// <value>The log record std.</value>
        public Rk2LogRecord logRecordStd { get { return AppSetting.Instance().Log; } }

        /// <summary>
        /// Gets the log record cm.
        /// </summary>
        /// <value>The log record cm.</value>
        public static Rk2LogRecord LogRecordCm { get { return AppSetting.Instance().Log; } }

        /// <summary>
        /// Gets the log record update.
        /// </summary>
        /// <value>The log record update.</value>
        public static Rk2LogRecord logRecordUpd { get { return AppSetting.Instance().Log; } }

        /// <summary>
        /// Gets the log record office prt.
        /// </summary>
        /// <value>The log record office prt.</value>
        public static Rk2LogRecord logRecordOfficePrt { get { return AppSetting.Instance().Log; } }

        /// <summary>
        /// Gets the log record check book data.
        /// </summary>
        /// <value>The log record check book data.</value>
        public static Rk2LogRecord logRecordCheckBookData { get { return AppSetting.Instance().Log; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Prevents a default instance of the <see cref="AppSetting" /> class from being created.
        /// </summary>
        private AppSetting()
        {
            // With no entry assembly, log stays null and every logging helper below silently does
            // nothing, because each checks logRecord for null first.
            Assembly assembly = Assembly.GetEntryAssembly();

            if (assembly != null)
            {
                // The file name without extension is lower-cased so that the case labels below
                // match whatever casing the executable has on disk, e.g. "Rk2Viewer.exe" becomes
                // "rk2viewer".
                filename = Path.GetFileNameWithoutExtension(assembly.Location).ToLower();
                switch (filename)
                {
                    case "rk2cabinet":
                        log = new Rk2LogRecord();
                        break;
                    case "rk2viewer":
                        log = new Rk2Log4Viewer();
                        break;
                    case "rk2scantoraku2":
                        log = new Rk2Log4ScanToRaku2();
                        break;
                    case "rk2update":
                        log = new Rk2Log4Update();
                        break;
                    case "rk2binderutilitywrap":
                        log = new Rk2Log4BinderUtilityWrap();
                        break;
                    case "magicdesktop":
                        log = new Rk2Log4MagicDesktop();
                        break;
                    case "scantodesktop":
                        log = new Rk2Log4ScanToDesktop();
                        break;
                    case "rk2cardminder":
                        log = new Rk2Log4CardMinder();
                        break;
                    case "teldanex.raku2.core.officeprt":
                        log = new Rk2Log4OfficePrint();
                        break;
                    case "rk2checkbookdata":
                        log = new Rk2Log4CheckBookData();
                        break;
                    // Any executable not listed gets the base Rk2LogRecord, the same as
                    // rk2cabinet.
                    default:
                        log = new Rk2LogRecord();
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Instances this instance.
        /// </summary>
        /// <returns>instance</returns>
        public static AppSetting Instance()
        {
            // The instance is created on the first call only, and that call also picks the logger
            // for the whole process. Every logRecord* property and logging helper goes through
            // here, so they all share that one logger whatever their names suggest.
            if (instance == null)
            {
                instance = new AppSetting();
            }
            return instance;
        }

        /// <summary>
        /// Infoes the log start.
        /// </summary>
        /// <param name="methodBase">The method base.</param>
        /// <param name="code">The code.</param>
        public static void InfoLogStart(MethodBase methodBase, string code = null)
        {
            // This writes an Info entry whose message is "START", with the same default code as
            // InfoLog.
            InfoLog(methodBase, "START", code);
        }

        /// <summary>
        /// Infoes the log end.
        /// </summary>
        /// <param name="methodBase">The method base.</param>
        /// <param name="code">The code.</param>
        public static void InfoLogEnd(MethodBase methodBase, string code = null)
        {
            // This pairs with InfoLogStart and writes "END" as the message.
            InfoLog(methodBase, "END", code);
        }

        /// <summary>
        /// Errors the log.
        /// </summary>
        /// <param name="methodBase">The method base.</param>
        /// <param name="ex">The ex.</param>
        /// <param name="code">The code.</param>
        public static void ErrorLog(MethodBase methodBase, Exception ex, string code = null)
        {
            // Only null is replaced. methodBase and ex must be non-null, because their members are
            // read without checks.
            if (code == null)
            {
                code = DEFAULT_CODE;
            }
            if (logRecord != null)
            {
                // The exception message is logged as the text and the exception itself is passed
                // along too.
                logRecord.Error(methodBase.DeclaringType.FullName.ToString(), methodBase.Name.ToString(), ex.Message, code, ex);
            }
        }

        /// <summary>
        /// Infoes the log.
        /// </summary>
        /// <param name="methodBase">The method base.</param>
        /// <param name="message">The message.</param>
        /// <param name="code">The code.</param>
        public static void InfoLog(MethodBase methodBase, string message, string code = null)
        {
            if (code == null)
            {
                code = DEFAULT_CODE;
            }
            if (logRecord != null)
            {
                // methodBase must be non-null and have a declaring type. No exception is passed
                // for Info entries.
                logRecord.Info(methodBase.DeclaringType.FullName.ToString(), methodBase.Name.ToString(), message, code, null);
            }
        }

        /// <summary>
        /// Debugs the log.
        /// </summary>
        /// <param name="methodBase">The method base.</param>
        /// <param name="message">The message.</param>
        /// <param name="code">The code.</param>
        public static void DebugLog(MethodBase methodBase, string message, string code = null)
        {
            if (code == null)
            {
                code = DEFAULT_CODE;
            }
            if (logRecord != null)
            {
                // This has the same preconditions as InfoLog, but the entry goes to the Debug
                // level.
                logRecord.Debug(methodBase.DeclaringType.FullName.ToString(), methodBase.Name.ToString(), message, code, null);
            }
        }
        
        /// <summary>
        /// Gets the count in process.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public static int GetCountInProcess()
        {
            int aa = 0;
            // The value is read under the same lock as the updates, so a reader sees a completed
            // change.
            lock (lockObj)
            {
                aa = CountInProcess;
            }
            return aa;
        }

        /// <summary>
        /// Increments the count in process.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public static bool IncrementCountInProcess()
        {
            // The lock keeps concurrent increments from losing updates. The method always returns
            // true.
            lock (lockObj)
            {
                CountInProcess += 1;
            }
            return true;
        }
        /// <summary>
        /// Decrements the count in process.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public static bool DecrementCountInProcess()
        {
            // The count is not clamped, so a decrement without a matching increment takes it below
            // zero. The method always returns true.
            lock (lockObj)
            {
                CountInProcess -= 1;
            }
            return true;
        }
     }
}
