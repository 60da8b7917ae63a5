/*
 * Keeps the list of toast messages on screen in step with messages sent over CommunicationProxy.
 * The constructor hands this object and one EventSweep to the CommunicationProxy and
 * GlobalVariableManager attribute setups, which the attributed handlers below are marked for. The
 * post, remove and close handlers each change MessageViewModelList and then call
 * UpdateMessageList. That method writes the current resource keys, newest first, to the
 * TOASTPOPUP_MESSAGE_LIST global, which the main window reads to see whether a key is already
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using log4net;
using Livet;
using Common.Library;
using _selmeTro.Common.Wpf.Collections;
using _selmeTro.Common.Wpf.Manager;
using _Application.Resource.Properties;
using _selmeTro.Common.Wpf.Utility;

namespace Desktop.ViewModels.ToastPopup
{
    /// <summary>
    /// メッセージボックスのViewModel
    /// </summary>
    public class ToastPopupViewModel : Livet.ViewModel
    {
        #region フィールド群
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// イベントスイープ用のクラス
        /// </summary>
        private EventSweep esweep;

        /// <summary>
        /// メッセージリスト
        /// </summary>
        private CleanupObservableCollection<MessageViewModel> messageViewModelList;

        /// <summary>
        /// ToastPopupViewModelのコンストラクタ
        /// </summary>
        public ToastPopupViewModel()
        {
            // The EventSweep is created before both Construction calls, because each of them
            // receives it.
            this.esweep = new EventSweep();
            CommunicationProxyAttribute.Construction(this, this.esweep);
            GlobalVariableManagerAttribute.Construction(this, this.esweep);

            // The setter is private, so the collection object is replaced only here. Other code
            // changes the collection's contents instead.
            this.MessageViewModelList = new CleanupObservableCollection<MessageViewModel>();
        }

        /// <summary>
        /// メッセージリスト
        /// </summary>
        public CleanupObservableCollection<MessageViewModel> MessageViewModelList
        {
            get { return this.messageViewModelList; }
            private set
            {
                // Assigning the same instance raises no notification.
                if (this.messageViewModelList != value)
                {
                    this.messageViewModelList = value;
                    this.RaisePropertyChanged(() => this.MessageViewModelList);
                }
            }
        }

        #region 他コンテナのイベントを呼ぶメソッド群

        #region イベント呼び出しメソッド

        /// <summary>
        /// メッセージを通知する
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">メッセージ情報</param>
        [CommunicationProxyAttribute(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_POST)]
        public void MessagePostHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + ":CommunicationKeyEnum.TOASTPOPUP_MESSAGE_POST受信"); 
            // The parameter is expected to be a ToastPopupEntity. The as cast yields null for any
            // other type.
            ToastPopupEntity entity = e.Parameter as ToastPopupEntity;
            
            MessageViewModel messagevm = new MessageViewModel();

            // The text is the string property of the Resource class named by ResourceKey. It is
            // formatted with MessageParameter when that is present and then suffixed with the key
            // in brackets; for example, key W00022 with parameters ["50", "3"] fills the
            // placeholders and ends with "[W00022]".
            string resource = ReflectionUtility.GetProperty<string>(typeof(Resource), entity.ResourceKey);

            if (entity.MessageParameter != null)
            {
                resource = string.Format(resource, entity.MessageParameter);
            }

            messagevm.Message = resource + "[" + entity.ResourceKey + "]";

            // Term is copied only for auto-removing toasts. Other toasts keep the
            // MessageViewModel's default Term.
            if (entity.IsAutoRemove)
            {
                messagevm.Term = entity.Term;
            }

            if (entity.IsCloseButton)
            {
                messagevm.Close = Visibility.Visible;
            }
            else
            {
                // Hidden, unlike Collapsed, keeps the close button's space in the layout.
                messagevm.Close = Visibility.Hidden;
            }

            messagevm.ResourceKey = entity.ResourceKey;
            messagevm.IsAutoRemove = entity.IsAutoRemove;

            // New toasts go to index 0, so both this list and the stored key list run newest
            // first.
            this.MessageViewModelList.Insert(0, messagevm);

            // 変更したメッセージリストをグローバル変数に格納する
            UpdateMessageList();
        }

        /// <summary>
        /// メッセージを削除する
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">メッセージ情報</param>
        [CommunicationProxyAttribute(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_REMOVE)]
        public void MessageRemoveHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + ":CommunicationKeyEnum.TOASTPOPUP_MESSAGE_REMOVE受信");

            // The key comes from e.Message, not e.Parameter, which matches the callers that post a
            // bare key string for removal.
            string resourceKey = e.Message;

            if (this.MessageViewModelList.Count <= 0)
            {
                return;
            }

            // Only the first toast with a matching key is removed. The break also ends the
            // enumeration right after the collection changes, since continuing it would throw.
            foreach (MessageViewModel tvm in this.MessageViewModelList)
            {
                if (tvm.ResourceKey == resourceKey)
                {
                    this.MessageViewModelList.Remove(tvm);
                    break;
                }
            }
            // 変更したメッセージリストをグローバル変数に格納する
            UpdateMessageList();
        }

        /// <summary>
        /// メッセージを削除する
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">メッセージ情報</param>
        [CommunicationProxyAttribute(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_CLOSE)]
        public void MessageCloseHandler(object sender, MessageReceiveEventArgs e)
        {
            logger.Info(this.ToString() + ":CommunicationKeyEnum.TOASTPOPUP_MESSAGE_CLOSE受信");

            // Removes the exact MessageViewModel passed as the parameter. A null or unknown object
            // leaves the list unchanged.
            this.MessageViewModelList.Remove(e.Parameter as MessageViewModel);
            // 変更したメッセージリストをグローバル変数に格納する
            UpdateMessageList();
        }

        #region イベント呼び出しメソッド
        /// <summary>
        /// Toastメッセージリストの変更を受け取る
        /// </summary>
        /// <param name="sender">送信オブジェクト</param>
        /// <param name="e">通信情報</param>
        [GlobalVariableManagerAttribute(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST)]
        public void ChangeToastPopupMessageListHandler(object sender, PropertyChangeEventArgs e)
        {
            logger.Info(this.ToString() + ":CommunicationKeyEnum.TOASTPOPUP_MESSAGE_LIST受信");

            List<string> messageList = GlobalVariableManager.Instance.GetValue<List<string>>(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST);
        }
        #endregion

        /// <summary>
        /// Toastメッセージリストをグローバル変数に格納する
        /// </summary>
        private void UpdateMessageList()
        {
            // A new List is stored on every call instead of the old one being edited, so the
            // global gets a fresh reference each time.
            List<string> messageList = new List<string>();

            foreach (MessageViewModel tvm in this.MessageViewModelList)
            {
                messageList.Add(tvm.ResourceKey);
            }
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST, messageList);
        }
        #endregion

        #endregion
    }

}
