/*
 * Code-behind for the newsfeed view, whose only logic is a button handler that returns the view's
 * scroll viewer to the top.
 */
using System.Windows;
using System.Windows.Controls;
using _selmeTro.Common.Wpf.Manager;

using _selmeTro.Common.Wpf.Utility;

using Common.Library;
using Facebook.ViewModels;
using Common.Library.External;
using System.IO.Compression;

using Microsoft.Win32;
using System.Windows.Interop;
namespace Facebook.Views
{
	/// <summary>
	/// 表示 DashboardNewsfeedView.xaml 的互動邏輯
	/// </summary>
	public partial class DashboardNewsfeedView : UserControl
	{
		/// <summary>
		/// 初始化 DashboardNewsfeedView 類別的新執行個體。
		/// </summary>
		public DashboardNewsfeedView()
		{
			InitializeComponent();
		}
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Vertical offset 0 is the top of the scrollable content, so this shows the first
			// items again.
			scrollViewer.ScrollToVerticalOffset(0);
		}
	}
}
