/*
 * View model for a dialog that edits a material's title. It holds the dialog's open flag, the id
 * of the material being edited, the dialog's screen position, and the bound title text with its
 * length limit. The OK and Cancel commands each post a message keyed by the dialog's message key,
 * carrying the material id, to the sync master through CommunicationProxy. Each then clears the
 * editing flag. Changing the title re-evaluates the OK command, so OK is enabled only while the
 * title is non-empty.
 */
using System;
using _selmeTro.Common.Wpf.Manager;
using Common.Library;
using Common.Library.Mvvm;
using Livet.Commands;
using log4net;
using _selmeTro.Common.Library;
using System.Reflection;


namespace Desktop.ViewModels.EditMaterialInfo
{
    /// <summary>
    /// 素材タイトル編集ビューモデル
    /// </summary>
    public class EditMaterialInfoViewModel : ViewModelBase
    {
        //画面の共通メッセージを通知するためのメッセージキー
        internal string constMessageDialogOk = "editMaterialInfoDialogOk";
        /// <summary>
        /// Used as the message name when the dialog is cancelled, including by ForceEditCancel
        /// called from outside the dialog.
        /// </summary>
        internal string constMessageDialogCancel = "editMaterialInfoDialogCancel";


        #region 編集中情報管理プロパティ

        /// <summary>
        /// 編集中の情報有無
        /// </summary>
        public bool IsEdittingMaterialInfo
        {
            get
            {
                return isEdittingMaterialInfo;
            }
            set
            {
                if (isEdittingMaterialInfo == value)
                    return;
                isEdittingMaterialInfo = value;
                // Notification fires only on a real change because of the early return, so
                // re-setting the same value raises nothing.
                RaisePropertyChanged(() => IsEdittingMaterialInfo);
            }
        }
        private bool isEdittingMaterialInfo = false;

        /// <summary>
        /// 編集中の素材情報
        /// </summary>
        public string EdittingMaterialInfoId
        {
            get
            {
                return edittingMaterialInfoId;
            }
            set
            {
                if (edittingMaterialInfoId == value)
                    return;
                // Unlike the neighbouring properties, no change notification is raised. The value
                // matters only when OK or Cancel posts it.
                edittingMaterialInfoId = value;
            }
        }
        /// <summary>
        /// Starts as an empty string, so a command run before an id is assigned posts "" as the id.
        /// </summary>
        private string edittingMaterialInfoId = "";

        /// <summary>
        /// 素材タイトル編集ダイアログの左座標
        /// </summary>
        public double EditMaterialInfoDialog_X
        {
            get
            {
                return editMaterialInfoDialog_X;
            }
            set
            {
                if (editMaterialInfoDialog_X == value)
                    return;
                editMaterialInfoDialog_X = value;
                RaisePropertyChanged(() => EditMaterialInfoDialog_X);
            }
        }
        private double editMaterialInfoDialog_X;

        /// <summary>
        /// 素材タイトル編集ダイアログの上座標
        /// </summary>
        public double EditMaterialInfoDialog_Y
        {
            get
            {
                return editMaterialInfoDialog_Y;
            }
            set
            {
                if (editMaterialInfoDialog_Y == value)
                    return;
                editMaterialInfoDialog_Y = value;
                RaisePropertyChanged(() => EditMaterialInfoDialog_Y);
            }
        }
        private double editMaterialInfoDialog_Y;

        #endregion

        #region データバインディングプロパティ

        /// <summary>
        /// 編集中の素材名
        /// </summary>
        public string EditedMaterialInfoTitleName
        {
            get
            {
                return editedMaterialInfoTitleName;
            }
            set
            {
                if (editedMaterialInfoTitleName == value) return;
                editedMaterialInfoTitleName = value;
                RaisePropertyChanged(() => EditedMaterialInfoTitleName);
                // Reading EditMaterialInfoOkCommand here creates the command if it is null, for
                // example after ForceEditCancel cleared it. The OK button's enabled state then
                // follows CanEditOk.
                EditMaterialInfoOkCommand.RaiseCanExecuteChanged();
            }
        }
        private string editedMaterialInfoTitleName;

        /// <summary>
        /// 素材タイトル文字数上限
        /// </summary>
        public int MaterialInfoTitleNameMaxLength
        {
            get
            {
                return materialInfoTitleNameMaxLength;
            }
            set
            {
                if (materialInfoTitleNameMaxLength == value)
                    return;
                materialInfoTitleNameMaxLength = value;
            }
        }
        /// <summary>
        /// Only a stored limit for binding; nothing in this class trims or rejects longer titles,
        /// and the setter raises no notification.
        /// </summary>
        private int materialInfoTitleNameMaxLength = 253;

        #endregion

        #region ボタンバインディングコマンド

        /// <summary>
        /// 編集Cancelコマンドのバインド先
        /// </summary>
        public ListenerCommand<Object> EditMaterialInfoCancelCommand
        {
            get
            {
                // Created on first access and reused afterwards; Cancel has no can-execute check,
                // so it is always enabled.
                if (editCancelCommand == null)
                {
                    editCancelCommand = new ListenerCommand<Object>(EditCancel);
                }
                return editCancelCommand;
            }
        }
        private ListenerCommand<object> editCancelCommand = null;

        /// <summary>
        /// 編集Cancelコマンドの処理
        /// </summary>
        private void EditCancel(object parameter)
        {
            logger.Info("OP:素材タイトル編集Cancelボタン押下");

            // The Cancel button and outside callers share this path, so both post the same
            // message.
            ForceEditCancel();

        }
        public void ForceEditCancel()
        {
            // The message goes out before the flag is cleared, so the receiver sees the id while
            // the dialog is still marked as editing.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.PresentationToSyncMaster, constMessageDialogCancel, EdittingMaterialInfoId);
            IsEdittingMaterialInfo = false;
            // The cached OK command is dropped. The next read of EditMaterialInfoOkCommand builds
            // a fresh instance.
            editOkCommand = null;
        }

        /// <summary>
        /// 編集Okコマンドのバインド先
        /// </summary>
        public ListenerCommand<Object> EditMaterialInfoOkCommand
        {
            get
            {
                if (editOkCommand == null)
                {
                    editOkCommand = new ListenerCommand<Object>(EditOk, CanEditOk);
                }
                return editOkCommand;
            }
        }
        private ListenerCommand<object> editOkCommand = null;

        /// <summary>
        /// 編集Okコマンドの有効チェック
        /// </summary>
        private Boolean CanEditOk()
        {
            // A null or empty title disables OK. A title of only spaces, such as " " with length
            // 1, still enables it.
            return EditedMaterialInfoTitleName != null && EditedMaterialInfoTitleName.Length > 0;
        }

        /// <summary>
        /// 編集Okコマンドの処理
        /// </summary>
        private void EditOk(object parameter)
        {
            logger.Info("OP:素材タイトル編集OKボタン押下");

            // Only the material id travels in the message; the edited title stays on this view
            // model in EditedMaterialInfoTitleName.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.PresentationToSyncMaster, constMessageDialogOk, EdittingMaterialInfoId);
            IsEdittingMaterialInfo = false;
        }

        #endregion

        #region ロガー

        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


    }
}
