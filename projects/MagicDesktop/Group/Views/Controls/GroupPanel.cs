/*
 * Turns a press-and-hold on a group item into a drag request, and keeps the surrounding
 * ScrollViewer from bouncing at its ends. A mouse or touch press records the point and restarts a
 * 300 ms DispatcherTimer. Moving 10 units or more on either axis, or releasing, stops and drops
 * the timer. If the timer ticks, it picks the item whose container flagged IsDragItem, sets
 * CanDrag, turns off ScrollViewer panning and posts a FreeLayoutMode message for the device used.
 * A GroupDroppedNotification on the UI channel later restores vertical panning. Item additions and
 * removals subscribe and unsubscribe each item's EditMode event, which scrolls that item into
 * view.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;

using Common.Library;
using Common.Library.Controls;
using Group.ViewModels;

namespace Group.Views.Controls
{
    public class GroupPanel : MDListBox<GroupContainer>
    {
        private enum DeviceMode
        {
            Mouse,
            Touch,
        }

        private EventSweep esweep;
        private Point lastPointDown = new Point();
        private ScrollViewer scrollViewer;
        /// <summary>
        /// Non-null from a press until a release, a large move or the next press clears it; the
        /// tick stops the timer but leaves this field set.
        /// </summary>
        private DispatcherTimer freeLayoutTimer;
        /// <summary>
        /// Set by the most recent press; the tick uses it to choose between the mouse and touch
        /// FreeLayoutMode messages.
        /// </summary>
        private DeviceMode deviceMode;

        public GroupPanel()
        {
            this.IsManipulationEnabled = true;
            this.esweep = new EventSweep();

            CommunicationProxyAttribute.Construction(this, this.esweep);

            this.esweep.EntryEventListener(this, "Unloaded", new RoutedEventHandler(GroupContainer_Unloaded));
            this.esweep.EntryEventListener(this, "Loaded", new RoutedEventHandler(GroupContainer_Loaded));
            this.esweep.EntryEventListener(this, "Drop", new DragEventHandler(GroupContainer_Drop));

            this.esweep.EntryEventListener(this, "PreviewMouseDown", new MouseButtonEventHandler(GroupPanel_PreviewMouseLeftButtonDown));
            this.esweep.EntryEventListener(this, "PreviewMouseUp", new MouseButtonEventHandler(GroupPanel_PreviewMouseUp));
            this.esweep.EntryEventListener(this, "PreviewMouseMove", new MouseEventHandler(GroupPanel_MouseMove));

            this.esweep.EntryEventListener(this, "PreviewTouchDown", new EventHandler<TouchEventArgs>(GroupContainer_PreviewTouchDown));
            this.esweep.EntryEventListener(this, "PreviewTouchUp", new EventHandler<TouchEventArgs>(GroupContainer_PreviewTouchUp));
            this.esweep.EntryEventListener(this, "PreviewTouchMove", new EventHandler<TouchEventArgs>(GroupContainer_PreviewTouchMove));
        }

        [CommunicationProxy(CommunicationKeyEnum.ChannelKey_UI)]
        public void MessageReceive_GroupDroppedNotification(object sender, MessageReceiveEventArgs e)
        {
            // Undoes the PanningMode.None that the tick sets, giving back vertical touch scrolling
            // once a drop is announced.
            this.scrollViewer.PanningMode = PanningMode.VerticalOnly;
        }

        private void GroupContainer_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            this.deviceMode = DeviceMode.Touch;

            // The position is taken relative to this panel, the same frame PreviewTouchMove
            // measures against.
            this.lastPointDown = new Point(e.GetTouchPoint(this).Position.X, e.GetTouchPoint(this).Position.Y);

            // Any timer left from an earlier press is stopped and unhooked first, so only one tick
            // handler can be pending at a time.
            if (this.freeLayoutTimer != null)
            {
                this.freeLayoutTimer.Stop();
                this.freeLayoutTimer.Tick -= new EventHandler(this.FreeLayoutTimer_Tick);
                this.freeLayoutTimer = null;
            }
            this.freeLayoutTimer = new DispatcherTimer();
            // The tick fires 300 ms after the press unless a release or a large move cancels it
            // first.
            this.freeLayoutTimer.Interval = TimeSpan.FromMilliseconds(300);
            this.freeLayoutTimer.Tick += new EventHandler(this.FreeLayoutTimer_Tick);
            this.freeLayoutTimer.Start();
        }

        private void GroupContainer_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            // Restores vertical panning on every touch release, including a release that follows a
            // tick that disabled it.
            this.scrollViewer.PanningMode = PanningMode.VerticalOnly;

            if (this.freeLayoutTimer != null)
            {
                this.freeLayoutTimer.Stop();
                this.freeLayoutTimer.Tick -= new EventHandler(this.FreeLayoutTimer_Tick);
                this.freeLayoutTimer = null;
            }
        }

        private void GroupContainer_PreviewTouchMove(object sender, TouchEventArgs e)
        {
            if (this.freeLayoutTimer != null)
            {
                TouchPoint point = e.GetTouchPoint(this);

                // Worked case: a press at (100,100) keeps the timer for a move to (109.9,100) but
                // cancels it at (110,100), because the bounds are inclusive. Each axis is checked
                // on its own.
                double rang = 10;

                if (point.Position.X <= lastPointDown.X - rang ||
                    point.Position.X >= lastPointDown.X + rang ||
                    point.Position.Y <= lastPointDown.Y - rang ||
                    point.Position.Y >= lastPointDown.Y + rang)
                {
                    this.freeLayoutTimer.Stop();
                    this.freeLayoutTimer.Tick -= new EventHandler(this.FreeLayoutTimer_Tick);
                    this.freeLayoutTimer = null;
                }
            }
        }

        /// <summary>
        /// OnApplyTemplate also fetches this template child; it is read again here so the
        /// boundary-feedback handler can be attached through esweep.
        /// </summary>
        private void GroupContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // 取得外部ScrollViewer，屏蔽滚动条边界弹跳
            this.scrollViewer = this.GetTemplateChild("GroupScrollViewer") as ScrollViewer;

            if (this.scrollViewer != null)
            {
                this.esweep.EntryEventListener(this.scrollViewer, "ManipulationBoundaryFeedback", new EventHandler<ManipulationBoundaryFeedbackEventArgs>(ScrollViewer_ManipulationBoundaryFeedback));
            }
        }

        private void GroupContainer_Drop(object sender, DragEventArgs e)
        {
        }

        private void GroupContainer_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches everything registered through esweep, including the ScrollViewer handler
            // that Loaded added.
            this.esweep.LeaveEventListener();
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback as handled keeps it from reaching the window, so hitting a
            // scroll end does not shift the window.
            e.Handled = true;
        }

        /// <summary>
        /// A mouse release cancels a pending hold but, unlike a touch release, leaves PanningMode
        /// as it is.
        /// </summary>
        private void GroupPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.freeLayoutTimer != null)
            {
                this.freeLayoutTimer.Stop();
                this.freeLayoutTimer.Tick -= new EventHandler(this.FreeLayoutTimer_Tick);
                this.freeLayoutTimer = null;
            }
        }

        /// <summary>
        /// Registered on PreviewMouseDown, so any mouse button starts the hold timer.
        /// </summary>
        private void GroupPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.deviceMode = DeviceMode.Mouse;

            this.lastPointDown = e.GetPosition(this);

            if (this.freeLayoutTimer != null)
            {
                this.freeLayoutTimer.Stop();
                this.freeLayoutTimer.Tick -= new EventHandler(this.FreeLayoutTimer_Tick);
                this.freeLayoutTimer = null;
            }
            this.freeLayoutTimer = new DispatcherTimer();
            this.freeLayoutTimer.Interval = TimeSpan.FromMilliseconds(300);
            this.freeLayoutTimer.Tick += new EventHandler(this.FreeLayoutTimer_Tick);
            this.freeLayoutTimer.Start();
        }

        private void GroupPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.freeLayoutTimer != null)
            {
                Point point = e.GetPosition(this);

                double rang = 10;

                // Uses the same inclusive 10-unit band on each axis as the touch path, measured
                // from the recorded press point.
                if (point.X <= lastPointDown.X - rang ||
                    point.X >= lastPointDown.X + rang ||
                    point.Y <= lastPointDown.Y - rang ||
                    point.Y >= lastPointDown.Y + rang)
                {
                    this.freeLayoutTimer.Stop();
                    this.freeLayoutTimer.Tick -= new EventHandler(this.FreeLayoutTimer_Tick);
                    this.freeLayoutTimer = null;
                }
            }
        }

        private void FreeLayoutTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so the hold fires once; the field stays set until the
            // next release, move or press clears it.
            this.freeLayoutTimer.Stop();

            GroupItemViewModel currentDragViewModel = null;

            // 查找当前开始拖拽的项
            foreach (object vm in this.Items)
            {
                // When several items are flagged, the loop keeps the last one in Items order. If
                // none is flagged, nothing changes and panning stays on.
                if ((vm as GroupItemViewModel).IsDragItem)
                {
                    currentDragViewModel = vm as GroupItemViewModel;
                }
            }

            if (currentDragViewModel != null)
            {
                currentDragViewModel.CanDrag = true;

                // 禁用ScrollViewer触控平移
                this.scrollViewer.PanningMode = PanningMode.None;

                // The message name tells receivers on the drag-drop channel whether a mouse or a
                // touch started the hold; the item's view model travels as the payload.
                if (this.deviceMode == DeviceMode.Mouse)
                {
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ChannelKey_DragDrop, "FreeLayoutModeMouse", currentDragViewModel);
                }
                else if (this.deviceMode == DeviceMode.Touch)
                {
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.ChannelKey_DragDrop, "FreeLayoutModeTouch", currentDragViewModel);
                }
            }
        }

        private void GroupContainer_EditMode(object sender, EventArgs e)    // 编辑模式进入消息处理
        {
            // The sender is the item view model raising EditMode, which ScrollIntoView brings into
            // view.
            this.ScrollIntoView(sender);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already GroupContainer instances serve as their own containers; any
            // other item gets a generated container.
            return item is GroupContainer;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            bool remove = false;
            bool add = false;

            // Replace and Move set neither flag, so they change no EditMode subscriptions. Reset
            // sets both flags, but it acts only on whichever of OldItems and NewItems the event
            // carries.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                remove = true;
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                add = true;
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                remove = true;
                add = true;
            }

            if (remove)
            {
                // 移除集合时移除事件处理程序
                if (e.OldItems != null)
                {
                    // Removing a delegate with the same target and method detaches the
                    // subscription that the add branch created.
                    foreach (var vm in e.OldItems)
                    {
                        (vm as GroupItemViewModel).EditMode -= new EventHandler(this.GroupContainer_EditMode);
                    }
                }
            }
            if (add)
            {
                // 添加集合时注册事件处理程序
                if (e.NewItems != null)
                {
                    foreach (var vm in e.NewItems)
                    {
                        (vm as GroupItemViewModel).EditMode += new EventHandler(this.GroupContainer_EditMode);
                        // Each added item is scrolled to in turn as its subscription is made.
                        this.ScrollIntoView(vm);
                    }
                }
            }
        }

        public override void OnApplyTemplate()
        {
            // Runs when the template is applied; Loaded fetches the same ScrollViewer again to
            // hook its feedback event.
            base.OnApplyTemplate();

            // 取得外部ScrollViewer
            this.scrollViewer = this.GetTemplateChild("GroupScrollViewer") as ScrollViewer;
        }
    }

    class NamespaceDoc
    {
    }
}
