// Stand-in for Microsoft.Expression.Interactions (Blend SDK, not served by NuGet): only the members Program calls.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>Calls the public method MethodName of TargetObject, as M() or M(sender, eventArgs), when its trigger fires.</summary>
    public class CallMethodAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register("TargetObject", typeof(object), typeof(CallMethodAction), new PropertyMetadata(null));

        public object TargetObject
        {
            get { return GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }

        public string MethodName { get; set; }

        protected override void Invoke(object parameter)
        {
            var target = TargetObject;
            // A null TargetObject makes this stub do nothing; Blend's action then calls the method
            // on the associated object instead.
            if (target == null)
                return;
            foreach (var method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var parameters = method.GetParameters();
                if (method.Name != MethodName)
                    continue;
                if (parameters.Length == 0)
                    method.Invoke(target, null);
                else if (parameters.Length == 2 && parameters[1].ParameterType.IsInstanceOfType(parameter))
                    method.Invoke(target, new object[] { AssociatedObject, parameter });
                else
                    continue;
                return;
            }
        }
    }
}
