/*
 * Wraps the DotNetZip library to build or update a zip archive from a folder and a list of files,
 * and to extract a whole archive or one named entry. Both methods create a ZipFile inside a using
 * block, apply the shared static settings, and then run the operation. The shared settings are
 * Shift_JIS as the default alternate encoding, always applied; Zip64 only as needed; throwing on
 * write errors; and silent overwrite on extract. Zip adds entries to a new archive, or updates
 * entries when the destination file already exists.
 */
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;
using System.Text;
using System.Collections.Generic;

namespace TELDANEX.Raku2.ConvertData
{
    /// <summary>
    /// .NET Framework用圧縮ライブラリであるDotNetZipのラッパー機能を提供します。
    /// </summary>
    public class DotNetZip
    {
        /// <summary>
        /// 代替エンコードファイルについて定義した値を取得します。
        /// </summary>
        private static Encoding alternateEncoding = Encoding.GetEncoding("shift_jis");

        /// <summary>
        /// 代替エンコードファイルの使用条件が定義された値を取得します。
        /// </summary>
        private static ZipOption alternateEncodingUsage =
            ZipOption.Always;

        /// <summary>
        /// 圧縮レベルを取得します。
        /// </summary>
        private static CompressionLevel compressionLevel =
            CompressionLevel.None;

        /// <summary>
        /// Zip64書き込みの指示方法を取得します。
        /// </summary>
        private static Zip64Option useZip64WhenSaving =
            Zip64Option.AsNecessary;

        /// <summary>
        /// Zip書き込み時のエラーの取り扱いを取得します。
        /// </summary>
        private static ZipErrorAction zipErrorAction =
            ZipErrorAction.Throw;

        /// <summary>
        /// 展開時のファイル上書きの方法を取得します。
        /// </summary>
        private static ExtractExistingFileAction extractExistingFileAction =
            ExtractExistingFileAction.OverwriteSilently;

        /// <summary>
        /// Zipファイルを作成します。
        /// </summary>
        /// <param name="srcFolderPath">圧縮対象のフォルダパス</param>
        /// <param name="srcFilePath">圧縮対象のファイルパス</param>
        /// <param name="dstPath">保存先のファイルパス</param>
        /// <param name="password">保存先のパスワード</param>
        /// <param name="pathInArchive">圧縮するファイル</param>
        /// <param name="encoding">エンコード方式</param>
        /// <param name="compLevel">圧縮レベル</param>
        public static void Zip(string srcFolderPath,IEnumerable<string> srcFilePath, string dstPath, 
            string password, string pathInArchive,
            Encoding encoding = null, CompLevel compLevel = CompLevel.None)
        {
            // A null pathInArchive becomes an empty string, so the add and update calls below
            // never receive null as the directory inside the archive.
            if(string.IsNullOrEmpty(pathInArchive))
            {
                pathInArchive = string.Empty;
            }

            using (ZipFile zipFile = new ZipFile())
            {
                // A caller-supplied encoding wins; with null the Shift_JIS default is used, and
                // ZipOption.Always applies it to every entry name.
                zipFile.AlternateEncoding = encoding ?? alternateEncoding;
                zipFile.AlternateEncodingUsage = alternateEncodingUsage;
                bool nonResetFlag = false;

                // When the destination exists, its contents are loaded and nonResetFlag selects
                // the Update calls below, so existing entries are kept and same-named ones
                // replaced rather than the file being rebuilt from scratch.
                if (File.Exists(dstPath))
                {
                    zipFile.Initialize(dstPath);
                    nonResetFlag = true;
                }
                // Maps the wrapper enum onto the library level; a value outside the three members
                // falls through to Default.
                switch (compLevel)
                {
                    case CompLevel.None:
                        zipFile.CompressionLevel = CompressionLevel.None;
                        break;
                    case CompLevel.BestComp:
                        zipFile.CompressionLevel = CompressionLevel.BestCompression;
                        break;
                    case CompLevel.Default:
                    default:
                        zipFile.CompressionLevel = CompressionLevel.Default;
                        break;
                }

                zipFile.UseZip64WhenSaving = useZip64WhenSaving;
                zipFile.ZipErrorAction = zipErrorAction;
                // A null or empty password means no encryption; any other value encrypts the
                // entries added below with PkzipWeak.
                zipFile.Password = password;
                zipFile.Encryption =
                    string.IsNullOrEmpty(password) ?
                    EncryptionAlgorithm.None :
                    EncryptionAlgorithm.PkzipWeak;

                if (nonResetFlag)
                {
                    // Directory.Exists returns false for null, so a missing or null folder is
                    // skipped without error in update mode.
                    if (Directory.Exists(srcFolderPath))
                    {
                        zipFile.UpdateDirectory(srcFolderPath, pathInArchive);
                    }

                    // A null srcFilePath skips files, so callers may pass only a folder, only
                    // files, or both.
                    if (srcFilePath != null)
                    {
                        zipFile.UpdateFiles(srcFilePath, pathInArchive);
                    }
                }
                else
                {
                    if (srcFolderPath != null && Directory.Exists(srcFolderPath))
                    {
                        zipFile.AddDirectory(srcFolderPath, pathInArchive);
                    }

                    if (srcFilePath != null)
                    {
                        zipFile.AddFiles(srcFilePath, pathInArchive);
                    }
                }
                zipFile.Save(dstPath);
            }
        }

        /// <summary>
        /// Zipファイルを解凍します。
        /// </summary>
        /// <param name="srcPath">解凍対象のファイルパス</param>
        /// <param name="dstPath">解凍先のファイルパス</param>
        /// <param name="password">パスワード</param>
        /// <param name="pathInArchive">解凍するファイル</param>
        /// <param name="encoding">エンコード方式</param>
        public static void Unzip(string srcPath, string dstPath, string password
            , string pathInArchive, Encoding encoding = null)
        {
            using (ZipFile zipFile = new ZipFile())
            {
                zipFile.AlternateEncoding = encoding ?? alternateEncoding;
                zipFile.AlternateEncodingUsage = alternateEncodingUsage;
                // Initialize runs after the encoding settings, so entry names in srcPath are read
                // with Shift_JIS or the caller's encoding.
                zipFile.Initialize(srcPath);
                zipFile.Password = password;
                zipFile.ExtractExistingFile = extractExistingFileAction;

                // A null or empty pathInArchive extracts every entry into dstPath; existing files
                // are overwritten silently.
                if (string.IsNullOrEmpty(pathInArchive))
                {
                    zipFile.ExtractAll(dstPath, extractExistingFileAction);
                }
                else
                {
                    // The indexer returns null when no entry has that exact name, and the method
                    // then returns without extracting or raising an error.
                    ZipEntry z = zipFile[pathInArchive];
                    if (z != null) 
                    {
                        z.Extract(dstPath, extractExistingFileAction);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Zip圧縮処理の圧縮レベルを列挙値で表します。
    /// </summary>
    public enum CompLevel
    {
        /// <summary>
        /// 無圧縮(messagepac.binなど)
        /// </summary>
        None = 0,

        /// <summary>
        /// 初期状態と同等
        /// </summary>
        Default,

        /// <summary>
        /// 最大値
        /// </summary>
        BestComp
    }
}
