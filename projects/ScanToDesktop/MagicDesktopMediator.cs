/*
 * Wraps one ApplicationCommunicator set up to send from Rk2ComClientType.ScanToDesktop to
 * Rk2ComClientType.MagicDesktop, with the target executable expected in this assembly's folder.
 * Program.Main constructs it, calls ApplicationCommunicator.ClientOpen, passes the INI path to
 * SendToMagicDestkop, then calls ClientClose. A send is judged by the first reply only; otherwise
 * the replies go to TranslateExceptionAndThrow, and any exception from there propagates to Main's
 * catch blocks.
 */
using Common.Library;
using log4net;
using TELDANEX.Raku2.Communication.Entities;
using System.Collections.Generic;
using System;
using System.IO;
using System.Reflection;

namespace ScanToDesktop
{
    public class MagicDesktopMediator
    {
        public ApplicationCommunicatorInfo appCommunicatorInfo;

        private ApplicationCommunicator appCommunicator;

        private static readonly String MAGICDESKTOP_EXE = "MagicDesktop.exe";

        private static readonly int EXIT_SUCESS = 0;

        private static readonly int EXIT_FAILD = -1;

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Main copies this into the process exit code after a send that returns normally.
        /// </summary>
        public int exitCode = EXIT_SUCESS;

        public MagicDesktopMediator()
        {
            // ApplicationCommunicatorのパラメータを設定
            this.appCommunicatorInfo = new ApplicationCommunicatorInfo()
            {
                user = Rk2ComClientType.ScanToDesktop,
                target = Rk2ComClientType.MagicDesktop,
                targetPath = GetMagicDesktopPath(),
                ReceivedMessageAction = ReciveAction,
                RegisteredClientsChangedAction = ChangedAction
            };

            // 通信の初期化
            this.appCommunicator = new ApplicationCommunicator(appCommunicatorInfo);
        }
        /// <summary>
        /// 受信イベント
        /// </summary>
        public Rk2ComResult ReciveAction(ClientInfo sender, Object result)
        {
            logger.Info("ReciveAction Start");

            logger.Info("ReciveAction End");

            // Incoming messages are only logged, and every one is acknowledged with Value = true.
            return new Rk2ComResult() { Value = true };
        }

        /// <summary>
        /// クライアントリスト変更イベント
        /// </summary>
        public void ChangedAction(TELDANEX.Raku2.Communication.Events.RegisteredClientChangedEventArgs e)
        {
            logger.Info("ChangedAction Start");

            logger.Info("ChangedAction End");
        }

        /// <summary>
        /// 送信処理
        /// </summary>
        public void SendToMagicDestkop(string sendData)
        {
            logger.Info("SendToMagicDestkop Start");

            // データ送信＆レスポンス受信
            List<Rk2ComResult> results = appCommunicator.SendMessage(sendData);
            
            // MagicDesktopの起動を確認する
			if(!IsCommunicationSuccess(results)) {
                // Reached when no reply came back or the first reply carries an Error.
                appCommunicator.TranslateExceptionAndThrow(results);
			}
            logger.Info("SendToMagicDestkop End");
        }

        /// <summary>
        /// マジックデスクトップの場所取得
        /// </summary>
        private string GetMagicDesktopPath()
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // For an assembly at D:\App\ScanToDesktop.exe the result is D:\App\MagicDesktop.exe.
            string folderPath = Path.GetDirectoryName(myAssembly.Location);
            string exeFile = Path.Combine(folderPath, MAGICDESKTOP_EXE);
            return exeFile;
        }
        
        /// <summary>
        /// 返信結果確認
        /// </summary>
        /// <param name="results">返信結果</param>
		private bool IsCommunicationSuccess(List<Rk2ComResult> results)
		{
			logger.Info("CheckResult Start");

			bool result = false;

			// An empty list counts as failure; with several replies only results[0] decides, so
			// [no error, error] is a success.
			if (results.Count > 0)
			{
				Rk2ComResult temp = results[0];
				result = temp.Error == null ? true : false;
			}

			logger.Info("CheckResult End");

			return result;
		}
    }
}
