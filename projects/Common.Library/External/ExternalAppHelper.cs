/*
 * Helpers for other installed programs: they read install paths, versions and product codes
 * through RegistryHelper, start or message a cabinet executable, launch an updater, decide whether
 * data may be sent to Smart, and find the parent process name. No mutable state is shared; the
 * class holds only constants and a logger. Every cabinet method first reads the install path with
 * GetRk2SmartInstallPathRegistryKeyString and then appends Rk2Cabinet to that string.
 * CanSendToSmart chains IsSmartInstalled, IsRk2SmartMonitorVersion and IsProductTypeSuitableMatch,
 * and the last of these reads both product-type values. IsParentProcessScanToDesktop depends on
 * the native GetParentProcessId export.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.Win32;
using TELDANEX.Raku2.ProductInfo;

namespace Common.Library.External
{
    /// <summary>
    /// Rk2 他プロダクトのヘルパークラス
    /// </summary>
    public class ExternalAppHelper
    {
        /// <summary>
        /// Registry key used for two reads: the integer Product value in GetMagicDesktopProductType
        /// and the string Version value in GetMagicDesktopVersionRegistryKeyString.
        /// </summary>
        private const string MagicReg = @"Software\TELDANEX\MagicDesktop";
        /// <summary>
        /// Registry key with three readers: IsSmartInstalled checks only that it exists under
        /// LocalMachine, GetRk2SmartInstallPathRegistryKeyString reads InstallPath from it, and
        /// GetRk2SmartProductType reads ProductType from it.
        /// </summary>
        private const string Raku2Reg = @"Software\TELDANEX\Raku2Smart";
        // scantosmartはクライアントＰＣの値のみ有効値あり
        private const string scanToSmartReg = @"Software\TELDANEX\ScanSnap Extension\ZZZRaku2Smart";
        // バージョン確認のためにRaku2public参照。固定で設定。
        private const string Raku2libraryUninstallReg = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{34019E4E-91AB-42CD-876E-10B96FED5F83}";
        /// <summary>
        /// Fallback uninstall key for IsRk2SmartMonitorVersion. Its Version value is read only when
        /// the read from Raku2libraryUninstallReg returns false, because the two reads are joined
        /// with a short-circuit or.
        /// </summary>
        private const string Rack2FilerUninstallReg = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{3793727D-CC1F-40CC-BEA6-1E04539714ED}";

        /// <summary>
        /// Value names looked up under the keys above. Version is read as a string for MagicReg and
        /// as an integer under the uninstall keys.
        /// </summary>
        private const string InstallPath = "InstallPath";
        private const string Version = "Version";
        private const string Product = "Product";
        private const string ProductType = "ProductType";

        /// <summary>
        /// This name has two uses. StartMagicUpdate launches it as a file from this assembly's
        /// directory, and the cabinet methods pass it as the first argument to Win32Class.FindWin
        /// and SendMsg.
        /// </summary>
        private const string MagicUpdate = "MagicUpdate.exe";
        private const string MagicUpdateClassName = "MagicDesktop Updater";
        private const string Rk2CabinetClassName = "MagicUpdate.exe";

        /// <summary>
        /// A bare file name. Callers append it directly to the InstallPath string with no
        /// separator, so that string must end in a path separator to form a full path.
        /// </summary>
        private const string Rk2Cabinet = "Rk2Cabinet.exe";
        /// <summary>
        /// Compared with Process.ProcessName, which has no .exe extension, so this constant has no
        /// extension either.
        /// </summary>
        private const string ScanToDesktop = "ScanToDesktop";

        /// <summary>
        /// Used for the cabinet start failure and for major-version values of zero or below.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Magicdesktopが管理する製品コード
        /// </summary>
        public enum MagicDesktopType
        {
            /// <summary>国内版</summary>
            Domestic = 0,
            /// <summary>UL-CA版</summary>
            Global = 1,
            /// <summary>国内版 (別名)</summary>
            DOMESTIC = Domestic,
            /// <summary>
            /// These are further aliases of 0, as DOMESTIC is. Every comparison with any of them
            /// behaves like a comparison with Domestic.
            /// </summary>
            MagicDesktop = Domestic,
            Standard = Domestic,
        }

        /// <summary>
        /// SmartRk2が管理する製品コード
        /// </summary>
        public enum Rk2SmartType
        {
            /// <summary>国内版</summary>
            Domestic = 0,
            /// <summary>FCPA版</summary>
            FCPA = 1,
            /// <summary>UL-CA版</summary>
            Global = 2,
        }

        /// <summary>
        /// UnManage
        /// </summary>
        /// <param name="iCurrentPId"></param>
        /// <returns></returns>
        [DllImport("RK2SCMN.dll", CharSet = CharSet.Unicode)]
        public static extern int GetParentProcessId(int iCurrentPId);

        #region キャビネット系処理

        /// <summary>
        /// キャビネットアプリケーションのチェックせずに起動
        /// </summary>
        /// <returns></returns>
        public static bool StartCabnetAppWithoutCheck()
        {
            // Any exception from the registry read or from Process.Start is logged and becomes
            // false, so callers only ever see a bool.
            try
            {
                string resultstring = string.Empty;
                if (ExternalAppHelper.GetRk2SmartInstallPathRegistryKeyString(out resultstring))
                {
                    // The install path is supplied only as WorkingDirectory and is not joined to
                    // FileName; with UseShellExecute the shell opens Rk2Cabinet with the open
                    // verb.
                    var psi = new ProcessStartInfo()
                    {
                        FileName = Rk2Cabinet,
                        WorkingDirectory = resultstring,
                        UseShellExecute = true,
                        Verb = "open"
                    };
                    Process.Start(psi);
                    // True means the start was requested without an exception. The new process is
                    // neither checked nor waited for.
                    return true;
                }

                // Reached when the install path cannot be read; nothing is started.
                return false;
            }
            catch (Exception ex)
            {
                logger.Error("キャビネットの実行に失敗しました。", ex);
                return false;
            }
        }

        /// <summary>
        /// キャビネットアプリケーションの有無
        /// </summary>
        /// <param name="intptr">ウィンドウハンドル</param>
        /// <returns>正常終了：true, 異常終了：false</returns>
        public static bool StartCabnetApp(out IntPtr intptr)
        {
            string resultstring = string.Empty;
            //レジストリからインストール場所を取得してくる
            if (ExternalAppHelper.GetRk2SmartInstallPathRegistryKeyString(out resultstring))
            {
                //起動する。
                intptr = Win32Class.FindWin(MagicUpdate, resultstring + Rk2Cabinet);
                // A zero handle from Win32Class.FindWin counts as failure, and that zero is still
                // returned through intptr.
                if (IntPtr.Zero == intptr)
                {
                    return false;
                }

                return true;
            }

            // An out parameter must be assigned on every path, so it is zeroed when the install
            // path cannot be read.
            intptr = IntPtr.Zero;
            return false;
        }

        /// <summary>
        /// キャビネットアプリケーションの有無
        /// </summary>
        /// <param name="intptr">ウィンドウハンドル</param>
        /// <param name="fpath">ファイルパス</param>
        /// <returns>正常終了：true, 異常終了：false</returns>
        public static bool StartCabnetApp(out IntPtr intptr, string fpath)
        {
            string resultstring = string.Empty;
            //レジストリからインストール場所を取得してくる
            if (ExternalAppHelper.GetRk2SmartInstallPathRegistryKeyString(out resultstring))
            {
                //起動する。
                intptr = Win32Class.FindWin(MagicUpdate, resultstring + Rk2Cabinet, fpath);
                // Same flow as the overload without fpath. The only difference is that fpath goes
                // to Win32Class.FindWin as an extra argument.
                if (IntPtr.Zero == intptr)
                {
                    return false;
                }

                return true;
            }

            intptr = IntPtr.Zero;
            return false;
        }

        /// <summary>
        /// キャビネットにメッセージ送信
        /// </summary>
        /// <param name="param">送信する文字列パラメータ</param>
        /// <returns>送信失敗：false, それ以外：true</returns>
        public static bool CallbackCabnetApp(string param)
        {
            Win32Class win32Class = new Win32Class();
            string resultstring = string.Empty;
            // Unlike the other cabinet methods, this one returns true when the install path cannot
            // be read. Only a send whose result is not RvOK gives false.
            if (ExternalAppHelper.GetRk2SmartInstallPathRegistryKeyString(out resultstring))
            {
                //起動する。
                Win32Class.ResultType result = win32Class.SendMsg(
                    MagicUpdate,
                    resultstring + Rk2Cabinet,
                    2u,
                    param);
                if (result != Win32Class.ResultType.RvOK)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// アップデーター(MagicUpdater)の起動
        /// </summary>
        /// <param name="modostring">Update.XMLファイルパス</param>
        /// <param name="intptr">ウィンドウハンドル</param>
        /// <returns>正常終了：true, 異常終了：false</returns>
        public static bool StartMagicUpdate(string modostring, out IntPtr intptr)
        {
            // The updater is expected next to the executing assembly. Its full path is that
            // assembly's directory, a backslash, and MagicUpdate.
            string updatername = string.Empty;

            //MagicUpdaterは必ずここにある想定
            updatername = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";

            //update.xmlが無くても渡す。わからなかったので。
            string XMLpath = IOHelper.GetUpdateXMLFilePath();

            // プロセスを実行する。メインモジュールだけ親へ
            bool retbool = Win32Class.ExecProcess(updatername + MagicUpdate, modostring + string.Format("\"{0}\"", XMLpath));

            //ウィンドウハンドルは帰ってこないだろうなー。
            intptr = IntPtr.Zero;

            if (retbool)
            {
                //動作完了待ち合わせの必要なし
                return true;
            }

            return false;
        }
        #endregion

        #region スマート送信相関
        /// <summary>
        /// 送信可否判定
        /// </summary>
        /// <returns></returns>
        public static bool CanSendToSmart()
        {
            // Checked left to right with short-circuit: with no registry key, neither the version
            // nor the product types are read. Sending is allowed only for an installed,
            // non-monitor build whose product types are compatible.
            return IsSmartInstalled() && !IsRk2SmartMonitorVersion() && IsProductTypeSuitableMatch();
        }

        /// <summary>
        /// Smartに送信する引数を作成する
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static string ConstructCommand(string arguments)
        {
            // 参照側で必要な切り出し等を行う。
            return "/binderselectxml \"" + arguments + "\"";
        }

        /// <summary>
        /// プロダクトタイプの相性（製品コード）
        /// </summary>
        /// <returns></returns>
        public static bool IsProductTypeSuitableMatch()
        {
            // Starts as false, so a failed read of either product type, or any pairing not handled
            // below, returns false.
            bool canSend = false;

            // 名称等の参照に失敗したらfalse
            MagicDesktopType mdType;
            Rk2SmartType smartType;

            // Both reads must succeed. The Rk2Smart read is skipped when the MagicDesktop read
            // fails.
            if (GetMagicDesktopProductType(out mdType) && GetRk2SmartProductType(out smartType))
            {
                //Domestic x Domestic
                if (mdType == MagicDesktopType.Domestic && smartType == Rk2SmartType.Domestic)
                {
                    canSend = true;
                }
                //Global(UL-CA) x Global、Global(UL-CA) x FCPA
                else if (mdType == MagicDesktopType.Global)
                {
                    // Example: mdType Global with smartType FCPA (1) or Global (2) passes. Global
                    // with Domestic stays false, and so does Domestic with FCPA or Global.
                    if (smartType == Rk2SmartType.Global || smartType == Rk2SmartType.FCPA)
                    {
                        canSend = true;
                    }
                }
            }

            return canSend;
        }

        /// <summary> モニタバージョンのスマートかどうかを判断 </summary>
        /// <returns>true:モニタ版 / false:製品版</returns>

        // ※条件 モニタ版かどうか = MajorVersion が 0 であるかどうか
        //  * 製品版はメジャーバージョン下一桁 = 1、　モニタ版 = 0
        public static bool IsRk2SmartMonitorVersion()
        {
            int verint;
            string resultstring;
            // -1 means "not read". It stays -1 when neither uninstall key gives a Version or when
            // CreateVersionString fails.
            int majorVersion = -1;

            //レジストリからバージョン情報を取得してくる
            if (RegistryHelper.GetValueRegistryKey(out verint, Raku2libraryUninstallReg, Version)
                || RegistryHelper.GetValueRegistryKey(out verint, Rack2FilerUninstallReg, Version))
            {
                // The integer is first turned into a version string, and
                // RegistryHelper.GetMajorVersion then takes the major part from that string.
                if (RegistryHelper.CreateVersionString(verint, out resultstring))
                {
                    majorVersion = RegistryHelper.GetMajorVersion(resultstring);
                }
            }

            // Logs both 0, the monitor case, and negative values such as -1 from a failed read, so
            // the two can be told apart in the log.
            if (majorVersion <= 0)
            {
                logger.InfoFormat("majorVersion = {0}", majorVersion);
            }

            // Only a major version of exactly 0 counts as a monitor version. A failed read, -1,
            // returns false, so CanSendToSmart goes on to the product-type check.
            if (majorVersion != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>Magic Desktop プロダクトタイプを取得 / IsProductTypeSuitableMatch() 参照用</summary>
        /// <param name="type">レジストリから取得した Magic Desktop プロダクトタイプ</param>
        /// <returns>取得が成功したかどうか</returns>
        public static bool GetMagicDesktopProductType(out MagicDesktopType type)
        {
            //結果
            type = MagicDesktopType.Global;

            // The out argument of the registry read always overwrites this -1. The read's bool
            // result is not used, so success is decided only by the switch.
            int productcode = -1;

            RegistryHelper.GetValueRegistryKey(out productcode, MagicReg, Product);

            // 規定値
            switch (productcode)
            {
                case (int)MagicDesktopType.Domestic:
                    type = MagicDesktopType.Domestic;
                    break;
                case (int)MagicDesktopType.Global:
                // Stored values 1 and 2 both map to Global and 0 maps to Domestic. Any other value
                // returns false with type left at its Global default.
                case (int)MagicDesktopType.Global + 1:
                    type = MagicDesktopType.Global;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>Rk2 Smart プロダクトタイプを取得 / IsProductTypeSuitableMatch() 参照用</summary>
        /// <param name="type">レジストリから取得した Rk2 Smart プロダクトタイプ</param>
        /// <returns>取得が成功したかどうか</returns>
        public static bool GetRk2SmartProductType(out Rk2SmartType type)
        {
            //結果
            type = Rk2SmartType.Domestic;

            // The out argument overwrites this. Stored 0, 1 and 2 map one-to-one onto
            // Rk2SmartType; any other value returns false with type left at Domestic.
            int productcode = -1;

            //レジストリから製品コードを取得
            RegistryHelper.GetValueRegistryKey(out productcode, Raku2Reg, ProductType);

            // 規定値
            switch (productcode)
            {
                case (int)Rk2SmartType.Domestic:
                    type = Rk2SmartType.Domestic;
                    break;
                case (int)Rk2SmartType.FCPA:
                    type = Rk2SmartType.FCPA;
                    break;
                case (int)Rk2SmartType.Global:
                    type = Rk2SmartType.Global;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Smart起動モードの案内
        /// </summary>
        public static void ShowTrialMessage()
        {
            // Passes ProductName.Smart and true to Rk2ProductType.IsExecute and discards its
            // result.
            Rk2ProductType.IsExecute(Rk2ProductType.ProductName.Smart, true);
        }

        /// <summary>
        /// 親プロセスがScanToDesktopかどうか
        /// </summary>
        /// <returns>Unittestの参照方法が不明なのでpublic</returns>
        public static bool IsParentProcessScanToDesktop()
        {
            // Unittestの参照方法が不明なのでpublic
            string parentProcessName = GetParentProcessName();

            // A null name from GetParentProcessName is not equal to ScanToDesktop, so an unknown
            // parent gives false.
            return parentProcessName == ScanToDesktop;
        }

        /// <summary>
        /// 親プロセス名を取得
        /// </summary>
        /// <returns>親プロセスの名称を返す 見つからない場合はnullを返す</returns> 
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "異常系としての処理が必要なため")]
        public static string GetParentProcessName()
        {
            string parentProcessName = null;

            // current is disposed when the block ends. Only its Id is used, and it goes to the
            // native GetParentProcessId.
            using (Process current = Process.GetCurrentProcess())
            {
                int ppid = 0;
                int pId = current.Id;
                ppid = GetParentProcessId(pId);

                // A parent id of 0 is treated as no parent, and the result stays null.
                if (ppid != 0)
                {
                    try
                    {
                        using (Process p = Process.GetProcessById(ppid))
                        {
                            // Process.GetProcessById throws ArgumentException when no process has
                            // that id. Both caught exception types leave the result null; any
                            // other exception reaches the caller.
                            parentProcessName = String.Copy(p.ProcessName);
                        }
                    }
                    catch (ArgumentException)
                    {
                        parentProcessName = null;
                    }
                    catch (InvalidOperationException)
                    {
                        parentProcessName = null;
                    }
                }
            }

            return parentProcessName;
        }

        /// <summary>
        /// Smartのインストールの有無
        /// </summary>
        /// <returns></returns>
        public static bool IsSmartInstalled()
        {
            // Smartがインストールされているかどうか
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(Raku2Reg);
            // Only the presence of the key is tested; none of its values are read.
            if (null != reg)
            {
                return true;
            }
            return false;
        }
        #endregion スマート送信相関

        #region レジストリ取得
        /// <summary>
        /// マジックデスクトップのバージョン情報取得
        /// </summary>
        /// <param name="resultstring">取得した文字列</param>
        /// <returns>正常終了：true</returns>
        public static bool GetMagicDesktopVersionRegistryKeyString(out string resultstring)
        {
            return RegistryHelper.GetValueRegistryKey(out resultstring, MagicReg, Version);
        }
        /// <summary>
        /// スマートのインストールパスの取得
        /// </summary>
        /// <param name="resultstring">取得した文字列</param>
        /// <returns>正常終了：true</returns>
        public static bool GetRk2SmartInstallPathRegistryKeyString(out string resultstring)
        {
            // Every cabinet method goes through this read. Its string is concatenated with
            // Rk2Cabinet with no separator in between.
            return RegistryHelper.GetValueRegistryKey(out resultstring, Raku2Reg, InstallPath);
        }

        /// <summary>
        /// ScanToPlaceの取得
        /// </summary>
        /// <param name="resultstring">取得した文字列</param>
        /// <returns>正常終了：true</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "異常系としての処理が必要なため")]
        public static bool GetScanToRaku2PathRegistryKeyString(out string resultstring)
        {
            // null is cast to string so that the call binds to the overload whose value-name
            // parameter is a string.
            return RegistryHelper.GetValueRegistryKey(out resultstring, scanToSmartReg, (string)null);
        }
        #endregion レジストリ取得
    }
}
