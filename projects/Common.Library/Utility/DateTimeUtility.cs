using System;

namespace Common.Library.Utility
{
    /// <summary>
    /// 日付時刻ユーティリティ。
    /// </summary>
    public class DateTimeUtility
    {

        /// <summary>
        /// タイトル情報としての文字列を取得する。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ToTitleString(DateTime dt)
        {
            // 日付表示はWindowsの設定に依存させる
            return dt.ToString("g");
        }

    }
}
