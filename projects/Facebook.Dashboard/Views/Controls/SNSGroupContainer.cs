/*
 * Serves as the item container for the group panel: a list box item whose transforms pivot on its
 * own center. Its constructor wires its lifecycle, data and input events through one EventSweep,
 * and Unloaded hands that same EventSweep its cleanup call. It keeps the current data context as a
 * group view model and exposes two dependency properties, a position and a scale, for bindings or
 * animations to drive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using _selmeTro.Common.Wpf.Utility;
using System.Windows.Input;
using Common.Library.External;
using Facebook.ViewModels;
using System.Windows.Media.Effects;
using _selmeTro.Common.Wpf.Manager;
namespace Facebook.Views.Controls
{
	/// <summary>
	/// 表示在 SNSGroupPanel 中的容器
	/// </summary>
	public class SNSGroupContainer : ListBoxItem
	{
		EventSweep esweep;

		/// <summary>
		/// 初始化 SNSGroupContainer 類別的新執行個體。
		/// </summary>
		public SNSGroupContainer()
		{
			// An origin of (0.5, 0.5) makes any RenderTransform pivot on the item's center instead
			// of its top-left corner.
			this.RenderTransformOrigin = new Point(0.5, 0.5);
			esweep = new EventSweep();
			// Each handler is registered by event name through esweep rather than with +=, so all
			// these registrations go through the instance that Unloaded later calls.
			esweep.EntryEventListener(this, "Unloaded", new RoutedEventHandler(SNSGroupPanel_Unloaded));
			esweep.EntryEventListener(this, "Loaded", new RoutedEventHandler(SNSGroupPanel_Loaded));
			esweep.EntryEventListener(this, "DataContextChanged", new DependencyPropertyChangedEventHandler(SNSGroupPanel_DataContextChanged));
			esweep.EntryEventListener(this, "PreviewMouseDown", new MouseButtonEventHandler(SNSGroupPanel_PreviewMouseLeftButtonDown));
			esweep.EntryEventListener(this, "PreviewMouseUp", new MouseButtonEventHandler(SNSGroupPanel_PreviewMouseUp));
			esweep.EntryEventListener(this, "PreviewTouchDown", new EventHandler<TouchEventArgs>(SNSGroupPanel_PreviewTouchDown));
			esweep.EntryEventListener(this, "PreviewTouchUp", new EventHandler<TouchEventArgs>(SNSGroupPanel_PreviewTouchUp));
		}
		void SNSGroupPanel_Loaded(object sender, RoutedEventArgs e)
		{

		}
		DashboardGroupViewModel vm;
		void SNSGroupPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The as-cast leaves vm null when the new context is not a DashboardGroupViewModel,
			// including when the context is cleared.
			vm = this.DataContext as DashboardGroupViewModel;

		}
		void SNSGroupPanel_Unloaded(object sender, RoutedEventArgs e)
		{
			// Calls LeaveEventListener on the same EventSweep that received every registration
			// made in the constructor.
			esweep.LeaveEventListener();
		}
		void SNSGroupPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{

		}
		void SNSGroupPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{

		}
		void SNSGroupPanel_PreviewTouchDown(object sender, TouchEventArgs e)
		{
		}
		void SNSGroupPanel_PreviewTouchUp(object sender, TouchEventArgs e)
		{
		}
		/// <summary>
		/// 表示 ItemPoint 屬性。
		/// </summary>
		public static readonly DependencyProperty ItemPointProperty =
		   DependencyProperty.Register(
		   "ItemPoint", typeof(Point), typeof(SNSGroupContainer), new PropertyMetadata(new Point(), new PropertyChangedCallback(OnItemPointChanged)));
		/// <summary>
		/// 取得或設定項目的物件。
		/// </summary>
		public Point ItemPoint
		{
			// The wrapper only calls GetValue and SetValue, so bindings and animations that set
			// ItemPointProperty directly skip it. The metadata default is the point (0, 0).
			get
			{
				return (Point)GetValue(ItemPointProperty);
			}
			set
			{
				SetValue(ItemPointProperty, value);
			}
		}
		static void OnItemPointChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			Point val = (Point)e.NewValue;
		}
		/// <summary>
		/// 表示 ItemScale 屬性。
		/// </summary>
		public static readonly DependencyProperty ItemScaleProperty =
		   DependencyProperty.Register(
		   "ItemScale", typeof(double), typeof(SNSGroupContainer), new PropertyMetadata(0.0, new PropertyChangedCallback(OnItemScaleChanged)));
		/// <summary>
		/// 取得或設定項目的縮放比例。
		/// </summary>
		public double ItemScale
		{
			// Like ItemPoint, this goes straight to the property system, and the registered
			// default is 0.0.
			get
			{
				return (double)GetValue(ItemScaleProperty);
			}
			set
			{
				SetValue(ItemScaleProperty, value);
			}
		}
		static void OnItemScaleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			double val = (double)e.NewValue;
		}
	}
}
