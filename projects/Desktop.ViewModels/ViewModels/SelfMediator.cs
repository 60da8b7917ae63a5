/*
 * Connects this process to another instance of the same client type and hands it file paths. The
 * constructor fills an ApplicationCommunicatorInfo and builds the ApplicationCommunicator from it.
 * The target path is the executable named by MAGICDESKTOP_EXE, in the folder of the executing
 * assembly. Incoming messages and client-list changes are only logged, and every message is
 * acknowledged with a true result. DelegateToMagicDestkop joins the paths into one string and
 * sends it. If the first result carries an error, the communicator turns the results into a thrown
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Common.Library;
using log4net;
using TELDANEX.Raku2.Communication;
using TELDANEX.Raku2.Communication.Entities;
using TELDANEX.Raku2.Communication.Events;

namespace Desktop.ViewModels
{
    /// <summary>
    /// プロセス間通信クラス
    /// </summary>
    public class SelfMediator
    {
        #region 変数
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly String MAGICDESKTOP_EXE = "MagicDesktop.exe";

        /// <summary>
        /// Public field that holds the handlers wired in the constructor; the communicator is built
        /// from this same object.
        /// </summary>
        public ApplicationCommunicatorInfo appCommunicatorInfo;
        private ApplicationCommunicator appCommunicator;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelfMediator()
        {
            // The user and the target are the same client type, so messages go to another process
            // of this application, and the target path is resolved once, here.
            this.appCommunicatorInfo = new ApplicationCommunicatorInfo()
            {
                user = Rk2ComClientType.MAGICDESKTOP,
                target = Rk2ComClientType.MAGICDESKTOP,
                targetPath = GetMagicDesktopPath(),
                ReceivedMessageAction = new ReceivedMessageEventHandler(this.ReceiveAction),
                RegisteredClientsChangedAction = new RegisteredClientChangedEventHandle(this.ChangedAction)
            };
            // Must follow the info setup, because the communicator takes its handlers and target
            // from that object.
            this.appCommunicator = new ApplicationCommunicator(this.appCommunicatorInfo);
        }

        /// <summary>
        /// メッセージ受信時のイベント
        /// </summary>
        /// <param name="sender">送信側情報</param>
        /// <param name="result">受信メッセージ</param>
        public Rk2ComResult ReceiveAction(ClientInfo sender, Object result)
        {
            logger.Info("ReceiveAction Start");
            logger.Info("ReceiveAction End");

            // Replies true for every message without looking at the sender or the payload.
            return new Rk2ComResult()
            {
                Value = true,
            };
        }
        /// <summary>
        /// Client状態変更時のイベント
        /// </summary>
        /// <param name="e">登録Client一覧EventHandle</param>
        public void ChangedAction(RegisteredClientChangedEventArgs e)
        {
            logger.Info("ChangedAction Start");
            logger.Info("ChangedAction End");
        }

        /// <summary>
        /// MagicDestkopへファイルのフルパスを引き渡す
        /// </summary>
        /// <param name="sendDatas"></param>
        public void DelegateToMagicDestkop(string[] sendDatas)
        {
            logger.Info("DelegateToMagicDestkop Start");

            string sendMessage = null;
            // Each path is followed by a pipe, including the last, so ["a","b"] becomes "a|b|".
            if (sendDatas.Length > 1)
            {
                //パイプラインでつなぐ
                foreach (var item in sendDatas)
                {
                    sendMessage += item;
                    sendMessage += "|";
                }
            }
            else if (sendDatas.Length == 1)
            {
                sendMessage = sendDatas[0];
            }

            // An empty array leaves sendMessage null, and that null is what gets sent.
            List<Rk2ComResult> results = appCommunicator.SendMessage(sendMessage);
            if (this.IsCommunicationSuccess(results) == false)
            {
                // Runs only when the first result has an error or no result came back.
                appCommunicator.TranslateExceptionAndThrow(results);
            }

            logger.Info("DelegateToMagicDestkop End");
        }

        private string GetMagicDesktopPath()
        {

            // The executing assembly is the one holding this class, so the path points beside this
            // library's file.
            Assembly myProcessName = Assembly.GetExecutingAssembly();
            string dir = Path.GetDirectoryName(myProcessName.Location);

            return Path.Combine(dir, MAGICDESKTOP_EXE);
        }

        /// <summary>
        /// プロセス間通信の結果を確認する
        /// </summary>
        /// <param name="results">結果コレクション</param>
        /// <returns>通信成功=true, 通信失敗=false</returns>
        private bool IsCommunicationSuccess(List<Rk2ComResult> results)
        {
            logger.Info("CheckResult Start");
            bool result = false;

            // Only the first result decides; an empty list counts as a failure.
            if (results.Count > 0)
            {
                Rk2ComResult res = results[0];
                result = res.Error == null ? true : false;
            }
            logger.Info("CheckResult End");
            return result;
        }
    }
}
