/*
 * Renders pages of a PDF to image files on disk and loads them as BitmapImage objects. It keeps a
 * page-to-path dictionary, so a page counts as cached only when this instance created the file and
 * the file still exists. A load that fails because the file was deleted regenerates the page once
 * and tries again. DeleteCache clears both the files and the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Common.Library;
using selmeTro.Common.Library.Utility;
using _selmeTro.Common.Wpf.Manager;
using selmeTro.Common.Library.Utility.Interface;

namespace Desktop.Models.Windows
{
    /// <summary>
    /// PDF表示用のModel
    /// </summary>
    public class PDFViewerModel
    {
        /// <summary>
        /// ページイメージのキャッシュを削除する
        /// </summary>
        public void DeleteCache(EntityMaterial entity)
        {
            //エンティティのキャッシュファイル削除
            EntityUtility.DeleteCacheImageFiles(entity);

            //ページイメージのキャッシュ削除
            this.pdfImageCache.Clear();
        }

        /// <summary>
        /// クラシックPDF用のBitmapImageを返す。クラシックPDFはキャッシュ機構がないため、ここでキャッシュを受け持つ。
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public BitmapImage LoadBitmapImageFromPdf(LoadBitmapImageOption option)
        {
            // The path sits next to the PDF; see GetPdfCachePath.
            string cachePath = GetPdfCachePath(option.Filepath, option.PageNumber);

            BitmapImage ret;

            // Records whether the file already existed, which decides the load options used below.
            bool isTherePdfImageCache = true;
            if (!IsThereCache(cachePath))
            {
                isTherePdfImageCache = false;
                EntityConfig ent = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.AppConfig) as EntityConfig;

                bool error;
                Common.Library.Utility.PDFUtility.CreateRequestEntity createParam = new Common.Library.Utility.PDFUtility.CreateRequestEntity()
                {
                    MaxImageSize = ent.MaxCacheImageSize,
                    OpenFilePath = option.Filepath,
                    PageNumber = option.PageNumber,
                    SaveFilePath = cachePath
                };
                // Renders the page as a JPEG to cachePath, limited by the configured maximum size.
                Common.Library.Utility.PDFUtility.CreateJpgFromSupportPdf(createParam, out error);
            }

            try
            {
                if (isTherePdfImageCache)
                {
                    ret = ImageUtility.LoadBitmapImage(cachePath, option.CacheOption, option.MaxWidth, -1);
                }
                else
                {
                    // A freshly rendered file is loaded with IgnoreImageCache, so WPF decodes the
                    // new file instead of reusing an image it has cached for the same path.
                    ret = ImageUtility.LoadBitmapImage(cachePath, option.CacheOption, BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache, option.MaxWidth, -1);
                }
            }
            catch (Exception ex)
            {
                // 別プロセスがキャッシュを削除しているタイミングで、読み込む側がアクセスした際に起こる。
                // ファイルがないなら、作り直してアクセス
                if (IOHelper.ExistFile(cachePath) == false)
                {
                    // Reached only when the cache file has gone missing; the page is rendered once
                    // more and loaded without any further retry.
                    bool error;
                    EntityConfig ent = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.AppConfig) as EntityConfig;

                    Common.Library.Utility.PDFUtility.CreateRequestEntity createParam = new Common.Library.Utility.PDFUtility.CreateRequestEntity()
                    {
                        MaxImageSize = ent.MaxCacheImageSize,
                        OpenFilePath = option.Filepath,
                        PageNumber = option.PageNumber,
                        SaveFilePath = cachePath
                    };

                    Common.Library.Utility.PDFUtility.CreateJpgFromSupportPdf(createParam, out error);
                    ret = ImageUtility.LoadBitmapImage(cachePath, option.CacheOption, option.MaxWidth, -1);
                }
                else
                {
                    // Any other load failure, with the file still present, is thrown again to the
                    // caller.
                    throw ex;
                }
            }

            // Keyed by page number only; a page that is already registered keeps its first path.
            if (!this.pdfImageCache.ContainsKey(option.PageNumber))
            {
                this.pdfImageCache.Add(option.PageNumber, cachePath);
            }

            return ret;
        }

        /// <summary>
        /// キャッシュが存在しているか。ファイル判定コストが上がるが、メモリとの比較は必要。
        /// </summary>
        /// <param name="cachePath"></param>
        /// <returns></returns>
        private bool IsThereCache(string cachePath)
        {
            // Both checks must pass: a file left over on disk that this instance did not record is
            // rendered again, and a recorded path whose file was deleted is treated as missing.
            return this.pdfImageCache.ContainsValue(cachePath) && IOHelper.ExistFile(cachePath);
        }

        /// <summary>
        /// PDFキャッシュ用のパスを取得する
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        private string GetPdfCachePath(string filepath, int pageNumber)
        {
            // For example, "C:\docs\a.pdf" and page 3 give "C:\docs\a_c_3", a path without an
            // extension.
            string dir = System.IO.Path.GetDirectoryName(filepath);
            string fileWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filepath);
            string cacheFileWithoutExtension = string.Format("{0}_c_{1}", fileWithoutExtension, pageNumber);
            return System.IO.Path.Combine(dir, cacheFileWithoutExtension);
        }

        #region フィールド

        /// <summary>
        /// Maps page number to the path of its rendered image; it is cleared by DeleteCache.
        /// </summary>
        private Dictionary<int, string> pdfImageCache = new Dictionary<int, string>();

        #endregion
    }
}
