/*
 * Carries one CommunicationProxy message: its key, an optional string and an optional parameter.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;

    /// <summary>
    /// CommunicationProxy のメッセージ受信情報
    /// </summary>
    public class MessageReceiveEventArgs : EventArgs, IKeyedEventArgs
    {
        /// <summary>送信キー</summary>
        private Enum key;

        /// <summary>メッセージ文字列</summary>
        public string Message { get; internal set; }

        /// <summary>パラメータ</summary>
        public object Parameter { get; set; }

        /// <summary>
        /// The key is exposed only through the explicit implementation of the internal
        /// IKeyedEventArgs, so code outside this assembly cannot read it. KeyListener uses it to
        /// filter deliveries.
        /// </summary>
        Enum IKeyedEventArgs.Key
        {
            get { return this.key; }
        }

        internal static MessageReceiveEventArgs Create(Enum key, string message, object parameter)
        {
            return new MessageReceiveEventArgs { key = key, Message = message, Parameter = parameter };
        }
    }
}
