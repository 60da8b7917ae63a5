/*
 * Drives the shared message dialog: ButtonVisibility picks which buttons, link and check box are
 * visible for a DialogButtonType, and each answer command reports its choice through ButtonClose.
 * ButtonClose raises isProcessing, hands the pressed DialogButtonEnum to the caller's CallBack,
 * clears MessageText and posts "close" on the SHELFTABLE channel, then lowers isProcessing in a
 * finally block. CanButton reads isProcessing, so the OK, Cancel, Yes, No and Close commands
 * report not executable while a callback is running. CallBack must be assigned before any answer
 * command fires, because ButtonClose invokes it without a check.
 */
using Common.Library;
using Common.Library.Utility;
using DialogButtonType = Common.Library.MDCommonDialog.DialogButtonType;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using log4net;
using System;
using System.Windows;
using _selmeTro.Common.Wpf.Manager;
using TELDANEX.Raku2.Communication;
using System.Diagnostics;

namespace Desktop.ViewModels.Dialog
{
    // 共通ダイアログ画面ViewModel
    public class CommonDialogViewModel : ViewModel
    {
        #region private変数定義
        // ロガー
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        // 表示するメッセージテキスト
        private string messageText;
        // OKボタンの表示制御
        private Visibility visibilityOKButton;
        // キャンセルボタンの表示制御
        private Visibility visibilityCancelButton;
        // はいボタンの表示制御
        private Visibility visibilityYesButton;
        // いいえボタンの表示制御
        private Visibility visibilityNoButton;
        // 閉じるボタンの表示制御
        private Visibility visibilityCloseButton;
        /// <summary>
        /// Visibility of the hyperlink to the product information page; ButtonVisibility sets it
        /// Visible only for the CLOSE_HYPERLINK layout.
        /// </summary>
        private Visibility visibilityLink;
        /// <summary>
        /// Visibility of the check box area; ButtonVisibility sets it Visible only for OK_CHECKBOX.
        /// </summary>
        private Visibility visibilityCheckBox;
        // OKボタンのコマンドフィールド
        private ViewModelCommand okbuttonCommand;
        // キャンセルボタンのコマンドフィールド
        private ViewModelCommand cancelbuttonCommand;
        // はいボタンのコマンドフィールド
        private ViewModelCommand yesbuttonCommand;
        // いいえボタンのコマンドフィールド
        private ViewModelCommand nobuttonCommand;
        // 閉じるボタンのコマンドフィールド
        private ViewModelCommand closebuttonCommand;
        // リンクボタンのコマンドフィールド
        private ViewModelCommand linkCommand;
        /// <summary>
        /// Command for the check box dialog's confirm button; unlike the plain answer commands it
        /// has no can-execute check against isProcessing.
        /// </summary>
        private ViewModelCommand checkBoxOkCommand;
        // ユーザ設定情報
        private EntityUserConfig entityUserConfig = null;
        // チェックボックスのチェック状態
        private bool isChecked;

        /// <summary>
        /// True only while ButtonClose is running; CanButton returns its negation to disable the
        /// shared answer commands.
        /// </summary>
        private bool isProcessing = false;
        #endregion

        // ラムダ式
        private static Action<DialogButtonEnum> dg;

        #region コマンド用プロパティ
        /// <summary>
        /// OKボタン用コマンドプロパティ
        /// </summary>
        public ViewModelCommand OkButtonCommand
        {
            get
            {
                if (okbuttonCommand == null)
                {
                    // Created on first access and then reused, so bindings see one instance; the
                    // other answer commands follow the same pattern with the same CanButton check.
                    okbuttonCommand = new ViewModelCommand(OkButton, CanButton);
                }
                return okbuttonCommand;
            }
        }

        public ViewModelCommand CancelButtonCommand
        {
            get
            {
                if (cancelbuttonCommand == null)
                {
                    cancelbuttonCommand = new ViewModelCommand(CancelButton, CanButton);
                }
                return cancelbuttonCommand;
            }
        }

