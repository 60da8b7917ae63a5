/*
 * Writes a BitmapImage material as a single-frame JPEG into the temporary folder, under a name
 * built from the current date and the item number.
 */
using System.Windows.Media.Imaging;
using System.IO;

namespace Dorbetra.Common.Library.Export
{
    /// <summary>
    /// 格納オブジェクト画像タイプ
    /// </summary>
    public class ImageContainerItem : ContainerItem
    {
        /// <summary>
        /// file名を生成し一時フォルダディレクトリのフルパスにエクスポートする
        /// </summary>
        public override void Export()
        {
            string fileName = this.CreateFileName("jpg");

            this.ExportFilePath = this.GetFullPath(fileName);

            // The path is assigned before this check, so a null or non-bitmap material still
            // reports a path although no file is written.
            var material = Material as BitmapImage;

            if (material == null)
            {
                return;
            }

            JpegBitmapEncoder encoder = new JpegBitmapEncoder();

            encoder.Frames.Add(
                BitmapFrame.Create(
                    material as BitmapSource));

            // FileMode.Create overwrites any existing file, such as one from an earlier export
            // that used the same date and number.
            using (FileStream fs =
                File.Open(this.ExportFilePath,
                FileMode.Create))
            {
                encoder.Save(fs);

                fs.Close();
            }
        }
    }
}
