namespace _selmeTro.Common.Wpf.Input
{
    /// <summary>
    /// 名前空間の説明文書詳細を記述するクラス
    /// </summary>
    class NamespaceDoc
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NamespaceDoc() { }
    }
}