        public ViewModelCommand YesButtonCommand
        {
            get
            {
                if (yesbuttonCommand == null)
                {
                    yesbuttonCommand = new ViewModelCommand(YesButton, CanButton);
                }
                return yesbuttonCommand;
            }
        }
        public ViewModelCommand NoButtonCommand
        {
            get
            {
                if (nobuttonCommand == null)
                {
                    nobuttonCommand = new ViewModelCommand(NoButton, CanButton);
                }
                return nobuttonCommand;
            }
        }

        public ViewModelCommand CloseButtonCommand
        {
            get
            {
                if (closebuttonCommand == null)
                {
                    closebuttonCommand = new ViewModelCommand(CloseButton, CanButton);
                }
                return closebuttonCommand;
            }
        }
        /// <summary>
        /// Receives the result of each answer button via ButtonClose; it is invoked without a null
        /// check, so the opener must set it before the dialog can be answered.
        /// </summary>
        public Action<DialogButtonEnum> CallBack { get; set; }

        /// <summary>
        /// メッセージテキストプロパティ
        /// </summary>
        public string MessageText
        {
            get
            {
                return messageText;
            }
            set
            {
                messageText = value;
                // Raised with the lambda form, unlike the other properties which pass the name as
                // a string; both notify by the same property name.
                RaisePropertyChanged(() => MessageText);
            }
        }

        /// <summary>
        /// OKボタン表示制御プロパティ
        /// </summary>
        public Visibility VisibilityOKButton
        {
            get
            {
                return visibilityOKButton;
            }
            set
            {
                visibilityOKButton = value;
                RaisePropertyChanged("VisibilityOKButton");
            }
        }
        /// <summary>
        /// キャンセルボタン表示制御プロパティ
        /// </summary>
        public Visibility VisibilityCancelButton
        {
            get
            {
                return visibilityCancelButton;
            }
            set
            {
                visibilityCancelButton = value;
                RaisePropertyChanged("VisibilityCancelButton");
            }
        }
        /// <summary>
        /// 「はい」ボタン表示制御プロパティ
        /// </summary>
        public Visibility VisibilityYesButton
        {
            get
            {
                return visibilityYesButton;
            }
            set
            {
                visibilityYesButton = value;
                RaisePropertyChanged("VisibilityYesButton");
            }
        }
        /// <summary>
        /// 「いいえ」ボタン表示制御プロパティ
        /// </summary>
        public Visibility VisibilityNoButton
        {
            get
            {
                return visibilityNoButton;
            }
            set
            {
                visibilityNoButton = value;
                RaisePropertyChanged("VisibilityNoButton");
            }
        }
        /// <summary>
        /// 「閉じる」ボタン表示制御プロパティ
        /// </summary>
        public Visibility VisibilityCloseButton
        {
            get
            {
                return visibilityCloseButton;
            }
            set
            {
                visibilityCloseButton = value;
                RaisePropertyChanged("VisibilityCloseButton");
            }
        }
        public ViewModelCommand LinkCommand
        {
            get
            {
                if (linkCommand == null)
                {
                    // Opening the link neither closes the dialog nor calls CallBack, and it is not
                    // gated by isProcessing.
                    linkCommand = new ViewModelCommand(OpenLink);
                }
                return linkCommand;
            }
        }
        public ViewModelCommand CheckBoxOkCommand
        {
            get
            {
                if (checkBoxOkCommand == null)
                {
                    checkBoxOkCommand = new ViewModelCommand(CheckBoxOk);
                }
                return checkBoxOkCommand;
            }
        }

        public Visibility VisibilityLink
        {
            get
            {
                return visibilityLink;
            }
            set
            {
                visibilityLink = value;
                RaisePropertyChanged("VisibilityLink");
            }
        }

