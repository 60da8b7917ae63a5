/*
 * Holds the data a view layer needs to open or close a dialog. That data is an action plus either
 * a view model for a custom dialog or a message with button commands for a message dialog. Every
 * property has a private setter and is assigned only in constructors, so an instance does not
 * change once built. The MDCommonDialog constructors choose which command slots to fill from the
 * button set, and the slots left unset stay null.
 */
using System.Windows.Input;

namespace Common.Library
{
    /// <summary>
    /// ダイアログ表示を実施するうえで、必要なプロパティを定義したクラスです。
    /// </summary>
    public class MDDialog
    {
        /// <summary>ダイアログ表示・非表示アクションを定義する列挙型です。</summary>
        public enum DialogAction
        {
            Open,
            Close,
            /// <summary>
            /// CloseCancel has the same underlying value as Close, so code receiving the action
            /// cannot tell the two apart.
            /// </summary>
            CloseCancel = Close,
        }

        /// <summary>メッセージ通知用ダイアログで表示するボタンを定義した列挙型です。</summary>
        public enum DialogButtonType
        {
            /// <summary>OK</summary>
            OK,
            /// <summary>OK / Cancel</summary>
            OKCancel,
            /// <summary>Yes / No</summary>
            YesNo,
            /// <summary>Yes / No / Cancel</summary>
            YesNoCancel
        }

        /// <summary>
        /// Narrower button choice accepted by the MDCommonDialog constructor that takes two
        /// commands, which maps it onto DialogButtonType.OKCancel or DialogButtonType.YesNo.
        /// </summary>
        public enum DialogButton
        {
            /// <summary>OK / Cancel</summary>
            OKCancel,
            /// <summary>Yes / No</summary>
            YesNo
        }

        /// <summary>
        /// 画面ダイアログで表示したい場合に使用するクラスです。
        /// </summary>
        public class MDCustomDialog
        {
            /// <summary>
            /// ダイアログのActionをセットします。
            /// </summary>
            public DialogAction DialogAction { get; private set; }
            /// <summary>
            /// コミュニケーションを実施するViewModelです。
            /// </summary>
            public object DataContext { get; private set; }

            /// <summary>
            /// コンストラクタです。
            /// </summary>
            /// <param name="action">アクション種別</param>
            /// <param name="context">DataContext</param>
            public MDCustomDialog(DialogAction action, object context)
            {
                this.DialogAction = action;
                // The context is stored as given, with no null check, for the view to bind the
                // custom dialog to.
                this.DataContext = context;
            }
        }

        /// <summary>
        /// メッセージ通知用ダイアログで表示したい場合に使用するクラスです。
        /// </summary>
        public class MDCommonDialog
        {
            /// <summary>
            /// ダイアログのActionをセットします。
            /// </summary>
            public DialogAction DialogAction
            {
                get;
                private set;
            }

            /// <summary>
            /// ダイアログのButton種別をセットします。
            /// </summary>
            public DialogButtonType DialogButtonType
            {
                get;
                private set;
            }

            /// <summary>
            /// ダイアログに表示するメッセージ本文をセットします。
            /// </summary>
            public string Message
            {
                get;
                private set;
            }

            /// <summary>
            /// 上記DialogButtonTypeでOK、OK/Cancelを選択した場合の
            /// OKボタン押下時のコマンドをセットします。
            /// </summary>
            public ICommand OkCommand
            {
                get;
                private set;
            }

            /// <summary>
            /// 上記DialogButtonTypeでOK/Cancel、Yes/Noを選択した場合の
            /// Cancelボタン押下時のコマンドをセットします。
            /// </summary>
            public ICommand CancelCommand
            {
                get;
                private set;
            }

            /// <summary>
            /// 上記DialogButtonTypeでYes/No、Yes/No/Cancelを選択した場合の
            /// Yesボタン押下時のコマンドをセットします。
            /// </summary>
            public ICommand YesCommand
            {
                get;
                private set;
            }

            /// <summary>
            /// 上記DialogButtonTypeでYes/No、Yes/No/Cancelを選択した場合の
            /// Noボタン押下時のコマンドをセットします。
            /// </summary>
            public ICommand NoCommand
            {
                get;
                private set;
            }
            /// <summary>
            /// コンストラクタです。
            /// </summary>
            /// <param name="action">アクション種別</param>
            public MDCommonDialog(DialogAction action)
            {
                // Only the action is set: Message and all four commands stay null, and
                // DialogButtonType is left at its default value, OK.
                this.DialogAction = action;
            }

            /// <summary>
            /// コンストラクタです。表示するボタンはOKになります。
            /// </summary>
            /// <param name="action">アクション種別</param>
            /// <param name="message">表示するメッセージ</param>
            /// <param name="okcommand">OKボタン押下時のコマンド</param>
            public MDCommonDialog(DialogAction action, string message, ICommand okcommand)
            {
                this.DialogAction = action;
                this.DialogButtonType = DialogButtonType.OK;
                this.Message = message;
                // Cancel, Yes and No commands are left null for this button set.
                this.OkCommand = okcommand;
            }

            /// <summary>
            /// コンストラクタです。表示するボタンはOKCancel、YesNoのみになります。
            /// </summary>
            /// <param name="action">アクション種別</param>
            /// <param name="message">表示するメッセージ</param>
            /// <param name="okyesCommand">OK/Yesボタン押下時のコマンド</param>
            /// <param name="cancelnoCommand">Cancel/Noボタン押下時のコマンド</param>
            public MDCommonDialog(DialogAction action, string message, ICommand okyesCommand, ICommand cancelnoCommand, DialogButton button = DialogButton.OKCancel)
            {
                this.DialogAction = action;
                this.Message = message;

                // Any value other than OKCancel takes the Yes/No path. Example: button YesNo puts
                // okyesCommand into YesCommand and cancelnoCommand into NoCommand, leaving
                // OkCommand and CancelCommand null.
                if (button == DialogButton.OKCancel)
                {
                    this.DialogButtonType = DialogButtonType.OKCancel;
                    this.OkCommand = okyesCommand;
                    this.CancelCommand = cancelnoCommand;
                }
                else
                {
                    this.DialogButtonType = DialogButtonType.YesNo;
                    this.YesCommand = okyesCommand;
                    this.NoCommand = cancelnoCommand;
                }
            }

            /// <summary>
            /// コンストラクタです。表示するボタンはYesNoCancelになります。
            /// </summary>
            /// <param name="action">アクション種別</param>
            /// <param name="message">表示するメッセージ</param>
            /// <param name="yesCommand">Yesボタン押下時のコマンド</param>
            /// <param name="noCommand">Noボタン押下時のコマンド</param>
            /// <param name="cancelCommand">Cancelボタン押下時のコマンド</param>
            public MDCommonDialog(DialogAction action, string message,
                ICommand yesCommand, ICommand noCommand, ICommand cancelCommand)
            {
                this.DialogAction = action;
                // OkCommand is left null for this button set, so the view must use the Yes, No and
                // Cancel slots.
                this.DialogButtonType = DialogButtonType.YesNoCancel;
                this.Message = message;
                this.YesCommand = yesCommand;
                this.NoCommand = noCommand;
                this.CancelCommand = cancelCommand;
            }
        }
    }
}
