/*
 * Renumbers page image files. For a path whose file name ends in an underscore, a number and an
 * extension, it builds the same path with a new number and moves the file under the application's
 * temporary folder to that name.
 */
using System;
using Common.Library;
using System.IO;

namespace Common.Library.Utility.NormalizeIni
{
    /// <summary>
    /// IniFileを正規化するユーティリティクラス
    /// </summary>
    /// <remarks>
    /// IniFileを正規化するユーティリティクラスを表します。
    /// </remarks>
    internal class NormalizeIniUtility
    {

        /// <summary>
        /// 画像パスの最後の番号を指定番号に置き換え、ファイルを移動する
        /// </summary>
        /// <remarks>
        /// 画像パスのファイル名に"_"と拡張子がある場合は、
        /// 最後の"_"の後ろを指定番号に置き換えたパスへファイルを移動し、そのパスを返す。
        /// それ以外の場合は渡された画像パスをそのまま返す。
        /// </remarks>
        /// <param name="imagePath">元となる相対パス</param>
        /// <param name="suffix">ファイル名の最後の番号</param>
        /// <returns>番号が置き換え完了したパス</returns>
        internal static string ChangeRawPageImgSuffixNumber(string imagePath, int suffix)
        {
            // ReplaceNumber returns empty when the file name has no underscore or the path has no
            // dot; then nothing is moved and the original path is returned.
            if (ReplaceNumber(imagePath, suffix) != string.Empty)
            {
                // imagePath： CP00003001_1
                // result： CP00003001_0
                string temp = imagePath;
                // The second call builds the new path; both the old and new paths are taken
                // relative to EntityUtility.AppTempPath for the move.
                imagePath = NormalizeIniUtility.ReplaceNumber(temp, suffix);

                // ファイルを移動
                IOHelper.MoveFile(
                    Path.Combine(EntityUtility.AppTempPath, temp),
                    Path.Combine(EntityUtility.AppTempPath, imagePath), true);
            }

            return imagePath;
        }

        /// <summary>
        /// ファイル名の最後の番号を置き換えた文字列を生成する
        /// </summary>
        /// <remarks>
        /// 渡された画像パスのファイル名の最後の「_」までに、
        /// 指定番号、拡張子を追加した文字列を返す。
        /// 「_」または「.」が見つからない場合はEmptyが返る
        /// </remarks>
        /// <param name="filepath">画像パス</param>
        /// <param name="newPageNum">置き換える数字</param>
        /// <returns>置き換えられた文字列</returns>
        private static string ReplaceNumber(string filepath, int newPageNum)
        {
            // For "dir/CP00003001_1.png" with 0, the last "_" and "." split the path into
            // "dir/CP00003001_" and ".png", giving "dir/CP00003001_0.png".
            int lastUnderbar = filepath.LastIndexOf("_");
            int lastDot = filepath.LastIndexOf(".");

            // An underscore at or before the last directory separator belongs to a folder name, so
            // it is rejected. A missing underscore gives -1, which also fails this test.
            if (lastUnderbar <= filepath.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) || lastDot == -1)
            {
                return string.Empty;
            }

            // ファイル名のみ
            string filename = filepath.Substring(0, lastUnderbar + 1);
            string ext = filepath.Substring(lastDot, filepath.Length - lastDot);

            // The text between the last underscore and the last dot is dropped. newPageNum is
            // written in plain decimal, so 7 turns "a_01.png" into "a_7.png".
            return string.Format("{0}{1}{2}", filename, newPageNum.ToString(), ext);
        }
    }
}