        public Visibility VisibilityCheckBox
        {
            get
            {
                return visibilityCheckBox;
            }
            set
            {
                visibilityCheckBox = value;
                RaisePropertyChanged("VisibilityCheckBox");
            }
        }

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                this.isChecked = value;
                // CheckBoxOk reads this value at the moment the confirm button is pressed.
                RaisePropertyChanged("IsChecked");
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// ボタン制御
        /// </summary>
        /// <param name="button"></param>
        public void ButtonVisibility(DialogButtonType button)
        {
            // Each case assigns all seven visibility properties, so a later call fully replaces an
            // earlier layout; the default case changes nothing, and since default(Visibility) is
            // Visible, a fresh instance shows everything until this runs.
            switch (button)
            {
                // OK
                case DialogButtonType.OK:
                    VisibilityOKButton = Visibility.Visible;
                    VisibilityCancelButton = Visibility.Collapsed;
                    VisibilityYesButton = Visibility.Collapsed;
                    VisibilityNoButton = Visibility.Collapsed;
                    VisibilityCloseButton = Visibility.Collapsed;
                    VisibilityLink = Visibility.Collapsed;
                    VisibilityCheckBox = Visibility.Collapsed;
                    break;

                // OK_CANCEL
                case DialogButtonType.OK_CANCEL:
                    VisibilityOKButton = Visibility.Visible;
                    VisibilityCancelButton = Visibility.Visible;
                    VisibilityYesButton = Visibility.Collapsed;
                    VisibilityNoButton = Visibility.Collapsed;
                    VisibilityCloseButton = Visibility.Collapsed;
                    VisibilityLink = Visibility.Collapsed;
                    VisibilityCheckBox = Visibility.Collapsed;
                    break;

                // YES_NO
                case DialogButtonType.YES_NO:
                // YesNoHelp falls through to the YES_NO layout, so only Yes and No are shown for
                // it.
                case DialogButtonType.YesNoHelp:
                    VisibilityOKButton = Visibility.Collapsed;
                    VisibilityCancelButton = Visibility.Collapsed;
                    VisibilityYesButton = Visibility.Visible;
                    VisibilityNoButton = Visibility.Visible;
                    VisibilityCloseButton = Visibility.Collapsed;
                    VisibilityLink = Visibility.Collapsed;
                    VisibilityCheckBox = Visibility.Collapsed;
                    break;

                // YES_NO_CANCEL
                case DialogButtonType.YES_NO_CANCEL:
                    VisibilityOKButton = Visibility.Collapsed;
                    VisibilityCancelButton = Visibility.Visible;
                    VisibilityYesButton = Visibility.Visible;
                    VisibilityNoButton = Visibility.Visible;
                    VisibilityCloseButton = Visibility.Collapsed;
                    VisibilityLink = Visibility.Collapsed;
                    VisibilityCheckBox = Visibility.Collapsed;
                    break;
                
                case DialogButtonType.CLOSE_HYPERLINK:
                    VisibilityOKButton = Visibility.Collapsed;
                    VisibilityCancelButton = Visibility.Collapsed;
                    VisibilityYesButton = Visibility.Collapsed;
                    VisibilityNoButton = Visibility.Collapsed;
                    VisibilityCloseButton = Visibility.Visible;
                    VisibilityLink = Visibility.Visible;
                    VisibilityCheckBox = Visibility.Collapsed;
                    // Caches the user configuration from the global store; the as-cast leaves the
                    // field null if the stored value is not an EntityUserConfig.
                    entityUserConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CLOOD_USER_CONFIG_ENTITY) as EntityUserConfig;
                    break;

                // The plain OK button is hidden here; this layout is answered through
                // CheckBoxOkCommand, which reports OK_CHECK_ON or OK_CHECK_NG.
                case DialogButtonType.OK_CHECKBOX:
                    VisibilityOKButton = Visibility.Collapsed;
                    VisibilityCancelButton = Visibility.Collapsed;
                    VisibilityYesButton = Visibility.Collapsed;
                    VisibilityNoButton = Visibility.Collapsed;
                    VisibilityCloseButton = Visibility.Collapsed;
                    VisibilityLink = Visibility.Collapsed;
                    VisibilityCheckBox = Visibility.Visible;
                    break;

                // ボタンなし：ダイアログを閉じる唯一の手段として、閉じる（×）ボタンのみ表示する
                case DialogButtonType.HideAllButton:
                    // Reuses the OK layout to collapse everything, then trades the OK button for
                    // Close.
                    ButtonVisibility(DialogButtonType.OK);
                    VisibilityOKButton = Visibility.Collapsed;
                    VisibilityCloseButton = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        //ボタンの可制御
        private bool CanButton()
        {
            // Shared can-execute for the five answer commands; false while ButtonClose is in
            // progress.
            return !this.isProcessing;
        }
        /// <summary>
        /// OKボタン押下
        /// </summary>
        public void OkButton()
        {
            // OK, Cancel, Yes, No and Close each map one-to-one to the matching DialogButtonEnum
            // value through ButtonClose.
            ButtonClose(DialogButtonEnum.OK);
        }
        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        public void CancelButton()
        {
            ButtonClose(DialogButtonEnum.CANCEL);
        }
        /// <summary>
        /// はいボタン押下
        /// </summary>
        public void YesButton()
        {
            ButtonClose(DialogButtonEnum.YES);
        }
        /// <summary>
        /// いいえボタン押下
        /// </summary>
        public void NoButton()
        {
            ButtonClose(DialogButtonEnum.NO);
        }
        /// <summary>
        /// 閉じるボタン押下
        /// </summary>
        public void CloseButton()
        {
            ButtonClose(DialogButtonEnum.CLOSE);
        }

        /// <summary>
        /// チェックボックス(OK)押下
        /// </summary>
        public void CheckBoxOk()
        {
            // チェックボックスの状態
            if (this.isChecked)
            {
                // IsChecked true reports OK_CHECK_ON and false reports OK_CHECK_NG; both go
                // through ButtonClose like the other answers.
                ButtonClose(DialogButtonEnum.OK_CHECK_ON);
            }
            else
            {
                ButtonClose(DialogButtonEnum.OK_CHECK_NG);
            }
        }

        /// <summary>
        /// メッセージテキストとダイアログ「×」ボタンのクリア
        /// </summary>
        /// <param name="buttonType"></param>
        private void ButtonClose(DialogButtonEnum buttonType)
        {
            try
            {
                // Set before the callback so CanButton disables the answer commands while the
                // caller handles the result.
                this.isProcessing = true;
                // The caller's handler runs first; if it throws, the message is not cleared and
                // the close notice is not posted, but the finally block still resets isProcessing.
                this.CallBack(buttonType);
                // Cleared only after the callback, so the handler can still read MessageText.
                this.MessageText = "";
                //テーブルフラグをfalseに戻す
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SHELFTABLE, "close");
            }
            finally
            {
                // Runs even when the callback throws, so the answer commands are not left
                // disabled.
                this.isProcessing = false;
            }
        }
        // キャビネット製品情報へジャンプする
        public void OpenLink()
        {
            try
            {
                // Opens the product information address held in the application resources through
                // the shell's default handler.
                Process.Start(_Application.Resource.Properties.Resource.UrlRk2SmartHP);

                CommonDialogViewModel.logger.Info("キャビネット製品情報ページ表示");
            }
            catch (Exception ex)
            {
                // The failure is logged with full details and the user is told through the common
                // dialog with message E00028 and a single OK button.
                CommonDialogViewModel.logger.Info("Uキャビネット製品情報ページ表示に失敗しました");
                LogUtility.OutputErrorVerboseLog(logger, ex);
                MDCommonDialog.ShowDialog("E00028", // キャビネット製品情報ページの表示に失敗しました。URLをご確認してください。
                  DialogButtonType.OK, (DialogButtonEnum result) =>
                  {
                      // The error dialog's callback only logs the acknowledgement.
                      CommonDialogViewModel.logger.Info("OP:OKボタン押下 [E00028]");
                  }, (string[])null);
            }
        }
    }
}
#endregion
