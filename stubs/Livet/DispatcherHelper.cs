// Stand-in for Livet 1.x (not served by NuGet): only the members Program calls.
using System;
using System.Windows.Threading;

namespace Livet
{
    /// <summary>Holds the UI dispatcher and runs work on it.</summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; set; }

        public static DispatcherOperation BeginInvoke(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            if (UIDispatcher == null)
                throw new InvalidOperationException("DispatcherHelper.UIDispatcher is not set.");
            return UIDispatcher.BeginInvoke(action);
        }
    }
}
