/*
 * Code-behind for the sort mini dialog; the constructor only loads the content defined in XAML
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using _selmeTro.Common.Wpf.Utility;

namespace Desktop.Views.WindowsListSort
{
	/// <summary>
	/// WindowsListEditSortMiniDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class WindowsListEditSortMiniDialog : UserControl
	{
		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public WindowsListEditSortMiniDialog()
		{
			this.InitializeComponent();
		}
	}
}
