/*
 * When the attached window loads, finds the monitor whose working area fully holds the window and
 * publishes that working area, both as the Display_WH global value and as a MAXIMIZED_WINDOW
 * message. The Loaded handler is registered through esweep, which LeaveEventListener clears again
 * on detach.
 */
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using Common.Library;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Interactivity;

namespace Desktop.Views.Behaviors
{
	/// <summary>
	/// 最大表示機能提供ビヘイビアクラス
	/// </summary>
	public class WindowMaximizedBehavior : Behavior<Window>
	{
		/// <summary>
		/// ビヘイビアのアタッチ
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			Window window = this.AssociatedObject;

			this.esweep.EntryEventListener(window, "Loaded", new RoutedEventHandler(this.window_Loaded));
		}

		/// <summary>
		/// Loadedイベントハンドラ
		/// </summary>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベント</param>
		private void window_Loaded(object sender, RoutedEventArgs e)
		{
			Window window = this.AssociatedObject;
			if (null != window)
			{
				// Left, Top, Width and Height are in device-independent units and are truncated to
				// int; the published WorkingArea stays in the screen's device pixels.
				Screen screen = this.SerchCurrentScreen(new System.Drawing.Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height));

				// 素材の復元が使う作業領域
				GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.Display_WH, screen.WorkingArea);

				// デスクトップ画面とアプリの画面サイズが異なるのを矯正するメッセージ。
				CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MAXIMIZED_WINDOW, screen.WorkingArea);
			}
		}

		/// <summary>
		/// 今のウインドウが一番大きな面積の画面を取得
		/// </summary>
		private Screen SerchCurrentScreen(System.Drawing.Rectangle current)
		{
			Screen selected = Screen.PrimaryScreen;

			Screen[] screens = Screen.AllScreens;

			System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(this.AssociatedObject);
			Matrix matrix = source.CompositionTarget.TransformFromDevice;

			foreach (Screen screen in screens)
			{
				System.Drawing.Rectangle workingArea = screen.WorkingArea;
				// TransformFromDevice scales device pixels to WPF units: at 150% scaling M11 is
				// about 0.667, so a 1920 by 1040 area becomes 1280 by 693 before the comparison.
				System.Drawing.Rectangle intermission = new System.Drawing.Rectangle((int)(workingArea.Left * matrix.M11), (int)(screen.WorkingArea.Top * matrix.M22), (int)(screen.WorkingArea.Width * matrix.M11), (int)(screen.WorkingArea.Height * matrix.M22));

				// Only full containment counts and the first match wins; a window straddling two
				// monitors matches none and gets the primary screen.
				if (intermission.Contains(current))
				{
					selected = screen;
					break;
				}
			}

			return selected;
		}

		/// <summary>
		/// ビヘイビアのデタッチ
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.esweep.LeaveEventListener();
		}

		/// <summary>
		/// イベントの解除とライフサイクルをもたせる。
		/// </summary>
		private EventSweep esweep = new EventSweep();
	}
}
