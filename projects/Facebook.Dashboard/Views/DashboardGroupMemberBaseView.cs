/*
 * Code-behind for the group member view, with no logic beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Library;
using _selmeTro.Common.Wpf.Manager;
using Facebook.Views.Controls;
using Facebook.ViewModels;
using _selmeTro.Common.Wpf.Converter;
using _selmeTro.Common.Wpf.Utility;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;
using Microsoft.Win32;
using Common.Library.External;
namespace Facebook.Views
{
	/// <summary>
	/// 表示 DashboardGroupMemberBaseView.xaml 的互動邏輯
	/// </summary>
	public partial class DashboardGroupMemberBaseView : UserControl
	{
		/// <summary>
		/// 初始化 DashboardGroupMemberBaseView 類別的新執行個體。
		/// </summary>
		public DashboardGroupMemberBaseView()
		{
			// Builds the element tree declared in the XAML, so it must run before any named
			// element is used.
			InitializeComponent();
		}
	}
}
