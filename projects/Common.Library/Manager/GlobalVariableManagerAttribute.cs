/*
 * Marks a public instance method that should be told about changes to a GlobalVariableManager key.
 * Construction finds such methods on a target and subscribes each of them through KeyListener.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;
    using _selmeTro.Common.Wpf.Utility;

    /// <summary>
    /// GlobalVariableManager のキーの変更通知を受け取るメソッドに付ける（void Method(object sender, PropertyChangeEventArgs e)）
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class GlobalVariableManagerAttribute : Attribute
    {
        /// <param name="key">キー（列挙値）</param>
        public GlobalVariableManagerAttribute(object key)
        {
            this.Key = key;
        }

        internal object Key { get; private set; }

        /// <summary>
        /// target の属性付きメソッドを登録する。解除は sweep.LeaveEventListener()
        /// </summary>
        public static void Construction(object target, EventSweep sweep)
        {
            var manager = GlobalVariableManager.Instance;
            // AllowMultiple lets one method carry several keys, and KeyListener then registers a
            // separate wrapper for each key. A (target, method, key) triple that is already
            // registered is skipped.
            KeyListener<PropertyChangeEventArgs>.Construction<GlobalVariableManagerAttribute>(
                target, sweep, manager, "PropertyChange", () => manager.Listeners, a => a.Key);
        }
    }
}
