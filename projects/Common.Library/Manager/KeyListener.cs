/*
 * Routes keyed notifications from a shared event to methods marked with an attribute. Construction
 * reflects over a target's public instance methods. For each matching attribute, it wraps the
 * method and its key in a KeyListener, whose Invoke forwards only events with an equal Key, and
 * subscribes Invoke through EventSweep so it can be removed later. Duplicates are detected by
 * inspecting the source event's current invocation list.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;
    using System.Linq;
    using System.Reflection;
    using _selmeTro.Common.Wpf.Utility;

    /// <summary>キーを持つ通知情報</summary>
    internal interface IKeyedEventArgs
    {
        Enum Key { get; }
    }

    /// <summary>
    /// 属性の付いたメソッドへ、キーが一致する通知だけを渡す
    /// </summary>
    internal sealed class KeyListener<TArgs> where TArgs : EventArgs, IKeyedEventArgs
    {
        private readonly object target;
        private readonly MethodInfo method;
        private readonly object key;
        private readonly Action<object, TArgs> handler;

        private KeyListener(object target, MethodInfo method, object key)
        {
            this.target = target;
            this.method = method;
            this.key = key;
            // The method is bound once here. CreateDelegate throws ArgumentException when a marked
            // method cannot be bound as Action<object, TArgs>, so a wrongly declared method fails
            // during Construction.
            this.handler = (Action<object, TArgs>)Delegate.CreateDelegate(typeof(Action<object, TArgs>), target, method);
        }

        private void Invoke(object sender, TArgs e)
        {
            // 列挙値の比較は型と値の両方（別の列挙型の同じ数値は一致しない）
            if (Equals(this.key, e.Key))
            {
                this.handler(sender, e);
            }
        }

        /// <summary>
        /// target の実行時の型（継承メソッドを含む）で属性の付いたメソッドを、sweep を通して source のイベントに登録する。
        /// 登録済みの (target, メソッド, キー) は再登録しない
        /// </summary>
        internal static void Construction<TAttribute>(object target, EventSweep sweep, object source, string eventName, Func<Delegate> current, Func<TAttribute, object> keyOf)
            where TAttribute : Attribute
        {
            // Only public instance methods are scanned, so a non-public method carrying the
            // attribute is never registered.
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (TAttribute attribute in method.GetCustomAttributes(typeof(TAttribute), true))
                {
                    object key = keyOf(attribute);
                    // The invocation list is read again for each attribute, so wrappers added
                    // earlier in the same call also count.
                    Delegate entried = current();
                    // A duplicate needs the same target object by reference, the same method
                    // handle and an equal key. Calling Construction twice for one object adds
                    // nothing the second time, while another instance of the same class gets its
                    // own wrappers.
                    if (entried != null && entried.GetInvocationList().Select(d => d.Target as KeyListener<TArgs>).Any(
                        l => l != null && ReferenceEquals(l.target, target) && l.method.MethodHandle == method.MethodHandle && Equals(l.key, key)))
                    {
                        continue;
                    }

                    var listener = new KeyListener<TArgs>(target, method, key);
                    // EventSweep adds the handler by reflection and records it, so its
                    // LeaveEventListener removes exactly these wrappers.
                    sweep.EntryEventListener(source, eventName, new EventHandler<TArgs>(listener.Invoke));
                }
            }
        }
    }
}
