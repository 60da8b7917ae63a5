/*
 * Receivers are built with an EventSweep, and their constructors wire attributed methods to the
 * global store and to the message bus. Each test then sets values or posts messages and asserts
 * what each handler list recorded. Tests that wire handlers call LeaveEventListener on their
 * sweep, so later changes to the shared singletons stop reaching that receiver. Timer-driven tests
 * pump TestDispatcher.RunUntil until a condition holds. The closing test checks that a watched
 * ObservableCollection initializes the item written by index and uninitializes the one it
 * replaces.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Common.Library;
using _pelreFen.Common.Library.Mvvm;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The program's own framework (Common.Library): the global store and the message bus with their
    /// attribute-wired handlers, the event sweep, the executors and the delay timer.
    /// </summary>
    public class FrameworkTests
    {
        /// <summary>Another key enum starting at 0 like FacebookCommunicationKeyEnum, with the same number as the posted key.</summary>
        private enum OtherKeyEnum
        {
            /// <summary>
            /// Same underlying number as the posted key, so delivery must be decided by enum type
            /// rather than by number.
            /// </summary>
            SameNumber = (int)CommunicationKeyEnum.TOASTPOPUP_MESSAGE_POST,
        }

        /// <summary>A view model wiring its handlers in its constructor, as ToastPopupViewModel does.</summary>
        public class Receiver
        {
            public readonly List<PropertyChangeEventArgs> Changes = new List<PropertyChangeEventArgs>();
            public readonly List<MessageReceiveEventArgs> Messages = new List<MessageReceiveEventArgs>();
            public readonly List<MessageReceiveEventArgs> OtherMessages = new List<MessageReceiveEventArgs>();

            public Receiver(EventSweep sweep)
            {
                // Both calls register this object's attributed methods with the sweep, which can
                // later detach them all at once.
                GlobalVariableManagerAttribute.Construction(this, sweep);
                CommunicationProxyAttribute.Construction(this, sweep);
            }

            [GlobalVariableManager(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST)]
            public void MessageListHandler(object sender, PropertyChangeEventArgs e) => this.Changes.Add(e);

            [GlobalVariableManager(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR)]
            public void BusyCountdownIndicatorHandler(object sender, PropertyChangeEventArgs e) => this.Changes.Add(e);

            [CommunicationProxy(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_POST)]
            public void MessagePostHandler(object sender, MessageReceiveEventArgs e) => this.Messages.Add(e);

            [CommunicationProxy(OtherKeyEnum.SameNumber)]
            public void OtherHandler(object sender, MessageReceiveEventArgs e) => this.OtherMessages.Add(e);
        }

        /// <summary>A derived view model wiring again in its own constructor (as StackfileContainerViewModel and its base do).</summary>
        public class DerivedReceiver : Receiver
        {
            public DerivedReceiver(EventSweep sweep) : base(sweep)
            {
                // Wires the same handlers a second time;
                // PostedMessageReachesOnlyTheHandlerOfItsEnumOnce relies on this to check that a
                // message still arrives once.
                CommunicationProxyAttribute.Construction(this, sweep);
            }
        }

        [Fact]
        public void StoredValueReachesItsChangeHandler()
        {
            var sweep = new EventSweep();
            var receiver = new Receiver(sweep);
            var list = new List<string> { "W00022" };

            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST, list);
            // Detaches the receiver so values set by other tests on the shared store no longer
            // reach it.
            sweep.LeaveEventListener();

            Assert.True(GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST));
            Assert.Same(list, GlobalVariableManager.Instance.GetValue<List<string>>(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST));
            // Filtering on this list keeps notices from other values out of the count.
            var change = Assert.Single(receiver.Changes, c => c.Latest == list);
            Assert.Equal(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST, change.Key);
        }

        [Fact]
        public void StoredEntityPropertyChangeReachesItsHandlerUntilReplaced()
        {
            var sweep = new EventSweep();
            var receiver = new Receiver(sweep);
            var entity = new BusyCountdownIndicatorEntity();
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.BUSY_INDICATOR, entity);
            // Drops notices produced while storing, so only the property change below is counted.
            receiver.Changes.Clear();

            entity.CountdownIndicatorValue = 3;

            var change = Assert.Single(receiver.Changes, c => c.Parent == entity);
            // IsCheckProperty tells which entity property raised the notice.
            Assert.True(change.IsCheckProperty(() => entity.CountdownIndicatorValue));
            Assert.False(change.IsCheckProperty(() => entity.IsBusyCountdownIndicator));

            // Once a new entity is stored under the watched key, the old entity's changes must no
            // longer add a notice, so the count stays one.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.BUSY_COUNTDOWN_INDICATOR, new BusyCountdownIndicatorEntity());
            entity.IsBusyCountdownIndicator = true;
            sweep.LeaveEventListener();
            Assert.Single(receiver.Changes, c => c.Parent == entity);
        }

        [Fact]
        public void PostedMessageReachesOnlyTheHandlerOfItsEnumOnce()
        {
            var sweep = new EventSweep();
            var receiver = new DerivedReceiver(sweep);
            var toast = new object();
            var other = new object();

            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_POST, "W00022", toast);
            // Posted under the other enum, whose number matches the key posted just before it.
            CommunicationProxy.Instance.PostMessage(OtherKeyEnum.SameNumber, other);
            sweep.LeaveEventListener();

            var message = Assert.Single(receiver.Messages, m => m.Parameter == toast);
            Assert.Equal("W00022", message.Message);
            Assert.DoesNotContain(receiver.Messages, m => m.Parameter == other);
            Assert.Single(receiver.OtherMessages, m => m.Parameter == other);
            Assert.DoesNotContain(receiver.OtherMessages, m => m.Parameter == toast);
        }

        [Fact]
        public void NothingIsDeliveredAfterLeaveEventListener()
        {
            var sweep = new EventSweep();
            var receiver = new Receiver(sweep);
            var list = new List<string>();
            var toast = new object();

            // Detaching before acting means neither the stored value nor the posted message may be
            // recorded.
            sweep.LeaveEventListener();
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.TOASTPOPUP_MESSAGE_LIST, list);
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.TOASTPOPUP_MESSAGE_POST, toast);

            Assert.DoesNotContain(receiver.Changes, c => c.Latest == list);
            Assert.DoesNotContain(receiver.Messages, m => m.Parameter == toast);
        }

        [Fact]
        public void LoopExecutorRunsItemsInOrderThenCompletes()
        {
            var seen = new List<string>();
            CompleteEventArgs completed = null;
            var le = new LoopExecutor();
            // Each item is handed to the action through host.GetData, and DoComplete moves on to
            // the next one after a 1 ms delay.
            le.EntryAction(new List<string> { "a", "b", "c" }, host =>
                TimerUtility.DelayAction(1, () =>
                {
                    seen.Add((string)host.GetData());
                    host.DoComplete();
                }));
            le.Complete += (sender, e) => completed = e;

            le.Execution();
            // Pumps the dispatcher so the delayed callbacks and the Complete event can run.
            TestDispatcher.RunUntil(() => completed != null);

            Assert.Equal(new[] { "a", "b", "c" }, seen);
            Assert.False(completed.IsAbort);
        }

        [Fact]
        public void SerialExecutorStopsAtAnAbortedStep()
        {
            var seen = new List<int>();
            var error = new InvalidOperationException();
            CompleteEventArgs completed = null;
            var se = new SerialExecutor();
            se.Complete += (sender, e) => completed = e;
            se.EntryAction(new CommandExecutor(host => { seen.Add((int)host.GetData()); host.DoComplete(); }).SetData(1));
            // This step aborts with the given exception, so the third step never runs and Complete
            // reports IsAbort with that exception.
            se.EntryAction(new CommandExecutor(host => { seen.Add((int)host.GetData()); host.DoAbort(error); }).SetData(2));
            se.EntryAction(new CommandExecutor(host => { seen.Add((int)host.GetData()); host.DoComplete(); }).SetData(3));

            se.Execution();

            Assert.Equal(new[] { 1, 2 }, seen);
            Assert.True(completed.IsAbort);
            Assert.Same(error, completed.AbortException);
        }

        [Fact]
        public void DelayTimerRunsOnceAfterTheLastDelay()
        {
            int runs = 0;
            int runsWhileTyping = -1;
            int keystrokes = 0;
            var timer = new DelayTimer();
            // The work runs 200 ms after the most recent Delayed call.
            timer.EntryWork(200, () => runs++);
            // Calls Delayed every 20 ms, 25 times, so the 200 ms window keeps being pushed back
            // and runsWhileTyping should stay 0.
            TimerUtility.IntervalAction(20, () =>
            {
                timer.Delayed();
                runsWhileTyping = runs;
                return ++keystrokes < 25;
            });

            TestDispatcher.RunUntil(() => keystrokes == 25 && runs > 0);
            bool done = false;
            // Waits a further 400 ms after the first run to show no second run follows.
            TimerUtility.DelayAction(400, () => done = true);
            TestDispatcher.RunUntil(() => done);
            timer.Dispose();

            Assert.Equal(0, runsWhileTyping);
            Assert.Equal(1, runs);
        }

        /// <summary>A view model watching its list, as MainWindowViewModel watches MaterialWindowViewModelList.</summary>
        private class Watcher : Common.Library.Mvvm.ViewModelBase
        {
            public Watcher(ObservableCollection<Item> list, EventSweep sweep)
            {
                // Watches the list so items put into it are initialized and items removed from it
                // are cleaned up.
                CleanupConstruction(list, sweep);
            }
        }

        private class Item : ICleanup
        {
            public bool Initialized;
            public void Initialize() => Initialized = true;
            public void Uninitialize() => Initialized = false;
        }

        [Fact]
        public void WatchedListInitializesTheItemPutInByIndex_AndCleansUpTheOneItReplaces()
        {
            var list = new ObservableCollection<Item>();
            new Watcher(list, new EventSweep());
            var replaced = new Item();
            var replacing = new Item();
            list.Add(replaced);

            // Setting by index raises a Replace change, which should uninitialize the old item and
            // initialize the new one.
            list[0] = replacing;

            Assert.False(replaced.Initialized);
            Assert.True(replacing.Initialized);
        }
    }
}
