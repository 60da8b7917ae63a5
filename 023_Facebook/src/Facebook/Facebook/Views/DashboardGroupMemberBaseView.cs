using System.Windows;
using System.Windows.Controls;
using Common.Library.UIControls;
using Common.Library;
using Facebook.Common;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Transition;
using Facebook.Views.Controls;
using Facebook.ViewModels;
using _selmeTro.Common.Wpf.Converter;
using Facebook.Common.Enums;
using _selmeTro.Common.Wpf.Utility;
using Common.Library.Datas;
using Microsoft.Practices.Prism.Events;
using Common.Library.Behaviors;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;
using _selmeTro.Common.Wpf.Behaviors;
using _selmeTro.Common.Wpf.Framework;
using Microsoft.Win32;
using _selmeTro.View.Dialog;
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
			InitializeComponent();
		}
	}
}
