/*
 * Adds two helpers to IOHelper. One creates a randomly named folder under an "Update" subfolder of
 * tempPath. The other is a wrapper that deletes its folder on Dispose unless Release was called
 * first.
 */
using System;
using System.IO;

namespace Common.Library
{
    public partial class IOHelper
    {
        /// <summary>
        /// 共通のテンポラリフォルダ配下にアップデート用のランダム名フォルダを作成する。
        /// </summary>
        /// <returns>フォルダＩＦ</returns>
        public static DirectoryInfo CreateTempFolderForRk2Update()
        {
            return CreateFolderOfRandomName(Path.Combine(tempPath, "Update"), null);
        }

        /// <summary>
        /// 破棄時にフォルダを削除する作業フォルダです。
        /// Release() を呼ぶとフォルダは残されます（インストーラーに渡した場合など）。
        /// </summary>
        public class DisposableDir : IDisposable
        {
            /// <summary>作業フォルダ</summary>
            public DirectoryInfo di { get; private set; }

            /// <summary>フォルダを削除するか</summary>
            private bool owned = true;

            public DisposableDir(DirectoryInfo di)
            {
                this.di = di;
            }

            /// <summary>
            /// フォルダの所有を手放します。以後、破棄してもフォルダは削除されません。
            /// </summary>
            public void Release()
            {
                // Calling this after Dispose changes nothing, because the folder is already gone.
                owned = false;
            }

            /// <summary>
            /// フォルダを削除します。
            /// </summary>
            public void Dispose()
            {
                if (owned)
                {
                    // The flag is cleared before the delete, so a second Dispose does nothing,
                    // even if the first delete threw.
                    owned = false;
                    DeleteLocalDirectory(di.FullName);
                }
            }
        }
    }
}
