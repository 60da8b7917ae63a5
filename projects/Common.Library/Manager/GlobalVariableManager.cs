/*
 * A process-wide singleton store of values keyed by enum, guarded by a lock on the values
 * dictionary. SetValue replaces a value and raises PropertyChange for its key. If the new value is
 * an INotifyPropertyEntity, the manager also subscribes to its PropertyChanged and forwards each
 * property change as a PropertyChange for the same key, after unsubscribing from the previous
 * value's entity. Listeners are KeyListener wrappers registered by
 * GlobalVariableManagerAttribute.Construction. Events are raised outside the lock, on the thread
 * that made the change.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// アプリケーション全体で共有する値を列挙値のキーで保持し、変更を通知する
    /// </summary>
    public class GlobalVariableManager
    {
        private static readonly GlobalVariableManager instance = new GlobalVariableManager();

        /// <summary>値（キーは型と値で比較するため、別の列挙型の同じ数値は別のキー）</summary>
        private readonly Dictionary<Enum, object> values = new Dictionary<Enum, object>();

        /// <summary>格納中のエンティティの変更通知ハンドラ</summary>
        private readonly Dictionary<Enum, PropertyChangedEventHandler> entityHandlers = new Dictionary<Enum, PropertyChangedEventHandler>();

        /// <summary>[GlobalVariableManager(key)] のメソッドへの通知（GlobalVariableManagerAttribute.Construction が登録する）</summary>
        internal event EventHandler<PropertyChangeEventArgs> PropertyChange;

        private GlobalVariableManager()
        {
        }

        /// <summary>唯一のインスタンス</summary>
        public static GlobalVariableManager Instance
        {
            get { return instance; }
        }

        /// <summary>現在の通知先</summary>
        internal Delegate Listeners
        {
            get { return this.PropertyChange; }
        }

        /// <summary>
        /// キーが登録済みかどうか
        /// </summary>
        public bool ContainsKey(Enum key)
        {
            lock (this.values)
            {
                return this.values.ContainsKey(key);
            }
        }

        /// <summary>
        /// 値を取得する（未登録のキーは null）
        /// </summary>
        public object GetValue(Enum key)
        {
            object value;
            lock (this.values)
            {
                this.values.TryGetValue(key, out value);
            }
            return value;
        }

        /// <summary>
        /// 値を型指定で取得する（未登録のキーは既定値）
        /// </summary>
        public T GetValue<T>(Enum key)
        {
            object value = this.GetValue(key);
            // A missing key and a stored null both give default(T). A stored value of another type
            // makes the cast throw InvalidCastException.
            return value == null ? default(T) : (T)value;
        }

        /// <summary>
        /// 値を設定し、キーの変更通知を行う。値が INotifyPropertyEntity ならそのプロパティ変更も通知する
        /// </summary>
        public void SetValue(Enum key, object value)
        {
            INotifyPropertyChanged oldEntity;
            PropertyChangedEventHandler oldHandler;
            PropertyChangedEventHandler newHandler = null;
            // Reading the old value and handler and storing the new ones happen under one lock, so
            // concurrent SetValue calls each pair an old value with its own handler.
            lock (this.values)
            {
                object old;
                this.values.TryGetValue(key, out old);
                oldEntity = old as INotifyPropertyEntity;
                this.entityHandlers.TryGetValue(key, out oldHandler);
                // The old handler leaves the map even when the new value is not an entity, so a
                // key never keeps a handler for a value it no longer holds.
                this.entityHandlers.Remove(key);

                this.values[key] = value;
                if (value is INotifyPropertyEntity)
                {
                    // The closure captures the key and the value. For example, after setting key K
                    // to entity E, a change to E.Name raises PropertyChange with key K, Latest E,
                    // Parent E and the name "Name".
                    newHandler = (sender, e) => this.OnPropertyChange(new PropertyChangeEventArgs(key, value, sender, e.PropertyName));
                    this.entityHandlers[key] = newHandler;
                }
            }

            // Storing the same entity again under the same key removes the old handler before
            // adding the new one, so its changes are never forwarded twice.
            if (oldEntity != null && oldHandler != null)
            {
                oldEntity.PropertyChanged -= oldHandler;
            }
            if (newHandler != null)
            {
                ((INotifyPropertyChanged)value).PropertyChanged += newHandler;
            }

            // Raised on every SetValue, even when the value has not changed. The property name is
            // null, so IsCheckProperty is false for this notification, and Parent is the value
            // itself.
            this.OnPropertyChange(new PropertyChangeEventArgs(key, value, value, null));
        }

        private void OnPropertyChange(PropertyChangeEventArgs e)
        {
            var handler = this.PropertyChange;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
