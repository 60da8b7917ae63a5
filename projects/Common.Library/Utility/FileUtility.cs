/*
 * Static file-system helpers that pick free or alternative file paths, clean up names, manage
 * folders and open files or embedded resources. Apart from the thin wrappers, each helper inspects
 * the disk or the loaded assemblies at the moment it is called.
 */
namespace _selmeTro.Common.Wpf.Utility
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// ファイル操作のユーティリティ
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// フォルダ内で重複しないファイルパスを返す（name.ext、name(2).ext、name(3).ext …）
        /// </summary>
        /// <param name="directory">フォルダ</param>
        /// <param name="name">ファイル名（拡張子なし。ファイル名に使えない文字は "_" に置き換える）</param>
        /// <param name="extension">拡張子（"." 付き）</param>
        public static string GetUniquePath(DirectoryInfo directory, string name, string extension)
        {
            // The name is cleaned before any path is built, so every candidate tested below uses
            // the cleaned name.
            CheckValidFileName(ref name);
            string path = Path.Combine(directory.FullName, name + extension);
            // Numbering starts at 2, and a folder with the candidate name also counts as taken.
            // With report.txt and report(2).txt present, name "report" and extension ".txt" give
            // report(3).txt.
            for (int i = 2; File.Exists(path) || Directory.Exists(path); i++)
            {
                path = Path.Combine(directory.FullName, name + "(" + i + ")" + extension);
            }
            return path;
        }

        /// <summary>
        /// 拡張子を付け替えたファイルのうち、最初に存在するもののパスを返す（無ければ null）
        /// </summary>
        /// <param name="filepath">元のファイルパス</param>
        /// <param name="extensions">探す拡張子（"." なし）</param>
        public static string SearchAnotherExtensionFile(string filepath, string[] extensions)
        {
            // Extensions are tried in array order and the first existing file wins. For a.png with
            // { "jpg", "bmp" }, a.jpg is checked, then a.bmp. Folders with those names are not
            // matched.
            return extensions.Select(ext => Path.ChangeExtension(filepath, "." + ext)).FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// ファイル名に使えない文字を "_" に置き換える
        /// </summary>
        public static void CheckValidFileName(ref string filename)
        {
            // Each invalid character is replaced in turn, so on Windows "a:b?c" becomes "a_b_c".
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                filename = filename.Replace(c, '_');
            }
        }

        /// <summary>
        /// フォルダを中身ごと削除する（無ければ何もしない）
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                // The true flag removes all files and subfolders along with the folder itself.
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// フォルダを作成する（既にあれば何もしない）
        /// </summary>
        public static void CreateDirectory(string path)
        {
            // Directory.CreateDirectory also creates any missing parent folders and does nothing
            // for a folder that already exists.
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 読み込まれているアセンブリ（エントリアセンブリを優先）の埋め込みリソースを開く（無ければ null）
        /// </summary>
        /// <param name="name">リソース名</param>
        public static Stream OpenResourceFile(string name)
        {
            var entry = System.Reflection.Assembly.GetEntryAssembly();
            // The entry assembly is searched first and excluded from the rest, so it is not
            // searched twice. GetEntryAssembly can return null, and the null filter then skips it.
            // Dynamic assemblies are left out, and the search stops at the first assembly that has
            // the resource.
            return new[] { entry }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != entry && !a.IsDynamic))
                .Where(a => a != null)
                .Select(a => a.GetManifestResourceStream(name))
                .FirstOrDefault(s => s != null);
        }

        /// <summary>
        /// ファイルストリームを開く
        /// </summary>
        public static FileStream OpenFileStream(string filepath, FileMode mode, FileAccess access, FileShare share, int bufferSize, bool useAsync)
        {
            return new FileStream(filepath, mode, access, share, bufferSize, useAsync);
        }

        /// <summary>
        /// ファイルをコピーする
        /// </summary>
        public static void CopyFile(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
        }
    }
}
