/*
 * Marks a public instance method that should receive CommunicationProxy messages for one key.
 * Construction scans a target for such methods and subscribes each of them through KeyListener.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;
    using _selmeTro.Common.Wpf.Utility;

    /// <summary>
    /// CommunicationProxy のメッセージを受け取るメソッドに付ける（void Method(object sender, MessageReceiveEventArgs e)）
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommunicationProxyAttribute : Attribute
    {
        /// <param name="key">キー（列挙値）</param>
        public CommunicationProxyAttribute(object key)
        {
            this.Key = key;
        }

        internal object Key { get; private set; }

        /// <summary>
        /// target の属性付きメソッドを登録する。解除は sweep.LeaveEventListener()
        /// </summary>
        public static void Construction(object target, EventSweep sweep)
        {
            var proxy = CommunicationProxy.Instance;
            // The event is subscribed by its name through EventSweep. The current Listeners
            // delegate lets registrations that already exist be skipped, so a second Construction
            // for the same target adds nothing. Without AllowMultiple, a method carries only one
            // key here.
            KeyListener<MessageReceiveEventArgs>.Construction<CommunicationProxyAttribute>(
                target, sweep, proxy, "MessageReceive", () => proxy.Listeners, a => a.Key);
        }
    }
}
