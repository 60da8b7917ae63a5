/*
 * Exports a list of items into one temporary folder and records their paths in an XML file there.
 * SetExportFolderPath creates the folder and the XML path once. Export then numbers the items from
 * 1, has each one write its file, serializes all the resulting paths, and marks the path valid.
 * SetExportFolderPath must run before Export, or the items receive a null folder. Dispose only
 * clears the two paths and deletes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Dorbetra.Common.Library.IO;
using Dorbetra.Common.Library.Entity;


namespace Dorbetra.Common.Library.Export
{
    /// <summary>
    /// 出力ファイルをスタック形式で格納する
    /// </summary>
    public class ExportStackFiles : IDisposable
    {

        #region プロパティ

        private bool isPathValid;

        /// <summary>
        /// 一時フォルダのパス
        /// </summary>
        public string Tmpdir { get; set; }


        /// <summary>
        /// xmlが書き込まれたファイルのパス
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// xmlファイルのパスが有効かどうか
        /// 出力を一度でも行いパスが作られた場合だけ true 
        /// </summary>
        public bool IsPathValid
        {
            get { return isPathValid; }
            private set { isPathValid = value; }
        }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExportStackFiles()
        {

        }
        /// <summary>
        /// エクスポートを行うフォルダのパスを設定する
        /// </summary>
        public void SetExportFolderPath()
        {
            // Runs only while no folder is set, so repeated calls reuse the same folder. A folder
            // assigned through the Tmpdir setter skips this block and leaves FilePath null.
            if (Tmpdir == null)
            {
                Tmpdir = IOHelper.CreateTempDir("export", null);
                FilePath = Path.Combine(Tmpdir, "OutputFiles.xml");
            }
        }

        /// <summary>
        /// 出力ファイルの登録処理を行う 
        /// </summary>
        /// <param name="items">出力するファイルの一覧</param>
        public void Export(List<ContainerItem> items)
        {

            // Numbering starts at 1, so the first item's name ends in _01, as in yyyyMMdd_01.jpg.
            int i = 1;

            //ファイルのエクスポート
            foreach (ContainerItem item in items)
            {
                item.Initialize(i, Tmpdir);
                item.Export();
                i++;
            }

            //パスの登録
            List<string> list = new List<string>();
            // Items whose Export wrote no file, because the material was missing or of another
            // type, still have their path listed here.
            foreach (ContainerItem item in items)
            {
                list.Add(item.ExportFilePath);
            }

            XmlExportFiles entity = new XmlExportFiles();
            entity.Files.Paths = list.ToArray();

            EntityExportFilesSerializer serializer = new EntityExportFilesSerializer();
            serializer.Serialize(entity, this.FilePath);

            // This is set only after serialization returns, so an exception in any earlier step
            // leaves IsPathValid unchanged.
            this.IsPathValid = true;
        }

        public void Dispose()
        {
            this.Tmpdir = null;
            this.FilePath = null;
        }

    }
}
