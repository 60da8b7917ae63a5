using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Common.Library.External;
using Common.Library;
using Microsoft.Win32;

namespace Facebook.Views
{
	/// <summary>
	/// 表示 DashboardCommentView.xaml 的互動邏輯
	/// </summary>
	public partial class DashboardCommentView : UserControl
	{
		/// <summary>
		/// 初始化 DashboardCommentView 類別的新執行個體。
		/// </summary>
		public DashboardCommentView()
		{
			// InitializeComponent loads the XAML and must run before any named element is used.
			InitializeComponent();
		}
	}
}
