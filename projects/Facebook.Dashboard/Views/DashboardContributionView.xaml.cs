/*
 * Shows one post with a message, a linked column and a picture, hiding parts that are empty and
 * folding long text behind a toggle. The constructor hides the view and queues judge_Expanded at
 * Loaded priority, so the check runs once layout has given the text blocks real heights. That
 * check clamps and ellipsizes any text block taller than five lines, then shows the view. The
 * toggle's Expanded and Collapsed handlers then animate Height between the clamped and full
 * heights saved by that check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using _selmeTro.Common.Wpf.Manager;

using _selmeTro.Common.Wpf.Utility;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Windows.Threading;
namespace Facebook.Views
{
	/// <summary>
	/// 表示 DashboardContributionView.xaml 的互動邏輯
	/// </summary>
	public partial class DashboardContributionView : UserControl
	{
		/// <summary>
		/// Line height in pixels: five lines plus 2 px gives a clamp height of 5 * 18 + 2 = 92.
		/// </summary>
		private const double BasePix = 18;
		private const double BasePixDelta = 2;
		private const int BaseLineNum = 5;
		/// <summary>
		/// Animation timing in milliseconds: 50 ms for each 18 px of height change, capped at 500
		/// ms.
		/// </summary>
		private const double AnimaSpanMax = 0.5 * 1000;
		private const double AnimaSpanBase = 0.05 * 1000;

		/// <summary>
		/// A full height stays 0 unless judge_Expanded clamped that text block, and the toggle
		/// handlers use that 0 to skip the block.
		/// </summary>
		private double txt_message_ExpandHeight;
		private double txt_columnContent_ExpandHeight;

		private double txt_message_ShrinkHeight;
		private double txt_columnContent_ShrinkHeight;

		/// <summary>
		/// 初始化 DashboardContributionView 類別的新執行個體。
		/// </summary>
		public DashboardContributionView()
		{
			Visibility = Visibility.Hidden;
			InitializeComponent();
			Action fn = judge_Expanded;
			Dispatcher.BeginInvoke(fn, DispatcherPriority.Loaded, new object[] { });
		}
		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(((Hyperlink)sender).NavigateUri.ToString());
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (txt_columnTitle.Text.Equals(""))
			{
				txt_columnLink.Height = 0;
			}
			if (txt_message.Text.Equals(""))
			{
				txt_message.Height = 0;
				txt_message.Visibility = Visibility.Collapsed;
			}
			if (string.IsNullOrEmpty(txt_columnContent.Text))
				txt_columnContent.Visibility = Visibility.Collapsed;
			// When the text is empty but a picture is present, the text column takes no width and
			// the picture is freed to its natural size, NaN meaning Auto.
			if (txt_columnContent.Text.Equals("") && img_picture.Source != null)
			{
				txt_columnContent.Width = 0;
				img_picture.MaxHeight = double.PositiveInfinity;
				img_picture.MaxWidth = double.PositiveInfinity;
				img_picture.Height = double.NaN; ;
				img_picture.Width = double.NaN;
			}
			if (!txt_columnContent.Text.Equals("") && (img_picture.Source == null))
			{
				img_picture.Width = 0;
			}
		}
		private void judge_Expanded()
		{
			mDToggleButton1.Visibility = Visibility.Collapsed;
			// Heights up to 92 px are left alone. For a taller block, its full height is saved
			// before MaxHeight cuts it to 92.
			if (txt_message.ActualHeight > BaseLineNum * BasePix + BasePixDelta)
			{
				txt_message_ExpandHeight = txt_message.ActualHeight;
				txt_message.MaxHeight = BaseLineNum * BasePix + BasePixDelta;
				txt_message.TextTrimming = TextTrimming.CharacterEllipsis;
				mDToggleButton1.Visibility = Visibility.Visible;
			}
			if (txt_columnContent.ActualHeight > BaseLineNum * BasePix + BasePixDelta)
			{
				txt_columnContent_ExpandHeight = txt_columnContent.ActualHeight;
				txt_columnContent.MaxHeight = BaseLineNum * BasePix + BasePixDelta;
				txt_columnContent.TextTrimming = TextTrimming.CharacterEllipsis;
				mDToggleButton1.Visibility = Visibility.Visible;
			}
			if (txt_columnContent.Text.Equals("") && img_picture.Source == null &&
				mDToggleButton1.Visibility != Visibility.Visible)
			{
				// With no column text, no picture and nothing folded, the content row's grid is
				// collapsed to height 0.
				grid_columnContent.Height = 0;
			}
			Visibility = Visibility.Visible;
		}

		private void mDToggleButton1_Expanded(object sender, RoutedEventArgs e)
		{
			double start;
			double end;
			double animaSpan;

			if (txt_message_ExpandHeight != 0)
			{
				txt_message_ShrinkHeight = txt_message.ActualHeight;

				// MaxHeight is lifted first, since it would otherwise cap the animated Height at
				// the clamped 92 px.
				txt_message.MaxHeight = double.PositiveInfinity;
				txt_message.TextTrimming = TextTrimming.None;

				start = txt_message.ActualHeight;
				end = txt_message_ExpandHeight;

				// For example, expanding from 92 to 200 px gives 108 / 18 * 50 = 300 ms, while 92
				// to 300 px would give about 578 ms, capped to 500.
				animaSpan = (end - start) / (BasePix) * AnimaSpanBase;

				if (animaSpan > AnimaSpanMax)
					animaSpan = AnimaSpanMax;

				Duration duration = new Duration(TimeSpan.FromMilliseconds(animaSpan));
				DoubleAnimation doubleanimation = new DoubleAnimation(start, end, duration);
				txt_message.BeginAnimation(HeightProperty, doubleanimation);
			}

			if (txt_columnContent_ExpandHeight != 0)
			{
				txt_columnContent_ShrinkHeight = txt_columnContent.ActualHeight;

				txt_columnContent.MaxHeight = double.PositiveInfinity;
				txt_columnContent.TextTrimming = TextTrimming.None;

				start = txt_columnContent.ActualHeight;
				end = txt_columnContent_ExpandHeight;

				animaSpan = (end - start) / (BasePix) * AnimaSpanBase;

				if (animaSpan > AnimaSpanMax)
					animaSpan = AnimaSpanMax;

				Duration duration = new Duration(TimeSpan.FromMilliseconds(animaSpan));
				DoubleAnimation doubleanimation = new DoubleAnimation(start, end, duration);
				txt_columnContent.BeginAnimation(HeightProperty, doubleanimation);
			}
		}

		private void mDToggleButton1_Collapsed(object sender, RoutedEventArgs e)
		{
			double start;
			double end;
			double animaSpan;

			if (txt_message_ExpandHeight != 0)
			{
				// MaxHeight stays unbounded here. The height is held at the shrink height by the
				// animation, whose default fill behavior keeps its end value.
				txt_message.TextTrimming = TextTrimming.CharacterEllipsis;

				start = txt_message_ExpandHeight;
				end = txt_message_ShrinkHeight;
				animaSpan = (start - end) / (BasePix) * AnimaSpanBase;

				if (animaSpan > AnimaSpanMax)
					animaSpan = AnimaSpanMax;

				Duration duration = new Duration(TimeSpan.FromMilliseconds(animaSpan));
				DoubleAnimation doubleanimation = new DoubleAnimation(start, end, duration);
				txt_message.BeginAnimation(HeightProperty, doubleanimation);
			}

			if (txt_columnContent_ExpandHeight != 0)
			{
				txt_columnContent.TextTrimming = TextTrimming.CharacterEllipsis;

				start = txt_columnContent_ExpandHeight;
				end = txt_columnContent_ShrinkHeight;
				animaSpan = (start - end) / (BasePix) * AnimaSpanBase;

				if (animaSpan > AnimaSpanMax)
					animaSpan = AnimaSpanMax;

				Duration duration = new Duration(TimeSpan.FromMilliseconds(animaSpan));
				DoubleAnimation doubleanimation = new DoubleAnimation(start, end, duration);
				txt_columnContent.BeginAnimation(HeightProperty, doubleanimation);
			}
		}
	}
}
