using System;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dorbetra.Common.Library.Export
{
    /// <summary>
    /// 格納される要素のリストの要素クラス(抽象)
    /// </summary>
    public abstract class ContainerItem
    {
        #region プロパティ

        /// <summary>
        /// 出力先
        /// コンテナクラスにより外部から設定されるまでは自動プロパティで出力ディレクトリを取得し保存する
        /// </summary>
        private string Tmpdir
        {
            // Set only through Initialize; until then it is null and GetFullPath fails in
            // Path.Combine.
            get;
            set;

        }
        /// <summary>
        /// エクスポート素材の実体部分
        /// </summary>
        public object Material
        {
            get;
            set;
        }
        /// <summary>
        /// ファイル別番号　ファイルセットのインデックスで取得
        /// 個数チェックなども同様
        /// </summary>
        protected int Count
        {
            get;
            set;
        }

        /// <summary>
        /// エクスポートされるファイルのパス
        /// 派生クラスにて決められる
        /// </summary>
        public string ExportFilePath
        {
            get;
            protected set;
        }

        #endregion

        /// <summary>
        /// エクスポート処理
        /// 派生クラスにより実装される
        /// </summary>
        public abstract void Export();

        /// <summary>
        /// 初期化 必須条件 Exportメソッドの前に呼び出す
        /// </summary>
        /// <param name="count">ファイル別番号</param>
        /// <param name="tmpdir">出力先の一時フォルダ</param>
        public void Initialize(int count, string tmpdir)
        {
            // Must run before Export, because CreateFileName and GetFullPath read Count and
            // Tmpdir.
            this.Count = count;
            this.Tmpdir = tmpdir;
        }

        /// <summary>
        /// ファイル名の生成を行う
        /// ex)20111217_01.jpg
        /// </summary>
        /// <param name="extension">拡張子</param>
        /// <returns>生成したファイル名</returns>
        protected string CreateFileName(string extension)
        {
            //フォーマットを作る
            DateTime dt = DateTime.Now;
            // The date is written and the placeholder passes through, giving a template such as
            // 20111217_{0:00} for string.Format.
            string format = dt.ToString("yyyyMMdd_{0:00}");

            //ナンバーを割り当てる
            format = string.Format(format, this.Count);

            // ChangeExtension adds the dot, so 20111217_01 and jpg give 20111217_01.jpg. The 00 is
            // a minimum width, so 123 gives 20111217_123. The same Count on the same day always
            // gives the same name.
            return System.IO.Path.ChangeExtension(format, extension);
        }
        /// <summary>
        /// 一時フォルダと指定のファイル名からフルパスを作成して返す
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>フルパス</returns>
        protected string GetFullPath(string filename)
        {
            return System.IO.Path.Combine(this.Tmpdir, filename);
        }

    }
}
