/*
 * Validates the files listed in an INI-style application file and starts Rk2MobileTrans.exe, or
 * reuses one that is already running. It then hands the files to that process through a .NET
 * Remoting IPC proxy. The caller runs setInit, getFileName, execConnection and execSend in that
 * order. getFileName fills lstInFile and the running byte total lFileSize, and execSend checks
 * these together with the count and size the remote object reports. Each failure returns false,
 * and most failures also store a specific code in Environment.ExitCode for Main to return. After a
 * failure, delFileList removes the listed files and killTransProcess ends a trans process this
 * instance started.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.IO;
using TELDANEX.Raku2.Mobile.Utility.common;
using TELDANEX.Raku2.Mobile.Remote;
using System.Net.NetworkInformation;

namespace TELDANEX.Raku2.Mobile
{
    // 20160202 Start
    class Rk2MobileExec
    {
        /// <summary>
        /// Section and key names for the profile reads: the FILES section holds FileCount and
        /// File1..FileN, and the INFO section holds HelpPath.
        /// </summary>
        private const string SECFILE = "FILES";
        private const string SECINFO = "INFO";
        private const string KEYFILECNT = "FileCount";
        private const string KEYFILE = "File";
        private const string KEYHELP = "HelpPath";
        /// <summary>
        /// Character capacity of the buffers passed to GetPrivateProfileString. getFileName
        /// declares a local constant with the same name and value, which hides this one there.
        /// </summary>
        private const int MAXPATH = 520;


        //*********************************
        //参照値
        //*********************************
        //--------------------
        //各ファイルの状態
        //--------------------
        private const int FILE_0 = 0;//該当ファイルなし
        private const int FILE_1 = 1;//該当ファイルあり

        //--------------------
        //判定による次の処理
        //--------------------
        private const int PROC_0 = 0;//NULL

        //最大文字列数指定
        private const int FILE_LEN_MAX = 80;
        /// <summary>
        /// With FILE_LEN_MAX above, this limits the file name without its directory: at most 80
        /// UTF-16 characters and at most 240 bytes in UTF-8. Both limits are enforced by checkFile.
        /// </summary>
        private const int FILE_LENB_MAX = 240;

        //最大ファイル数
        private const int FILE_NUM_MAX = 100;

        //最大ファイルサイズ
        private const uint FILE_SIZE_MAX = 2048;
        /// <summary>
        /// Combined size limit in bytes, 2^31 (2 GiB). isFileSizeOver compares it in long
        /// arithmetic, so sums just above the limit are still measured correctly.
        /// </summary>
        private const uint FILE_SIZE_B_MAX = 2147483648;

        //最小ファイルサイズ
        private const int FILE_SIZE_MIN = 0;

        //送信中の異常
        private const int TRANS_ERR = -1;

        //内部エラー詳細
        private const int ERR_TRANS = 103;
        /// <summary>
        /// Detail numbers written in brackets next to EXEC_ERR_INTERNAL in the error log, so the
        /// two internal causes can be told apart: 103 is a failed size query in execSend, and 106
        /// is a failed network query in isTransPossible.
        /// </summary>
        private const int ERR_NETWORK = 106;

        //トランス起動待ち
        private const int TRANS_INTVL = 500;
        /// <summary>
        /// Status polling of the trans process sleeps TRANS_INTVL ms after each failed attempt. The
        /// loop ends once the failure count exceeds TRANS_RETRY, so it gives up after 41 failed
        /// polls, about 20.5 seconds of sleeping.
        /// </summary>
        private const int TRANS_RETRY = 40;
        /// <summary>
        /// Right after a launch, waits up to TRANS_IDLE1 ms for the new process to reach input
        /// idle, then sleeps TRANS_IDLE2 ms more before connecting.
        /// </summary>
        private const int TRANS_IDLE1 = 1000;
        private const int TRANS_IDLE2 = 200;

        /// <summary>
        /// Proxy to the trans process's remote object, null until execTransProcess obtains it. If
        /// execSend runs before a successful execConnection, it ends in its exception handler.
        /// </summary>
        private TELDANEX.Raku2.Mobile.Remote.RemoteObjectClass remoteObject = null;
        /// <summary>
        /// Full paths of the files to send, in key order File1..FileN, as filled by getFileName.
        /// This is also the list that delFileList deletes.
        /// </summary>
        List<string> lstInFile = new List<string>();
        List<string> lstUriFile = new List<string>();
        /// <summary>
        /// Sum of the sizes of the files in lstInFile, in bytes.
        /// </summary>
        private long lFileSize = 0;
        private Rk2MobileMain.FuncMode mode;
        private Rk2MobileMain.CallApp callApp;
        private QuickMenu quickMenu;
        private LeaveFile leaveFile;
        /// <summary>
        /// Trans process launched by this instance. It stays null when an already running one is
        /// reused, so killTransProcess only ends a process this instance started.
        /// </summary>
        private Process process;
        public enum LeaveFile
        {
            On = 0x01,
            Off = 0x00
        }
        public enum QuickMenu
        {
            On = 0x01,
            Off = 0x00
        }
        /// <summary>
        /// Status values returned by the remote GetStatus. execTransProcess treats AcceptPre as not
        /// ready yet and AcceptOut as a failure; any other value means the trans process has
        /// started.
        /// </summary>
        private enum TransMode
        {
            AcceptPre = 0,
            AcceptOut = 1,
            AcceptWait = 2,
            Wait = 3,
            SnedEnd = 4,
            Send = 5,
            SendErr = 6
        }
        #region コンストラクタ

        public Rk2MobileExec()

        {
            process = null;
        }
        #endregion


        //====================================================================
        //		setInit											PUBLIC関数
        //
        //		[機	　能]	...初期化処理
        //		[引	　数]	...mode-処理モード
        //				callApp-連携相手アプリケーション
        //				strAppFile-アプリケーションファイルパス
        //		[戻 り 値]	...なし
        //====================================================================
        public void setInit(Rk2MobileMain.FuncMode mode, Rk2MobileMain.CallApp callApp, string strAppFile)
        {
            // Keeps the mode; execTransProcess later writes it as a number at the start of the
            // trans process command line.
            this.mode = mode;
            this.callApp = callApp;
            Rk2Util.writeTraceLog("Rk2MobileExec(setInit) Start", strAppFile);

            //<--引数が１つの場合はアプリケーションファイルパスが渡された場合で
            //実行モードからクイックアクセスメニュー表示機能は不要

            //クイックアクセスメニュー表示切替：ファイルあり・・・表示：無し
            quickMenu = QuickMenu.Off;

            //ファイル引数があった場合はファイルを削除しないで終了
            leaveFile = LeaveFile.On;

            Rk2Util.writeTraceLog("", string.Format("App={0} Quick={1} Leave={2}", callApp, quickMenu, leaveFile));
            Rk2Util.writeTraceLog("Rk2MobileExec(setInit) End", "");
        }

        //====================================================================
        //		getFileName										PUBLIC関数
        //
        //		[機	　能]	...アプリケーションファイルパスより送信ファイル群取得
        //		[引	　数]	...strFilePath-アプリケーションファイルパス
        //		[戻 り 値]	...真(true)/偽(false)
        //[　備　考　]	...　送信ファイル群をlstInFileに格納する
        //====================================================================
        public bool getFileName(string strFilePath)
        {
            // Resets the running total. lstInFile is not cleared here, so a second call would add
            // to the files found by the first.
            lFileSize = 0L;

            Rk2Util.writeTraceLog("Rk2MobileExec(getFileName) Start", strFilePath);

            const int MAXPATH = 520;

            StringBuilder strKeyVal = new StringBuilder(MAXPATH);
            // Reads FileCount from the FILES section, passing FILE_0 as the default value. A count
            // of zero is rejected just below with EXEC_ERR_NOFILE.
            uint uiFileCnt = Rk2Util.GetPrivateProfileInt(SECFILE, KEYFILECNT, FILE_0, strFilePath);
            Rk2Util.writeTraceLog("", string.Format("iFileNum={0}", uiFileCnt));

            //---------------------------
            //ファイル数０
            if (uiFileCnt == FILE_0)
            {
                Environment.ExitCode = Rk2MobileMain.EXEC_ERR_NOFILE;
                return false;
            }

            // Keys are numbered from 1: with FileCount=3 the keys read are File1, File2 and File3.
            // Empty values are skipped without error, so the list can end up shorter than
            // FileCount.
            for (int cnt = 1; cnt <= uiFileCnt; cnt++)
            {
                string strTmp = KEYFILE + cnt;
                Rk2Util.GetPrivateProfileString(SECFILE, strTmp, "", strKeyVal, (UInt32)strKeyVal.Capacity, strFilePath);
                string strFile = strKeyVal.ToString();
                if (strFile.Length > 0)
                {
                    long lsize = 0;//ファイルチェック＋サイズ加算
                    // The first file that fails checkFile stops the scan; checkFile has already
                    // set the exit code and logged the file name.
                    if (checkFile(strFile, out lsize) == false)
                    {
                        return false;
                    }

                    lstInFile.Add(strFile);
                    // For example, files of 1000 and 2500 bytes leave lFileSize at 3500.
                    lFileSize += lsize;
                }
            }

            //---------------------------
            //ファイル数チェック
            if (isFileNumOver(FILE_0) == true)
            {
                // The count check above passed zero as the added amount, so it tested the local
                // list alone: 101 listed files fail with EXEC_ERR_FILENUMBERLIMIT.
                return false;
            }

            //---------------------------
            //ファイルサイズチェック
            if (isFileSizeOver(0L) == true)
            {
                // Adding zero tests lFileSize alone against 2^31 bytes. The remote totals are only
                // added later, in execSend.
                return false;
            }

            Rk2Util.writeTraceLog("Rk2MobileExec(getFileName) End", "");
            return true;
        }
        #region ファイル送信開始：コネクション情報取得
        //====================================================================
        //		execConnection									PUBLIC関数
        //
        //		[機	　能]	...環境チェックしてからTrans実行
        //		[引	　数]	...なし
        //		[戻 り 値]	...真(true)/偽(false)
        //====================================================================
        public bool execConnection()
        {
            // Settings are checked before any process is started, so missing configuration never
            // launches the trans process. An exception from either step, including one from the
            // registry lookup, ends here as EXEC_ERR_UNEXPECTED.
            try
            {
                Rk2Util.writeTraceLog("Rk2MobileExec(execConnection) Start", "");

                //基本設定の確認
                if (isBasicConfigSet() == false)
                {
                    Environment.ExitCode = Rk2MobileMain.EXEC_ERR_BASICCONFIGNOTSET;
                    Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "");
                    return false;
                }
                //---------------------------
                //Trans起動
                if (execTransProcess() == false)
                {
                    return false;
                }

                Rk2Util.writeTraceLog("Rk2MobileExec(execConnection) End", "");

                return true;
            }
            catch (Exception e)
            {
                //---------------------------
                //Exception
                Environment.ExitCode = Rk2MobileMain.EXEC_ERR_UNEXPECTED;
                string strMsg = e.GetType().FullName + ":" + e.Message;
                Rk2Util.writeErrorLog("", strMsg);
                return false;
            }
        }
        #endregion
        //====================================================================
        //		execSend										PUBLIC関数
        //
        //		[機		能]	...ファイル送信
        //		[引	　数]	...なし
        //		[戻 り 値]	...真(true)/偽(false)
        //====================================================================
        public bool execSend()
        {
            try
            {
                Rk2Util.writeTraceLog("Rk2MobileExec(execSend) Start", "");

                //---------------------------
                //ファイル数取得＆チェック
                int ret = remoteObject.GetTotalFileNumber();
                Rk2Util.writeTraceLog("", string.Format("GetTotalFileNumber={0}", ret));
                // The count reported by the trans process is added to the local list size. For
                // example, 60 local files plus 45 reported gives 105, which is above FILE_NUM_MAX,
                // so the send is refused.
                if (isFileNumOver(ret) == true)
                {
                    return false;
                }

                //---------------------------
                //ファイルサイズ取得＆チェック
                long iFileSize = remoteObject.GetTotalFileSize();
                Rk2Util.writeTraceLog("", string.Format("GetTotalFileSize={0}", iFileSize));
                // A total of -1 (TRANS_ERR) means the remote query failed. It is logged as
                // internal error 103 instead of being treated as a size.
                if (iFileSize == TRANS_ERR)
                {
                    Environment.ExitCode = Rk2MobileMain.EXEC_ERR_INTERNAL;
                    Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "(" + ERR_TRANS + ")");
                    return false;
                }
                // The remote total plus lFileSize must stay within 2^31 bytes.
                if (isFileSizeOver(iFileSize) == true)
                {
                    return false;
                }

                //----- Send File! -----//
                //ファイル名送信
                ArrayList sendfiles = new ArrayList();
                // Each local path becomes a SendFile marked addNormal with an empty URI. The whole
                // list goes to the trans process in one AddFileList call.
                for (int i = 0; i < lstInFile.Count; i++)
                {
                    SendFile sendFile = new SendFile();
                    sendFile.filePath = lstInFile[i];
                    sendFile.ActionFlag = SendFile.ActionFile.addNormal;
                    sendFile.fileURI = string.Empty;
                    sendfiles.Add(sendFile);
                }

                bool bSuc = remoteObject.AddFileList(sendfiles);
                // A false result from AddFileList is recorded as a data transmission error. Main
                // then deletes the listed files.
                if (!bSuc)
                {
                    Environment.ExitCode = Rk2MobileMain.EXEC_ERR_CONNECT;
                    Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "");
                }

                Rk2Util.writeTraceLog("Rk2MobileExec(execSend) End", bSuc.ToString());

                return bSuc;
            }
            catch (Exception e)
            {
                //---------------------------
                //Exception
                string strMsg = e.GetType().FullName + ":" + e.Message;
                // This handler leaves Environment.ExitCode unchanged; Main turns a code still at
                // zero into EXEC_ERR_UNEXPECTED.
                Rk2Util.writeErrorLog("", strMsg);
                return false;
            }
        }

        #region 送信失敗時の後処理

        #region ファイルの削除
        //====================================================================
        //		delFileList										PUBLIC関数
        //
        //		[機     能]	...送信ファイル削除
        //		[引     数]	...なし
        //		[戻 り 値]	...なし
        //====================================================================
        public void delFileList()
        {
            string strFile = string.Empty;
            string strFileTmp = string.Empty;
            try
            {
                Rk2Util.writeTraceLog("Rk2MobileExec(delFileList) Start", "");

                // Deletion stops at the first exception. strFile then names the file that failed,
                // and the files after it in the list stay in place.
                foreach (String tmpFile in lstInFile)
                {
                    strFile = tmpFile;
                    FileInfo fileinfo = new FileInfo(tmpFile);
                    fileinfo.Delete();
                }


                Rk2Util.writeTraceLog("Rk2MobileExec(delFileList) End", "");
            }
            catch (Exception e)
            {
                //---------------------------
                //Exception
                string strMsg = e.GetType().FullName + ":" + e.Message + ":" + strFile;
                Rk2Util.writeErrorLog("", strMsg);
            }
        }
        #endregion
        #region トランスプロセス終了
        //====================================================================
        //		killTransProcess										PUBLIC関数
        //
        //		[機		能]	...トランスプロセス終了
        //		[引	　数]	...なし
        //		[戻 り 値]	...なし
        //====================================================================
        public void killTransProcess()
        {
            try
            {
                Rk2Util.writeTraceLog("Rk2MobileExec(killTransProcess) Start", "");

                // Only a process launched by this instance is killed. The reference is cleared
                // afterwards, so a second call does nothing.
                if (process != null)
                {
                    process.Kill(); 
                    process = null;
                }


                Rk2Util.writeTraceLog("Rk2MobileExec(killTransProcess) End", "");
            }
            catch (Exception e)
            {
                //---------------------------
                //Exception
                string strMsg = e.GetType().FullName + ":" + e.Message;
                Rk2Util.writeErrorLog("", strMsg);
            }
        }

        #endregion
        #endregion
        //--- P R I V A T E -----------------
        //====================================================================
        //		checkFile										PRIVATE関数
        //
        //		[機	　能]	...存在ファイルチェック
        //		[引	　数]	...strFileName-ファイル名
        //				lSize-ファイルサイズ
        //		[戻 り 値]	...真(true)/偽(false)
        //====================================================================
        private bool checkFile(string strFileName, out long lsize)
        {
            string strMsg = "";
            // The out value is set before anything can fail, so each early return leaves a defined
            // size.
            lsize = 0L;
            try
            {
                // Opening the file for reading and closing it at once proves it exists and can be
                // read. A FileNotFoundException maps to EXEC_ERR_NOFILE; any other failure, such
                // as a missing directory or denied access, maps to EXEC_ERR_FILEACCESS.
                Rk2Util.writeTraceLog("Rk2MobileExec(checkFile) Start", strFileName);

                //ファイル名
                strMsg = System.IO.Path.GetFileName(strFileName);//パスからファイル名を取得

                //ファイル情報取得
                System.IO.FileInfo finfo = new System.IO.FileInfo(strFileName);//ファイルの各種プロパティ情報取得

                //アクセス権限
                using (System.IO.FileStream sr = new System.IO.FileStream(strFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read)) { }//ファイルを開き、ファイルのアクセス権限の有無確認

                //ファイル名文字数(80文字以下)
                int iLen = strMsg.Length;
                Rk2Util.writeTraceLog("", string.Format("FileNameLength={0}", iLen));
                if (iLen > FILE_LEN_MAX)//ファイル名が80文字以内
                {
                    Environment.ExitCode = Rk2MobileMain.EXEC_ERR_FILENAMELONG;
                    Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "\"" + strMsg + "\"");
                    return false;
                }

                //ファイル名文字数カウント(日本語対応)
                Encoding enc = Encoding.GetEncoding("utf-8");
                // The byte limit is counted in UTF-8. A name of 70 kana takes 210 bytes and
                // passes; names over 80 characters were already rejected above.
                int iByteLen = enc.GetByteCount(strMsg);
                Rk2Util.writeTraceLog("", string.Format("FileNameByte={0}", iByteLen));
                if (iByteLen > FILE_LENB_MAX)//ファイル名が240バイト以内
                {
                    Environment.ExitCode = Rk2MobileMain.EXEC_ERR_FILENAMELONG;
                    Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "\"" + strMsg + "\"");
                    return false;
                }

                //ファイルサイズ(0バイトは送れない)
                lsize = finfo.Length;
                // The size is read only after both name checks, so a long name is reported before
                // an empty file.
                if (lsize == 0)
                {
                    Environment.ExitCode = Rk2MobileMain.EXEC_ERR_ZEROBYTESIZEFILE;
                    Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "");
                    return false;
                }

                Rk2Util.writeTraceLog("Rk2MobileExec(checkFile) End", lsize.ToString());

                return true;
            }
            // ファイル存在チェック
            catch (System.IO.FileNotFoundException ex)
            {
                Environment.ExitCode = Rk2MobileMain.EXEC_ERR_NOFILE;
                Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "\"" + strMsg + "\"");
                // The file name is logged with the exit code first; strMsg is then reused for the
                // exception text.
                strMsg = ex.GetType().FullName + ":" + ex.Message;
                Rk2Util.writeErrorLog("", "\"" + strMsg + "\"");
                return false;
            }
            catch (Exception e)
            {
                //---------------------------
                //Exception
                Environment.ExitCode = Rk2MobileMain.EXEC_ERR_FILEACCESS;
                Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "\"" + strMsg + "\"");
                strMsg = e.GetType().FullName + ":" + e.Message;
                Rk2Util.writeErrorLog("", "\"" + strMsg + "\"");
                return false;
            }
        }

        #region トランスプロセス実行
        //====================================================================
        //		execTransProcess										PRIVATE関数
        //
        //		[機	　能]	...トランスプロセス起動・接続確認
        //		[引	　数]	...なし
        //		[戻 り 値]	...真(true)/偽(false)
        //====================================================================
        private bool execTransProcess()
        {
            try
            {
                Rk2Util.writeTraceLog("Rk2MobileExec(execTransProcess) Start", "");

                //2重起動チェック（起動中もあり）
                Mutex dup = new Mutex(false, "Rk2MobileTrans.exe");
                // The named mutex serves only as a probe. If it can be taken at once, no trans
                // process holds it, so it is released and a new trans process is launched. If it
                // cannot be taken, the existing process is connected to without a launch or a
                // network check.
                if (dup.WaitOne(0, false))
                {
                    //---------------------------
                    //Mutex取得：2重起動ではない
                    dup.ReleaseMutex();

                    //---------------------------
                    //ネットワーク環境の確認
                    if (isTransPossible() == false)
                    {
                        return false;
                    }

                    string strApplicationPath = Application.ExecutablePath;//実行ファイルのパスを取得
                    string strTransExePath = Path.GetDirectoryName(strApplicationPath) + "\\" + "Rk2MobileTrans.exe";//実行ファイルのディレクトリを取得
                    // The command line is the numeric mode, the upper-cased locale and the quoted
                    // help path. With mode Exec the first argument is 1, and an empty help path
                    // still yields a pair of quotes.
                    string strProcAgrs = (int)mode + " " + Rk2MobileMain.locale.ToUpper() + " \"" + getHtmlHelpPath() + "\"";

                    Rk2Util.writeTraceLog("", string.Format("{0} {1}", strTransExePath, strProcAgrs));
                    // The trans executable is expected in the same directory as this program.
                    process = Process.Start(strTransExePath, strProcAgrs);
                    // The result of the idle wait is not checked; the status polling below decides
                    // whether the process is ready.
                    process.WaitForInputIdle(TRANS_IDLE1);
                    Thread.Sleep(TRANS_IDLE2);

                    Rk2Util.writeTraceLog("", "ScanToMobileTrans Start");
                }

                // The IPC port name contains the user domain and user name, so the URL differs for
                // each user.
                string strMObj = @"ipc://" + "Port_Raku2Smart_" + System.Environment.UserDomainName + @"\" + Environment.UserName + @"/" + "scantomobiletrans.rem";
                Rk2Util.writeTraceLog("", string.Format("REMOTEOBJ={0}",strMObj));
                // Activator.GetObject only builds a proxy. No call reaches the trans process until
                // GetStatus below, which is why failures there are retried.
                remoteObject = (RemoteObjectClass)Activator.GetObject(
                    typeof(TELDANEX.Raku2.Mobile.Remote.RemoteObjectClass),
                    strMObj);
                Rk2Util.writeTraceLog("", "REMOTEOBJ GET");

                TransMode status = TransMode.AcceptPre;
                int iTransRetryCnt = 0;
                bool bStarted = false;
                // Polls until a status other than AcceptPre arrives. Both AcceptPre and an
                // exception, such as the IPC channel not yet existing, count as a failed attempt.
                // continue jumps to the while condition, so with TRANS_RETRY 40 the loop stops
                // after the 41st failure.
                do
                {
                    try
                    {
                        status = (TransMode)remoteObject.GetStatus();
                        Rk2Util.writeTraceLog("", string.Format("GetStatus={0}", status));
                        if (status == TransMode.AcceptPre)
                        {
                            iTransRetryCnt++;
                            Thread.Sleep(TRANS_INTVL);
                            continue;
                        }
                        else if (status == TransMode.AcceptOut)
                        {
                            // AcceptOut fails at once without retrying, and the trans process's
                            // own error text goes to the log.
                            string strErrorMessage = remoteObject.GetLastErrorMessage();
                            Environment.ExitCode = Rk2MobileMain.EXEC_ERR_CONNECT;
                            Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, strErrorMessage);
                            return false;
                        }

                        //正常起動完了
                        bStarted = true;
                        break;
                    }
                    catch (Exception e)
                    {
                        //---------------------------
                        //Exception
                        iTransRetryCnt++;

                        string strMsg1 = e.GetType().FullName + ":" + e.Message;
                        Rk2Util.writeWarningLog("", strMsg1);
                        Thread.Sleep(TRANS_INTVL);
                        continue;
                    }

                } while (iTransRetryCnt <= TRANS_RETRY);

                // bStarted is still false only when the retries ran out, and that case is reported
                // as EXEC_ERR_UNEXPECTED.
                if (bStarted == false)
                {
                    Environment.ExitCode = Rk2MobileMain.EXEC_ERR_UNEXPECTED;
                    Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "");
                    return false;
                }

                Rk2Util.writeTraceLog("Rk2MobileExec(execTransProcess) End", "");

                return true;

            }
            catch (Exception e)
            {
                //---------------------------
                //Exception
                Environment.ExitCode = Rk2MobileMain.EXEC_ERR_UNEXPECTED;
                string strMsg = e.GetType().FullName + ":" + e.Message;
                Rk2Util.writeErrorLog("", strMsg);
                return false;
            }
        }
        #endregion




        #region ファイル数チェック
        #region ファイル数上限チェック

        //====================================================================
        //		isFileNumOver									PRIVATE関数
        //
        //		[機		能]	...ファイル数上限チェック
        //		[引	　数]	...num-増えるファイル数
        //		[戻 り 値]	...真(true)/偽(false)
        //====================================================================
        private bool isFileNumOver(int num)
        {
            Rk2Util.writeTraceLog("Rk2MobileExec(isFileNumOver) Start", "");

            // num is the count to add to the local list, and the limit is inclusive: a total of
            // exactly 100 passes and 101 fails.
            int iListCnt = lstInFile.Count + num;
            Rk2Util.writeTraceLog("", string.Format("ListNum={0} AddNum={1}", lstInFile.Count, num));

            //---------------------------
            //ファイル数が上限を超えている
            if (iListCnt > FILE_NUM_MAX)
            {
                Environment.ExitCode = Rk2MobileMain.EXEC_ERR_FILENUMBERLIMIT;
                Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "");
                return true;
            }

            Rk2Util.writeTraceLog("Rk2MobileExec(isFileNumOver) End", "");
            return false;
        }

        #endregion
        #endregion
        #region ファイル上限サイズチェック
        //====================================================================
        //		isFileSizeOver									PRIVATE関数
        //
        //		[機　能]		...ファイルサイズ上限チェック
        //		[引　数]		...size-ファイルサイズ
        //		[戻 り 値]	...真(true)/偽(false)
        //====================================================================
        private bool isFileSizeOver(long size)
        {
            Rk2Util.writeTraceLog("Rk2MobileExec(isFileSizeOver) Start", "");

            //---------------------------
            //送信ファイルサイズに加算したファイルサイズの合計を求めます
            long lfilesize = lFileSize + size;
            Rk2Util.writeTraceLog("", string.Format("TotalSize={0}Byte AddSize={1}Byte", lFileSize, size));

            //---------------------------
            //合計のファイルサイズが異常であるか判定します
            if (lfilesize > FILE_SIZE_B_MAX)
            {
                Environment.ExitCode = Rk2MobileMain.EXEC_ERR_FILESIZELIMIT;
                Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "");
                return true;
            }

            Rk2Util.writeTraceLog("Rk2MobileExec(isFileSizeOver) End", "");
            return false;
        }
        #endregion
        #region 基本設定チェック

        private bool isBasicConfigSet()
        {
            Rk2Util.writeTraceLog("Rk2MobileExec(isBasicConfigSet) Start", "");


            // All four values must exist under the user's Rk2Mobile registry key. The checks below
            // index them by position in this list, so the order matters.
            List<string> names = new List<string>{"WAITCONNECT",
                                                  "PASSWORD",// 待受が必要な機能向けパスワード
                                                  "PORT",// 待受が必要な機能向けポート番号
                                                  "REQUEST"};//リクエスト受付設定

            Dictionary<string, object> dic = Rk2Reg.getUserRegKeyValue("Software\\TELDANEX\\Raku2Smart\\Rk2Mobile", names);
            if (dic == null)
            {
                return false;
            }

            // Indexing assumes the returned dictionary has an entry for each name. A missing entry
            // would throw KeyNotFoundException, which execConnection reports as
            // EXEC_ERR_UNEXPECTED.
            if (dic[names[0]] == null) return false;
            if (dic[names[1]] == null) return false;
            if (dic[names[2]] == null) return false;
            if (dic[names[3]] == null) return false;

            return true;
        }
        #endregion

        #region トランス実行可能チェック
        //====================================================================
        //		isTransPossible											PRIVATE関数
        //
        //		[機	　能]	...トランス実行可能チェック
        //		[引	　数]	...なし
        //		[戻 り 値]	...真(true)/偽(false)
        //====================================================================
        private bool isTransPossible()
        {
            Rk2Util.writeTraceLog("Rk2MobileExec(isTransPossible) Start", "");

            try
            {
                // Only an exception from this query makes the check fail; the availability value
                // it returns does not change the result.
                bool network = NetworkInterface.GetIsNetworkAvailable();

                return true;
            }
            catch (Exception e)
            {
                string strMsg = e.GetType().FullName + ":" + e.Message;
                Rk2Util.writeErrorLog("", strMsg);

                // A failure under a guest account gets its own exit code; any other failure is
                // logged as internal error 106.
                if (Rk2Util.IsGuestAccount())
                {
                    Environment.ExitCode = Rk2MobileMain.EXEC_ERR_GUESTACCOUNT;
                    Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "");
                }
                else
                {
                    Environment.ExitCode = Rk2MobileMain.EXEC_ERR_INTERNAL;
                    Rk2Util.writeErrorLog("ExitCode = " + Environment.ExitCode, "(" + ERR_NETWORK + ")");
                }

                return false;
            }
        }
        #endregion

        /// <summary>
        /// An empty result becomes an empty quoted argument on the trans process command line.
        /// </summary>
        string getHtmlHelpPath()
        {
            //アプリケーションファイルのINFOセクションからHTMLヘルプファイルパスを取得します。
            //ファイルが存在しない場合は空文字

            try
            {
                Rk2Util.writeTraceLog("Rk2MobileExec(getHtmlHelpPath) Start", "");
                // Only null returns early here. An empty path goes on to the profile read, and its
                // result must still pass the File.Exists check below.
                if (Rk2MobileMain.extAppFile == null)
                {
                    return string.Empty;
                }

                StringBuilder strKeyVal = new StringBuilder(MAXPATH);
                Rk2Util.GetPrivateProfileString(SECINFO, KEYHELP, string.Empty, strKeyVal, MAXPATH, Rk2MobileMain.extAppFile);

                string strFile = strKeyVal.ToString();
                // A HelpPath that is missing, empty or names no existing file gives an empty
                // string.
                if (!File.Exists(strFile))
                {
                    return string.Empty;
                }

                return strFile;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

    }
    // 20160202 End
}
