using System.Windows;
using System.Windows.Controls;
using Facebook.ViewModels;
using Common.Library;
using _selmeTro.Common.Wpf.Manager;
using System.Windows.Interactivity;
using Common.Library.External;
using _selmeTro.Common.Wpf.Utility;
namespace Facebook.Views
{
	/// <summary>
	/// 表示 DashboardGroupView.xaml 的互動邏輯
	/// </summary>
	public partial class DashboardGroupView : UserControl
	{
		/// <summary>
		/// 初始化 DashboardGroupView 類別的新執行個體。
		/// </summary>
		public DashboardGroupView()
		{
			// InitializeComponent loads the XAML markup for this view.
			InitializeComponent();
		}
	}
}
