/*
 * Records event subscriptions so that an owner can undo all of them with one call. Ordinary CLR
 * events are added and removed by reflection, looking the event up by name on the target's runtime
 * type, non-public events included. Routed events go through UIElement.AddHandler and
 * RemoveHandler in a nested recorder that is created on first use. LeaveEventListener removes
 * everything recorded and empties both lists, so the same instance can be reused.
 */
namespace _selmeTro.Common.Wpf.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// 登録したイベントリスナーを記録し、まとめて解除する
    /// </summary>
    public class EventSweep
    {
        /// <summary>
        /// NonPublic lets internal or private events, such as MessageReceive and PropertyChange, be
        /// subscribed from outside their class.
        /// </summary>
        private const BindingFlags EventFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>通常イベントの登録情報</summary>
        private readonly List<EventParam> events = new List<EventParam>();

        /// <summary>RoutedEvent の登録情報（使うときに作る）</summary>
        private RoutedEventSweep routedEvents;

        /// <summary>
        /// イベントリスナーの登録
        /// </summary>
        /// <param name="target">イベントを持つオブジェクト</param>
        /// <param name="eventName">イベント名</param>
        /// <param name="handler">ハンドラ</param>
        public void EntryEventListener(object target, string eventName, Delegate handler)
        {
            // GetAddMethod(true) returns the adder even when it is not public. An unknown event
            // name makes GetEvent return null, so the call throws NullReferenceException before
            // anything is recorded.
            GetEvent(target, eventName).GetAddMethod(true).Invoke(target, new object[] { handler });
            // The entry is recorded only after the add has succeeded, so a subscription that
            // failed is never removed later.
            this.events.Add(new EventParam { Target = target, Type = eventName, Handler = handler });
        }

        /// <summary>
        /// RoutedEvent のリスナーの登録
        /// </summary>
        public void EntryEventListener(UIElement target, RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            if (this.routedEvents == null)
            {
                this.routedEvents = new RoutedEventSweep();
            }
            this.routedEvents.Entry(target, routedEvent, handler, handledEventsToo);
        }

        /// <summary>
        /// 登録したすべてのリスナーを解除する
        /// </summary>
        public void LeaveEventListener()
        {
            // The list is copied and cleared before any removal, so each recorded entry is removed
            // at most once.
            EventParam[] entried = this.events.ToArray();
            this.events.Clear();
            foreach (EventParam param in entried)
            {
                GetEvent(param.Target, param.Type).GetRemoveMethod(true).Invoke(param.Target, new object[] { param.Handler });
            }

            if (this.routedEvents != null)
            {
                this.routedEvents.Leave();
            }
        }

        private static EventInfo GetEvent(object target, string eventName)
        {
            return target.GetType().GetEvent(eventName, EventFlags);
        }

        /// <summary>
        /// RoutedEvent の記録（UI の型はここだけで扱う）
        /// </summary>
        private sealed class RoutedEventSweep
        {
            private readonly List<RoutedEventParam> events = new List<RoutedEventParam>();

            internal void Entry(UIElement target, RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
            {
                target.AddHandler(routedEvent, handler, handledEventsToo);
                this.events.Add(new RoutedEventParam { Target = target, Type = routedEvent, Handler = handler, HandledEventsToo = handledEventsToo });
            }

            internal void Leave()
            {
                foreach (RoutedEventParam param in this.events)
                {
                    // RemoveHandler matches on the routed event and the delegate, so the recorded
                    // delegate instance is what makes the removal work.
                    param.Target.RemoveHandler(param.Type, param.Handler);
                }
                this.events.Clear();
            }
        }
    }
}
