using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Desktop.Views.ToastPopup
{
	/// <summary>
	/// ToastPopup.xaml の相互作用ロジック
	/// </summary>
	public partial class ToastPopup : UserControl
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ToastPopup()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// リストボックスのバウンスオーバースクロール抑止
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void manipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			// Marking the event handled stops the window from bouncing when a touch scroll reaches
			// the list edge.
			e.Handled = true;
		}
	}
}
