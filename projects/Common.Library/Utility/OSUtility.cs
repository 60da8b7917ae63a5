/*
 * On a 64-bit OS this returns the Common Files (x86) folder whatever the process bitness; on a
 * 32-bit OS it returns the standard Common Files folder.
 */
using System;

namespace Common.Library.Utility
{
    /// <summary>
    /// OSに関するユーティリティ
    /// </summary>
    public class OSUtility
    {
        #region os設定取得
        /// <summary>
        /// 共通プログラムフォルダーのパスを取得
        /// </summary>
        public static string GetCommonProgramFilesPath()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFilesX86);
            }

            return Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles);
        }
        #endregion
    }
}
