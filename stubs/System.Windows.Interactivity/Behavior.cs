// Stand-in for System.Windows.Interactivity (Blend SDK, not served by NuGet): only the members Program calls.
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>An object that can be attached to one DependencyObject.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>Base of behaviors, triggers and actions: attaches to one object of the associated type and hooks it in OnAttached, unhooks in OnDetaching.</summary>
    public abstract class AttachableObject : Animatable, IAttachedObject
    {
        private readonly Type associatedType;
        private readonly string kind;
        private DependencyObject associatedObject;

        internal AttachableObject(Type associatedType, string kind)
        {
            this.associatedType = associatedType;
            this.kind = kind;
        }

        protected DependencyObject AssociatedObject
        {
            get { return associatedObject; }
        }

        DependencyObject IAttachedObject.AssociatedObject
        {
            get { return associatedObject; }
        }

        /// <summary>What is attached and detached along with this object (a trigger's actions).</summary>
        internal virtual IAttachedObject Parts
        {
            get { return null; }
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == associatedObject)
                return;
            if (associatedObject != null)
                throw new InvalidOperationException("The " + kind + " is already attached to another object.");
            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The " + kind + " cannot be attached to " + dependencyObject.GetType().Name + ".");
            // Unlike the Blend SDK, this stub sets the object without
            // WritePreamble/WritePostscript and raises no AssociatedObjectChanged, so attaching
            // fires no Changed event.
            associatedObject = dependencyObject;
            Parts?.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            if (associatedObject == null)
                return;
            OnDetaching();
            associatedObject = null;
            Parts?.Detach();
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>Base of the behaviors.</summary>
    public abstract class Behavior : AttachableObject
    {
        internal Behavior(Type associatedType) : base(associatedType, "behavior") { }
    }

    /// <summary>A behavior for objects of type T.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
