/*
 * Wraps each group item in a list item that animates its own position and scale from two
 * dependency properties, and flags its view model while a mouse button or touch is pressed on it.
 * Changing ItemPoint or ItemScale runs a change callback that starts a slide or scale toward the
 * new value. The press and release handlers set GroupItemViewModel.IsDragItem, which the panel's
 * hold timer reads to choose the item to drag. The view model must therefore be captured from
 * DataContextChanged before any press arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using _selmeTro.Common.Wpf.Utility;

using Artefact.Animation;
using Group.ViewModels;

namespace Group.Views.Controls
{
    public class GroupContainer : ListBoxItem
    {
        /// <summary>
        /// The callback runs only when the effective value changes, so setting the same point twice
        /// starts no new slide.
        /// </summary>
        public static readonly DependencyProperty ItemPointProperty = DependencyProperty.Register("ItemPoint", typeof(Point), typeof(GroupContainer), new PropertyMetadata(new Point(), new PropertyChangedCallback(OnItemPointChanged)));

        public Point ItemPoint
        {
            get
            {
                return (Point)GetValue(ItemPointProperty);
            }
            set
            {
                SetValue(ItemPointProperty, value);
            }
        }

        private static void OnItemPointChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Point point = (Point)e.NewValue;
            UIElement sender = obj as UIElement;
            // Passes the new X and Y to SlideTo with 0.2, a cubic ease-in-out transition and a
            // zero last argument; the Complete handler attached here is empty.
            sender.SlideTo(point.X, point.Y, 0.2, AnimationTransitions.CubicEaseInOut, 0).Complete += delegate (
            EaseObject ss, double ee)
            {
            };
        }

        /// <summary>
        /// Defaults to 0.0; a change such as 0.0 to 1.0 passes 1.0 for both axes, so width and
        /// height always scale together.
        /// </summary>
        public static readonly DependencyProperty ItemScaleProperty = DependencyProperty.Register("ItemScale", typeof(double), typeof(GroupContainer), new PropertyMetadata(0.0, new PropertyChangedCallback(OnItemScaleChanged)));

        public double ItemScale
        {
            get
            {
                return (double)GetValue(ItemScaleProperty);
            }
            set
            {
                SetValue(ItemScaleProperty, value);
            }
        }

        private static void OnItemScaleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            double scale = (double)e.NewValue;
            UIElement sender = obj as UIElement;
            sender.ScaleTo(scale, scale, 0.2, AnimationTransitions.SineEaseOut, 0);
        }

        private EventSweep esweep;
        private GroupItemViewModel vm;

        public GroupContainer()
        {
            this.SlideTo(0, 0);
            this.NormalizeTransformGroup();
            // The 0.5,0.5 origin makes ItemScale animations scale about the centre of the item
            // rather than its top-left corner.
            this.RenderTransformOrigin = new Point(0.5, 0.5);

            this.esweep = new EventSweep();
            // Every handler goes through esweep by event name, and Unloaded calls
            // LeaveEventListener on this same instance.
            this.esweep.EntryEventListener(this, "Unloaded", new RoutedEventHandler(GroupPanel_Unloaded));
            this.esweep.EntryEventListener(this, "Loaded", new RoutedEventHandler(GroupPanel_Loaded));
            this.esweep.EntryEventListener(this, "DataContextChanged", new DependencyPropertyChangedEventHandler(GroupPanel_DataContextChanged));

            // Registered on PreviewMouseDown, so despite its name the handler runs for any mouse
            // button, not only the left one.
            this.esweep.EntryEventListener(this, "PreviewMouseDown", new MouseButtonEventHandler(GroupPanel_PreviewMouseLeftButtonDown));
            this.esweep.EntryEventListener(this, "PreviewMouseUp", new MouseButtonEventHandler(GroupPanel_PreviewMouseUp));

            this.esweep.EntryEventListener(this, "PreviewTouchDown", new EventHandler<TouchEventArgs>(GroupPanel_PreviewTouchDown));
            this.esweep.EntryEventListener(this, "PreviewTouchUp", new EventHandler<TouchEventArgs>(GroupPanel_PreviewTouchUp));
        }

        private void GroupPanel_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void GroupPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The press and release handlers below write through this field, so they depend on
            // DataContext being a GroupItemViewModel.
            this.vm = this.DataContext as GroupItemViewModel;
        }

        private void GroupPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            this.esweep.LeaveEventListener();
        }

        private void GroupPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // 鼠标在GroupPanel里抬起
            vm.IsDragItem = false;
        }

        /// <summary>
        /// Preview events tunnel down from the GroupPanel, so the panel has already restarted its
        /// 300 ms timer when this sets the flag that the timer reads on tick.
        /// </summary>
        private void GroupPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 鼠标左键在GroupPanel按下
            vm.IsDragItem = true;
        }

        private void GroupPanel_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // 触控在GroupPanel按下
            vm.IsDragItem = true;
        }

        private void GroupPanel_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            // 触控在GroupPanel抬起
            vm.IsDragItem = false;
        }
    }
}
