/*
 * Entry point that takes exactly one argument, the path of an application file listing the files
 * to send. It drives Rk2MobileExec through the file checks, a single-instance check, the trans
 * connection and the send. Main returns the exit code: codes that Rk2MobileExec stored in
 * Environment.ExitCode are passed through, and a failure that left the code at zero becomes
 * EXEC_ERR_UNEXPECTED. The finally block deletes the application file in Exec mode, releases the
 * instance mutex, and kills a trans process this run started when Environment.ExitCode is
 * non-zero.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Threading;
using TELDANEX.Raku2.Mobile.Utility.common;

namespace TELDANEX.Raku2.Mobile
{
    static class Rk2MobileMain
    {
        /// <summary>
        /// Path of the application file taken from the command line. Rk2MobileExec reads HelpPath
        /// from it, and the finally block deletes it.
        /// </summary>
        public static string extAppFile = string.Empty;

        //mode
        [FlagsAttribute]
        public enum FuncMode
        {
            Else = 0x00,
            Exec = 0x01
        }
        private const int NoArgs = 0;

        //else
        private const string MODE = "Mode";

        //exit code
        private const int EXEC_OK = 0;                  // 正常終了
        /// <summary>
        /// Codes returned by Main; Rk2MobileExec sets most of them through Environment.ExitCode.
        /// </summary>
        public const int EXEC_ERR_UNEXPECTED = 1;       // Exceptionエラー終了
        public const int EXEC_ERR_APPPARA = 3;          // コマンドライン引数異常
        public const int EXEC_ERR_NOAPPFILE = 4;        // 指定アプリファイルなし
        public const int EXEC_ERR_BASICCONFIGNOTSET = 5;// 基本設定未設定ファイル
        public const int EXEC_ERR_ALREADYRUNNING = 6;   // 二重起動
        public const int EXEC_ERR_INTERNAL = 7;         // 内部エラー発生
        public const int EXEC_ERR_FILENUMBERLIMIT = 8;  // ファイル数の制限を超えている
        public const int EXEC_ERR_NOFILE = 9;              // ファイルが存在しない
        public const int EXEC_ERR_FILEACCESS = 11;       // 存在ファイルがアクセスできない
        public const int EXEC_ERR_FILENAMELONG = 12;     // ファイル名が長い(80文字超/240文字超)
        public const int EXEC_ERR_FILESIZELIMIT = 14;    // ファイルサイズの制限を超えている
        public const int EXEC_ERR_CONNECT = 15;          // データ送信エラー
        public const int EXEC_ERR_ZEROBYTESIZEFILE = 18;// ファイルサイズ0バイトエラー
        public const int EXEC_ERR_GUESTACCOUNT = 19;    // ゲストユーザーアカウント

        //連携相手アプリケーション
        public enum CallApp
        {
            Raku2 = 0x0004,
            Else = 0x0000
        }
        public static CallApp callApp = CallApp.Else;//起動アプリケーション識別フラグ


        public static int helpMode = 0x00000000;
        /// <summary>
        /// Set from Rk2Util.getLocale in Main, and passed upper-cased to the trans process.
        /// </summary>
        public static string locale;

        private static FuncMode mode;
        
        /// <summary>
        /// Single-instance mutex named after the product. Once created it is non-null, and the
        /// finally block releases it.
        /// </summary>
        private static Mutex hMutex = null;

        //--- APP INTERFACE -----------------------------------------------
        //[in] ARG1 : DLG INFO Path
        
        //[out] Return : EXEC_xxx
        //--- APP INTERFACE -----------------------------------------------

        //------------------
        //main
        //------------------
        [STAThread]
        static int Main(string[] args)
        {
            Rk2MobileExec objExec = null;

            try
            {
                string strVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(
                                                                System.Reflection.
                                                                Assembly.GetExecutingAssembly().Location).
                                                                FileVersion;

                Rk2Util.startLog();
                Rk2Util.writeInformationLog("----------------------------------------------------------------", string.Empty);
                Rk2Util.writeInformationLog("Start", "Raku2 Smart" + "\t" + strVersion);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                //---------------------------

                locale = Rk2Util.getLocale();
                Rk2Util.setUICulture(locale);
                Rk2Util.writeTraceLog("", string.Format("Locale={0}", locale));
                
                //---------------------------
                //処理モード・連携相手アプリケーションの識別
                mode = FuncMode.Else;
                // Exactly one argument selects Exec mode. With two or more arguments the mode
                // stays Else, and the check below rejects the call.
                if (args.Length == 0)
                {
                    Rk2Util.writeErrorLog("ExitCode = " + EXEC_ERR_APPPARA, "");
                    return EXEC_ERR_APPPARA;
                }
                else if (args.Length == 1)
                {
                    extAppFile = args[0];
                    mode = FuncMode.Exec;
                }

                if (mode == FuncMode.Else)
                {
                    //---------------------------
                    //引数異常
                    Rk2Util.writeErrorLog("ExitCode = " + EXEC_ERR_APPPARA, "\"" + Environment.CommandLine + "\"");//プロセスのコマンドラインを表す文字列
                    return EXEC_ERR_APPPARA;
                }

                //---------------------------
                //アプリケーションファイル(ダイアログ情報ファイルorプロファイル)の存在確認
                if (File.Exists(extAppFile) == false)
                {
                    //---------------------------
                    //指定アプリケーションファイルが存在しない
                    Rk2Util.writeErrorLog("ExitCode = " + EXEC_ERR_NOAPPFILE, "\"" + extAppFile + "\"");
                    return EXEC_ERR_NOAPPFILE;
                }

                Rk2Util.writeInformationLog(MODE, mode.ToString());
                callApp = CallApp.Raku2;

                //---------------------------
                //処理開始
                objExec = new Rk2MobileExec();
                // setInit only records the settings; getFileName reads and checks every listed
                // file.
                objExec.setInit(mode, callApp, extAppFile);

                //---------------------------
                //各ファイルチェック：ファイルチェック中にエラー発生あり
                if (objExec.getFileName(extAppFile) == false)
                {
                    if (Environment.ExitCode == EXEC_OK)//Environment.ExitCode: アプリケーションの戻りコードを取得
                    {
                        Environment.ExitCode = Rk2MobileMain.EXEC_ERR_UNEXPECTED;
                    }
                    // Main's return value becomes the process exit code, so returning
                    // Environment.ExitCode passes on the code set during the file checks.
                    return Environment.ExitCode;
                }

                //---------------------------
                //2重起動チェック
                string strMutexName = Application.ProductName;//アプリケーションの製品名を取得
                // The files are checked before the instance check, so a second instance still
                // validates its list before exiting with EXEC_ERR_ALREADYRUNNING. A mutex acquired
                // here is held until the finally block.
                hMutex = new Mutex(false, strMutexName);//該当するMutexを生成
                bool requestInitialOwnership = true;
                // The body runs exactly once: it either breaks after acquiring the mutex or
                // returns.
                do
                {
                    if (hMutex.WaitOne(0, false))//待たずにミューテクスの取得を試みる
                    {
                        //---------------------------
                        //Mutex取得：2重起動ではない
                        break;
                    }
                    else
                    {
                        //---------------------------
                        //既にアプリが起動していた／Mutex取得失敗
                        Rk2Util.writeErrorLog("ExitCode = " + EXEC_ERR_ALREADYRUNNING, "");
                        return EXEC_ERR_ALREADYRUNNING;
                    }
                }
                while (requestInitialOwnership);

                //---------------------------
                //ファイル送信開始：コネクション情報取得
                if (objExec.execConnection() == false)
                {
                    // A failed connection also deletes the listed files before returning.
                    objExec.delFileList();

                    if (Environment.ExitCode == EXEC_OK)
                    {
                        Environment.ExitCode = Rk2MobileMain.EXEC_ERR_UNEXPECTED;
                    }
                    return Environment.ExitCode;
                }

                //---------------------------
                //ファイル送信、失敗したら送信ファイルを削除して終了する
                if (objExec.execSend() == false)
                {
                    objExec.delFileList();

                    if (Environment.ExitCode == EXEC_OK)
                    {
                        Environment.ExitCode = Rk2MobileMain.EXEC_ERR_UNEXPECTED;
                    }
                    return Environment.ExitCode;
                }


                return EXEC_OK;
            }
            catch (Exception e)
            {
                //---------------------------
                //Exception
                string strMsg = e.GetType().FullName + ":" + e.Message;
                Rk2Util.writeErrorLog("", strMsg);
                return EXEC_ERR_UNEXPECTED;
            }
            finally
            {
                // Exec mode is set only when there is exactly one argument, so the application
                // file is deleted on every exit after that point, including a failure such as a
                // missing application file.
                if (mode == FuncMode.Exec)
                {
                    //---------------------------
                    //実行モード：アプリケーションファイルを削除する
                    Rk2Util.writeTraceLog("", "finally:deleteFile");
                    deleteFile(extAppFile);
                }

                // releaseMutex catches and logs any exception raised by the release, so the rest
                // of the cleanup still runs.
                if (hMutex != null)
                {
                    //---------------------------
                    //Mutex解放
                    Rk2Util.writeTraceLog("", "finally:ReleaseMutex");
                    releaseMutex();
                }
                // This reads Environment.ExitCode, not the value Main returns. Argument,
                // instance-check and exception failures return their code without setting it, so
                // only codes stored by Rk2MobileExec or set to EXEC_ERR_UNEXPECTED above lead to
                // killing the trans process.
                if (Environment.ExitCode != EXEC_OK)
                {
                    if (objExec != null)
                    {
                        objExec.killTransProcess();
                    }
                }
                Rk2Util.writeInformationLog("End", "Raku2 Smart");
            }

        }

        //------------------
        //deleteFile
        //------------------
        static void deleteFile(string strAppFile)
        {
            // An empty path means no application file was given, so nothing is deleted.
            if (strAppFile == string.Empty)
            {
                //---------------------------
                //ファイル指定なし
                return;
            }

            //------------------
            // アプリケーションファイルを削除
            //------------------
            try
            {
                // A failed delete is only logged, so the rest of the cleanup in Main's finally
                // block still runs.
                FileInfo fileinfo = new FileInfo(strAppFile);
                fileinfo.Delete();
            }
            catch (Exception e)
            {
                //---------------------------
                //Exception
                string strMsg = e.GetType().FullName + ":" + e.Message + ":" + strAppFile;
                Rk2Util.writeErrorLog("", strMsg);
            }
        }

        //------------------
        //releaseMutex
        //------------------
        static void releaseMutex()
        {
            try
            {
                hMutex.ReleaseMutex();
            }
            catch (Exception e)
            {
                //---------------------------
                //Exception
                string strMsg = e.GetType().FullName + ":" + e.Message;
                Rk2Util.writeErrorLog("", strMsg);
            }
        }

    }
}
