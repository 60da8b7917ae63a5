using System;
using System.Collections.Generic;
using System.Threading;
using Common.Library;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Xunit;

// The program's message bus, global store and communication client are process-wide singletons:
// the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    internal static class TestDispatcher
    {
        /// <summary>Pumps this thread's dispatcher (the program's DisplayUtility.UpdateView) until the condition holds (at most 10 seconds).</summary>
        internal static void RunUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            // On timeout it returns quietly; the caller must check the condition itself.
            while (!condition() && DateTime.UtcNow < deadline)
            {
                DisplayUtility.UpdateView();
                // A short sleep keeps the loop from spinning between pumps.
                Thread.Sleep(5);
            }
        }
    }

    /// <summary>Receives the common dialog requests (MDCommonDialog) posted on the bus; other tests may post some too.</summary>
    public class DialogRecorder
    {
        /// <summary>
        /// Tests filter this list, since other tests' requests may also arrive.
        /// </summary>
        public readonly List<MessageReceiveEventArgs> Received = new List<MessageReceiveEventArgs>();

        public DialogRecorder(EventSweep sweep)
        {
            // Hooks the attributed handler below to the bus; the sweep is what detaches it later.
            CommunicationProxyAttribute.Construction(this, sweep);
        }

        [CommunicationProxy(CommunicationKeyEnum.COMMOM_DIALOG)]
        public void DialogHandler(object sender, MessageReceiveEventArgs e) => Received.Add(e);
    }
}
