/*
 * Describes one GlobalVariableManager change: the key, the value now stored, the object whose
 * property changed and, for entity property changes, the property name that IsCheckProperty
 * compares against.
 */
namespace _selmeTro.Common.Wpf.Manager
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// GlobalVariableManager の変更通知情報
    /// </summary>
    public class PropertyChangeEventArgs : EventArgs, IKeyedEventArgs
    {
        private readonly string propertyName;

        internal PropertyChangeEventArgs(Enum key, object latest, object parent, string propertyName)
        {
            this.Key = key;
            this.Latest = latest;
            this.Parent = parent;
            this.propertyName = propertyName;
        }

        /// <summary>変更のあったキー</summary>
        public Enum Key { get; private set; }

        /// <summary>キーに格納されている最新の値</summary>
        public object Latest { get; private set; }

        /// <summary>プロパティが変更されたエンティティ（値そのものの設定時は設定された値）</summary>
        public object Parent { get; private set; }

        /// <summary>
        /// 変更されたプロパティが指定のプロパティかどうか
        /// </summary>
        /// <param name="property">() => entity.Property</param>
        public bool IsCheckProperty<T>(Expression<Func<T>> property)
        {
            // The lambda body must be a member access. One conversion is unwrapped first, such as
            // the Convert node the compiler adds when a value-type property is written as
            // Func<object>.
            Expression body = property.Body;
            if (body is UnaryExpression)
            {
                body = ((UnaryExpression)body).Operand;
            }
            var member = body as MemberExpression;
            // Only the member name is compared, not its declaring type, so () => entity.Name
            // matches any change named "Name". Every check is false for value-level notifications,
            // whose name is null.
            return this.propertyName != null && member != null && member.Member.Name == this.propertyName;
        }
    }
}
