/*
 * Backs the dashboard help dialog with a "do not show again" checkbox flag and a close command,
 * and reports the close back to its opener through CallBack. Closing first posts a hide-help
 * request through CommunicationProxy, but only when the checkbox is on. It then always invokes
 * CallBack with DialogButtonEnum.Left. CallBack has to be assigned before the close command runs,
 * because it is called without a null check.
 */
using System;
using Livet;
using Livet.Commands;
using _selmeTro.Common.Wpf.Manager;
using System.Windows;
using Common.Library;

namespace Facebook.ViewModels
{
    public class DashboardHelpDialogViewModel : ViewModel
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Memder
        /// <summary>
        /// ダッシュボード情報xmlファイル名
        /// </summary>
        private const string DashBoardFileName = "Dashboard.XML";
        #endregion

        #region Facebook.Views
        /// <summary>
        /// 閉じるボタンコマンド
        /// </summary>
        private ViewModelCommand closeButtonCommand = null;
        public ViewModelCommand CloseButtonCommand
        {
            get
            {
                // The command is created on first read and cached, so the view always binds to the
                // same command instance.
                if (this.closeButtonCommand == null)
                {
                    this.closeButtonCommand = new ViewModelCommand(this.CloseButton);
                }

                return this.closeButtonCommand;
            }
        }

        /// <summary>
        /// 次回以降表示しないチェックボックス
        /// </summary>
        private bool redispCheckBoxProperty = false;
        public bool RedispCheckBoxProperty
        {
            get
            {
                return redispCheckBoxProperty;
            }
            set
            {
                // PropertyChanged is raised only when the checkbox state actually changes.
                if (redispCheckBoxProperty == value)
                    return;
                redispCheckBoxProperty = value;
                RaisePropertyChanged(() => RedispCheckBoxProperty);
            }
        }
        #endregion
             
        #region プロパティ
        /// <summary>
        /// 戻り値をビューに返すデリゲート
        /// </summary>
        /// <value>The call back.</value>
        public Action<DialogButtonEnum> CallBack
        {
            // This plain auto-property raises no notification. The dialog's opener assigns it, and
            // CloseButton reads it.
            get;
            set;
        }
        #endregion

        #region public func
        #region コンストラクタ
        /// <summary>
        /// ダッシュボードヘルプダイアログViewモデル クラスのデフォルトコンストラクタ。
        /// </summary>
        public DashboardHelpDialogViewModel()
        {
        }
        #endregion

        /// <summary>
        /// 閉じるボタン押下時処理
        /// </summary>
        public void CloseButton()
        {
            logger.Info("[ダッシュボード]：SNSグループボタン押下");
            //チェックボックスがオンならメッセージ発行
            if (RedispCheckBoxProperty)
            {
                // The request is posted only when the checkbox is ticked, and always before
                // CallBack runs. Its payload is this view model with an empty message text.
                CommunicationProxy.Instance.PostMessage(
                    FacebookCommunicationKeyEnum.DASHBOARD_HELP_HIDDEN_REQUEST,
                    string.Empty,
                    this);
            }

            // Left is reported whether or not the checkbox is ticked. If CallBack is unset, this
            // line throws a NullReferenceException.
            CallBack(DialogButtonEnum.Left);
        }

        #endregion
    }
}
