/*
 * Builds the scrolling list that holds group containers, deriving from MDListBox typed to
 * SNSGroupContainer. It enables manipulation so touch gestures raise manipulation events. It
 * registers its lifecycle, drag and input handlers through an EventSweep that is also passed to
 * CommunicationProxyAttribute.Construction. It looks up the template's scroll viewer by name both
 * when the template is applied and on Loaded, and it records whether touch input has been seen.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Interactivity;
using _selmeTro.Common.Wpf.Converter;
using _selmeTro.Common.Wpf.Manager;
using Facebook.ViewModels;
using _selmeTro.Common.Wpf.Utility;
using System.Windows.Media.Effects;
using Common.Library.External;
using System.Windows.Threading;
using Common.Library;
using Common.Library.Controls;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
namespace Facebook.Views.Controls
{
	/// <summary>
	/// 表示 SNS 群組的面板
	/// </summary>
	public class SNSGroupPanel : MDListBox<SNSGroupContainer>
	{
		EventSweep esweep;
		/// <summary>
		/// Starts as a detached ScrollViewer so the field is non-null before the template is
		/// applied. It is later replaced by the template part named SNSGroupScrollViewer, or by
		/// null if that part is missing.
		/// </summary>
		ScrollViewer scrollViewer = new ScrollViewer();
		enum DeviceMode
		{
			Mouse = 0,
			Touch = 1
		}
		/// <summary>
		/// Starts as Mouse, the enum's zero value, and only a touch-down changes it, to Touch.
		/// </summary>
		DeviceMode deviceMode;
		/// <summary>
		/// 初始化 SNSGroupPanel 類別的新執行個體。
		/// </summary>
		public SNSGroupPanel()
		{
			this.IsManipulationEnabled = true;
			esweep = new EventSweep();
			_selmeTro.Common.Wpf.Manager.CommunicationProxyAttribute.Construction(this, esweep);
			esweep.EntryEventListener(this, "Unloaded", new RoutedEventHandler(SNSGroupContainer_Unloaded));
			esweep.EntryEventListener(this, "Loaded", new RoutedEventHandler(SNSGroupContainer_Loaded));
			esweep.EntryEventListener(this, "Drop", new DragEventHandler(SNSGroupContainer_Drop));
			esweep.EntryEventListener(this, "PreviewMouseDown", new MouseButtonEventHandler(SNSGroupPanel_PreviewMouseLeftButtonDown));
			esweep.EntryEventListener(this, "PreviewMouseUp", new MouseButtonEventHandler(SNSGroupPanel_PreviewMouseUp));
			esweep.EntryEventListener(this, "PreviewMouseMove", new MouseEventHandler(SNSGroupPanel_MouseMove));
			esweep.EntryEventListener(this, "PreviewTouchDown", new EventHandler<TouchEventArgs>(SNSGroupContainer_PreviewTouchDown));
			esweep.EntryEventListener(this, "PreviewTouchUp", new EventHandler<TouchEventArgs>(SNSGroupContainer_PreviewTouchUp));
			// Unlike the other handlers, this one is attached directly with +=, outside the
			// EventSweep.
			this.PreviewTouchMove += new EventHandler<TouchEventArgs>(SNSGroupContainer_PreviewTouchMove);
		}
		void SNSGroupContainer_PreviewTouchDown(object sender, TouchEventArgs e)
		{
			deviceMode = DeviceMode.Touch;
		}
		void SNSGroupContainer_PreviewTouchUp(object sender, TouchEventArgs e)
		{
		}
		void SNSGroupContainer_PreviewTouchMove(object sender, TouchEventArgs e)
		{

		}
		void SNSGroupContainer_Loaded(object sender, RoutedEventArgs e)
		{
			scrollViewer = GetTemplateChild("SNSGroupScrollViewer") as ScrollViewer;
			if (scrollViewer != null)
			{
				// The boundary-feedback handler is attached only when the named scroll viewer was
				// found in the template.
				esweep.EntryEventListener(scrollViewer, "ManipulationBoundaryFeedback", new EventHandler<ManipulationBoundaryFeedbackEventArgs>(ScrollViewer_ManipulationBoundaryFeedback));
			}
		}
		void SNSGroupContainer_Drop(object sender, DragEventArgs e)
		{
		}
		void SNSGroupContainer_Unloaded(object sender, RoutedEventArgs e)
		{

		}
		void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{

		}
		void SNSGroupPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
		}
		void SNSGroupPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}
		void SNSGroupPanel_MouseMove(object sender, MouseEventArgs e)
		{
		}
		void GroupContainer_EditMode(object sender, EventArgs e)
		{
			// Scrolls the panel so that the item passed as sender comes into view.
			this.ScrollIntoView(sender);
		}
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			scrollViewer = GetTemplateChild("SNSGroupScrollViewer") as ScrollViewer;
		}
	}
}
