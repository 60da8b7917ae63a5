using System;
using System.Configuration;

namespace Common.Library.Setting
{
    /// <summary>
    /// アプリケーション定数設定クラス
    /// </summary>
    public class ApplicationConfig
	{
		// リトライ設定 

		/// <summary>
		/// リトライインターバル[msec]
		/// </summary>
		public static int FA_RETRY_INTERVAL
			{
			get
				{
				// A configured value of -1 matches the marker, so it is reread on every access.
				if (fa_retry_interval == -1)
					{
					fa_retry_interval = GetIntValue("FA_RETRY_INTERVAL", 100);
					}
				return fa_retry_interval;
				}
			}
		/// <summary>
		/// リトライ回数
		/// </summary>
		public static int FA_RETRY_COUNT
			{
			get
				{
				if (fa_retry_count == -1)
					{
					fa_retry_count = GetIntValue("FA_RETRY_COUNT", 2);
					}
				return fa_retry_count;
				}
			}

		/// <summary>
		/// 整数の値を取得する
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultvalue"></param>
		/// <returns></returns>
		private static int GetIntValue(string key, int defaultvalue)
			{
			return ConvertToIntValue(GetValue(key), defaultvalue);
			}
		/// <summary>
		/// 設定ファイルから値を取り出す
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private static string GetValue(string key)
			{
			return ConfigurationManager.AppSettings.Get(key);
			}
		/// <summary>
		/// 文字列を整数に変換する
		/// </summary>
		/// <param name="value"></param>
		/// <param name="defaultvalue"></param>
		/// <returns></returns>
		private static int ConvertToIntValue(string value, int defaultvalue)
			{
			if (string.IsNullOrEmpty(value))
				{
				return defaultvalue;
				}
			try
				{
				// Text that is not an integer, or exceeds Int32 range, falls back to the default.
				return Int32.Parse(value);
				}
			catch (Exception)
				{
				return defaultvalue;
				}
			}

		/// <summary>
		/// -1 means not yet read; the first access loads the setting and caches it.
		/// </summary>
		private static int fa_retry_interval = -1;
		private static int fa_retry_count = -1;
		}
    }
