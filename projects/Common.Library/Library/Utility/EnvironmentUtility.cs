/*
 * Reports whether the process runs on NT-family Windows at version 6.2 or higher.
 */
namespace selmeTro.Common.Library.Utility
{
    using System;

    /// <summary>
    /// 実行環境のユーティリティ
    /// </summary>
    public static class EnvironmentUtility
    {
        /// <summary>
        /// Windows 8 以降かどうか（Windows 8 は 6.2）
        /// </summary>
        public static bool IsWindows8()
        {
            OperatingSystem os = Environment.OSVersion;
            // Versions compare by component, so 6.3 and 10.0 give true and 6.1 gives false.
            return os.Platform == PlatformID.Win32NT && os.Version >= new Version(6, 2);
        }
    }
}
