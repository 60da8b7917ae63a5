// アップデーターのエラー・警告メッセージを表示する（渡された例外はログに残す）
using System;
using System.Reflection;
using System.Windows;
using TELDANEX.Raku2.Setting;

namespace TELDANEX.MagicUpdate.Update
{
    /// <summary>
    /// エラーメッセージ表示
    /// </summary>
    public static class Rk2ErrorMessageBox
    {
        public static void Show(Rk2MessageLevel level, string message, Exception ex = null)
        {
            // The exception is logged before the modal box is shown, so it is recorded even while
            // the user has not closed the box.
            if (ex != null)
            {
                AppSetting.ErrorLog(MethodBase.GetCurrentMethod(), ex);
            }

            // Any level other than Error and Warning shows no icon.
            MessageBoxImage image = MessageBoxImage.None;
            switch (level)
            {
                case Rk2MessageLevel.Error:
                    image = MessageBoxImage.Error;
                    break;
                case Rk2MessageLevel.Warning:
                    image = MessageBoxImage.Warning;
                    break;
            }

            // Blocks until the user presses OK.
            MessageBox.Show(message, TELDANEX.Raku2.Resources.Resources.UPD_WINDOW_TITLE, MessageBoxButton.OK, image);
        }
    }
}
