/*
 * A process-wide singleton that broadcasts enum-keyed messages. PostMessage raises MessageReceive
 * synchronously on the caller's thread, and every subscriber receives every message. Filtering by
 * key happens in the KeyListener wrappers that CommunicationProxyAttribute.Construction
 * subscribes. With no subscribers, a post does nothing.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;

    /// <summary>
    /// プロセス内メッセージ通信。キー（列挙値）ごとに [CommunicationProxy(key)] のメソッドへ同期で配信する
    /// </summary>
    public class CommunicationProxy
    {
        private static readonly CommunicationProxy instance = new CommunicationProxy();

        /// <summary>[CommunicationProxy(key)] のメソッドへの配信（CommunicationProxyAttribute.Construction が登録する）</summary>
        internal event EventHandler<MessageReceiveEventArgs> MessageReceive;

        /// <summary>
        /// The private constructor makes Instance the only object, so every sender and listener
        /// share the same event.
        /// </summary>
        private CommunicationProxy()
        {
        }

        /// <summary>唯一のインスタンス</summary>
        public static CommunicationProxy Instance
        {
            get { return instance; }
        }

        /// <summary>現在の配信先</summary>
        internal Delegate Listeners
        {
            // Exposes the raw event delegate so that KeyListener.Construction can inspect its
            // invocation list for existing registrations.
            get { return this.MessageReceive; }
        }

        /// <summary>メッセージ送信</summary>
        public void PostMessage(Enum key)
        {
            // Each shorter overload forwards to the four-argument one, passing null for what it
            // omits.
            this.PostMessage(key, null, null);
        }

        /// <summary>メッセージ送信（文字列付）</summary>
        public void PostMessage(Enum key, string message)
        {
            this.PostMessage(key, message, null);
        }

        /// <summary>メッセージ送信（パラメータ付）</summary>
        public void PostMessage(Enum key, object parameter)
        {
            this.PostMessage(key, null, parameter);
        }

        /// <summary>メッセージ送信（文字列、パラメータ付）</summary>
        public void PostMessage(Enum key, string message, object parameter)
        {
            var handler = this.MessageReceive;
            if (handler != null)
            {
                handler(this, MessageReceiveEventArgs.Create(key, message, parameter));
            }
        }
    }
}
