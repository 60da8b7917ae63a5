namespace _selmeTro.Common.Wpf.DragAndDrop
{
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Runtime.InteropServices;

    /// <summary>
    /// カーソル情報にWin32を用いてスクリーン座標を取得する処置
    /// </summary>
    public static class CursorInfo
    {
        /// <summary>
        /// SafeNative の Win32関数
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            /// <summary>
            /// Sequential layout matches the Win32 POINT the calls marshal into.
            /// </summary>
            public int X;
            public int Y;
        }

        /// <summary>
        /// SafeNative の Win32関数
        /// </summary>
        /// <param name="pt"></param>
        [DllImport("user32.dll")]
        private static extern void GetCursorPos(out POINT pt);

        /// <summary>
        /// SafeNative の Win32関数
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern int ScreenToClient(System.IntPtr hwnd, ref POINT pt);

        /// <summary>
        /// 現在のポジションを取得する
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Point GetNowPosition(Visual v)
        {
            POINT p;
            GetCursorPos(out p);

            // v must be shown in a window; otherwise source is null and reading Handle throws.
            HwndSource source = PresentationSource.FromVisual(v) as HwndSource;
            System.IntPtr handle = source.Handle;
            // Converts in place to client coordinates of the window hosting v, not of v itself,
            // and in window pixels rather than WPF device-independent units.
            ScreenToClient(handle, ref p);
            return new Point(p.X, p.Y);
        }
    }
}
