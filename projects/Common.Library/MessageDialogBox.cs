using _selmeTro.Common.Wpf.Manager;

namespace Common.Library
{
    /// <summary>
    /// 汎用ダイアログクラス
    /// このクラスから汎用ダイアログを開く
    /// </summary>
    public class MDCommonDialog
    {
        /// <summary>
        /// OpenDialog fills only MessageText. ShowDialog and ShowWindowsDialog fill MessageKey and
        /// MessageParameter instead. The fields that are not filled stay null.
        /// </summary>
        public class DialogInfo
        {
            /// <summary>
            /// ダイアログの結果を受けとる
            /// </summary>
            public System.Action<DialogButtonEnum> CallBack { get; set; }

            /// <summary>
            /// ダイアログメッセッージ本文
            /// </summary>
            public string MessageText { get; set; }

            /// <summary>
            /// ダイアログの種類
            /// </summary>
            public DialogButtonType Button { get; set; }

            // リソースから文面取得方式
            /// <summary>
            /// メッセージ本文取得キー
            /// </summary>
            public string MessageKey { get; set; }

            // 通知文字列
            public string[] MessageParameter { get; set; }
        
        }

        /// <summary>
        /// ダイアログボタンタイプ
        /// </summary>
        public enum DialogButtonType
        {
            /// <summary>
            /// OK
            /// </summary>
            OK,

            /// <summary>
            /// OK / CANCEL
            /// </summary>
            OKCancel,

            /// <summary>
            /// YES / NO
            /// </summary>
            YesNo,

            /// <summary>
            /// YES / NO / CANCEL
            /// </summary>
            YesNoCancel,

            /// <summary>
            /// CLOSE
            /// </summary>
            Close,

            /// <summary>
            /// チェックボックス
            /// </summary>
            CheckBox,

            /// <summary>
            /// YES / NO / HELP
            /// </summary>
            YesNoHelp,

            /// <summary>
            /// ボタンなし
            /// </summary>
            HideAllButton,

            // 他の呼び出し側が別の綴りで使う同じボタン構成
            Ok = OK,
            /// <summary>
            /// These aliases share the value of their target, so a receiver cannot tell them apart.
            /// Yes, for example, is OK and gives a single-button dialog, not YesNo.
            /// </summary>
            DBT_Ok = OK,
            OKOnly = OK,
            Yes = OK,
            OK_CANCEL = OKCancel,
            OK__CANCEL = OKCancel,
            OkCancle = OKCancel,
            OPEN_CANCEL = OKCancel,
            YES_NO = YesNo,
            YES_NO_CANCEL = YesNoCancel,
            CLOSE_HYPERLINK = Close,
            OK_CHECKBOX = CheckBox
        };


        /// <summary>
        /// ダイアログオープン要求
        /// </summary>
        /// <param name="messageText">メッセージ本文</param>
        /// <param name="button">表示するボタンの種類</param>
        /// <param name="callback">ダイアログの結果を受けとる</param>
        public static void OpenDialog(string messageText, DialogButtonType button, System.Action<DialogButtonEnum> callback)
        {
            // The method only posts a request and returns nothing. The dialog's result reaches the
            // caller only through callback.
            DialogInfo info = new DialogInfo();
            info.CallBack = callback;
            info.MessageText = messageText;
            info.Button = button;
            // The text "opentext" tells the receiver to show MessageText as given rather than
            // looking up a resource key.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.COMMOM_DIALOG, "opentext", info);
        }

        // リソースから文面取得方式
        /// <summary>
        /// ダイアログオープン要求
        /// </summary>
        /// <param name="messageKey">メッセージ本文取得キー</param>
        /// <param name="button">表示するボタンの種類</param>
        /// <param name="callback">ダイアログの結果を受けとる</param>
        public static void ShowDialog(string messageKey, DialogButtonType button, System.Action<DialogButtonEnum> callback, params string[] messageParameter)
        {
            // MessageParameter is an empty array when no parameters are passed. It is null only if
            // the caller passes null explicitly.
            DialogInfo info = new DialogInfo();
            info.CallBack = callback;
            info.Button = button;
            info.MessageKey = messageKey;
            info.MessageParameter = messageParameter;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.COMMOM_DIALOG, "open", info);
        }

        // リソースから文面取得方式

        /// <summary>
        ///  WindowsコントロールスタイルのダイアログOpen
        /// （ダイアログの背後（非アクティブ）領域にある操作はすべて封殺される）
        /// </summary>
        /// <param name="messageKey">メッセージ本文取得キー</param>
        /// <param name="button">表示するボタンの種類</param>
        /// <param name="callback">ダイアログの結果を受けとる</param>
        /// <param name="messageParameter">メッセージ本文の内部パラメ－タ</param>
        public static void ShowWindowsDialog(string messageKey, DialogButtonType button, System.Action<DialogButtonEnum> callback, params string[] messageParameter)
        {
            // This matches ShowDialog except for the "window" text, which selects the
            // Windows-control-style dialog.
            DialogInfo info = new DialogInfo();
            info.CallBack = callback;
            info.Button = button;
            info.MessageKey = messageKey;
            info.MessageParameter = messageParameter;
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.COMMOM_DIALOG, "window", info);
        }

    }
}
