/*
 * Writes string material unchanged into a .rtf file in the temporary folder, named from the
 * current date and the item number.
 */
using System.IO;
using Dorbetra.Common.Library.IO;

namespace Dorbetra.Common.Library.Export
{
    /// <summary>
    /// 格納オブジェクト付箋タイプ
    /// </summary>
    public class MemopadContainerItem : ContainerItem
    {
        /// <summary>
        /// 付箋素材からRTFをエクスポート
        /// </summary>
        public override void Export()
        {
            string fileName = this.CreateFileName("rtf");

            this.ExportFilePath = this.GetFullPath(fileName);

            var material = Material as string;

            // Null, empty or non-string material writes no file, yet ExportFilePath is already
            // set.
            if (string.IsNullOrEmpty(material)) return;

            using (FileStream fs = File.Open(ExportFilePath, FileMode.Create))
            {
                //ファイルに書き込む
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(material);
                // The StreamWriter buffers text, and closing the stream alone would not write that
                // buffer.
                sw.Flush();
                fs.Close();
            }
        }

    }
}
