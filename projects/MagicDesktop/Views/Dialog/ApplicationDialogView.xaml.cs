/*
 * Code-behind for a child window whose two headers act as tabs. Clicking one header shows its
 * settings field and collapses the other, dims the other header to 0.4 opacity and returns its own
 * to 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using Common.Library;

namespace Desktop.Views.Dialog
{
	/// <summary>
	/// ApplicationDialogView.xaml の相互作用ロジック
	/// </summary>
	public partial class ApplicationDialogView : ChildWindow
	{
		public ApplicationDialogView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// 環境設定クリック
		/// </summary>
 		private void EnvironmentSetting_MouseUp(object sender, MouseButtonEventArgs e)
 		{
 			// The other field is collapsed first, so after any click only the clicked tab's field
 			// is visible.
 			this.MobileSettingField.Visibility = Visibility.Collapsed;
 			this.MobileSetting.Opacity = 0.4;
 			this.EnvironmentSetting.Opacity = 1;
 			this.EnvironmentSettingField.Visibility = Visibility.Visible;
 		}

 		/// <summary>
 		/// 携帯設定クリック
 		/// </summary>
 		private void MobileSetting_MouseUp(object sender, MouseButtonEventArgs e)
 		{
 			this.EnvironmentSettingField.Visibility = Visibility.Collapsed;
			this.EnvironmentSetting.Opacity = 0.4;
 			this.MobileSetting.Opacity = 1;
			this.MobileSettingField.Visibility = Visibility.Visible;
		}
	}
}
